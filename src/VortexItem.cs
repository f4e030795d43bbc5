/*
 * Holds one vortex list row: a key, an optional group id and a click action set by the list. A
 * click records the key and runs the action; period event rows then also open the quest view for
 * their group, after their banner has loaded from an event bundle.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;


public class VortexItem : MonoBehaviour
{
    public Action onClick;
    public string Key;
    public int? GroupID = null;
    public bool Loading = false;

    /// <summary>
    /// onClick must be set before any click, and a set GroupID opens the quest container after the
    /// action.
    /// </summary>
    void OnClick()
    {
        Utils.Hide(VortexPanel.instance.vortexContainer.Cursor);
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        GameManager.instance.lastEventKey = Key;
        onClick();
        if (GroupID != null)
            VortexPanel.instance.vortexQuestContainer.Show((int)GroupID);
    }

    public IEnumerator SetPeriodEvent(int GroudID, string EventKey, string TimeLeft)
    {
        Key = EventKey;
        GroupID = GroudID;
        onClick = () =>
        {
            GameManager.instance.lastEventGroupID = (int)GroupID;
            GameManager.instance.lastEventType = "Period";
        };

        var Label = transform.FindChild("Label").GetComponent<UILabel>();
        Label.text = TimeLeft;

        // RenderPeriodEvent clears Loading, so the caller's wait ends once the banner sprite is in
        // place.
        Loading = true;
        transform.FindChild("BackgroundSprite").gameObject.AddComponent<ImageHelper>().Load(
            "event/" + EventKey + ".unity3d",
            new List<string> { EventKey }, null, RenderPeriodEvent);
        while (Loading)
            yield return null;
    }

    public void SetDamageContest(string TimeLeft) {
        var Label = transform.FindChild("Label").GetComponent<UILabel>();
        Label.text = TimeLeft;
        Label.spacingY = -20;

        transform.FindChild("BackgroundSprite").gameObject.GetComponent<UISprite>().spriteName = "damage_contest";
    }

    void RenderPeriodEvent(Dictionary<string, Sprite> Sprites) {
        var BackgroundTrans = transform.FindChild("BackgroundSprite");
        BackgroundTrans.GetComponent<UISprite>().enabled = false;
        var sprite2D = BackgroundTrans.gameObject.AddComponent<UI2DSprite>();
        sprite2D.sprite2D = Sprites[Key];
        sprite2D.MakePixelPerfect();
        Loading = false;
    }
}
