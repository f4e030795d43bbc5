/*
 * Runs the in-game menu as a set of sub-pages, one per MenuState, with one page on screen at a
 * time. Show moves from CurrentPageGameObject to the target's container through PageController's
 * slide animations, then records CurrentState and refreshes the navigation label from NavText.
 * Pages can be requested by state, by container name or by GameObject, and names are turned into
 * states by getState. AddBuffer records some states in Navigation.MenuBuffer, and NavBackButton
 * pops that buffer to choose the page to slide back to. ShowMenu clears all pages and must run
 * first, because Show treats a null current page as a fresh entry to the menu root.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. PlayerInfoContainer reaches this panel through it, so
    /// it is null while no MenuPanel is alive.
    /// </summary>
    public static MenuPanel instance;

    public MenuContainer MenuController;
    public PlayerInfoContainer PlayerInfoController;
    public RecordContainer RecordController;
    public GamePopupFullCreator NewsController;
    public UnitCollectionContainer UnitCollectionController;
    public GalleryContainer GalleryController;
    public KomaContainer KomaController;
    public StoryContainer StoryController;
    public Story2Container Story2Controller;
    public SettingContainer SettingController;
    public RedeemCodeContainer RedeemController;
    public FaqsContainer FaqsController;
    public GamePopupFullCreator BugReportController;
    public CreditContainer CreditController;

    /// <summary>
    /// Also written directly by PlayerInfoContainer for the change-name and change-flag sub-states.
    /// NavText, AddBuffer and NavBackButton all switch on it.
    /// </summary>
    public MenuState CurrentState;
    public GameObject Container;

    public Transform PlayerInfoGroupButton;
    public Transform RecordGroupButton;

    /// <summary>
    /// The page now on screen. Null means no page is shown, and Show then takes its first-entry
    /// path. For animated switches it is updated only when the animation or fade finishes.
    /// </summary>
    [HideInInspector]
    public GameObject CurrentPageGameObject;

    public string NavText
    {
        get
        {
            switch (CurrentState)
            {
                case MenuState.MENU:
                    return Localization.Get("menu");
                case MenuState.PLAYER_INFO:
                    return Localization.Get("player_info");
                case MenuState.PLAYER_INFO_CHANGE_NAME:
                    return Localization.Get("change_name");
                case MenuState.PLAYER_INFO_CHANGE_FLAG:
                    return Localization.Get("change_flag");
                case MenuState.RECORD:
                    return Localization.Get("record");
                case MenuState.NEWS:
                    return Localization.Get("news");
                case MenuState.UNIT_COLLECTION:
                    return Localization.Get("unit_collection");
                case MenuState.GALLERY:
                    return Localization.Get("gallery");
                case MenuState.KOMA:
                    return Localization.Get("4_koma");
                case MenuState.STORY:
                case MenuState.STORY2:
                    return Localization.Get("story");
                case MenuState.SETTING:
                    return Localization.Get("setting");
                case MenuState.SETTING_LANGUAGE:
                    return Localization.Get("select_language");
                case MenuState.SETTING_BATTLE_PARTICLE:
                    return Localization.Get("setting_battle_particle");
                case MenuState.REDEEM:
                    return Localization.Get("redeem_code");
                case MenuState.REDEEM_INNER:
                    return Localization.Get("get_redeem_code");
                case MenuState.FAQS:
                    return Localization.Get("faq");
                case MenuState.BUG_REPORT:
                    return Localization.Get("bug_report");
                case MenuState.CREDIT:
                    return Localization.Get("credit");
            }

            return string.Empty;
        }
    }

    public enum MenuState
    {
        MENU,
        PLAYER_INFO,
        PLAYER_INFO_CHANGE_NAME,
        PLAYER_INFO_CHANGE_FLAG,
        RECORD,
        NEWS,
        UNIT_COLLECTION,
        GALLERY,
        KOMA,
        STORY,
        STORY2,
        SETTING,
        SETTING_LANGUAGE,
        SETTING_BATTLE_PARTICLE,
        REDEEM,
        REDEEM_INNER,
        FAQS,
        BUG_REPORT,
        CREDIT
    }

    /// <summary>
    /// Turns a container GameObject name into its state. Names must match the scene objects
    /// exactly; any other name, such as "MenuScrollView" passed by ShowMenu, gives MENU.
    /// TweenPageStart also uses it, so a renamed page object would lose its page-specific setup.
    /// </summary>
    private MenuState getState(string name)
    {
        switch (name)
        {
            case "PlayerInfoContainer": return MenuState.PLAYER_INFO;
            case "ChangeNameContainer": return MenuState.PLAYER_INFO_CHANGE_NAME;
            case "ChangeFlagContainer": return MenuState.PLAYER_INFO_CHANGE_FLAG;
            case "RecordContainer": return MenuState.RECORD;
            case "NewsContainer": return MenuState.NEWS;
            case "UnitCollectionContainer": return MenuState.UNIT_COLLECTION;
            case "GalleryContainer": return MenuState.GALLERY;
            case "KomaContainer": return MenuState.KOMA;
            case "StoryContainer": return MenuState.STORY;
            case "Story2Container": return MenuState.STORY2;
            case "SettingContainer": return MenuState.SETTING;
            case "SettingLanguageContainer": return MenuState.SETTING_LANGUAGE;
            case "SettingParticleContainer": return MenuState.SETTING_BATTLE_PARTICLE;
            case "RedeemCodeContainer": return MenuState.REDEEM;
            case "RedeemCodeInnerContainer": return MenuState.REDEEM_INNER;
            case "FAQsAndTipsContainer": return MenuState.FAQS;
            case "BugReportContainer": return MenuState.BUG_REPORT;
            case "CreditContainer": return MenuState.CREDIT;
            default: return MenuState.MENU;
        }
    }

    /// <summary>
    /// No-op start callback handed to every PageController sub-page animation.
    /// </summary>
    private System.Action EmptyDelegate = () => { };
    /// <summary>
    /// One-shot hook: AnimateMainPageCompleted runs it once and then resets it, so it must be
    /// assigned before ShowMenu for each use.
    /// </summary>
    public System.Action AfterShowMenu = () => { };

    private void Awake()
    {
        instance = this;
    }

    public void Show(MenuState target)
    {
        this.Show(target, false);
    }

    /// <summary>
    /// `from` is taken before CurrentState changes, because the PLAYER_INFO case needs the previous
    /// state to choose a cross-fade over a slide.
    /// </summary>
    public void Show(MenuState target, bool isBackward)
    {
        MenuState from = this.CurrentState;

        Utils.Show(this.Container);
        MenuBarController.instance.Reset();

        SoundManager.SFX.Play(SoundManager.SFX.Menu, false);

        Transform parent = this.Container.transform;
        // && binds tighter than ||, so this means "no current page, or a forward move to MENU". In
        // that case nothing animates: the menu page becomes current and the label is refreshed.
        // The page is not shown here; ShowMenu does that right after.
        if (this.CurrentPageGameObject == null || target == MenuState.MENU && !isBackward)
        {
            this.CurrentPageGameObject = this.MenuController.gameObject;
            this.CurrentState = target;
            Navigation.instance.setLabel();
            return;
        }

        switch (target)
        {
            case MenuState.MENU:
                Utils.Show(this.MenuController.gameObject);
                this.MenuController.OnEnable();
                this.TweenPageStart(this.MenuController.gameObject, isBackward);
                break;
            case MenuState.PLAYER_INFO:
                // Switching between the record and player-info tabs uses a cross-fade instead of a
                // slide. Input is blocked for 0.5 s: the old page fades out over 0.25 s, then the
                // new one fades in over the next 0.25 s.
                if (from == MenuState.RECORD)
                {
                    LoadingPanel.instance.Block(true);

                    // The group button is moved under Container so it stays visible while both
                    // pages fade.
                    this.PlayerInfoGroupButton.parent = this.Container.transform;
                    Utils.Hide(this.RecordGroupButton.gameObject);
                    Utils.Hide(this.PlayerInfoGroupButton.gameObject);
                    Utils.Show(this.PlayerInfoGroupButton.gameObject);

                    TweenAlpha t1 = TweenAlpha.Begin(this.RecordController.gameObject, 0.25f, 0);
                    t1.method = UITweener.Method.EaseOut;

                    // The new page starts fully transparent so it can fade in. It becomes current
                    // only after the fade-out, at 0.25 s.
                    this.PlayerInfoController.gameObject.GetComponent<UIWidget>().alpha = 0;
                    Utils.Show(this.PlayerInfoController.gameObject);

                    Utils.DoNextSecs(0.25f, () =>
                    {
                        this.CurrentPageGameObject = this.PlayerInfoController.gameObject;

                        TweenAlpha t2 = TweenAlpha.Begin(this.PlayerInfoController.gameObject, 0.25f, 1);
                        t2.method = UITweener.Method.EaseOut;
                    });

                    // At 0.5 s both 0.25 s fades are done. The button goes back under the
                    // player-info page and input is unblocked.
                    Utils.DoNextSecs(0.5f, () =>
                    {
                        this.PlayerInfoGroupButton.parent = this.PlayerInfoController.gameObject.transform;
                        Utils.Show(this.RecordGroupButton.gameObject);

                        LoadingPanel.instance.Block(false);
                    });
                }
                else
                {
                    // From any state other than RECORD, player info slides in like the other
                    // pages.
                    this.TweenPageStart(this.PlayerInfoController.gameObject, isBackward);
                }

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "PlayerInfo", "OpenPlayerInfo", 1);
                break;
            case MenuState.RECORD:
                // Unlike PLAYER_INFO, this branch always cross-fades, whatever the previous state
                // was. It mirrors the block above with the roles swapped.
                LoadingPanel.instance.Block(true);

                this.RecordGroupButton.parent = this.Container.transform;
                Utils.Hide(this.PlayerInfoGroupButton.gameObject);
                Utils.Hide(this.RecordGroupButton.gameObject);
                Utils.Show(this.RecordGroupButton.gameObject);

                TweenAlpha t3 = TweenAlpha.Begin(this.PlayerInfoController.gameObject, 0.25f, 0);
                t3.method = UITweener.Method.EaseOut;

                this.RecordController.gameObject.GetComponent<UIWidget>().alpha = 0;
                Utils.Show(this.RecordController.gameObject);

                Utils.DoNextSecs(0.25f, () =>
                {
                    this.CurrentPageGameObject = this.RecordController.gameObject;

                    TweenAlpha t4 = TweenAlpha.Begin(this.RecordController.gameObject, 0.25f, 1);
                    t4.method = UITweener.Method.EaseOut;
                });

                Utils.DoNextSecs(0.5f, () =>
                {
                    this.RecordGroupButton.parent = this.RecordController.gameObject.transform;
                    Utils.Show(this.PlayerInfoGroupButton.gameObject);

                    LoadingPanel.instance.Block(false);
                });

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Record", "Record", 1);
                break;
            case MenuState.NEWS:
                this.TweenPageStart(this.NewsController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "News", "News", 1);
                break;
            case MenuState.UNIT_COLLECTION:
                this.TweenPageStart(this.UnitCollectionController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Collection", "OpenCollection", 1);
                break;
            case MenuState.GALLERY:
                this.TweenPageStart(this.GalleryController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Gallery", "OpenGallery", 1);
                break;
            case MenuState.KOMA:
                this.TweenPageStart(this.KomaController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Koma", "OpenKoma", 1);
                break;
            case MenuState.STORY:
                this.TweenPageStart(this.StoryController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Story", "StoryChapterSelect", 1);
                break;
            case MenuState.STORY2:
                this.TweenPageStart(this.Story2Controller.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Story", "StorySelect", 1);
                break;
            case MenuState.SETTING:
                this.TweenPageStart(this.SettingController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Setting", "OpenSetting", 1);
                break;
            case MenuState.SETTING_LANGUAGE:
                // Requires a child of Container named exactly "SettingLanguageContainer". This is
                // also the name getState maps back to SETTING_LANGUAGE.
                this.TweenPageStart(this.Container.transform.FindChild("SettingLanguageContainer").gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Setting", "SettingLanguage", 1);
                break;
            case MenuState.SETTING_BATTLE_PARTICLE:
                this.TweenPageStart(this.Container.transform.FindChild("SettingParticleContainer").gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Setting", "SettingBattleParticle", 1);
                break;
            case MenuState.REDEEM:
                // The redeem pages animate RedeemController's Container and InnerContainer
                // objects, not the controller's own GameObject.
                this.TweenPageStart(this.RedeemController.Container, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "RedeemCode", "OpenSetting", 1);
                break;
            case MenuState.REDEEM_INNER:
                this.TweenPageStart(this.RedeemController.InnerContainer, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "RedeemCodeInner", "OpenSetting", 1);
                break;
            case MenuState.FAQS:
                this.TweenPageStart(this.FaqsController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Faqs", "Faqs", 1);
                break;
            case MenuState.BUG_REPORT:
                // Bug report opens an external page and returns early, so CurrentState, the page
                // and the navigation label stay as they were.
                string url = "https://m.me/ExampleSupportPage";

                Application.OpenURL(url);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Support", "Support", 1);
                return;
            case MenuState.CREDIT:
                this.TweenPageStart(this.CreditController.gameObject, isBackward);

                GoogleAnalyticsV4.instance.LogEvent("PlayerMenu", "Credits", "Credits", 1);
                break;
            default: break;
        }

        // Set right away, before the delayed fade callbacks run. During a cross-fade CurrentState
        // is therefore ahead of CurrentPageGameObject for 0.25 s.
        this.CurrentState = target;
        Navigation.instance.setLabel();
    }

    private void TweenPageStart(GameObject newPageGameObject)
    {
        this.TweenPageStart(newPageGameObject, false);
    }

    /// <summary>
    /// If the target is already the current page, it is only made visible: no animation and no
    /// input block. Otherwise input stays blocked until onComplete runs.
    /// </summary>
    private void TweenPageStart(GameObject newPageGameObject, bool isBackward)
    {
        if (this.CurrentPageGameObject == newPageGameObject)
        {
            Utils.Show(this.CurrentPageGameObject);
            return;
        }

        LoadingPanel.instance.Block(true);

        System.Action onComplete = () =>
        {
            // On a backward move, any full-screen popup that is still alive is destroyed. Only
            // then does the new page become current and input unblock.
            if (GamePopupFull.instance && isBackward)
            {
                Destroy(GamePopupFull.instance.gameObject);
            }

            this.CurrentPageGameObject = newPageGameObject;
            LoadingPanel.instance.Block(false);
        };

        if (!isBackward)
        {
            // Forward moves call Navigation.GoTo and then do page-specific setup chosen from the
            // page's GameObject name. Unit collection and gallery wait before animating only when
            // they must re-render; koma always waits.
            Navigation.instance.GoTo();

            switch (this.getState(newPageGameObject.name))
            {
                case MenuState.UNIT_COLLECTION:
                    if (this.UnitCollectionController.MustRender)
                    {
                        PageController.instance.StartWaitBeforeAnimate();
                    }
                    this.UnitCollectionController.Show();
                    break;
                case MenuState.GALLERY:
                    if (this.GalleryController.MustRender)
                    {
                        PageController.instance.StartWaitBeforeAnimate();
                    }
                    this.GalleryController.Show();
                    break;
                case MenuState.KOMA:
                    PageController.instance.StartWaitBeforeAnimate();
                    this.KomaController.Show();
                    break;
                case MenuState.REDEEM:
                    this.RedeemController.Show();
                    break;
                case MenuState.REDEEM_INNER:
                    Utils.Show(this.RedeemController.InnerContainer);
                    break;
                default:
                    break;
            }

            PageController.instance.AnimateSubPageForword(this.CurrentPageGameObject, newPageGameObject, EmptyDelegate, onComplete);
        }
        else
        {
            // Backward moves skip both Navigation.GoTo and the page setup, and just slide back to
            // an already-built page.
            PageController.instance.AnimateSubPageBackword(this.CurrentPageGameObject, newPageGameObject, EmptyDelegate, onComplete);
        }
    }

    public void ShowMenu()
    {
        // Resets everything before re-entering. The buffer is cleared and the current page nulled,
        // so the Show call below takes the first-entry path and makes the menu page current
        // without animating.
        this.HideAllController();
        Navigation.instance.Current = Navigation.GamePage.Menu;
        Navigation.instance.setLabel();
        Navigation.instance.MenuBuffer = null;
        this.CurrentPageGameObject = null;

        this.Show("MenuScrollView");

        PageController.instance.AnimateMainPage(this.gameObject, () =>
        {
            this.AnimateMainPageCompleted();
        });

        // By now Show has made the menu controller current, so this shows the menu page.
        Utils.Show(this.CurrentPageGameObject);
        PageController.instance.PageLoadCompleted();

        // The analytics screen is logged only when the "NewUserFirstTime" pref is 0, which is also
        // its value when the key is absent.
        if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
        {
            GoogleAnalyticsV4.instance.LogScreen("PlayerMenu");
        }
    }

    /// <summary>
    /// Runs when the main-page animation ends. It shows the menu bar, hides the other main panels
    /// and fires AfterShowMenu once before resetting it to a no-op.
    /// </summary>
    void AnimateMainPageCompleted()
    {
        MenuBarController.instance.Show();
        GameManager.instance.HideAllMainPanel("menu");
        AfterShowMenu();
        AfterShowMenu = () => { };
    }

    public void Show(string ChildName)
    {
        Show(this.getState(ChildName));
    }

    public void ShowByGameObject(GameObject container)
    {
        Show(container.name);
    }

    public void Hide()
    {
        // Teardown, and loading the home panel when none exists, happen only while navigation is
        // on the menu page. The container is hidden in either case.
        if (Navigation.instance.Current == Navigation.GamePage.Menu)
        {
            Navigation.instance.Hide();
            this.UnitCollectionController.Hide();
            this.GalleryController.Hide();
            this.KomaController.Hide();
            this.StoryController.Hide();
            this.FaqsController.Hide();

            if (HomePanel.instance == null)
            {
                GameManager.instance.LoadHomePanel();
            }
        }

        Utils.Hide(this.Container);
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Creates the buffer on first use and records only UNIT_COLLECTION, STORY, STORY2, SETTING,
    /// SETTING_LANGUAGE and REDEEM. Back navigation therefore skips any other state.
    /// </summary>
    public void AddBuffer()
    {
        if (Navigation.instance.MenuBuffer == null)
        {
            Navigation.instance.MenuBuffer = new BetterList<MenuState>();
        }

        switch (this.CurrentState)
        {
            case MenuState.UNIT_COLLECTION:
            case MenuState.STORY:
            case MenuState.STORY2:
            case MenuState.SETTING:
            case MenuState.SETTING_LANGUAGE:
            case MenuState.REDEEM:
                Navigation.instance.MenuBuffer.Add(this.CurrentState);
                break;
            default:
                break;
        }
    }

    public void NavBackButton()
    {
        switch (this.CurrentState)
        {
            // In the name and flag dialogs, back cancels the dialog instead of changing pages.
            case MenuState.PLAYER_INFO_CHANGE_NAME:
                this.PlayerInfoController.ChangeNameCancel();
                break;
            case MenuState.PLAYER_INFO_CHANGE_FLAG:
                this.PlayerInfoController.ChangeFlagCancel();
                break;
            case MenuState.MENU:
                Navigation.instance.CloseButton();
                break;
            case MenuState.PLAYER_INFO:
            case MenuState.RECORD:
            case MenuState.NEWS:
            case MenuState.UNIT_COLLECTION:
            case MenuState.GALLERY:
            case MenuState.KOMA:
            case MenuState.STORY:
            case MenuState.STORY2:
            case MenuState.SETTING:
            case MenuState.SETTING_LANGUAGE:
            case MenuState.SETTING_BATTLE_PARTICLE:
            case MenuState.REDEEM:
            case MenuState.REDEEM_INNER:
            case MenuState.FAQS:
            case MenuState.BUG_REPORT:
            case MenuState.CREDIT:
                // With no buffer the target is MENU. Otherwise entries are popped until one equals
                // CurrentState or the buffer is empty, and the last popped entry is the target.
                // Example: on SETTING_LANGUAGE with buffer [SETTING], SETTING is popped, the
                // buffer empties, and SETTING slides back in.
                MenuState targetState = MenuState.MENU;
                if (Navigation.instance.MenuBuffer != null)
                {
                    do
                    {
                        targetState = Navigation.instance.MenuBuffer.Pop();
                    }
                    while (targetState != this.CurrentState && Navigation.instance.MenuBuffer.size > 0);
                }

                this.Show(targetState, true);
                break;
            default:
                this.ShowMenu();
                break;
        }
    }

    /// <summary>
    /// Puts the menu page and its clipping panel back at the origin, with zero clip offset and zero
    /// horizontal anchor offsets, so the next showing starts unshifted. It then hides every page
    /// object and calls Hide on the controllers that have their own teardown.
    /// </summary>
    public void HideAllController()
    {
        Utils.setPosition(this.MenuController.gameObject, 0, 0, 0);
        UIPanel panel = this.MenuController.GetComponent<UIPanel>();
        panel.clipOffset = Vector2.zero;
        panel.leftAnchor.absolute = 0;
        panel.rightAnchor.absolute = 0;

        Utils.Hide(this.MenuController.gameObject);
        Utils.Hide(this.PlayerInfoController.gameObject);
        Utils.Hide(this.RecordController.gameObject);
        Utils.Hide(this.NewsController.gameObject);
        Utils.Hide(this.GalleryController.gameObject);
        Utils.Hide(this.KomaController.gameObject);
        Utils.Hide(this.StoryController.gameObject);
        Utils.Hide(this.Story2Controller.gameObject);
        Utils.Hide(this.UnitCollectionController.gameObject);
        Utils.Hide(this.SettingController.gameObject);
        Utils.Hide(this.FaqsController.gameObject);
        Utils.Hide(this.BugReportController.gameObject);
        Utils.Hide(this.CreditController.gameObject);
        Utils.Hide(this.RedeemController.gameObject);
        Utils.Hide(this.RedeemController.InnerContainer.gameObject);

        this.UnitCollectionController.Hide();
        this.GalleryController.Hide();
        this.KomaController.Hide();
        this.StoryController.Hide();
        this.FaqsController.Hide();
    }
}
