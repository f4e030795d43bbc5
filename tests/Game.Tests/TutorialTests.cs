using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The tutorial of a new player who hasn't finished it (the server stand-in's NEW_PLAYER_TUTORIAL
	// setting), from the login through its stories, battles, summons, upgrade and team step to the
	// home screen; and the logout that restarts from the logos.
	public class TutorialTests
	{
		const string Card = "TutorialController/Battle1Controller/Container/DragableUnitContainer/Unit1/Card/NoviceDragableUnit";

		static bool Requested(int from, string line)
		{
			return GameRun.Server.Log.GetRange(from, GameRun.Server.Log.Count - from).Exists(l => l.Contains(line));
		}

		// A new player of this tutorial type, up to the tutorial's first story.
		static string NewTutorialPlayer(string tutorialType)
		{
			string prefs = GameRun.NewPrefsFile();
			Environment.SetEnvironmentVariable("NEW_PLAYER_TUTORIAL", tutorialType);
			try
			{
				GameRun.Start(prefs);
				GameRun.Run("wait 8", "type LoginPanel/GuestNameInput Tester", "send LoginPanel GuestButton", "wait 3",
					"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			}
			finally
			{
				Environment.SetEnvironmentVariable("NEW_PLAYER_TUTORIAL", null);
			}
			Assert.Equal("Tutorial", Application.loadedLevelName);
			return prefs;
		}

		// Story 1 skipped; battle 1's steps as its buttons and the card's drags send them, won.
		static void FirstBattle()
		{
			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 3",
				"send TutorialController/Battle1Controller Attack1", "wait 6",
				"send TutorialController/Battle1Controller UseItem1", "send TutorialController/Battle1Controller UseItem2",
				"send TutorialController/Battle1Controller UseItem3", "send TutorialController/Battle1Controller UseItem4", "wait 1",
				"send " + Card + " SetState GUARD", "send TutorialController/Battle1Controller Attack2", "wait 6",
				"send " + Card + " SetState ATTACK", "send TutorialController/Battle1Controller Attack3", "wait 8",
				"send " + Card + " OnPress false", "send TutorialController/Battle1Controller Attack4", "wait 8");
		}

		// Touches on the story's lines, on the arrow and on the new unit's reveal, until the
		// condition holds or the tutorial has left its scene.
		static void TouchUntil(Func<bool> done)
		{
			string[] touches = { "click TutorialPlotPanel", "click TutorialPlotPanel/Cursor", "wait 1", "send UI Root/NewUnitPanel(Clone) HideFromBackground" };
			for (int i = 0; i < 320 && !done() && Application.loadedLevelName == "Tutorial"; i++)
			{
				GameRun.Run(touches[i % touches.Length]);
			}
		}

		[Fact]
		public void NewPlayerGoesThroughTheTutorialToHomeAndLaterStraightHome()
		{
			string prefs = NewTutorialPlayer("new2");
			int exceptions = EngineHost.ExceptionCount;
			Assert.Equal("HELPPPPPPPPPPPP", TutorialPlotPanel.instance.Message.text);
			GameRun.Run("click TutorialPlotPanel");
			Assert.Equal("Huh? What's that sound?", TutorialPlotPanel.instance.Message.text);

			FirstBattle();
			Assert.Equal(1, PlayerPrefs.GetInt("complete_tutorial_battle_1"));
			GameRun.Run("click TutorialController/Battle1Controller/Container/WinAnimation(Clone)", "wait 3",
				"send TutorialPlotPanel ButtonSkip", "wait 3", "send TutorialPlotPanel ButtonSkip", "wait 3",
				"send TutorialController/Battle2Controller Attack", "wait 12");
			Assert.Equal(1, PlayerPrefs.GetInt("complete_tutorial_battle_2"));

			// The lost battle goes on to story 4.
			GameRun.Run("click TutorialController/Battle2Controller/Container/LoseAnimation(Clone)", "wait 3");
			Assert.False(TutorialController.instance.Battle2Controller.gameObject.activeSelf);
			Assert.StartsWith("I'm at this pitiful village", TutorialPlotPanel.instance.Message.text);

			// The upgrade takes the two units as its materials and plays the fuse on them.
			int requests = GameRun.Server.Log.Count;
			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 3");
			TouchUntil(() => Requested(requests, "complete_cutscene/6 "));
			UIGrid materials = UnitPanel.instance.UnitFuse.MaterialGrid;
			Assert.Equal(2, materials.transform.childCount);
			Assert.All(materials.GetChildList(), m => Assert.Equal(0f, m.GetComponent<TweenAlpha>().value));

			// The summons reveal the player's tutorial units.
			TouchUntil(() => NewUnitPanel.instance && NewUnitPanel.instance.NameLabel.text != string.Empty);
			Assert.Equal(GameManager.instance.UnitData.get(GameManager.instance.UserObj.tutorialSummon["honor"].AsInt).Name,
				NewUnitPanel.instance.NameLabel.text);
			TouchUntil(() => Requested(requests, "unit/update"));
			Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
			foreach (string pool in new[] { "honor", "rare" })
			{
				int unitID = GameManager.instance.UserObj.tutorialSummon[pool].AsInt;
				Assert.Contains(team.TeamUnitStorageID, id => id.HasValue && GameManager.instance.UserObj.OUnit.Unit(id.Value).ID == unitID
					&& GameManager.instance.UserObj.OUnit.Unit(id.Value).Level == 1);
			}
			TouchUntil(() => Requested(requests, "user/tutorial_completed -> ok"));

			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			GameRun.Run("wait 3");
			Assert.Equal("Main", Application.loadedLevelName);

			requests = GameRun.Server.Log.Count;
			GameRun.Start(prefs, true);
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.False(Requested(requests, "complete_cutscene"));
		}

		[Fact]
		public void StoppedTutorialResumesWhereItStoppedAndTheNewOneEndsAfterStory4()
		{
			string prefs = NewTutorialPlayer("new");
			FirstBattle();
			int requests = GameRun.Server.Log.Count;

			GameRun.Start(prefs, true);
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			Assert.Equal("Tutorial", Application.loadedLevelName);
			Assert.StartsWith("Ouch", TutorialPlotPanel.instance.Message.text);

			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 3", "send TutorialPlotPanel ButtonSkip", "wait 3",
				"send TutorialController/Battle2Controller Attack", "wait 12",
				"click TutorialController/Battle2Controller/Container/LoseAnimation(Clone)", "wait 3",
				"send TutorialPlotPanel ButtonSkip", "wait 3");

			Assert.True(Requested(requests, "complete_cutscene/4 -> ok"));
			Assert.True(Requested(requests, "user/tutorial_completed -> ok"));
			Assert.False(Requested(requests, "complete_cutscene/6"));
			Assert.Equal("Main", Application.loadedLevelName);
		}

		[Fact]
		public void LogoutAsksThenRestartsFromTheLogosToTheLogin()
		{
			GameRun.Start(GameRun.NewPrefsFile());
			GameRun.Run("wait 8", "send LoginPanel GuestButton", "wait 3");
			string userID = PlayerPrefs.GetString("UserID");

			GameRun.Run("send GameManager/LoadAssetBundlePanel Logout", "frames 2", "send MessageBoxPanel Close", "wait 1");
			Assert.Equal("LoadAssetBundle", Application.loadedLevelName);
			Assert.Equal(userID, PlayerPrefs.GetString("UserID"));

			GameRun.Run("send GameManager/LoadAssetBundlePanel Logout", "frames 2", "send MessageBoxPanel CallbackRun", "wait 1");
			Assert.Equal("Restart", Application.loadedLevelName);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<GameManager>());
			GameRun.Run("wait 8");
			Assert.Equal("Splash Screen", Application.loadedLevelName);
			Assert.True(LoginPanel.instance.Container.activeInHierarchy);

			GameRun.Run("type LoginPanel/GuestNameInput Again", "send LoginPanel GuestButton", "wait 3",
				"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Equal("Again", GameManager.instance.UserObj.Name);
		}
	}
}
