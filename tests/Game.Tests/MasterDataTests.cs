/*
 * Loads the master tables through ServerData.Load, which returns a GameManager with its structs
 * filled. The tests check lookups and derived values: dungeon entries by quest mode, group ranges,
 * evolution chains and material totals, stat growth, skill texts, item and job bonuses, event
 * partners and act chains. Each test loads afresh. The Item test ignores the returned manager
 * because Item is built from JSON alone, so its enhance bonus must come from what Load sets up.
 */
using System;
using GlobalEnum;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The master tables of the game-server stand-in's data (stubs/GameServer/data), parsed into the
	// structs GameManager._initDB and InitLoad build, and the rules those structs and their callers
	// hold.
	public class MasterDataTests
	{

		[Fact]
		public void DungeonStructGet_InHardModeTakesTheGroupsHardEntryWithTheHardPartners()
		{
			GameManager gm = ServerData.Load();
			// The quest mode set on the manager decides which of the group's entries get returns.
			gm.QuestMode = QuestMode.HARD;

			DungeonData hard = gm.DungeonData.get(1);
			Assert.Equal(6, hard.AP);
			Assert.Equal(1, hard.DungeonGroupID);
			Assert.Equal(20, hard.NPC[0].Level);

			// Passing true as the second argument returns the entry with AP 3 and NPC level 5,
			// even though the mode is HARD.
			DungeonData forced = gm.DungeonData.get(1, true);
			Assert.Equal(3, forced.AP);
			Assert.Equal(5, forced.NPC[0].Level);

			// An unknown dungeon ID throws UnityException rather than returning null.
			Assert.Throws<UnityException>(() => gm.DungeonData.get(99));
		}

		[Fact]
		public void DungeonGroup_LeavesOutThePlaceholderRows()
		{
			DungeonGroupData group = ServerData.Load().DungeonGroupData.get(1);
			// Row 4 is absent from the group's map, and the group's first and last dungeon IDs
			// span only 1 to 2.
			Assert.False(group.DungeonData.ContainsKey("4"));
			Assert.Equal(1, group.firstDungeonID);
			Assert.Equal(2, group.lastDungeonID);
		}

		[Fact]
		public void Family_GivesTheEvolutionOfAUnit()
		{
			GameManager gm = ServerData.Load();
			Assert.Equal(1, gm.FamilyData.getID("ROLLO"));
			Assert.Equal(1, gm.UnitData.get(2).Family.FirstForm.ID);
			Assert.Equal(2, gm.UnitData.get(1).EvolveTo);
			// The last form does not evolve.
			Assert.Null(gm.UnitData.get(2).EvolveTo);
		}

		[Fact]
		public void TotalEvoMaterial_AddsUpTheMaterialsNamingTheSameUnit()
		{
			GameManager gm = ServerData.Load();
			UnitData rolloKing = gm.UnitData.get(2);
			// Unit 4 appears twice among the evolve materials, so its total is 2, and unit 3
			// appears once, so its total is 1.
			Assert.Equal(2, rolloKing.TotalEvoMaterial[4]);
			Assert.Equal(1, rolloKing.TotalEvoMaterial[3]);
			// A unit with no evolve material holds null, not an empty collection.
			Assert.Null(gm.UnitData.get(1).EvolveMaterial);

			JobData swordman = gm.JobData.get(2);
			Assert.Equal(2, swordman.TotalEvoMaterial[4]);
			Assert.Equal(MaterialType.UNIT, swordman.Unlock[0].Type);
			Assert.Equal("Enhancer", ((UnitData)swordman.Unlock[0].Data).Name);
		}

		[Fact]
		public void StatCal_GrowsFromTheBaseToTheMaxInEqualStepsRoundedDown()
		{
			GameManager gm = ServerData.Load();
			UnitData rollo = gm.UnitData.get(1);
			Assert.Equal(300, rollo.StatCal("hp", 1));
			Assert.Equal(900, rollo.StatCal("hp", 30));
			// Growth is linear over 29 steps from level 1 to 30, using integer division. 600*14/29
			// is 8400/29, which truncates to 289, so level 15 gives 589.
			Assert.Equal(300 + 600 * 14 / 29, rollo.StatCal("hp", 15));

			// A job adds the config's enhance bonus (5% a level): 300 at +2 gives 330.
			JobData novice = gm.JobData.get(1);
			Assert.Equal(330, novice.StatCal("atk", 1, 2));
		}

		[Fact]
		public void ActiveSkillDescription_FillsTheValueAtTheSkillLevel()
		{
			UnitData rollo = ServerData.Load().UnitData.get(1);
			// The default skill level gives 120%, and level 3 gives 140%.
			Assert.Equal("Deals 120% damage to one enemy", rollo.ActiveSkillDescription());
			Assert.Equal("Deals 140% damage to one enemy", rollo.ActiveSkillDescription(3));
			Assert.Equal("None", ServerData.Load().UnitData.get(2).BondUnitSkill.Description);
		}

		[Fact]
		public void ItemStat_AddsTheEnhanceBonusOfTheTownConfig()
		{
			ServerData.Load();
			Item sword = new Item(JSON.Parse("{\"storage_id\":1,\"id\":3,\"name\":\"bronze sword\",\"type\":\"weapon\",\"count\":1,\"enhance_level\":1}"));
			// Enhance level 1 raises the base 50 to 55, and level 0 leaves it at 50.
			Assert.Equal(55, sword.Stat);
			Item plain = new Item(JSON.Parse("{\"storage_id\":2,\"id\":3,\"name\":\"bronze sword\",\"type\":\"weapon\",\"count\":1,\"enhance_level\":0}"));
			Assert.Equal(50, plain.Stat);
			Assert.Equal("items_0.unity3d", sword.Data.BundleName);
		}

		[Fact]
		public void Jobs_UnlockCostComesFromTheConfigByRarity()
		{
			GameManager gm = ServerData.Load();
			JobData swordman = gm.JobData.get(2);
			Assert.Equal(5000, swordman.UnlockCost);
			Assert.Equal("Swordwoman", swordman.JobName(Gender.FEMALE));
			Assert.Equal("swordman_female", swordman.GetSpriteName(Gender.FEMALE));
			Assert.Equal(1, swordman.Require[0].ID);
			Assert.Null(gm.JobData.get(1).Require);
		}

		[Fact]
		public void EventGroup_GivesTheNPCPartnersOfAnEvent()
		{
			EventGroupStruct events = ServerData.Load().EventGroupData;
			DungeonData.NPCPartner[] npc = events.getNPC(1, "sp", "102");
			Assert.Equal(3, npc[0].ID);
			Assert.True(npc[0].ForceNPC);
			Assert.False(events.getNPC(1, "sp", "101")[0].ForceNPC);
			Assert.Equal("Weekend Event", events.FindEventName(101));
		}

		[Fact]
		public void Acts_AreKeyedByEpisodeAndChainToTheNext()
		{
			ActStruct acts = ServerData.Load().ActData;
			Assert.Equal("1-2", acts.ByID["1-1"].NextEpisode);
			// The last act has an empty NextEpisode, not null.
			Assert.Equal(string.Empty, acts.ByID["1-2"].NextEpisode);
			Assert.Equal(3, acts.ByID["1-2"].MinDungeonID);
		}
	}
}
