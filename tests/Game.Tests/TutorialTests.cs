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

		// Stories 2 and 3 skipped, battle 2 lost and its lose animation touched, on to story 4.
		static void SecondBattle()
		{
			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 3", "send TutorialPlotPanel ButtonSkip", "wait 3",
				"send TutorialController/Battle2Controller Attack", "wait 12",
				"click TutorialController/Battle2Controller/Container/LoseAnimation(Clone)", "wait 3");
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

		// Touches on a story's lines until it closes.
		static void TouchStory()
		{
			for (int line = 0; line < 10 && PlotPanel.instance != null; line++)
			{
				GameRun.Run("click UI Root/PlotPanel(Clone)", "wait 1");
			}
		}

		[Fact]
		public void NewPlayerGoesThroughTheTutorialToHomeAndLaterStraightHome()
		{
			string prefs = NewTutorialPlayer("new2");
			int exceptions = EngineHost.ExceptionCount;
			Assert.Equal("HELPPPPPPPPPPPP", TutorialPlotPanel.instance.Message.text);
			Assert.False(Navigation.instance.Container.activeSelf);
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
			TouchUntil(() => GameRun.Requested(requests, "complete_cutscene/6 "));
			UIGrid materials = UnitPanel.instance.UnitFuse.MaterialGrid;
			Assert.Equal(2, materials.transform.childCount);
			Assert.All(materials.GetChildList(), m => Assert.Equal(0f, m.GetComponent<TweenAlpha>().value));

			// The summons reveal the player's tutorial units; the rare one uses story 148-1's ticket.
			int gems = GameManager.instance.UserObj.Money.Gem;
			TouchUntil(() => NewUnitPanel.instance && NewUnitPanel.instance.NameLabel.text != string.Empty);
			Assert.Equal(GameManager.instance.UnitData.get(GameManager.instance.UserObj.tutorialSummon["honor"].AsInt).Name,
				NewUnitPanel.instance.NameLabel.text);
			TouchUntil(() => GameRun.Requested(requests, "unit/update"));
			Assert.True(GameRun.Requested(requests, "unit/summon_rare_ticket -> ok"));
			Assert.Equal(0, GameManager.instance.UserObj.OItem.CountByID(197));
			Assert.Equal(gems, GameManager.instance.UserObj.Money.Gem);
			Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
			foreach (string pool in new[] { "honor", "rare" })
			{
				int unitID = GameManager.instance.UserObj.tutorialSummon[pool].AsInt;
				Assert.Contains(team.TeamUnitStorageID, id => id.HasValue && GameManager.instance.UserObj.OUnit.Unit(id.Value).ID == unitID
					&& GameManager.instance.UserObj.OUnit.Unit(id.Value).Level == 1);
			}
			TouchUntil(() => GameRun.Requested(requests, "user/tutorial_completed -> ok"));

			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			GameRun.Run("wait 3");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Equal(Navigation.GamePage.Home, Navigation.instance.Current);

			requests = GameRun.Server.Log.Count;
			GameRun.Start(prefs, true);
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.False(GameRun.Requested(requests, "complete_cutscene"));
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

			SecondBattle();
			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 3");

			Assert.True(GameRun.Requested(requests, "complete_cutscene/4 -> ok"));
			Assert.True(GameRun.Requested(requests, "user/tutorial_completed -> ok"));
			Assert.False(GameRun.Requested(requests, "complete_cutscene/6"));
			Assert.Equal("Main", Application.loadedLevelName);
		}

		[Fact]
		public void NewTutorialsPlayerIsLedFromHomeToDungeon2OnTheMapWhoseWinPlaysStory6()
		{
			NewTutorialPlayer("new");
			FirstBattle();
			GameRun.Run("click TutorialController/Battle1Controller/Container/WinAnimation(Clone)", "wait 3");
			SecondBattle();
			int exceptions = EngineHost.ExceptionCount;
			int requests = GameRun.Server.Log.Count;

			// The home screen's next step opens the map by itself.
			GameRun.Run("send TutorialPlotPanel ButtonSkip", "wait 8");
			Assert.Equal(Navigation.GamePage.Quest, Navigation.instance.Current);
			QuestTutorialPanel tutorial = QuestTutorialPanel.instance;
			Assert.True(tutorial.Dungeon2.gameObject.activeInHierarchy);
			Assert.False(tutorial.Village.gameObject.activeSelf);

			// The pointer opens dungeon 2 as its icon does, and hides.
			GameRun.Run("click UI Root/QuestPanel(Clone)/QuestTutorialPanel(Clone)/Container/2", "wait 3");
			Assert.False(tutorial.Container.activeSelf);
			Assert.Equal(2, GameManager.instance.UserObj.CurrentDungeonID);
			Assert.Equal(PreparePanel.PrepareState.PartnerSelect, PreparePanel.instance.CurrentState);

			GameRun.BeginWith("NPC(Clone)");
			GameRun.AttackUntilTheEnd();
			GameRun.TapThroughTheResult();
			GameRun.Run("wait 8");

			// Back on the map after the win, story 6 plays its lines, and the pointer is gone; the
			// home screen then plays the last story.
			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/6 -> ok"));
			Assert.Equal("Rollo", PlotPanel.instance.Controller.SpeakerName.text);
			TouchStory();
			Assert.True(GameRun.Requested(requests, "dungeon/complete_cutscene/6 -> ok"));
			Assert.Null(QuestTutorialPanel.instance);
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 5");
			Assert.StartsWith("The kingdom sends you", PlotPanel.instance.Controller.Message.text);
			TouchStory();
			Assert.True(GameRun.Requested(requests, "dungeon/complete_cutscene/148 -> ok"));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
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
