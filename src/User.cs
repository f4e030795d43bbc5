using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The logged-in player as "init_load" sends it under "user": account, level and gauges,
/// currencies, the hero, units, items, friends, dungeon and event progress, and what has been seen
/// or unlocked. GameManager.UpdateGameData keeps it current with the same keys.
/// </summary>
public class User
{
	public string UserID;
	public string Name;
	public string Country;
	public string Info;
	public int Level;
	public UserExp Exp;
	public RefillPoint Ap;
	public RefillPoint ArenaOrb;
	public Money Money;
	public int HonorPoint;
	public int VipPoint;
	public int MaxCost;
	public int MaxBattleSpeed;
	public int DealLeft;
	public int FbInviteEventExpired;

	public Character Character;
	public OUnit OUnit;
	public OItem OItem;
	public OFriend OFriend;
	public int ActiveTeamID;
	public int ActiveBagID;

	public Dungeon Dungeon;
	public Events Event;
	public JSONArray EventSPComplete;
	public Arena Arena;
	public int CurrentDungeonID;
	public string CurrentMapName;

	public GlobalEnum.TutorialType tutorialType;
	public JSONNode tutorialSummon;
	public List<int> CompleteCutscene;
	public List<int> CompleteCutsceneEvent;

	public List<string> KomaUnlock;
	public List<string> KomaNew;
	public List<string> EventKomaUnlock;
	public List<string> EventKomaNew;
	public List<string> CGUnlock;
	public List<string> CGNew;
	public List<string> EventCGUnlock;
	public List<string> EventCGNew;
	public JSONArray Emblem;
	public List<string> NewEmblem;

	public JSONClass Mission;
	public DailyBonus DailyBonus;
	public Offer Offer;
	public Gifts Gifts;
	public List<int> WishList;
	public JSONClass ShopBuyCount;
	public bool isSecretShopRefreshed;

	public User(JSONNode data)
	{
		UserID = data["user_id"].AsString;
		Name = data["name"].AsString;
		Country = data["country"].AsString;
		Info = data["info"].AsString;
		Level = data["level"].AsInt;
		Exp = new UserExp(data);
		Ap = new RefillPoint(data["ap"].AsInt, data["ap_max"].AsInt, data["ap_refill_time"].AsDouble,
			() => GameManager.instance.GameData.Refill.Ap);
		ArenaOrb = new RefillPoint(data["arena_orb"].AsInt, data["arena_orb_max"].AsInt, data["arena_orb_refill_time"].AsDouble,
			() => GameManager.instance.GameData.Refill.ArenaOrb);
		Money = new Money(data);
		HonorPoint = data["honor_point"].AsInt;
		VipPoint = data["vip_point"].AsInt;
		MaxCost = data["max_cost"].AsInt;
		// Without a value the battle runs at normal speed only.
		MaxBattleSpeed = Mathf.Max(1, data["max_battle_speed"].AsInt);
		DealLeft = data["deal_left"].AsInt;
		FbInviteEventExpired = data["fb_invite_expired"].AsInt;

		Character = new Character(data["character"]);
		OUnit = new OUnit(data["unit"]);
		OItem = new OItem(data["item"]);
		OFriend = new OFriend(data["friend"]);
		ActiveTeamID = data["unit"]["o_team"]["active_team_id"].AsInt;
		ActiveBagID = data["item"]["active_bag_id"].AsInt;

		Dungeon = new Dungeon(data["dungeon"]);
		Event = new Events(data["event"]);
		EventSPComplete = data["event_sp"]["complete"].AsArray ?? new JSONArray();
		Arena = new Arena(data["arena"]);
		// Until a quest is picked, the current dungeon is the furthest one reached.
		CurrentDungeonID = data["current_dungeon_id"] != null ? data["current_dungeon_id"].AsInt : Dungeon.MaxDungeonID;
		CurrentMapName = data["current_map_name"].AsString;

		tutorialType = GlobalEnum.TutorialTypeExtensions.Parse(data["tutorial_type"].AsString);
		tutorialSummon = data["tutorial_summon"];
		CompleteCutscene = new List<int>();
		UpdateCompleteCutscene(data["a_complete_cutscene"]);
		CompleteCutsceneEvent = new List<int>();
		UpdateCompleteCutsceneEvent(data["a_complete_cutscene_event"]);

		KomaUnlock = Utils.ParseJSONToListString(data["unlock_koma"], ',');
		KomaNew = Utils.ParseJSONToListString(data["new_koma"], ',');
		EventKomaUnlock = Utils.ParseJSONToListString(data["unlock_event_koma"], ',');
		EventKomaNew = Utils.ParseJSONToListString(data["new_event_koma"], ',');
		CGUnlock = Utils.ParseJSONToListString(data["unlock_cg"], ',');
		CGNew = Utils.ParseJSONToListString(data["new_cg"], ',');
		EventCGUnlock = Utils.ParseJSONToListString(data["unlock_event_cg"], ',');
		EventCGNew = Utils.ParseJSONToListString(data["new_event_cg"], ',');
		Emblem = data["emblem"].AsArray ?? new JSONArray();
		NewEmblem = Utils.ParseJSONToListString(data["new_emblem"], ',');

		Mission = data["mission"].AsObject ?? new JSONClass();
		DailyBonus = new DailyBonus(data["daily_bonus"]);
		Offer = new Offer(data["offer"].AsObject, data["offer_db"].AsObject ?? new JSONClass());
		Gifts = new Gifts(data["gift"]);
		WishList = new List<int>(Utils.ParseJSONToIntArray(data["wish_list"]));
		ShopBuyCount = data["shop_buy_count"].AsObject ?? new JSONClass();
		isSecretShopRefreshed = data["is_secret_shop_refreshed"].AsBool;
	}

