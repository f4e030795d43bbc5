/*
 * A singleton that runs the unit screen as a state machine over UnitStage. Show(target) records
 * the new state, refreshes the navigation label, and runs per-state work: it shows or hides the
 * sub-controllers, animates between sub-pages and logs analytics events, then re-anchors the unit
 * list scroll view for the new state. Show() and Show(callback) skip the transition logic and
 * force a full reset to NORMAL, which is how UnitMenuBarButton cancels a mode.
 * CurrentPageGameObject records which sub-page is on screen, so page slides know what to move away
 * from. Destroying the panel clears the singleton and lets the evolve, fuse and job-unlock
 * controllers clean up.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class UnitPanel : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Other scripts such as UnitMenuBarButton reach the
    /// panel only through this field.
    /// </summary>
    public static UnitPanel instance;

    public GameObject Container;
    public GameObject AllUnitTeamContainer;  // this game object is containner of unitcontroller and team controller
    public GameObject[] MenuContainer;

    public UnitController UnitController;
    public UpgradeController UnitUpgrade;
    public EvolveController UnitEvolve;
    public FuseController UnitFuse;
    public TeamController TeamController;
    public TeamSelectController TeamSelectController;
    public JobUnlockController JobUnlock;
    public LevelUpSkillController UnitUpSkill;
    public UnitSellController UnitSell;

    public BetterList<int> Checker; // this list is for securing the player data, he can only ingredient that he has on screen.
    public BetterList<int> Index; // When the plaer select the ingredient, it will add cell id to this list.
    
    public enum UnitStage{
        NORMAL,
        CHARACTER_JOB_UNLOCK,
        CHARACTER_JOB_UNLOCK_MATERIAL,
        CHARACTER_UPGRADE,
        CHARACTER_UPGRADE_PREPARE,
        CHARACTER_LEVELUP_SKILL,
        CHARACTER_LEVELUP_SKILL_PREPARE,
        TEAM_MANAGE,
        TEAM_MANAGE_POSITION,
        TEAM_MANAGE_DESTINATION,
        TEAM_SELECT,
        UNIT_UPGRADE,
        UNIT_UPGRADE_BASE,
        UNIT_UPGRADE_ADD,
        UNIT_UPGRADE_PREPARE,
        UNIT_EVOLVE,
        UNIT_EVOLVE_BASE,
        UNIT_EVOLVE_PREPARE,
        UNIT_LEVELUP_SKILL,
        UNIT_LEVELUP_SKILL_BASE,
        UNIT_LEVELUP_SKILL_SUB,
        UNIT_LEVELUP_SKILL_PREPARE,
        UNIT_SELL,
        TEAM_MANAGE_QUEST,
        COMPOSE_SELECT_MATERIAL,
        LIST_CHANGE,
        ENHANCE_SELECT_MATERIAL,
        GROWTH_SELECT_MATERIAL,
        QUEST_LIST
    }

    [HideInInspector]
    public UnitStage currentState;

    [HideInInspector]
    public int UnitSelecting; // this integer is for identify wich player did change position.

    [HideInInspector]
    public int Counter; // counter for described base unit or secondary unit.

    /// <summary>
    /// True from Awake and cleared the first time team data is refreshed. While true, entering
    /// TEAM_MANAGE forces a full team refresh.
    /// </summary>
    [HideInInspector]
    public bool TeamRefresh;

    [HideInInspector]
    public bool isFromHome;

    //Containner of unit container, team container.
    GameObject CurrentPageGameObject; // it's containner.

    [HideInInspector]
    public int JobUnlockID;

    /// <summary>
    /// Starts a fresh selection: Counter goes back to 0 and both selection lists are replaced with
    /// new empty ones.
    /// </summary>
    public void InitChecker() {
        Counter = 0;
        Checker = new BetterList<int>();
        Index = new BetterList<int>();
    }

    void Awake() {
        instance = this;
        TeamRefresh = true;
        SoundManager.BGM.Play(SoundManager.BGM.Menu, true);
    }

    /// <summary>
    /// Navigation label text for the current state. UNIT_UPGRADE, UNIT_EVOLVE and
    /// UNIT_LEVELUP_SKILL share "select_base_unit". States not listed, such as the prepare states,
    /// give an empty string.
    /// </summary>
    public string NavText {
        get {
            switch (currentState) {
                case UnitStage.NORMAL:
                    return Localization.Get("units");
                case UnitStage.CHARACTER_JOB_UNLOCK:
                    return Localization.Get("unlock_new_job_camel");
                case UnitStage.CHARACTER_JOB_UNLOCK_MATERIAL:
                    return Localization.Get("select_any_unit");
                case UnitStage.TEAM_MANAGE:
                    return Localization.Get("manage_team");
                case UnitStage.TEAM_MANAGE_POSITION:
                    return Localization.Get("select_unit");
                case UnitStage.TEAM_MANAGE_DESTINATION:
                    return Localization.Get("select_new_position");
                case UnitStage.TEAM_SELECT:
                    return Localization.Get("select_unit_to_team");
                case UnitStage.UNIT_UPGRADE:
                    return Localization.Get("select_base_unit");
                case UnitStage.UNIT_UPGRADE_ADD:
                    return Localization.Get("select_ingredients");
                case UnitStage.UNIT_EVOLVE:
                    return Localization.Get("select_base_unit");
                case UnitStage.UNIT_EVOLVE_BASE:
                    return Localization.Get("unit_evolve");
                case UnitStage.UNIT_LEVELUP_SKILL:
                    return Localization.Get("select_base_unit");
                case UnitStage.UNIT_SELL:
                    return Localization.Get("select_unit_to_sell");
                case UnitStage.UNIT_LEVELUP_SKILL_BASE:
					return Localization.Get("level_up_skill");
				default:
					return string.Empty;
            }
        }
    }

    /// <summary>
    /// A no-op callback for call sites that need a completion action but have nothing to do.
    /// </summary>
    System.Action emptyDelegate = delegate() {
        return;
    };

    public void Show() {
        Show(emptyDelegate);
    }

    /// <summary>
    /// A full reset to NORMAL that does not go through Show(UnitStage), so no previous-state branch
    /// runs. The callback goes to UnitController.Show. The container is set to alpha 0.95 and then
    /// tweened to 1, giving a short fade-in.
    /// </summary>
    public void Show(System.Action cb) {
        Utils.Show(MenuContainer);
        Utils.Show(Container);
        Utils.Show(AllUnitTeamContainer);
        CurrentPageGameObject = AllUnitTeamContainer;
        HideAllController();
        currentState = UnitStage.NORMAL;

        MenuBarController.instance.Show();
        // Clears the navigation's unit buffer override before going to the Unit page.
        Navigation.instance.OverRideUnitBuffer(false);
        Navigation.instance.GoTo(Navigation.GamePage.Unit);
        Navigation.instance.setLabel();

        UnitController.Show(cb);
        UnitController.EnableAllBuntton();

        AllUnitTeamContainer.transform.localPosition = Vector3.zero;
        AllUnitTeamContainer.GetComponent<UIWidget>().alpha = 0.95f;
        TweenAlpha.Begin(AllUnitTeamContainer, PageController.instance.AnimationTime, 1f).method = UITweener.Method.EaseOut;
    }

    /// <summary>
    /// Hides every mode sub-controller. TeamController is hidden through its own Hide method rather
    /// than by deactivating its object.
    /// </summary>
    public void HideAllController() {
        Utils.Hide(UnitFuse.gameObject);
        Utils.Hide(UnitUpgrade.gameObject);
        Utils.Hide(UnitSell.gameObject);
        Utils.Hide(UnitUpSkill.gameObject);
        Utils.Hide(UnitEvolve.gameObject);
        Utils.Hide(TeamSelectController.gameObject);
        Utils.Hide(JobUnlock.gameObject);
        TeamController.Hide();
    }

    /// <summary>
    /// Plain transitions animate backward when returning to NORMAL.
    /// </summary>
    public void Show(UnitStage target) {
        Show(target, false);
    }

    /// <summary>
    /// The state left is kept in previousState because several branches depend on where the
    /// transition comes from. currentState is set before setLabel so NavText already reads the new
    /// state.
    /// </summary>
    public void Show(UnitStage target, bool isDontAnimateBackward) {
        UnitStage previousState = currentState;
        currentState = target;
        Navigation.instance.setLabel();
        switch (target) {
            case UnitStage.NORMAL:
                // Leaving any team-manage state for NORMAL fades the team controller out. After
                // AnimationTime, TeamControllerTweenAlphaCompleted fades the unit list back in.
                // The position and destination states first unselect the slot in UnitSelecting.
                if(previousState == UnitStage.TEAM_MANAGE || previousState == UnitStage.TEAM_MANAGE_POSITION || previousState == UnitStage.TEAM_MANAGE_DESTINATION) {
                    if(previousState == UnitStage.TEAM_MANAGE_POSITION || previousState == UnitStage.TEAM_MANAGE_DESTINATION) {
                        TeamController.UnSelect(UnitSelecting);
                    }
                    TweenAlpha.Begin(TeamController.gameObject, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;
                    Utils.DoNextSecs(PageController.instance.AnimationTime, TeamControllerTweenAlphaCompleted);
                    GoogleAnalyticsV4.instance.LogEvent("Unit", "TeamManage", "UnitListOpen", 1);
                } else if (previousState != currentState) {
                    Navigation.instance.OverRideUnitBuffer(false);
                    Navigation.instance.GoTo(Navigation.GamePage.Unit);
                    Navigation.instance.Show();

                    // With isDontAnimateBackward set, the same work runs at once instead of
                    // through a backward sub-page slide.
                    if (isDontAnimateBackward) {
                        AnimateCurrentToAllUnitTeam();
                        CurrentPageGameObject = AllUnitTeamContainer;
                        Clean();
                    } else {
                        PageController.instance.AnimateSubPageBackword(CurrentPageGameObject, AllUnitTeamContainer, AnimateCurrentToAllUnitTeam, () => {
                            CurrentPageGameObject = AllUnitTeamContainer;
                            Clean();
                        });
                    }
                    GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitListOpen", 1);
                }
                break;

            case UnitStage.CHARACTER_JOB_UNLOCK:
                Utils.Show(JobUnlock.gameObject);
                JobUnlock.Render(GameManager.instance.JobData.get(JobUnlockID));
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "JobUnlock", 1);
                break;
            case UnitStage.CHARACTER_JOB_UNLOCK_MATERIAL:
                Utils.Show(TeamSelectController.gameObject);
                Utils.Hide(JobUnlock.gameObject);
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "JobUnlockOld", 1);
                break;
            case UnitStage.TEAM_MANAGE:
                // From NORMAL, the unit list fades out and PageControllerTweenAlphaCompleted fades
                // the team in afterwards. From any other state, such as TEAM_SELECT, the team page
                // slides back in and refreshes in AnimateCurrentToTeamController.
                if(previousState == UnitStage.NORMAL) {
                    TweenAlpha.Begin(UnitController.gameObject, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;
                    TeamController.Show();
                    //if first enter to this page , it will refresh data completely, but second time is not really nessecery.
                    if (TeamRefresh) {
                        // Marking the team as not rendered makes the fade-in callback refresh it
                        // before showing it.
                        TeamController.Rendered = false;
                    }
                    Utils.DoNextSecs(PageController.instance.AnimationTime, PageControllerTweenAlphaCompleted);
                    CurrentPageGameObject = TeamController.gameObject;
                    GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "TeamManage", 1);
                } else {
                    PageController.instance.AnimateSubPageBackword(CurrentPageGameObject, TeamController.gameObject, emptyDelegate, AnimateCurrentToTeamController);
                    GoogleAnalyticsV4.instance.LogEvent("Unit", "TeamManage", "ShowTeam", 1);
                }
                break;

            case UnitStage.TEAM_SELECT:
                // The loading panel appears as the slide starts, and TeamSelectController hides it
                // once it has shown its list.
                PageController.instance.AnimateSubPageForword(CurrentPageGameObject, TeamSelectController.gameObject, () => {
                    LoadingPanel.instance.ShowSmall();
                    TeamSelectController.Show(LoadingPanel.instance.Hide);
                }, () => {
                    CurrentPageGameObject = TeamSelectController.gameObject;
                });
                GoogleAnalyticsV4.instance.LogEvent("Unit", "TeamManage", "TeamUnitPositionSelect", 1);
                break;

            // Only the base-unit selection is shown here. The upgrade panel stays hidden and the
            // menu row is hidden, while UnitController.DisableAllButton receives the name
            // UpgradeButton.
            case UnitStage.UNIT_UPGRADE:
                TeamController.Hide();
                Utils.Hide(UnitUpgrade.gameObject);
                Utils.Hide(MenuContainer);
                UnitController.DisableAllButton("UpgradeButton");
                UnitUpgrade.Upgrade();
                UnitUpgrade.UpgradeDisable();
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitUpgrade", 1);
                break;

            case UnitStage.CHARACTER_UPGRADE:
                Utils.Show(UnitUpgrade.gameObject);
                // Character upgrade shows the upgrade panel with the character as base and the
                // add-ingredient part turned off.
                UnitUpgrade.CharacterBase();
                UnitUpgrade.UpgradeAddDisable(false);
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "CharacterUpgrade", 1);
                //counter = 1 , mean that we already describe that we are selecting character base.
                Counter = 1;
                break;

            case UnitStage.UNIT_UPGRADE_ADD:
                Utils.Show(UnitUpgrade.gameObject);
                UnitUpgrade.UpgradeAddDisable(true);
                break;

            // Both upgrade prepare states pass the chosen UpgradeUnits to the fuse panel. Only the
            // call into UnitFuse differs between unit and character.
            case UnitStage.UNIT_UPGRADE_PREPARE:
                FusePrepare();
                Utils.Hide(UnitUpgrade.gameObject);
                UnitFuse.PrepareUpgradeUnit(UnitUpgrade.UpgradeUnits);
                UnitFuse.Header.text = Localization.Get("upgrading");
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitUpgradePrepare", 1);
                break;
            case UnitStage.CHARACTER_UPGRADE_PREPARE:
                FusePrepare();
                Utils.Hide(UnitUpgrade.gameObject);
                UnitFuse.PrepareUpgradeCharacter(UnitUpgrade.UpgradeUnits);
                UnitFuse.Header.text = Localization.Get("upgrading");
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "CharacterUpgradePrepare", 1);
                break;

            case UnitStage.UNIT_EVOLVE:
                TeamController.Hide();
                // AllUnitTeamContainer is reactivated because the unit list is where the evolve
                // base is picked.
                AllUnitTeamContainer.SetActive(true);
                UnitController.DisableAllButton();
                UnitEvolve.DisableUnit();
                Utils.Hide(UnitEvolve.gameObject);
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitEvolve", 1);
                break;

            case UnitStage.UNIT_EVOLVE_BASE:
                PageController.instance.AnimateSubPageForword(CurrentPageGameObject, UnitEvolve.gameObject, UnitEvolve.Evolve, () => {
                    CurrentPageGameObject = UnitEvolve.gameObject;
                });
                break;

            case UnitStage.UNIT_EVOLVE_PREPARE:
                FusePrepare();
                UnitFuse.Header.text = Localization.Get("evolution");
                Utils.Hide(UnitUpgrade.gameObject);
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitEvolvePrepare", 1);
                break;

            // The unit list is re-rendered before the skill page slides in for a character.
            case UnitStage.CHARACTER_LEVELUP_SKILL:
                UnitController.Render();
                PageController.instance.AnimateSubPageForword(CurrentPageGameObject, UnitUpSkill.gameObject, UnitUpSkill.LevelUpSkillCharacter, () => {
                    CurrentPageGameObject = UnitUpSkill.gameObject;
                });
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "LevelupSkillCharacter", 1);
                break;

            case UnitStage.UNIT_LEVELUP_SKILL:
                TeamController.Hide();
                UnitController.DisableAllButton();
                UnitUpSkill.DisableUnit();
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "LevelupSkillUnit", 1);
                break;

            case UnitStage.UNIT_LEVELUP_SKILL_BASE:
                PageController.instance.AnimateSubPageForword(CurrentPageGameObject, UnitUpSkill.gameObject, UnitUpSkill.LevelUpSkill, () => {
                    CurrentPageGameObject = UnitUpSkill.gameObject;
                });
                break;

            case UnitStage.UNIT_LEVELUP_SKILL_PREPARE:
                FusePrepare();
                UnitFuse.Header.text = Localization.Get("level_up_skill");
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitLevelupSkillPrepare", 1);
                break;

            case UnitStage.CHARACTER_LEVELUP_SKILL_PREPARE:
                FusePrepare();
                UnitFuse.Header.text = Localization.Get("level_up_skill");
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "LevelupSkillCharacter", 1);
                break;

            // The sell UI is set up only in the PostUnitUpdate callback. The analytics event and
            // the scroll view anchoring at the end of Show run before that callback does.
            case UnitStage.UNIT_SELL:
                LoadingPanel.instance.ShowSmall();
                GameManager.instance.PostUnitUpdate((JSONNode data) => {
                    TeamController.Hide();
                    Utils.Hide(MenuContainer);
                    UnitController.DisableAllButton("SellButton");
                    Utils.Show(UnitSell.gameObject);
                    UnitSell.Start();
                    UnitSell.Disable();
                    LoadingPanel.instance.Hide();
                });
                GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitSell", 1);
                break;

            case UnitStage.TEAM_MANAGE_POSITION:
                // Clears the selection on team slots 1 to 6 before a new position is picked.
                for (int i = 1; i <= 6; i++)
                    TeamController.UnSelect(i);
                GoogleAnalyticsV4.instance.LogEvent("Unit", "TeamManage", "PositionSwap", 1);
                break;
        }
        // Runs for every target. States without a case in UpdateUnitListScrollView keep the anchor
        // they had.
        UpdateUnitListScrollView();
    }

    /// <summary>
    /// Runs after the team controller has faded out when returning to NORMAL. It fades the unit
    /// list back in and makes it the current page.
    /// </summary>
    void TeamControllerTweenAlphaCompleted() {
        TweenAlpha.Begin(UnitController.gameObject, PageController.instance.AnimationTime, 1f);
        CurrentPageGameObject = AllUnitTeamContainer;
        UnitController.Show();
        Clean();
    }

    /// <summary>
    /// Runs after the unit list has faded out on entering TEAM_MANAGE. An already rendered team
    /// fades straight in. Otherwise the team is refreshed behind the loading panel and marked
    /// rendered, and TeamRefresh is cleared so later entries skip the forced refresh.
    /// </summary>
    void PageControllerTweenAlphaCompleted() {
        if (TeamController.Rendered) {
            TweenAlpha.Begin(TeamController.gameObject, PageController.instance.AnimationTime, 1f);
        } else {
            LoadingPanel.instance.ShowSmall();
            TeamRefresh = false;
            TeamController.Refresh(() => {
                TeamController.Rendered = true;
                LoadingPanel.instance.Hide();
                TweenAlpha.Begin(TeamController.gameObject, PageController.instance.AnimationTime, 1f);
            });
        }
        // The leader skill scroll view is reset at once, even while a refresh is still pending.
        TeamController.LeaderSkillSV.ResetPosition();
    }

    /// <summary>
    /// Used both as the start action of the backward slide and as a direct call when animation is
    /// skipped. It restores the menu, reloads the unit list behind the loading panel, and resets
    /// the upgrade, evolve and skill level-up buttons, which are found by name among this panel's
    /// direct children.
    /// </summary>
    void AnimateCurrentToAllUnitTeam() {
        HideAllController();
        MenuBarController.instance.Show();

        Utils.Show(MenuContainer);
        LoadingPanel.instance.ShowSmall();
        UnitController.Show(LoadingPanel.instance.Hide);
        UnitController.EnableAllBuntton();
        transform.Find("UpgradeButton").GetComponent<UnitMenuBarButton>().BackToNormal("upgrade");
        transform.Find("EvolveButton").GetComponent<UnitMenuBarButton>().BackToNormal("evolve");
        transform.Find("LevelUpSkillButton").GetComponent<UnitMenuBarButton>().BackToNormal("level_up_skill");
    }

    /// <summary>
    /// Refreshes when either TeamRefresh is set or the team was never rendered. Unlike the fade
    /// path, this path does not set Rendered.
    /// </summary>
    void AnimateCurrentToTeamController() {
        CurrentPageGameObject = TeamController.gameObject;
        TeamController.Show();
        if (TeamRefresh || !TeamController.Rendered) {
            LoadingPanel.instance.ShowSmall();
            TeamRefresh = false;
            TeamController.Refresh(LoadingPanel.instance.Hide);
        }
    }

    /// <summary>
    /// Shared setup for every prepare state. The fuse panel replaces the unit list, and its Begin
    /// button stays disabled until the PostUnitUpdate callback runs, so fusing cannot start before
    /// that update returns.
    /// </summary>
    public void FusePrepare() {
        HeaderFooterPanel.instance.Hide();
        Utils.Hide(UnitController.gameObject);
        Utils.Show(UnitFuse.gameObject);
        UnitFuse.ButtonContainer.transform.FindChild("Begin").GetComponent<UIButton>().isEnabled = false;
        LoadingPanel.instance.ShowSmall();
        GameManager.instance.PostUnitUpdate((JSONNode data) => {
            LoadingPanel.instance.Hide();
            UnitPanel.instance.UnitFuse.ButtonContainer.transform.FindChild("Begin").GetComponent<UIButton>().isEnabled = true;
        });
    }

    /// <summary>
    /// Moves the bottom edge of the unit list panel per state. In NORMAL and UNIT_SELL it sits on
    /// the top edge (relative 1) of the AllUnit row or the sell panel. In UNIT_UPGRADE it drops to
    /// the bottom (relative 0) of Container, so the list fills the height while the upgrade panel
    /// is hidden.
    /// </summary>
    public void UpdateUnitListScrollView() {
        UIPanel unitPanel = UnitController.ScrollView.GetComponent<UIPanel>();
        switch (currentState) {
            case UnitStage.NORMAL:
                unitPanel.bottomAnchor.Set(UnitController.transform.FindChild("AllUnit"), 1f, 0);
                unitPanel.ResetAndUpdateAnchors();
                break;
            case UnitStage.UNIT_SELL:
                unitPanel.bottomAnchor.Set(UnitSell.transform, 1f, 0);
                unitPanel.ResetAndUpdateAnchors();
                break;
            case UnitStage.UNIT_UPGRADE:
                unitPanel.bottomAnchor.Set(Container.transform, 0f, 0f);
                unitPanel.ResetAndUpdateAnchors();
                break;
            case UnitStage.CHARACTER_UPGRADE:
            case UnitStage.UNIT_UPGRADE_ADD:
                unitPanel.bottomAnchor.Set(UnitUpgrade.transform.FindChild("Background"), 1f, 0);
                unitPanel.ResetAndUpdateAnchors();
                break;
        }
    }

    /// <summary>
    /// Posts a unit update only when no UnitAndCharacterInfoPanel instance is present. Destroying
    /// the object then runs OnDestroy.
    /// </summary>
    public void Hide() {
        if (!UnitAndCharacterInfoPanel.instance) {
            GameManager.instance.PostUnitUpdate();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Clears the singleton before cleaning up, so later lookups through instance see null. Unused
    /// assets are then unloaded.
    /// </summary>
    void OnDestroy() {
        instance = null;
        Clean();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Delegates clean-up to the evolve, fuse and job-unlock controllers. It is called both on
    /// returning to NORMAL and on destroy.
    /// </summary>
    public void Clean() {
        UnitEvolve.Clean();
        UnitFuse.Clean();
        JobUnlock.Clean();
    }
}
