/*
 * Drives the home screen. Awake wires the buttons, sets the badges and, once cutscene 148 is
 * complete, queues the start-up popups (ads, login bonus and offer) and the deal counter.
 * _loadImage is a coroutine that loads the active team's sprites and waits until every load
 * reports back. It then sends the player to the next unfinished cutscene step. UpdateOffer runs
 * each FixedUpdate to keep the offer button current, Show and UpdateNotification refresh the gift
 * and emblem badges, and Hide destroys the panel.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class HomePanel : MonoBehaviour {

    /// <summary>
    /// The single live panel. Awake sets it and OnDestroy nulls it; HomeUnitSprite calls
    /// CharacterButtonClick through it.
    /// </summary>
    public static HomePanel instance;

    public GameObject Container;
    public UIButton MenuButton;
    public UIButton GiftButton;
    public UIButton GameCenterButton;
    public Transform EmblemButton;
    public Transform EventButton;
    /// <summary>
    /// Team slots, indexed like the active team's TeamUnitStorageID list. The slot at
    /// team.CharacterPosition also shows the character.
    /// </summary>
    public GameObject[] UnitContainer;
    public GameObject FacebookSyncNotification;
    public GameObject DimentionGateNotification;
    public GameObject EmblemNotification;
    public UI2DSprite CharacterButtonImage;
    public GameObject mEmblemPanel;

    public GameObject OfferButton;
    public GameObject OfferDiscountLabelContainer;
    public UILabel OfferDiscountLabel;
    public GameObject OfferBonusLabelContainer;
    public UILabel OfferBonusLabel;
    public GameObject OfferEventLabelContainer;
    public UILabel OfferExpiredLabel;

    public UITable ButtonTable;
    public UILabel DealLabel;

    public GameObject BeginnerMissionButton;
    public GameObject BeginnerMissionNotification;
    public UILabel BeginnerMissionNotificationLabel;
    public GameObject MissionNotification;
    public UILabel MissionNotificationLabel;

    public MissionContainer NormalMission;
    public BeginnerMissionContainer BeginnerMission;

    public GameObject QuestCursor;
    public GameObject VortexCursor;
    public GameObject CharacterCursor;

    void Awake() {
        instance = this;

        // Handlers are bound by method name to the instances of the other panels as they stand
        // when this Awake runs.
        MenuButton.onClick.Add(new EventDelegate(MenuPanel.instance, "ShowMenu"));
        GiftButton.onClick.Add(new EventDelegate(GiftPanel.instance, "Show"));

        // The achievements button gets shown and given a handler only on iOS with a signed-in
        // user; otherwise it keeps its scene state.
        if (ConfigGame.deviceType == "ios" && GameCenter.instance.IsLogin) {
            GameCenterButton.gameObject.SetActive(true);
            GameCenterButton.onClick.Add(new EventDelegate(GameCenterShow));
        }

        // The sync prompt is shown for any stored login type other than the literal compared here.
        FacebookSyncNotification.SetActive(PlayerPrefs.GetString("LoginType") != "jalberix");

        // The badge shows how many units have pending quests and is hidden when that count is
        // zero.
        if (GameManager.instance.UserObj.OUnit.CountUnitQuest() > 0) {
            Utils.Show(DimentionGateNotification);
            DimentionGateNotification.transform.GetChild(0).GetComponent<UILabel>().text = GameManager.instance.UserObj.OUnit.CountUnitQuest().ToString();
        } else {
            Utils.Hide(DimentionGateNotification);
        }

        // Everything in this block waits for cutscene 148, so players who have not reached it see
        // none of these popups or the deal counter.
        if (GameManager.instance.UserObj.CompleteCutscene.Contains(148)) {
            // A stored value of 2 is logged once and then advanced to 3, so this screen event is
            // not sent again.
            if (PlayerPrefs.GetInt("NewUserFirstTime") == 2) {
                GoogleAnalyticsV4.instance.LogScreen("LoginBonusNewUser2");
                PlayerPrefs.SetInt("NewUserFirstTime", 3);
            }

            // The GameManager flag is cleared before the check, so this popup is considered once
            // until something sets the flag again.
            if (GameManager.instance.IsShowPopupAds) {
                GameManager.instance.IsShowPopupAds = false;
                bool isShowAds = GameManager.instance.GameData.Ads.Count > 0;
                // Example: on bonus day 5 with the opt-out pref unset, this is true. On day 8, or
                // with the opt-out set to 1, it is false.
                bool isShowBonus = GameManager.instance.UserObj.DailyBonus.Day <= 7 && PlayerPrefs.GetInt("DoNotShowLoginBonusPopupAds") == 0;
                if (isShowAds || isShowBonus) {
                    GameManager.instance.LoadPanel("Main/PopupAdPanel");
                }
            }

            if (GameManager.instance.UserObj.DailyBonus.Popup) {
                GameManager.instance.LoadPanel("Main/LoginBonusPanel");
            }

            // PopupOfferSaw is set to 1 here, so on these prefs the offer popup opens by itself
            // only once. Later openings go through the offer button.
            if (GameManager.instance.UserObj.Offer.isEnable && PlayerPrefs.GetInt("PopupOfferSaw") == 0 && GameManager.instance.IsShowGcoin) {
                if (PlayerPrefs.GetInt("NewUserFirstTime") == 0)
                    GoogleAnalyticsV4.instance.LogScreen("PaymentOfferFirstTime");
                PlayerPrefs.SetInt("PopupOfferSaw", 1);
                ShowOffer();
            }

            DealLabel.text = Utils.NumberFormat(GameManager.instance.UserObj.DealLeft);
            // Three days or fewer turns the counter red. DealButtonClick offers an extension in
            // the same range.
            if (GameManager.instance.UserObj.DealLeft <= 3) {
                DealLabel.color = Color.red;
            }
        }

        //Three day event
        EmblemButton.gameObject.SetActive(GameManager.instance.GameData.Item.EmblemSystem);
        // The lookups go by child name, so EventButton needs children named Notification and
        // Expire.
        EventButton.FindChild("Notification").gameObject.SetActive(GameManager.instance.GameData.Event.ThreeDayEventNew);
        EventButton.FindChild("Expire").GetComponent<UILabel>().text = GameManager.instance.GameData.Event.ThreeDayEventExpired;

        UpdateMission();
    }

    /// <summary>
    /// Shows the small loading indicator and requests badge progress. Inside the response callback
    /// it passes the data to UpdateGameCenter, opens the achievements UI, records
    /// EverShowGameCenter and hides the indicator.
    /// </summary>
    public void GameCenterShow() {
        int isEverForce = PlayerPrefs.GetInt("EverShowGameCenter");
        LoadingPanel.instance.ShowSmall();

        isEverForce = 0;

        if (isEverForce == 0) {
            RequestHelper.sendRequest("user/badge_progress", (data) => {
                GameManager.instance.UpdateGameCenter(data);
                Social.ShowAchievementsUI();
                PlayerPrefs.SetInt("EverShowGameCenter", 1);
                LoadingPanel.instance.Hide();
            });
        } else {
            Social.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// The beginner badge counts beginner entries marked complete, and the button is hidden when
    /// there is no beginner section at all. The regular badge counts daily, weekly and monthly
    /// missions that are complete but not yet received. For example, 2 daily and 1 monthly give
    /// "3". Each badge is hidden at zero.
    /// </summary>
    public void UpdateMission() {
        if (GameManager.instance.UserObj.Mission.HasKey("beginner")) {
            int completeCount = 0;
            foreach (JSONClass child in GameManager.instance.UserObj.Mission["beginner"].Children) {
                if (child["complete"].AsBool) completeCount++;
            }
            if (completeCount > 0) {
                BeginnerMissionNotificationLabel.text = completeCount.ToString();
            } else {
                Utils.Hide(BeginnerMissionNotification);
            }
        }
        else {
            Utils.Hide(BeginnerMissionButton);
        }

        int missionCompleteCount = 0;
        List<string> missionType = new List<string>();
        missionType.Add("daily");
        missionType.Add("weekly");
        missionType.Add("monthly");
        foreach (string type in missionType) {
            foreach (JSONClass child in GameManager.instance.UserObj.Mission[type].Children) {
                if (!child["recieve"].AsBool && child["complete"].AsBool) missionCompleteCount++;
            }
        }

        if (missionCompleteCount > 0) {
            MissionNotificationLabel.text = missionCompleteCount.ToString();
        } else {
            Utils.Hide(MissionNotification);
        }
        
        // Hiding buttons changes the table's contents, so the reposition runs on the next frame.
        Utils.DoNextFrame(ButtonTable.Reposition);
    }

    #region Beginner Mission
    public void BeginnerMissionButtonClick() {
        // With more than one beginner set, the in-panel list opens. Otherwise BeginnerMissionPanel
        // is loaded and initialised with the first set.
        if (GameManager.instance.UserObj.Mission["beginner"].Count > 1) {
            BeginnerMission.Show();
        } else {
            GameManager.instance.LoadPanel("Main/BeginnerMissionPanel", () => {
                BeginnerMissionPanel.instance.Init(GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject);
            });
        }
    }
    #endregion

    #region Offer
    public void ShowOffer() {
        GameManager.instance.LoadPopupOffer();
    }

    /// <summary>
    /// Runs every fixed step, so the button, label and countdown follow the offer without any other
    /// refresh call.
    /// </summary>
    void FixedUpdate() {
        UpdateOffer();
    }

    void UpdateOffer() {
        // Both the offer's isEnable and IsShowGcoin must hold. Otherwise the whole button is
        // hidden.
        if (GameManager.instance.UserObj.Offer.isEnable && GameManager.instance.IsShowGcoin) {
            Utils.Show(OfferButton);
            // One label container is shown per type. Event and any other type fall through to the
            // event container, which gets no text here.
            switch (GameManager.instance.UserObj.Offer.Type) {
                case Offer.OfferType.Discount:
                    Utils.Hide(OfferBonusLabelContainer, OfferEventLabelContainer);
                    Utils.Show(OfferDiscountLabelContainer);
                    OfferDiscountLabel.text = GameManager.instance.UserObj.Offer.Label;
                    break;
                case Offer.OfferType.Bonus:
                    Utils.Hide(OfferDiscountLabelContainer, OfferEventLabelContainer);
                    Utils.Show(OfferBonusLabelContainer);
                    OfferBonusLabel.text = GameManager.instance.UserObj.Offer.Label;
                    break;
                case Offer.OfferType.Event:
                default:
                    Utils.Hide(OfferDiscountLabelContainer, OfferBonusLabelContainer);
                    Utils.Show(OfferEventLabelContainer);
                    break;
            }
            // Reformatted each step, so the remaining time counts down on screen.
            OfferExpiredLabel.text = Utils.timeToLongString(GameManager.instance.UserObj.Offer.TimeLeft, true, true);
        } else {
            Utils.Hide(OfferButton);
        }
    }

    public void OnClickOfferButton() {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        // Discount offers reopen the offer popup and every other type opens the shop. The click
        // sound plays even when the offer is disabled and nothing opens.
        if (GameManager.instance.UserObj.Offer.isEnable) {
            switch (GameManager.instance.UserObj.Offer.Type) {
                case Offer.OfferType.Discount:
                    GameManager.instance.LoadPopupOffer();
                    break;
                case Offer.OfferType.Bonus:
                case Offer.OfferType.Event:
                default:
                    ShopPanel.instance.Show();
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// Each sprite load that starts adds 1 to sum, and its completion callback adds 1 to progress.
    /// Example: three filled team slots plus the character give a sum of 4, and the wait loop
    /// yields frame by frame until all four callbacks have fired.
    /// </summary>
    public IEnumerator _loadImage() {
        CharacterButtonImage.sprite2D = IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job");
        CharacterButtonImage.SetDimensions(60, 60);


        int sum = 0;
        int progress = 0;

        Team team = GameManager.instance.UserObj.OUnit.Team(GameManager.instance.UserObj.ActiveTeamID);

        List<int?> teamUnitStorageID = team.TeamUnitStorageID;
        // Indexes the storage list once per container, so TeamUnitStorageID needs at least
        // UnitContainer.Length entries. Empty slots are hidden.
        for (int i = 0; i < UnitContainer.Length; i++) {
            if (teamUnitStorageID[i].HasValue) {
                Utils.Show(UnitContainer[i]);

                UnitData unit = GameManager.instance.UserObj.OUnit.Unit(teamUnitStorageID[i].Value).Data;
                unit.SetShadow(UnitContainer[i].transform.GetChild(0).GetComponent<UISprite>(), false);

                // A StorageID on the slot makes its HomeUnitSprite open that unit's info when
                // clicked.
                UnitContainer[i].GetComponent<HomeUnitSprite>().StorageID = teamUnitStorageID[i].Value;

                sum++;
                StartCoroutine(UnitContainer[i].GetComponent<SpriteHelper>().LoadUnitIdle(unit, () => {
                    progress++;
                }));
            } else {
                Utils.Hide(UnitContainer[i]);
            }
        }

        // Shown after the loop, so the character slot appears even if the loop hid it as an empty
        // unit slot. Its StorageID is not set here.
        Utils.Show(UnitContainer[team.CharacterPosition]);
        GameManager.instance.UserObj.Character.SetShadow(UnitContainer[team.CharacterPosition].transform.GetChild(0).GetComponent<UISprite>(), false);

        sum++;
        StartCoroutine(UnitContainer[team.CharacterPosition].GetComponent<SpriteHelper>().LoadCharacterIdle(() => {
            progress++;
        }));

        // The routing below starts only after every sprite callback has arrived.
        while (progress < sum) {
            yield return null;
        }

        float posY = GameManager.instance.getGridScaleY;

        // Runs only when no plot panel exists, and the first missing cutscene in this order picks
        // the step. Missing 1 or 2 starts the plot, 3 or 6 opens quests, and 4 or 5 opens the
        // town, each after 0.5 s. Missing 148 either plays the plot or, below 100 honor points, is
        // marked complete on the server and the menu music starts. When all of them are present,
        // menu music starts.
        if (PlotPanel.instance == null) {
            if (!GameManager.instance.UserObj.CompleteCutscene.Contains(1) || !GameManager.instance.UserObj.CompleteCutscene.Contains(2)) {
                Loader.plotPanel(HeaderFooterPanel.instance.gameObject, () => PlotPanel.instance.Init(1));
            }
            else if (!GameManager.instance.UserObj.CompleteCutscene.Contains(3)) {
                Utils.DoNextSecs(0.5f, GameManager.instance.LoadQuestPanel);
            }
            else if (!GameManager.instance.UserObj.CompleteCutscene.Contains(4) || !GameManager.instance.UserObj.CompleteCutscene.Contains(5)) {
                Utils.DoNextSecs(0.5f, () => GameManager.instance.LoadTownPanel());
            }
            else if (!GameManager.instance.UserObj.CompleteCutscene.Contains(6)) {
                Utils.DoNextSecs(0.5f, GameManager.instance.LoadQuestPanel);
            }
            else if (!GameManager.instance.UserObj.CompleteCutscene.Contains(148)) {
                if (GameManager.instance.UserObj.HonorPoint < 100) {
                    RequestHelper.sendRequest(ConfigUrl.CompleteCutscene(148));
                    SoundManager.BGM.Play(SoundManager.BGM.Menu, true);
                } else {
                    Loader.plotPanel(HeaderFooterPanel.instance.gameObject, () => PlotPanel.instance.Init(148));
                }
            }
            else {
                SoundManager.BGM.Play(SoundManager.BGM.Menu, true);
            }
        }
    }

    /// <summary>
    /// Sets Home as the current page, shows the menu bar and container, then refreshes the gift and
    /// emblem badges.
    /// </summary>
    public void Show() {
        Navigation.instance.GoTo(Navigation.GamePage.Home);

        HeaderFooterPanel.instance.MenuBar.Show();
        Utils.Show(Container);

        UpdateNotification();
    }

    public void UpdateNotification() {
        if (GameManager.instance.UserObj.Gifts.ByID.Count > 0) {
            // The gift badge is the button's first child, and its count label is the badge's own
            // first child.
            var label = GiftButton.transform.GetChild(0);
            Utils.Show(label.gameObject);
            label.GetChild(0).GetComponent<UILabel>().text = GameManager.instance.UserObj.Gifts.ByID.Count.ToString();
        }
        else {
            Utils.Hide(GiftButton.transform.GetChild(0).gameObject);
        }

        // While the user owns fewer than 5 emblems, any new emblem lights the dot. From 5 upward,
        // it lights only when the best new rarity beats the best owned one: owned max 3 with new
        // max 4 shows it, new max 3 does not. IDs missing from OItem.Items are skipped.
        bool hasEmblemNotification = false;
        if (GameManager.instance.UserObj.NewEmblem.Count > 0) {
            if (GameManager.instance.UserObj.Emblem.Count < 5) {
                hasEmblemNotification = true;
            }
            else {
                int maxRarityNewEmblem = 0;
                int maxRarityCurrentEmblem = 0;
                for (int i = 0; i < GameManager.instance.UserObj.NewEmblem.Count; i++) {
                    if (GameManager.instance.UserObj.OItem.Items.ContainsKey(GameManager.instance.UserObj.NewEmblem[i])) {
                        int rarity = GameManager.instance.UserObj.OItem.Items[GameManager.instance.UserObj.NewEmblem[i]].Data.Rarity;
                        if (rarity > maxRarityNewEmblem) maxRarityNewEmblem = rarity;
                    }
                }
                for (int i = 0; i < GameManager.instance.UserObj.Emblem.Count; i++) {
                    if (GameManager.instance.UserObj.OItem.Items.ContainsKey(GameManager.instance.UserObj.Emblem[i].AsString)) {
                        int rarity = GameManager.instance.UserObj.OItem.Items[GameManager.instance.UserObj.Emblem[i].AsString].Data.Rarity;
                        if (rarity > maxRarityCurrentEmblem) maxRarityCurrentEmblem = rarity;
                    }
                }
                if (maxRarityCurrentEmblem < maxRarityNewEmblem) hasEmblemNotification = true;
            }
        }
        EmblemNotification.SetActive(hasEmblemNotification);
    }

    public void QuestButton() {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        GameManager.instance.LoadQuestPanel();
    }

    public void DimensionButton() {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        GameManager.instance.LoadVortextPanel();
    }

    /// <summary>
    /// Destroys the whole panel object rather than only hiding it, then unloads assets that are no
    /// longer referenced.
    /// </summary>
    public void Hide() {
        Utils.Hide(Container);

        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }

    void OnDestroy() {
        // Nulls the static reference, so code that checks HomePanel.instance for null does not
        // treat a destroyed panel as live.
        instance = null;
    }

    public void BattleTestLoad() {
        SceneController.instance.LoadLevel("BattleTest");
    }

    public void CutSceneTestLoad() {
        SceneController.instance.LoadLevel("CutSceneTest");
    }

    public void DarklordLoad() {
        SoundManager.BGM.Pause();
        GameManager.instance.BattleMode = "darklord";
        GameManager.instance.LoadBattle();
    }

    public void CharacterButtonClick() {
        // Both GameManager callbacks are assigned before LoadCharacterInfo starts. After character
        // info, this panel is destroyed and the unit panel loads in the background. After the unit
        // panel, the loading overlay hides and the panel is marked as opened from home.
        GameManager.instance.AfterLoadUnitPanel = () => {
            LoadingPanel.instance.Hide();
            UnitPanel.instance.isFromHome = true;
        };
        GameManager.instance.AfterLoadCharacterInfo = () => {
            instance.Hide();
            GameManager.instance.LoadUnitPanelInBackground();
            LoadingPanel.instance.Block(false);
        };
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        GameManager.instance.LoadCharacterInfo();
        LoadingPanel.instance.stayCount++;
        GoogleAnalyticsV4.instance.LogEvent("Home", "CharacterButton", "CharacterButton", 1);
    }

    /// <summary>
    /// Each call creates a new emblem panel one UIPanel depth above this one, so it draws on top,
    /// and parents it under Container.
    /// </summary>
    public void LoadEmblemPanel() {
        GameObject EmblemPanel = Instantiate(mEmblemPanel) as GameObject;
        UIPanel panel = EmblemPanel.GetComponent<UIPanel>();
        panel.depth = gameObject.GetComponent<UIPanel>().depth + 1;

        Transform tr = EmblemPanel.transform;
        tr.parent = Container.transform;
        // Assigning transform.parent keeps world scale, so local scale is reset to one in the
        // container's space.
        tr.localScale = Vector3.one;
    }

    public void DealButtonClick() {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        // Zero or fewer days left opens the purchase popup. Four or more only shows the days left.
        // One to three asks about an extension, and Yes opens the shop.
        if (GameManager.instance.UserObj.DealLeft <= 0) {
            GameManager.instance.LoadPopupDeal();
        } else {
            string message = "30d Deal: " + Localization.Get("var_days_left", GameManager.instance.UserObj.DealLeft);
            if (GameManager.instance.UserObj.DealLeft > 3) {
                MessageBoxPanel.instance.Show(string.Empty, message);
            } else {
                MessageBoxPanel.instance.Show(string.Empty, message + "\n" + Localization.Get("extend_deal_question"), MessageBoxPanel.Type.YesNo, ShopPanel.instance.Show);
            }
        }
        GoogleAnalyticsV4.instance.LogEvent("Home", "DealButton", "DealButton", 1);
    }

    //Three day event
    public void EventButtonClick() {
        GameObject description = EventButton.FindChild("Description").gameObject;
        // Each click toggles the description, and the label text is set only when it becomes
        // visible.
        description.SetActive(!description.activeSelf);

        bool isNew = GameManager.instance.GameData.Event.ThreeDayEventNew;
        EventButton.FindChild("Notification").gameObject.SetActive(isNew);

        if (description.activeSelf) {
            if (isNew) {
                // The prefix is NGUI color markup around "(New)". The event name comes from a
                // localization key built from ThreeDayEventID.
                EventButton.FindChild("Description/Label").GetComponent<UILabel>().text = "[D5B742FF](New)[-]" + Localization.Get(string.Format("data_3_day_event_name_{0}", GameManager.instance.GameData.Event.ThreeDayEventID));
            } else {
                EventButton.FindChild("Description/Label").GetComponent<UILabel>().text = Localization.Get(string.Format("data_3_day_event_name_{0}", GameManager.instance.GameData.Event.ThreeDayEventID));
            }
        }

        // Records the current event ID as seen on every click, whether the description opened or
        // closed.
        PlayerPrefs.SetInt("SeenThreeDayEvent", GameManager.instance.GameData.Event.ThreeDayEventID);
        GoogleAnalyticsV4.instance.LogEvent("Home", "3DayEventButton", "3DayEventButton", 1);
    }

    public void LoginBonusButtonClick() {
        // Sets the same Popup flag that Awake checks, then loads the login bonus panel on demand.
        GameManager.instance.UserObj.DailyBonus.Popup = true;
        GameManager.instance.LoadPanel("Main/LoginBonusPanel");
    }
}
