using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game as the host starts it: the game-server stand-in on loopback, the host's scene
	// table and its commands, on a fresh engine.
	static class GameRun
	{
		static GameServer.Server server;

		public static GameServer.Server Server { get { return server; } }

		public static string NewPrefsFile()
		{
			return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
		}

		// A new server each time, unless the start comes back to the players of the last one.
		public static void Start(string prefsFile, bool sameServer = false)
		{
			if (server == null || !sameServer)
			{
				server?.Dispose();
				server = new GameServer.Server();
				Environment.SetEnvironmentVariable("WWW_PROXY", server.Start());
			}
			Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
			EngineHost.Reset();
			Host.Program.Boot();
		}

		public static string Run(params string[] commands)
		{
			StringWriter output = new StringWriter();
			foreach (string command in commands)
			{
				Host.Program.Execute(command, output);
			}
			return output.ToString();
		}

		// Whether the server stand-in logged the line since its entry number from.
		public static bool Requested(int from, string line)
		{
			return server.Log.GetRange(from, server.Log.Count - from).Exists(l => l.Contains(line));
		}

		// A new player: the logos, the guest login with a name, the touch that loads the data.
		public static void NewPlayerToHome(string name, bool sameServer = false)
		{
			Start(NewPrefsFile(), sameServer);
			Run("wait 8", "type LoginPanel/GuestNameInput " + name, "send LoginPanel GuestButton", "wait 3",
				"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
		}

		const string QuestMap = "UI Root/QuestPanel(Clone)/container/MapContainer";

		// A quest battle entered as a player enters it: the footer's Quest (unless the map is open,
		// as the way back from a quest battle leaves it), the dungeon's icon on its act's map (a
		// later act through the chapter list), a tap (press and release) on the partner of the
		// prepare screen, and Begin.
		public static void EnterQuestBattle(int dungeonID = 2, string partner = "NPC(Clone)", int act = 1)
		{
			if (Navigation.instance.Current != Navigation.GamePage.Quest) Run("click HeaderFooterPanel/MenuBar/Container/Quest", "wait 3");
			if (act > 1) Run("send " + QuestMap + " ChapterButton", "wait 2", "click " + QuestMap + "/Chapter/Grid/ActBar(Clone)#" + act, "wait 3");
			Run("click " + QuestMap + "/Scroll View/map_1-" + act + "(Clone)/SmallButtonContainer/" + dungeonID, "wait 3");
			BeginWith(partner);
		}

		// On the prepare screen: a tap (press and release) on the partner, and Begin.
		public static void BeginWith(string partner)
		{
			Run("send UI Root/PreparePanel(Clone)/Partner/grid/" + partner + " OnPress true",
				"send UI Root/PreparePanel(Clone)/Partner/grid/" + partner + " OnPress false", "wait 3",
				"send UI Root/PreparePanel(Clone)/Prepare Begin", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
		}

		// A summon's reveal as a player taps it: one tap ends the summon's opening, one closes each
		// unit's reveal.
		public static void TapReveal(int units)
		{
			for (int tap = 0; tap <= units; tap++)
			{
				Run("send UI Root/NewUnitPanel(Clone) HideFromBackground", "wait 5");
			}
		}

		// The result's tap (or the guest's answer), then a tap on each panel it shows over the battle
		// in turn (a dropped unit's reveal, the level up, a unit quest's step) until the way back,
		// held till the last of them, has loaded "Main".
		public static void TapThroughTheResult(string tap = "click ResultPanelBackground")
		{
			Run(tap);
			for (int i = 0; i < 10 && Application.loadedLevelName != "Main"; i++)
			{
				Run("wait 2");
				if (NewUnitPanel.instance) Run("send UI Root/NewUnitPanel(Clone) HideFromBackground");
				else if (LevelUpPanel.instance) Run("click UI Root/LevelUpPanel(Clone)");
				else if (UnitQuestClearPanel.instance) Run("send UI Root/UnitQuestClearPanel(Clone) Hide");
			}
		}

		// The attack button's turns, each played out, until the battle ends (at most ten).
		public static void AttackUntilTheEnd()
		{
			for (int turn = 0; turn < 10 && !BattleManager.instance.RequestSent && !GameOverPanel.instance.isShowing; turn++)
			{
				Run("send BattleManager/AttackButton Attack", "wait 8");
			}
		}
	}
}
