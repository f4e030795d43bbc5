using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs of the home screen's pages that reach the game-server stand-in: a summon, a gem
	// purchase, the gift box and the arena.
	public class ServerJobsTests
	{
		[Fact]
		public void HonorSummonAddsAUnitAndShowsItInNewUnitPanel()
		{
			GameRun.NewPlayerToHome("Tester");
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			int honor = GameManager.instance.UserObj.HonorPoint;

			GameRun.Run("send GameManager LoadSummonPanel", "wait 3", "send UI Root/SummonPanel(Clone) SummonHonor1", "wait 3");

			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.Equal(honor - 100, GameManager.instance.UserObj.HonorPoint);
			Assert.NotNull(NewUnitPanel.instance);
			Assert.True(NewUnitPanel.instance.isShowing);
		}

		[Fact]
		public void GemPurchaseIsPreparedButAnswersCancelledAndGrantsNothing()
		{
			GameRun.NewPlayerToHome("Tester");
			int gems = GameManager.instance.UserObj.Money.Gem;

			InAppPurchaseManager.instance.Purchase("google_play", "2", StoreAssets.GEMPACK2ID);
			GameRun.Run("wait 2");

			Assert.Contains("POST user/mobile_prepare/google_play/2 -> ok", GameRun.Server.Log);
			Assert.True(MessageBoxPanel.instance.Container.activeInHierarchy);
			Assert.Contains(Localization.Get("purchase_cancelled"), Host.Program.Tree(MessageBoxPanel.instance.gameObject));
			Assert.Equal(gems, GameManager.instance.UserObj.Money.Gem);
		}

		[Fact]
		public void ReceivingAllGiftsEmptiesTheBoxAndGivesTheGems()
		{
			GameRun.NewPlayerToHome("Tester");
			int gems = GameManager.instance.UserObj.Money.Gem;
			Assert.Single(GameManager.instance.UserObj.Gifts.ByID);

			GameRun.Run("click UI Root/HomePanel(Clone)/GiftButton", "wait 1", "send GiftPanel RecieveAll", "wait 2");

			Assert.Empty(GameManager.instance.UserObj.Gifts.ByID);
			Assert.Equal(gems + 5, GameManager.instance.UserObj.Money.Gem);
		}

		[Fact]
		public void ArenaShowsTheTimeLeftInTheTournament()
		{
			GameRun.NewPlayerToHome("Tester");

			GameRun.Run("send GameManager LoadArenaPanel", "wait 3");

			Assert.True(ArenaPanel.instance.TournamentEndTime > Utils.DateTimeNow());
			Assert.Equal(DayOfWeek.Monday, ArenaPanel.instance.TournamentEndTime.DayOfWeek);
			Assert.Contains("TournamentTimeLabel \"", Host.Program.Tree(ArenaPanel.instance.gameObject));
			Assert.DoesNotContain("TournamentTimeLabel \"\"", Host.Program.Tree(ArenaPanel.instance.gameObject));
		}
	}
}
