/*
 * These tests play a running game through GameRun's scripted commands (click, send, type, wait) on
 * the unit page, the summon page, the redeem code and the town inventory. They check the player's
 * state on GameManager.instance, the "POST ... -> ok" entries in the server's log and the
 * on-screen labels. Most tests note EngineHost.ExceptionCount once the player is ready and check
 * at the end that the screens they used logged no new exceptions. Tests about saved changes start
 * from NewPlayerWithPrefs and, through StartAgain, log the same player in a second time to show
 * that the server kept the change.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The unit page from the footer: selling, the team strip and the unit info.
	public class UnitTests
	{
		/// <summary>
		/// Scene path of the unit panel's clone; the fuse path and most clicks below are built from
		/// it.
		/// </summary>
		const string Page = "UI Root/UnitPanel(Clone)";

		/// <summary>
		/// The assert makes a test fail where the page should open, not later at a lookup on a
		/// missing panel.
		/// </summary>
		static void OpenUnitPage()
		{
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Unit", "wait 3");
			Assert.NotNull(UnitPanel.instance);
		}

		// A new player on the unit page; the count of the exceptions logged before it (by other
		// screens' layouts), which the page must not add to.
		static int NewPlayerOnUnitPage()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();
			return exceptions;
		}

		// Icons that never asked for the favourite and party marks show none.
		static void NoMarks(GameObject parent)
		{
			// Unity's GetComponentsInChildren without includeInactive returns the parent's own
			// UnitIcon too but skips inactive objects, so only icons that are shown are checked.
			foreach (UnitIcon icon in parent.GetComponentsInChildren<UnitIcon>())
			{
				Assert.False(icon.FavoriteIcon.activeSelf || icon.PartyMainIcon.activeSelf || icon.PartyOtherIcon.activeSelf);
			}
		}

		[Fact]
		public void TwoUnitsSoldFromTheSellBarLeaveForTheirPrice()
		{
			int exceptions = NewPlayerOnUnitPage();
			// Zeny and both prices are read before the sale, because units 4 and 6 leave Units
			// once it is done and their Price can no longer be read.
			int zeny = GameManager.instance.UserObj.Money.Zeny;
			int price = GameManager.instance.UserObj.OUnit.Unit(4).Price + GameManager.instance.UserObj.OUnit.Unit(6).Price;
			// The fresh page's buttons read their texts, a mode button's too.
			Assert.Equal("Units", GameObject.Find(Page + "/AllUnit/Label").GetComponent<UILabel>().text);
			Assert.Equal("Sell", GameObject.Find(Page + "/SellButton/Label").GetComponent<UILabel>().text);
			// Back in sell mode cancels it, as the button does.
			GameRun.Run("click " + Page + "/SellButton", "wait 2", "send Navigation BackButton", "wait 3");
			Assert.True(UnitPanel.instance.AllUnitTeamContainer.activeSelf);
			Assert.Equal("Sell", GameObject.Find(Page + "/SellButton/Label").GetComponent<UILabel>().text);

			// Grid children are named by storage ID, so UnitGrid/4 and UnitGrid/6 pick storage IDs
			// 4 and 6; CallbackRun answers the confirm box as its OK button would.
			GameRun.Run("click " + Page + "/SellButton", "wait 2",
				"click " + Page + "/UnitController/UnitGrid/4", "click " + Page + "/UnitController/UnitGrid/6",
				"click " + Page + "/UnitSell/ButtonSell", "wait 1", "send MessageBoxPanel CallbackRun", "wait 3");

			Assert.Contains("POST unit/sell -> ok", GameRun.Server.Log);
			// Units is keyed by the storage ID as a string.
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("4"));
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("6"));
			// Zeny rises by exactly the two prices taken before the sale, with nothing else spent
			// or gained in between.
			Assert.Equal(zeny + price, GameManager.instance.UserObj.Money.Zeny);
			// The sell bar's count returns to zero once the sold units are gone.
			Assert.Equal("0 Units", UnitPanel.instance.UnitSell.LabelCount.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void AUnitPutIntoTheNextTeamIsSavedWhenThePageCloses()
		{
			// The player's prefs file is kept so that StartAgain can log the same player in at the
			// end.
			string prefs = NewPlayerWithPrefs();
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();

			// ButtonRight moves the team strip from team 1 to team 2, which ActiveTeamID then
			// shows.
			GameRun.Run("click " + Page + "/TeamManage", "wait 3", "click " + Page + "/TeamController/TeamEditorContainer/ButtonRight", "wait 2");
			// The strip's first render keeps the shown team's thumbnails, Golem's and the hero's.
			Assert.Contains("golem", UnitPanel.instance.TeamController.aUnitThumbnail.Keys);
			Assert.Contains(GameManager.instance.UserObj.Character.CodeName, UnitPanel.instance.TeamController.aUnitThumbnail.Keys);
			Assert.Equal(2, GameManager.instance.UserObj.ActiveTeamID);
			Assert.Equal(Localization.Get("team") + " 2", UnitPanel.instance.TeamController.LabelTeam.text);
			NoMarks(GameObject.Find(Page + "/TeamController/TeamGrid/2"));
			NoMarks(GameObject.Find(Page + "/TeamController/TeamGrid/10"));
			// Back from the place's unit list returns to the team page.
			GameRun.Run("click " + Page + "/TeamController/TeamGrid/2/1/Unit", "wait 3", "send Navigation BackButton", "wait 3");
			Assert.Equal(UnitPanel.UnitStage.TEAM_MANAGE, UnitPanel.instance.currentState);
			Assert.Null(GameObject.Find(Page + "/TeamSelectController"));
			// Team 2 holds Rollo on its first place; the hero stands on the third.
			GameRun.Run("click " + Page + "/TeamController/TeamGrid/2/1/Unit", "wait 3",
				"click " + Page + "/TeamSelectController/Grid/4", "wait 3");
			// Index 1 of TeamUnitStorageID is the team's first place; the list's child 4 is
			// storage ID 4.
			Assert.Equal(4, GameManager.instance.UserObj.OUnit.Teams["2"].TeamUnitStorageID[1]);
			// The page stays on the team the unit went into.
			Assert.Equal(2, GameManager.instance.UserObj.ActiveTeamID);
			Assert.Equal(Localization.Get("team") + " 2", UnitPanel.instance.TeamController.LabelTeam.text);
			// A place picked in position mode is outlined until Done, and the team arrows are locked.
			GameRun.Run("send " + Page + "/TeamController ButtonChangePosition", "click " + Page + "/TeamController/TeamGrid/2/1/Unit",
				"click " + Page + "/TeamController/TeamEditorContainer/ButtonRight", "wait 1");
			Assert.Equal(2, GameManager.instance.UserObj.ActiveTeamID);
			Assert.Contains(GameObject.Find(Page + "/TeamController/TeamGrid/2").GetComponentsInChildren<UnitIcon>(), icon => icon.SelectingBorder.activeInHierarchy);
			GameRun.Run("send " + Page + "/TeamController ButtonChangePositionDone", "wait 1");
			Assert.DoesNotContain(GameObject.Find(Page + "/TeamController/TeamGrid/2").GetComponentsInChildren<UnitIcon>(), icon => icon.SelectingBorder.activeInHierarchy);
			// Back in position mode returns to the team page and unlocks the arrows, as Done does.
			GameRun.Run("send " + Page + "/TeamController ButtonChangePosition", "click " + Page + "/TeamController/TeamGrid/2/1/Unit",
				"send Navigation BackButton", "wait 1");
			Assert.Equal(UnitPanel.UnitStage.TEAM_MANAGE, UnitPanel.instance.currentState);
			// ButtonRight being enabled again shows that leaving position mode with Back unlocks
			// the arrows.
			Assert.True(UnitPanel.instance.TeamController.ButtonRight.isEnabled);
			// The team button on the team page leaves it as it is, in position mode too.
			GameRun.Run("click " + Page + "/TeamManage", "wait 3", "send " + Page + "/TeamController ButtonChangePosition", "click " + Page + "/TeamManage", "wait 3");
			Assert.True(UnitPanel.instance.TeamController.gameObject.activeSelf);
			// A second visit to the team page, position mode left by the list button, shows the strip again with its arrows unlocked.
			GameRun.Run("click " + Page + "/AllUnit", "wait 3", "click " + Page + "/TeamManage", "wait 3");
			Assert.True(UnitPanel.instance.TeamController.ButtonRight.isEnabled);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			// Back from the team page returns to the unit list.
			GameRun.Run("send Navigation BackButton", "wait 3");
			Assert.Equal(UnitPanel.UnitStage.NORMAL, UnitPanel.instance.currentState);
			// The unit list is back at full alpha, not left faded by the team page.
			Assert.Equal(1f, UnitPanel.instance.UnitController.GetComponent<UIWidget>().alpha);
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Home", "wait 3");
			// The team change is posted only when the page is left for Home, so this request is
			// what saves it.
			Assert.Contains("POST unit/update -> ok", GameRun.Server.Log);

			// A second login reloads the player from the server, so the next check reads the saved
			// team rather than the client's copy.
			StartAgain(prefs);
			Assert.Equal(4, GameManager.instance.UserObj.OUnit.Teams["2"].TeamUnitStorageID[1]);
		}

		[Fact]
		public void NextSkillTurnsTheInfosBottomSkillAndKeepsThePageShown()
		{
			int exceptions = NewPlayerOnUnitPage();
			GameRun.Run("click " + Page + "/UnitController/UnitGrid/1", "wait 3");
			UnitInfoController info = UnitAndCharacterInfoPanel.instance.unitInfoController;
			// The info's bottom skill starts on the unit's leader skill.
			Assert.Equal(GameManager.instance.UserObj.OUnit.Unit(1).Data.LeaderSkill.Description, info.bottomSkillDescriptionLabel.text);

			// Leader, passive, then Rollo's bond with a unit, whose image shows in its frame.
			GameRun.Run("send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonNextSkill",
				"send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonNextSkill");

			Assert.True(info.gameObject.activeInHierarchy);
			Assert.Equal("label_skill_bond", info.bottomSkillTypeSprite.spriteName);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void AnEnhancersInfoShowsAndItsFavouriteToggles()
		{
			int exceptions = NewPlayerOnUnitPage();
			GameRun.Run("click " + Page + "/UnitController/UnitGrid/4", "wait 3");
			Assert.Equal("Enhancer", UnitAndCharacterInfoPanel.instance.unitInfoController.nameLabel.text);

			// The favourite toggle posts for storage ID 4; IsFavorite being true afterwards shows
			// it started false.
			GameRun.Run("click UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController/favoriteIcon", "wait 2");
			Assert.Contains("POST unit/toggle_favorite/4 -> ok", GameRun.Server.Log);
			Assert.True(GameManager.instance.UserObj.OUnit.Unit(4).IsFavorite);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	
		/// <summary>
		/// Path of the fuse screen shared by upgrade, evolve, skill level up and job unlock.
		/// </summary>
		const string Fuse = Page + "/UnitFuse";

		// Begin, the result's exp bar skipped, then the result closed.
		static void BeginAndClose()
		{
			GameRun.Run("click " + Fuse + "/ButtonContainer/Begin", "wait 5",
				"click " + Fuse + "/Result/ResultContainer", "click " + Fuse + "/Result/ResultContainer", "wait 2");
		}

		[Fact]
		public void UpgradeWithTwoMaterialsShowsTheEnhanceLevelGained()
		{
			int exceptions = NewPlayerOnUnitPage();

			// Rollo (+2) takes a second Rollo, which adds one enhance level, and an Enhancer.
			GameRun.Run("click " + Page + "/UpgradeButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/1", "wait 1",
				"click " + Page + "/UnitController/UnitGrid/5", "click " + Page + "/UnitController/UnitGrid/4",
				"click " + Page + "/UnitUpgrade/ButtonUpgrade", "wait 2",
				"click " + Fuse + "/ButtonContainer/Begin", "wait 5");

			Assert.Contains("POST unit/upgrade/1 -> ok", GameRun.Server.Log);
			FuseFooterUpgrade footer = UnitPanel.instance.UnitFuse.FooterUpgrade;
			// One enhance level gained shows as +1 and, at the 5% step, a +5% stat bonus.
			Assert.Equal(Localization.Get("unit_enhance") + " +1", footer.Enhance.text);
			Assert.Equal(Localization.Get("stat_bonus") + " +5%", footer.Bonus.text);
			Unit rollo = GameManager.instance.UserObj.OUnit.Unit(1);
			// Rollo goes from +2 to +3, and both materials, storage IDs 5 and 4, are used up.
			Assert.Equal(3, rollo.EnhanceLevel);
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("5"));
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("4"));

			// Two touches close the result as BeginAndClose does; the page returns to the normal
			// stage and the button reads its normal label.
			GameRun.Run("click " + Fuse + "/Result/ResultContainer", "click " + Fuse + "/Result/ResultContainer", "wait 2");
			Assert.Equal(UnitPanel.UnitStage.NORMAL, UnitPanel.instance.currentState);
			Assert.Equal("Upgrade", GameObject.Find(Page + "/UpgradeButton/Label").GetComponent<UILabel>().text);

			// The hero's job gains no enhance level from its two Enhancers.
			GameRun.Run("click " + Page + "/UpgradeButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/CharacterIcon(Clone)", "wait 1",
				"click " + Page + "/UnitController/UnitGrid/6", "click " + Page + "/UnitController/UnitGrid/7",
				"click " + Page + "/UnitUpgrade/ButtonUpgrade", "wait 2");
			BeginAndClose();
			Assert.Contains("POST character/upgrade -> ok", GameRun.Server.Log);
			// The same footer is reused for the hero's upgrade, and its enhance label is cleared
			// because the job gains no enhance level.
			Assert.Equal(string.Empty, footer.Enhance.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void ARolloAtItsMaxLevelEvolvesIntoRolloKing()
		{
			int exceptions = NewPlayerOnUnitPage();

			// Storage ID 5, the second Rollo, is at its max level, so the evolve button is
			// enabled.
			GameRun.Run("click " + Page + "/EvolveButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/5", "wait 3");
			Assert.True(UnitPanel.instance.UnitEvolve.ButtonEvo.isEnabled);
			NoMarks(UnitPanel.instance.UnitEvolve.BaseUnitImage.gameObject);
			// The fuse page's back returns to the list, the mode's button read again.
			GameRun.Run("click " + Page + "/UnitEvolve/ButtonEvo", "wait 2", "send " + Fuse + " BackButton", "wait 3");
			Assert.Equal("Evolve", GameObject.Find(Page + "/EvolveButton/Label").GetComponent<UILabel>().text);
			GameRun.Run("click " + Page + "/EvolveButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/5", "wait 3");
			GameRun.Run("click " + Page + "/UnitEvolve/ButtonEvo", "wait 2");
			BeginAndClose();

			Assert.Contains("POST unit/evolve/5 -> ok", GameRun.Server.Log);
			// Storage ID 5 is kept while its unit data changes to Rollo King.
			Assert.Equal("Rollo King", GameManager.instance.UserObj.OUnit.Unit(5).Data.Name);
			// Two Enhancers and the Golem outside the teams went into it.
			Assert.False(GameManager.instance.UserObj.OUnit.Units.ContainsKey("8"));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void ASkillLevelsUpForItsItemMaterial()
		{
			int exceptions = NewPlayerOnUnitPage();
			// Back from the picked unit's skill page ends the mode.
			GameRun.Run("click " + Page + "/LevelUpSkillButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/1", "wait 3", "send Navigation BackButton", "wait 3");
			Assert.Equal("Level up skill", GameObject.Find(Page + "/LevelUpSkillButton/Label").GetComponent<UILabel>().text);

			GameRun.Run("click " + Page + "/LevelUpSkillButton", "wait 1", "click " + Page + "/UnitController/UnitGrid/1", "wait 3",
				"click " + Page + "/UnitUpSkill/UpSkillButton", "wait 2");
			BeginAndClose();

			Assert.Contains("POST unit/levelup_skill/1 -> ok", GameRun.Server.Log);
			// One level up takes Rollo's skill from level 1 to 2.
			Assert.Equal(2, GameManager.instance.UserObj.OUnit.Unit(1).SkillLevel);
			Assert.Equal("Level up skill", GameObject.Find(Page + "/LevelUpSkillButton/Label").GetComponent<UILabel>().text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		/// <summary>
		/// Path of the info panel's clone shared by the hero's and the units' info.
		/// </summary>
		const string Info = "UI Root/UnitAndCharacterInfoPanel(Clone)";

		static void OpenCharacterInfo()
		{
			GameRun.Run("click " + Page + "/UnitController/UnitGrid/CharacterIcon(Clone)", "wait 3");
			// An alpha of 1 on the container shows the hero's info panel is fully shown.
			Assert.Equal(1f, UnitAndCharacterInfoPanel.instance.Container.alpha);
		}

		[Fact]
		public void ALockedJobIsUnlockedFromTheJobListForItsMaterialAndZeny()
		{
			int exceptions = NewPlayerOnUnitPage();
			OpenCharacterInfo();

			GameRun.Run("click " + Info + "/characterInfoController/jobRaceSelectButton", "wait 3",
				"click " + Info + "/jobRaceSelectController/JobGrid/JobIcon(Clone)#3", "wait 3");
			// Picking a locked job opens the unlock stage rather than changing the job.
			Assert.Equal(UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK, UnitPanel.instance.currentState);
			// Back returns to the job list, from which the job opens again.
			GameRun.Run("send Navigation BackButton", "wait 3");
			Assert.True(UnitAndCharacterInfoPanel.instance.Container.gameObject.activeSelf && !UnitPanel.instance.JobUnlock.gameObject.activeSelf);
			GameRun.Run("click " + Info + "/jobRaceSelectController/JobGrid/JobIcon(Clone)#3", "wait 3");
			GameRun.Run("click " + Page + "/JobUnlock/ButtonUnlock", "wait 2");
			BeginAndClose();

			Assert.Contains("POST character/unlock_job/3 -> ok", GameRun.Server.Log);
			Assert.Equal(GlobalEnum.JobStatus.UNLOCKED, GameManager.instance.UserObj.Character.Jobs[3].Status);
			// The unlock leaves the new player with no zeny, so its price took all of it.
			Assert.Equal(0, GameManager.instance.UserObj.Money.Zeny);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		// A second start of the same player on the same server.
		static void StartAgain(string prefs)
		{
			// The second argument starts the same prefs again, and the longer wait gives the saved
			// login time to go through before the loading panel is touched.
			GameRun.Start(prefs, true);
			GameRun.Run("wait 11", "send GameManager/LoadAssetBundlePanel Touch", "wait 10");
		}

		static string NewPlayerWithPrefs()
		{
			// Returns the prefs file so that a test can later StartAgain with the same player.
			string prefs = GameRun.NewPrefsFile();
			GameRun.Start(prefs);
			GameRun.Run("wait 8", "type LoginPanel/GuestNameInput Tester", "send LoginPanel GuestButton", "wait 3",
				"send GameManager/LoadAssetBundlePanel Touch", "wait 10");
			return prefs;
		}

		[Fact]
		public void TheHerosGenderRaceAndJobChangeFromCharacterInfoAndAreKept()
		{
			string prefs = NewPlayerWithPrefs();
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();
			OpenCharacterInfo();

			GameRun.Run("click " + Info + "/characterInfoController/ButtonFemale", "wait 3",
				"click " + Info + "/characterInfoController/jobRaceSelectButton", "wait 3",
				"click " + Info + "/jobRaceSelectController/RaceGrid/elf", "wait 2",
				"click " + Info + "/jobRaceSelectController/JobGrid/JobIcon(Clone)#1", "wait 2",
				"send " + Info + " Back", "wait 3", "send " + Info + " Back", "wait 3");

			Assert.Contains("POST character/change_gender/female -> ok", GameRun.Server.Log);
			// Picking elf and then job 1 is posted as race 2 and job 1, which the second login
			// reads back as CurrentRaceID 2 and CurrentJobID 1.
			Assert.Contains("POST character/change_race_job/2/1 -> ok", GameRun.Server.Log);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			StartAgain(prefs);
			Character hero = GameManager.instance.UserObj.Character;
			Assert.Equal(GlobalEnum.Gender.FEMALE, hero.Gender);
			Assert.Equal(2, hero.CurrentRaceID);
			Assert.Equal(1, hero.CurrentJobID);
		}

		[Fact]
		public void AUnitsWeaponAndTheHerosEmptiedSlotAreKeptAfterASecondStart()
		{
			string prefs = NewPlayerWithPrefs();
			int exceptions = EngineHost.ExceptionCount;
			OpenUnitPage();
			OpenCharacterInfo();
			// The hero's sword is taken off with the list's first row.
			GameRun.Run("click " + Info + "/characterInfoController/Weapon", "wait 3",
				"click " + Info + "/equipmentController/Grid/RemoveBar(Clone)", "wait 3", "send " + Info + " Back", "wait 3");
			Assert.False(GameManager.instance.UserObj.Character.WeaponStorageID.HasValue);

			// Rollo (the second one) takes the sword.
			GameRun.Run("click " + Page + "/UnitController/UnitGrid/5", "wait 3",
				"click " + Info + "/unitInfoController/Weapon", "wait 3",
				"click " + Info + "/equipmentController/Grid/Equipment(Clone)", "wait 3", "send " + Info + " Back", "wait 3");
			// Storage ID 3 is the sword the hero wore, now on the second Rollo.
			Assert.Equal(3, GameManager.instance.UserObj.OUnit.Unit(5).WeaponStorageID);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);

			StartAgain(prefs);
			// After the second login the weapon is still on Rollo and the hero's slot is still
			// empty, so both changes were saved.
			Assert.Equal(3, GameManager.instance.UserObj.OUnit.Unit(5).WeaponStorageID);
			Assert.False(GameManager.instance.UserObj.Character.WeaponStorageID.HasValue);
		}

		/// <summary>
		/// Scene paths of the summon page and of the unit reveal panel.
		/// </summary>
		const string Summon = "UI Root/SummonPanel(Clone)";
		const string Reveal = "UI Root/NewUnitPanel(Clone)";

		// A summon button, the reveal tapped through and, for ten, the summary closed.
		static void SummonAndSkip(string button, bool ten)
		{
			GameRun.Run("click " + Summon + "/" + button, "wait 5");
			// One reveal to tap through for a single summon and ten for a ten summon.
			GameRun.TapReveal(ten ? 10 : 1);
			if (ten)
			{
				// A ten summon ends on a summary of its ten units, which must carry no favourite
				// or party marks.
				Assert.Equal(10, NewUnitPanel.instance.SummaryGrid.transform.childCount);
				NoMarks(NewUnitPanel.instance.SummaryGrid.gameObject);
				GameRun.Run("send " + Reveal + " Hide", "wait 2");
			}
			// NewUnitPanel.instance is gone once the reveal and summary close.
			Assert.Null(NewUnitPanel.instance);
		}

		[Fact]
		public void HonorAndRareSummonsOfOneAndTenAddTheirUnitsUntilThePriceIsShort()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Summon", "wait 3");

			SummonAndSkip("ButtonHonorX10", true);
			SummonAndSkip("ButtonHonorX1", false);
			// The honor points run out after 10 + 1 summons, so the next one is refused with its
			// message.
			GameRun.Run("click " + Summon + "/ButtonHonorX1", "wait 1");
			Assert.Equal(Localization.Get("error_not_enough_honor_point"), MessageBoxPanel.instance.Message.text);

			// ButtonRight moves the summon page from the honor pool to the rare one.
			GameRun.Run("send MessageBoxPanel Close", "click " + Summon + "/ButtonRight", "wait 2");
			SummonAndSkip("ButtonRareX1", false);
			SummonAndSkip("ButtonRareX10", true);
			GameRun.Run("click " + Summon + "/ButtonRareX1", "wait 1");
			Assert.Equal(Localization.Get("error_not_enough_gem"), MessageBoxPanel.instance.Message.text);

			// 10 + 1 honor and 1 + 10 rare summons give 22 new units.
			Assert.Equal(units + 22, GameManager.instance.UserObj.OUnit.Units.Count);
			// The new player's gems are used up by exactly those 11 rare summons.
			Assert.Equal(0, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void AnSSRTicketFromItsCodeSummonsTheSSRPoolsUnitOnItsPage()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			string redeem = "MenuPanel/Container/RedeemCodeContainer";
			// The code adds the ticket as a gift, the gift panel takes it, and two ButtonRight
			// presses move the summon page to the SSR pool.
			GameRun.Run("click UI Root/HomePanel(Clone)/MenuButton", "wait 1", "send MenuPanel Show RedeemCodeContainer", "wait 1",
				"type " + redeem + "/SubmitCodeInput SSRTICKET", "send " + redeem + " SubmitCode", "wait 1", "send MessageBoxPanel Close",
				"click HeaderFooterPanel/MenuBar/Container/Home", "wait 2", "click UI Root/HomePanel(Clone)/GiftButton", "wait 1", "send GiftPanel RecieveAll", "wait 2",
				"click HeaderFooterPanel/MenuBar/Container/Summon", "wait 3", "click " + Summon + "/ButtonRight", "wait 2", "click " + Summon + "/ButtonRight", "wait 2");

			SummonAndSkip("ButtonSSRX1", false);
			Assert.Contains("POST unit/summon_ssr_ticket -> ok", GameRun.Server.Log);
			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			// ID is the unit's data ID, not its storage ID; the SSR pool gives unit 6.
			Assert.Contains(GameManager.instance.UserObj.OUnit.Units.Values, u => u.ID == 6);
			// The ticket, item 268, is used up by the summon.
			Assert.Equal(0, GameManager.instance.UserObj.OItem.CountByID(268));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	
		[Fact]
		public void AnItemsFirstTouchInTheSellModeSelectsIt()
		{
			GameRun.NewPlayerToHome("Tester");
			const string Home = "UI Root/TownPanel(Clone)/home";
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Town", "wait 3", "click UI Root/TownPanel(Clone)/TownContainer/home", "wait 3",
				"send " + Home + " EnterInventory", "wait 3", "send " + Home + " OnClickButtonSell", "wait 1");

			GameRun.Run("click " + Home + "/InventoryGrid/Item(Clone)#3", "wait 1");

			// Resolve finds the object by the same path and #N suffix that the click used.
			ItemIcon ore = Host.Program.Resolve(Home + "/InventoryGrid/Item(Clone)#3").GetComponent<ItemIcon>();
			Assert.True(ore.Selected.activeSelf);
			// Back ends the sell mode: the inventory opens again without the sell bar.
			GameRun.Run("send Navigation BackButton", "wait 3", "click UI Root/TownPanel(Clone)/TownContainer/home", "wait 3", "send " + Home + " EnterInventory", "wait 3");
			// The sell bar is hidden and the sort button enabled again, so Back left the sell
			// mode.
			Assert.True(!TownPanel.instance.home.SellBar.activeSelf && TownPanel.instance.home.ButtonSort.isEnabled);
		}

		[Fact]
		public void TheTestUnitsAddOneOfEachUnit()
		{
			GameRun.NewPlayerToHome("Tester");
			int units = GameManager.instance.UserObj.OUnit.Units.Count;

			// CheatUnit adds units and reports it in a message box.
			GameRun.Run("send GameManager CheatUnit", "wait 5");

			// One unit is added for each entry in the unit table.
			Assert.Equal(units + ServerData.Table("unit").Count, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.Equal("Test Unit Added", MessageBoxPanel.instance.Message.text);
		}
	}
}
