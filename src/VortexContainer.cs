/*
 * Builds and shows the vortex list, a scrolling table with one row per dungeon or event read from
 * a server JSON payload, and a separate koma gallery grid. Every Show overload starts the show
 * coroutine on the GameManager, which clears the table, stores the payload in Data, appends rows
 * through the Render methods in a fixed order, then either reveals the page directly or animates
 * back from the quest page. Each row is a copy of vortexItemPrototype whose VortexItem.onClick
 * opens the matching quest view. RenderKoma and ExitKoma open and close the gallery, which loads
 * thumbnails asynchronously into a grid with a fixed number of slots.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class VortexContainer : MonoBehaviour
{
    public GameObject vortexItemPrototype;
    public UILabel TimeLabel;
    public UIScrollView ScrollView;
    public UITable Table;
    /// <summary>
    /// Payload of the last rebuilt list; the parameterless and callback-only Show overloads
    /// re-render from it, and the metal gate response updates its metal_gate entry.
    /// </summary>
    public JSONNode Data;
    public GameObject Cursor;

    /// <summary>
    /// Raised while the special event banner image loads; RenderEventSP polls it each frame until
    /// the image callback clears it.
    /// </summary>
    [HideInInspector]
    public bool Loading;

    /// <summary>
    /// Metal gate row from the latest rebuild; its click handler is replaced once the gate opens.
    /// </summary>
    [HideInInspector]
    public GameObject MetalDungeon;

    /// <summary>
    /// Unit quest row from the latest rebuild, or null if no unit_duel object has been rendered
    /// yet; EnterUnitQuest invokes its click handler.
    /// </summary>
    VortexItem UnitQuestVortexItem;

    public GameObject KomaNotificationIcon;
    public GameObject KomaContainer;
    public GameObject KomaNavigationContainer;
    /// <summary>
    /// One slot per possible koma, sized MaxKomaCount plus MaxEventKomaCount, each holding either a
    /// thumbnail or an unknown placeholder.
    /// </summary>
    GameObject[] ThumbIcon;
    int MaxKomaCount;
    int MaxEventKomaCount;
    List<string> KomaList;
    List<string> EventKomaList;
    /// <summary>
    /// Unlocked regular and event komas merged and cut to the name before the first underscore;
    /// AllKomaPageList is a parallel list of page numbers.
    /// </summary>
    List<string> AllKomaList;
    List<string> KomaNewList;
    List<string> EventKomaNewList;
    List<int> AllKomaPageList;
    UIScrollView KomaScrollView;
    UIGrid KomaGrid;
    GameObject ThumbPrototype;
    GameObject ThumbUnknownPrototype;

    System.Action emptyDelegate = () => { };
    /// <summary>
    /// Runs once at the end of show and is then reset, so a tutorial centering action set during
    /// rendering fires only for that show.
    /// </summary>
    System.Action afterShow = () => { };

    // Koma
    [HideInInspector] public List<GalleryThumb> galleryThumbs = new List<GalleryThumb>();

    /// <summary>
    /// Anchors the gallery panel with zero offsets to the object tagged ContainerExcludeMenu, which
    /// must exist when this component starts.
    /// </summary>
    void Start()
    {
        KomaContainer.GetComponent<UIPanel>().SetAnchor(GameObject.FindGameObjectWithTag("ContainerExcludeMenu"), 0, 0, 0, 0);
    }

    public Coroutine Show()
    {
        // Re-renders from the stored Data and, since isMainPage is false, returns by animating
        // back from the quest page.
        return Show(() => { });
    }

    public Coroutine Show(System.Action cb)
    {
        return Show(Data, false, cb);
    }

    public Coroutine Show(JSONNode data, System.Action cb)
    {
        // A payload passed in by the caller is shown as the main page, without the back animation.
        return Show(data, true, cb);
    }

    public Coroutine Show(JSONNode data, bool isMainPage, System.Action cb)
    {
        // The coroutine is hosted by the GameManager rather than by this component.
        return GameManager.instance.StartCoroutine(show(data, isMainPage, cb));
    }

    public IEnumerator show(
        JSONNode data, 
        bool isMainPage,
        System.Action cb)
    {
        // Pins the background's top edge to the status bar background with no offset.
        var backgroundSprite = transform.FindChild("Background").GetComponent<UI2DSprite>();
        backgroundSprite.topAnchor.target = GameObject.FindGameObjectWithTag("StatusBarBackground").transform;
        backgroundSprite.topAnchor.absolute = 0;

        VortexPanel.instance.currentState = VortexPanel.VortexState.Vortex;
        Navigation.instance.GoTo(Navigation.GamePage.Vortex);

        // Drops the last nine characters of server_time for display, so a 19-character value shows
        // its first 10; the value must be at least nine characters long.
        TimeLabel.text = data["server_time"].AsString.Substring(0, data["server_time"].AsString.Length - 9);

        // Rows are rebuilt only when no payload is stored yet or the new payload serializes to the
        // same text as Data; Show() passes Data itself, so it always rebuilds. Otherwise the
        // existing rows stay and only the page transition runs.
        if (Data == null || data.ToString() == Data.ToString())
        {
            // Both prefabs start loading up front, and each is awaited only under the condition
            // that needs it.
            ResourceRequest requestEventSPBanner = Resources.LoadAsync<GameObject>("Main/Vortex/EventSPBanner");
            ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");

            // The server marks a missing special event with the JSON string null, whose serialized
            // form includes the quotes; RenderEventSP applies the same test.
            if (data["special_event"].ToString() != "\"null\"")
                yield return requestEventSPBanner;
 
            if (Table.transform.childCount > 2)
                yield return requestEmptyQuestBar;
            
            // Old rows are cleared before the new payload becomes Data, and the rows below are
            // appended in this order.
            Utils.ClearTable(Table);
            Data = data;

            // Stores the payload's completed and unlocked event arrays on the user's event state.
            GameManager.instance.UserObj.Event.Complete = data["complete"].AsArray;
            GameManager.instance.UserObj.Event.Unlock = data["unlock"].AsArray;

            // 슈퍼 던전
            yield return GameManager.instance.StartCoroutine(RenderEventSP(data["special_event"], requestEventSPBanner));
            // 대파 선발전
            RenderDamageContest (data ["dmg_contest"].AsObject);

            // 일반 던전 / 문라이트 던전
            RenderDailyQuest(data);
            RenderMetalGate(data["metal_gate"]);
            RenderUnitQuest(data["unit_duel"].AsObject);

            // Awaited because each period event row waits for its banner image before the next row
            // is made.
            yield return GameManager.instance.StartCoroutine(RenderPeriodEvent(data["period_event"].AsObject));

            // With more than two rows, an empty bar is appended last; its drag component forwards
            // drags to the list's scroll view.
            if (Table.transform.childCount > 2)
            {
                var EmptyBar = (GameObject) Instantiate(requestEmptyQuestBar.asset as GameObject);
                EmptyBar.transform.parent = Table.transform;
                EmptyBar.transform.localScale = Vector3.one;
                EmptyBar.AddComponent<UIDragScrollView>().scrollView = ScrollView;
            }
        }
        
        // Yields one frame before the page is revealed, whether or not rows were rebuilt.
        yield return null;

        if (isMainPage)
        {
            // Hides the other vortex panel children before showing this one.
            VortexPanel.instance.HideAllChildren();
            Utils.Show(gameObject);

            // The table is laid out and a frame passes before the scroll view resets, so the reset
            // uses the new layout; another frame passes before the callbacks run.
            VortexPanel.instance.vortexContainer.Table.Reposition();
            yield return null; 
            VortexPanel.instance.vortexContainer.ScrollView.ResetPosition();
            yield return null;
        }
        else
        {
            // Animates from the quest page back to this list. The first callback hides navigation,
            // the special event and damage contest views and makes the list panel invisible; the
            // second lays out the table and resets the scroll.
            PageController.instance.AnimateSubPageBackword(
                VortexPanel.instance.vortexQuestContainer.gameObject, 
                gameObject, 
                () => {
                    Navigation.instance.Hide();
                    Utils.Hide(VortexPanel.instance.vortexQuestContainer.SpecialEvent.gameObject);
                    Utils.Hide(VortexPanel.instance.vortexQuestContainer.DamageContest.gameObject);
                    Utils.Invisible(VortexPanel.instance.vortexContainer.ScrollView.GetComponent<UIPanel>());
                }, () => {
                    VortexPanel.instance.vortexContainer.Table.Reposition();
                    VortexPanel.instance.vortexContainer.ScrollView.ResetPosition();
                    Utils.Invisible(VortexPanel.instance.vortexContainer.ScrollView.GetComponent<UIPanel>(), true);
                });
        }

        HeaderFooterPanel.instance.MenuBar.Hide();

        // Callback
        if (cb != null)
            cb();

        // afterShow runs after the caller's callback and is then replaced with an empty action.
        afterShow();
        afterShow = () => { };
    }

    void RenderDamageContest (JSONClass obj)
    {
        // AsObject yields null when dmg_contest is not a JSON object, so no row is added.
        if (obj != null)
        {
            var DungeonTrans = Instantiate (vortexItemPrototype).transform;
            // This row gets a fixed height of 300.
            DungeonTrans.GetComponent<UIWidget> ().height = 300;
            DungeonTrans.GetComponent<UIDragScrollView> ().scrollView = ScrollView;
            DungeonTrans.parent = Table.transform;
            DungeonTrans.localScale = Vector3.one;

            DungeonTrans.GetComponent<VortexItem> ().SetDamageContest (obj ["time_left"].AsString);
            DungeonTrans.GetComponent<VortexItem> ().Key = "damage_contest";
            // The click handler captures the whole contest object.
            DungeonTrans.GetComponent<VortexItem> ().onClick = () => {
                VortexPanel.instance.vortexQuestContainer.ShowDamageContest (obj);
            };
        }
    }

    void RenderDailyQuest(JSONNode data)
    {
        // Each key in the group's data becomes a row whose background sprite has the key's name
        // and whose label shows the group name.
        var eventGroup = GameManager.instance.EventGroupData.get(data["daily_dungeon_group_id"].AsInt);

        foreach (var key in eventGroup.Data.Keys)
        {
            var DungeonTrans = Instantiate(vortexItemPrototype).transform;
            DungeonTrans.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            DungeonTrans.parent = Table.transform;
            DungeonTrans.localScale = Vector3.one;
            DungeonTrans.FindChild("BackgroundSprite").GetComponent<UISprite>().spriteName = key;
            DungeonTrans.FindChild("Label").GetComponent<UILabel>().text = eventGroup.Name;

            DungeonTrans.GetComponent<VortexItem>().Key = key;
            // The click re-reads the group id from data when pressed and records
            // daily_dungeon_group_id as the event type.
            DungeonTrans.GetComponent<VortexItem>().onClick = () => 
                ShowVortexQuest(data, "daily_dungeon_group_id");
        }

        // When lunar_event reads as true, the same field is read again as an int group id, and its
        // keys add rows the same way.
        if (data["lunar_event"].AsBool)
        {
            eventGroup = GameManager.instance.EventGroupData.get(data["lunar_event"].AsInt);

            foreach (var key in eventGroup.Data.Keys)
            {
                var DungeonTrans = Instantiate(vortexItemPrototype).transform;
                DungeonTrans.GetComponent<UIDragScrollView>().scrollView = ScrollView;
                DungeonTrans.parent = Table.transform;
                DungeonTrans.localScale = Vector3.one;
                DungeonTrans.FindChild("BackgroundSprite").GetComponent<UISprite>().spriteName = key;
                DungeonTrans.FindChild("Label").GetComponent<UILabel>().text = eventGroup.Name;

                DungeonTrans.GetComponent<VortexItem>().Key = key;
                DungeonTrans.GetComponent<VortexItem>().onClick = () => 
                    ShowVortexQuest(data, "lunar_event");
            }
        }
    }

    void RenderMetalGate(JSONNode data)
    {
        // The metal gate row is added on every rebuild and kept in MetalDungeon.
        var DungeonTrans = Instantiate(vortexItemPrototype).transform;
        MetalDungeon = DungeonTrans.gameObject;
        DungeonTrans.gameObject.GetComponent<UIDragScrollView>().scrollView = ScrollView;
        DungeonTrans.parent = Table.transform;
        DungeonTrans.localScale = Vector3.one;

        // 튜토리얼
        if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
        {
            // The single beginner entry is read through FirstValue; the codename
            // mission_beginner_13 moves the tutorial cursor onto this row and schedules centering
            // on it through afterShow.
            var data2 = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
            if (data2["codename"].AsString == "mission_beginner_13")
            {
                Utils.Show(Cursor);
                Cursor.transform.parent = DungeonTrans;
                Cursor.transform.localPosition = Vector3.zero;
                // A centering component is added to the table and handed to the scroll view so
                // afterShow can center once layout is done.
                ScrollView.centerOnChild = Table.gameObject.AddComponent<UICenterOnChild>();
                afterShow = () => ScrollView.centerOnChild.CenterOn(DungeonTrans);
            }
        }

        MetalDungeon.GetComponent<VortexItem>().Key = "metal";

        // The string close means the gate is shut; any other value is read as an int and shown as
        // remaining time.
        if (data.AsString == "close")
        {
            DungeonTrans.FindChild("BackgroundSprite").GetComponent<UISprite>().spriteName = "metal";

            // Counts owned items whose id matches the metal_key entry of the premium item table.
            int currentKeys = GameManager.instance.UserObj.OItem.CountByID(
                GameManager.instance.GameData.Item.ItemPremium["metal_key"].AsInt);

            var Label = DungeonTrans.FindChild("Label").GetComponent<UILabel>();
            Label.text = Localization.Get("keys_owned") + " : " + currentKeys;
            // Offsets the label 15 units from its left anchor.
            Label.leftAnchor.absolute = 15;

            // 0개가 아니면 활성화시킴
            if (currentKeys > 0)
            {
                // With at least one key, a click asks for confirmation, then shows a small loading
                // panel and sends the open-gate request; the response updates Data and opens the
                // quest view.
                MetalDungeon.GetComponent<VortexItem>().onClick = () =>
                {
                    // 키 사용안내
                    MessageBoxPanel.instance.Show(Localization.Get("are_you_sure"),
                        Localization.Get("use_metal_key_to_open_the_gate"),
                        MessageBoxPanel.Type.YesNo, () =>
                        {
                            LoadingPanel.instance.ShowSmall();

                            // 황금문 여는 명령 전달
                            RequestHelper.sendRequest(ConfigUrl.EventOpenMetalGate, (_data) =>
                            {
                                GameManager.instance.lastEventType = "metal";
                                SendRequestEventOpenMetalGateCompleted(_data);
                                
								// The screen is logged only while the NewUserFirstTime preference
								// is 0 or unset, since GetInt falls back to 0.
								if(PlayerPrefs.GetInt("NewUserFirstTime",0) == 0)
								{
									GoogleAnalyticsV4.instance.LogScreen("MetalGateOpen");
								}
                            });
                        });
                };
            }
            // 0개면 비활성화
            else
            {
                // With zero keys, a click only shows the not-enough-keys message.
                MetalDungeon.GetComponent<VortexItem>().onClick = () =>
                {
                    MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_metal_key"));
                };
            }
        }
        else
        {
            // Open gate: activated sprite, remaining time as the label, and a click that opens the
            // quest container with 9.
            VortexPanel.instance.vortexContainer.MetalDungeon.transform
                .FindChild("BackgroundSprite").GetComponent<UISprite>().spriteName = "metal_activated";
            VortexPanel.instance.vortexContainer.MetalDungeon.transform
                .FindChild("Label").GetComponent<UILabel>().text = Utils.timeToString(data.AsInt);
            VortexPanel.instance.vortexContainer.MetalDungeon.GetComponent<VortexItem>().onClick = () =>
            {
                GameManager.instance.lastEventType = "metal";
                VortexPanel.instance.vortexQuestContainer.Show(9);
            };
        }
    }

    void RenderUnitQuest(JSONClass UnitDungeons)
    {
        // Skipped when unit_duel is not a JSON object, which leaves UnitQuestVortexItem unchanged.
        if (UnitDungeons != null)
        {
            var DungeonTrans = Instantiate(vortexItemPrototype).transform;
            DungeonTrans.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            DungeonTrans.parent = Table.transform;
            DungeonTrans.localScale = Vector3.one;

            // 튜토리얼
            if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
            {
                var data2 = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
                // Same tutorial check as the metal gate, but for codename mission_beginner_12 and
                // only when Cursor is set.
                if (Cursor != null && data2["codename"].AsString == "mission_beginner_12")
                {
                    Utils.Show(Cursor);
                    Cursor.transform.parent = DungeonTrans;
                    Cursor.transform.localPosition = Vector3.zero;
                    ScrollView.centerOnChild = Table.gameObject.AddComponent<UICenterOnChild>();
                    afterShow = () => ScrollView.centerOnChild.CenterOn(DungeonTrans);
                }
            }

            DungeonTrans.FindChild("BackgroundSprite").GetComponent<UISprite>().spriteName = "unit_quest";

            var Label = DungeonTrans.FindChild("Label").GetComponent<UILabel>();
            Label.color = Color.white;
            Label.BBCodeBold = true;
            Label.alignment = NGUIText.Alignment.Right;
            // Shows the number of unit dungeons, right aligned and padded with trailing spaces to
            // three characters: 7 gets two spaces, 12 gets one, and 100 or more gets none.
            Label.text = UnitDungeons.Count.ToString();

            for (var i = 3; i > UnitDungeons.Count.ToString().Length; i--)
                Label.text += " ";

            // Kept so EnterUnitQuest can trigger the same handler.
            UnitQuestVortexItem = DungeonTrans.GetComponent<VortexItem>();
            UnitQuestVortexItem.onClick = () => VortexPanel.instance.vortexQuestContainer.ShowUnitQuest(UnitDungeons);
        }
    }

    IEnumerator RenderPeriodEvent(JSONClass PeriodEvent)
    {
        if (PeriodEvent != null)
        {
            // Each group id key yields one row per event key in its event group, and the group's
            // value is passed as the time-left text.
            foreach (string GroupID in PeriodEvent.Keys)
            {
                var Event = GameManager.instance.EventGroupData.get(GroupID);

                foreach(var EventKey in Event.Data.Keys)
                {
                    var Dungeon = Instantiate(vortexItemPrototype);
                    Dungeon.GetComponent<UIDragScrollView>().scrollView = ScrollView;
                    var DungeonTrans = Dungeon.transform;
                    DungeonTrans.parent = Table.transform;
                    DungeonTrans.localScale = Vector3.one;

                    // Each row is awaited, so banners load one after another.
                    yield return GameManager.instance.StartCoroutine(
                        Dungeon.GetComponent<VortexItem>().SetPeriodEvent(int.Parse(GroupID), EventKey, PeriodEvent[GroupID]));
                }
            }
        }
    }

    public void ShowVortexQuest(JSONNode data, string type)
    {
        // Records the type, then opens the quest container with the group id stored under that
        // type in the given data.
        GameManager.instance.lastEventType = type;
        VortexPanel.instance.vortexQuestContainer.Show(data[type].AsInt);
    }

    void SendRequestEventOpenMetalGateCompleted(JSONNode _data)
    {
        // Writes the new metal_gate value into Data so a re-render from Data shows the gate open,
        // and points the row's click straight at the quest view before opening it.
        VortexPanel.instance.vortexContainer.Data["metal_gate"] = _data["metal_gate"].AsString;
        VortexPanel.instance.vortexContainer.MetalDungeon.GetComponent<VortexItem>().onClick =  () => VortexPanel.instance.vortexQuestContainer.Show(9);
        VortexPanel.instance.vortexQuestContainer.Show(9);
        LoadingPanel.instance.Hide();
    }

    public void EnterUnitQuest()
    {
        // Without a rendered unit quest row, an error is shown instead; otherwise the menu bar is
        // reset and the row's click handler runs.
        if (UnitQuestVortexItem != null)
        {
            MenuBarController.instance.Reset();
            UnitQuestVortexItem.onClick();
        }
        else
            MessageBoxPanel.instance.Show(Localization.Get("error_cannot_enter_unit_quest"));
    }

    IEnumerator RenderEventSP(JSONNode data, ResourceRequest req)
    {
        // Adds nothing when special_event is the string null.
        if (data.ToString() != "\"null\"")
        {
            // req must already be loaded; show waits for it under the same condition.
            var Dungeon = Instantiate(req.asset as GameObject);
            var DungeonTrans = Dungeon.transform;
            Dungeon.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            DungeonTrans.parent = Table.transform;
            DungeonTrans.localScale = Vector3.one;
            
            // Background
            var SpecialBanner = Dungeon.AddComponent<ImageHelper>();
            // Loading is raised before the image request and cleared in its callback, which finds
            // the banner by its clone name in the table; the loop waits one frame at a time until
            // then.
            Loading = true;
            SpecialBanner.Load("event/event_sp_banner.unity3d",
                new List<string> { "event_sp_banner" }, null, (Sprites) =>
            {
                var banner = VortexPanel.instance.vortexContainer.Table.transform.FindChild("EventSPBanner(Clone)");
                var sprite = banner.FindChild("Background2DSprite").GetComponent<UI2DSprite>();
                sprite.sprite2D = Sprites["event_sp_banner"];
                VortexPanel.instance.vortexContainer.Loading = false;
            });
            while (VortexPanel.instance.vortexContainer.Loading)
                yield return null;

            DungeonTrans.FindChild("Label").GetComponent<UILabel>().text = data["time_left"].AsString;
            Dungeon.GetComponent<VortexItem>().Key = "special_event";
            Dungeon.GetComponent<VortexItem>().onClick = () =>
                VortexPanel.instance.vortexQuestContainer.ShowSpecialEvent(data);

            // Stores the event's completed array on the user object once the row is ready.
            GameManager.instance.UserObj.EventSPComplete = data["complete"].AsArray;
        }
    }

    public void RenderKoma()
    {
        // Plays the menu sound and shows the loading panel, menu bar and gallery container, then
        // builds the gallery on the GameManager.
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        LoadingPanel.instance.ShowSmall();

        MenuBarController.instance.Show();
        Utils.Show(KomaContainer);

        GameManager.instance.StartCoroutine(_renderKoma());
    }

    IEnumerator _renderKoma()
    {
        // The panel prefab is loaded and placed under the gallery container on each open; ExitKoma
        // destroys it.
        var request = Resources.LoadAsync<GameObject>("Main/KomaPanel");
        yield return request;

        var ScrollViewTrans = ((GameObject)Instantiate(request.asset as GameObject)).transform;
        ScrollViewTrans.parent = KomaContainer.transform;
        ScrollViewTrans.localScale = Vector3.one;

        KomaScrollView = ScrollViewTrans.GetComponent<UIScrollView>();
        // Anchors the panel to fill the container, then moves its top edge to the first child of
        // the navigation container and applies the anchors.
        KomaScrollView.panel.SetAnchor(KomaContainer, 0, 0, 0, 0);
        KomaScrollView.panel.topAnchor.Set(KomaNavigationContainer.transform.GetChild(0), 0f, 0f);
        KomaScrollView.panel.ResetAndUpdateAnchors();
        KomaGrid = ScrollViewTrans.GetChild(0).GetComponent<UIGrid>();
        // Old grid children and thumb references are cleared before rebuilding.
        Utils.ClearGrid(KomaGrid);

        galleryThumbs.Clear();

        MaxKomaCount = GameManager.instance.GameData.MaxKoma;
        MaxEventKomaCount = GameManager.instance.GameData.MaxEventKoma;

        KomaList = GameManager.instance.UserObj.KomaUnlock;
        EventKomaList = GameManager.instance.UserObj.EventKomaUnlock;

        // Merged copy of the unlock lists; the loop below rewrites its entries in place, so
        // KomaList and EventKomaList keep their raw entries.
        AllKomaList = new List<string>(Utils.Merge(KomaList, EventKomaList));
        AllKomaPageList = new List<int>();

        for (int i = 0; i < AllKomaList.Count; i++)
        {
            // Splits on underscore: abc_3 becomes name abc with page 3, abc alone gets page 1, and
            // parts after the second are ignored.
            string[] KomaPathKey = AllKomaList[i].Split('_');
            AllKomaList[i] = KomaPathKey[0].Trim();
            if (KomaPathKey.Length > 1)
            {
                AllKomaPageList.Add(int.Parse(KomaPathKey[1]));
            }
            else
            {
                AllKomaPageList.Add(1);
            }
            
        }

        KomaNewList = GameManager.instance.UserObj.KomaNew;
        EventKomaNewList = GameManager.instance.UserObj.EventKomaNew;
        // One slot per possible koma, so locked ones get placeholders.
        ThumbIcon = new GameObject[MaxKomaCount + MaxEventKomaCount];

        // Thumbnails are built in a separate coroutine that is not awaited, so the analytics event
        // below is logged before they appear.
        GameManager.instance.StartCoroutine(CreateGalleryThumb());

        GoogleAnalyticsV4.instance.LogEvent("DimensionGate", "TopPanel", "DimensionGateKoma", 1);
    }

    IEnumerator CreateGalleryThumb()
    {
        // The two prefabs load only when neither is cached, and they stay cached until OnDestroy.
        if (ThumbPrototype == null && ThumbUnknownPrototype == null)
        {
            var requestGalleryThumb = Resources.LoadAsync<GameObject>("Main/Menu/GalleryThumb");
            var requestGalleryUnknown = Resources.LoadAsync<GameObject>("Main/Menu/GalleryUnknown");
            yield return requestGalleryThumb;
            yield return requestGalleryUnknown;

            ThumbPrototype = requestGalleryThumb.asset as GameObject;
            ThumbUnknownPrototype = requestGalleryUnknown.asset as GameObject;
        }

        ImageHelper imageHelper = new ImageHelper();
        Dictionary<string, Sprite> aThumb = new Dictionary<string, Sprite>();
        // Downloads sprites for every merged koma name and waits until done; thumbnails look up
        // their sprite in aThumb by that name.
        yield return GameManager.instance.StartCoroutine(
            imageHelper.DownloadAndCache("general/komas.unity3d", AllKomaList, null, (Sprites) =>
            {
                aThumb = Sprites;
            }));

        // Regular slots use AllKomaList[i]; event slots start at MaxKomaCount and map to the
        // AllKomaList entries that start at KomaList.Count.
        for (var i = 0; i < ThumbIcon.Length; i++)
        {
            // With MaxKomaCount 10, MaxEventKomaCount 5, three regular and two event komas, slots
            // 0–2 hold regular thumbs, 3–9 placeholders, 10–11 event thumbs using merged indexes 3
            // and 4, and 12–14 placeholders.
            if (i < KomaList.Count)
            {
                ThumbIcon[i] = Instantiate(ThumbPrototype) as GameObject;
                var Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();
                Thumb.SetImage(aThumb[AllKomaList[i]]);
                // The new badge compares the raw unlock entry, not the trimmed name.
                Thumb.SetNew(KomaNewList.Contains(KomaList[i]));
                Thumb.SetConfig(gameObject, i, AllKomaList, GlobalEnum.GalleryType.Koma, AllKomaPageList);
                galleryThumbs.Add(Thumb);
            }
            else if (i >= MaxKomaCount && i - MaxKomaCount < EventKomaList.Count)
            {
                ThumbIcon[i] = Instantiate(ThumbPrototype) as GameObject;
                var Thumb = ThumbIcon[i].GetComponent<GalleryThumb>();
                var allIndex = KomaList.Count + i - MaxKomaCount;
                Thumb.SetImage(aThumb[AllKomaList[allIndex]]);
                Thumb.SetNew(EventKomaNewList.Contains(EventKomaList[i - MaxKomaCount]));
                Thumb.SetConfig(gameObject, allIndex, AllKomaList, GlobalEnum.GalleryType.Koma, AllKomaPageList);
                galleryThumbs.Add(Thumb);
            }
            else
                ThumbIcon[i] = Instantiate(ThumbUnknownPrototype) as GameObject;

            // Every slot, filled or not, is added to the grid at unit scale.
            KomaGrid.AddChild(ThumbIcon[i].transform);
            ThumbIcon[i].transform.localScale = Vector3.one;
        }

        LoadingPanel.instance.Hide();

        // Frames pass between grid layout and scroll reset so the reset sees the new layout; the
        // container is then made visible through its alpha, which ExitKoma sets back to 0.
        yield return null;
        KomaGrid.Reposition();
        yield return null;
        KomaScrollView.ResetPosition();
        yield return null;

        LoadingPanel.instance.Hide();
        KomaContainer.GetComponent<UIPanel>().alpha = 1f;
    }

    public void ExitKoma()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Cancel);
        MenuBarController.instance.Hide();

        // Destroys the panel instance made by _renderKoma, found by its clone name, together with
        // its thumbnails.
        Destroy(KomaContainer.transform.FindChild("KomaPanel(Clone)").gameObject);

        KomaContainer.GetComponent<UIPanel>().alpha = 0f;
    }

    void OnDestroy()
    {
        // Drops the cached gallery prefabs.
        ThumbPrototype = null;
        ThumbUnknownPrototype = null;
    }
}
