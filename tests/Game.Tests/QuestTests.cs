/*
 * Drives the running game with GameRun.Run command strings (click, send, wait) and checks scene
 * objects, GameManager state and the server request log against the JSON tables that
 * ServerData.Table reads from the data folder, so expected values come from the same files the
 * game is served. Each test starts a new player at home, and most then call OpenMap and Choose in
 * that order, because Choose clicks icons under the Map path that exists only once the quest map
 * has loaded. Tests that first save EngineHost.ExceptionCount or the server log count judge only
 * what happens after that point.
 */
using System;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The quest map from the footer's Quest button (its icons, a group's quests, the chapter list, the
	// koma page), a unit's story and quest, and battle preparation from a dungeon's icon to
	// dungeon/enter: the partner, the team, the bag, and what the server stand-in makes of them.
	public class QuestTests
	{
		/// <summary>
		/// Path prefix into act 1-1's map instance; it ends in a slash so callers append child
		/// names such as SmallButtonContainer/2, and it resolves only while the quest panel shows
		/// map_1-1.
		/// </summary>
		const string Map = "UI Root/QuestPanel(Clone)/container/MapContainer/Scroll View/map_1-1(Clone)/";
		/// <summary>
		/// The prepare view inside the prepare panel; tests send its handlers (Begin,
		/// TeamButtonRightClick, ManageBag) to this object by name.
		/// </summary>
		const string Prepare = "UI Root/PreparePanel(Clone)/Prepare";

		/// <summary>
		/// Starts a new player named Tester at home and taps the footer's Quest button; the
		/// three-second wait lets the map load before callers look up paths under Map.
		/// </summary>
		static void OpenMap()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Quest", "wait 3");
		}

		// A dungeon's icon, then a tap (press and release) on the partner bar.
		static void Choose(int dungeonID, string partner)
		{
			// The dungeon ID is appended as the icon's child name, so Choose(2, ...) clicks
			// .../SmallButtonContainer/2; partner must name an existing child of the partner grid,
			// such as Friend(Clone) or NPC(Clone).
			GameRun.Run("click " + Map + "SmallButtonContainer/" + dungeonID, "wait 3",
				"send UI Root/PreparePanel(Clone)/Partner/grid/" + partner + " OnPress true",
				"send UI Root/PreparePanel(Clone)/Partner/grid/" + partner + " OnPress false", "wait 3");
		}

		[Fact]
		public void QuestOpensTheMapWithAnIconForEachDungeonOfTheActAndADungeonOpensThePrepareScreen()
		{
			OpenMap();
			// Saved after OpenMap so the last check counts only exceptions raised by the map
			// inspection and the dungeon choice, not by login or loading.
			int exceptions = EngineHost.ExceptionCount;

			JSONNode act = ServerData.Table("act")["1-1"];
			Transform dungeons = GameObject.Find(Map + "SmallButtonContainer").transform;
			// One icon per dungeon in the act's inclusive ID range: for example min_dungeon_id 1
			// and max_dungeon_id 2 give 2 - 1 + 1 = 2 children.
			Assert.Equal(act["max_dungeon_id"].AsInt - act["min_dungeon_id"].AsInt + 1, dungeons.childCount);
			Assert.True(GameObject.Find(Map + "BigButtonContainer/1").activeInHierarchy);
			// The cost label's sprite name is the dungeon table's ap value behind an AP_ prefix,
			// so an ap of 5 must show sprite AP_5.
			Assert.Equal("AP_" + ServerData.Table("dungeon")["2"]["ap"].AsInt, dungeons.Find("2/LabelCost").GetComponent<UISprite>().spriteName);

			Choose(2, "Friend(Clone)");

			// Once a partner is tapped the panel has moved on to the Prepare state, and the user
			// object holds dungeon 2 as the current dungeon.
			Assert.Equal(PreparePanel.PrepareState.Prepare, PreparePanel.instance.CurrentState);
			Assert.Equal(2, GameManager.instance.UserObj.CurrentDungeonID);
			// Host.Program.Tree renders the prepare view's hierarchy as text; the check needs only
			// the friend skill label to begin with its caption.
			Assert.Contains("FriendSkill \"Friend Skill : ", Host.Program.Tree(GameObject.Find(Prepare)));
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void StartEntersTheBattleWithTheChosenPartnerTeamAndBag()
		{
			OpenMap();
			// Dungeon 1 with the friend partner; the exception count is saved afterwards, so only
			// the team and bag buttons and the battle start are counted.
			Choose(1, "Friend(Clone)");
			int exceptions = EngineHost.ExceptionCount;

			// One step right on the team moves it from team 1 to team 2, while right then left on
			// the bag leaves bag set 1 chosen, which the inventory checks below expect.
			GameRun.Run("send " + Prepare + " TeamButtonRightClick", "send " + Prepare + " BagButtonRightClick", "send " + Prepare + " BagButtonLeftClick", "wait 1");
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
			// The label joins the localized word for team with the team number, so one step right
			// reads team 2.
			Assert.Equal(Localization.Get("team") + " 2", PreparePanel.instance.Prepare.LabelTeam.text);
			GameRun.Run("send " + Prepare + " Begin", "wait 5");

			Assert.Equal("Battle", Application.loadedLevelName);
			// Index 5 of the army holds the partner: the first entry of the player's a_friend list
			// supplies its nick and its avatar's job_id.
			JSONNode friend = ServerData.Table("player")["friend"]["a_friend"][0];
			JSONClass team = BattleManager.instance.playerDataFirstTime;
			Assert.Equal(friend["nick"].AsString, team["army"][5]["name"].AsString);
			Assert.Equal(friend["avatar"]["job_id"].AsInt, team["army"][5]["job_id"].AsInt);
			JSONNode bag = ServerData.Table("player")["item"]["a_set"]["1"];
			// The battle inventory mirrors bag set 1 entry for entry, so both the entry count and
			// the first entry's count must match.
			Assert.Equal(bag.Count, BattleManager.instance.Inventory.Count);
			Assert.Equal(bag[0]["count"].AsInt, BattleManager.instance.Inventory[0]["count"].AsInt);
			// The team's character_position must equal team 2's team_data value, showing the team
			// chosen with Right is the one the battle received.
			Assert.Equal(ServerData.Table("player")["unit"]["o_team"]["2"]["team_data"]["character_position"].AsInt, team["character_position"].AsInt);
		}

		[Fact]
		public void ManagedBagStepsBackToThePrepareViewAndTheBattleTakesItAsKept()
		{
			OpenMap();
			// NPC partner here, so the final army check reads dungeon 1's npc list rather than the
			// friend list.
			Choose(1, "NPC(Clone)");
			const string Bag = "UI Root/PreparePanel(Clone)/BagSelectItemContainer(Clone)";
			// The team page shows team 1's units; Right gives team 2, whose Rollo and hero swap places
			// in position mode; back gives the prepare view on team 2.
			const string Team = "UI Root/TeamPanel(Clone)/TeamManage";
			// ButtonTeamManage opens the team page; storage ID 1 in cell 1/1 shows the page starts
			// on team 1.
			GameRun.Run("send " + Prepare + " ButtonTeamManage", "wait 3");
			Assert.Equal(1, GameObject.Find(Team + "/TeamGrid/1/1/Unit").GetComponent<UnitIcon>().StorageID);
			GameRun.Run("click " + Team + "/TeamEditorContainer/ButtonRight", "wait 2");
			Assert.Equal(Localization.Get("team") + " 2", TeamPanel.instance.TeamManage.LabelTeam.text);
			// Position mode swaps the two clicked cells of team 2 (cells 0 and 2), Done commits
			// the swap, and Navigation BackButton returns to the prepare view.
			GameRun.Run("send " + Team + " ButtonChangePosition", "click " + Team + "/TeamGrid/2/0/Unit", "click " + Team + "/TeamGrid/2/2/Unit",
				"send " + Team + " ButtonChangePositionDone", "send Navigation BackButton", "wait 3");
			Assert.Equal(Localization.Get("team") + " 2", PreparePanel.instance.Prepare.LabelTeam.text);

			// ManageBag opens the bag picker; the asserts below expect set 1's Slot list to be
			// empty after Done, so the click on Grid/1 takes that item out of the bag.
			GameRun.Run("send " + Prepare + " ManageBag", "wait 2", "click " + Bag + "/Grid/1", "send " + Bag + " Done", "wait 2");

			Assert.Equal(PreparePanel.PrepareState.Prepare, PreparePanel.instance.CurrentState);
			Assert.True(PreparePanel.instance.Prepare.gameObject.activeInHierarchy);
			// A null instance shows the bag picker was destroyed, not merely hidden.
			Assert.Null(BagSelectItemContainer.instance);
			Assert.Empty(GameManager.instance.UserObj.OItem.Sets["1"].Slot);

			GameRun.Run("send " + Prepare + " Begin", "wait 5");

			// Requested(0, ...) searches the log from its start, so the item/manage call made
			// before Begin is found.
			Assert.True(GameRun.Requested(0, "item/manage -> ok"));
			JSONNode npc = ServerData.Table("dungeon")["1"]["npc"][0];
			// Index 5 carries the unit_id of dungeon 1's first npc because the NPC partner was
			// chosen.
			Assert.Equal(npc["id"].AsInt, BattleManager.instance.playerDataFirstTime["army"][5]["unit_id"].AsInt);
			// The battle carries the bag as kept: nothing.
			Assert.Equal(0, BattleManager.instance.Inventory.Count);
			// and the team as changed: Rollo on team 2's third place.
			Assert.Equal(ServerData.Table("player")["unit"]["o_unit"]["1"]["id"].AsInt, BattleManager.instance.playerDataFirstTime["army"][2]["unit_id"].AsInt);
		}

		[Fact]
		public void GroupIconListsItsUnlockedQuestsWithHardModeLockedAndAQuestOpensThePrepareScreen()
		{
			OpenMap();
			int exceptions = EngineHost.ExceptionCount;

			// BigButtonContainer/1 is the group icon; clicking it switches the quest panel to its
			// QuestSelect stage.
			GameRun.Run("click " + Map + "BigButtonContainer/1", "wait 3");

			QuestController quests = QuestPanel.instance.questController;
			Assert.Equal(QuestPanel.QuestStage.QuestSelect, QuestPanel.instance.currentState);
			JSONArray unlocked = ServerData.Table("player")["dungeon"]["a_unlocked"].AsArray;
			// One row per unlocked dungeon, named by the dungeon ID and labeled with that
			// dungeon's quest_name.
			foreach (JSONNode id in unlocked)
			{
				Assert.Equal(ServerData.Table("dungeon")[id.AsString]["quest_name"].AsString, quests.QuestTable.transform.Find(id.AsString).GetComponent<QuestBarGlobal>().NameLabel.text);
			}
			// The table holds one child more than there are unlocked IDs, so a single extra row
			// sits beside the unlocked ones.
			Assert.Equal(unlocked.Count + 1, quests.QuestTable.transform.childCount);
			Assert.False(quests.BtnHardMode.enabled);

			// Row 1 opens the prepare panel in PartnerSelect, and no partner is tapped here,
			// unlike after Choose.
			GameRun.Run("click UI Root/QuestPanel(Clone)/questController/QuestTable/1", "wait 3");

			Assert.Equal(PreparePanel.PrepareState.PartnerSelect, PreparePanel.instance.CurrentState);
			Assert.Equal(1, GameManager.instance.UserObj.CurrentDungeonID);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void ChapterListOpensTheActsThePlayerReachedAndOneSwitchesTheMap()
		{
			OpenMap();
			const string MapContainer = "UI Root/QuestPanel(Clone)/container/MapContainer";
			JSONNode acts = ServerData.Table("act");
			// ChapterButton toggles the chapter list: the first send opens it and the second
			// closes it again before the battle.
			GameRun.Run("send " + MapContainer + " ChapterButton", "wait 2");
			string chapters = Host.Program.Tree(GameObject.Find(MapContainer + "/Chapter/Grid"));
			// Only reached acts are listed: act 1-1's name appears as an ActName entry, and act
			// 1-2's name is absent before dungeon 2 is won.
			Assert.Contains("ActName \"" + acts["1-1"]["name"].AsString + "\"", chapters);
			Assert.DoesNotContain(acts["1-2"]["name"].AsString, chapters);
			GameRun.Run("send " + MapContainer + " ChapterButton");

			// Dungeon 2, the last of the act's group, won: the way back from the battle opens the map
			// again, with the next chapter's button.
			Choose(2, "NPC(Clone)");
			GameRun.Run("send " + Prepare + " Begin", "wait 5");
			GameRun.AttackUntilTheEnd();
			GameRun.TapThroughTheResult();
			// The eight-second wait comes before NextChapterButton is clicked on the map shown
			// again after the result.
			GameRun.Run("wait 8", "click " + Map + "NextChapterButton", "wait 3");

			Assert.Equal("map_1-2", GameManager.instance.UserObj.CurrentMapName);
			Transform dungeons = GameObject.Find(MapContainer + "/Scroll View/map_1-2(Clone)/SmallButtonContainer").transform;
			// The next chapter's map starts at dungeon 3 as its first icon, and that icon's
			// NextIcon is shown.
			Assert.Equal("3", dungeons.GetChild(0).name);
			Assert.True(dungeons.GetChild(0).Find("NextIcon").gameObject.activeSelf);
			Assert.True(GameObject.Find(MapContainer + "/Scroll View/map_1-2(Clone)/BigButtonContainer/2").activeInHierarchy);

			GameRun.Run("send " + MapContainer + " ChapterButton", "wait 2");
			Assert.Contains("ActName \"" + acts["1-2"]["name"].AsString + "\"", Host.Program.Tree(GameObject.Find(MapContainer + "/Chapter/Grid")));
			// The ActBar chosen by the #1 suffix leads back to act 1-1, so the map switches to
			// map_1-1 and the chapter list closes.
			GameRun.Run("click " + MapContainer + "/Chapter/Grid/ActBar(Clone)#1", "wait 3");

			Assert.Equal("map_1-1", GameManager.instance.UserObj.CurrentMapName);
			Assert.False(QuestPanel.instance.mapController.Chapter.gameObject.activeSelf);
			Assert.NotNull(GameObject.Find(Map + "BigButtonContainer/1"));
		}

		[Fact]
		public void UnitQuestFromTheUnitsInfoIsEnteredAndItsWinClearsTheQuestsStep()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Unit", "wait 3", "click UI Root/UnitPanel(Clone)/UnitController/UnitGrid/1", "wait 3",
				"send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonDoQuest", "wait 4");
			JSONNode quest = ServerData.Table("player")["unit"]["o_quest"]["1"];
			// The user object's current step for unit quest 1 must match o_quest 1's current in
			// the player table before the battle.
			Assert.Equal(quest["current"].AsInt, GameManager.instance.UserObj.OUnit.Quests["1"].Current);

			GameRun.Run("click UI Root/VortexPanel(Clone)/vortexQuestContainer/QuestTable/QuestBarGlobal(Clone)", "wait 3");
			// With the Guest partner, the army entry's name comes from the player's a_random list
			// rather than a_friend.
			GameRun.BeginWith("Guest(Clone)");

			Assert.Equal("tier_enter_id", BattleManager.instance.DungeonEnterKey);
			Assert.Equal(ServerData.Table("player")["friend"]["a_random"][0]["nick"].AsString, BattleManager.instance.playerDataFirstTime["army"][5]["name"].AsString);
			GameRun.AttackUntilTheEnd();

			Assert.True(GameRun.Requested(0, "dungeon/tier_win/ -> ok"));
			// A win sends dungeon/tier_win/, moves the quest's Current one step on and resets
			// CurrentTier to 0; a starting current of 3 becomes 4.
			Assert.Equal(quest["current"].AsInt + 1, GameManager.instance.UserObj.OUnit.Quests["1"].Current);
			Assert.Equal(0, GameManager.instance.UserObj.OUnit.Quests["1"].CurrentTier);
			Assert.NotNull(UnitQuestClearPanel.instance);

			// The guest's answer shows the step cleared over the battle; its tap goes on, back to
			// the vortex.
			GameRun.Run("click ResultPanelBackground", "wait 1", "send ResultPanel/GuestAdd ButtonNo", "wait 5");
			// The clear panel shows over the battle, so the scene stays Battle until the panel's
			// Hide leads back to Main on the vortex page.
			Assert.Equal("Battle", Application.loadedLevelName);
			GameRun.Run("send UI Root/UnitQuestClearPanel(Clone) Hide", "wait 5");
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Equal(Navigation.GamePage.Vortex, Navigation.instance.Current);
		}

		[Fact]
		public void BeginWithoutTheDungeonsAPOpensTheAPWarningAndEntersNoBattle()
		{
			OpenMap();
			Choose(2, "NPC(Clone)");
			// AP is set one below dungeon 2's cost, so the check fails by a single point; a cost
			// of 5 leaves 4.
			GameManager.instance.UserObj.Ap.Current = GameManager.instance.DungeonData.get(2).AP - 1;
			// Log count saved after the prepare steps, so the dungeon/enter check looks only at
			// requests from Begin on.
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send " + Prepare + " Begin", "wait 2");

			Assert.NotNull(GameObject.Find("UI Root/ApWarningPanel(Clone)"));
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.False(GameRun.Requested(requests, "dungeon/enter"));
			Assert.True(PreparePanel.instance.Prepare.BeginButton.isEnabled);
		}

		[Fact]
		public void UnitStoryPageShowsTheUnitsStoryFromTheServersTexts()
		{
			GameRun.NewPlayerToHome("Tester");
			int exceptions = EngineHost.ExceptionCount;

			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Unit", "wait 3", "click UI Root/UnitPanel(Clone)/UnitController/UnitGrid/1", "wait 3",
				"send UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController OnClickButtonStory", "wait 3");

			UnitStoryPanel story = GameObject.Find("UI Root/UnitAndCharacterInfoPanel(Clone)/unitInfoController/UnitStoryPanel(Clone)").GetComponent<UnitStoryPanel>();
			// The expected text is the lang.csv line keyed data_unit_story_1 with its key and
			// comma cut off; if no line has that key, line is null and Substring throws.
			string line = Array.Find(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data", "lang.csv")), l => l.StartsWith("data_unit_story_1,"));
			Assert.Equal(line.Substring("data_unit_story_1,".Length), story.TextBox.text);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}

		[Fact]
		public void MapsKomaPageShowsARegularAndAnEventKomaEachOnItsOwnSlot()
		{
			OpenMap();
			int exceptions = EngineHost.ExceptionCount;

			GameRun.Run("send UI Root/QuestPanel(Clone)/container/MapContainer RenderKoma", "wait 3");

			JSONNode player = ServerData.Table("player");
			// unlock_koma and unlock_event_koma are comma lists, and their lengths count unlocked
			// koma, so "1,2,3" gives 3.
			int regular = player["unlock_koma"].AsString.Split(',').Length;
			int events = player["unlock_event_koma"].AsString.Split(',').Length;
			Transform grid = GameObject.Find("UI Root/QuestPanel(Clone)/container/MapContainer/KomaContainer/KomaPanel(Clone)").transform.GetChild(0);
			// The grid holds MaxKoma regular slots followed by MaxEventKoma event slots; with 3
			// unlocked regular koma, child 2 is the last GalleryThumb and child 3 the first
			// GalleryUnknown, and the last unlocked event thumb sits at MaxKoma + events - 1.
			Assert.Equal(GameManager.instance.GameData.MaxKoma + GameManager.instance.GameData.MaxEventKoma, grid.childCount);
			Assert.Equal("GalleryThumb(Clone)", grid.GetChild(regular - 1).name);
			Assert.Equal("GalleryUnknown(Clone)", grid.GetChild(regular).name);
			Assert.Equal("GalleryThumb(Clone)", grid.GetChild(GameManager.instance.GameData.MaxKoma + events - 1).name);
			Assert.Equal(exceptions, EngineHost.ExceptionCount);
		}
	}
}
