using System;
using System.Collections;
using SimpleJSON;
using SLua;
using UnityEngine;

/// <summary>
/// The fake's start and its Lua: the battle rules are real, as in BattleIOProxy; only the quest
/// data and the end-of-battle requests are faked.
/// </summary>
public partial class BattleIOProxyFake
{
	public int LuaVersion { get; set; }
	public string LuaString { get; set; }
	public LuaSvr Lua { get; set; }
	public float GridScaleY { get; set; }
	public string CurrentSeed { get; set; }
	public bool IsDebug { get; set; }

	/// <summary>
	/// Starts the fake battle on the next frame, once the launcher has handed this proxy to
	/// BattleManager.
	/// </summary>
	public BattleIOProxyFake(GlobalEnum.BattleTestModeType battleTestMode, Action<JSONNode, bool> BattleInitUpdate)
	{
		GameManager.instance.StartCoroutine(BattleStart(BattleInitUpdate));
	}

	private IEnumerator BattleStart(Action<JSONNode, bool> BattleInitUpdate)
	{
		yield return null;
		BattleInitUpdate(JSONNode.Parse(QuestFakeInput), true);
	}

	public IEnumerator InitLua()
	{
		IsDebug = Debug.isDebugBuild;

		Lua = new LuaSvr();

		// The fake quest carries no script, so one kept from an earlier battle is used, or else
		// the server's current one.
		if (string.IsNullOrEmpty(LuaString))
		{
			string randToken = RequestHelper.sendRequest(ConfigUrl.GetLua, delegate(JSONNode data) {
				LuaVersion = data["lua_version"].AsInt;
				LuaString = data["lua_string"].AsString;
			}, null, true, false, false, true);
			yield return GameManager.instance.StartCoroutine(RequestHelper.startCall(randToken));
		}

		while (string.IsNullOrEmpty(LuaString))
		{
			yield return null;
		}

		Lua.init(null, delegate() {
			Lua.luaState.doString("import 'UnityEngine'");
			Lua.luaState.doString(LuaString);
		});

		GridScaleY = GameManager.instance.getGridScaleY;

		yield return null;
	}

	public void UpdateLuaVersion(int _luaVersion, string _luaString)
	{
		if (0 != _luaVersion)
		{
			LuaVersion = _luaVersion;
			LuaString = _luaString;
		}
		else
		{
			LuaVersion = PlayerPrefs.GetInt("lua_version");
			LuaString = PlayerPrefs.GetString("lua_string");
		}
	}
}
