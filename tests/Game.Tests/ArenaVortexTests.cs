/*
 * The tests drive the game from a new player's home screen with click, send and wait commands
 * passed to GameRun.Run. They then check game state, the server log and the text dump that
 * Host.Program.Tree makes of a panel. Every test starts its own player through OpenArena or
 * OpenVortex, both of which call NewPlayerToHome first. Battles are fought by repeating the attack
 * command until BattleManager reports its request sent. A server log count taken before an action
 * is handed to Requested, so that check covers that action's requests.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The arena and the vortex from the footer: the tournament's time, an arena fight and its finish,
	// the orb refill, the ranking, rewards and exchange pages; the events' quests, the metal gate and
	// the damage contest.
	public class ArenaVortexTests
	{
		/// <summary>
		/// The order matters: the player must first be on the home screen, where the footer's Arena
		/// button is clicked.
		/// </summary>
		static void OpenArena()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Arena", "wait 3");
		}

		[Fact]
		public void ArenaHomeShowsTheTimeLeftInTheTournamentInOneCopy()
		{
			OpenArena();

			Assert.True(ArenaPanel.instance.TournamentEndTime > Utils.DateTimeNow());
			Assert.Equal(DayOfWeek.Monday, ArenaPanel.instance.TournamentEndTime.DayOfWeek);
			// The first check finds the label followed by an opening quote, and the second rules
			// out an empty quoted text, so together they need a non-empty countdown in the dump.
			Assert.Contains("TournamentTimeLabel \"", Host.Program.Tree(ArenaPanel.instance.gameObject));
			Assert.DoesNotContain("TournamentTimeLabel \"\"", Host.Program.Tree(ArenaPanel.instance.gameObject));

			// Clicking Arena again while the panel is open must not stack a second copy; passing
			// true to GetComponentsInChildren counts inactive copies too.
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Arena", "wait 3");
			Assert.Single(GameManager.instance.UIRoot.GetComponentsInChildren<ArenaPanel>(true));
		}

		[Fact]
		public void ArenaFightIsFoughtAndFinishedWithItsPoints()
		{
			OpenArena();
			int point = GameManager.instance.UserObj.Arena.Point;
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
			// The loop ends once the battle has sent its result request, with ten attack turns as
			// a cap so that a battle which never ends fails the asserts instead of hanging.
			for (int turn = 0; turn < 10 && !BattleManager.instance.RequestSent; turn++)
			{
				GameRun.Run("send BattleManager/AttackButton Attack", "wait 8");
			}
			GameRun.Run("click BattleManager/ScreenContainer/WinAnimation(Clone)", "wait 1");

			Assert.True(GameRun.Requested(requests, "arena/prepare_fight/"));
			Assert.True(GameRun.Requested(requests, "arena/finish_fight/ -> ok"));
			Assert.True(ArenaResultContainer.instance.Container.activeInHierarchy);
			Assert.Equal(Localization.Get("win"), ArenaResultContainer.instance.ResultLabel.text);
			// The expected total is the starting point plus win_point from the server's config
			// table, e.g. 100 and 20 give 120; the ResultLabel check above asserts that the fight
			// was won.
			Assert.Equal(point + ServerData.Table("config")["arena"]["win_point"].AsInt, GameManager.instance.UserObj.Arena.Point);

			GameRun.Run("send ArenaResultContainer Close", "wait 5");

			Assert.Equal("Main", Application.loadedLevelName);
			// A new player starts with five orbs and the fight spent one, which gives 4/5 on
			// return.
			Assert.Contains("OrbLabel \"4/5\"", Host.Program.Tree(GameObject.Find("UI Root/ArenaPanel(Clone)")));
			Assert.Equal(Localization.Get("arena"), Navigation.instance.Label.text);
			GameRun.Run("send UI Root/ArenaPanel(Clone) ShowRanking", "wait 2", "send Navigation BackButton", "wait 2");
			Assert.True(ArenaPanel.instance.homeContainer.gameObject.activeSelf);
			// Back from a sub page, the countdown runs again and adds the orb when it is due.
			GameManager.instance.UserObj.ArenaOrb.LastRefillTime = Utils.Timestamp() - GameManager.instance.GameData.Refill.ArenaOrb;
			GameRun.Run("wait 2");
			Assert.Contains("OrbLabel \"5/5\"", Host.Program.Tree(GameObject.Find("UI Root/ArenaPanel(Clone)")));
		}

		// Fights until the orbs are spent, each back to the arena.
		static void SpendOrbs()
		{
			// The loop runs on the orb count rather than a fixed number of fights; each pass is
			// one fight of up to ten attack turns, then a close back to the arena.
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

			// With no orbs the Fight send must not start a battle: the level stays Main, no
			// prepare_fight request goes out, and the warning panel opens instead.
			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 1");

			Assert.Equal("Main", Application.loadedLevelName);
			Assert.False(GameRun.Requested(requests, "arena/prepare_fight/"));
			GameObject warning = GameObject.Find("UI Root/ArenaOrbWarningPanel(Clone)");
			Assert.NotNull(warning);
			// HaveLabel shows the mushroom count as x and a number, x1 for the one mushroom a new
			// player holds, as the mushroom test checks.
			Assert.Equal("x1", warning.GetComponent<ArenaWarningPanel>().HaveLabel.text);

			GameRun.Run("send UI Root/ArenaOrbWarningPanel(Clone) UseGem", "wait 1");

			// UseGem buys shop item 4, and the checks below expect it to cost 10 gems, fill the
			// orbs and close the warning panel.
			Assert.True(GameRun.Requested(requests, "shop/buy/4 -> ok"));
			Assert.Equal(gems - 10, GameManager.instance.UserObj.Money.Gem);
			Assert.Equal(GameManager.instance.UserObj.ArenaOrb.Max, GameManager.instance.UserObj.ArenaOrb.Current);
			Assert.Null(GameObject.Find("UI Root/ArenaOrbWarningPanel(Clone)"));
			Assert.Contains("OrbLabel \"5/5\"", Host.Program.Tree(GameObject.Find("UI Root/ArenaPanel(Clone)")));
		}

		[Fact]
		public void TheMushroomRefillsTheOrbsOnceAndThenIsMissing()
		{
			OpenArena();
			// The mushroom's item ID is read from the premium item table, so the test follows
			// whatever ID the game data gives.
			int mushroom = GameManager.instance.GameData.Item.ItemPremium["arena_mushroom"].AsInt;
			Assert.Equal(1, GameManager.instance.UserObj.OItem.CountByID(mushroom));

			SpendOrbs();
			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 1", "send UI Root/ArenaOrbWarningPanel(Clone) UseMushroom", "wait 1");

			// Assert.Contains on the log list needs one whole entry, method, path and result, not
			// a part of one.
			Assert.Contains("POST arena/use_mushroom -> ok", GameRun.Server.Log);
			Assert.Equal(0, GameManager.instance.UserObj.OItem.CountByID(mushroom));
			Assert.Equal(GameManager.instance.UserObj.ArenaOrb.Max, GameManager.instance.UserObj.ArenaOrb.Current);

			SpendOrbs();
			GameRun.Run("send UI Root/ArenaPanel(Clone)/Container/HomeContainer Fight", "wait 1");

			ArenaWarningPanel warning = GameObject.Find("UI Root/ArenaOrbWarningPanel(Clone)").GetComponent<ArenaWarningPanel>();
			// Once the only mushroom is used, the warning panel shows x0 and its mushroom button
			// is disabled.
			Assert.Equal("x0", warning.HaveLabel.text);
			Assert.False(warning.UseMushroomButton.isEnabled);
		}

		[Fact]
		public void RankingRewardsAndExchangePagesShowAndGoBackToTheArenaAndAnExchangeHitsItsLimit()
		{
			OpenArena();
			int requests = GameRun.Server.Log.Count;
			const string panel = "UI Root/ArenaPanel(Clone)";

			GameRun.Run("send " + panel + " ShowRanking", "wait 2");

			// The ranking opens on the friend tournament list, which is the request expected
			// first.
			Assert.True(GameRun.Requested(requests, "arena/ranking/tournament/friend -> ok"));
			Assert.True(ArenaPanel.instance.rankingContainer.Grid.transform.childCount > 0);

			// Switching the player type to world and then the ranking type to MMR gives the two
			// requests, tournament/world and mmr/world.
			GameRun.Run("send " + panel + "/Container/rankingContainer PlayerTypeWorld", "wait 2", "send " + panel + "/Container/rankingContainer RankingTypeMMR", "wait 2");

			Assert.True(GameRun.Requested(requests, "arena/ranking/tournament/world -> ok"));
			Assert.True(GameRun.Requested(requests, "arena/ranking/mmr/world -> ok"));
			// The world MMR list holds one row per entry of the server's people table plus one
			// more, e.g. 3 people give 4 rows.
			Assert.Equal(ServerData.Table("people").Count + 1, ArenaPanel.instance.rankingContainer.Grid.transform.childCount);

			GameRun.Run("send Navigation BackButton", "wait 2");
			Assert.True(ArenaPanel.instance.homeContainer.gameObject.activeSelf);
			Assert.False(ArenaPanel.instance.rankingContainer.gameObject.activeSelf);

			GameRun.Run("send " + panel + " ShowReward", "wait 2");

			ConfigArena config = GameManager.instance.GameData.Arena;
			// There is one row per point reward and one per rank reward, e.g. 3 and 5 give 8 rows.
			Assert.Equal(config.PointReward.Length + config.RankReward.Length, ArenaPanel.instance.rewardGrid.transform.childCount);
			ArenaRewardRow first = ArenaPanel.instance.rewardGrid.transform.GetChild(0).GetComponent<ArenaRewardRow>();
			ArenaRewardRow second = ArenaPanel.instance.rewardGrid.transform.GetChild(1).GetComponent<ArenaRewardRow>();
			Assert.True(first.ArenaIcon.activeSelf);
			// Only the first row's check is shown; activeInHierarchy also counts the row's
			// parents, which must be active.
			Assert.True(first.Check.activeInHierarchy);
			Assert.False(second.Check.activeInHierarchy);
			// The second row's label is its point value, a space and the localized pts, e.g. 500
			// and pts give "500 pts".
			Assert.Equal(config.PointReward[1].Point + " " + Localization.Get("pts"), second.PointLabel.text);

			GameRun.Run("send Navigation BackButton", "wait 2", "send " + panel + " ShowExchange", "wait 2");
			Assert.False(ArenaPanel.instance.rewardContainer.activeSelf);
			Assert.Equal(GameManager.instance.ArenaShopData.ByID.Count, ArenaPanel.instance.exchangeGrid.transform.childCount);
			int units = GameManager.instance.UserObj.OUnit.Units.Count;
			// The row addressed by #2 is bought twice: the first buy adds one unit, and the second
			// hits the exchange limit, adding nothing and showing a message.
			string golem = panel + "/Container/exchangeContainer/exchangeGrid/ArenaExchangeRow(Clone)#2";

			GameRun.Run("click " + golem, "wait 1");

			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			// An empty message box text means the first buy raised no message.
			Assert.Equal(string.Empty, MessageBoxPanel.instance.Message.text);

			GameRun.Run("click " + golem, "wait 1");

			Assert.Equal(units + 1, GameManager.instance.UserObj.OUnit.Units.Count);
			Assert.NotEqual(string.Empty, MessageBoxPanel.instance.Message.text);

			// Closing the message and going back twice leaves the arena, so ArenaPanel.instance is
			// null and the home panel is back.
			GameRun.Run("send MessageBoxPanel Close", "send Navigation BackButton", "wait 2", "send Navigation BackButton", "wait 3");
			Assert.Null(ArenaPanel.instance);
			Assert.NotNull(HomePanel.instance);
		}

		/// <summary>
		/// Both paths end in a slash so that a bar or row name can be appended.
		/// </summary>
		const string VortexTable = "UI Root/VortexPanel(Clone)/vortexContainer/Table/";
		const string QuestTable = "UI Root/VortexPanel(Clone)/vortexQuestContainer/QuestTable/";

		static void OpenVortex()
		{
			GameRun.NewPlayerToHome("Tester");
			GameRun.Run("click HeaderFooterPanel/MenuBar/Container/Vortex", "wait 3");
		}

		// A quest bar through the prepare screen (a partner) into its battle, attacked until it ends.
		static void FightFromBar(string bar, string partner = "NPC(Clone)")
		{
			// One Run call opens the bar, picks the partner in the prepare panel's grid and
			// begins; NPC(Clone) is the default partner and the damage contest passes
			// Friend(Clone).
			GameRun.Run("click " + QuestTable + bar, "wait 3",
				"send UI Root/PreparePanel(Clone)/Partner/grid/" + partner + " Click", "wait 2",
				"send UI Root/PreparePanel(Clone)/Prepare Begin", "wait 5");
			Assert.Equal("Battle", Application.loadedLevelName);
			for (int turn = 0; turn < 10 && !BattleManager.instance.RequestSent; turn++)
			{
				GameRun.Run("send BattleManager/AttackButton Attack", "wait 8");
			}
		}

		[Fact]
		public void EventQuestIsEnteredFromItsBarFoughtAndRecorded()
		{
			OpenVortex();
			int requests = GameRun.Server.Log.Count;

			// Row #2 opens the event named by data_event_name_102, and the name check confirms
			// that list before the fight.
			GameRun.Run("click " + VortexTable + "vortexItemPrototype(Clone)#2", "wait 3");
			Assert.Contains("NameLabel \"" + Localization.Get("data_event_name_102") + "\"", Host.Program.Tree(GameObject.Find(QuestTable)));
			FightFromBar("QuestBarGlobal(Clone)#1");

			Assert.True(GameRun.Requested(requests, "event/enter/"));
			Assert.True(GameRun.Requested(requests, "event/win/ -> ok"));
			// The zeny label must read Zeny + followed by the money the battle collected, e.g. 50
			// gives "Zeny +50".
			Assert.Equal("Zeny +" + BattleManager.instance.CurrentMoney, ResultPanel.instance.ZenyLabel.text);

			GameRun.Run("click ResultPanelBackground", "wait 5", "click HeaderFooterPanel/MenuBar/Container/Vortex", "wait 3");

			// Reopening the vortex reloads its data, whose complete array must now hold event 102.
			Assert.True(VortexPanel.instance.vortexContainer.Data["complete"].AsArray.Contain("102"));
			Assert.False(Navigation.instance.Container.activeSelf);
		}

		[Fact]
		public void SpecialEventListsItsQuestsAndOneIsWon()
		{
			OpenVortex();
			int requests = GameRun.Server.Log.Count;

			GameRun.Run("click " + VortexTable + "EventSPBanner(Clone)", "wait 3");

			// Quest bars of the special event are named by number, so finding "2" means the list
			// holds at least two.
			Assert.NotNull(GameObject.Find(QuestTable + "2"));
			Assert.Contains(ServerData.Table("player")["event_sp"]["score"].AsString, VortexPanel.instance.vortexQuestContainer.SpecialEvent.Score.text);

			FightFromBar("1");

			Assert.True(GameRun.Requested(requests, "event_sp/enter/"));
			Assert.True(GameRun.Requested(requests, "event_sp/win/ -> ok"));
			// The win answers the quest's event points, which the result shows and the score gains.
			int points = ServerData.Table("event_list")["special_event"]["dungeon"]["data"]["1"]["event_point"].AsInt;
			// The result shows the quest's event_point with a plus sign, e.g. 30 shows "+30".
			Assert.Equal("+" + points, SpecialEventResultPanel.instance.EventPoint.GetComponentInChildren<UILabel>().text);

			GameRun.Run("click ResultPanelBackground", "wait 5", "click " + VortexTable + "EventSPBanner(Clone)", "wait 3");

			// The label_quest_clear sprite on bar 1 marks the quest as cleared after the win.
			Assert.Equal("label_quest_clear", GameObject.Find(QuestTable + "1").GetComponent<QuestBarGlobal>().StatusImage.spriteName);
			// The new score is the player table's starting score plus the quest's points, e.g. 100
			// and 30 give 130; Contains allows other text around the number.
			Assert.Contains((ServerData.Table("player")["event_sp"]["score"].AsInt + points).ToString(), VortexPanel.instance.vortexQuestContainer.SpecialEvent.Score.text);
		}

		[Fact]
		public void SpecialEventsCutscenePlaysBeforeItsQuestAndIsRecorded()
		{
			OpenVortex();
			// Quest 2 has cutscene 5, so Begin leaves the level at Main and opens a plot panel
			// instead of a battle.
			GameRun.Run("click " + VortexTable + "EventSPBanner(Clone)", "wait 3",
				"click " + QuestTable + "2", "wait 3",
				"send UI Root/PreparePanel(Clone)/Partner/grid/NPC(Clone) Click", "wait 2",
				"send UI Root/PreparePanel(Clone)/Prepare Begin", "wait 3");

			Assert.Equal("Main", Application.loadedLevelName);
			Assert.Contains("POST event_sp/get_cutscene/5 -> ok", GameRun.Server.Log);
			// The plot panel is clicked one line at a time, with five clicks as a cap, until the
			// panel is gone.
			for (int line = 0; line < 5 && PlotPanel.instance != null; line++)
			{
				GameRun.Run("click UI Root/PlotPanel(Clone)", "wait 1");
			}

			// Finishing the plot must report cutscene 5 and add it to the player's completed
			// cutscene list.
			Assert.Contains("POST event_sp/complete_cutscene/5 -> ok", GameRun.Server.Log);
			Assert.Contains(5, GameManager.instance.UserObj.CompleteCutsceneEvent);
		}

		[Fact]
		public void LunarRowOpensItsListAndTheMetalGateOpensWithAKey()
		{
			OpenVortex();

			GameRun.Run("click " + VortexTable + "vortexItemPrototype(Clone)#3", "wait 3");

			// Row #3 is the lunar event, and lastEventType records which kind of event list was
			// opened.
			Assert.Equal("lunar_event", GameManager.instance.lastEventType);
			Assert.Contains("NameLabel \"" + Localization.Get("data_event_name_201") + "\"", Host.Program.Tree(GameObject.Find(QuestTable)));

			// NavBackButton returns to the event list, and row #4 asks for a confirmation that
			// YesButton answers to open the metal gate.
			GameRun.Run("send UI Root/VortexPanel(Clone) NavBackButton", "wait 2", "click " + VortexTable + "vortexItemPrototype(Clone)#4", "wait 1", "click MessageBoxPanel/YesButton", "wait 3");

			Assert.Contains("POST event/open_metal_gate -> ok", GameRun.Server.Log);
			// A key count of zero after opening means the gate took the player's key.
			Assert.Equal(0, GameManager.instance.UserObj.OItem.CountByID(GameManager.instance.GameData.Item.ItemPremium["metal_key"].AsInt));
			Assert.Contains("NameLabel \"" + Localization.Get("data_event_name_901") + "\"", Host.Program.Tree(GameObject.Find(QuestTable)));
		}

		[Fact]
		public void DamageContestShowsItsPagesAndItsQuestRecordsTheDamage()
		{
			OpenVortex();
			int requests = GameRun.Server.Log.Count;
			const string contest = "UI Root/VortexPanel(Clone)/vortexQuestContainer/DamageContest";

			GameRun.Run("click " + VortexTable + "vortexItemPrototype(Clone)#1", "wait 3");
			// Row #1 is the damage contest, and the panel's state switches to DamageContestHome
			// with quest bar 1 listed.
			Assert.Equal(VortexPanel.VortexState.DamageContestHome, VortexPanel.instance.currentState);
			Assert.NotNull(GameObject.Find(QuestTable + "1"));

			DamageContestController controller = VortexPanel.instance.vortexQuestContainer.DamageContest;
			GameRun.Run("send " + contest + " ButtonDetailClick", "wait 2");
			// The detail page replaces the home container rather than showing over it.
			Assert.True(controller.detailContainer.activeSelf);
			Assert.False(controller.homeContainer.activeSelf);

			GameRun.Run("send " + contest + " ButtonRewardClick", "wait 2");
			// There is one reward row per entry of the server's dmg_contest reward list.
			Assert.Equal(ServerData.Table("event_list")["dmg_contest"]["reward"].Count, controller.rewardGrid.transform.childCount);
			GameRun.Run("send " + contest + " ButtonRankingClick", "wait 2");
			Assert.True(GameRun.Requested(requests, "damage_contest/ranking/ -> ok"));

			// The test backs out of the contest's pages before fighting, and this quest is fought
			// with the Friend partner.
			GameRun.Run("send UI Root/VortexPanel(Clone) NavBackButton", "wait 2");
			FightFromBar("1", "Friend(Clone)");

			Assert.True(GameRun.Requested(requests, "damage_contest/enter/"));
			Assert.True(GameRun.Requested(requests, "damage_contest/win/ -> ok"));
			int total = BattleManager.instance.TotalDamageToBoss;
			Assert.True(total > 0);
			// The total damage to the boss must be positive and at least MaxDamageToBoss.
			Assert.True(BattleManager.instance.MaxDamageToBoss <= total);

			GameRun.Run("click ResultPanelBackground", "wait 5", "click " + VortexTable + "vortexItemPrototype(Clone)#1", "wait 3");

			// The bar's detail shows the total in n0 format, with group separators of the current
			// culture, e.g. 12345 as 12,345 in English.
			Assert.Contains(total.ToString("n0"), GameObject.Find(QuestTable + "1").GetComponent<QuestBarGlobal>().DetailLabel.text);
		}
	}
}
