/*
 * Fetches the battle setup for the current battle mode from the server, runs the server's Lua
 * script in a Lua state, and reports wins, losses and revives, all through RequestHelper. The
 * constructor starts the battle-data coroutine at once, so the callback passed to it gets the
 * battle JSON later. LuaVersion and LuaString are shared by the steps: UpdateLuaVersion or
 * LuaScriptGet fills them, InitLua waits for LuaString before running it, and the version goes out
 * with the entry URLs and with a win. Each request takes its URL and key names from
 * GameManager.instance.BattleMode and throws on any mode its switch does not list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GlobalEnum;
using System;
using SLua;

public class BattleIOProxy : IBattleIOProxy
{
	
	/// <summary>
	/// The constructor returns before any data arrives; for the darklord mode the callback fires
	/// about half a second later, and for the other modes when the response comes back.
	/// </summary>
	public BattleIOProxy (Action<JSONNode> OnInitComplete)
	{
		GameManager.instance.StartCoroutine (BattleDataGet (OnInitComplete));
	}

	#region IBattleIOProxy

	#region IDebugDable

	/// <summary>
	/// LuaVersion is the version of the script held in LuaString; 0 means none is known in memory,
	/// which makes BattleDataGet fall back to the value stored in PlayerPrefs.
	/// </summary>
	public int LuaVersion { get; set; }
	public string LuaString { get; set; }

	#endregion

	#region IDamageCalculateble

	/// <summary>
	/// Each InitLua call creates a new one, and the script runs inside its luaState once init calls
	/// back.
	/// </summary>
	public LuaSvr Lua { get; set; }

	#endregion

	#region IDevice

	public float GridScaleY { get; set; }

	#endregion

	public string CurrentSeed { get; set; }

	#region IDebugDable
	
	public bool IsDebug { get; set; }
	
	#endregion
	#region IUnityMonoBehaviourMethodDable

	/// <summary>
	/// The class is not a MonoBehaviour, so its coroutines run on GameManager.instance and stop if
	/// that object is disabled or destroyed.
	/// </summary>
	private Coroutine StartCoroutine (IEnumerator e)
	{
		return GameManager.instance.StartCoroutine (e);
	}

	#endregion
	#region IDamageCalculateble

	public IEnumerator InitLua ()
	{
		this.IsDebug = UnityEngine.Debug.isDebugBuild;

		Lua = new LuaSvr ();

		// A battle whose data carries no script (the darklord's) and no script kept from an
		// earlier one asks the server for the current one.
		if (string.IsNullOrEmpty (LuaString)) {
			yield return StartCoroutine (LuaScriptGet ());
		}

		// This yields at least one frame even when a script is already present, then keeps
		// yielding every frame until LuaString is non-empty, so init never starts on an empty
		// script.
		do {
			yield return null;
		} while (string.IsNullOrEmpty (LuaString));

		// LoadLuaComplete is passed as the init callback; GridScaleY is read from GameManager
		// after the init call returns.
		Lua.init (null, LoadLuaComplete);

		GridScaleY = GameManager.instance.getGridScaleY;

		yield return null;
	}

	public IEnumerator LuaScriptGet ()
	{
		// The request is tracked by the returned token, and this coroutine waits on
		// RequestHelper.startCall for that token; only the success callback fills LuaVersion and
		// LuaString.
		string randToken = RequestHelper.sendRequest (ConfigUrl.GetLua, new System.Action<JSONNode> ((data) => {
			this.LuaVersion = data ["lua_version"].AsInt;
			this.LuaString = data ["lua_string"].AsString;
		}), null, true, false, false, true);
		yield return StartCoroutine(RequestHelper.startCall(randToken));
	}

	void LoadLuaComplete ()
	{
		// The UnityEngine import runs first so that the script, run next in the same state, can
		// refer to that namespace.
		Lua.luaState.doString ("import 'UnityEngine'");
		Lua.luaState.doString (LuaString);
	}
	
	public void UpdateLuaVersion (int _luaVersion, string _luaString)
	{
		// A nonzero version replaces the in-memory script and stores both values, e.g. (12,
		// script) saves 12; a version of 0 ignores _luaString and reloads the saved pair, which
		// reads as 0 and an empty string if nothing was ever saved.
		if (0 != _luaVersion) {
			LuaVersion = _luaVersion;
			UnityEngine.PlayerPrefs.SetInt ("lua_version", _luaVersion);
			LuaString = _luaString;
			UnityEngine.PlayerPrefs.SetString ("lua_string", _luaString);
		} else {
			LuaVersion = UnityEngine.PlayerPrefs.GetInt ("lua_version");
			LuaString = UnityEngine.PlayerPrefs.GetString ("lua_string");
		}
		Debug.Log ("LuaVersion:" + LuaVersion);
	}

	#endregion

	#endregion

	/// <summary>
	/// Builds the entry request for the current mode and sends it once, at the end; the response
	/// goes to BattleInitUpdate. The darklord mode never contacts the server: it waits half a
	/// second and hands a fixed JSON literal to the callback.
	/// </summary>
	public IEnumerator BattleDataGet (Action<JSONNode> BattleInitUpdate)
	{
		string url = string.Empty;
		// cb starts as a no-op; every mode that sends a request replaces it with BattleInitUpdate.
		Action<JSONNode> cb = (cb2) => {
		};
		JSONClass paramPost = null;
		bool isUpdateGameData = true;
		bool useCache = false;
		bool isSendImmediately = true;

		// The in-memory version wins, and the saved one is used only when it is 0; e.g. LuaVersion
		// 0 with 12 saved gives 12, and with nothing saved gives 0.
		int currentLuaVersion = this.LuaVersion == 0 ? UnityEngine.PlayerPrefs.GetInt ("lua_version") : this.LuaVersion;

		string BattleMode = GameManager.instance.BattleMode.ToLower ();
		switch (BattleMode) {
		case "darklord":
			yield return new WaitForSeconds(0.5f);
			
			BattleInitUpdate(JSONNode.Parse("{\"p1\":{\"character_position\":\"0\",\"army\":[{\"name\":\"Male Human Novice\",\"gender\":\"male\",\"level\":1,\"active_skill\":[{\"id\":1,\"target\":\"one\",\"damage_percent\":150}],\"passive_skill\":[{\"condition\":{\"type\":\"always\"},\"id\":8,\"type\":\"exp\",\"target\":\"none\",\"percent\":15}],\"skill_level\":1,\"race_id\":1,\"element\":\"none\",\"job_id\":1,\"height\":\"5\",\"shadow\":\"mid\",\"atk\":441,\"def\":441,\"rec\":441,\"hp\":1324,\"crt\":\"10\",\"hate\":\"50\",\"hate_skill\":\"300\",\"rarity\":\"1\",\"mp_max\":1323},[],[],[],[],[]],\"reserve\":[[],[]],\"leader_skill\":{\"description\":\"Increase EXP 15%\",\"effect\":[{\"condition\":{\"type\":\"always\"},\"id\":8,\"type\":\"exp\",\"target\":\"none\",\"percent\":15}]}},\"background\":\"village\",\"exp\":3047,\"money\":{\"min\":\"30\",\"max\":70},\"star_dust\":{\"min\":\"45\",\"max\":105},\"wave\":[{\"boss_index\":\"5\",\"army\":[[],[],[],[],[],{\"unit_id\":\"272\",\"name\":\"Darklord\",\"level\":\"1\",\"focus\":\"balance\",\"element\":\"none\",\"hit_per_turn\":\"0\",\"passive_skill\":[{\"condition\":{\"type\":\"turn\"},\"id\":99,\"target\":\"self\",\"active\":{\"effect\":[{\"id\":1,\"target\":\"all\",\"damage_percent\":999}],\"count\":1,\"particle\":\"crack_lv3\",\"cutscene\":true}}],\"skill_level\":1,\"size\":\"1\",\"drop\":[{\"type\":\"star_dust\",\"data\":134},{\"type\":\"item\",\"data\":133}],\"height\":\"5\",\"shadow\":\"mid\",\"family_id\":\"106\",\"atk\":99999,\"def\":5555,\"rec\":4444,\"hp\":100000,\"crt\":0.1,\"hate\":\"50\",\"hate_skill\":\"375\",\"rarity\":\"0\",\"mp_max\":0}]}],\"inventory\":[{\"id\":\"1\",\"count\":\"9\"}],\"dungeon_enter_id\":0,\"team_id\":1}"));
			GoogleAnalyticsV4.instance.LogScreen("DarkLordTutorial");
			break;
		case "arena":
			// Arena and friend fights send no body, because paramPost stays null. Here and in the
			// other modes, the analytics screen is logged only while NewUserFirstTime reads 0,
			// which is also its value when the key was never set.
			url = ConfigUrl.arena_fight(currentLuaVersion);
			cb = BattleInitUpdate;

			// post nothings for the first time
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("ArenaBattle");
			break;
		case "friend":
			url = ConfigUrl.friend_fight (GameManager.instance.lastFightedFriendID, currentLuaVersion);
			cb = BattleInitUpdate;

			// post nothings for the first time
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("FriendBattle");
			break;
		case "quest":
			url = ConfigUrl.enter(PreparePanel.DungeonType.QUEST, currentLuaVersion);
			cb = BattleInitUpdate;
			// The dungeon id is kept as one string and used both in the post and as the analytics
			// event label.
			string currentDungeonID = GameManager.instance.UserObj.CurrentDungeonID.ToString();
			paramPost = new JSONClass ();
			// The server gets a single field, json, whose value is the inner object serialized to
			// text; friend_id is sent as force_no when no partner is chosen, rather than being
			// left out.
			paramPost.Add ("json", new JSONClass () {
				{"dungeon_id", currentDungeonID},
				{"team_id", GameManager.instance.UserObj.ActiveTeamID.ToString()},
				{"friend_id", GameManager.instance.PartnerID.HasValue ? GameManager.instance.PartnerID.Value.ToString() : "force_no"},
				{"bag_id", GameManager.instance.UserObj.ActiveBagID.ToString()},
				{"mode", GameManager.instance.QuestMode.AsString()}
			}.ToString());

			// post nothings for the first time
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("QuestBattle");

			GoogleAnalyticsV4.instance.LogEvent("Battle", "Quest", currentDungeonID, 1);
			break;
		case "event":
			// Event, special event, damage contest and unit quest all need a partner; without one
			// the exception stops this coroutine before anything is sent, so BattleInitUpdate
			// never runs.
			if (GameManager.instance.PartnerID != null) {
				url = ConfigUrl.enter (PreparePanel.DungeonType.EVENT, currentLuaVersion);
				cb = BattleInitUpdate;
				// The event id is read from the event_enter_id preference; if that key is absent,
				// the id sent is an empty string.
				paramPost = new JSONClass () {
					{
						"json", new JSONClass () {
							{ "event_id", PlayerPrefs.GetString ("event_enter_id") },
							{ "team_id", GameManager.instance.UserObj.ActiveTeamID.ToString () },
							{ "friend_id", GameManager.instance.PartnerID.Value.ToString () },
							{ "bag_id",GameManager.instance.UserObj.ActiveBagID.ToString () }
						}.ToString ()
					}
				};

				// post nothings for the first time
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
					GoogleAnalyticsV4.instance.LogScreen("DimensionGateBattle");

				GoogleAnalyticsV4.instance.LogEvent("Battle", "DimensionGate", PlayerPrefs.GetString("event_enter_id"), 1);
			} else {
				throw new Exception ("Gamemanager Parner ID Cannot be null at event");
			}
			
			break;
		case "event_sp":
			if (GameManager.instance.PartnerID != null) {
				// The body is the same as for event, sent to the special event entry; this mode
				// and the damage contest log no analytics event, unlike quest, event and unit
				// quest.
				url = ConfigUrl.enter (PreparePanel.DungeonType.EVENT_SP, currentLuaVersion);
				cb = BattleInitUpdate;
				paramPost = new JSONClass () {
					{
						"json", new JSONClass () {
							{ "event_id", PlayerPrefs.GetString ("event_enter_id") },
							{ "team_id", GameManager.instance.UserObj.ActiveTeamID.ToString () },
							{ "friend_id", GameManager.instance.PartnerID.Value.ToString () },
							{ "bag_id",GameManager.instance.UserObj.ActiveBagID.ToString () }
						}.ToString ()
					}
				};
			
				// post nothings for the first time
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
					GoogleAnalyticsV4.instance.LogScreen("SpecialEventBattle");
			} else {
				throw new Exception ("Gamemanager Parner ID Cannot be null at event");
			}

			break;
		case "event_damage_contest":
			if (GameManager.instance.PartnerID != null) {
				url = ConfigUrl.enter (PreparePanel.DungeonType.DAMAGE_CONTEST, currentLuaVersion);
				cb = BattleInitUpdate;
				paramPost = new JSONClass () {
					{
						"json", new JSONClass () {
							{ "event_id", PlayerPrefs.GetString ("event_enter_id") },
							{ "team_id", GameManager.instance.UserObj.ActiveTeamID.ToString () },
							{ "friend_id", GameManager.instance.PartnerID.Value.ToString () },
							{ "bag_id",GameManager.instance.UserObj.ActiveBagID.ToString () }
						}.ToString ()
					}
				};
			
				// post nothings for the first time
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
					GoogleAnalyticsV4.instance.LogScreen("SpecialEventBattle");
			} else {
				throw new Exception ("Gamemanager Parner ID Cannot be null at event");
			}
				
			break;
		case "unit_quest":
			if (GameManager.instance.PartnerID != null) {
				url = ConfigUrl.enter (PreparePanel.DungeonType.UNIT_QUEST, currentLuaVersion);
				cb = BattleInitUpdate;
				// Unit quests send unit_id, read from the unit_quest_id preference, in place of an
				// event id.
				paramPost = new JSONClass () {
					{
						"json", new JSONClass () {
							{ "unit_id", PlayerPrefs.GetString ("unit_quest_id") },
							{ "team_id", GameManager.instance.UserObj.ActiveTeamID.ToString () },
							{ "friend_id", GameManager.instance.PartnerID.Value.ToString () },
							{ "bag_id",GameManager.instance.UserObj.ActiveBagID.ToString () }
						}.ToString ()
					}
				};

				// post nothings for the first time
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
					GoogleAnalyticsV4.instance.LogScreen("UnitQuestBattle");

				GoogleAnalyticsV4.instance.LogEvent("Battle", "UnitQuest", PlayerPrefs.GetString("unit_quest_id"), 1);
			} else {
				throw new Exception ("Gamemanager Parner ID Cannot be null at unit quest");
			}

			break;
		default:
			throw new Exception("Undefined battle mode:" + BattleMode);
		}

		// Darklord has already delivered its data above; every other mode sends the prepared URL,
		// callback and body, with isUpdateGameData and isSendImmediately true and useCache false.
		if (BattleMode != "darklord") {
			RequestHelper.sendRequest (url, cb, paramPost, isUpdateGameData, useCache, isSendImmediately);
		}
	}

	/// <summary>
	/// Reports a won battle: the mode picks the win URL and the name of the key that carries
	/// DungeonEnterID. Arena, friend and darklord are not listed, so for them this throws before
	/// anything is sent.
	/// </summary>
	public void SendWinRequest (string DungeonEnterID, JSONClass aDrop, JSONArray aBag, JSONArray aBattle, JSONNode survivedArmy, Action<JSONNode> cb)
	{
		string url = string.Empty;
		string enterKey = string.Empty;
		string BattleMode = GameManager.instance.BattleMode.ToLower ();
		switch (BattleMode) {
		case "quest":
			url = ConfigUrl.DungeonWin;
			enterKey = "dungeon_enter_id";

			// Unlike the other modes, quest logs a screen in both cases: QuestBattleWin while
			// NewUserFirstTime is 0, otherwise a DungeonWin screen named with the dungeon id.
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("QuestBattleWin");
			else
				GoogleAnalyticsV4.instance.LogScreen("DungeonWin" + GameManager.instance.UserObj.CurrentDungeonID.ToString());
			break;
		case "event":
			url = ConfigUrl.EventWin;
			enterKey = "event_enter_id";

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("DimensionGateBattleWin");
			break;
		case "event_sp":
			url = ConfigUrl.EventSPWin;
			enterKey = "sp_enter_id";

			// quest_clear is always added and the others depend on flags kept by BattleManager;
			// only event_sp puts this list in the request.
			BattleManager.instance.aCondition.Add ("quest_clear");
			if (!BattleManager.instance.isMemberKO)
				BattleManager.instance.aCondition.Add ("no_member_ko");
			if (BattleManager.instance.isBossOverkill)
				BattleManager.instance.aCondition.Add ("boss_overkill");
			if (BattleManager.instance.isBossMegakill)
				BattleManager.instance.aCondition.Add ("boss_megakill");
			// A limit of 0 or less turns this check off; e.g. with a limit of 5 the condition is
			// added when the win is reported at CurrentTurn 5 or earlier, and not at turn 6.
			if (BattleManager.instance.killBossInVarTurn > 0 && BattleManager.instance.CurrentTurn <= BattleManager.instance.killBossInVarTurn)
				BattleManager.instance.aCondition.Add ("kill_boss_in_var_turn");

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("SpecialEventBattleWin");
			break;
		case "unit_quest":
			url = ConfigUrl.TierWin;
			enterKey = "tier_enter_id";

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("UnitQuestBattleWin");
			break;
		case "event_damage_contest":
			url = ConfigUrl.DamageContestWin;
			enterKey = "event_enter_id";

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("DamageContestBattleWin");
			break;
		default:
			throw new Exception("Undefined battle mode:" + BattleMode);
		}

		// The displayed rewards merge the unit and item drops, then add money and karma entries;
		// karma's count comes from CurrentStarDust, and both counts are sent as strings.
		JSONArray aReward = Utils.Merge(BattleManager.instance.CurrentUnits.ToJSON("unit"), BattleManager.instance.CurrentItems.ToJSON("item"));
		aReward.Add(new JSONClass() {
				{"type", "money"},
				{"count", BattleManager.instance.CurrentMoney.ToString()}
			});
		aReward.Add(new JSONClass() {
			{"type", "karma"},
			{"count", BattleManager.instance.CurrentStarDust.ToString()}
		});

		// lua_version is the in-memory value only, unlike BattleDataGet, which falls back to
		// PlayerPrefs when the value is 0.
		JSONClass paramPost = new JSONClass() {
			{enterKey, DungeonEnterID},
			{"a_drop", aDrop},
			{"a_bag", aBag},
			{"a_battle", aBattle},
			{"a_reward_displayed", aReward},
			{"survived_army", survivedArmy},
			{"lua_version", this.LuaVersion.ToString()}
		};

		if (BattleMode == "event_sp")
			paramPost.Add ("a_condition", BattleManager.instance.aCondition);

		if(BattleMode == "event_damage_contest") {
			paramPost.Add("boss_highest_damage", new JSONData(BattleManager.instance.MaxDamageToBoss));
			paramPost.Add("boss_total_damage", new JSONData(BattleManager.instance.TotalDamageToBoss));
		}


		// As with the entry request, the whole body travels as one json field that holds
		// serialized text.
		RequestHelper.sendRequest(url, cb, new JSONClass() {
			{"json", paramPost.ToString()}
		});
	}

	/// <summary>
	/// Reports a lost battle and passes the response to cb together with this mode's lose key name,
	/// e.g. dungeon_lose_id for quest.
	/// </summary>
	public void SendLoseRequest (Action<JSONNode, string> cb)
	{
		// The result is marked as a loss before the request is sent, so it holds even if no
		// response arrives.
		GameManager.instance.LastBattleResult = "lose";

		JSONArray aWave = new JSONArray();
		aWave.Add(new JSONClass() {
			{"asdf", "asdf"}
		});
		JSONArray aPattern = new JSONArray();
		aPattern.Add(new JSONClass() {
			{"asdf", "asdf"}
		});

		string enterKey = "_enter_id";
		string loseKey = "_lose_id";
		string url = string.Empty;
		// This switch, like the revive one, compares BattleMode without lower-casing it, so only
		// lower-case mode names match; the prefix picks both key names, e.g. quest gives
		// dungeon_enter_id.
		switch (GameManager.instance.BattleMode) {
		case "quest":
			enterKey = "dungeon" + enterKey;
			loseKey = "dungeon" + loseKey;
			url = ConfigUrl.DungeonLose;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("QuestBattleLose");
			break;
		case "event":
		// Event and damage contest share the event key names and the DimensionGateBattleLose
		// screen; only the URL differs.
		case "event_damage_contest":
			enterKey = "event" + enterKey;
			loseKey = "event" + loseKey;
			url = GameManager.instance.BattleMode == "event" ? ConfigUrl.EventLost : ConfigUrl.DamageContestLose;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("DimensionGateBattleLose");
			break;
		case "unit_quest":
			enterKey = "tier" + enterKey;
			loseKey = "tier" + loseKey;
			url = ConfigUrl.TierLose;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("UnitQuestBattleLose");
			break;
		case "event_sp":
			enterKey = "sp" + enterKey;
			loseKey = "sp" + loseKey;
			url = ConfigUrl.EventSPLose;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("SpecialEventBattleLose");
			break;
		default:
			throw new Exception("Undefined battle mode:" + GameManager.instance.BattleMode);
		}

		// wave_id sends CurrentWave as text, while a_wave and a_pattern each carry one fixed
		// object.
		JSONClass paramPost = new JSONClass() {
			{enterKey, BattleManager.instance.DungeonEnterID},
			{"a_bag", BattleManager.instance.Inventory},
			{"wave_id", BattleManager.instance.CurrentWave.ToString()},
			{"a_wave", aWave},
			{"a_pattern", aPattern},
		};

		RequestHelper.sendRequest(url, (data) => {
			cb(data, loseKey);
		}, new JSONClass() {
			{"json", paramPost.ToString()}
		});
	}

	/// <summary>
	/// Revives after a loss, with DungeonLoseID built into the mode's revive URL; the callback
	/// ignores the response data and calls cb with no arguments.
	/// </summary>
	public void SendReviveRequest (string DungeonLoseID, Action cb)
	{
		string lose_key = "_lose_id";
		GameManager.instance.LastBattleResult = "win";

		string url = string.Empty;

		switch (GameManager.instance.BattleMode) {
		case "quest":
			url = ConfigUrl.DungeonRevive (DungeonLoseID);
			lose_key = "dungeon" + lose_key;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("QuestBattleRevive");
			break;
		case "event":
		case "event_damage_contest":
			url = ConfigUrl.EventRevive (DungeonLoseID);
			lose_key = "event" + lose_key;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("DimensionGateRevive");
			break;
		case "unit_quest":
			url = ConfigUrl.TierRevive (DungeonLoseID);
			lose_key = "tier" + lose_key;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("UnitQuestBattleRevive");
			break;
		case "event_sp":
			url = ConfigUrl.SPRevive (DungeonLoseID);
			lose_key = "sp" + lose_key;

			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				GoogleAnalyticsV4.instance.LogScreen("SpecialEventBattleRevive");
			break;
		default:
			throw new Exception("Undefined battle mode:" + GameManager.instance.BattleMode);
		}
			
		// The generic BattleRevive screen is logged on top of the mode-specific one.
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
			GoogleAnalyticsV4.instance.LogScreen("BattleRevive");

		JSONClass paramPost = new JSONClass () {
			{lose_key, DungeonLoseID}
		};

		RequestHelper.sendRequest(url, (data) => {
			cb();
		});
	}
}
