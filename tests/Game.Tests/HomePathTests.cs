/*
 * Drives the running game through GameRun's scripted commands (wait, click a path, send a method
 * to an object) and checks the loaded scene, the rendered labels and the server request log.
 * GameRun.Start begins on a preferences file, and passing true as the second argument starts again
 * on an existing file, which models a returning player. NewPlayerToHome bundles the whole path for
 * a fresh player, so most tests start from the home screen.
 */
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// From the first scene to the home screen, through GameStart, the login, file_check,
	// the bundles and init_load, against the game-server stand-in; the return to the front.
	public class HomePathTests
	{
		[Fact]
		public void LogosFadeIntoTheSplashScreensLogin()
		{
			GameRun.Start(GameRun.NewPrefsFile());

			GameRun.Run("wait 8");

			Assert.Equal("Splash Screen", Application.loadedLevelName);
			Assert.True(LoginPanel.instance.Container.activeInHierarchy);
			Assert.Equal(0, EngineHost.ExceptionCount);
		}

		[Fact]
		public void NewPlayerReachesHomeWithTheServersData()
		{
			GameRun.NewPlayerToHome("Tester");

			Assert.Equal("Main", Application.loadedLevelName);
			JSONNode player = ServerData.Table("player");
			JSONNode units = ServerData.Table("unit");
			Assert.Equal(units.Count, GameManager.instance.UnitData.ByID.Count);
			// Tree renders the status bar as text with each label's name followed by its quoted
			// text. Each Contains therefore compares one label's exact text with the server's
			// player table.
			string statusBar = Host.Program.Tree(GameObject.Find("HeaderFooterPanel/StatusBar"));
			Assert.Contains("NameLabel \"Tester\"", statusBar);
			Assert.Contains("LevelLabel \"Lv." + player["level"].AsInt + "\"", statusBar);
			// Money is formatted with n0, so 12345 shows as 12,345 under an English culture.
			Assert.Contains("ZenyLabel \"" + player["money"].AsInt.ToString("n0") + "\"", statusBar);
			Assert.Contains("ApLabel \"" + player["ap"].AsInt + "/" + player["ap_max"].AsInt + "\"", statusBar);

			// The countdown reads all zeros only once the next point is due, so its tick gives the point then.
			GameManager.instance.UserObj.Ap.LastRefillTime = Utils.Timestamp() - GameManager.instance.GameData.Refill.Ap + 0.9;
			GameRun.Run("wait 2");
			// Moving the refill one more second into the past makes the point due. The next tick
			// adds exactly one AP, so the label reads ap+1 over ap_max.
			GameManager.instance.UserObj.Ap.LastRefillTime -= 1;
			GameRun.Run("wait 2");
			Assert.Contains("ApLabel \"" + (player["ap"].AsInt + 1) + "/" + player["ap_max"].AsInt + "\"", Host.Program.Tree(GameObject.Find("HeaderFooterPanel/StatusBar")));
		}

		[Fact]
		public void HomeMenuButtonOpensTheMenu()
		{
			GameRun.NewPlayerToHome("Tester");

			GameRun.Run("click UI Root/HomePanel(Clone)/MenuButton", "wait 1");

			Assert.Equal(Navigation.GamePage.Menu, Navigation.instance.Current);
			Assert.True(MenuPanel.instance.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ReturningPlayerLogsInWithoutChoosingALoginAgain()
		{
			string prefs = GameRun.NewPrefsFile();
			GameRun.Start(prefs);
			// The guest login registers a new user and moves to LoadAssetBundle. Its UserID is
			// kept to compare against after the restart.
			GameRun.Run("wait 8", "send LoginPanel GuestButton", "wait 3");
			string userID = GameManager.instance.UserID;
			Assert.Equal("LoadAssetBundle", Application.loadedLevelName);

			GameRun.Start(prefs, true);
			GameRun.Run("wait 11");

			Assert.Equal("LoadAssetBundle", Application.loadedLevelName);
			Assert.Equal(userID, GameManager.instance.UserID);
			// FindLastIndex returns -1 when no register request was logged, and indexing the log
			// with -1 throws. This line therefore also requires that at least one register request
			// exists.
			Assert.DoesNotMatch("main/register/.*/0 ", GameRun.Server.Log[GameRun.Server.Log.FindLastIndex(l => l.Contains("main/register/"))]);
		}

		[Fact]
		public void BackAtTheFrontTheGameFetchesWhatChangedWhileAway()
		{
			GameRun.NewPlayerToHome("Tester");
			// Recording the log length here lets Requested look only at entries made after the
			// return to the front.
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send GameManager OnApplicationPause false", "wait 3");

			Assert.True(GameRun.Requested(requests, "user/update_data -> ok"));
			Assert.Equal(string.Empty, MessageBoxPanel.instance.Message.text);
			Assert.False(LoadingPanel.instance.SmallContainer.activeSelf);

			// Losing focus is the step after which the AP-full notification must be scheduled.
			GameRun.Run("send GameManager OnApplicationFocus false");
			Assert.True(WTFNotification.instance.Scheduled.ContainsKey("notification_ap_full"));
		}
	}
}
