/*
 * Drives the shop and town screens with GameRun.Run commands and checks money, item counts, labels
 * and the server request log after each purchase or building action. Message reads the message box
 * text only while its container is shown and otherwise returns null, so an assert on it fails when
 * no box is open. EnterBuilding and LeaveTown move between footer pages, and EnterBuilding clicks
 * a building child under TownContainer after the town map's wait. Most tests save gems, stardust
 * (Money.Karma), zeny, item counts, the log count or EngineHost.ExceptionCount first and assert
 * the change.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The shop and the town from the footer: purchases that end unpaid, the other shop, and the
	// town's buildings (town hall, alchemist, blacksmith, secret shop, pearl shop) against the
	// game-server stand-in.
	public class ShopTownTests
	{
		/// <summary>
		/// Root of the town panel instance; building paths are built by appending to it.
		/// </summary>
		const string Town = "UI Root/TownPanel(Clone)";

		static string Message()
		{
			return MessageBoxPanel.instance.Container.activeInHierarchy ? MessageBoxPanel.instance.Message.text : null;
		}

		// The town from the footer, then a building from the town map.
		static void EnterBuilding(string page)
		{
			// For the buildings these tests use, the name clicked under TownContainer is also the
			// child of the town panel where that building's view is then found.
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Town", "wait 3", "click " + Town + "/TownContainer/" + page, "wait 2");
		}

		static void LeaveTown()
		{
			// Leaves by the Home tab; the crafting test expects the blacksmith's town/craft
			// request to have been sent once this has run.
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
		}

		[Fact]
		public void GemPackDealAndOfferEachEndCancelledWithNothingGranted()
		{
			GameRun.NewPlayerToHome("Tester");
			// Saved before any purchase: the gem total must come out unchanged, and the request
			// checks look only at calls made after this point.
			int gems = GameManager.instance.UserObj.Money.Gem;
			int requests = GameRun.Server.Log.Count;
			int exceptions = EngineHost.ExceptionCount;
			string cancelled = Localization.Get("purchase_cancelled");

			// The popup offer, the home deal and a gem shop row each start a purchase; after each
			// one the box must hold the localized purchase_cancelled text, and it is closed before
			// the next.
			GameRun.Run("send UI Root/PopupOfferPanel(Clone) YesButton", "wait 2");
			Assert.Equal(cancelled, Message());
			GameRun.Run("send MessageBoxPanel Close", "send UI Root/HomePanel(Clone) DealButtonClick", "wait 2",
				"send UI Root/PopupDealPanel(Clone) YesButton", "wait 2");
			Assert.Equal(cancelled, Message());
			GameRun.Run("send MessageBoxPanel Close", "click HeaderFooterPanel/MenuBar/Container/Shop", "wait 3",
				"send ShopPanel/GemShopTable/GemShopRow(Clone)#3 Buy", "wait 2");
			Assert.Equal(cancelled, Message());

			// Each purchase prepares its own product through user/mobile_prepare/gcoin (IDs 3, 67
			// and 2 here), but none goes on to a payment/ request.
			Assert.True(GameRun.Requested(requests, "user/mobile_prepare/gcoin/3 -> ok"));
			Assert.True(GameRun.Requested(requests, "user/mobile_prepare/gcoin/67 -> ok"));
			Assert.True(GameRun.Requested(requests, "user/mobile_prepare/gcoin/2 -> ok"));
			Assert.False(GameRun.Requested(requests, "payment/"));
			// The small loading overlay is hidden again once the cancellation is handled.
			Assert.False(LoadingPanel.instance.SmallContainer.activeSelf);
			Assert.Equal(gems, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void WalletPageOfALoggedInPlayerAnswersCancelledAndClosesWithNothingGranted()
		{
			GameRun.NewPlayerToHome("Tester");
			// A game ID and token in PlayerPrefs make the player logged in, and the gem row then
			// goes to the wallet page.
			PlayerPrefs.SetString("mGameID", "3400");
			PlayerPrefs.SetString("mGameToken", "token");
			int gems = GameManager.instance.UserObj.Money.Gem;
			List<string> log = new List<string>();
			// The listener collects every Unity log message during the purchase and is removed in
			// finally, so later tests do not receive it even if the run throws.
			Application.LogCallback hear = (text, stack, type) => log.Add(text);
			Application.logMessageReceived += hear;
			try
			{
				GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Shop", "wait 3",
					"send ShopPanel/GemShopTable/GemShopRow(Clone)#3 Buy", "wait 2");
			}
			finally
			{
				Application.logMessageReceived -= hear;
			}

			// The opened URL must start with the payment address and carry the token as
			// access_token and product 3420 as an ampersand-delimited parameter.
			Assert.Contains(log, l => l.StartsWith("InAppBrowser.OpenURL: " + ConfigUrl.SelneTixPayment) && l.Contains("access_token=token")
				&& l.Contains("&product_id=3420&"));
			Assert.Contains(log, l => l.StartsWith("InAppBrowser.CloseBrowser"));
			Assert.Equal(Localization.Get("purchase_cancelled"), Message());
			Assert.Equal(gems, GameManager.instance.UserObj.Money.Gem);
		}

		[Fact]
		public void TownHallUpgradesABuildingAndThenRequiresTheNextTownHallLevel()
		{
			GameRun.NewPlayerToHome("Tester");
			int stardust = GameManager.instance.UserObj.Money.Karma;
			int exceptions = EngineHost.ExceptionCount;
			EnterBuilding("TownHall");
			string rows = Town + "/TownHall/UpgradeGrid/";
			// EnterUpgrade lists the buildings; the alchemist row's button raises it to level 2
			// for 800 stardust.
			GameRun.Run("send " + Town + "/TownHall EnterUpgrade", "wait 2", "click " + rows + "alchemist/StatusContainer/Button", "wait 2");

			Assert.Equal(2, GameManager.instance.TownObj.Alchemist.Level);
			Assert.Equal(stardust - 800, GameManager.instance.UserObj.Money.Karma);
			// At level 2 the alchemist row has no button and LevelMax names town hall level 3 as
			// the next requirement, while the blacksmith row's button is disabled.
			Assert.Null(GameObject.Find(rows + "alchemist/StatusContainer/Button"));
			Assert.Equal(Localization.Get("require_town_hall_lv") + "3", GameObject.Find(rows + "alchemist/StatusContainer/LevelMax").GetComponent<UILabel>().text);
			Assert.False(GameObject.Find(rows + "black_smith/StatusContainer/Button").GetComponent<UIButton>().isEnabled);

			// The server holds the same rule where the hidden button is reached all the same.
			GameRun.Run("send " + Town + "/TownHall Upgrade " + rows + "alchemist", "wait 2");
			Assert.Equal("The town hall must be upgraded first.", Message());
			Assert.Equal(2, GameManager.instance.TownObj.Alchemist.Level);
			Assert.Equal(stardust - 800, GameManager.instance.UserObj.Money.Karma);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void AlchemistAndBlacksmithCraftAndTheEnhanceListHoldsWeaponsThenArmor()
		{
			GameRun.NewPlayerToHome("Tester");
			int stardust = GameManager.instance.UserObj.Money.Karma;
			int potions = GameManager.instance.UserObj.OItem.CountByID(1);
			int requests = GameRun.Server.Log.Count;
			string alchemist = Town + "/Alchemist", blacksmith = Town + "/Blacksmith";

			EnterBuilding("Alchemist");
			// Alchemist list item 1 costs 50 stardust and gives one more of item 1; blacksmith
			// item 4 below costs 80 and leaves two of item 4.
			GameRun.Run("send " + alchemist + " EnterCreateItemList", "wait 2", "click " + alchemist + "/ListGrid/1", "wait 2", "send " + alchemist + " Create", "wait 1");
			// Back leaves the alchemist (which sends the craft) for the town map, and the map for home.
			GameRun.Run("send Navigation BackButton", "wait 2");
			Assert.Equal(TownPanel.TownState.TOWN, TownPanel.instance.CurrentState);
			Assert.True(TownPanel.instance.TownContainer.activeInHierarchy);
			Assert.Null(GameObject.Find(alchemist));
			GameRun.Run("send Navigation BackButton", "wait 3");
			Assert.Null(TownPanel.instance);
			Assert.NotNull(HomePanel.instance);
			EnterBuilding("Blacksmith");
			GameRun.Run("send " + blacksmith + " EnterCraftList", "wait 2", "click " + blacksmith + "/ListGrid/4", "wait 2", "send " + blacksmith + " Create", "wait 1");
			LeaveTown();

			// GetRange covers only log entries after the snapshot; exactly two town/craft requests
			// must be among them, one per building.
			Assert.Equal(2, GameRun.Server.Log.GetRange(requests, GameRun.Server.Log.Count - requests).FindAll(l => l.Contains("town/craft -> ok")).Count);
			Assert.Equal(potions + 1, GameManager.instance.UserObj.OItem.CountByID(1));
			Assert.Equal(2, GameManager.instance.UserObj.OItem.CountByID(4));
			Assert.Equal(stardust - 50 - 80, GameManager.instance.UserObj.Money.Karma);

			EnterBuilding("Blacksmith");
			GameRun.Run("send " + blacksmith + " EnterEnhanceList", "wait 2");
			List<string> listed = new List<string>();
			// Each row is named by its item key, looked up in the user's items to read its Type,
			// so the list compares type names in row order.
			foreach (Transform row in GameObject.Find(blacksmith + "/ListGrid").transform) listed.Add(GameManager.instance.UserObj.OItem.Items[row.name].Type.ToString());
			Assert.Equal(new[] { "WEAPON", "ARMOR", "ARMOR" }, listed);

			// Enhancing row 3 sends item/enhance/3 and costs another 300 stardust, 430 in all
			// since the snapshot.
			GameRun.Run("click " + blacksmith + "/ListGrid/3", "wait 2", "send " + blacksmith + " CallEnhance", "wait 2");
			Assert.True(GameRun.Requested(requests, "item/enhance/3 -> ok"));
			Assert.Equal(stardust - 50 - 80 - 300, GameManager.instance.UserObj.Money.Karma);
		}

		[Fact]
		public void RedeemedFragmentsFuseIntoTheirUnitForTheirCountAndZenyUntilTooFewAreLeft()
		{
			GameRun.NewPlayerToHome("Tester");
			int zeny = GameManager.instance.UserObj.Money.Zeny;
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			int exceptions = EngineHost.ExceptionCount;
			string home = Town + "/home", redeem = "MenuPanel/Container/RedeemCodeContainer";
			// FRAGMENTPACK is redeemed through the menu's code box and its reward collected with
			// the gift panel's RecieveAll, so fragments are in the inventory when the home
			// building opens.
			GameRun.Run("click UI Root/HomePanel(Clone)/MenuButton", "wait 1", "send MenuPanel Show RedeemCodeContainer", "wait 1",
				"type " + redeem + "/SubmitCodeInput FRAGMENTPACK", "send " + redeem + " SubmitCode", "wait 1", "send MessageBoxPanel Close",
				"click HeaderFooterPanel/MenuBar/Container/Home", "wait 2", "click UI Root/HomePanel(Clone)/GiftButton", "wait 1", "send GiftPanel RecieveAll", "wait 2");
			EnterBuilding("home");
			GameRun.Run("send " + home + " EnterInventory", "wait 3", "send " + home + " OnClickButtonFragment", "wait 1",
				"click " + home + "/InventoryGrid/Item(Clone)#8", "wait 1");
			// The fragment's bar shows 6 owned against 5 needed, and the fuse view stays hidden
			// until OnFuseFragment.
			Assert.Equal(Localization.Get("have") + ": 6/5", GameObject.Find(home + "/FragmentBar/CountContainer/OwnedLabel").GetComponent<UILabel>().text);
			Assert.False(TownPanel.instance.home.fuseController.gameObject.activeSelf);

			// Fusing spends 5 of the 6 fragments and 100 zeny and adds one unit, Rollo at level 1,
			// leaving 6 - 5 = 1 of item 5.
			GameRun.Run("send " + home + " OnFuseFragment", "wait 2", "click " + home + "/fuseController/ButtonContainer/Begin", "wait 6");
			Assert.Equal("Rollo Lv.1", TownPanel.instance.home.fuseController.FooterFragment.NewUnit.text);
			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.Equal(1, GameManager.instance.UserObj.OItem.CountByID(5));
			Assert.Equal(zeny - 100, GameManager.instance.UserObj.Money.Zeny);
			// The one fragment left is refused by the bar.
			GameRun.Run("click " + home + "/fuseController/Result/ResultContainer", "wait 6", "send UI Root/NewUnitPanel(Clone) HideFromBackground", "wait 3",
				"send UI Root/NewUnitPanel(Clone) HideFromBackground", "wait 3", "send " + home + " OnClickButtonFragment", "wait 1",
				"click " + home + "/InventoryGrid/Item(Clone)#8", "wait 1");
			Assert.Equal(Localization.Get("have") + ": 1/5", GameObject.Find(home + "/FragmentBar/CountContainer/OwnedLabel").GetComponent<UILabel>().text);
			Assert.Equal(Localization.Get("error_not_enough_fragment"), GameObject.Find(home + "/FragmentBar/ReasonLabel").GetComponent<UILabel>().text);
			Assert.False(GameObject.Find(home + "/FragmentBar/ButtonCommit").GetComponent<UIButton>().isEnabled);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void OtherPearlAndSecretShopsSellForTheirPrice()
		{
			GameRun.NewPlayerToHome("Tester");
			int gems = GameManager.instance.UserObj.Money.Gem;
			int pearls = GameManager.instance.UserObj.Money.Pearl;
			int zeny = GameManager.instance.UserObj.Money.Zeny;
			int potions = GameManager.instance.UserObj.OItem.CountByID(1);
			string pearlShop = Town + "/PearlShopContainer", secretShop = Town + "/SecretShopController";

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Shop", "wait 3", "send ShopPanel OtherShopButton", "wait 2",
				"send ShopPanel/OtherShopGrid/2 Buy", "wait 1", "send MessageBoxPanel CallbackRun", "wait 2");
			Assert.Equal(gems - 10, GameManager.instance.UserObj.Money.Gem);

			EnterBuilding("PearlShopContainer");
			// Pearl shop row 1 costs 5 pearls; the label shows the rest as x plus a five-digit
			// zero-padded number, so 95 pearls read x00095.
			GameRun.Run("send " + pearlShop + " ShowShop", "wait 2", "click " + pearlShop + "/Grid/1/Button", "wait 2");
			Assert.Equal(pearls - 5, GameManager.instance.UserObj.Money.Pearl);
			Assert.Equal("x" + (pearls - 5).ToString("D5"), GameObject.Find(pearlShop + "/PearlLabel").GetComponent<UILabel>().text);
			LeaveTown();

			// Saved after the pearl shop, so only the secret shop's steps are counted.
			int exceptions = EngineHost.ExceptionCount;
			EnterBuilding("SecretShopController");
			// RefreshListConfirm asks before spending 3 gems; CallbackRun confirms the refresh,
			// then row 1's Buy costs 100 zeny, adds two of item 1 and leaves its quota at 2.
			GameRun.Run("send " + secretShop + " ShowShop", "wait 2", "send " + secretShop + " RefreshListConfirm", "wait 1");
			Assert.Equal(Localization.Get("are_you_sure_spend_gem", 3), Message());
			GameRun.Run("send MessageBoxPanel CallbackRun", "wait 2", "send " + secretShop + "/Grid/1 Buy", "wait 2");
			Assert.Equal(gems - 10 - 3, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(zeny - 100, GameManager.instance.UserObj.Money.Zeny);
			Assert.Equal(Localization.Get("quota") + ": 2", GameObject.Find(secretShop + "/Grid/1/QuotaLabel").GetComponent<UILabel>().text);
			Assert.Equal(potions + 2, GameManager.instance.UserObj.OItem.CountByID(1));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	}
}
