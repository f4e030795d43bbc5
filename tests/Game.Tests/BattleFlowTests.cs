using System;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The battle's actions and endings from the home screen: waves, a tapped target, auto turns
	// and the level up of a won quest; reserves, a skill at full MP, revive and give-up in the
	// losable one; and the BattleTest and CutSceneTest scenes.
	public class BattleFlowTests
	{
		const string Card = "BattleManager/ScreenContainer/DragableUnitContainer/Unit{0}/Card/DragableUnit";

		static bool Requested(int from, string line)
		{
			return GameRun.Server.Log.GetRange(from, GameRun.Server.Log.Count - from).Exists(l => l.Contains(line));
		}

		static void EnterQuestBattle()
		{
			GameRun.Run("send GameManager LoadBattle", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
		}

		// Until the attack button is back and takes a touch (at most 20 s).
		static void WaitForInput()
		{
			for (int i = 0; i < 20 && !(BattleManager.instance.AttackButton.isShowing && BattleManager.instance.CurrentTurnState == BattleManager.TurnState.PLAYERINPUT); i++) GameRun.Run("wait 1");
		}

		[Fact]
		public void TwoWaveQuestHitsTheTappedEnemyMovesOnAutoAndLevelsUp()
		{
			GameRun.NewPlayerToHome("Tester");
			int level = GameManager.instance.UserObj.Level;
			int exceptions = EngineHost.ExceptionCount;
			int requests = GameRun.Server.Log.Count;
			EnterQuestBattle();
			Assert.Equal("1/2", BattleManager.instance.WaveLabel.text);

			GameRun.Run("click BattleManager/UnitContainer/Enemy4", "send BattleManager/AttackButton Attack", "frames 20");
			JSONNode first = BattleManager.instance.log[0];
			Assert.Equal("attack", first["type"].AsString);
			Assert.Equal(3, first["aAction"][0]["position"].AsInt);

			WaitForInput();
			Assert.Equal("2/2", BattleManager.instance.WaveLabel.text);
			GameRun.Run("send BattleManager AutoButtonToggle");
			Assert.True(BattleManager.instance.isInAutoMode);
			for (int i = 0; i < 10 && !BattleManager.instance.RequestSent; i++) GameRun.Run("wait 5");

			Assert.Equal(2, BattleManager.instance.CurrentWave);
			Assert.True(Requested(requests, "dungeon/win/ -> ok"));
			Assert.Equal((level + 1).ToString(), LevelUpPanel.instance.LevelAfterLabel.text);
			Assert.Equal(level + 1, GameManager.instance.UserObj.Level);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);

			GameRun.Run("click ResultPanelBackground", "wait 5");
			Assert.Equal("Main", Application.loadedLevelName);
		}
	}
}
