/*
 * Each test starts a new player on the home screen and drives the game only through host commands
 * (click, send, type, wait), then checks panels, navigation state, player data and that the
 * engine's exception count did not grow. ShowBox and the static yes and no flags work together:
 * the message box's callbacks set the flags, and ShowBox clears both before each box so every
 * assert reads that box's answer alone. Copies counts panels by name directly under the UI root,
 * so a page left behind or opened twice shows up as a count other than 0 or 1.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The home screen and its menus: the team's slots, the menu's pages and the way back, the
	// message box's buttons, the footer's pages and the gift box.
	public class HomeScreenTests
	{
		/// <summary>
		/// A 1-based slot number is appended to this path, so index 0 becomes ".../Unit1".
		/// </summary>
		const string Slots = "UI Root/HomePanel(Clone)/Container/UnitContainer/Unit";

		/// <summary>
		/// Written only by the callbacks that ShowBox hands to the message box.
		/// </summary>
		static bool yes, no;

		/// <summary>
		/// Clears both flags, shows a box of the given type and waits a second for it to appear, so
		/// a click that follows reaches a visible box.
		/// </summary>
		static void ShowBox(MessageBoxPanel.Type type)
		{
			yes = no = false;
			MessageBoxPanel.instance.Show("", "Sure?", type, () => yes = true, () => no = true);
			GameRun.Run("wait 1");
			Assert.True(MessageBoxPanel.instance.Container.activeInHierarchy);
		}

		[Fact]
		public void HomeOpensTheUnitInfoTheMenusPagesTheMessageBoxAndTheFootersPages()
		{
			GameRun.NewPlayerToHome("Tester");
			Assert.True(PageController.instance.PageLoaded);
			Assert.Null(GameObject.Find("UI Root/GamePopupFull(Clone)"));
			int exceptions = EngineHost.ExceptionCount;

			Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
			// The first filled place. The +1 below turns this 0-based index into the slot's
			// 1-based name.
			int slot = team.TeamUnitStorageID.FindIndex(id => id.HasValue);
			GameRun.Run("click " + Slots + (slot + 1), "wait 2");
			string name = GameManager.instance.UserObj.OUnit.Unit(team.TeamUnitStorageID[slot].Value).Data.Name;
			// The label shows the unit's name through Utils.UpperCaseFirst, so the expected text
			// goes through the same call.
			Assert.Equal(Utils.UpperCaseFirst(name), UnitAndCharacterInfoPanel.instance.unitInfoController.nameLabel.text);
			GameRun.Run("send Navigation BackButton", "wait 1");
			Assert.Null(UnitAndCharacterInfoPanel.instance);

			GameRun.Run("click UI Root/HomePanel(Clone)/MenuButton", "wait 1",
				"send MenuPanel Show SettingContainer", "wait 1", "send MenuPanel Show SettingLanguageContainer", "wait 1");
			Assert.True(GameObject.Find("MenuPanel/Container/SettingLanguageContainer").activeInHierarchy);
			// Back from the language page steps up one level to settings. A second back returns to
			// the menu itself.
			GameRun.Run("send Navigation BackButton", "wait 1");
			Assert.Equal(MenuPanel.MenuState.SETTING, MenuPanel.instance.CurrentState);
			Assert.True(MenuPanel.instance.SettingController.gameObject.activeInHierarchy);
			GameRun.Run("send Navigation BackButton", "wait 1");
			Assert.Equal(MenuPanel.MenuState.MENU, MenuPanel.instance.CurrentState);

			ShowBox(MessageBoxPanel.Type.YesNo);
			GameRun.Run("click MessageBoxPanel/YesButton", "wait 1");
			Assert.True(yes);
			Assert.False(MessageBoxPanel.instance.Container.activeInHierarchy);
			ShowBox(MessageBoxPanel.Type.YesNo);
			GameRun.Run("click MessageBoxPanel/NoButton", "wait 1");
			Assert.True(no);
			// The No button must fire only its own callback, and ShowBox has cleared yes
			// beforehand.
			Assert.False(yes);
			ShowBox(MessageBoxPanel.Type.OK);
			GameRun.Run("click MessageBoxPanel/OkButton", "wait 1");
			// An OK box's button fires the first callback, the same one the Yes button fires.
			Assert.True(yes);
			Assert.False(MessageBoxPanel.instance.Container.activeInHierarchy);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Quest", "wait 3");
			// The loop visits every footer page and ends on Home. Afterwards no QuestPanel copy
			// may remain under the UI root.
			foreach (Navigation.GamePage page in new[] { Navigation.GamePage.Quest, Navigation.GamePage.Town, Navigation.GamePage.Unit,
				Navigation.GamePage.Summon, Navigation.GamePage.Shop, Navigation.GamePage.Arena, Navigation.GamePage.Vortex, Navigation.GamePage.Home })
			{
				GameRun.Run("click HeaderFooterPanel/MenuBar/Container/" + page, "wait 3");
				Assert.Equal(page, Navigation.instance.Current);
				if (page == Navigation.GamePage.Town) Assert.NotNull(TownPanel.instance);
			}
			Assert.NotNull(HomePanel.instance);
			Assert.Equal(0, Copies("QuestPanel(Clone)"));

			// These pages opened from home show the bar; back goes home, which hides it, and a second back stays there.
			foreach (Navigation.GamePage page in new[] { Navigation.GamePage.Town, Navigation.GamePage.Unit, Navigation.GamePage.Summon, Navigation.GamePage.Shop })
			{
				GameRun.Run("click HeaderFooterPanel/MenuBar/Container/" + page, "wait 3");
				Assert.True(Navigation.instance.Container.activeInHierarchy);
				GameRun.Run("send Navigation BackButton", "wait 3", "send Navigation BackButton", "wait 3");
				Assert.Equal(Navigation.GamePage.Home, Navigation.instance.Current);
				Assert.False(Navigation.instance.Container.activeSelf);
				Assert.Equal(1, Copies("HomePanel(Clone)"));
				Assert.Equal(0, Copies(page + "Panel(Clone)"));
				// The ShopPanel instance stays after every back, but at alpha 0.
				Assert.Equal(0f, ShopPanel.instance.GetComponent<UIPanel>().alpha);
			}
		}

		[Fact]
		public void HomeSlotsHideEmptyPlacesAndTheHerosSlotOpensTheHerosInfoThatOneBackCloses()
		{
			GameRun.NewPlayerToHome("Tester");
			Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;

			for (int i = 0; i < HomePanel.instance.UnitContainer.Length; i++)
			{
				// The hero's place counts as filled even when it holds no unit storage ID.
				bool filled = team.TeamUnitStorageID[i].HasValue || i == team.CharacterPosition;
				Assert.Equal(filled, HomePanel.instance.UnitContainer[i].activeSelf);
			}
			// CharacterPosition is 0-based like the slot indexes, hence the +1.
			GameRun.Run("click " + Slots + (team.CharacterPosition + 1), "wait 2");

			Assert.True(UnitAndCharacterInfoPanel.instance.characterInfoController.gameObject.activeInHierarchy);
			Assert.NotEqual(string.Empty, UnitAndCharacterInfoPanel.instance.characterInfoController.JobName.text);

			GameRun.Run("send Navigation BackButton", "wait 3");
			Assert.Null(UnitAndCharacterInfoPanel.instance);
			Assert.Null(UnitPanel.instance);
			Assert.Equal(1, Copies("HomePanel(Clone)"));
		}

		static int Copies(string name)
		{
			int count = 0;
			// Only direct children whose name matches exactly are counted, so a duplicate panel
			// gives 2.
			foreach (Transform child in GameManager.instance.UIRoot.transform) if (child.name == name) count++;
			return count;
		}

		[Fact]
		public void FromTheFootersHomeReceivingAllGiftsEmptiesTheOneHomesBoxAndGivesTheGems()
		{
			GameRun.NewPlayerToHome("Tester");
			int gems = GameManager.instance.UserObj.Money.Gem;
			// A new player starts with exactly one gift.
			Assert.Single(GameManager.instance.UserObj.Gifts.ByID);

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 2", "click UI Root/HomePanel(Clone)/GiftButton", "wait 1");
			Assert.False(GiftPanel.instance.Grid.GetComponentInChildren<GiftRow>().ExpiredLabel.activeSelf);
			GameRun.Run("send Navigation BackButton", "wait 2");
			// Back hides the gift grid without adding a second home.
			Assert.False(GiftPanel.instance.Grid.gameObject.activeInHierarchy);
			Assert.Equal(1, Copies("HomePanel(Clone)"));
			GameRun.Run("click UI Root/HomePanel(Clone)/GiftButton", "wait 1");
			Assert.Equal(1, GiftPanel.instance.Grid.transform.childCount);
			GameRun.Run("send GiftPanel RecieveAll", "wait 2");

			Assert.Empty(GameManager.instance.UserObj.Gifts.ByID);
			// Receiving all empties the box and adds 5 gems for the single gift.
			Assert.Equal(gems + 5, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(1, Copies("HomePanel(Clone)"));
			// The gift button's first child goes inactive once the box is empty.
			Assert.False(HomePanel.instance.GiftButton.transform.GetChild(0).gameObject.activeSelf);
		}

		// A guest's notice bar keeps its sync warning past the first fill, and a notice with two
		// images lists the text after the second once.
		[Fact]
		public void NoticeBarKeepsTheGuestsSyncWarningAndListsEachPieceOnce()
		{
			// The notice text has two image tags, which split it into three pieces. Each piece
			// must become one label, in order, and the guest's sync warning must stay in the
			// container.
			ServerData.WithChangedTable("server", server => server["notice"] = JsonNode.Parse(
				"[{\"text\": \"A[img]https://example.com/a.png[/img]B[img]https://example.com/b.png[/img]C\"}]"), () =>
			{
				GameRun.NewPlayerToHome("Tester");
				Transform text = GameObject.Find("HeaderFooterPanel/NoticeBar/TextContainer").transform;
				Assert.Contains(text.Cast<Transform>(), child => child.name == "FacebookSyncWarning");
				Assert.Equal(new[] { "A", "B", "C" }, text.GetComponentsInChildren<UILabel>().Select(label => label.text));
			});
		}

		[Fact]
		public void BackFromAFriendsProfileReturnsToTheFriendPageThenTheFriendMenuThenHome()
		{
			GameRun.NewPlayerToHome("Tester");
			// Path: friend menu, then the friend list, then a tap on the first row, which opens
			// that friend's profile.
			GameRun.Run("send FriendPanel Show", "wait 2", "send FriendPanel ShowChildByName FriendListContainer forword", "wait 2",
				"click FriendPanel/Container/FriendListContainer/Grid/FriendListRow(Clone)", "wait 3");
			Assert.Equal(Navigation.GamePage.UserInfo, Navigation.instance.Current);

			GameRun.Run("send Navigation BackButton", "wait 1");

			Assert.Null(UserInfoPanel.instance);
			Assert.Equal(Navigation.GamePage.Friend, Navigation.instance.Current);

			// The second back leaves the list and shows the friend menu again.
			GameRun.Run("send Navigation BackButton", "wait 1");
			Assert.Equal(FriendPanel.FriendState.MENU, FriendPanel.instance.CurrentState);
			Assert.True(GameObject.Find("FriendPanel/Container/MenuContainer").activeInHierarchy);
			Assert.False(FriendPanel.instance.friendList.gameObject.activeSelf);

			// The third back hides the friend panel and leaves home in place.
			GameRun.Run("send Navigation BackButton", "wait 3");
			Assert.False(FriendPanel.instance.Container.activeSelf);
			Assert.NotNull(HomePanel.instance);
		}
	}
}
