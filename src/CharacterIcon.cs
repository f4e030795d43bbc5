/*
 * Drives one icon for the player's own character, filling its image, border, enhance label and a
 * sort-dependent caption or rarity star from GameManager's user character. SetWarning and
 * UnSetWarning gate clicks through CanClick, which OnClick checks before doing anything. In the
 * NORMAL stage a click loads character info, and in the upgrade and skill stages it switches
 * UnitPanel to the paired stage.
 */
using UnityEngine;

public class CharacterIcon : MonoBehaviour
{
    public UISprite Border;
    public UILabel Warning;
    public GameObject BaseLogo;

    public ImageHelper Image;
    public UISprite Star;
    public UILabel NameLabel;
    public UILabel EnhanceLabel;
    [HideInInspector]
    public bool CanClick;

    public void OnClick()
    {
        if (CanClick)
        {
            SoundManager.SFX.Play(SoundManager.SFX.OK);
            switch (UnitPanel.instance.currentState)
            {
                case UnitPanel.UnitStage.NORMAL:
                    // The callback is assigned before LoadCharacterInfo is called, so it is
                    // already in place to hide and unblock the loading panel when the load uses
                    // it.
                    GameManager.instance.AfterLoadCharacterInfo = delegate
                    {
                        LoadingPanel.instance.Hide();
                        LoadingPanel.instance.Block(false);
                    };
                    GameManager.instance.LoadCharacterInfo();
                    break;
                // UNIT_UPGRADE and CHARACTER_UPGRADE switch to each other, while
                // UNIT_LEVELUP_SKILL only goes forward. Any other stage just plays the sound.
                case UnitPanel.UnitStage.UNIT_UPGRADE:
                    UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_UPGRADE);
                    Utils.Show(BaseLogo);
                    break;
                case UnitPanel.UnitStage.CHARACTER_UPGRADE:
                    UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_UPGRADE);
                    break;
                case UnitPanel.UnitStage.UNIT_LEVELUP_SKILL:
                    UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_LEVELUP_SKILL);
                    break;
            }
        }
    }

    public void SetWarning(string localizeKey)
    {
        // Clicks stay disabled for as long as the warning is shown, until UnSetWarning turns them
        // back on.
        CanClick = false;
        Utils.Show(Warning.gameObject);
        Warning.text = Localization.Get(localizeKey);
    }
    public void UnSetWarning()
    {
        CanClick = true;
        Utils.Hide(Warning.gameObject);
    }

    public void SetEnahnce(Job job)
    {
        // An EnhanceLevel of 3 shows "+3". Zero or a negative level leaves the label blank.
        if (job.EnhanceLevel > 0)
        {
            EnhanceLabel.text = "+" + job.EnhanceLevel.ToString();
        }
        else
        {
            EnhanceLabel.text = string.Empty;
        }
    }

    public void SetImage()
    {
        UI2DSprite image = Image.GetComponent<UI2DSprite>();
        image.sprite2D = IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job");
        image.depth = 1;
        // Anchoring to Border's object makes the image follow the border's layout.
        image.SetAnchor(Border.gameObject);
    }

    public void SetBorder()
    {
        Utils.Show(Border.gameObject);
        GameManager.instance.UserObj.Character.SetBorder(Border);
    }

    public void setInfo()
    {
        // The star is hidden first, and only the default branch shows it again, so any stat sort
        // shows a caption instead of a star.
        Star.gameObject.SetActive(false);
        Job job = GameManager.instance.UserObj.Character.CurrentJob;
        switch (GameManager.instance.SortBy)
        {
            case GlobalEnum.UnitSort.ATK:
                setLabel(job.LabelATK);
                break;
            case GlobalEnum.UnitSort.COST:
                // The character always shows the fixed caption "COST 0".
                setLabel("COST 0");
                break;
            case GlobalEnum.UnitSort.DEF:
                setLabel(job.LabelDEF);
                break;
            case GlobalEnum.UnitSort.HP:
                setLabel(job.LabelHP);
                break;
            case GlobalEnum.UnitSort.LEVEL:
                setLabel(job.LabelLevel);
                break;
            case GlobalEnum.UnitSort.REC:
                setLabel(job.LabelREC);
                break;
            default:
                {
                    setLabel();
                    setStar(job.Data.Rarity);
                }
                break;
        }
    }
    private void setLabel()
    {
        NameLabel.text = string.Empty;
        Utils.Hide(NameLabel.gameObject);
    }
    private void setLabel(string text)
    {
        // Null or empty text hides the label instead of leaving an empty one visible.
        if (string.IsNullOrEmpty(text))
        {
            NameLabel.text = string.Empty;
            Utils.Hide(NameLabel.gameObject);
        }
        else
        {
            Utils.Show(NameLabel.gameObject);
            NameLabel.text = text;
        }
    }
    private void setStar(int count)
    {
        Star.gameObject.SetActive(true);
        // Rarity 4 selects the sprite "star_4".
        Star.spriteName = "star_" + count;
    }
}
