/*
 * Drives the friend screen through page names sent to FriendPanel and checks both the UI and the
 * player's OFriend data after each step. Helpers open a page, search by an id converted to base
 * 36, and check and then close the message box that a refused step raises. The gift test makes two
 * accounts on one server, each with its own prefs file, and switches between them with
 * ReturnToHome. After a switch, Friends reads the friend data of whichever player is loaded. Other
 * tests start from a fresh player with one pending request and known friend ids.
 */
using System;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The friend screen's pages from the home screen: requests, the friend list and a friend's
	// profile, search and add, free gifts between two players on one server with the wish list,
	// and the guest partner of a battle asked to be a friend.
	public class FriendGiftTests
	{
		const string Pages = "FriendPanel/Container/";

		/// <summary>
		/// The getter runs on each use, so after a new login it gives the reloaded player's data
		/// rather than the previous player's.
		/// </summary>
		static OFriend Friends { get { return GameManager.instance.UserObj.OFriend; } }

		static void OpenPage(string page)
		{
			// The page is opened by name through the panel's ShowChildByName; the wait lets its
			// rows fill before the next step.
			GameRun.Run("send FriendPanel ShowChildByName " + page + " forword", "wait 2");
		}

		static void ShowMessageAndClose(string key, params object[] values)
		{
			// A box must be showing and must hold the localized text of key with values filled in;
			// closing it keeps it from covering the next step.
			Assert.True(MessageBoxPanel.instance.Container.activeInHierarchy);
			Assert.Equal(Localization.Get(key, values), MessageBoxPanel.instance.Message.text);
			GameRun.Run("send MessageBoxPanel Close");
		}

		static void SearchByID(string id)
		{
			// The input is set first because SearchByID reads the typed id; the wait lets the
			// answer show a row or a message.
			GameRun.Run("type " + Pages + "AddFriendContainer/SearchInput " + id, "send " + Pages + "AddFriendContainer SearchByID", "wait 1");
		}

		// The player of these PlayerPrefs logs in again on the same server and loads the data.
		static void ReturnToHome(string prefs)
		{
			// sameServer keeps the running server, so what the other player did in this run is
			// there at login.
			GameRun.Start(prefs, true);
			// Unlike NewPlayerToHome, no guest name is typed; only the waits and the touch that
			// loads the data remain.
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
		}

		[Fact]
		public void AcceptedRequestJoinsTheListAndAFriendsProfileShowsTheTeam()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;

			GameRun.Run("send FriendPanel Show", "wait 2");
			// GameObject.Find skips inactive objects, so a null result means the list page is not
			// shown when the screen first opens.
			Assert.False(GameObject.Find(Pages + "FriendListContainer"));
			OpenPage("FriendRequestContainer");
			GameRun.Run("send " + Pages + "FriendRequestContainer/Grid/FriendRequestRow(Clone) Accept", "wait 2");
			OpenPage("FriendListContainer");

			Assert.Empty(Friends.Requests);
			// The friend list counts 2 of 20 after the one pending request has been accepted.
			Assert.Equal("2/20", FriendPanel.instance.friendList.CapacityLabel.text);
			Assert.Contains("PlayerNameLabel \"Ombrelix\"", Host.Program.Tree(FriendPanel.instance.friendList.Grid.gameObject));

			GameRun.Run("click " + Pages + "FriendListContainer/Grid/FriendListRow(Clone)#2", "wait 3");
			Assert.Equal("Lv.12 Ombrelix", UserInfoPanel.instance.NameLabel.text);
			// Only the first two of the five unit sprites are active, so the profile shows a team
			// of two.
			Assert.Equal(new[] { true, true, false, false, false }, UserInfoPanel.instance.UnitSprites.Select(s => s.gameObject.activeSelf));
			Assert.False(LoadingPanel.instance.SmallContainer.activeSelf);

			GameRun.Run("send UI Root/UserInfoPanel(Clone) Favorite", "wait 2");
			Assert.True(Friends.GetFriend("100902").Favorite);
			// Remove stays disabled while the friend is a favorite; the second Favorite below
			// clears that before Remove takes the friend off the list.
			Assert.False(UserInfoPanel.instance.ButtonRemove.isEnabled);

			GameRun.Run("send UI Root/UserInfoPanel(Clone) Favorite", "wait 2", "send UI Root/UserInfoPanel(Clone) Remove", "wait 2");
			Assert.False(Friends.Friends.ContainsKey("100902"));

			// Left from the list, the screen opens again on its menu with the menu's title.
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3", "send FriendPanel Show", "wait 2");
			Assert.Equal(Localization.Get("menu"), Navigation.instance.Label.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void SearchRefusesItsOwnIDAFriendAndAnUnknownIDThenInvitesOnTheSameLogin()
		{
			GameRun.NewPlayerToHome("Tester");
			string userID = GameManager.instance.UserID;
			GameRun.Run("send FriendPanel Show", "wait 2");
			OpenPage("AddFriendContainer");

			// Three refusals follow in turn: the player's own id, an id already on the list, and
			// an id no account has.
			SearchByID(Utils.Base10ToBase36(userID));
			ShowMessageAndClose("error_cannot_add_yourself");
			SearchByID(Utils.Base10ToBase36(100900));
			ShowMessageAndClose("error_already_friend");
			SearchByID(Utils.Base10ToBase36(999999));
			ShowMessageAndClose("error_cannot_find_account_data");

			SearchByID(Utils.Base10ToBase36(100901));
			GameObject sent = GameObject.Find(Pages + "AddFriendContainer/friendInviteRow").GetComponent<FriendInviteRow>().RequestSucccessText;
			Assert.False(sent.activeSelf);
			GameRun.Run("send " + Pages + "AddFriendContainer/friendInviteRow AddFriend", "wait 1");
			Assert.True(sent.activeSelf);
			// Sending the invite leaves the stored login unchanged.
			Assert.Equal(userID, PlayerPrefs.GetString("UserID"));
			Assert.True(Friends.hasInvited(100901));
			SearchByID(Utils.Base10ToBase36(100901));
			ShowMessageAndClose("error_already_invite");

			OpenPage("FriendRequestContainer");
			// Removing the row marked #2 takes back the invite to 100901, and removing the
			// remaining row empties Requests.
			GameRun.Run("send " + Pages + "FriendRequestContainer/Grid/FriendRequestRow(Clone)#2 Remove", "wait 1");
			Assert.False(Friends.hasInvited(100901));
			GameRun.Run("send " + Pages + "FriendRequestContainer/Grid/FriendRequestRow(Clone) Remove", "wait 1");
			Assert.Empty(Friends.Requests);
		}

		[Fact]
		public void FacebookRowOfANeverLinkedPlayerOpensThePlayerInfoOnOK()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("send FriendPanel Show", "wait 2");
			OpenPage("AddFriendContainer");

			GameRun.Run("send " + Pages + "AddFriendContainer AddFacebookFriendRender", "wait 1");
			// A player never linked to Facebook gets this refusal, and OK moves to the menu's
			// player info.
			Assert.Equal(Localization.Get("you_did_not_sync_account"), MessageBoxPanel.instance.Message.text);
			GameRun.Run("click MessageBoxPanel/OkButton", "wait 2");

			Assert.Equal(Navigation.GamePage.Menu, Navigation.instance.Current);
			Assert.Equal(MenuPanel.MenuState.PLAYER_INFO, MenuPanel.instance.CurrentState);
			Assert.True(MenuPanel.instance.PlayerInfoController.gameObject.activeInHierarchy);
		}

		[Fact]
		public void FreeGiftsGoBetweenTwoPlayersAndAWishedGiftComesDouble()
		{
			GameRun.NewPlayerToHome("Alice");
			// Each new player gets a fresh prefs file, so the path is read now so that this player
			// can log back in later.
			string alicePrefs = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
			string alice = GameManager.instance.UserID;
			try
			{
				// A second device id makes Bob's guest login a separate account; the finally
				// clears it even if the login fails.
				Environment.SetEnvironmentVariable("DEVICE_UNIQUE_IDENTIFIER", "second-device");
				// sameServer keeps Alice's account on the server that Bob joins.
				GameRun.NewPlayerToHome("Bob", true);
			}
			finally
			{
				Environment.SetEnvironmentVariable("DEVICE_UNIQUE_IDENTIFIER", null);
			}
			string bobPrefs = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
			string bob = GameManager.instance.UserID;

			// Bob wishes for the zeny (already there), the potion and the ore, not a fourth, and
			// asks Alice to be a friend.
			GameRun.Run("send FriendPanel Show", "wait 2");
			OpenPage("RecieveGiftContainer");
			GameRun.Run("send " + Pages + "RecieveGiftContainer WishlistSet", "wait 2");
			// The zeny entry is already selected, so the third of these selections meets the cap
			// of 3 and is refused, and the list ends as 1, 2, 3.
			foreach (int row in new[] { 2, 3, 4 })
				GameRun.Run("send " + Pages + "WishlistSetContainer/Grid/WishlistRow(Clone)#" + row + " Select");
			ShowMessageAndClose("error_cannot_select_more_than_var", "3");
			GameRun.Run("send " + Pages + "WishlistSetContainer Done", "wait 2");
			Assert.Equal(new[] { 1, 2, 3 }, GameManager.instance.UserObj.WishList);
			OpenPage("AddFriendContainer");
			SearchByID(Utils.Base10ToBase36(alice));
			GameRun.Run("send " + Pages + "AddFriendContainer/friendInviteRow AddFriend", "wait 1");
			// The next search's row takes an add again.
			SearchByID(Utils.Base10ToBase36(100901));
			FriendInviteRow found = GameObject.Find(Pages + "AddFriendContainer/friendInviteRow").GetComponent<FriendInviteRow>();
			Assert.True(found.AddButton.activeSelf && !found.RequestSucccessText.activeSelf);

			// Alice accepts and sends a potion to each of her two friends, once each.
			ReturnToHome(alicePrefs);
			GameRun.Run("send FriendPanel Show", "wait 2");
			OpenPage("FriendRequestContainer");
			GameRun.Run("send " + Pages + "FriendRequestContainer/Grid/FriendRequestRow(Clone)#2 Accept", "wait 2");
			OpenPage("SendGiftSelectItemContainer");
			GameRun.Run("send " + Pages + "SendGiftSelectItemContainer/Grid/FreeGiftRow(Clone)#2 Select", "wait 2");
			// Row 2 is sent twice, yet GiftSent counts 2, so a repeat send to the same friend is
			// not counted.
			foreach (int row in new[] { 1, 2, 2 })
				GameRun.Run("send " + Pages + "SendGiftSelectFriendContainer/FriendGrid/FriendFreeGiftSelectRow(Clone)#" + row + " Send");
			Assert.Equal(2, FriendPanel.instance.GiftSent.Count);
			int requests = GameRun.Server.Log.Count;
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			// Leaving the screen sends the gifts: exactly one gift_send appears in the log for
			// both of them.
			Assert.Single(GameRun.Server.Log.Skip(requests), l => l.Contains("friend/gift_send -> ok"));
			Assert.False(Friends.GetFriend(bob).CanGift);

			// Bob has Alice as a friend and receives the zeny and then all: both on his wish list.
			ReturnToHome(bobPrefs);
			Assert.True(Friends.Friends.ContainsKey(alice));
			// Two gifts wait for Bob; g1 is taken alone, and RecieveAll takes the rest, which
			// leaves none.
			Assert.Equal(2, Friends.Gifts.Count);
			int zeny = GameManager.instance.UserObj.Money.Zeny;
			int potions = GameManager.instance.UserObj.OItem.CountByID(1);
			GameRun.Run("send FriendPanel Show", "wait 2");
			OpenPage("RecieveGiftContainer");
			GameRun.Run("send " + Pages + "RecieveGiftContainer/Grid/g1 Recieve", "send " + Pages + "RecieveGiftContainer RecieveAll");
			Assert.Empty(Friends.Gifts);
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			// The totals are checked after Home is reached; the one potion that Alice sent arrives
			// as two because potions are on Bob's wish list.
			Assert.Equal(zeny + 200, GameManager.instance.UserObj.Money.Zeny);
			Assert.Equal(potions + 2, GameManager.instance.UserObj.OItem.CountByID(1));
		}

		[Fact]
		public void GuestPartnerOfAWonBattleIsAskedToBeAFriend()
		{
			GameRun.NewPlayerToHome("Tester");
			// The first random guest is read before the battle so that the result's name can be
			// checked against it.
			Friend.Guest guest = Friends.Randoms[0];
			int exceptions = EngineHost.ExceptionCount;
			GameRun.EnterQuestBattle(2, "Guest(Clone)");
			GameRun.AttackUntilTheEnd();
			// The enter id is kept because the add_guest request carries it in its path.
			string enterID = BattleManager.instance.DungeonEnterID;

			GameRun.Run("click ResultPanelBackground", "wait 1");
			// Index 5 of the army in the battle's first data holds the partner.
			JSONNode partner = BattleManager.instance.playerDataFirstTime["army"][5];
			Assert.Equal(guest.NickName, partner["name"].AsString);
			Assert.Equal(guest.NickName + ":", GameObject.Find("ResultPanel/GuestAdd/Name").GetComponent<UILabel>().text);
			Assert.Equal("HP : " + partner["hp"]["max"].AsString, GameObject.Find("ResultPanel/GuestAdd/HP").GetComponent<UILabel>().text);
			// The guest's Yes replaces the result's tap, and the helper then taps through to Main.
			GameRun.TapThroughTheResult("send ResultPanel/GuestAdd ButtonYes");
			GameRun.Run("wait 5");

			Assert.Contains("POST dungeon/add_guest/" + enterID + "/quest -> ok", GameRun.Server.Log);
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.True(Friends.hasInvited(guest.ID));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	}
}
