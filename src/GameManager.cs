/*
 * Holds one player session from launch to gameplay as a singleton that survives scene loads. It
 * stores the server's database JSON in PlayerPrefs, parses it into the *Data structs, registers
 * the user, loads the player and sends them to the tutorial or main scene, then opens every main
 * UI panel. Server responses arrive through callbacks such as initDB, OnRegisterCompleted,
 * InitLoad and ShowTown, incremental changes are applied by UpdateGameData, and popups are raised
 * by aAlert. InitLoad must populate UserObj and GameData before UpdateGameData or any panel loader
 * runs, because they dereference UserObj. The PlayerPrefs key NewUserFirstTime (0, 1 or 2) is
 * shared across methods and picks which analytics screen names are logged.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using GlobalEnum;
using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake. The rest of the game, and this class's own lambdas such as UpdateFriend
	/// and ShowUnitPanel, reach the shared session state through this reference.
	/// </summary>
	public static GameManager instance;

	#region Vars
	public string UserID;
	public string ThirdPartyID;
	public string SessionID;
	private string _FBUID;
	/// <summary>
	/// The setter writes the value to PlayerPrefs under "fbuid" and to the backing field. The
	/// getter returns only the in-memory field. Register puts this value into the URL as a path
	/// segment.
	/// </summary>
	public  string FBUID {
		get { return _FBUID; }
		set { PlayerPrefs.SetString("fbuid", value); _FBUID = value; }
	}
	private string _FBAccessToken;
	/// <summary>
	/// The setter persists to PlayerPrefs under "fbAccessToken" and to the field. The getter
	/// returns only the field. Register sends it as a URL path segment before FBUID.
	/// </summary>
	public  string FBAccessToken {
		get { return _FBAccessToken; }
		set { PlayerPrefs.SetString("fbAccessToken", value); _FBAccessToken = value; }
	}
	public User UserObj;
	public long? PartnerID;
	/// <summary>
	/// Each of these structs is null until _initDB reaches its parse step. Each is rebuilt from the
	/// JSON text cached in PlayerPrefs, not from the response object directly.
	/// </summary>
	public ActStruct ActData;
	public BossStruct BossData;
	public UnitStruct  UnitData;
	public ItemStruct  ItemData;
	public RaceStruct  RaceData;
	public JobStruct   JobData;
	public FamilyStruct   FamilyData;
	public FairyStruct FairyData;
	public FairyGiftStruct FairyGiftData;
	public DungeonStruct DungeonData;
	public ShopStruct  ShopData;
	public PearlShopStruct PearlShopData;
	public FreeGiftStruct FreeGiftData;
	public ArenaShopStruct ArenaShopData;
	public DungeonGroupStruct DungeonGroupData;
	public EventGroupStruct EventGroupData;
	/// <summary>
	/// Replaced with a new Town on every ShowTown response. CanCraft reads crafting formulas from
	/// it, so crafting checks need the town to have been entered at least once.
	/// </summary>
	public Town TownObj;
	public GameStruct GameData;

	public GameObject ParticleCameraForword;

	[HideInInspector]
	public bool PartnerIsGuest = false;
	public Friend.Guest PartnerGuest;

	/// <summary>
	/// ServerTime comes from InitLoad. DiffTime is that server time minus the seconds the local
	/// clock has counted since the fixed reference instant built in InitLoad.
	/// </summary>
	[HideInInspector] public double ServerTime;
	[HideInInspector] public double DiffTime;

	[HideInInspector] public QuestMode QuestMode;
	[HideInInspector] public UnitSort SortBy = UnitSort.ACQUIRED;
	[HideInInspector] public string LastBattleResult;
	[HideInInspector] public long lastFightedFriendID;
	[HideInInspector] public string lastEventType;
	[HideInInspector] public int lastEventGroupID;
	[HideInInspector] public string lastEventKey;
	[HideInInspector] public string BattleMode = "quest";
	[HideInInspector] public Friend.Accepted lastFriendFight;
	[HideInInspector] public JSONNode lastUserInfoData;
	[HideInInspector] public string lastSummonType;
	[HideInInspector] public int TeamNumber;
	[HideInInspector] public bool AllowTeamMoveNextTime = true;
	/// <summary>
	/// Read-only passthrough to Navigation's own PreviousPage; it needs Navigation.instance to
	/// exist when read.
	/// </summary>
	public Navigation.GamePage PreviousPage { get { return Navigation.instance.PreviousPage; } }

	/// <summary>
	/// Hard-coded to true.
	/// </summary>
	[HideInInspector] public bool IsShowGcoin { get { return true; } }
	[HideInInspector] public bool IsShowNews = false;
	[HideInInspector] public bool IsShowPopupAds = true;

	#region Register
	public enum TesterUser
	{
		None, DraretixTest, CaltanixTest, ZzzzTest, QuabeTraTest, MacTest, DalneVelTest, AlverixProduction
	}
	public TesterUser LoginAs;
	#endregion

	#region Mod
	/// <summary>
	/// Persisted in PlayerPrefs and defaults to "0" when the key is absent. Register builds its URL
	/// from ConfigGame.instance.RegisterTime, not from this property.
	/// </summary>
	public string RegisterTime {
		get { return PlayerPrefs.GetString("RegisterTime", "0"); }
		set { PlayerPrefs.SetString("RegisterTime", value); }
	}
	private GameObject _UIRoot;
	/// <summary>
	/// Returns the assigned object when one was set. Otherwise it searches by the "UIRoot" tag on
	/// every call and does not cache the result. Nearly every panel loader parents new panels under
	/// this object.
	/// </summary>
	public GameObject UIRoot {
		get {
			if(_UIRoot) return _UIRoot;
			return GameObject.FindGameObjectWithTag("UIRoot");
		}
		set { _UIRoot = value; }
	}
	#endregion

	/// <summary>
	/// Set from the server's "is_updated" flag in _initDB. When true, the store phase is skipped
	/// and the copies already in PlayerPrefs are parsed as they are.
	/// </summary>
	[HideInInspector] public bool isDBUpdated;

	/// <summary>
	/// When non-empty at InitLoad time, a change_name request is sent first. ChangeName then sets
	/// this back to null.
	/// </summary>
	[HideInInspector] public string GuestName;

	/// <summary>
	/// Filled from the register response so later code can use the tutorial summon payload.
	/// </summary>
	[HideInInspector] public JSONClass OnRegisterTutorialSummon;

	/// <summary>
	/// Dirty flag for bag layout. PostBagData sends only when it is true, and the response callback
	/// clears it through ChangeBagStatus(false).
	/// </summary>
	[HideInInspector] public bool BagChanged;

	/// <summary>
	/// Cache for getGridScaleY. Zero means not yet computed, so the ratio is recomputed on each
	/// read until a reference container is found.
	/// </summary>
	private float OldGetGridScaleY;

	/// <summary>
	/// One-shot callback. LoadCharacterInfo hands it to the info panel and nulls it here, so it
	/// applies to the next character-info open only.
	/// </summary>
	[HideInInspector] public Action AfterLoadCharacterInfo;
	/// <summary>
	/// One-shot callback run and cleared by ShowTownPanel after the town page animates in.
	/// </summary>
	public Action AfterLoadTownPanel;
	/// <summary>
	/// One-shot callback run and cleared by ShowUnitPanel or by the background unit-panel load.
	/// </summary>
	[HideInInspector] public Action AfterLoadUnitPanel;
	/// <summary>
	/// Starts as an empty lambda and is reset to one after each use.
	/// LoadRareSummonBgAssetsCompleted can therefore invoke it without a null check.
	/// </summary>
	public Action AfterLoadSummonPanel = () => { };

	/// <summary>
	/// One-shot switch. Setting it to false skips BringToFront for the next home load only, because
	/// _loadHomePanel always sets it back to true.
	/// </summary>
	[HideInInspector] public bool isBringToFrontWhileLoadHome = true;
	/// <summary>
	/// Queue of actions that ShowHome runs in insertion order and then clears, so each queued
	/// action fires once on the next home display.
	/// </summary>
	public List<Action> AfterLoadHome = new List<Action>();
	/// <summary>
	/// Session-only flag. The first ShowHome with a single beginner mission shows it regardless of
	/// the stored codename flag, and later calls honour that flag.
	/// </summary>
	bool sawBeginnerMission = false;
	#endregion

	/// <summary>
	/// Loads the bundled Localization CSV asynchronously and then sets the language from the
	/// "Language" preference, falling back to Utils.SystemLanguage. _initDB later loads the
	/// server's CSV again from PlayerPrefs.
	/// </summary>
	private IEnumerator loadLocalization() {
		ResourceRequest request = Resources.LoadAsync<TextAsset>("Localization");
		yield return request;
		var text = request.asset as TextAsset;
		Localization.LoadCSV(text);
		Localization.language = PlayerPrefs.GetString("Language", Utils.SystemLanguage);
	}

	/// <summary>
	/// Sets the singleton and keeps this object alive across scene loads. Push notifications are
	/// initialised only when the config's NotificationEvent flag is positive.
	/// </summary>
	void Awake() {
		instance = this;
		DontDestroyOnLoad(gameObject);
		if(ConfigGame.instance.NotificationEvent > 0) {
			OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GCM_SENDER_ID", HandleNotification);
		}
	}

	void Start() {
		// Resets the PopupOfferSaw flag on every launch, so that preference only records state
		// within one run.
		PlayerPrefs.SetInt("PopupOfferSaw", 0);

		StartCoroutine(loadLocalization());

		// Matches this object's uniform scale to the UI root's x scale. A root scaled by 0.5 on x
		// therefore gives this transform a scale of (0.5, 0.5, 0.5).
		transform.localScale = Vector3.one * UIRoot.transform.localScale.x;

		// Restores the last stored database version, or "0.1" on a fresh install or after a
		// PlayerPrefs wipe, before any database request compares versions.
		if(PlayerPrefs.HasKey("version_db")) {
			ConfigGame.instance.DBVersion = PlayerPrefs.GetString("version_db");
		} else {
			ConfigGame.instance.DBVersion = "0.1";
		}

		if(Debug.isDebugBuild) {
			Debug.Log("Debuging version");
		}
	}

	/// <summary>
	/// Load Database from json file into GameManager
	/// </summary>
	/// <param name="data">JSON From initializeDatabase</param>
	public void initDB(JSONNode data) {
		// A force-popup message takes priority over loading. No data is parsed; pressing OK opens
		// the given href and quits the application.
		if(data["force_popup_message"]["message"] != null) {
			MessageBoxPanel.instance.Show(String.Empty, data["force_popup_message"]["message"].AsString, MessageBoxPanel.Type.OK, () => {
				Application.OpenURL(data["force_popup_message"]["href"].AsString);
				Application.Quit();
			});
		} else {
			StartCoroutine(_initDB(data));
		}
	}


	/// <summary>
	/// Stores fresh tables when needed, then parses all tables, updating a progress label and bar
	/// after each step. It yields one frame per step so the bar redraws. It then saves the database
	/// version and hands the bundle list to AssetBundleManager.LoadAll.
	/// </summary>
	IEnumerator _initDB(JSONNode data) {
		float Current = 0;
		// 17 covers the parse phase: one CSV load plus 16 struct builds. When the database is not
		// current, 18 store steps are added, so the label ends at exactly 35/35.
		float Max = 17;

		// The server's is_updated flag decides whether the 18 store steps below run.
		isDBUpdated = data["is_updated"].AsBool;

		// Clears Unity's asset bundle cache and the BundleLoaded key, so the bundles are
		// downloaded again.
		if(data["is_force_flush_all_bundle"] != null && data["is_force_flush_all_bundle"].AsBool) {
			Caching.CleanCache();
			PlayerPrefs.DeleteKey("BundleLoaded");
		}
		// Wipes every preference, restarts through the Restart scene and destroys the asset bundle
		// manager. The coroutine stops here, so nothing is parsed. On the next start DBVersion
		// falls back to "0.1".
		if(data["is_force_flush_all_playerprefs"] != null && data["is_force_flush_all_playerprefs"].AsBool) {
			PlayerPrefs.DeleteAll();
			SceneController.instance.LoadLevel("Restart");
			Destroy(AssetBundleManager.instance.gameObject);
			yield break;
		}

		// Example: when is_updated is false, Max becomes 35 and the first label reads (0/35). When
		// it is true, the label reads (0/17).
		if(!isDBUpdated) Max += 18;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(0/" + Max.ToString() + ")";
		// Current is a float, so Current / Max is a fraction. After one step of 35 the bar reads
		// about 0.029.
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		if(!isDBUpdated) {
			// Each table is stored as its JSON text under its own key, so later launches with
			// is_updated true can rebuild the structs without the payload.
			PlayerPrefs.SetString("unitDB", data["unit"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("bossDB", data["boss"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("itemDB", data["item"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("raceDB", data["race"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("jobDB", data["job"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("familyDB", data["family"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("fairygiftDB", data["fairygift"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("fairyDB", data["fairy"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("dungeonDB", data["dungeon"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("shopDB", data["shop"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("pearlShopDB", data["pearl_shop"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;
			
			PlayerPrefs.SetString("dungeonGroupDB", data["dungeon_group"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("eventGroupDB", data["event_group"].ToString());
			// The event group table and the lunar event list share one progress step.
			// EventGroupStruct needs both of them later.
			PlayerPrefs.SetString("lunarEventList", data["lunar_event"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("actDB", data["act"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("freeGiftDB", data["freegift"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			PlayerPrefs.SetString("arenaShopDB", data["arena_shop"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			// The bundle list is only cached here. It is parsed at the end of the coroutine and
			// passed to AssetBundleManager.LoadAll.
			PlayerPrefs.SetString("bundleDB", data["bundle"].ToString());
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			// Unlike the other tables, this is stored as the raw CSV string through AsString, not
			// as JSON text, because it is fed to Localization.LoadCSV as UTF-8 bytes.
			PlayerPrefs.SetString("langCSV", data["lang_csv"].AsString);
			yield return null;
			Current++;
			AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
			AssetBundleManager.instance.ProgressBar.value = Current / Max;

			// Flushes all 18 stored keys to disk in one write before the parse phase reads them
			// back.
			PlayerPrefs.Save(); // Recommended by Unity
		}
		// Load actual content
		Localization.LoadCSV(Encoding.UTF8.GetBytes(PlayerPrefs.GetString("langCSV")));
		// From here on every step runs in both cases. A just-stored copy or one cached by an
		// earlier launch is parsed the same way.
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		ActData = new ActStruct(JSON.Parse(PlayerPrefs.GetString("actDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		BossData     = new BossStruct(JSON.Parse(PlayerPrefs.GetString("bossDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		FamilyData   = new FamilyStruct(JSON.Parse(PlayerPrefs.GetString("familyDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		UnitData     = new UnitStruct(JSON.Parse(PlayerPrefs.GetString("unitDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		ItemData     = new ItemStruct(JSON.Parse(PlayerPrefs.GetString("itemDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		JobData      = new JobStruct(JSON.Parse(PlayerPrefs.GetString("jobDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		RaceData     = new RaceStruct(JSON.Parse(PlayerPrefs.GetString("raceDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		FairyData      = new FairyStruct(JSON.Parse(PlayerPrefs.GetString("fairyDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		FairyGiftData      = new FairyGiftStruct(JSON.Parse(PlayerPrefs.GetString("fairygiftDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		DungeonData = new DungeonStruct(JSON.Parse(PlayerPrefs.GetString("dungeonDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		ShopData     = new ShopStruct(JSON.Parse(PlayerPrefs.GetString("shopDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		PearlShopData     = new PearlShopStruct(JSON.Parse(PlayerPrefs.GetString("pearlShopDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		DungeonGroupData = new DungeonGroupStruct(JSON.Parse(PlayerPrefs.GetString("dungeonGroupDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;
		
		// Built from two cached documents, the event groups and the lunar event list, which were
		// stored together in one step.
		EventGroupData = new EventGroupStruct(JSON.Parse(PlayerPrefs.GetString("eventGroupDB")), JSON.Parse(PlayerPrefs.GetString("lunarEventList")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		FreeGiftData = new FreeGiftStruct(JSON.Parse(PlayerPrefs.GetString("freeGiftDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		ArenaShopData = new ArenaShopStruct(JSON.Parse(PlayerPrefs.GetString("arenaShopDB")));
		yield return null;
		Current++;
		AssetBundleManager.instance.LoadingTextLabel.text = Localization.Get("loading_data") + "(" + Current.ToString() + "/" + Max.ToString() + ")";
		AssetBundleManager.instance.ProgressBar.value = Current / Max;

		// Init Database Game Config Data
		PlayerPrefs.SetString("version_db", data["version_db"].AsString);
		// version_db is written to PlayerPrefs and then read back into the config. Start reads the
		// same key on the next launch.
		ConfigGame.instance.DBVersion = PlayerPrefs.GetString("version_db");

		// First Time
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1) {
			// The new-user stage in NewUserFirstTime adds a 1 or 2 suffix to the analytics screen
			// name. Stage 0 logs nothing at this point.
			GoogleAnalyticsV4.instance.LogScreen("BeforeLoadBundleNewUser1");
		} else if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) {
			GoogleAnalyticsV4.instance.LogScreen("BeforeLoadBundleNewUser2");
		}

		// A quarter-second pause before the bundle download starts, so the final 35/35 or 17/17
		// label is shown.
		yield return new WaitForSeconds(.25f);
		// Hands the cached bundle list to the asset bundle manager. The parse progress bar reaches
		// this point only after every struct is built.
		AssetBundleManager.instance.LoadAll(JSON.Parse(PlayerPrefs.GetString("bundleDB")));
	}
	

	#region OnComplete Request
	/// <summary>
	/// Picks the register request from the stored LoginType. "facebook" adds the access token and
	/// user id as URL path segments, "mgame" posts its id and token in the body, and any other
	/// value sends only the register time.
	/// </summary>
	public void Register() {
		if(PlayerPrefs.GetString("LoginType") == "facebook") {
			RequestHelper.sendRequest(ConfigUrl.register + "/" + ConfigGame.instance.RegisterTime + "/" + FBAccessToken + "/" + FBUID, OnRegisterCompleted);
		} else if(PlayerPrefs.GetString("LoginType") == "mgame") {
			RequestHelper.sendRequest(ConfigUrl.register + "/" + ConfigGame.instance.RegisterTime, OnRegisterCompleted, new JSONClass() {
				{ "mg_id", SelneTixSDK.mGameID },
				{ "mg_token", SelneTixSDK.mGameToken }
			});
		} else {
			RequestHelper.sendRequest(ConfigUrl.register + "/" + ConfigGame.instance.RegisterTime, OnRegisterCompleted);
		}
	}

	/// <summary>
	/// Stores the account identifiers and the news flag, and keeps the tutorial summon payload.
	/// After a quarter-second delay it logs the splash screen name for the new-user stage and loads
	/// the LoadAssetBundle scene.
	/// </summary>
	public void OnRegisterCompleted(JSONNode data) {
		UserID = data["user_id"].AsString;
		GoogleAnalyticsV4.instance.SetUserIDOverride(UserID);
		ThirdPartyID = data["third_party_id_md5"].AsString;
		IsShowNews = data["show_news"].AsBool;
		//Init Summon data
		OnRegisterTutorialSummon = data["tutorial_summon"].AsObject;
		Utils.DoNextSecs(0.25f, () => {
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1) {
				GoogleAnalyticsV4.instance.LogScreen("SplashScreenNewUser1");
			} else if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) { 
				GoogleAnalyticsV4.instance.LogScreen("SplashScreenNewUser2");
			} else {
				GoogleAnalyticsV4.instance.LogScreen("SplashScreen");
			}
			SceneController.instance.LoadLevel("LoadAssetBundle");
		});
	}

	/// <summary>
	/// OnComplete from requestLoadCharacter
	/// </summary>
	/// <param name="data">JSON From requestLoadCharacter</param>
	public void InitLoad(JSONNode data) {
		// Builds GameData and UserObj from the character response and records the session id and
		// server time. It starts in-app purchases, then routes through the name change, when a
		// guest name is pending, or straight to TutorialCheck.
		GameData = new GameStruct(data["config"]);
		UserObj  = new User(data["user"]);
		SessionID = (string)data["session_id"];
		ServerTime = data["server_time"].AsDouble;
		var dt1 = new DateTime(1970, 1, 1, 7, 0, 0);
		// DiffTime is the server time minus the local seconds elapsed since dt1. Adding it to a
		// local elapsed-seconds count gives an estimate of server time.
		DiffTime = ServerTime - (DateTime.Now - dt1).TotalSeconds;

		InAppPurchaseManager.instance.Init();
		// Players above level 10 are moved to stage 0 of NewUserFirstTime, so later analytics
		// calls log the ordinary screen names.
		if(UserObj.Level > 10) {
			PlayerPrefs.SetInt("NewUserFirstTime", 0);
		}

		// When a guest name was chosen, the nickname request goes first. Its callback goes through
		// ChangeName, which also ends in TutorialCheck, so both branches end at the same routing
		// step.
		if(!String.IsNullOrEmpty(GuestName)) {
			RequestHelper.sendRequest(ConfigUrl.change_name,
				(JSONNode _data) => {
					ChangeName(_data);
					if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
						GoogleAnalyticsV4.instance.LogScreen("PlayerNameFirstSetup");
					}
				},
				new JSONClass() { { "nickname", GuestName } }
			);
		} else {
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1) {
				GoogleAnalyticsV4.instance.LogScreen("SceneMainNewUser1");
			} else if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) {
				GoogleAnalyticsV4.instance.LogScreen("SceneMainNewUser2");
			}
			TutorialCheck();
		}
	}

	/// <summary>
	/// Clears GuestName so a later InitLoad does not send the change-name request again. It then
	/// applies the new name and runs the tutorial routing.
	/// </summary>
	public void ChangeName(JSONNode data) {
		GuestName = null;
		UserObj.ChangeName(data["name"].AsString);
		TutorialCheck();
	}

	/// <summary>
	/// Routes to Main when the user has no tutorial, or when every required cutscene is complete.
	/// Otherwise it routes to Tutorial. Each completed cutscene, along with its related battle
	/// flags, is mirrored into PlayerPrefs.
	/// </summary>
	void TutorialCheck() {
		if(UserObj.tutorialType == TutorialType.None) {
			SceneController.instance.LoadLevel("Main");
		} else {
			bool isAllComplete = true;
			List<int> cutscenes;
			if(UserObj.tutorialType == TutorialType.New) {
				cutscenes = new List<int>() { 1, 2, 3, 4 };
			} else {
				// Example: with a non-New tutorial type and completed cutscenes {1,2,3,4,6},
				// cutscene 148 is missing. isAllComplete ends false and the Tutorial scene loads,
				// with flags already set for the five completed ones.
				cutscenes = new List<int>() { 1, 2, 3, 4, 6, 148 };
			}
			foreach(int cutscene in cutscenes) {
				if(UserObj.CompleteCutscene.Contains(cutscene)) {
					PlayerPrefs.SetInt("complete_cutscene_" + cutscene, 1);
					if(cutscene == 2) {
						PlayerPrefs.SetInt("complete_tutorial_battle_1", 1);
					}
					if(cutscene == 4) {
						PlayerPrefs.SetInt("complete_tutorial_battle_2", 1);
					}
					if(cutscene == 148) {
						// A completed cutscene 148 marks all four of its battle flags in one pass.
						PlayerPrefs.SetInt("complete_tutorial_battle_148-1", 1);
						PlayerPrefs.SetInt("complete_tutorial_battle_148-2", 1);
						PlayerPrefs.SetInt("complete_tutorial_battle_148-3", 1);
						PlayerPrefs.SetInt("complete_tutorial_battle_148-4", 1);
					}
				} else {
					isAllComplete = false;
				}
			}
			if(isAllComplete) {
				SceneController.instance.LoadLevel("Main");
			} else {
				SceneController.instance.LoadLevel("Tutorial");
			}
		}
	}

	/// <summary>
	/// Returns true only when the user holds at least Count of every item the formula gives. A
	/// formula with an empty Give array returns true, and any requirement type other than "item"
	/// throws.
	/// </summary>
	public bool CanCraft(int FormulaID) {
		Formula Data = TownObj.Craft.FindByID(FormulaID);
		for(int i = 0; i < Data.Give.Length; i++) {
			switch(Data.Give[i].Type) {
				case "item":
					// Example: a requirement of 3 of item 12 while the bag holds 2 returns false
					// at once, and later requirements are not checked.
					if(UserObj.OItem.CountByID(Data.Give[i].ID) < Data.Give[i].Count) return false;
					break;
				default:
					throw new Exception("Unknown Type for" + Data.Give[i].Type);
			}
		}
		return true;
	}

	#region Utils
	/// <summary>
	/// Update GameManager
	/// </summary>
	/// <param name="jsonUpdate">JSON From AUpdate Key</param>
	public void UpdateGameData(JSONNode jsonUpdate, string callFrom) {
		// Applies each {key, value} entry of the update array, in order, to UserObj or to the
		// shared data. It must run after InitLoad, because nearly every case dereferences UserObj.
		foreach(JSONNode value in jsonUpdate.AsArray) {
			// The reformatted key is used only in the error message. The switch matches the raw
			// server key.
			string key = Utils.UpperCaseFirst((string)value["key"], '_', true);
			switch((string)value["key"]) {
				case "exp":
					UpdateExp(value["value"].AsInt);
					break;
				case "exp_max":
					UpdateExpMax(value["value"].AsInt);
					break;
				case "last_exp_max":
					UpdateLastExpMax(value["value"].AsInt);
					break;
				case "level":
					UpdateLevel(value["value"].AsInt);
					break;
				case "karma":
					UpdateKarma(value["value"].AsInt);
					break;
				case "arena_orb":
					UpdateArenaOrb(value["value"].AsInt);
					break;
				case "arena_orb_refill_time":
					UpdateArenaOrbRefillTime(value["value"].AsInt);
					break;
				case "ap":
					UpdateAp(value["value"].AsInt);
					break;
				case "ap_max":
					UpdateApMax(value["value"].AsInt);
					break;
				case "ap_refill_time":
					UpdateApRefillTime(value["value"].AsInt);
					break;
				case "money":
					UpdateMoney(value["value"].AsInt);
					break;
				case "point":
					UpdatePoint(value["value"].AsInt);
					break;
				case "vip_point":
					// Written straight to the user object; unlike ap or honor_point, no UI refresh
					// follows.
					UserObj.VipPoint = value["value"].AsInt;
					break;
				case "honor_point":
					UpdateHonorPoint(value["value"].AsInt);
					break;
				case "pearl":
					UpdatePearl(value["value"].AsInt);
					break;
				case "ticket":
					UpdateTicket(value["value"].AsInt);
					break;
				case "unit_capacity":
					UpdateUnitCapacity(value["value"].AsInt);
					break;
				case "item_capacity":
					UpdateItemCapacity(value["value"].AsInt);
					break;
				case "friend_slot":
					UpdateFriendSlot(value["value"].AsInt);
					break;
				case "character":
					UpdateCharacter(value["value"]);
					break;
				case "item":
					UpdateItem(value["value"]);
					break;
				case "unit":
					UpdateUnit(value["value"]);
					break;
				case "dungeon":
					UpdateDungeon(value["value"]);
					break;
				case "dungeon_hard":
					// Replaces the whole hard-mode dungeon object instead of merging into it.
					UserObj.Dungeon.HardMode = new Dungeon(value["value"]);
					break;
				case "friend":
					UpdateFriend(value["value"]);
					break;
				case "arena":
					UpdateArena(value["value"]);
					break;
				case "o_user_item":
					UserObj.OItem.UpdateItems(value["value"]);
					break;
				case "a_complete_cutscene":
					UserObj.UpdateCompleteCutscene(value["value"]);
					break;
				case "a_complete_cutscene_event":
					UserObj.UpdateCompleteCutsceneEvent(value["value"]);
					break;
				case "offer":
					UserObj.Offer.Update(value["value"]);
					break;
				case "info":
					UserObj.Info = value["value"].AsString;
					break;
				case "gift":
					UserObj.Gifts.UpdateGift(value["value"]);
					break;
				case "show_chapter_notice":
					PlayerPrefs.SetString("show_chapter_notice", "true");
					break;
				case "unlock_koma":
					// These five list keys replace the user's list with the comma-split contents
					// of the value.
					UserObj.KomaUnlock = Utils.ParseJSONToListString(value["value"], ',');
					break;
				case "new_koma":
					UserObj.KomaNew = Utils.ParseJSONToListString(value["value"], ',');
					break;
				case "unlock_cg":
					UserObj.CGUnlock = Utils.ParseJSONToListString(value["value"], ',');
					break;
				case "new_cg":
					UserObj.CGNew = Utils.ParseJSONToListString(value["value"], ',');
					break;
				case "new_emblem":
					UserObj.NewEmblem = Utils.ParseJSONToListString(value["value"], ',');
					break;
				case "deal_left":
					UserObj.DealLeft = value["value"].AsInt;
					break;
				case "fb_invite_expired":
					UserObj.FbInviteEventExpired = value["value"].AsInt;
					break;
				case "arena_shop_data":
					ArenaShopData.UpdateQuota(value["value"]);
					break;
				case "mission":
					UserObj.Mission = value["value"].AsObject;
					// Shows the beginner mission panel only while Navigation exists and exactly
					// one beginner mission is present. The mission must also be unseen, meaning
					// its codename preference is 0, or complete.
					if(Navigation.instance && UserObj.Mission.HasKey("beginner") && UserObj.Mission["beginner"].Count == 1) {
						var missionData = UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
						if(PlayerPrefs.GetInt(missionData["codename"].AsString, 0) == 0 || missionData["complete"].AsBool)
							LoadBeginnerMission(missionData);
					}
					break;
				case "badge":
					UpdateGameCenter(value["value"]);
					break;
				case "shop_buy_count":
					// The value is a single-key object. Only its first key and value are copied
					// into ShopBuyCount, overwriting any earlier count for that key.
					UserObj.ShopBuyCount[value["value"].AsObject.FirstKey] = value["value"].AsObject.FirstValue;
					break;
				default:
					// An unknown key throws and stops the loop, so any entries after it in the
					// same array are not applied.
					throw new UnityException("Unknown update status key:" + key + " from:" + callFrom);
			}
		}
	}

	/// <summary>
	/// GenerateAActionAll
	/// </summary>
	/// <param name="data">JSON From AAction Key</param>
	public void aAlert(JSONNode data, string callFrom) {
		// Runs the popups as a coroutine, because opening a panel for the first time needs an
		// asynchronous prefab load.
		StartCoroutine(_aAlert(data, callFrom));
	}

	IEnumerator _aAlert(JSONNode data, string callFrom) {
		// A null or empty array skips the loop but still reaches the pending new-unit check at the
		// end.
		JSONArray aAlert = data.AsArray;
		if(aAlert != null && aAlert.Count > 0) {
			for(int i = 0; i < aAlert.Count; i++) {
				var alert = aAlert[i].AsObject;
				switch(alert["name"].AsString) {
					case "unit_get":
						// When the panel does not exist yet, its prefab is loaded, added under
						// UIRoot and anchored before Show is called. The call relies on the
						// panel's static instance being set during AddChild. Later alerts wait
						// until this load finishes.
						if(!NewUnitPanel.instance) {
							ResourceRequest request = Resources.LoadAsync<GameObject>("NewUnitPanel");
							yield return request;
							var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
							Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
							// a_param positions 0 to 3 are passed in order, as an int, two bools
							// and an int.
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, alert["a_param"][1].AsBool, alert["a_param"][2].AsBool, alert["a_param"][3].AsInt);
						} else {
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, alert["a_param"][1].AsBool, alert["a_param"][2].AsBool, alert["a_param"][3].AsInt);
						}
						break;
					case "unit_new":
						if(!NewUnitPanel.instance) {
							ResourceRequest request = Resources.LoadAsync<GameObject>("NewUnitPanel");
							yield return request;
							var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
							Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
							// The panel type is set before Show, so this alert renders as a unit.
							// In the unit_get case above the type is left as it was.
							NewUnitPanel.instance.type = NewUnitPanel.Type.Unit;
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, alert["a_param"][1].AsBool, alert["a_param"][2].AsBool, alert["a_param"][3].AsInt);
						} else {
							NewUnitPanel.instance.type = NewUnitPanel.Type.Unit;
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, alert["a_param"][1].AsBool, alert["a_param"][2].AsBool, alert["a_param"][3].AsInt);
						}
						break;
					case "new_job":
						if(!NewUnitPanel.instance) {
							ResourceRequest request = Resources.LoadAsync<GameObject>("NewUnitPanel");
							yield return request;
							var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
							Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
							NewUnitPanel.instance.type = NewUnitPanel.Type.Job;
							// A job alert passes only its first parameter. The other three Show
							// arguments are fixed to true, false and 0.
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, true, false, 0);
						} else {
							NewUnitPanel.instance.type = NewUnitPanel.Type.Job;
							NewUnitPanel.instance.Show(alert["a_param"][0].AsInt, true, false, 0);
						}
						break;
					case "unit_quest_clear":
						if(!UnitQuestClearPanel.instance) {
							ResourceRequest request = Resources.LoadAsync<GameObject>("UnitQuestClearPanel");
							yield return request;
							var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
							Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
							UnitQuestClearPanel.instance.Render(alert["a_param"][0].AsInt, alert["a_param"][1].AsInt, alert["a_param"][2].AsInt, alert["a_param"][3].AsString);
						} else {
							UnitQuestClearPanel.instance.Render(alert["a_param"][0].AsInt, alert["a_param"][1].AsInt, alert["a_param"][2].AsInt, alert["a_param"][3].AsString);
						}
						break;
					case "levelup":
						if(!LevelUpPanel.instance) {
							ResourceRequest request = Resources.LoadAsync<GameObject>("LevelUpPanel");
							yield return request;
							var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
							Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
							LevelUpPanel.instance.Render(alert["a_param"][0].AsInt, alert["a_param"][1].AsInt, alert["a_param"][2].AsString);
						} else {
							LevelUpPanel.instance.Render(alert["a_param"][0].AsInt, alert["a_param"][1].AsInt, alert["a_param"][2].AsString);
						}
						break;
					case "popup_notenough":
						// The first parameter selects the localized message key. For example, a
						// parameter of "ap" shows the text for error_not_enough_ap.
						MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_" + alert["a_param"][0].AsString));
						break;
					default: 
						// Unknown alert names are reported to the server and skipped, unlike
						// UpdateGameData, which throws on unknown keys.
						Utils.SendErrorToServer("Unknown a_alert name: " + alert["name"].AsString + ", alert: " + alert.ToString() + ", called_from: " + callFrom);
						break;
				}
			}
		}
		// After all alerts are handled, a new-unit panel that is not yet showing renders its first
		// entry, unless a battle is running. It also waits while the unit panel is in its
		// evolve-prepare state.
		if(NewUnitPanel.instance && !NewUnitPanel.instance.isShowing && !BattleManager.instance) {
			if(UnitPanel.instance && UnitPanel.instance.currentState == UnitPanel.UnitStage.UNIT_EVOLVE_PREPARE) {
				yield break;
			} else {
				NewUnitPanel.instance.RenderFirst();
			}
		}
	}

	/// <summary>
	/// The body is empty, so "badge" updates are accepted and discarded.
	/// </summary>
	public void UpdateGameCenter(JSONNode json) {
	}

	public void UpdatePearl(int newValue) {
		UserObj.Money.Pearl = newValue;
	}

	public void UpdateTicket(int newValue) {
		UserObj.Money.Ticket = newValue;
	}

	/// <summary>
	/// Stores the value, then updates the summon panel label only while that label is active, and
	/// refreshes the menu bar notifications.
	/// </summary>
	public void UpdateHonorPoint(int newValue) {
		UserObj.HonorPoint = newValue;
		if(SummonPanel.instance != null) {
			if(SummonPanel.instance.HonorPointLabel.gameObject.activeSelf) {
				// "D5" pads to five digits, so 42 displays as "x00042".
				SummonPanel.instance.HonorPointLabel.text = "x" + UserObj.HonorPoint.ToString("D5");
			}
		}
		if(MenuBarController.instance != null) {
			MenuBarController.instance.UpdateNotification();
		}
	}

	public void UpdateItemCapacity(int newValue) {
		UserObj.OItem.SlotMax = newValue;
	}

	public void UpdateUnitCapacity(int newValue) {
		UserObj.OUnit.SlotMax = newValue;
	}

	/// <summary>
	/// Refreshes the status bar AP display as soon as the value changes, when the header exists.
	/// </summary>
	public void UpdateAp(int newValue) {
		UserObj.Ap.Current = newValue;
		if(HeaderFooterPanel.instance != null) {
			HeaderFooterPanel.instance.StatusBar.UpdateAP();
		}
	}

	public void UpdateApMax(int newValue) {
		UserObj.Ap.Max = newValue;
	}

	/// <summary>
	/// The server key "point" maps to the Gem currency.
	/// </summary>
	public void UpdatePoint(int newValue) {
		UserObj.Money.Gem = newValue;
	}

	public void UpdateFriendSlot(int newValue) {
		UserObj.OFriend.SlotMax = newValue;
	}

	public void UpdateKarma(int newValue) {
		UserObj.Money.Karma = newValue;
	}

	/// <summary>
	/// Applies each key of the dungeon object to the user's dungeon state. Any key outside the six
	/// handled here throws a UnityException.
	/// </summary>
	public void UpdateDungeon(JSONNode data) {
		foreach(string key in data.AsObject.Keys) {
			switch(key) {
				case "a_unlocked":
					UserObj.Dungeon.UpdateUnlocks(data[key].AsArray);
					break;
				case "a_completed":
					UserObj.Dungeon.UpdateComplete(data[key].AsArray);
					break;
				case "a_drop":
					UserObj.Dungeon.UpdateDrop(data[key].AsArray);
					break;
				case "a_bonus_picked":
					UserObj.Dungeon.UpdateBonusPick(data[key].AsArray);
					break;
				case "max_dungeon_id":
					UserObj.Dungeon.MaxDungeonID = data[key].AsInt;
					break;
				case "max_dungeon_group_id":
					UserObj.Dungeon.MaxDungeonGroupID = data[key].AsInt;
					break;
				default:
					throw new UnityException("Unknown dungeon key:" + key);
			}
		}
	}

	/// <summary>
	/// Updates the friend state key by key and notifies the open friend panel when the friend list
	/// or the requests change. It refreshes the menu bar notifications once after all keys.
	/// </summary>
	public void UpdateFriend(JSONNode data) {
		var userfriend = instance.UserObj.OFriend;
		foreach(string key in data.AsObject.Keys) {
			switch(key) {
				case "i_slot_max":
					userfriend.SlotMax = data[key].AsInt;
					break;
				case "i_friend_invited":
					userfriend.Invited = data[key].AsInt;
					break;
				case "i_firend_invited_unlock":
					userfriend.InviteUnlocked = data[key].AsInt;
					break;
				case "a_friend":
					userfriend.UpdateFriends(data[key]);
					if(FriendPanel.instance != null) {
						FriendPanel.instance.FriendListChanged();
					}
					break;
				case "a_request":
					// Requests and invites both trigger FriendRequestChanged, so the panel redraws
					// the same way for either.
					userfriend.SetRequests(data[key]);
					if(FriendPanel.instance != null) {
						FriendPanel.instance.FriendRequestChanged();
					}
					break;
				case "a_invite":
					userfriend.SetInvites(data[key]);
					if(FriendPanel.instance != null) {
						FriendPanel.instance.FriendRequestChanged();
					}
					break;
				case "a_random":
					userfriend.UpdateRandoms(data[key]);
					break;
				case "a_gift":
					userfriend.UpdateGift(data[key]);
					break;
				default:
					throw new UnityException("Unknown friend key:" + key);
			}
		}
		if(MenuBarController.instance != null) {
			MenuBarController.instance.UpdateNotification();
		}
	}

	/// <summary>
	/// Sends the bag layout only when BagChanged is set. The serialized BagInfo goes under "json",
	/// and the flag is cleared inside the response callback.
	/// </summary>
	public void PostBagData() {
		if(BagChanged) {
			RequestHelper.sendRequest(ConfigUrl.ItemManage, (JSONNode data) => { ChangeBagStatus(false); }, new JSONClass(){
				{"json", UserObj.OItem.BagInfo.ToString()}
			});
		}
	}

	public void ChangeBagStatus(bool status) {
		BagChanged = status;
	}

	public void PostUnitUpdate() {
		PostUnitUpdate((JSONNode data) => {});
	}

	/// <summary>
	/// Posts team and equipment together as one JSON string under the "json" field. The analytics
	/// screen is logged right after sending, without waiting for the response.
	/// </summary>
	public void PostUnitUpdate(Action<JSONNode> CB) {
		var postData = new JSONClass() { { "Team", UserObj.OUnit.PostTeamData }, { "Equipment", UserObj.PostEquipment } };
		RequestHelper.sendRequest(ConfigUrl.UnitUpdate, CB, new JSONClass(){
			{"json", postData.ToString()}
		});
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("UnitAllUpdate");
		}
	}

	/// <summary>
	/// Applies each key of the unit object to the unit collection. Unknown keys throw a plain
	/// Exception.
	/// </summary>
	public void UpdateUnit(JSONNode data) {
		foreach(string key in data.AsObject.Keys) {
			switch(key) {
				case "i_slot_max":
					UserObj.OUnit.SlotMax = data[key].AsInt;
					break;
				case "o_unit":
					UserObj.OUnit.UpdateUnits(data[key]);
					break;
				case "o_unlock":
					UserObj.OUnit.UpdateUnlocks(data[key]);
					break;
				case "o_quest":
					UserObj.OUnit.UpdateQuests(data[key]);
					break;
				case "o_team":
					UserObj.OUnit.UpdateTeams(data[key]);
					break;
				case "a_bonded_unit":
					UserObj.OUnit.UpdateBondedUnit(data[key]);
					break;
				case "a_bonded_weapon":
					UserObj.OUnit.UpdateBonedWeapon(data[key]);
					break;
				default:
					throw new Exception("Unknown unit key:" + key);
			}
		}
	}

	public void UpdateExp(int newValue) {
		UserObj.Exp.Current = newValue;
	}

	public void UpdateExpMax(int newValue) {
		UserObj.Exp.Max = newValue;
	}

	public void UpdateLastExpMax(int newValue) {
		UserObj.Exp.MaxLast = newValue;
	}

	public void UpdateLevel(int newValue) {
		UserObj.Level = newValue;
	}

	public void UpdateApRefillTime(int newValue) {
		UserObj.Ap.LastRefillTime = newValue;
		if(HeaderFooterPanel.instance != null) {
			HeaderFooterPanel.instance.StatusBar.UpdateAP();
		}
	}

	/// <summary>
	/// The server key "money" maps to the Zeny currency.
	/// </summary>
	public void UpdateMoney(int newValue) {
		UserObj.Money.Zeny = newValue;
	}

	/// <summary>
	/// Stores the orb count. On the arena home container it stops every running coroutine before
	/// redrawing the orb display.
	/// </summary>
	public void UpdateArenaOrb(int newValue) {
		UserObj.ArenaOrb.Current = newValue;
		if(ArenaPanel.instance != null) {
			ArenaPanel.instance.homeContainer.StopAllCoroutines();
			ArenaPanel.instance.homeContainer.UpdateArenaOrb();
		}
	}

	public void UpdateArenaOrbRefillTime(int newValue) {
		UserObj.ArenaOrb.LastRefillTime = newValue;
	}

	/// <summary>
	/// Rebuilds the whole arena object from the payload instead of merging into it.
	/// </summary>
	public void UpdateArena(JSONNode data) {
		UserObj.Arena = new Arena(data);
	}

	/// <summary>
	/// Handles only the set list and the slot maximum; any other item key throws.
	/// </summary>
	public void UpdateItem(JSONNode data) {
		foreach(string key in data.AsObject.Keys) {
			switch(key) {
				case "a_set":
					UserObj.OItem.UpdateSets(data[key]);
					break;
				case "i_slot_max":
					UserObj.OItem.SlotMax = data[key].AsInt;
					break;
				default:
					throw new Exception("Unknown item key:" + key);
			}
		}
	}

	/// <summary>
	/// Copies each known character field onto UserObj.Character. Keys in the ignore group are
	/// accepted without effect, and anything else throws.
	/// </summary>
	public void UpdateCharacter(JSONNode data) {
		foreach(string key in data.AsObject.Keys) {
			switch(key) {
				case "gender":
					// The gender string is converted through GenderExtensions.Parse before it is
					// stored.
					UserObj.Character.Gender = GenderExtensions.Parse((string)data[key]);
					break;
				case "job":
					UserObj.Character.UpdateJobs(data[key]);
					break;
				case "race_id":
					UserObj.Character.CurrentRaceID = data[key].AsInt;
					break;
				case "job_id":
					UserObj.Character.CurrentJobID = data[key].AsInt;
					break;
				case "weapon_storage_id":
					UserObj.Character.WeaponStorageID = data[key].AsInt;
					break;
				case "armor_storage_id":
					UserObj.Character.ArmorStorageID = data[key].AsInt;
					break;
				case "pet_storage_id":
					UserObj.Character.PetStorageID = data[key].AsInt;
					break;
				case "a_race_serialized":
					UserObj.Character.Races = Utils.ParseJSONToIntArray(data[key]);
					break;
				case "a_class":
					// The class enhance map is replaced with a fresh dictionary, so classes
					// missing from the payload disappear. A non-object value leaves the map empty.
					UserObj.Character.ClassEnhanceLevel = new Dictionary<string, int>();
					if(data[key].AsObject != null) {
						foreach(string _key in data[key].AsObject.Keys) {
							UserObj.Character.ClassEnhanceLevel.Add(_key, data[key][_key].AsInt);
						}
					}
					break;
				case "a_class_serialized":
				// These keys are recognised and skipped on purpose, so the default branch does not
				// throw for them.
				case "level":
				case "skill_level":
				case "weapon":
				case "armor":
				case "pet":
				case "weapon_enhance_level":
				case "armor_enhance_level":
				case "enhance_level":
				case "border":
					break;
				default:
					throw new Exception("Unknown data key:" + key);
			}
		}
	}
	#endregion

	#region DEV_CHEAT
	/// <summary>
	/// Sends the tester request and shows the confirmation at once, without waiting for the
	/// server's reply.
	/// </summary>
	public void CheatUnit() {
		RequestHelper.sendRequest(ConfigGame.SiteUrl + "tester/unit_add_all");
		MessageBoxPanel.instance.Show("Test Unit Added");
	}

	#region  Get Set variable
	/// <summary>
	/// Looks up a public field by name through reflection. A name that is not a field makes
	/// GetField return null, and the resulting exception is caught, so the lookup falls back to a
	/// public method of that name.
	/// </summary>
	public object this[string propertyName] {
		get {
			try {
				return GetType().GetField(propertyName).GetValue(this);
			} catch {
				try {
					// Returns the MethodInfo object, not the result of calling it. An overloaded
					// name such as LoadUnitInfo raises an ambiguity exception, which is caught and
					// gives null.
					return typeof(GameManager).GetMethod(propertyName);
				} catch {
					return null;
				}
			}
		}
		set {
			// The setter has no fallback. An unknown name, or a property such as FBUID, throws
			// because GetField returns null.
			GetType().GetField(propertyName).SetValue(this, value);
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// Ratio of the reference container's width to the UI root's manualWidth, cached after the
	/// first successful read. Example: 640 / 720 gives about 0.889, which is not 1, so the side
	/// borders are shown. A width of 720 gives 1, and the borders stay hidden.
	/// </summary>
	public float getGridScaleY {
		get {
			// When neither the header panel nor a SizeReferenceContainer exists, the cache stays 0
			// and the next read tries again.
			if(OldGetGridScaleY == 0) {
				if(HeaderFooterPanel.instance) {
					OldGetGridScaleY = 1.0f * HeaderFooterPanel.instance.Container.GetComponent<UIWidget>().width / UIRoot.GetComponent<UIRoot>().manualWidth;
				} else {
					GameObject SizeReferenceContainer = GameObject.FindGameObjectWithTag("SizeReferenceContainer");
					if(SizeReferenceContainer != null) {
						OldGetGridScaleY = 1.0f * SizeReferenceContainer.GetComponent<UIWidget>().width / UIRoot.GetComponent<UIRoot>().manualWidth;
					}
				}
				// Shows the side border children whenever the content is narrower or wider than
				// the root's design width.
				if(OldGetGridScaleY != 1) {
					Utils.Show(transform.FindChild("BorderLeft").gameObject);
					Utils.Show(transform.FindChild("BorderRight").gameObject);
				}

			}
			return OldGetGridScaleY;
		}
	}

	#region  UnitSelecting
	/// <summary>
	/// Reading prefers the unit panel over the team panel and throws when neither exists. Writing
	/// updates every panel that exists.
	/// </summary>
	public int SwitchUnitSelecting {
		get {
			if(UnitPanel.instance) {
				return UnitPanel.instance.UnitSelecting;
			} else if(TeamPanel.instance) {
				return TeamPanel.instance.UnitSelecting;
			} else {
				throw new Exception("Cannot find UnitSelecting.");
			}
		}
		set {
			if(UnitPanel.instance) {
				UnitPanel.instance.UnitSelecting = value;
			}
			if(TeamPanel.instance) {
				TeamPanel.instance.UnitSelecting = value;
			}
		}
	}
	#endregion

	#region  TeamManage
	/// <summary>
	/// The two panels expose the controller under different member names, TeamController and
	/// TeamManage. Reading throws when neither panel exists.
	/// </summary>
	public TeamController SwitchTeamManage {
		get {
			if(UnitPanel.instance) {
				return UnitPanel.instance.TeamController;
			} else if(TeamPanel.instance) {
				return TeamPanel.instance.TeamManage;
			} else {
				throw new Exception("Cannot find TeamManage.");
			}
		}
	}

	/// <summary>
	/// Sets Rendered on every existing panel and does nothing when neither exists.
	/// </summary>
	public void TrySetSwitchTeamManageRendered(bool value) {
		if(UnitPanel.instance) {
			UnitPanel.instance.TeamController.Rendered = value;
		}
		if(TeamPanel.instance) {
			TeamPanel.instance.TeamManage.Rendered = value;
		}
	}
	#endregion

	#region  TeamRefresh
	/// <summary>
	/// The getter checks the unit, team and quest panels in that order. The setter writes to all of
	/// them that exist and does not throw.
	/// </summary>
	public bool SwitchTeamRefresh {
		get {
			if(UnitPanel.instance) {
				return UnitPanel.instance.TeamRefresh;
			} else if(TeamPanel.instance) {
				return TeamPanel.instance.TeamRefresh;
			} else if(QuestPanel.instance) {
				return QuestPanel.instance.TeamRefresh;
			} else {
				throw new Exception("Cannot Get TeamRefresh.");
			}
		}
		set {
			if(UnitPanel.instance) {
				UnitPanel.instance.TeamRefresh = value;
			}
			if(TeamPanel.instance) {
				TeamPanel.instance.TeamRefresh = value;
			}
			if(QuestPanel.instance) {
				QuestPanel.instance.TeamRefresh = value;
			}
		}
	}

	/// <summary>
	/// Matches the SwitchTeamRefresh setter.
	/// </summary>
	public void TrySetTeamRefresh(bool value) {
		if(UnitPanel.instance) {
			UnitPanel.instance.TeamRefresh = value;
		}
		if(TeamPanel.instance) {
			TeamPanel.instance.TeamRefresh = value;
		}
		if(QuestPanel.instance) {
			QuestPanel.instance.TeamRefresh = value;
		}
	}
	#endregion

	/// <summary>
	/// Init db for transition custom data panel
	/// </summary>
	public void LoadUnitInfo(int ID, string type) {
		// Overload chain that defaults isCanSave to true and isDontShowDoQuest to false.
		LoadUnitInfo(ID, type, true);
	}

	public void LoadUnitInfo(int ID, string type, bool isCanSave) {
		LoadUnitInfo(ID, type, isCanSave, false);
	}

	/// <summary>
	/// Blocks input while the info panel prefab is instantiated, and unblocks once ShowUnitInfo has
	/// run.
	/// </summary>
	public void LoadUnitInfo(int ID, string type, bool isCanSave, bool isDontShowDoQuest) {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.ShowUnitInfo(ID, type, isCanSave, isDontShowDoQuest);
			LoadingPanel.instance.Block(false);
		});
	}

	public void LoadUnitInfo(JSONClass data) {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.ShowUnitInfo(data);
			LoadingPanel.instance.Block(false);
		});
	}

	public void LoadUnitInfo(DungeonData.NPCPartner data) {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.ShowUnitInfo(data);
			LoadingPanel.instance.Block(false);
		});
	}

	/// <summary>
	/// Passes the pending AfterLoadCharacterInfo callback to the panel, then clears it here, so it
	/// belongs to this open alone.
	/// </summary>
	public void LoadCharacterInfo() {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.AfterShowCharacterInfo = AfterLoadCharacterInfo;
			AfterLoadCharacterInfo = null;
			UnitAndCharacterInfoPanel.instance.ShowCharacterInfo();
			LoadingPanel.instance.Block(false);
		});
	}

	public void LoadCharacterInfo(Friend.Avatar character) {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.ShowCharacterInfo(character);
			LoadingPanel.instance.Block(false);
		});
	}

	public void LoadEditRaceJob() {
		LoadingPanel.instance.Block(true);
		Utils.InstantiateEasy(UIRoot, "UnitAndCharacterInfoPanel", (GameObject a) => {
			UnitAndCharacterInfoPanel.instance.ShowJobRaceSelectFromPrepare();
			LoadingPanel.instance.Block(false);
		});
	}

	public void LoadTownPanel() {
		StartCoroutine(LoadTownPanelCoroutine());
	}

	/// <summary>
	/// Loads and anchors the town panel between the navigation bar and the menu bar. It starts the
	/// page animation and the town_enter request together; ShowTown completes the page when the
	/// data arrives.
	/// </summary>
	public IEnumerator LoadTownPanelCoroutine() {
		LoadingPanel.instance.ShowSmall();
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/TownPanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var _panel = Panel.GetComponent<UIPanel>();
		Navigation.instance.BringToFront(_panel);
		_panel.SetAnchor(GetReference(), 0, 0, 0, 0);
		// Anchors are set to update only on start, so the layout is fixed once by the reset calls
		// that follow.
		_panel.updateAnchors = UIRect.AnchorUpdate.OnStart;
		_panel.ResetAndUpdateAnchors();
		Transform PanelTransform = Panel.transform;
		Transform NavigationPanelBackground = GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform;
		UIWidget PanelWidget = PanelTransform.FindChild("Container").GetComponent<UIWidget>();
		// The container's top edge sits at the bottom of the navigation background, and its bottom
		// edge at the top of the menu bar background.
		PanelWidget.topAnchor.Set(NavigationPanelBackground, 0f, 0f);
		PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		UIPanel TownScrollView = PanelTransform.FindChild("TownScrollView").GetComponent<UIPanel>();
		TownScrollView.topAnchor.Set(NavigationPanelBackground, 1f, 0f);
		TownScrollView.ResetAndUpdateAnchors();
		TownScrollView.transform.GetChild(0).GetComponent<UI2DSprite>().ResetAndUpdateAnchors();
		// ShowTownPanel runs when the animation finishes. This is independent of when the town
		// response arrives, so the two may complete in either order.
		PageController.instance.AnimateMainPage(Panel, ShowTownPanel);
		RequestHelper.sendRequest(ConfigUrl.town_enter, ShowTown);
		// The same beginner-mission check as in UpdateGameData: exactly one mission, shown when
		// unseen or complete.
		if(UserObj.Mission.HasKey("beginner") && UserObj.Mission["beginner"].Count == 1) {
			var missionData = UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
			if(PlayerPrefs.GetInt(missionData["codename"].AsString, 0) == 0 || missionData["complete"].AsBool)
				LoadBeginnerMission(missionData);
		}
	}

	/// <summary>
	/// Hides the other main panels, then runs and clears the one-shot town callback.
	/// </summary>
	public void ShowTownPanel() {
		HideAllMainPanel("town");
		if(AfterLoadTownPanel != null) {
			AfterLoadTownPanel();
			AfterLoadTownPanel = null;
		}
	}

	/// <summary>
	/// ShowTown PanelThen(or AfterLoadAsset)
	/// </summary>
	/// <param name="data">JSON From loadTown</param>
	public void ShowTown(JSONNode data) {
		// Rebuilds TownObj from the response, shows the panel and marks the page load complete.
		TownObj = new Town(data);
		TownPanel.instance.Show();
		PageController.instance.PageLoadCompleted();
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("Town");
		}
	}

	public void LoadUnitPanel() {
		StartCoroutine(_loadUnitPanel());
	}

	/// <summary>
	/// Loads the unit panel and anchors it between the navigation and menu bars. It starts the page
	/// animation, and the panel's own Show signals page load completion.
	/// </summary>
	IEnumerator _loadUnitPanel() {
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/UnitPanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var PanelPanel = Panel.GetComponent<UIPanel>();
		Navigation.instance.BringToFront(PanelPanel);
		PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
		PanelPanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
		PanelPanel.ResetAndUpdateAnchors();
		UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
		PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 0f, 0f);
		PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		PageController.instance.AnimateMainPage(Panel, ShowUnitPanel);
		UnitPanel.instance.Show(PageController.instance.PageLoadCompleted);
	}

	public void ShowUnitPanel() {
		instance.HideAllMainPanel("unit");
		if(AfterLoadUnitPanel != null) {
			AfterLoadUnitPanel();
			AfterLoadUnitPanel = null;
		}
	}

	public void LoadUnitPanelInBackground() {
		StartCoroutine(_loadUnitPanelInBackground());
	}

	/// <summary>
	/// Builds the unit panel without animating the page or hiding other panels. The container stays
	/// invisible until the panel reports it has shown.
	/// </summary>
	IEnumerator _loadUnitPanelInBackground() {
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/UnitPanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var PanelPanel = Panel.GetComponent<UIPanel>();
		Navigation.instance.BringToFront(PanelPanel);
		PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
		PanelPanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
		PanelPanel.ResetAndUpdateAnchors();
		UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
		// Alpha 0 hides the panel during setup. The Show callback sets it back to 1 after running
		// any pending AfterLoadUnitPanel.
		PanelWidget.alpha = 0f;
		PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 0f, 0f);
		PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		UnitPanel.instance.Show(() => {
			if(AfterLoadUnitPanel != null) {
				AfterLoadUnitPanel();
				AfterLoadUnitPanel = null;
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
					GoogleAnalyticsV4.instance.LogScreen("Unit");
				}
			}
			PanelWidget.alpha = 1f;
		});
	}

	public void LoadArenaPanel() {
		StartCoroutine(_loadArenaPanel());
	}

	/// <summary>
	/// Builds and anchors the arena panel, hides the other main panels when the animation ends, and
	/// requests the arena entry data, which ShowArena consumes.
	/// </summary>
	IEnumerator _loadArenaPanel() {
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/ArenaPanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var PanelPanel = Panel.GetComponent<UIPanel>();
		Navigation.instance.BringToFront(PanelPanel);
		PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
		PanelPanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
		PanelPanel.ResetAndUpdateAnchors();
		UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
		PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 0f, 0f);
		PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		PageController.instance.AnimateMainPage(Panel, () => {
			HideAllMainPanel("arena");
		});

		RequestHelper.sendRequest(ConfigUrl.ArenaEnter, ShowArena);
	}

	/// <summary>
	/// Missing times fall back to defaults. An empty tournament end becomes now plus seven days,
	/// and an empty reset time becomes now plus one hour. Both are formatted as sortable "s"
	/// strings before DateTime.Parse reads them back.
	/// </summary>
	public void ShowArena(JSONNode data) {
		string tournamentEndTime = data["tournament_end_time"].AsString;
		string battleCountResetTime = data["battle_count_reset_time"].AsString;
		if(Utils.empty(tournamentEndTime))
			tournamentEndTime = Utils.DateTimeNow().AddDays(7).ToString("s");
		if(Utils.empty(battleCountResetTime))
			battleCountResetTime = Utils.DateTimeNow().AddHours(1).ToString("s");
		ArenaPanel.instance.TournamentEndTime = DateTime.Parse(tournamentEndTime);
		ArenaPanel.instance.BattleCountResetTime = DateTime.Parse(battleCountResetTime);
		ArenaPanel.instance.ShowHome();
		PageController.instance.PageLoadCompleted();
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("Arena");
		}
	}

	/// <summary>
	/// Load Character Quest
	/// </summary>
	public void LoadQuestPanel() {
		StartCoroutine(loadQuestPanel());
	}

	/// <summary>
	/// Load Character Quest and pass action (callback) to quest panel
	/// </summary>
	public IEnumerator loadQuestPanel() {
		// Both convenience overloads pass a null dungeon id. The first also passes an empty
		// callback.
		yield return StartCoroutine(loadQuestPanel(null, () => {}));
	}
	public IEnumerator loadQuestPanel(Action callback) {
		yield return StartCoroutine(loadQuestPanel(null, callback));
	}

	/// <summary>
	/// Builds the quest panel and starts the page animation, whose end hides the other panels and
	/// runs the callback. It waits for the current map to load before navigating, so the dungeon id
	/// and stage are set on a loaded map.
	/// </summary>
	public IEnumerator loadQuestPanel(int? currentDungeonID, Action callback){
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/QuestPanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var _panel = Panel.GetComponent<UIPanel>();
		Navigation.instance.BringToFront(_panel);
		_panel.SetAnchor(GetReference(), 0, 0, 0, 0);
		UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
		Transform NavigationPanelBackground = GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform;
		PanelWidget.topAnchor.Set(NavigationPanelBackground, 0f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		Transform MapContainer = QuestPanel.instance.container.transform.FindChild("MapContainer");
		UIPanel PanelScrollView = MapContainer.FindChild("Scroll View").GetComponent<UIPanel>();
		PanelScrollView.topAnchor.Set(NavigationPanelBackground, 1f, 0f);
		PanelScrollView.ResetAndUpdateAnchors();
		PageController.instance.AnimateMainPage(Panel, () => {
			HideAllMainPanel("quest");
			callback();
		});
		// Blocks here until MapController has loaded the user's current map. Navigation, the quest
		// view and page completion follow only after that.
		yield return StartCoroutine(MapContainer.gameObject.GetComponent<MapController>().LoadMap(UserObj.CurrentMapName));
		Navigation.instance.GoTo(Navigation.GamePage.Quest);
		QuestPanel.instance.currentDungeonID = currentDungeonID;
		QuestPanel.instance.Show(QuestPanel.QuestStage.Map, ()=>{});

		HeaderFooterPanel.instance.MenuBar.Hide();
		PageController.instance.PageLoadCompleted();
		LoadingPanel.instance.Hide();
		if(UserObj.Mission.HasKey("beginner") && UserObj.Mission["beginner"].Count == 1) {
			var missionData = UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
			if(PlayerPrefs.GetInt(missionData["codename"].AsString, 0) == 0 || missionData["complete"].AsBool)
				LoadBeginnerMission(missionData);
		}

		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("Quest");
		}
	}

	public void LoadVortextPanel() {
		LoadVortextPanel(() => { });
	}

	/// <summary>
	/// Instantiates and anchors the vortex panel below the status bar, starts the page animation,
	/// and then requests the event list. ShowVortex fills the panel from that list.
	/// </summary>
	public void LoadVortextPanel(Action cb) {
		Utils.InstantiateEasy(UIRoot, "Main/VortexPanel", (GameObject Panel) => {
			var PanelPanel = Panel.GetComponent<UIPanel>();
			Navigation.instance.BringToFront(PanelPanel);
			PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
			PanelPanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
			UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
			PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("StatusBarBackground").transform, 0f, 0f);
			PanelWidget.ResetAndUpdateAnchors();
			PageController.instance.AnimateMainPage(Panel, () => {
				PanelPanel.ResetAndUpdateAnchors();
				HideAllMainPanel("vortex");
			});

			RequestHelper.sendRequest(ConfigUrl.EventList, (JSONNode data) => { 
				StartCoroutine(ShowVortex(data, cb));
			});
		});
	}

	/// <summary>
	/// Waits for the vortex container to render the event data, then shows the panel and completes
	/// the page. The beginner-mission check runs next, and cb is called half a second later.
	/// </summary>
	IEnumerator ShowVortex(JSONNode data, Action cb) {
		yield return StartCoroutine(VortexPanel.instance.vortexContainer.show(data, true, () => { }));
		LoadingPanel.instance.Hide();
		VortexPanel.instance.Show();
		PageController.instance.PageLoadCompleted();
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("DimensionGate");
		}
		if(UserObj.Mission.HasKey("beginner") && UserObj.Mission["beginner"].Count == 1) {
			var missionData = UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
			if(PlayerPrefs.GetInt(missionData["codename"].AsString, 0) == 0 || missionData["complete"].AsBool)
				LoadBeginnerMission(missionData);
		}
		yield return new WaitForSeconds(0.5f);
		cb();
	}

	/// <summary>
	/// Builds and anchors the summon panel, shows it, and requests the rare-summon background.
	/// LoadRareSummonBgCompleted loads that background's bundle before the page counts as loaded.
	/// </summary>
	public void LoadSummonPanel() {
		Utils.InstantiateEasy(UIRoot, "Main/SummonPanel", (GameObject Panel) => {
			var PanelPanel = Panel.GetComponent<UIPanel>();
			PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
			PanelPanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
			PanelPanel.ResetAndUpdateAnchors();
			UIWidget PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
			PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 0f, 0f);
			PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
			PanelWidget.ResetAndUpdateAnchors();
			PageController.instance.AnimateMainPage(Panel, () => {
				HideAllMainPanel("summon");
			});
			SummonPanel.instance.Show();
			RequestHelper.sendRequest("user/get_rare_summon_bg", (JSONNode Data) => { 
				LoadRareSummonBgCompleted(Data, Panel);
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
					GoogleAnalyticsV4.instance.LogScreen("Summon");
				}
			});
		});
	}

	public void LoadRareSummonBgCompleted(JSONNode Data, GameObject Panel) {
		// The bundle path is "summon/<bg>.unity3d". The version argument is the integer parsed
		// from DBVersion starting at character index 4.
		Panel.GetComponent<ImageHelper>().Load("summon/" + Data["bg"].AsString + ".unity3d", Data["bg"].AsString, int.Parse(ConfigGame.instance.DBVersion.Substring(4)), (Dictionary<string, Sprite> Sprites) => { 
			LoadRareSummonBgAssetsCompleted(Data, Sprites);
		});
	}

	public void LoadRareSummonBgAssetsCompleted(JSONNode Data, Dictionary<string, Sprite> Sprites) {
		// The sprite is looked up by the same bg name used for the bundle, so the bundle must
		// contain a sprite with that exact name.
		SummonPanel.instance.RareSummonBackground.sprite2D = Sprites[Data["bg"].AsString];
		// Each "[tab]" marker in the message becomes a fixed run of spaces.
		SummonPanel.instance.SummonSSRMessage = Data["message"].AsString.Replace("[tab]", "                          ");
		PageController.instance.PageLoadCompleted();
		AfterLoadSummonPanel();
		AfterLoadSummonPanel = () => { };
	}

	public void LoadHomePanel() {
		StartCoroutine(_loadHomePanel());
	}

	/// <summary>
	/// Hides the other main panels, shows the menu bar and runs then clears the queued
	/// AfterLoadHome actions. It then decides whether to show the beginner mission.
	/// </summary>
	public void ShowHome() {
		HideAllMainPanel("home");
		HeaderFooterPanel.instance.MenuBar.Show();
		foreach(var Action in AfterLoadHome) {
			Action();
		}
		AfterLoadHome.Clear();
		if(UserObj.Mission.HasKey("beginner") && UserObj.Mission["beginner"].Count == 1) {
			var missionData = UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
			// The first home display of the session shows the single beginner mission
			// unconditionally. Later displays apply the unseen-or-complete rule.
			if(!sawBeginnerMission){
				sawBeginnerMission = true;
				LoadBeginnerMission(missionData);
			}
			else if(PlayerPrefs.GetInt(missionData["codename"].AsString, 0) == 0 || missionData["complete"].AsBool){
				LoadBeginnerMission(missionData);
			}
		}
	}
	/// <summary>
	/// Load Panel
	/// </summary>
	/// <param name="name">Name Panel Want To Load</param>
	public void LoadPanel(string name) {
		LoadPanel(name, () => { });
	}

	/// <summary>
	/// Load Panel and pass action (callback) to panel
	/// </summary>
	/// <param name="name">Name Panel Want To Load</param>
	/// <param name="cb">Callback after the panel is loaded</param>
	public void LoadPanel(string name, Action cb) {
		// Shows the small loading indicator, instantiates the named prefab under UIRoot and
		// anchors it to the reference container. It runs cb before hiding the indicator.
		LoadingPanel.instance.ShowSmall();
		Utils.InstantiateEasy(UIRoot, name, (GameObject Panel) => {
			Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
			cb();
			LoadingPanel.instance.Hide();
		});
	}

	/// <summary>
	/// Waits frame by frame until IconManager is ready, then loads and anchors the home panel. It
	/// completes the page only after the home images finish loading.
	/// </summary>
	IEnumerator _loadHomePanel() {
		while(IconManager.instance.Ready == false) {
			yield return null;
		}
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/HomePanel");
		yield return request;
		var Panel = NGUITools.AddChild(UIRoot, request.asset as GameObject);
		var _panel = Panel.GetComponent<UIPanel>();
		// Consumes the one-shot isBringToFrontWhileLoadHome switch: the next home load brings the
		// panel to the front again.
		if(isBringToFrontWhileLoadHome) {
			Navigation.instance.BringToFront(_panel);
		}
		isBringToFrontWhileLoadHome = true;
		_panel.SetAnchor(GetReference(), 0, 0, 0, 0);
		Transform PanelTransform = Panel.transform;
		UIWidget PanelWidget = PanelTransform.FindChild("Container").GetComponent<UIWidget>();
		PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 1f, 0f);
		PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
		PanelWidget.ResetAndUpdateAnchors();
		HeaderFooterPanel.instance.MenuBar.Reset();
		PageController.instance.AnimateMainPage(Panel, ShowHome);
		HomePanel.instance.Show();
		// Page completion waits for the home panel's image coroutine to finish.
		yield return StartCoroutine(HomePanel.instance._loadImage());
		PageController.instance.PageLoadCompleted();
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("Home");
		}
	}

	void LoadBeginnerMission(JSONClass mission) {
		StartCoroutine(loadBeginnerMission(mission));
	}
	/// <summary>
	/// Does nothing when the same mission is already displayed. Otherwise it waits until any other
	/// mission panel is gone before loading a new one, so only one mission panel exists at a time.
	/// </summary>
	IEnumerator loadBeginnerMission(JSONClass mission) {
		if(BeginnerMissionPanel.instance && BeginnerMissionPanel.instance.Data["codename"].AsString == mission["codename"].AsString) {
			yield break;
		}
		while(BeginnerMissionPanel.instance) {
			yield return null;
		}
		LoadPanel("Main/BeginnerMissionPanel", () => {
			BeginnerMissionPanel.instance.Init(mission);
		});
	}

	public void LoadReviewPanel() {
		// Records the timestamp of this prompt and increments the stored prompt count before
		// opening the panel.
		PlayerPrefs.SetString("lastReviewPanel", Utils.Timestamp().ToString());
		PlayerPrefs.SetInt("reviewAppCount", PlayerPrefs.GetInt("reviewAppCount", 0) + 1);
		LoadPanel("Main/ReviewPanel");
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("ReviewPopup");
		}
	}

	/// <summary>
	/// Forwards all ten arguments unchanged to UserInfoPanel.Show once the prefab exists, after
	/// anchoring its container between the navigation and menu bars.
	/// </summary>
	public void LoadUserInfoPanel(long ID, string Country, int Level, string Name, string Description, bool isFriend, bool CanFight, bool isFavorite, JSONArray Units, int CharacterPosition) {
		Utils.InstantiateEasy(UIRoot, "UserInfoPanel", (GameObject Panel) => {
			Panel.GetComponent<UIPanel>().SetAnchor(GetReference(), 0, 0, 0, 0);
			Navigation.instance.Show();
			var PanelWidget = Panel.transform.FindChild("Container").GetComponent<UIWidget>();
			PanelWidget.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 0f, 0f);
			PanelWidget.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1f, 0f);
			PanelWidget.ResetAndUpdateAnchors();
			UserInfoPanel.instance.Show(ID, Country, Level, Name, Description, isFriend, CanFight, isFavorite, Units, CharacterPosition);
		});
	}

	public void LoadArenaWarningPanel(GameObject top)
	{
		Utils.InstantiateEasy(UIRoot, "Main/ArenaOrbWarningPanel", (GameObject Panel) => {
			var PanelPanel = Panel.GetComponent<UIPanel>();
			PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
			// Places the warning one depth above the given panel, so it draws on top of it.
			PanelPanel.depth = top.GetComponent<UIPanel>().depth + 1;
			Navigation.instance.Show();
		});
	}

	public void LoadApWarningPanel(GameObject top)
	{
		Utils.InstantiateEasy(UIRoot, "Main/ApWarningPanel", (GameObject Panel) => {
			var PanelPanel = Panel.GetComponent<UIPanel>();
			PanelPanel.SetAnchor(GetReference(), 0, 0, 0, 0);
			PanelPanel.depth = top.GetComponent<UIPanel>().depth + 1;
		});
	}

	/// <summary>
	/// Anchor target for new panels. It uses the header container when the header exists, otherwise
	/// the object tagged SizeReferenceContainer.
	/// </summary>
	public GameObject GetReference() {
		if(HeaderFooterPanel.instance) {
			return HeaderFooterPanel.instance.Container;
		} else {
			return GameObject.FindGameObjectWithTag("SizeReferenceContainer");
		}
	}

	/// <summary>
	/// Hides every main panel except the one named, using the same lowercase names that the loaders
	/// pass.
	/// </summary>
	public void HideAllMainPanel(string ExceptPanelName) {
		if(HomePanel.instance && ExceptPanelName != "home") {
			HomePanel.instance.Hide();
		}
		if(QuestPanel.instance && ExceptPanelName != "quest") {
			QuestPanel.instance.Hide();
		}
		if(TownPanel.instance && ExceptPanelName != "town") {
			TownPanel.instance.Hide();
		}
		if(UnitPanel.instance && ExceptPanelName != "unit") {
			UnitPanel.instance.Hide();
		}
		if(SummonPanel.instance && ExceptPanelName != "summon") {
			SummonPanel.instance.Hide();
		}
		if(ArenaPanel.instance && ExceptPanelName != "arena") {
			ArenaPanel.instance.Hide();
		}
		if(VortexPanel.instance && ExceptPanelName != "vortex") {
			VortexPanel.instance.Hide();
		}
		// The shop, menu, gift and friend panels are hidden without an existence check, so their
		// instances must exist whenever this runs.
		if(ExceptPanelName != "shop") {
			ShopPanel.instance.Hide();
		}
		if(ExceptPanelName != "menu") {
			MenuPanel.instance.Hide();
		}
		if(ExceptPanelName != "gift") {
			GiftPanel.instance.Hide();
		}
		if(ExceptPanelName != "friend") {
			FriendPanel.instance.Hide();
		}
		// The user info and unit/character info overlays are hidden whatever name is passed.
		if(UserInfoPanel.instance) {
			UserInfoPanel.instance.Hide();
		}
		if(UnitAndCharacterInfoPanel.instance) {
			UnitAndCharacterInfoPanel.instance.Hide(true);
		}
		// Always ends by unblocking input, which releases any Block(true) set by the info-panel
		// loaders.
		LoadingPanel.instance.Block(false);
	}
	#endregion

	#region Unity life cycle
	void OnEnable() {
		// Subscribes in OnEnable and unsubscribes in OnDisable, so HandleLog stays registered only
		// while this component is enabled.
		Application.logMessageReceived += HandleLog;
	}

	void OnDisable() {
		Application.logMessageReceived -= HandleLog;
	}

	/// <summary>
	/// Reports each error-level log to the server and logs an error analytics screen, skipping
	/// messages that begin with "CRC Mismatch".
	/// </summary>
	void HandleLog(string logString, string stackTrace, LogType type) {
		if(type == LogType.Error) {
			// Compares only the first 12 characters, which is the length of "CRC Mismatch".
			// Shorter messages are compared whole and so never match.
			var text = logString.Length >= 12 ? logString.Substring(0, 12) : logString;
			if(text != "CRC Mismatch") {
				Utils.SendErrorToServer("UncaughtException: " + logString + "\n" + stackTrace);
				GoogleAnalyticsV4.instance.LogScreen("ErrorUnknown");
			}
		}
	}

	/// <summary>
	/// Process GM Quit/Resume
	/// </summary>
	void OnApplicationPause(bool isPause) {
		// Runs on resume only. It reinitialises the social login. In the Main scene, when no
		// battle is loading, it refreshes the user data behind the small loading indicator.
		if(isPause == false) {
			Utils.FacebookInit(() => { });
			// isBattleLoading is true from LoadBattle until AfterLoadSceneBattle, so a resume in
			// between sends no update request.
			if(isBattleLoading == false && Application.loadedLevelName == "Main") {
				LoadingPanel.instance.ShowSmall();
				RequestHelper.sendRequest(ConfigUrl.UpdateData, (JSONNode a) => { LoadingPanel.instance.Hide(); });
			}
		}
	}

	/// <summary>
	/// Gaining focus cancels every scheduled local notification. Losing focus schedules
	/// notifications again from the current user state, each gated by its config flag.
	/// </summary>
	void OnApplicationFocus(bool focusStatus) {
		if(focusStatus == true) {
			if(WTFNotification.instance) {
				WTFNotification.instance.CancelAll();
			}
		} else {
			if(UserObj != null) {
				// The AP-full reminder is scheduled only while AP is below its maximum.
				if(ConfigGame.instance.NotificationAPFull > 0 && UserObj.Ap.Current < UserObj.Ap.Max) {
					WTFNotification.instance.SetAPFull(UserObj.Ap.FullTime);
				}
				// The orb reminder also needs a positive arena battle count.
				if(ConfigGame.instance.NotificationArenaOrbFull > 0 && UserObj.Arena.BattleCount > 0 && UserObj.ArenaOrb.Current < UserObj.ArenaOrb.Max) {
					WTFNotification.instance.SetArenaOrbFull(UserObj.ArenaOrb.FullTime);
				}
				if(ConfigGame.instance.NotificationLoginBonus > 0) {
					WTFNotification.instance.SetLoginBonus(UserObj.DailyBonus.NextNotificationTime);
				}
				WTFNotification.instance.SetFairy();
				WTFNotification.instance.SetPromise();
			}
		}
	}
	#endregion

	public void LoadPopupOffer() {
		LoadPanel("Main/PopupOfferPanel");
	}

	public void LoadPopupDeal() {
		LoadPanel("Main/PopupDealPanel");
	}
	
	/// <summary>
	/// Given to the notification service in Awake as its callback. The body is empty.
	/// </summary>
	static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive) {
	}

	/// <summary>
	/// State that carries a battle across the scene change. LoadBattle creates the proxy and its
	/// callback stores the init data, and AfterLoadSceneBattle hands both to BattleManager.
	/// </summary>
	private BattleIOProxy BattleProxy;
	private JSONNode BattleInitUpdateData;
	private bool isBattleLoading;
	[HideInInspector]
	public bool IsBattle;

	/// <summary>
	/// Marks battle loading and clears old init data. The proxy's callback stores the first data it
	/// receives and only then loads the Battle scene.
	/// </summary>
	public void LoadBattle() {
		isBattleLoading = true;
		BattleInitUpdateData = null;
		BattleProxy = new BattleIOProxy(delegate(JSONNode data)
		{
			BattleInitUpdateData = data;
			SceneController.instance.LoadLevel("Battle");
		});
	}

	/// <summary>
	/// Called once the Battle scene exists. It hands the waiting proxy to BattleManager, clears it
	/// so a second call does nothing, and replays the stored init data.
	/// </summary>
	public void AfterLoadSceneBattle() {
		MessageBoxPanel.instance.CloseAndClean();
		isBattleLoading = false;
		if(BattleProxy != null) {
			BattleManager.instance.IOProxy = BattleProxy;
			BattleProxy = null;
			BattleManager.instance.BattleInitUpdate(BattleInitUpdateData);
		}
	}
}
