/*
 * Runs an eleven-step tutorial overlay during battle. Each Show call hides every step object,
 * stores the step in CurrentStep, and reveals only that step's object. Some steps also change the
 * overlay panel's depth, animate an arrow, prime a unit's skill bar or log an analytics screen. A
 * step outside 1 to 11 hides the whole container. DragableUnit.SetState reads BattleManager's
 * BattleTutorial.CurrentStep and calls Show with the next step when it is 6, 8 or 10. Hide leaves
 * CurrentStep unchanged.
 */
using UnityEngine;

public class BattleTutorialPanel : MonoBehaviour
{
    /// <summary>
    /// Root object that every Show call reveals first; Hide and out-of-range steps conceal it
    /// again.
    /// </summary>
    public GameObject Container;
    /// <summary>
    /// In NGUI a higher depth draws above lower ones. Steps 4, 6, 8 and 10 set depth 2, and steps
    /// 5, 7, 9 and 11 set 15. Steps 1 to 3 keep whatever depth was last set.
    /// </summary>
    public UIPanel OverlayPanel;
    /// <summary>
    /// One object per step. HideAll hides all eleven before a step reveals its own.
    /// </summary>
    public GameObject Tutorial1;
    public GameObject Tutorial2;
    public GameObject Tutorial3;
    public GameObject Tutorial4;
    public GameObject Tutorial5;
    public GameObject Tutorial6;
    public GameObject Tutorial7;
    public GameObject Tutorial8;
    public GameObject Tutorial9;
    public GameObject Tutorial10;
    public GameObject Tutorial11;
    /// <summary>
    /// Assigned before the switch, so an out-of-range step is still stored while the container gets
    /// hidden.
    /// </summary>
    [HideInInspector]
    public int CurrentStep;

    public void Show(int Step)
    {
        // The container is shown before the step is checked, so the default branch must hide it
        // again for invalid steps.
        Utils.Show(Container);
        HideAll();
        CurrentStep = Step;
        switch (Step)
        {
            case 1:
                Utils.Show(Tutorial1);
                break;

            case 2:
                Utils.Show(Tutorial2);
                // The screen name depends on the user's tutorial type and on the NewUserFirstTime
                // preference. When that preference is unset (read as 0) or holds any value other
                // than 1 or 2, nothing is logged.
                if (GameManager.instance.UserObj.tutorialType == GlobalEnum.TutorialType.New)
                {
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewSecondCursorNewUser1");
                    }
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewSecondCursorNewUser2");
                    }
                }
                else
                {
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialSecondCursorNewUser1");
                    }
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialSecondCursorNewUser2");
                    }
                }
                break;

            case 3:
                Utils.Show(Tutorial3);
                // Step 3 also calls Show on the ItemContainer component attached to its step
                // object.
                Tutorial3.GetComponent<ItemContainer>().Show();
                break;

            case 4:
                OverlayPanel.depth = 2;
                Utils.Show(Tutorial4);
                break;

            case 5:
                OverlayPanel.depth = 15;
                Utils.Show(Tutorial5);
                // The Item is built only for its Codename, which keys the sprite taken from
                // BattleManager.inventorySprites. The child path needs the step object's first
                // child to have first children three levels deep.
                Item itemSprite = new Item(0, 1, 9);
                Tutorial5.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UI2DSprite>().sprite2D = BattleManager.instance.inventorySprites[itemSprite.Codename];
                break;

            case 6:
                OverlayPanel.depth = 2;
                Utils.Show(Tutorial6);
                // A new TweenPosition component is added each time this step is shown. It loops
                // the arrow between y 60 and y -60 every second, and ignoreTimeScale keeps it
                // moving regardless of Time.timeScale.
                TweenPosition tweenPose = Tutorial6.transform.FindChild("ArrowDown").GetChild(0).gameObject.AddComponent<TweenPosition>();
                tweenPose.from = new Vector3(45, 60);
                tweenPose.to = new Vector3(45, -60);
                tweenPose.style = UITweener.Style.Loop;
                tweenPose.duration = 1;
                tweenPose.ignoreTimeScale = true;
                // Resetting first starts the loop from the 'from' position.
                tweenPose.ResetToBeginning();
                tweenPose.PlayForward();
                break;

            case 7:
                OverlayPanel.depth = 15;
                Utils.Show(Tutorial7);
                break;

            case 8:
                // 0.9 is just below the 1.0 that DragableUnit.OnPress requires before a tap can
                // choose a skill.
                BattleManager.instance.DragableUnits[0].SkillProgressBar.value = 0.9f;
                OverlayPanel.depth = 2;
                Utils.Show(Tutorial8);
                // Mirror of step 6: this arrow loops from y -60 up to y 60.
                TweenPosition tweenPose8 = Tutorial8.transform.FindChild("ArrowUp").GetChild(0).gameObject.AddComponent<TweenPosition>();
                tweenPose8.from = new Vector3(45, -60);
                tweenPose8.to = new Vector3(45, 60);
                tweenPose8.style = UITweener.Style.Loop;
                tweenPose8.duration = 1;
                tweenPose8.ignoreTimeScale = true;
                tweenPose8.ResetToBeginning();
                tweenPose8.PlayForward();
                break;

            case 9:
                OverlayPanel.depth = 15;
                Utils.Show(Tutorial9);
                break;

            case 10:
                OverlayPanel.depth = 2;
                Utils.Show(Tutorial10);
                break;

            case 11:
                OverlayPanel.depth = 15;
                Utils.Show(Tutorial11);
                // Same analytics pattern as step 2, logging the last-cursor screen names instead.
                if (GameManager.instance.UserObj.tutorialType == GlobalEnum.TutorialType.New)
                {
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewLastCursorNewUser1");
                    }
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewLastCursorNewUser2");
                    }
                }
                else
                {
                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialLastCursorNewUser1");
                    }
                    else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("BattleTutorialLastCursorNewUser2");
                    }
                }
                break;

            default:
                // Any step outside 1 to 11 hides the container; CurrentStep still holds that
                // value.
                Hide();
                break;
        }
    }

    public void Hide()
    {
        Utils.Hide(Container);
    }

    /// <summary>
    /// Hides all eleven step objects; the container itself stays as it is.
    /// </summary>
    void HideAll()
    {
        Utils.Hide(Tutorial1, Tutorial2, Tutorial3, Tutorial4, Tutorial5, Tutorial6, Tutorial7, Tutorial8, Tutorial9, Tutorial10, Tutorial11);
    }

    /// <summary>
    /// Puts entry 5 of BattleManager.DragableUnits into the skill state and hides BattleArinPanel.
    /// The list needs at least six entries.
    /// </summary>
    public void OnClickArin()
    {
        BattleManager.instance.DragableUnits[5].SetToSkill();
        Utils.Hide(BattleManager.instance.BattleArinPanel);
    }
}
