/*
 * Plays whole menu journeys from a freshly registered player at home, using GameRun's scripted
 * commands, and checks both UI objects and the server request log. The helpers wrap repeated
 * steps. RecordPoint finds a record row by its localised name and returns its badge and points.
 * SummonOne presses a summon button and taps through one reveal. ShowMessageAndClose checks the
 * message box text and dismisses it. Four tests read the exception count after reaching home and
 * compare it at the end, so errors during setup do not count against the menu steps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The profile and settings, the gallery and the missions, from the home screen and its menu:
	// the country, the records, the language, the emblems and the review reward; the CG and comic
	// pages with their new marks; the daily, weekly and beginner missions as play completes them.
	public class MenuTests
	{
		const string Home = "UI Root/HomePanel(Clone)";
		const string Pages = "MenuPanel/Container/";
		/// <summary>
		/// A "#n" suffix on this path picks the nth row of that name, counting from 1. The tests
		/// use #2 and then check GetChild(1).
		/// </summary>
		const string Missions = Home + "/NormalMission/Grid/MissionItemPrototype(Clone)";
		const string Summon = "UI Root/SummonPanel(Clone)";

		static int Gems { get { return GameManager.instance.UserObj.Money.Gem; } }

		static string RecordPoint(string codename)
		{
			// Single throws when no row, or more than one row, carries that localised name. A
			// missing or duplicated record fails here rather than at the assertion.
			RecordBar row = MenuPanel.instance.RecordController.Grid.GetComponentsInChildren<RecordBar>()
				.Single(r => r.NameLabel.text == Localization.Get(codename));
			return row.BadgeSprite.spriteName + " " + row.PointLabel.text;
		}

		static void SummonOne(string button)
		{
			// The wait gives the summon result time to appear before the single reveal is tapped.
			GameRun.Run("click " + Summon + "/" + button, "wait 5");
			GameRun.TapReveal(1);
		}

		static void ShowMessageAndClose(string key)
		{
			Assert.True(MessageBoxPanel.instance.Container.activeInHierarchy);
			Assert.Equal(Localization.Get(key), MessageBoxPanel.instance.Message.text);
			GameRun.Run("send MessageBoxPanel Close");
		}

		[Fact]
		public void ProfileChangesTheCountryFollowsPlayInTheRecordsChoosesALanguageAndEquipsAnEmblem()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;

			// Show with a container name switches the menu page. The flag change is then checked
			// both on the user object and on the flag sprite.
			GameRun.Run("click " + Home + "/MenuButton", "wait 1", "send MenuPanel Show PlayerInfoContainer", "wait 1",
				"send " + Pages + "PlayerInfoContainer ChangeFlagButton", "wait 1", "click " + Pages + "PlayerInfoContainer/ChangeFlagContainer/th", "wait 2");
			Assert.Equal("th", GameManager.instance.UserObj.Country);
			Assert.Equal("th", MenuPanel.instance.PlayerInfoController.Flag.spriteName);

			GameRun.Run("send MenuPanel Show RecordContainer", "wait 2");
			// A new player's unit record starts at bronze with 8 points. After ten summons it
			// reads silver with 18, which is 10 points more.
			Assert.Equal("badge_bronze 8", RecordPoint("record_unit"));
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Summon", "wait 3", "click " + Summon + "/ButtonHonorX10", "wait 5");
			GameRun.TapReveal(10);
			GameRun.Run("send UI Root/NewUnitPanel(Clone) Hide", "wait 2",
				"click HeaderFooterPanel/MenuBar/Container/Home", "wait 3", "click " + Home + "/MenuButton", "wait 1",
				"send MenuPanel Show RecordContainer", "wait 2");
			Assert.Equal("badge_silver 18", RecordPoint("record_unit"));

			// Picking Thai must post to the server, save Language in PlayerPrefs and relabel the
			// navigation bar at once.
			GameRun.Run("send Navigation BackButton", "wait 1", "send MenuPanel Show SettingContainer", "wait 1",
				"send MenuPanel Show SettingLanguageContainer", "wait 1", "click " + Pages + "SettingLanguageContainer/Grid/th", "wait 1");
			// The try covers every step that runs in Thai, so a failed assertion still sets the
			// language back.
			try
			{
				Assert.Contains("POST user/set_language/th -> ok", GameRun.Server.Log);
				Assert.Equal("th", PlayerPrefs.GetString("Language"));
				Assert.Equal("ภาษา", Navigation.instance.Label.text);
				// A second start, its texts in English at first as a new process's are, comes back in the language saved.
				Assert.Equal(exceptions, EngineHost.ExceptionCount);
				Localization.language = "en";
				// The restart reuses the prefs file named by PLAYERPREFS_FILE. The exception count
				// is read again after it and compared at the end of the test.
				GameRun.Start(System.Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"), true);
				exceptions = EngineHost.ExceptionCount;
				GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10", "click " + Home + "/MenuButton", "wait 1",
					"send MenuPanel Show SettingContainer", "wait 1", "send MenuPanel Show SettingLanguageContainer", "wait 1");
				Assert.Equal("ภาษา", Navigation.instance.Label.text);
				// A text with no Thai, as the level's, is the English one.
				Assert.Contains("LevelLabel \"Lv.", Host.Program.Tree(GameObject.Find("HeaderFooterPanel/StatusBar")));
				// Only the saved language has a Check child in the list.
				Assert.NotNull(GameObject.Find(Pages + "SettingLanguageContainer/Grid/th/Check"));
				Assert.Null(GameObject.Find(Pages + "SettingLanguageContainer/Grid/en/Check"));
				GameRun.Run("send Navigation BackButton", "wait 1");
				Assert.Equal("การตั้งค่า", Navigation.instance.Label.text);
				// Choosing English again turns the label back to English text.
				GameRun.Run("send MenuPanel Show SettingLanguageContainer", "wait 1", "click " + Pages + "SettingLanguageContainer/Grid/en", "wait 1");
				Assert.Equal("Language", Navigation.instance.Label.text);
			}
			finally
			{
				// The texts' language outlives the engine's reset: the next test starts in English.
				Localization.language = "en";
			}

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			Assert.True(HomePanel.instance.EmblemNotification.activeSelf);
			GameRun.Run("send " + Home + " LoadEmblemPanel", "wait 2",
				"send " + Home + "/Container/EmblemPanel(Clone) ShowAllEmblemList", "wait 2");
			// Showing the full list empties NewEmblem locally. The server-side clear is confirmed
			// in the log a few lines below.
			Assert.Equal(2, EmblemPanel.instance.Grid.transform.childCount);
			Assert.Empty(GameManager.instance.UserObj.NewEmblem);
			GameRun.Run("click " + Home + "/Container/EmblemPanel(Clone)/Grid/1", "send " + Home + "/Container/EmblemPanel(Clone) Done", "wait 2");
			// Selecting the grid child named 1 and pressing Done equips emblem 102, which the user
			// object stores as a JSON array of strings.
			Assert.Equal("[\"102\"]", GameManager.instance.UserObj.Emblem.ToString());
			Assert.Equal("emblem_bg_silver", EmblemPanel.instance.EmblemSprite[0].spriteName);
			Assert.True(EmblemPanel.instance.TapHere[1].activeSelf);
			Assert.Contains("POST item/clear_new_emblem/ -> ok", GameRun.Server.Log);
			GameRun.Run("send " + Home + "/Container/EmblemPanel(Clone) Back", "wait 2");
			// Back destroys the panel, so its static instance becomes null and the home emblem
			// mark turns off.
			Assert.Null(EmblemPanel.instance);
			Assert.False(HomePanel.instance.EmblemNotification.activeSelf);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void RareUnitOfANewPlayerBringsTheReviewPromptWhoseRewardComesOnce()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			// The gift count is taken beforehand so the review reward shows up as exactly one more
			// gift.
			int gifts = GameManager.instance.UserObj.Gifts.ByID.Count;

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Summon", "wait 3", "click " + Summon + "/ButtonRight", "wait 2");
			// Four single rare summons after ButtonRight must yield the Dragon. Without it, the
			// review panel the next steps rely on is not shown.
			for (int i = 0; i < 4; i++) SummonOne("ButtonRareX1");
			Assert.Contains(GameManager.instance.UserObj.OUnit.Units.Values, u => u.Data.Name == "Dragon");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3", "send UI Root/ReviewPanel(Clone) RateNow", "wait 2");

			Assert.Null(GameObject.Find("UI Root/ReviewPanel(Clone)"));
			Assert.Equal(gifts + 1, GameManager.instance.UserObj.Gifts.ByID.Count);
			Assert.Equal(1, PlayerPrefs.GetInt("reviewAppComplete"));
			// A second trip home must not bring the panel back, and the log must hold exactly one
			// reward request.
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Summon", "wait 3", "click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			Assert.Null(GameObject.Find("UI Root/ReviewPanel(Clone)"));
			Assert.Single(GameRun.Server.Log, l => l.Contains("user/get_review_reward"));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void RedeemCodeIsRefusedOnceUsedAndWhenUnknown()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click " + Home + "/MenuButton", "wait 1", "send MenuPanel Show RedeemCodeContainer", "wait 1");

			// The codes run in order. The first use succeeds, the same code in upper case is then
			// refused, and so is an unknown one.
			foreach (string code in new[] { "welcomehero", "WELCOMEHERO", "NOSUCHCODE" })
			{
				GameRun.Run("type " + Pages + "RedeemCodeContainer/SubmitCodeInput " + code, "send " + Pages + "RedeemCodeContainer SubmitCode", "wait 1");
				ShowMessageAndClose(code == "welcomehero" ? "your_reward_is_in_giftbox" : "cannot_submit_redeem_code");
			}
			Assert.Equal(2, GameManager.instance.UserObj.Gifts.ByID.Count);
			// A type's bar opens the inner page with the type's header.
			GameRun.Run("send " + Pages + "RedeemCodeContainer/RedeemTypeTable/EVENT OnSelectItem", "wait 1");
			Assert.True(RedeemCodeContainer.instance.GetCodeHeaderLabel.gameObject.activeInHierarchy);
			// Shown again, the page lists each type once.
			GameRun.Run("send MenuPanel Show RedeemCodeContainer", "wait 1");
			Assert.Equal(GameManager.instance.GameData.RedeemCodeList.Count, RedeemCodeContainer.instance.RedeemTypeTable.transform.childCount);
		}

		[Fact]
		public void GalleryAndComicThumbnailsOpenTheirPagesAndTheServerClearsTheNewMarks()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			GameRun.Run("click " + Home + "/MenuButton", "wait 1", "send MenuPanel Show GalleryContainer", "wait 2");

			Transform grid = MenuPanel.instance.GalleryController.Grid.transform;
			// The grid holds MaxCG regular thumbnails followed by MaxEventCG event ones. The child
			// at index MaxCG is therefore the first event thumbnail; with MaxCG 2, that is child
			// 2.
			Assert.Equal(GameManager.instance.GameData.MaxCG + GameManager.instance.GameData.MaxEventCG, grid.childCount);
			Assert.NotNull(grid.GetChild(GameManager.instance.GameData.MaxCG).GetComponent<GalleryThumb>());
			// galleryThumbs[1] is the second thumbnail, the one #2 selects. Opening it posts
			// seen_cg for cg2 and clears both the local set and its icon.
			Assert.True(GalleryContainer.instance.galleryThumbs[1].NewIcon.activeSelf);
			GameRun.Run("send " + Pages + "GalleryContainer/Grid/GalleryThumb(Clone)#2 OnSelectItem", "wait 2");
			Assert.Contains("POST user/seen_cg/cg2 -> ok", GameRun.Server.Log);
			Assert.Empty(GameManager.instance.UserObj.CGNew);
			Assert.False(GalleryContainer.instance.galleryThumbs[1].NewIcon.activeSelf);

			// The event CG after the regular ones, then round to the first and back to the last.
			int loads = GameRun.Server.Log.Count;
			// Each page turn loads a bundle. Log lines from index loads on are filtered to /cg/
			// and cut from cg/ up to .unity3d, so a line with cg/ecg1.unity3d yields cg/ecg1.
			foreach (string page in new[] { "NextCG", "NextCG", "PrevCG" }) GameRun.Run("send " + Pages + "GalleryContainer/GalleryPanel(Clone) " + page, "wait 2");
			Assert.Equal(new[] { "cg/ecg1", "cg/cg1", "cg/ecg1" }, GameRun.Server.Log.Skip(loads).Where(l => l.Contains("/cg/"))
				.Select(l => l.Substring(l.IndexOf("cg/"), l.IndexOf(".unity3d") - l.IndexOf("cg/"))));

			GameRun.Run("send " + Pages + "GalleryContainer/GalleryPanel(Clone) Hide", "wait 1", "send Navigation BackButton", "wait 2",
				"send MenuPanel Show KomaContainer", "wait 2", "send " + Pages + "KomaContainer/KomaPanel(Clone)/Child0/GalleryThumb(Clone)#2 OnSelectItem", "wait 3");
			// Opening the second comic thumbnail posts seen_koma for koma2 and empties KomaNew.
			Assert.Contains("POST user/seen_koma/koma2 -> ok", GameRun.Server.Log);
			Assert.Empty(GameManager.instance.UserObj.KomaNew);
			GameRun.Run("send " + Pages + "KomaContainer/GalleryPanel(Clone) Hide", "wait 1", "send Navigation BackButton", "wait 2");
			// Once both pages are seen, neither the comic nor the gallery mark stays on in the
			// menu.
			Assert.False(MenuPanel.instance.MenuController.KomaNotificationIcon.activeSelf);
			Assert.False(MenuPanel.instance.MenuController.GalleryNotificationIcon.activeSelf);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void MissionsFollowPlayTheirRewardsAreClaimedAndTheBeginnersGoOnToThePopup()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			int gems = Gems;
			int zeny = GameManager.instance.UserObj.Money.Zeny;

			// Claiming the second normal mission adds 5 gems and ticks its row. The first row, the
			// summon mission, still reads 0/1.
			GameRun.Run("send " + Home + "/NormalMission Show", "wait 1", "send " + Missions + "#2 GetReward", "wait 2");
			Assert.Equal(gems + 5, Gems);
			Assert.True(HomePanel.instance.NormalMission.Grid.GetChild(1).GetComponent<MissionItem>().Check.activeSelf);
			MissionItem summon = HomePanel.instance.NormalMission.Grid.GetChild(0).GetComponent<MissionItem>();
			Assert.Equal("0/1", summon.ProgressLabel.text);

			// GoTo on the summon mission must open the Summon page.
			GameRun.Run("send " + Missions + "#1 GoTo", "wait 3");
			Assert.Equal(Navigation.GamePage.Summon, Navigation.instance.Current);
			SummonOne("ButtonHonorX1");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3", "send " + Home + "/NormalMission Show", "wait 1",
				"send " + Missions + "#1 GetReward", "wait 2");
			// The summon mission's reward is 500 zeny, and with it claimed the mission
			// notification label hides.
			Assert.Equal(zeny + 500, GameManager.instance.UserObj.Money.Zeny);
			Assert.False(HomePanel.instance.MissionNotificationLabel.gameObject.activeInHierarchy);
			GameRun.Run("send " + Home + "/NormalMission WeeklyButtonClick", "wait 1");
			// The weekly tab's first row starts at 0/3, and the monthly tab has no rows.
			Assert.Equal("0/3", HomePanel.instance.NormalMission.Grid.GetChild(0).GetComponent<MissionItem>().ProgressLabel.text);
			GameRun.Run("send " + Home + "/NormalMission MonthlyButtonClick", "wait 1");
			Assert.Equal(0, HomePanel.instance.NormalMission.Grid.transform.childCount);

			// Two beginner missions are a list; claiming the summon one leaves one, which the popup shows.
			GameRun.Run("send " + Home + " BeginnerMissionButtonClick", "wait 1");
			Assert.Equal(2, HomePanel.instance.BeginnerMission.Grid.transform.childCount);
			GameRun.Run("send " + Home + "/BeginnerMission/Grid/MissionItemPrototype(Clone)#1 GetReward", "wait 3");
			// Gems are now 15 over the start: the 5 from the normal mission plus 10 from the
			// beginner one.
			Assert.Equal(gems + 15, Gems);
			Assert.False(HomePanel.instance.BeginnerMission.Container.activeSelf);
			Assert.Equal(Localization.Get("mission_beginner_1"), BeginnerMissionPanel.instance.DescriptionLabel.text);
			GameRun.Run("send UI Root/BeginnerMissionPanel(Clone) GoNow", "wait 1");
			Assert.Null(BeginnerMissionPanel.instance);
			// GoNow closes the popup and shows the quest cursor on the home screen.
			Assert.True(HomePanel.instance.QuestCursor.activeSelf);

			// The weekly quest mission's Go opens the map; the quest won from it completes the beginner
			// mission, whose popup then gives its own reward.
			GameRun.Run("send " + Home + "/NormalMission Show", "wait 1", "send " + Home + "/NormalMission WeeklyButtonClick", "wait 1",
				"send " + Missions + "#1 GoTo", "wait 3");
			Assert.Equal(Navigation.GamePage.Quest, Navigation.instance.Current);
			GameRun.EnterQuestBattle();
			GameRun.AttackUntilTheEnd();
			GameRun.TapThroughTheResult();
			// The wait lets the return home bring up the beginner popup with its reward button
			// active.
			GameRun.Run("wait 8");
			Assert.True(BeginnerMissionPanel.instance.GetRewardButton.activeSelf);
			zeny = GameManager.instance.UserObj.Money.Zeny;
			GameRun.Run("send UI Root/BeginnerMissionPanel(Clone) GetReward", "wait 3");
			// Requested from index 0 searches the whole log for the claim of beginner mission 5.
			Assert.True(GameRun.Requested(0, "user/mission_claim/beginner/5 -> ok"));
			Assert.Equal(zeny + 300, GameManager.instance.UserObj.Money.Zeny);
			Assert.Null(BeginnerMissionPanel.instance);

			// A mission whose Go leads to the town makes the town the page the bar names.
			GameManager.instance.UserObj.Mission["weekly"]["3"]["warp_to"] = "town";
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3", "send " + Home + "/NormalMission Show", "wait 1",
				"send " + Home + "/NormalMission WeeklyButtonClick", "wait 1", "send " + Missions + "#1 GoTo", "wait 3");
			Assert.Equal(Navigation.GamePage.Town, Navigation.instance.Current);
			Assert.Equal(Localization.Get("town"), Navigation.instance.Label.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void WonQuestsCountOnTheQuestMissionsAndAFinishedOneStaysAtItsGoal()
		{
			GameRun.NewPlayerToHome("Tester");

			// Two identical rounds of battle, result and return give the quest missions two wins
			// to count.
			for (int battle = 0; battle < 2; battle++)
			{
				GameRun.EnterQuestBattle();
				GameRun.AttackUntilTheEnd();
				GameRun.TapThroughTheResult();
				GameRun.Run("wait 5");
			}

			SimpleJSON.JSONNode missions = GameManager.instance.UserObj.Mission;
			// Progress is read from the progess key as a "done/goal" string.
			Assert.Equal("2/3", missions["weekly"]["3"]["progess"].AsString);
			// The beginner mission with goal 1 stays at 1/1 after the second win and is marked
			// complete. The daily mission 1 is untouched by quests and stays at 0/1.
			Assert.Equal("1/1", missions["beginner"]["5"]["progess"].AsString);
			Assert.True(missions["beginner"]["5"]["complete"].AsBool);
			Assert.Equal("0/1", missions["daily"]["1"]["progess"].AsString);
		}
	}
}
