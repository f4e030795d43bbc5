using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The battle's actions and endings, entered from the quest map's prepare screen: waves, a
	// tapped target, a dropped unit in the pause and result panels, auto turns and the level up of
	// a won quest; the partner, a reserve, a skill at full MP, revive and give-up in the losable
	// one; the darklord's battle; and the BattleTest and CutSceneTest scenes.
	public class BattleFlowTests
	{
		// Until the attack button is back and takes a touch, or the battle is lost (at most 20 s).
		static void WaitForInput()
		{
			for (int i = 0; i < 20 && !GameOverPanel.instance.isShowing && !(BattleManager.instance.AttackButton.isShowing && BattleManager.instance.CurrentTurnState == BattleManager.TurnState.PLAYERINPUT); i++) GameRun.Run("wait 1");
		}

		[Fact]
		public void TwoWaveQuestHitsTheTappedEnemyListsTheDroppedUnitMovesOnAutoAndLevelsUp()
		{
			GameRun.NewPlayerToHome("Tester");
			int level = GameManager.instance.UserObj.Level;
			int exceptions = EngineHost.ExceptionCount;
			int requests = GameRun.Server.Log.Count;
			GameRun.EnterQuestBattle();
			Assert.Equal("1/2", BattleManager.instance.WaveLabel.text);
			// The result's background takes no touch until the result shows it.
			Assert.Null(GameObject.Find("ResultPanelBackground"));

			GameRun.Run("click BattleManager/UnitContainer/Enemy4", "send BattleManager/AttackButton Attack", "frames 20");
			JSONNode first = BattleManager.instance.log[0];
			Assert.Equal("attack", first["type"].AsString);
			Assert.Equal(3, first["aAction"][0]["position"].AsInt);

			WaitForInput();
			Assert.Equal("2/2", BattleManager.instance.WaveLabel.text);
			GameRun.Run("send BattleMenuPanel Show", "send BattleMenuPanel OnMenuClick BattleMenuPanel/MenuContainer/UnitAcquired");
			Assert.Equal(1, GameObject.Find("BattleMenuPanel/Container/UnitAcquiredContainer/Grid").transform.childCount);
			GameRun.Run("send BattleMenuPanel Hide");

			GameRun.Run("send BattleManager AutoButtonToggle");
			Assert.True(BattleManager.instance.isInAutoMode);
			for (int i = 0; i < 10 && !BattleManager.instance.RequestSent; i++) GameRun.Run("wait 5");

			Assert.Equal(2, BattleManager.instance.CurrentWave);
			GameRun.Run("wait 4");
			Assert.Equal(1, GameObject.Find("ResultPanel/Container/UnitAcquiredContainer/Grid").transform.childCount);
			Assert.True(GameRun.Requested(requests, "dungeon/win/ -> ok"));
			Assert.Equal((level + 1).ToString(), LevelUpPanel.instance.LevelAfterLabel.text);
			Assert.Equal(level + 1, GameManager.instance.UserObj.Level);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);

			// The result's tap shows the dropped unit over the battle; its taps (the first ends the
			// reveal's wait) bring the level up, and the way back waits for the level up's tap.
			GameRun.Run("click ResultPanelBackground", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
			GameRun.Run("send UI Root/NewUnitPanel(Clone) HideFromBackground", "wait 1", "send UI Root/NewUnitPanel(Clone) HideFromBackground", "wait 5");
			Assert.Null(NewUnitPanel.instance);
			Assert.True(LevelUpPanel.instance.Container.activeSelf);
			Assert.Equal("Battle", Application.loadedLevelName);
			GameRun.Run("click UI Root/LevelUpPanel(Clone)", "wait 5");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Equal(Navigation.GamePage.Quest, Navigation.instance.Current);
		}

		// A dungeon whose zeny range is a single value: the first wave's zeny drop falls as icons
		// and counts.
		[Fact]
		public void ZenyDropOfADungeonWithANarrowRangeIsCounted()
		{
			ServerData.WithChangedTable("dungeon", dungeons => dungeons["2"]["money"]["max"] = 20, () =>
			{
				GameRun.NewPlayerToHome("Tester");
				int exceptions = EngineHost.ExceptionCount;
				GameRun.EnterQuestBattle();
				for (int turn = 0; turn < 5 && BattleManager.instance.WaveLabel.text == "1/2"; turn++)
				{
					GameRun.Run("send BattleManager/AttackButton Attack", "wait 1");
					WaitForInput();
				}
				GameRun.Run("wait 3");
				Assert.Equal("2/2", BattleManager.instance.WaveLabel.text);
				Assert.Equal(30, BattleManager.instance.CurrentMoney);
				Assert.Equal(exceptions, EngineHost.ExceptionCount);
			});
		}

		// Attacks, each played out, until the battle is lost (at most ten turns).
		static void AttackUntilLost()
		{
			for (int turn = 0; turn < 10 && !GameOverPanel.instance.isShowing; turn++)
			{
				GameRun.Run("send BattleManager/AttackButton Attack", "wait 1");
				WaitForInput();
			}
			Assert.True(GameOverPanel.instance.isShowing);
		}

		[Fact]
		public void LosableQuestWithAGuestPartnerBringsTheReserveRevivesForGemsFiresASkillAndGivesUp()
		{
			GameRun.NewPlayerToHome("Tester");
			// The Enhancer (storage 4) into the team's first reserve place (5), on the unit page's
			// team management.
			const string Units = "UI Root/UnitPanel(Clone)";
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Unit", "wait 3", "click " + Units + "/TeamManage", "wait 3",
				"click " + Units + "/TeamController/Reserve1", "wait 3", "click " + Units + "/TeamSelectController/Grid/4", "wait 3");
			GameRun.EnterQuestBattle();
			GameRun.Run("send BattleManager AutoButtonToggle");
			for (int i = 0; i < 10 && !BattleManager.instance.RequestSent; i++) GameRun.Run("wait 5");
			GameRun.Run("wait 4");
			GameRun.TapThroughTheResult();
			GameRun.Run("wait 5");
			int gems = GameManager.instance.UserObj.Money.Gem;
			int exceptions = EngineHost.ExceptionCount;
			int requests = GameRun.Server.Log.Count;
			// The next dungeon, unlocked by that win, on the next act's map, with a guest as the partner.
			// Its AP is spent from full (the level up filled it), so the enter's answer moves the AP's
			// refill time on to the enter.
			long entered = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			GameManager.instance.UserObj.Ap.LastRefillTime = entered - 1;
			GameRun.EnterQuestBattle(3, "Guest(Clone)", 2);
			Assert.True(GameManager.instance.UserObj.Ap.LastRefillTime >= entered);
			Assert.Equal(ServerData.Table("player")["friend"]["a_random"][0]["nick"].AsString, BattleManager.instance.playerDataFirstTime["army"][5]["name"].AsString);
			bool reserveJoined = false;
			Callback<int> joined = position => reserveJoined = true;
			Messenger.AddListener<int>("P1ReserveJoined", joined);

			GameRun.Run("send BattleManager/AttackButton Attack", "frames 20");
			Assert.Contains(BattleManager.instance.log.Children, entry => entry["player"].AsString == "p1" && entry["position"].AsInt == 5);
			WaitForInput();
			AttackUntilLost();
			Messenger.RemoveListener<int>("P1ReserveJoined", joined);
			Assert.True(reserveJoined);
			GameRun.Run("wait 2");
			Assert.True(GameRun.Requested(requests, "dungeon/lose/ -> ok"));
			// A fallen unit's place is left empty, so its card stays KO at the turn's end.
			Assert.Equal(GlobalEnum.BattleState.KO, BattleManager.instance.DragableUnits[1].battleState);

			requests = GameRun.Server.Log.Count;
			GameRun.Run("send GameOverPanel Yes", "wait 3");
			Assert.True(GameRun.Requested(requests, "dungeon/revive/"));
			Assert.False(GameOverPanel.instance.isShowing);
			Assert.Equal(gems - 10, GameManager.instance.UserObj.Money.Gem);

			WaitForInput();
			GameRun.Run("send BattleManager/ScreenContainer/DragableUnitContainer/Unit1/Card/DragableUnit OnPress false");
			Assert.Equal(GlobalEnum.BattleState.SKILL, BattleManager.instance.DragableUnits[0].battleState);
			GameRun.Run("send BattleManager/AttackButton Attack", "frames 20");
			Assert.Equal("skill", BattleManager.instance.log[0]["type"].AsString);
			Assert.Equal(0, BattleManager.instance.log[0]["position"].AsInt);

			WaitForInput();
			AttackUntilLost();
			GameRun.Run("wait 2");
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			GameRun.Run("send GameOverPanel No", "wait 5");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Equal("lose", GameManager.instance.LastBattleResult);
		}

		// The darklord's battle data comes with no rules: the client fetches them, and the
		// darklord's win ends in its story, whose credit line runs the credits over it; the story
		// goes on with its next line when they end.
		[Fact]
		public void DarklordBattleFetchesTheRulesAndEndsInItsStoryWithTheCredits()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send UI Root/HomePanel(Clone) DarklordLoad", "wait 8");
			Assert.True(GameRun.Requested(requests, "main/get_lua -> ok"));
			GameRun.Run("send BattleManager/AttackButton Attack", "wait 10");

			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/4 "));
			Assert.Equal("Darklord", PlotPanel.instance.Controller.SpeakerName.text);
			GameRun.Run("click UI Root/PlotPanel(Clone)", "click UI Root/PlotPanel(Clone)", "click UI Root/PlotPanel(Clone)", "wait 1");
			Assert.NotNull(Object.FindObjectOfType<CreditPanel>());
			string line = PlotPanel.instance.Controller.Message.text;
			GameRun.Run("click UI Root/PlotPanel(Clone)", "wait 1");
			Assert.Equal(line, PlotPanel.instance.Controller.Message.text);

			GameRun.Run("wait 20");
			Assert.Null(Object.FindObjectOfType<CreditPanel>());
			Assert.Equal("Rollo", PlotPanel.instance.Controller.SpeakerName.text);
			Assert.Equal("plot_road", PlotPanel.instance.Controller.BG.spriteName);
			GameRun.Run("click UI Root/PlotPanel(Clone)", "wait 2");
			Assert.True(GameRun.Requested(requests, "dungeon/complete_cutscene/4 -> ok"));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void BattleTestSceneRunsItsStepsAndCountsThePasses()
		{
			GameRun.NewPlayerToHome("Tester");
			int passes = IntegrationTest.PassCount, failures = IntegrationTest.FailCount;

			GameRun.Run("send UI Root/HomePanel(Clone) BattleTestLoad", "wait 60");

			Assert.Equal("BattleTest", Application.loadedLevelName);
			Assert.Equal(5, IntegrationTest.PassCount - passes);
			Assert.Equal(failures, IntegrationTest.FailCount);
		}

		// Next pages through the stories that the server holds; the first it doesn't hold is refused
		// in the message box, and the paging stops there.
		[Fact]
		public void CutSceneTestScenePagesThroughTheStories()
		{
			GameRun.NewPlayerToHome("Tester");
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send UI Root/HomePanel(Clone) CutSceneTestLoad", "wait 3");
			Assert.Equal("CutSceneTest", Application.loadedLevelName);
			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/1 "));
			Assert.False(CutSceneTestPanel.instance.PrevButton.isEnabled);

			GameRun.Run("send CutSceneTestPanel Next", "wait 2");
			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/2 "));
			Assert.Equal("2", CutSceneTestPanel.instance.Input.value);
			Assert.Equal("Rollo", PlotPanel.instance.Controller.SpeakerName.text);

			GameRun.Run("type CutSceneTestPanel/Input 6", "send CutSceneTestPanel LoadByInput", "wait 2", "send CutSceneTestPanel Next", "wait 5");
			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/7 -> error"));
			Assert.Equal("Unknown cutscene: 7", MessageBoxPanel.instance.Message.text);
			GameRun.Run("wait 5");
			Assert.False(GameRun.Requested(requests, "dungeon/get_cutscene/8"));

			requests = GameRun.Server.Log.Count;
			GameRun.Run("type CutSceneTestPanel/Input 1", "send CutSceneTestPanel LoadByInput", "wait 2");
			Assert.True(GameRun.Requested(requests, "dungeon/get_cutscene/1 "));
			Assert.Equal("1", CutSceneTestPanel.instance.Input.value);
			Assert.False(CutSceneTestPanel.instance.PrevButton.isEnabled);
		}
	}
}
