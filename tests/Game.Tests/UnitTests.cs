using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The unit page from the footer: selling, the team strip and the unit info.
	public class UnitTests
	{
		const string Page = "UI Root/UnitPanel(Clone)";

		static void OpenUnitPage()
		{
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Unit", "wait 3");
			Assert.NotNull(UnitPanel.instance);
		}

		[Fact]
		public void TwoUnitsSoldFromTheSellBarLeaveForTheirPrice()
		{
			GameRun.NewPlayerToHome("Tester");
			int zeny = GameManager.instance.UserObj.Money.Zeny;
			int price = GameManager.instance.UserObj.OUnit.Unit(4).Price + GameManager.instance.UserObj.OUnit.Unit(6).Price;
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();

			GameRun.Run("click " + Page + "/SellButton", "wait 2",
				"click " + Page + "/UnitController/UnitGrid/4", "click " + Page + "/UnitController/UnitGrid/6",
				"click " + Page + "/UnitSell/ButtonSell", "wait 1", "send MessageBoxPanel CallbackRun", "wait 3");

			Assert.Contains("POST unit/sell -> ok", GameRun.Server.Log);
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("4"));
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("6"));
			Assert.Equal(zeny + price, GameManager.instance.UserObj.Money.Zeny);
			Assert.Equal("0 Units", UnitPanel.instance.UnitSell.LabelCount.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void AUnitPutIntoTheNextTeamIsSavedWhenThePageCloses()
		{
			string prefs = GameRun.NewPrefsFile();
			GameRun.Start(prefs);
			GameRun.Run("wait 8", "type LoginPanel/GuestNameInput Tester", "send LoginPanel GuestButton", "wait 3",
				"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();

			GameRun.Run("click " + Page + "/TeamManage", "wait 3", "click " + Page + "/TeamController/ButtonRight", "wait 2");
			Assert.Equal(2, GameManager.instance.UserObj.ActiveTeamID);
			Assert.Equal("team 2", UnitPanel.instance.TeamController.LabelTeam.text);
			// Team 2 holds Rollo on its first place; the hero stands on the third.
			GameRun.Run("click " + Page + "/TeamController/TeamGrid/2/1", "wait 3",
				"click " + Page + "/TeamSelectController/Grid/4", "wait 3");
			Assert.Equal(4, GameManager.instance.UserObj.OUnit.Teams["2"].TeamUnitStorageID[1]);
			// A second visit to the team page renders again, centring only.
			GameRun.Run("click " + Page + "/AllUnit", "wait 3", "click " + Page + "/TeamManage", "wait 3");
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			Assert.Contains("POST unit/update -> ok", GameRun.Server.Log);

			GameRun.Start(prefs, true);
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			Assert.Equal(4, GameManager.instance.UserObj.OUnit.Teams["2"].TeamUnitStorageID[1]);
		}

		[Fact]
		public void NextSkillTurnsTheInfosBottomSkillAndKeepsThePageShown()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();
			GameRun.Run("click " + Page + "/UnitController/UnitGrid/1", "wait 3");
			UnitInfoController info = UnitAndCharacterInfoPanel.instance.unitInfoController;
			Assert.Equal(GameManager.instance.UserObj.OUnit.Unit(1).Data.LeaderSkill.Description, info.bottomSkillDescriptionLabel.text);

			// Leader, passive, then Rollo's bond with a unit, whose image shows in its frame.
			GameRun.Run("send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonNextSkill",
				"send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonNextSkill");

			Assert.True(info.gameObject.activeInHierarchy);
			Assert.Equal("label_skill_bond", info.bottomSkillTypeSprite.spriteName);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	}
}
