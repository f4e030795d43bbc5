/*
 * Drives a quest map screen. LoadMap downloads a map bundle and clears IsLoading in its callback.
 * Show or ForceLoad then start ShowWhenLoadCompleted, which waits on that flag, spawns drifting
 * cloud sprites, configures the dungeon icons from the user's progress, scrolls to a chosen icon,
 * and may attach a tutorial panel. A separate gallery path (RenderKoma, then _renderKoma, then
 * CreateGalleryThumb) builds a grid of unlocked and placeholder thumbnails inside KomaContainer,
 * and ExitKoma tears it down. The chapter buttons switch between the chapter overlay and that
 * gallery.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GlobalEnum;

public class MapController : MonoBehaviour {

  public UIScrollView SV;
  public ImageHelper imageHelper;
  public ChapterController Chapter;
  public GameObject KomaNotificationIcon;
  public UIAtlas MapAtlas;

  /// <summary>
  /// Holds the second underscore-separated part of the bundle name, so "map_1-2" gives "1-2";
  /// RenderMap picks cloud colours by it and NextChapter looks up the next episode by it.
  /// </summary>
  private string MapName = string.Empty;
  private bool IsLoading;
  /// <summary>
  /// Set once Show has started the first render, so later Show calls only re-show an existing
  /// tutorial panel instead of rendering again.
  /// </summary>
  private bool Loaded;

  public GameObject KomaContainer;
  public GameObject KomaNavigationContainer;
  /// <summary>
  /// One slot per possible thumbnail, sized MaxKomaCount + MaxEventKomaCount: regular entries use
  /// slots from 0 and event entries use slots from MaxKomaCount.
  /// </summary>
  private GameObject[] ThumbIcon;
  [HideInInspector] public List<GalleryThumb> galleryThumbs = new List<GalleryThumb>();
  private int MaxKomaCount;
  private int MaxEventKomaCount;
  private List<string> KomaList;
  private List<string> EventKomaList;
  /// <summary>
  /// Regular then event unlock keys with any "_page" suffix stripped; AllKomaPageList holds the
  /// page for the same index.
  /// </summary>
  private List<string> AllKomaList;
  private List<string> KomaNewList;
  private List<string> EventKomaNewList;
  private List<int> AllKomaPageList;
  private UIScrollView KomaScrollView;
  private UIGrid KomaGrid;
  private GameObject ThumbPrototype;
  private GameObject ThumbUnknownPrototype;

  private void Start() {
    KomaContainer.GetComponent<UIPanel>().SetAnchor(GameObject.FindGameObjectWithTag("ContainerExcludeMenu"), 0, 0, 0, 0);
    // The badge shows when either the regular or the event "new" list has at least one entry.
    KomaNotificationIcon.SetActive(GameManager.instance.UserObj.KomaNew.Count + GameManager.instance.UserObj.EventKomaNew.Count > 0);
  }

  public IEnumerator LoadMap(string name) {
    // A name without an underscore makes the [1] index throw before any download starts.
    MapName = name.Split('_')[1];
    // Set before the download coroutine starts so that ShowWhenLoadCompleted, polling this flag,
    // waits until the callback below clears it.
    IsLoading = true;
    yield return this.StartCoroutine(imageHelper.DownloadAndCache<GameObject>("map/" + name + ".unity3d", name, (Dictionary<string, GameObject> dict) => {
      IsLoading = false;
    }));
  }

  /// <summary>
  /// Looks up SpriteContainer's children by index (0 is the top layer, 2 the bottom) and chooses a
  /// cloud colour from MapName; a map name not listed below throws, which stops the calling
  /// coroutine.
  /// </summary>
  private IEnumerator RenderMap() {
    Transform ParentTransform = SV.transform.GetChild(0).FindChild("SpriteContainer");
    Transform ParentTopTransform = ParentTransform.GetChild(0);
    Transform ParentBottomTransform = ParentTransform.GetChild(2);
    // Layout size centred on the origin, so the edges sit at x = ±320 and y = ±480.
    int width = 640;
    int height = 960;
    string color = string.Empty;
    switch (MapName) {
      case "1-1":
      case "1-2":
      case "1-3":
      case "2-1":
      case "2-2":
      case "2-3":
        color = "white";
        break;
      case "1-4":
        color = "grey";
        break;
      default:
        throw new UnityException("Cannot find MapName: " + MapName);
    }

    // The prototype is loaded once and each cloud below is a fresh instance of it.
    ResourceRequest requestCloudPrototype = Resources.LoadAsync<GameObject>("Map/Cloud");
    yield return requestCloudPrototype;
    GameObject Cloud = Instantiate(requestCloudPrototype.asset as GameObject) as GameObject;
    Cloud.transform.parent = ParentBottomTransform;
    UISprite CloudSprite = Cloud.GetComponent<UISprite>();
    // Raising depth by one draws these edge clouds above the prototype's default depth.
    CloudSprite.depth++;
    CloudSprite.pivot = UIWidget.Pivot.Bottom;
    CloudSprite.spriteName = "cloud_bottom_L_" + color;
    CloudSprite.MakePixelPerfect();
    Cloud.transform.localScale = Vector3.one * 2f;
    // Starts at the bottom-left corner (-320, -480) and ping-pongs to (320, -480) over a random
    // duration of 100 to 150 seconds; the right cloud mirrors this path.
    Cloud.transform.localPosition = new Vector3(-(width / 2), -(height / 2));
    TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(width / 2, -(height / 2))).style = UITweener.Style.PingPong;

    Cloud = Instantiate(requestCloudPrototype.asset as GameObject) as GameObject;
    Cloud.transform.parent = ParentBottomTransform;
    CloudSprite = Cloud.GetComponent<UISprite>();
    CloudSprite.depth++;
    CloudSprite.pivot = UIWidget.Pivot.Bottom;
    CloudSprite.spriteName = "cloud_bottom_R_" + color;
    CloudSprite.MakePixelPerfect();
    Cloud.transform.localScale = Vector3.one * 2f;
    Cloud.transform.localPosition = new Vector3(width / 2, -(height / 2));
    TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(-(width / 2), -(height / 2))).style = UITweener.Style.PingPong;

    // Map "1-4" gets only the bottom pair of edge clouds.
    if (MapName != "1-4") {
      Cloud = Instantiate(requestCloudPrototype.asset as GameObject) as GameObject;
      Cloud.transform.parent = ParentTopTransform;
      CloudSprite = Cloud.GetComponent<UISprite>();
      CloudSprite.depth++;
      CloudSprite.pivot = UIWidget.Pivot.Top;
      CloudSprite.spriteName = "cloud_top_L_" + color;
      CloudSprite.MakePixelPerfect();
      Cloud.transform.localScale = Vector3.one * 2f;
      Cloud.transform.localPosition = new Vector3(-(width / 2), height / 2);
      TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(width / 2, height / 2)).style = UITweener.Style.PingPong;

      Cloud = Instantiate(requestCloudPrototype.asset as GameObject) as GameObject;
      Cloud.transform.parent = ParentTopTransform;
      CloudSprite = Cloud.GetComponent<UISprite>();
      CloudSprite.depth++;
      CloudSprite.pivot = UIWidget.Pivot.Top;
      CloudSprite.spriteName = "cloud_top_R_" + color;
      CloudSprite.MakePixelPerfect();
      Cloud.transform.localScale = Vector3.one * 2f;
      Cloud.transform.localPosition = new Vector3(width / 2, height / 2);
      TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(-(width / 2), height / 2)).style = UITweener.Style.PingPong;
    }

    // Five rows of two clouds each: row y is centred at 576 * y - 1728, so y = 1 gives -1152 and y
    // = 5 gives 1152, each jittered by up to ±200.
    for (int y = 1; y <= 5; y++) {
      for (int i = 0; i < 2; i++) {
        Cloud = Instantiate(requestCloudPrototype.asset as GameObject) as GameObject;
        Cloud.transform.parent = ParentTransform;
        CloudSprite = Cloud.GetComponent<UISprite>();
        // Integer Random.Range excludes its maximum, so the sprite is "cloud_1_" or "cloud_2_"
        // plus the colour.
        CloudSprite.spriteName = "cloud_" + UnityEngine.Random.Range(1, 3) + "_" + color;
        CloudSprite.MakePixelPerfect();
        // Coin flip that decides whether the cloud starts on the left side and drifts right, or
        // starts on the right and drifts left.
        if (UnityEngine.Random.Range(0, 2) == 0) {
          Cloud.transform.localPosition = new Vector3(UnityEngine.Random.Range(-(width / 2), -(width / 4)), UnityEngine.Random.Range(576 * y - 1728 - 200, 576 * y - 1728 + 200));
          TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(UnityEngine.Random.Range(width / 2, width / 4), Cloud.transform.localPosition.y)).style = UITweener.Style.PingPong;
        } else {
          Cloud.transform.localPosition = new Vector3(UnityEngine.Random.Range(width / 2, width / 4), UnityEngine.Random.Range(576 * y - 1728 - 200, 576 * y - 1728 + 200));
          TweenPosition.Begin(Cloud, UnityEngine.Random.Range(100f, 150f), new Vector3(UnityEngine.Random.Range(-(width / 2), -(width / 4)), Cloud.transform.localPosition.y)).style = UITweener.Style.PingPong;
        }
      }
    }
  }

  /// <summary>
  /// Starts rendering with no current dungeon and leaves Loaded untouched; NextChapter uses it
  /// after swapping the map bundle.
  /// </summary>
  public void ForceLoad() {
    StartCoroutine(ShowWhenLoadCompleted());
  }

  public void Show(int? currentDungeonID) {
    if (Loaded) {
      if (QuestTutorialPanel.instance) {
        QuestTutorialPanel.instance.Show();
      }
    } else {
      StartCoroutine(ShowWhenLoadCompleted(currentDungeonID));
      Loaded = true;
    }
  }

  /// <summary>
  /// Polls IsLoading once per frame, so rendering waits for LoadMap's download callback; RenderMap
  /// must finish before RenderIcon positions the icons and scrolls.
  /// </summary>
  private IEnumerator ShowWhenLoadCompleted(int? currentDungeonID = null) {
    while (IsLoading) {
      yield return null;
    }
    yield return this.StartCoroutine(RenderMap());
    RenderIcon(currentDungeonID);
    Utils.ResetScrollview(SV);
    // Before cutscene 3 is done, the dungeon 2 icon is hidden again after RenderIcon showed it,
    // and the tutorial points at the village instead.
    if (!GameManager.instance.UserObj.CompleteCutscene.Contains(3)) {
      Utils.Hide(SV.transform.GetChild(0).FindChild("SmallButtonContainer").FindChild("2").gameObject);
      ResourceRequest request = Resources.LoadAsync<GameObject>("QuestTutorialPanel");
      yield return request;
      GameObject TutorialPanel = Instantiate(request.asset as GameObject) as GameObject;
      TutorialPanel.transform.parent = QuestPanel.instance.transform;
      TutorialPanel.transform.localScale = Vector3.one;
      QuestTutorialPanel Tutorial = TutorialPanel.GetComponent<QuestTutorialPanel>();
      Tutorial.Village.SetAnchor(SV.transform.GetChild(0).FindChild("Village").gameObject, 0, 0, 0, 0);
      Utils.Hide(Tutorial.Dungeon2.gameObject);
    } else if (!GameManager.instance.UserObj.CompleteCutscene.Contains(6) && GameManager.instance.UserObj.Dungeon.MaxDungeonID == 2) {
      ResourceRequest request = Resources.LoadAsync<GameObject>("QuestTutorialPanel");
      yield return request;
      GameObject TutorialPanel = Instantiate(request.asset as GameObject) as GameObject;
      TutorialPanel.transform.parent = QuestPanel.instance.transform;
      TutorialPanel.transform.localScale = Vector3.one;
      QuestTutorialPanel Tutorial = TutorialPanel.GetComponent<QuestTutorialPanel>();
      Tutorial.Dungeon2.SetAnchor(SV.transform.GetChild(0).FindChild("SmallButtonContainer").FindChild("2").gameObject, 0, 0, 0, 0);
      Tutorial.Dungeon2.GetComponent<MapIcon>().AfterClick = Tutorial.Hide;
      Utils.Hide(Tutorial.Village.gameObject);
    }
  }

  /// <summary>
  /// Collects three candidate scroll targets and uses them in this priority: the icon of
  /// currentDungeonID, then the icon styled as next, then the last big icon shown.
  /// </summary>
  public void RenderIcon(int? currentDungeonID) {
    Vector3? scrollViewTarget = null;
    Vector3? farthestBigIconPosition = null;
    Vector3? clickableDungeonPosition = null;

    transform.FindChild("TopContainer").FindChild("ButtonChapter").FindChild("IconNotice").gameObject.SetActive(PlayerPrefs.GetString("show_chapter_notice") == "true");

    Transform ScrollView = SV.transform.GetChild(0);
    Transform ParentBigTransform = ScrollView.FindChild("BigButtonContainer");
    Transform ParentSmallTransform = ScrollView.FindChild("SmallButtonContainer");

    Transform NextChapterButton = ScrollView.FindChild("NextChapterButton");

    bool isNormal = true;

    // Small icons are named by dungeon ID; a non-numeric child name makes int.Parse throw.
    for (int i = 0; i < ParentSmallTransform.childCount; i++) {
      Transform Icon = ParentSmallTransform.GetChild(i);
      int DungeonID = int.Parse(Icon.name);
      if (currentDungeonID.HasValue && currentDungeonID.Value == DungeonID) {
        scrollViewTarget = Icon.localPosition;
      }
      if (GameManager.instance.UserObj.Dungeon.@get(true).Unlocks.Contains(DungeonID)) {
        MapIcon mapIcon = Icon.GetComponent<MapIcon>();
        mapIcon.SetCost(MapAtlas);
        Utils.Show(Icon.gameObject);
        // Only the icon matching MaxDungeonID gets the next style, and clearing isNormal stops any
        // big icon from also being styled as next.
        if (GameManager.instance.UserObj.Dungeon.MaxDungeonID == DungeonID) {
          mapIcon.NextSmall();
          clickableDungeonPosition = Icon.localPosition;
          isNormal = false;
        } else {
          mapIcon.NormalSmall();
        }
      } else {
        Utils.Hide(Icon.gameObject);
      }
    }

    int largestDungeonGroupID = 0;
    for (int i = 0; i < ParentBigTransform.childCount; i++) {
      Transform Icon = ParentBigTransform.GetChild(i);
      int DungeonGroupID = int.Parse(Icon.name);
      // This runs after the small-icon loop, so a big icon whose group contains the current
      // dungeon replaces any small-icon target.
      if (currentDungeonID.HasValue) {
        if (GameManager.instance.DungeonGroupData.@get(DungeonGroupID).DungeonData.ContainsKey(currentDungeonID.Value.ToString())) {
          scrollViewTarget = Icon.localPosition;
        }
      }
      // Groups before the user's farthest group show normally. The farthest group shows as next
      // only if no small icon took that role and the group holds MaxDungeonID. Later groups are
      // hidden. farthestBigIconPosition ends at the last shown icon in child order.
      if (GameManager.instance.UserObj.Dungeon.MaxDungeonGroupID > DungeonGroupID) {
        Utils.Show(Icon.gameObject);
        farthestBigIconPosition = Icon.localPosition;
        Icon.GetComponent<MapIcon>().NormalBig();
      } else if (GameManager.instance.UserObj.Dungeon.MaxDungeonGroupID == DungeonGroupID) {
        Utils.Show(Icon.gameObject);
        farthestBigIconPosition = Icon.localPosition;
        if (isNormal) {
          if (GameManager.instance.DungeonGroupData.@get(DungeonGroupID).DungeonData.ContainsKey(GameManager.instance.UserObj.Dungeon.MaxDungeonID.ToString())) {
            Icon.GetComponent<MapIcon>().NextBig();
            clickableDungeonPosition = Icon.localPosition;
          } else {
            Icon.GetComponent<MapIcon>().NormalBig();
          }
        } else {
          Icon.GetComponent<MapIcon>().NormalBig();
        }
      } else {
        Utils.Hide(Icon.gameObject);
      }
      largestDungeonGroupID = Mathf.Max(largestDungeonGroupID, DungeonGroupID);
    }

    Transform Village = SV.transform.GetChild(0).FindChild("Village");
    if (Village != null) {
      Village.gameObject.AddComponent<MenuBarButton>();
    }

    if (scrollViewTarget.HasValue) {
      StartCoroutine(MoveToCurrentDungeon(scrollViewTarget.Value));
    } else if (clickableDungeonPosition.HasValue) {
      StartCoroutine(MoveToCurrentDungeon(clickableDungeonPosition.Value));
    } else {
      // If no big icon was shown and neither other position was set, reading Value throws
      // InvalidOperationException.
      StartCoroutine(MoveToCurrentDungeon(farthestBigIconPosition.Value));
    }

    if (NextChapterButton) {
      // Shows the button only when the user has reached this map's largest group and MaxDungeonID
      // is past that group's last dungeon, e.g. lastDungeonID 12 with MaxDungeonID 13; the return
      // skips the Hide below.
      if (GameManager.instance.UserObj.Dungeon.MaxDungeonGroupID >= largestDungeonGroupID) {
        if (GameManager.instance.UserObj.Dungeon.MaxDungeonID > GameManager.instance.DungeonGroupData.@get(largestDungeonGroupID).lastDungeonID) {
          Utils.Show(NextChapterButton.gameObject);
          UIButton button = NextChapterButton.GetComponent<UIButton>();
          // The delegate binds by method name, so renaming NextChapter silently breaks this
          // button.
          button.onClick.Add(new EventDelegate(this, "NextChapter"));
          button.pressedSprite = "quest_nextep_down";
          return;
        }
      }
      Utils.Hide(NextChapterButton.gameObject);
    }
  }

  /// <summary>
  /// Waits two frames, then until clipOffset.y stops changing between frames, so the spring starts
  /// only after the scroll view has settled.
  /// </summary>
  private IEnumerator MoveToCurrentDungeon(Vector3 position) {
    float lastOffsetY = SV.panel.clipOffset.y;

    yield return null;
    yield return null;

    while (lastOffsetY != SV.panel.clipOffset.y) {
      lastOffsetY = SV.panel.clipOffset.y;
      yield return null;
    }

    // Clamps the target to -position.y within [offset - 1734, 370 - offset]: a panel 777 high
    // gives offset 0 and the range [-1734, 370], and a panel 977 high gives offset 100 and the
    // range [-1634, 270].
    float offset = (SV.panel.height - 777f) / 2f;
    SpringPanel.Begin(SV.gameObject, new Vector3(0f, Mathf.Max(offset - 1734f, Mathf.Min(370f - offset, -position.y))), 128f);
  }

  public void BackButton() {
    SoundManager.SFX.Play(SoundManager.SFX.Cancel);
    // An open chapter overlay is closed first; only when none is open does back leave for the home
    // panel.
    if (Chapter.gameObject.activeSelf) {
      Chapter.gameObject.SetActive(false);
    }
    else {
      GameManager.instance.LoadHomePanel();
    }
    GoogleAnalyticsV4.instance.LogEvent("Quest", "TopPanel", "QuestBack", 1);
  }

  public void VortexButton() {
    SoundManager.SFX.Play(SoundManager.SFX.OK);
    GameManager.instance.LoadVortextPanel(() => {
      if (QuestPanel.instance) {
        QuestPanel.instance.Hide();
      }
    });
    GoogleAnalyticsV4.instance.LogEvent("Quest", "TopPanel", "QuestDimensionGate", 1);
  }

  public void ChapterButton() {
    if (Chapter.gameObject.activeSelf) {
      SoundManager.SFX.Play(SoundManager.SFX.Cancel);
      Utils.Hide(Chapter.gameObject);
    }
    else {
      SoundManager.SFX.Play(SoundManager.SFX.OK);
      // Clears the stored flag that RenderIcon reads for the chapter notice, so the notice is off
      // the next time icons are rendered.
      if (PlayerPrefs.GetString("show_chapter_notice") == "true") {
        PlayerPrefs.SetString("show_chapter_notice", "false");
      }
      Utils.Hide(KomaContainer);
      Utils.Show(Chapter.gameObject);
      GoogleAnalyticsV4.instance.LogEvent("Quest", "TopPanel", "QuestChapter", 1);
    }
  }

  public void RenderKoma() {
    SoundManager.SFX.Play(SoundManager.SFX.Menu);
    LoadingPanel.instance.ShowSmall();
    MenuBarController.instance.Show();
    Utils.Hide(Chapter.gameObject);
    Utils.Show(KomaContainer);
    // The loading indicator shown above is hidden by CreateGalleryThumb when the grid is built.
    StartCoroutine(_renderKoma());
  }

  private IEnumerator _renderKoma() {
    ResourceRequest request = Resources.LoadAsync<GameObject>("Main/KomaPanel");
    yield return request;
    // Creates a fresh gallery panel on each call; ExitKoma destroys it by its clone name.
    Transform ScrollViewTrans = (Instantiate(request.asset as GameObject) as GameObject).transform;
    ScrollViewTrans.parent = KomaContainer.transform;
    ScrollViewTrans.localScale = Vector3.one;
    KomaScrollView = ScrollViewTrans.GetComponent<UIScrollView>();
    KomaScrollView.panel.SetAnchor(KomaContainer, 0, 0, 0, 0);
    KomaScrollView.panel.topAnchor.Set(KomaNavigationContainer.transform.GetChild(0), 0f, 0f);
    KomaScrollView.panel.ResetAndUpdateAnchors();
    KomaGrid = ScrollViewTrans.GetChild(0).GetComponent<UIGrid>();
    Utils.ClearGrid(KomaGrid);
    galleryThumbs.Clear();
    MaxKomaCount = GameManager.instance.GameData.MaxKoma;
    MaxEventKomaCount = GameManager.instance.GameData.MaxEventKoma;
    KomaList = GameManager.instance.UserObj.KomaUnlock;
    EventKomaList = GameManager.instance.UserObj.EventKomaUnlock;
    // CreateGalleryThumb reads regular entries from index 0 to KomaList.Count - 1 and event
    // entries after them.
    AllKomaList = new List<string>(Utils.Merge(KomaList, EventKomaList));
    AllKomaPageList = new List<int>();
    for (int i = 0; i < AllKomaList.Count; i++) {
      // For example, "abc_3" becomes key "abc" with page 3, and "abc" alone gets page 1; a
      // non-numeric suffix makes int.Parse throw.
      string[] KomaPathKey = AllKomaList[i].Split('_');
      AllKomaList[i] = KomaPathKey[0].Trim();
      if (KomaPathKey.Length > 1) {
        AllKomaPageList.Add(int.Parse(KomaPathKey[1]));
      } else {
        AllKomaPageList.Add(1);
      }
    }
    KomaNewList = GameManager.instance.UserObj.KomaNew;
    EventKomaNewList = GameManager.instance.UserObj.EventKomaNew;
    ThumbIcon = new GameObject[MaxKomaCount + MaxEventKomaCount];
    // Runs on GameManager, so stopping this component's coroutines does not stop thumbnail
    // creation.
    GameManager.instance.StartCoroutine(CreateGalleryThumb());
    GoogleAnalyticsV4.instance.LogEvent("Quest", "TopPanel", "QuestKoma", 1);
  }

  private IEnumerator CreateGalleryThumb() {
    // The prototypes are cached across gallery openings and cleared only in OnDestroy.
    if (ThumbPrototype == null && ThumbUnknownPrototype == null) {
      ResourceRequest requestGalleryThumb = Resources.LoadAsync<GameObject>("Main/Menu/GalleryThumb");
      ResourceRequest requestGalleryUnknown = Resources.LoadAsync<GameObject>("Main/Menu/GalleryUnknown");
      yield return requestGalleryThumb;
      yield return requestGalleryUnknown;
      ThumbPrototype = requestGalleryThumb.asset as GameObject;
      ThumbUnknownPrototype = requestGalleryUnknown.asset as GameObject;
    }

    ImageHelper imageHelper = new ImageHelper();
    Dictionary<string, Sprite> aThumb = new Dictionary<string, Sprite>();

    // Sprites are keyed by the stripped names in AllKomaList; a name missing from the bundle makes
    // the dictionary lookups below throw KeyNotFoundException.
    yield return GameManager.instance.StartCoroutine(imageHelper.DownloadAndCache("general/komas.unity3d", AllKomaList, (GameObject)null, (Dictionary<string, Sprite> Sprites) => {
      aThumb = Sprites;
    }));

    // Example: with MaxKomaCount 10, MaxEventKomaCount 4, 3 regular and 2 event unlocks, slots 0–2
    // are regular, 10–11 are event entries mapped to AllKomaList indexes 3–4, and slots 3–9 and
    // 12–13 get the unknown prototype.
    for (int i = 0; i < ThumbIcon.Length; i++) {
      if (i < KomaList.Count) {
        ThumbIcon[i] = Instantiate(ThumbPrototype) as GameObject;
        GalleryThumb Thumb = (GalleryThumb)ThumbIcon[i].GetComponent(typeof(GalleryThumb));
        Thumb.SetImage(aThumb[AllKomaList[i]]);
        Thumb.SetNew(KomaNewList.Contains(KomaList[i]));
        Thumb.SetConfig(gameObject, i, AllKomaList, GalleryType.Koma, AllKomaPageList);
        galleryThumbs.Add(Thumb);
      } else if (i >= MaxKomaCount && i - MaxKomaCount < EventKomaList.Count) {
        ThumbIcon[i] = Instantiate(ThumbPrototype) as GameObject;
        GalleryThumb Thumb = (GalleryThumb)ThumbIcon[i].GetComponent(typeof(GalleryThumb));
        Thumb.SetImage(aThumb[AllKomaList[KomaList.Count + i - MaxKomaCount]]);
        Thumb.SetNew(EventKomaNewList.Contains(EventKomaList[i - MaxKomaCount]));
        Thumb.SetConfig(gameObject, KomaList.Count + i - MaxKomaCount, AllKomaList, GalleryType.Koma, AllKomaPageList);
        galleryThumbs.Add(Thumb);
      } else {
        ThumbIcon[i] = Instantiate(ThumbUnknownPrototype) as GameObject;
      }

      KomaGrid.AddChild(ThumbIcon[i].transform);
      ThumbIcon[i].transform.localScale = Vector3.one;
    }

    // Waits a frame before Reposition and another before ResetPosition so the grid layout is
    // applied before the scroll position resets; alpha 1 reveals the container that ExitKoma fades
    // to 0.
    LoadingPanel.instance.Hide();
    yield return null;
    KomaGrid.Reposition();
    yield return null;
    KomaScrollView.ResetPosition();
    yield return null;
    LoadingPanel.instance.Hide();
    KomaContainer.GetComponent<UIPanel>().alpha = 1f;
  }

  public void ExitKoma() {
    SoundManager.SFX.Play(SoundManager.SFX.Cancel);
    MenuBarController.instance.Hide();
    // Finds the instance _renderKoma created by its default clone name.
    Destroy(KomaContainer.transform.FindChild("KomaPanel(Clone)").gameObject);
    KomaContainer.GetComponent<UIPanel>().alpha = 0f;
  }

  private void NextChapter() {
    // An empty NextEpisode for the current map leaves the map unchanged.
    if (!string.IsNullOrEmpty(GameManager.instance.ActData.ByID[MapName].NextEpisode)) {
      string mapName = "map_" + GameManager.instance.ActData.ByID[MapName].NextEpisode;
      GameManager.instance.UserObj.CurrentMapName = mapName;
      Utils.RemoveAllChildren(QuestPanel.instance.mapController.SV.transform, true);
      // StartCoroutine runs LoadMap up to its first yield, so IsLoading is already true when
      // ForceLoad's wait begins.
      StartCoroutine(QuestPanel.instance.mapController.LoadMap(mapName));
      QuestPanel.instance.mapController.ForceLoad();
    }
  }

  private void OnDestroy() {
    ThumbPrototype = null;
    ThumbUnknownPrototype = null;
  }
}
