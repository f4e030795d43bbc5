using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The arena and the vortex from the footer: an arena fight and its finish, the orb refill, the
	// ranking, rewards and exchange pages; the events' quests, the metal gate and the damage contest.
	public class ArenaVortexTests
	{
		static bool Requested(int from, string line)
		{
			return GameRun.Server.Log.GetRange(from, GameRun.Server.Log.Count - from).Exists(l => l.Contains(line));
		}

		static void OpenArena()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Arena", "wait 3");
		}

		[Fact]
		public void ArenaFightIsFoughtAndFinishedWithItsPoints()
		{
			OpenArena();
			int point = GameManager.instance.UserObj.Arena.Point;
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
			for (int turn = 0; turn < 10 && !BattleManager.instance.RequestSent; turn++)
			{
				GameRun.Run("send BattleManager/AttackButton Attack", "wait 8");
			}
			GameRun.Run("click BattleManager/ScreenContainer/WinAnimation(Clone)", "wait 1");

			Assert.True(Requested(requests, "arena/prepare_fight/"));
			Assert.True(Requested(requests, "arena/finish_fight/ -> ok"));
			Assert.True(ArenaResultContainer.instance.Container.activeInHierarchy);
			Assert.Equal(Localization.Get("win"), ArenaResultContainer.instance.ResultLabel.text);
			Assert.Equal(point + ServerData.Table("config")["arena"]["win_point"].AsInt, GameManager.instance.UserObj.Arena.Point);

			GameRun.Run("send ArenaResultContainer Close", "wait 5");

			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Contains("OrbLabel \"4/5\"", Host.Program.Tree(GameObject.Find("UI Root/ArenaPanel(Clone)")));
		}

		// Fights until the orbs are spent, each back to the arena.
		static void SpendOrbs()
		{
			while (GameManager.instance.UserObj.ArenaOrb.Current > 0)
			{
				GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 5");
				for (int turn = 0; turn < 10 && !BattleManager.instance.RequestSent; turn++)
				{
					GameRun.Run("send BattleManager/AttackButton Attack", "wait 8");
				}
				GameRun.Run("send ArenaResultContainer Close", "wait 5");
			}
		}

		[Fact]
		public void WithoutOrbsTheWarningPanelRefillsThem()
		{
			OpenArena();
			SpendOrbs();
			int gems = GameManager.instance.UserObj.Money.Gem;
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 1");

			Assert.Equal("Main", Application.loadedLevelName);
			Assert.False(Requested(requests, "arena/prepare_fight/"));
			GameObject warning = GameObject.Find("UI Root/ArenaOrbWarningPanel(Clone)");
			Assert.NotNull(warning);
			Assert.Equal("x1", warning.GetComponent<ArenaWarningPanel>().HaveLabel.text);

			GameRun.Run("send UI Root/ArenaOrbWarningPanel(Clone) UseGem", "wait 1");

			Assert.True(Requested(requests, "shop/buy/4 -> ok"));
			Assert.Equal(gems - 10, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(GameManager.instance.UserObj.ArenaOrb.Max, GameManager.instance.UserObj.ArenaOrb.Current);
			Assert.Null(GameObject.Find("UI Root/ArenaOrbWarningPanel(Clone)"));
			Assert.Contains("OrbLabel \"5/5\"", Host.Program.Tree(GameObject.Find("UI Root/ArenaPanel(Clone)")));
		}

		[Fact]
		public void TheMushroomRefillsTheOrbsOnceAndThenIsMissing()
		{
			OpenArena();
			int mushroom = GameManager.instance.GameData.Item.ItemPremium["arena_mushroom"].AsInt;
			Assert.Equal(1, GameManager.instance.UserObj.OItem.CountByID(mushroom));

			RequestHelper.sendRequest(ConfigUrl.item_refill_arena, data => { });
			GameRun.Run("wait 1");

			Assert.Equal(0, GameManager.instance.UserObj.OItem.CountByID(mushroom));
			Assert.Equal(string.Empty, MessageBoxPanel.instance.Message.text);

			RequestHelper.sendRequest(ConfigUrl.item_refill_arena, data => { });
			GameRun.Run("wait 1");

			Assert.NotEqual(string.Empty, MessageBoxPanel.instance.Message.text);
		}

		[Fact]
		public void RankingRewardsAndExchangePagesShowAndAnExchangeHitsItsLimit()
		{
			OpenArena();
			int requests = GameRun.Server.Log.Count;
			const string panel = "UI Root/ArenaPanel(Clone)";

			GameRun.Run("send " + panel + " ShowRanking", "wait 2");

			Assert.True(Requested(requests, "arena/ranking/tournament/friend -> ok"));
			Assert.True(ArenaPanel.instance.rankingContainer.Grid.transform.childCount > 0);

			GameRun.Run("send " + panel + " ShowReward", "wait 2");

			ConfigArena config = GameManager.instance.GameData.Arena;
			Assert.Equal(config.PointReward.Length + config.RankReward.Length, ArenaPanel.instance.rewardGrid.transform.childCount);
			ArenaRewardRow first = ArenaPanel.instance.rewardGrid.transform.GetChild(0).GetComponent<ArenaRewardRow>();
			ArenaRewardRow second = ArenaPanel.instance.rewardGrid.transform.GetChild(1).GetComponent<ArenaRewardRow>();
			Assert.True(first.ArenaIcon.activeSelf);
			Assert.True(first.Check.activeInHierarchy);
			Assert.False(second.Check.activeInHierarchy);
			Assert.Equal(config.PointReward[1].Point + " " + Localization.Get("pts"), second.PointLabel.text);

			GameRun.Run("send " + panel + " ShowExchange", "wait 2");
			Assert.Equal(GameManager.instance.ArenaShopData.ByID.Count, ArenaPanel.instance.exchangeGrid.transform.childCount);
			int gem = GameManager.instance.UserObj.Arena.Gem;
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			string golem = panel + "/Container/exchangeContainer/exchangeGrid/ArenaExchangeRow(Clone)#2";

			GameRun.Run("click " + golem, "wait 1");

			Assert.Equal(gem - GameManager.instance.ArenaShopData.get(2).Price, GameManager.instance.UserObj.Arena.Gem);
			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.Equal(string.Empty, MessageBoxPanel.instance.Message.text);

			GameRun.Run("click " + golem, "wait 1");

			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.NotEqual(string.Empty, MessageBoxPanel.instance.Message.text);
		}
	}
}
