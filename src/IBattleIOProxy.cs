using System;
using System.Collections;
using SimpleJSON;
using SLua;

/// <summary>
/// What BattleManager needs from the outside during a battle: the Lua rules it runs the turns
/// with, and the requests that report the battle's end. BattleIOProxy talks to the server;
/// BattleIOProxyFake answers at once for the battle integration tests.
/// </summary>
public interface IBattleIOProxy
{
	int LuaVersion { get; set; }

	LuaSvr Lua { get; set; }

	float GridScaleY { get; set; }

	string CurrentSeed { get; set; }

	bool IsDebug { get; set; }

	IEnumerator InitLua();

	void UpdateLuaVersion(int _luaVersion, string _luaString);

	void SendWinRequest(string DungeonEnterID, JSONClass aDrop, JSONArray aBag, JSONArray aBattle, JSONNode survivedArmy, Action<JSONNode> cb);

	void SendLoseRequest(Action<JSONNode, string> cb);

	void SendReviveRequest(string DungeonLoseID, Action cb);
}
