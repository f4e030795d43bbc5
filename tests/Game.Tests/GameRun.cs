using System;
using System.IO;
using UnityEngine;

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

		// A new player: the logos, the guest login with a name, the touch that loads the data.
		public static void NewPlayerToHome(string name, bool sameServer = false)
		{
			Start(NewPrefsFile(), sameServer);
			Run("wait 8", "type LoginPanel/GuestNameInput " + name, "send LoginPanel GuestButton", "wait 3",
				"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
		}
	}
}
