/*
 * Each test loads the server's tables and its new player into a GameManager through
 * ServerData.Load and checks what the player's classes derive from that data: currency counts,
 * team cost, team places, unit stats and sorting, bag slots, equipment, job updates and crafting.
 * Load runs first in every test, even where its result is not kept, because it resets the engine
 * host and installs a fresh GameManager.instance, so no test sees another test's changes. A few
 * tests then change the loaded state, through a field, an unequip, UpdateGameData or a hand-built
 * Town, and check what follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlobalEnum;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The new player of the game-server stand-in (stubs/GameServer/data/player.json) read into User
	// as InitLoad does, and the rules the player's classes hold, seen through the first commit's
	// callers (Profile's OUnit, ItemSet, the GlobalEnum extensions, GameManager's updates).
	public class PlayerDataTests
	{

		/// <summary>
		/// Wraps one key/value pair in the array form that UpdateGameData reads, so a test can send
		/// a single section such as "character" without a full server reply.
		/// </summary>
		static JSONNode Update(string key, JSONNode value)
		{
			return new JSONArray() { new JSONClass() { { "key", key }, { "value", value } } };
		}

		[Fact]
		public void CurrencyCountReadsThePlayersStardustAndZeny()
		{
			ServerData.Load();

			Assert.Equal(1250, Currency.STARDUST.Count());
			Assert.Equal(5000, Currency.ZENY.Count());
		}

		[Fact]
		public void TeamCostAddsTheUnitsCostsAndChecksTheUsersMaxCost()
		{
			GameManager gm = ServerData.Load();
			OUnit units = gm.UserObj.OUnit;

			// Team 1 holds Rollo (3), Golem (9) and Rollo King (6); the hero costs nothing.
			Assert.Equal(18, units.CostOfTeam(1));
			Assert.Equal("18", units.CurrentTeam.LabelCost);
			Assert.False(units.HasOverCostTeam);

			// HasOverCostTeam is read again after the cap is lowered, so it is worked out from
			// MaxCost on each read: 18 against a cap of 17 is over cost.
			gm.UserObj.MaxCost = 17;
			Assert.True(units.HasOverCostTeam);
		}

		[Fact]
		public void TeamSlotsKeepTheirEmptyPlacesAndTheHero()
		{
			GameManager gm = ServerData.Load();
			OUnit units = gm.UserObj.OUnit;

			// getTeamUnits gives seven places, and place 0 is null even though CharacterPosition
			// is 0: the hero's place holds no Unit, and places 1 to 3 hold storage IDs 1, 2 and 3.
			Unit[] team = units.getTeamUnits(1);
			Assert.Equal(7, team.Length);
			Assert.Null(team[0]);
			Assert.Equal(new[] { 1, 2, 3 }, team.Skip(1).Take(3).Select(u => u.StorageID).ToArray());
			Assert.Equal(0, units.CurrentTeam.CharacterPosition);
			// The hero leads team 1, so the leader skill is the current job's.
			Assert.Equal(gm.JobData.get(2).LeaderSkill.Description, units.CurrentTeam.LeaderSkill);

			// UnitsMounted lists the storage IDs that stand in a team; storage ID 4 is in none, so
			// mountedToTeam(4) is false.
			Assert.Equal(new List<int> { 1, 2, 3 }, units.UnitsMounted);
			Assert.True(units.mountedToTeam(3));
			Assert.False(units.mountedToTeam(4));
		}

		[Fact]
		public void UnitStatsAtLevelAddTheEnhanceBonus()
		{
			GameManager gm = ServerData.Load();
			Unit rollo = gm.UserObj.OUnit.Unit(1);

			// +2 with a 5% step: the level 12 stat times 110%, rounded down.
			int atk = Mathf.FloorToInt(gm.UnitData.get(1).StatCal("atk", 12) * 110f / 100f);
			Assert.Equal(atk, rollo.ATK);
			Assert.Equal("ATK: " + atk, rollo.LabelATK);
			// StatDiff from (level 12, +2) to (level 13, +3) equals the stat at 13/+3 minus the
			// unit's current HP, so the current HP is the 12/+2 value.
			Assert.Equal(rollo.StatCal("hp", 13, 3) - rollo.HP, rollo.StatDiff("hp", 12, 2, 13, 3));
			Assert.False(rollo.LevelMax);

			List<Unit> byLevel = gm.UserObj.OUnit.SortBy(UnitSort.LEVEL);
			// Storage IDs in level order, as the player file's levels sort them.
			Assert.Equal(new[] { 5, 1, 2, 3, 8, 4, 6, 7 }, byLevel.Select(u => u.StorageID).ToArray());
		}

		[Fact]
		public void BagSlotTakesTheOwnedCountUpToTheItemsMaxEquip()
		{
			ServerData.Load();

			// Potions are held in two stacks, 5 and 2; a bag slot holds at most 3.
			Assert.Equal(7, new UsableSlot(1).CountByID);
			Assert.Equal(3, new UsableSlot(1).Count);
			Assert.Equal(0, new UsableSlot(2).Count);
		}

		[Fact]
		public void EquippedListStartsWithTheHerosWeaponAndArmor()
		{
			GameManager gm = ServerData.Load();

			// The hero wears storage IDs 3 (weapon) and 4 (armor); unequipping the weapon takes 3
			// out of the list and keeps 4.
			Assert.Equal(new List<int> { 3, 4 }, gm.UserObj.OUnit.EquipedList);

			gm.UserObj.Character.UnEquip(ItemType.WEAPON);
			Assert.Equal(new List<int> { 4 }, gm.UserObj.OUnit.EquipedList);
		}

		[Fact]
		public void CharacterUpdateReplacesTheJobsAndTheCurrentJob()
		{
			GameManager gm = ServerData.Load();
			Assert.Equal(8, gm.UserObj.Character.CurrentJob.Level);
			Assert.Equal("swordman_male", gm.UserObj.Character.CodeName);

			// The update's job map holds only job 1, and afterwards job 2 is gone from Jobs, so
			// the map replaces the old one rather than merging with it; CodeName follows the new
			// current job.
			gm.UpdateGameData(Update("character", new JSONClass() {
				{ "job_id", new JSONData(1) },
				{ "job", JSON.Parse("{\"1\":{\"id\":1,\"level\":10,\"exp\":900,\"exp_max\":900,\"last_exp_max\":800,\"status\":\"unlocked\"}}") }
			}), "test");

			Character hero = gm.UserObj.Character;
			Assert.Equal(1, hero.CurrentJobID);
			Assert.Equal(10, hero.CurrentJob.Level);
			Assert.True(hero.ReachLevelMax);
			Assert.Equal("novice_male", hero.CodeName);
			Assert.False(hero.Jobs.ContainsKey(2));
		}

		[Fact]
		public void CraftNeedsEnoughOfEveryGivenItem()
		{
			GameManager gm = ServerData.Load();
			// The two formulas differ only in how many of item 2 they take, 12 or 13; one passes
			// and the other fails, which holds only if the player owns exactly 12.
			gm.TownObj = new Town(JSON.Parse("{\"town_hall\":{\"level\":1},\"a_formula\":[" +
				"{\"id\":1,\"cost\":10,\"get\":{\"type\":\"item\",\"id\":3,\"count\":1},\"give\":[{\"type\":\"item\",\"id\":2,\"count\":12}]}," +
				"{\"id\":2,\"cost\":10,\"get\":{\"type\":\"item\",\"id\":3,\"count\":1},\"give\":[{\"type\":\"item\",\"id\":2,\"count\":13}]}]}"));

			Assert.True(gm.CanCraft(1));
			Assert.False(gm.CanCraft(2));
		}
	}
}