	public void ChangeName(string name)
	{
		Name = name;
	}

	/// <summary>
	/// Cutscene lists come as arrays of ids; each update replaces the list.
	/// </summary>
	public void UpdateCompleteCutscene(JSONNode data)
	{
		CompleteCutscene = new List<int>(Utils.ParseJSONToIntArray(data));
	}

	public void UpdateCompleteCutsceneEvent(JSONNode data)
	{
		CompleteCutsceneEvent = new List<int>(Utils.ParseJSONToIntArray(data));
	}

	public DungeonData CurrentDungeon { get { return GameManager.instance.DungeonData.get(CurrentDungeonID); } }

	public string LabelMaxCost { get { return MaxCost.ToString(); } }

	/// <summary>
	/// The highest VIP tier whose "vip_point" the player has reached; tier 0 needs none.
	/// </summary>
	public int VIPLevel
	{
		get
		{
			JSONArray tiers = GameManager.instance.GameData.VIP;
			int level = 0;
			for (int i = 0; i < tiers.Count; i++)
			{
				if (VipPoint >= tiers[i]["vip_point"].AsInt)
				{
					level = i;
				}
			}
			return level;
		}
	}

	/// <summary>
	/// The bonus the player's VIP tier gives for a key, as a fraction (0.1 for +10%); 0 when the
	/// tier has none.
	/// </summary>
	public float VIPEffect(string key)
	{
		return GameManager.instance.GameData.VIP[VIPLevel][key].AsFloat;
	}

	/// <summary>
	/// Progress inside the current level: 150 between 100 and 300 gives 0.25.
	/// </summary>
	public void SetExpBar(UIProgressBar bar)
	{
		if (Exp.Max <= Exp.MaxLast)
		{
			bar.value = 1f;
		}
		else
		{
			bar.value = Mathf.Clamp01((float)(Exp.Current - Exp.MaxLast) / (float)(Exp.Max - Exp.MaxLast));
		}
	}

	public void SetExpLabel(UILabel label)
	{
		label.text = Utils.NumberFormat(Exp.Current - Exp.MaxLast) + "/" + Utils.NumberFormat(Exp.Max - Exp.MaxLast);
	}

	/// <summary>
	/// The equipment to save with the teams: the hero's, and each unit's under "unit" by storage
	/// id; storage ids, -1 for an empty slot.
	/// </summary>
	public JSONClass PostEquipment
	{
		get
		{
			JSONClass units = new JSONClass();
			foreach (Unit unit in OUnit.Units.Values)
			{
				units.Add(unit.StorageID.ToString(), new JSONClass() {
					{ "weapon_storage_id", new JSONData(unit.WeaponStorageID) },
					{ "armor_storage_id", new JSONData(unit.ArmorStorageID) }
				});
			}
			return new JSONClass() {
				{ "weapon_storage_id", new JSONData(Character.WeaponStorageID ?? -1) },
				{ "armor_storage_id", new JSONData(Character.ArmorStorageID ?? -1) },
				{ "pet_storage_id", new JSONData(Character.PetStorageID ?? -1) },
				{ "unit", units }
			};
		}
	}

	/// <summary>
	/// The quests that drop a unit, from each dungeon's "drop_check" list, limited to dungeons the
	/// player has unlocked; one name a line, empty when none.
	/// </summary>
	public string SuggestDungeonDropUnit(UnitData unit)
	{
		List<string> names = new List<string>();
		foreach (DungeonGroupData group in GameManager.instance.DungeonGroupData.ByID.Values)
		{
			foreach (string id in group.DungeonData.Keys)
			{
				if (DropsUnit(group.DungeonData[id]["drop_check"], unit.ID) && Dungeon.isUnlock(int.Parse(id)))
				{
					names.Add(GameManager.instance.DungeonData.get(id, true).Name);
				}
			}
		}
		return string.Join("\n", names.ToArray());
	}

	/// <summary>
	/// The events whose shown drops hold a unit, as "event: quest", one a line.
	/// </summary>
	public string SuggestEventDropUnit(UnitData unit)
	{
		List<string> names = new List<string>();
		foreach (EventGroupData group in GameManager.instance.EventGroupData.ByID.Values)
		{
			foreach (Dictionary<string, EventBarData> bars in group.Data.Values)
			{
				foreach (EventBarData bar in bars.Values)
				{
					JSONArray drops = new JSONArray();
					foreach (JSONClass drop in bar.DropShow)
					{
						drops.Add(drop);
					}
					if (DropsUnit(drops, unit.ID))
					{
						names.Add(group.Name + ": " + bar.Name);
					}
				}
			}
		}
		return string.Join("\n", names.ToArray());
	}

	static bool DropsUnit(JSONNode drops, int unitID)
	{
		for (int i = 0; i < drops.Count; i++)
		{
			if (drops[i]["type"].AsString == "unit" && drops[i]["id"].AsInt == unitID)
			{
				return true;
			}
		}
		return false;
	}

	public override string ToString()
	{
		return "User(" + UserID + ", " + Name + ", Lv." + Level + ")";
	}
}
