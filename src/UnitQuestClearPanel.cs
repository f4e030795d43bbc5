/*
 * Shows a pause-the-game popup with a unit's quest progress as a row of icons. Awake pauses the
 * scene; Render must run before Show, because Show reads the stored Current and Max. Show loads
 * the icon prefab asynchronously and fills the grid. The current icon fades in after one second
 * and a particle effect plays a second later. Hide destroys the popup only once the effect has
 * started; OnDestroy resumes the scene, unloads unused assets and clears the particle camera.
 */
using UnityEngine;
using System.Collections;

public class UnitQuestClearPanel : MonoBehaviour
{
    public static UnitQuestClearPanel instance;
    public GameObject Container;
    public ImageHelper UnitImage;
    public UIGrid IconGrid;
    public UILabel TextLabel;
    public GameObject EffectParticle;
    private bool CanHide = false;
    private int Current;
    private int Max;
    void Awake()
    {
        instance = this;
        SceneController.instance.Pause();
    }
    /// <summary>
    /// Loads the unit's "info" image from its asset bundle and stores the counts and text that
    /// show() uses.
    /// </summary>
    public void Render(int UnitID, int current, int max, string text)
    {
        UnitImage.Load("unit/" + GameManager.instance.UnitData[UnitID].CodeName + ".unity3d", "info");
        Current = current;
        Max = max;
        TextLabel.text = text;
    }
    public void Show()
    {
        StartCoroutine(show());
    }
    private IEnumerator show()
    {
        ResourceRequest requestUnitQuestIcon = Resources.LoadAsync<GameObject>("UnitQuestIcon");
        yield return requestUnitQuestIcon;

        this.GetComponent<UIPanel>().depth = 18;
        this.GetComponent<UIPanel>().alpha = 1;

        // Icons are numbered from 1. With Current=3 and Max=5: icons 1–2 stay filled, icon 3
        // starts transparent and fades in, and icons 4–5 have their fill child hidden.
        for (int i = 1; i <= Max; i++)
        {
            GameObject UnitQuestIcon = GameObject.Instantiate(requestUnitQuestIcon.asset as GameObject);
            IconGrid.AddChild(UnitQuestIcon.transform);
            if (i >= Current)
            {
                if (i == Current)
                {
                    UnitQuestIcon.transform.GetChild(0).GetComponent<UISprite>().alpha = 0;
                    Utils.DoNextSecs(1f, FadeInCurrentIcon);
                }
                else
                    Utils.Hide(UnitQuestIcon.transform.GetChild(0).gameObject);
            }
        }
    }
    private void FadeInCurrentIcon()
    {
        // Grid children are zero-based, so icon number Current is child Current - 1.
        TweenAlpha.Begin(IconGrid.transform.GetChild(Current - 1).GetChild(0).gameObject, 1, 1);
        Utils.DoNextSecs(1f, PlayCurrentIconEffect);
    }
    private void PlayCurrentIconEffect()
    {
        // Hide becomes effective only from here, so the popup cannot be dismissed before the
        // effect plays.
        CanHide = true;
        GameObject item = GameObject.Instantiate(EffectParticle);
        Utils.Show(GameManager.instance.ParticleCameraForword);
        // The particle is parented to the forward particle camera and placed at the current icon's
        // world position. OnDestroy removes it with the camera's other children.
        item.transform.parent = GameManager.instance.ParticleCameraForword.transform;
        item.transform.localScale = Vector3.one;
        item.transform.position = IconGrid.transform.GetChild(Current - 1).position;
    }
    public void Hide()
    {
        if (CanHide)
            GameObject.Destroy(this.gameObject);
    }
    void OnDestroy()
    {
        instance = null;
        SceneController.instance.Resume();
        Resources.UnloadUnusedAssets();
        Utils.RemoveAllChildren(GameManager.instance.ParticleCameraForword.transform, true);
        Utils.Hide(GameManager.instance.ParticleCameraForword);
    }
}
