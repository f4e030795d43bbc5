/*
 * Shows one race's name, element and description on an icon and lets the player pick that race.
 * SetInfo fills only the widgets that are assigned, and stores the ID that OnClick compares with
 * the character's current race. Clicking a different race calls ChangeRaceCallback directly. That
 * callback records the new race ID, raises refresh flags on other panels and hides the loading
 * panel.
 */
using UnityEngine;
using GlobalEnum;

public class RaceIcon : MonoBehaviour
{
    public UISprite Border;
    public UISprite ElementIcon;
    public UILabel NameLabel;
    public UILabel DescriptionLabel;
    public UILabel ElementLabel;
    public GameObject CurrentLogo;
    public UI2DSprite Image;

    [HideInInspector]
    public int ID;

    public RaceData CurrentRaceData;

    public void SetInfo(RaceData data)
    {
        ID = data.ID;
        CurrentRaceData = data;

        // Each widget is optional, so icon variants can leave any of these unassigned.
        if (Border != null)
        {
            Border.spriteName = data.Element.Border();
        }
        if (ElementIcon != null)
        {
            ElementIcon.spriteName = data.Element.Icon();
        }
        if (NameLabel != null)
        {
            NameLabel.text = data.Name;
        }

        if (ElementLabel != null)
        {
            ElementLabel.text = data.Element.Label();
        }

        if (DescriptionLabel != null)
        {
            DescriptionLabel.text = data.Description;
        }
    }
    public void ShowCurrent(bool show)
    {
        CurrentLogo.SetActive(show);
    }
    public void SetImage(Sprite name)
    {
        Image.sprite2D = name;
    }

    private void OnClick()
    {
        // Clicking the current race does nothing, not even a sound.
        if (GameManager.instance.UserObj.Character.CurrentRaceID == ID)
            return;
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // The callback ignores its argument, so the empty string only satisfies the parameter.
        ChangeRaceCallback(string.Empty);
    }


    private void ChangeRaceCallback(SimpleJSON.JSONNode data)
    {
        // These flags tell the info panel and team view that the race changed, so they refresh.
        UnitAndCharacterInfoPanel.instance.raceChanged = true;
        GameManager.instance.SwitchTeamRefresh = true;
        GameManager.instance.UserObj.Character.CurrentRaceID = ID;
        JobRaceSelectController.instance.refreshCurrentRaceData();
        LoadingPanel.instance.Hide();
    }

}
