/*
 * Plays a quest battle through from a new player's home screen and checks what the win leaves
 * behind. The first test takes the current dungeon as incomplete beforehand, checks that the
 * result's zeny and XP labels show the battle's own totals, and then checks that the dungeon is
 * complete and zeny has grown once Main is loaded. The second wins one battle so that a rules
 * version is stored in PlayerPrefs, then checks that the next dungeon/enter carries that version
 * and that turns still run to the result.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A quest battle from the quest map's prepare screen: dungeon/enter, the Battle scene, turns run
	// by the Lua rules that the server stand-in sends, dungeon/win, the result screen and the way
	// back to Main.
	public class BattleTests
	{
		[Fact]
		public void QuestBattleIsWonAndTheResultLeadsBackToMain()
		{
			GameRun.NewPlayerToHome("Tester");
			int dungeon = GameManager.instance.UserObj.CurrentDungeonID;
			int money = GameManager.instance.UserObj.Money.Zeny;
			Assert.False(GameManager.instance.UserObj.Dungeon.isComplete(dungeon));

			// The log's count marks where Requested starts looking, so only requests from this
			// enter onward are matched.
			int requests = GameRun.Server.Log.Count;
			GameRun.EnterQuestBattle();
			GameRun.AttackUntilTheEnd();

			Assert.True(GameRun.Requested(requests, "dungeon/win/ -> ok"));
			Assert.Equal("Zeny +" + BattleManager.instance.CurrentMoney, ResultPanel.instance.ZenyLabel.text);
			// Without this check, a zero drop would still match the label above.
			Assert.True(BattleManager.instance.CurrentMoney > 0);
			Assert.Equal("XP +" + BattleManager.instance.ExpDrop, ResultPanel.instance.XpLabel.text);

			GameRun.TapThroughTheResult();
			GameRun.Run("wait 5");

			Assert.Equal("Main", Application.loadedLevelName);
			Assert.True(GameManager.instance.UserObj.Dungeon.isComplete(dungeon));
			Assert.True(GameManager.instance.UserObj.Money.Zeny > money);
		}

		[Fact]
		public void SecondBattleRunsOnTheStoredRulesWhenTheServerSendsNone()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.EnterQuestBattle();
			GameRun.AttackUntilTheEnd();
			GameRun.TapThroughTheResult();
			GameRun.Run("wait 5");
			// GetInt gives 0 for a missing key, so a nonzero value shows that the first battle
			// stored a version.
			int version = PlayerPrefs.GetInt("lua_version");
			Assert.NotEqual(0, version);

			int requests = GameRun.Server.Log.Count;
			GameRun.EnterQuestBattle();
			Assert.True(GameRun.Requested(requests, "dungeon/enter/" + version + " -> ok"));
			// A turn count of 0 here and above 0 after the attacks shows that turns ran on the
			// rules already held.
			Assert.Equal(0, BattleManager.instance.CurrentTurn);
			GameRun.AttackUntilTheEnd();

			Assert.True(BattleManager.instance.CurrentTurn > 0);
			Assert.True(ResultPanel.instance.Container.activeSelf);
		}
	}
}
