/*
 * Navigation keeps the main page the player is on in Current and the pages left behind in History,
 * latest last. Menu bar buttons and pages call GoTo to record a move, and the label reads its text
 * from the current page's panel. BackButton first picks a handler by Current. Some pages handle
 * back themselves, and some pages map their sub page states to the panel calls that return to the
 * parent. Otherwise it pops one History entry, or calls CloseButton when History is empty.
 * CloseButton clears History and MenuBuffer and reloads the home page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The navigation bar above the main pages: the title of the current page, its back and close
/// buttons. GoTo records each step into a page so that Back returns through them; pages with
/// their own back handling (quest, vortex, menu, arena, friends, an info opened from home) get the
/// back button themselves; on the town, the unit page, the summon and the shop, back returns a sub
/// page to its parent with the page's own methods, and the page's top goes home.
/// </summary>
public class Navigation : MonoBehaviour
{
    /// <summary>
    /// NavText falls back to the lowercased member name as a localization key, for example Town
    /// gives "town" and UserInfo gives "userinfo", so renaming a member changes which text the
    /// label shows.
    /// </summary>
    public enum GamePage
    {
        Home,
        Quest,
        Town,
        Unit,
        Summon,
        Shop,
        Menu,
        Gift,
        Friend,
        Arena,
        Vortex,
        UserInfo
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so callers can test it for a live bar.
    /// </summary>
    public static Navigation instance;

    public GameObject Container;
    public UILabel Label;
    public UIPanel panel;

    /// <summary>
    /// Every CloseButton call sets this back to Home.
    /// </summary>
    [HideInInspector]
    public GamePage Current = GamePage.Home;
    /// <summary>
    /// CloseButton sets this to null together with the history.
    /// </summary>
    [HideInInspector]
    public BetterList<MenuPanel.MenuState> MenuBuffer;

    /// <summary>
    /// Pages the player went through, the latest last.
    /// </summary>
    private List<GamePage> History = new List<GamePage>();
    /// <summary>
    /// When false, exactly one GoTo(Unit) made while already on Unit is ignored, and the flag then
    /// turns true again.
    /// </summary>
    private bool isOverRideUnitBuffer = true;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Records a step inside the current page.
    /// </summary>
    public void GoTo()
    {
        // On the menu page, MenuPanel records its own step before the shared history entry is
        // added.
        if (Current == GamePage.Menu && MenuPanel.instance)
        {
            MenuPanel.instance.AddBuffer();
        }
        // The entry equals Current. Popping it later in BackButton keeps the same page and only
        // refreshes the label.
        History.Add(Current);
    }

    public void GoTo(GamePage page)
    {
        // Coming back to the unit page keeps its steps unless they are to be overridden.
        if (page == GamePage.Unit && Current == GamePage.Unit && !isOverRideUnitBuffer)
        {
            // Resetting here makes the skip one-shot: the next GoTo(Unit) from Unit is handled
            // normally again.
            isOverRideUnitBuffer = true;
            return;
        }
        // Going to the page already shown adds no entry, so tapping Home while on Home does not
        // grow the history.
        if (page != Current)
        {
            History.Add(Current);
        }
        Current = page;
    }

    /// <summary>
    /// The page before the current one, or the current one when there is no history.
    /// </summary>
    public GamePage PreviousPage
    {
        // Only reads History; the entry stays until BackButton pops it or CloseButton clears it.
        get { return History.Count > 0 ? History[History.Count - 1] : Current; }
    }

    public void OverRideUnitBuffer(bool isOverRide)
    {
        isOverRideUnitBuffer = isOverRide;
    }

    public void setLabel()
    {
        // Takes the text from NavText for Current.
        setLabel(NavText());
    }

    public void setLabel(string text)
    {
        Label.text = text;
    }

    private string NavText()
    {
        switch (Current)
        {
            case GamePage.Quest:
                // A page whose panel is not loaded gets an empty label instead of throwing.
                return QuestPanel.instance ? QuestPanel.instance.NavText : string.Empty;
            case GamePage.Unit:
                return UnitPanel.instance ? UnitPanel.instance.NavText : string.Empty;
            case GamePage.Summon:
                return SummonPanel.instance ? SummonPanel.instance.NavText : string.Empty;
            case GamePage.Shop:
                return ShopPanel.instance ? ShopPanel.instance.NavText : string.Empty;
            case GamePage.Menu:
                return MenuPanel.instance ? MenuPanel.instance.NavText : string.Empty;
            case GamePage.Gift:
                return GiftPanel.instance ? GiftPanel.instance.NavText : string.Empty;
            case GamePage.Friend:
                return FriendPanel.instance ? FriendPanel.instance.NavText : string.Empty;
            case GamePage.Vortex:
                return VortexPanel.instance ? VortexPanel.instance.NavText : string.Empty;
            default:
                // Home, Town, Arena and UserInfo reach this case.
                return Localization.Get(Current.ToString().ToLower());
        }
    }

    public void Show()
    {
        Utils.Show(Container);
        // With a duration of zero the alpha jumps straight to 1, undoing any earlier fade before
        // the bar shows.
        TweenAlpha.Begin(Container, 0f, 1f);
    }

    public void Hide()
    {
        Utils.Hide(Container);
    }

    /// <summary>
    /// Shows the bar above a panel drawn at the given depth.
    /// </summary>
    public void ShowOver(int depth)
    {
        // One above the given depth: a panel at depth 10 puts the bar at 11.
        panel.depth = depth + 1;
        Show();
    }

    /// <summary>
    /// Keeps the bar drawn in front of a newly opened page.
    /// </summary>
    public void BringToFront(UIPanel page)
    {
        // Only raises the depth. A bar at 15 stays at 15 over a page at 10, and goes to 21 over a
        // page at 20.
        panel.depth = Mathf.Max(panel.depth, page.depth + 1);
    }

    /// <summary>
    /// The back button: the page's own handler where it has one; on the town, unit, summon and shop
    /// pages a sub page returns to its parent and the top closes; else one recorded step back, else
    /// the page closes.
    /// </summary>
    public void BackButton()
    {
        // The cancel sound plays for every back press, including those that end by closing the
        // page.
        SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);
        switch (Current)
        {
            case GamePage.Quest:
                // With no quest panel loaded, control falls through to the shared history step
                // below.
                if (QuestPanel.instance)
                {
                    QuestPanel.instance.NavBackButton(this);
                    return;
                }
                break;
            case GamePage.Vortex:
                if (VortexPanel.instance)
                {
                    VortexPanel.instance.NavBackButton();
                    return;
                }
                break;
            case GamePage.Menu:
                if (MenuPanel.instance)
                {
                    MenuPanel.instance.NavBackButton();
                    return;
                }
                break;
            case GamePage.UserInfo:
                if (UserInfoPanel.instance)
                {
                    // No return follows. After hiding, the shared step below also pops one history
                    // entry, or closes when the history is empty.
                    UserInfoPanel.instance.Hide();
                }
                break;
            case GamePage.Gift:
                if (GiftPanel.instance)
                {
                    GiftPanel.instance.Hide();
                }
                break;
            case GamePage.Arena:
                if (ArenaPanel.instance)
                {
                    ArenaPanel.instance.NavBackButton();
                    return;
                }
                break;
            // Every town branch returns without touching History; a building's sub pages go back
            // to the map in a single press.
            case GamePage.Town:
                if (TownPanel.instance)
                {
                    // A building's page hides, and the building with its own Hide, which sends what it
                    // queued; then the map shows.
                    switch (TownPanel.instance.CurrentState)
                    {
                        case TownPanel.TownState.TOWN:
                            // On the map itself, back leaves the town for home.
                            CloseButton();
                            return;
                        case TownPanel.TownState.ALCHEMIST:
                        case TownPanel.TownState.ALCHEMIST_CREATE_LIST:
                            TownPanel.instance.GetComponentInChildren<Alchemist>().Hide();
                            break;
                        case TownPanel.TownState.BLACKSMITH:
                        case TownPanel.TownState.BLACKSMITH_CREATE_LIST:
                        case TownPanel.TownState.BLACKSMITH_ENHANCE_LIST:
                            TownPanel.instance.GetComponentInChildren<Blacksmith>().Hide();
                            break;
                        case TownPanel.TownState.TOWNHALL:
                        case TownPanel.TownState.TOWNHALL_UPGRADE:
                            TownPanel.instance.GetComponentInChildren<TownHall>().Hide();
                            break;
                        case TownPanel.TownState.SECRET_SHOP_MAIN:
                        case TownPanel.TownState.SECRET_SHOP_SHOP:
                            TownPanel.instance.GetComponentInChildren<SecretShopController>().Hide();
                            break;
                        case TownPanel.TownState.PEARL_SHOP_MAIN:
                        case TownPanel.TownState.PEARL_SHOP_SHOP:
                            TownPanel.instance.GetComponentInChildren<PearlShopContainer>().Hide();
                            break;
                        case TownPanel.TownState.HOME_INVENTORY_SELL:
                            // The sell and fragment modes are cancelled before the home building
                            // hides.
                            TownPanel.instance.home.CancelSell();
                            TownPanel.instance.home.Hide();
                            break;
                        case TownPanel.TownState.HOME_INVENTORY_FRAGMENT:
                        case TownPanel.TownState.HOME_INVENTORY_FRAGMENT_SELECTED:
                            TownPanel.instance.home.CancelFragment();
                            TownPanel.instance.home.Hide();
                            break;
                        default:
                            TownPanel.instance.home.Hide();
                            break;
                    }
                    // Whatever building branch ran, the page object the town marks as current is
                    // hidden and the map is shown.
                    Utils.Hide(TownPanel.instance.CurrentPageGameObject);
                    TownPanel.instance.Show();
                    return;
                }
                break;
            // Home shares this branch because the unit and character info panel can be open over
            // the home page.
            case GamePage.Home:
            case GamePage.Unit:
                if (UnitAndCharacterInfoPanel.instance)
                {
                    // From a job unlock, the info panel's container is shown again and the unit
                    // panel goes back to NORMAL.
                    if (UnitPanel.instance && UnitPanel.instance.currentState == UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK)
                    {
                        Utils.Show(UnitAndCharacterInfoPanel.instance.Container.gameObject);
                        UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL, true);
                        return;
                    }
                    UnitAndCharacterInfoPanel.instance.Back();
                    return;
                }
                // Only Unit gets here. Home with no info panel breaks out to the shared history
                // step.
                if (Current == GamePage.Unit && UnitPanel.instance)
                {
                    // NORMAL is the unit page's top, so back closes it.
                    if (UnitPanel.instance.currentState == UnitPanel.UnitStage.NORMAL)
                    {
                        CloseButton();
                    }
                    else if (UnitPanel.instance.currentState == UnitPanel.UnitStage.TEAM_SELECT)
                    {
                        // Team selection goes back to team management, not to NORMAL.
                        UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_MANAGE);
                    }
                    else
                    {
                        switch (UnitPanel.instance.currentState)
                        {
                            case UnitPanel.UnitStage.UNIT_UPGRADE:
                            case UnitPanel.UnitStage.UNIT_UPGRADE_BASE:
                            case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
                            case UnitPanel.UnitStage.CHARACTER_UPGRADE:
                                // These stages are left by clicking their own menu button again,
                                // found by child name. If that child is renamed, Find returns null
                                // and the GetComponent call throws.
                                UnitPanel.instance.transform.Find("UpgradeButton").GetComponent<UnitMenuBarButton>().OnClick();
                                break;
                            case UnitPanel.UnitStage.UNIT_EVOLVE:
                            case UnitPanel.UnitStage.UNIT_EVOLVE_BASE:
                                UnitPanel.instance.transform.Find("EvolveButton").GetComponent<UnitMenuBarButton>().OnClick();
                                break;
                            case UnitPanel.UnitStage.CHARACTER_LEVELUP_SKILL:
                            case UnitPanel.UnitStage.UNIT_LEVELUP_SKILL:
                                UnitPanel.instance.transform.Find("LevelUpSkillButton").GetComponent<UnitMenuBarButton>().OnClick();
                                break;
                            case UnitPanel.UnitStage.UNIT_SELL:
                                UnitPanel.instance.transform.Find("SellButton").GetComponent<UnitMenuBarButton>().OnClick();
                                break;
                            case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
                            case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
                                // Position editing ends through the team controller's done
                                // handler, as if the player pressed done.
                                UnitPanel.instance.TeamController.ButtonChangePositionDone();
                                break;
                            default:
                                // Any other stage returns to NORMAL.
                                UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL);
                                break;
                        }
                    }
                    return;
                }
                break;
            case GamePage.Summon:
                // The summon page has no sub page step here; back always closes it.
                CloseButton();
                return;
            case GamePage.Shop:
                // VIP detail is the only shop sub page; back from any other state closes the shop.
                if (ShopPanel.instance.CurrentState == ShopPanel.ShopState.VIPDetail)
                {
                    ShopPanel.instance.BackFromVIPDetail();
                }
                else
                {
                    CloseButton();
                }
                return;
            case GamePage.Friend:
                // MENU is the friend page's top. From any other state, the menu container is shown
                // with the "backword" argument as given.
                if (FriendPanel.instance.CurrentState == FriendPanel.FriendState.MENU)
                {
                    CloseButton();
                }
                else
                {
                    FriendPanel.instance.ShowChildByName("MenuContainer", "backword");
                }
                return;
        }
        // The shared step: the latest entry becomes Current. For example, History [Home] with
        // Current Gift ends with Current Home, an empty History and a relabelled bar.
        if (History.Count > 0)
        {
            Current = History[History.Count - 1];
            History.RemoveAt(History.Count - 1);
            setLabel();
        }
        else
        {
            // With nothing recorded, back acts like close.
            CloseButton();
        }
    }

    /// <summary>
    /// Leaves the current page for the home page, which loads anew in place of one shown.
    /// </summary>
    public void CloseButton()
    {
        // History and MenuBuffer are cleared before Current becomes Home, so a later Back starts
        // from an empty history.
        History.Clear();
        MenuBuffer = null;
        Current = GamePage.Home;
        Hide();
        // A home panel already shown is hidden before loading again, as the menu bar's Home button
        // also does.
        if (HomePanel.instance != null) HomePanel.instance.Hide();
        GameManager.instance.LoadHomePanel();
    }

    /// <summary>
    /// Callers get a compile warning. The method only forwards to BackButton or CloseButton.
    /// </summary>
    [Obsolete("Use BackButton or CloseButton")]
    public void Close(bool isBack)
    {
        if (isBack)
        {
            BackButton();
        }
        else
        {
            CloseButton();
        }
    }

    /// <summary>
    /// Clearing the static reference keeps callers from reaching a destroyed bar.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }
}
