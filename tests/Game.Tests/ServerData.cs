using System;
using System.IO;
using System.Text.Json.Nodes;
using GlobalEnum;
using SimpleJSON;
using UnityEngine;

namespace Game.Tests
{
	// The game-server stand-in's data files (copied beside the tests as data/), read as the game
	// reads them.
	static class ServerData
	{
		public static JSONNode Table(string name)
		{
			return JSON.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name + ".json")));
		}

		// Runs run with the stand-in's data file NAME.json changed by edit, and puts the file back.
		public static void WithChangedTable(string name, Action<JsonNode> edit, Action run)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "data", name + ".json");
			string original = File.ReadAllText(file);
			try
			{
				JsonNode table = JsonNode.Parse(original);
				edit(table);
				File.WriteAllText(file, table.ToJsonString());
				run();
			}
			finally
			{
				File.WriteAllText(file, original);
			}
		}

		// A GameManager holding every table and the new player, as _initDB and InitLoad leave it.
		// Its object stays inactive so that Awake (push notifications, DontDestroyOnLoad) does not run.
		public static GameManager Load()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("GameManager");
			go.SetActive(false);
			GameManager gm = go.AddComponent<GameManager>();
			GameManager.instance = gm;
			gm.QuestMode = QuestMode.NORMAL;
			gm.ActData = new ActStruct(Table("act"));
			gm.BossData = new BossStruct(Table("boss"));
			gm.FamilyData = new FamilyStruct(Table("family"));
			gm.UnitData = new UnitStruct(Table("unit"));
			gm.ItemData = new ItemStruct(Table("item"));
			gm.JobData = new JobStruct(Table("job"));
			gm.RaceData = new RaceStruct(Table("race"));
			gm.FairyData = new FairyStruct(Table("fairy"));
			gm.FairyGiftData = new FairyGiftStruct(Table("fairygift"));
			gm.DungeonData = new DungeonStruct(Table("dungeon"));
			gm.ShopData = new ShopStruct(Table("shop"));
			gm.PearlShopData = new PearlShopStruct(Table("pearl_shop"));
			gm.DungeonGroupData = new DungeonGroupStruct(Table("dungeon_group"));
			gm.EventGroupData = new EventGroupStruct(Table("event_group"), Table("lunar_event"));
			gm.FreeGiftData = new FreeGiftStruct(Table("freegift"));
			gm.ArenaShopData = new ArenaShopStruct(Table("arena_shop"));
			gm.GameData = new GameStruct(Table("config"));
			gm.UserObj = new User(Table("player"));
			return gm;
		}
	}
}
