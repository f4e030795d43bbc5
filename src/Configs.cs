/*
 * Turns SimpleJSON nodes into typed game configuration values such as player limits, town upgrade
 * costs and enhance settings, skill-level rates and costs, languages, events, rewards and an item
 * table. Each constructor reads fixed keys from the node it is given and copies the converted
 * values into fields, building dictionaries or arrays where the node holds an object or list. A
 * few members compute values on demand from the parsed fields: promotion time left, fairy refill
 * time, event-adjusted quest AP and whether the three-day event is new. Lookups by skill level or
 * item ID throw UnityException when the key is absent.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

#region Config

#region Loading

public struct ConfigLoading
{
  public int TipCount;
  public List<string> ListUnitBundle;

  public ConfigLoading (JSONNode data)
  {
    TipCount = data ["i_tip_count"].AsInt;
    // The bundle names arrive as one comma-separated string, so "a,b,c" gives three entries; an
    // empty string still gives a list with one empty entry, because Split never returns an empty
    // array.
    ListUnitBundle = new System.Collections.Generic.List<string> (data ["a_unit_bundle"].AsString.Split (new char[]{ ',' }));
  }
}

#endregion

#region User

public struct ConfigUser
{
  public int LimitArenaOrb;
  public int LimitUserLevel;
  public int LimitUnitSlot;
  public int LimitItemSlot;
  public int LimitStarDust;
  public int LimitZeny;
  public int LimitGem;
  public int LimitAP;

  public ConfigUser (JSONNode data)
  {
    LimitArenaOrb = data ["limit_arena_orbb"].AsInt;
    LimitAP = data ["limit_ap"].AsInt;
    LimitUserLevel = data ["limit_user_level"].AsInt;
    LimitUnitSlot = data ["limit_unit_slot"].AsInt;
    LimitItemSlot = data ["limit_item_slot"].AsInt;
    LimitStarDust = data ["limit_stardust"].AsInt;
    LimitZeny = data ["limit_zeny"].AsInt;
    LimitGem = data ["limit_gem"].AsInt;
  }
}

#endregion

#region BalanceStat

public struct BalanceStat
{
  public float HP;
  public float ATK;
  public float DEF;
  public float REC;

  public BalanceStat (float hp, float atk, float def, float rec)
  {
    HP = hp;
    ATK = atk;
    DEF = def;
    REC = rec;
  }

  public BalanceStat (JSONNode data)
  {
    HP = data ["hp"].AsFloat;
    ATK = data ["atk"].AsFloat;
    DEF = data ["def"].AsFloat;
    REC = data ["rec"].AsFloat;
  }
}

#endregion

#region Friend
public struct ConfigFriend
{
  public string[] RelationBonus;

  public ConfigFriend (JSONNode data)
  {
    // The array is sized from the JSON array first, then each element is cast to string by index.
    RelationBonus = new string[data ["relation_bonus"].AsArray.Count];
    for (int i = 0; i < RelationBonus.Length; i++) {
      RelationBonus [i] = (string)data ["relation_bonus"] [i];
    }
  }
}
#endregion

#region Item
public struct ConfigItem
{
  public JSONClass ItemPremium;
  public bool DisableSummonTicket;
  public bool EmblemSystem;
  public Dictionary<string, float> EquipmentRarityBase;

  public ConfigItem (JSONNode data)
  {

    ItemPremium = data ["premium"].AsObject;
    DisableSummonTicket = data ["disable_summon_ticket"].AsBool;

    EquipmentRarityBase = new Dictionary<string, float> ();
    // One float per key of equipment_rarity_base is copied, so the dictionary has exactly the keys
    // present in the JSON object.
    foreach (string key in data["equipment_rarity_base"].AsObject.Keys) {
      EquipmentRarityBase.Add (key, data ["equipment_rarity_base"] [key].AsFloat);
    }
    EmblemSystem = data["emblem_system"].AsBool;
  }
}
#endregion

#region Payment

public struct ConfigPayment
{
  public PaymentPromotion Promotion;
  public string DealType;
  public int DealBase;
  public int DealDay;

  public ConfigPayment (JSONNode data)
  {
    Promotion = new PaymentPromotion (data ["promotion"]);
    DealType = data ["deal_type"].AsString ;
    DealBase = data ["deal_base"].AsInt;
    DealDay = data ["deal_day"].AsInt;

    // A zero deal_base or deal_day is replaced with a default of 10 or 30, so later code never
    // receives zero for either.
    if (DealBase == 0) {
      DealBase = 10;
    }
    if (DealDay == 0) {
      DealDay = 30;
    }
  }
}

public struct PaymentPromotion
{
  public string Name;
  public double Expired;

  public PaymentPromotion (JSONNode data)
  {
    Name = data ["name"].AsString;
    Expired = data ["expired"].AsDouble;
  }

  /// <summary>
  /// Positive while the promotion is running and negative once Utils.Timestamp() passes Expired;
  /// for example Expired 1000 and timestamp 900 give 100.
  /// </summary>
  public double TimeLeft {
    get{ 
      return (Expired - Utils.Timestamp ());
    }
  }
}

#endregion

#region Language

public struct ConfigLanguage
{
  public Language[] Available;

  public ConfigLanguage (JSONNode data)
  {
    // Unlike ConfigFriend, the size comes from the node's Count directly, and each child becomes a
    // Language.
    Available = new Language[data ["a_available"].Count];
    for (int i = 0; i < data ["a_available"].Count; i++) {
      Available [i] = new Language (data ["a_available"] [i]);
    }
  }
}

public struct Language
{
  public string Codename;
  public string LanguageName;

  public Language (JSONNode data)
  {
    Codename = (string)data ["codename"];
    LanguageName = (string)data ["language_name"];
  }
}

#endregion

#region Town

public struct ConfigTown
{
  public UpgradeCost UpgradeCost;
  public int TownHallLimit;
  public JSONClass EquipmentEnhanceConfig;
  public List<int> EquipmentEnhanceBonusStat;
  public int FairyRefillTime;
  public int FairyHarvestLimit;

  public ConfigTown (JSONNode data)
  {
    UpgradeCost = new UpgradeCost (data ["o_upgrade_cost"]);
    TownHallLimit = data ["i_town_hall_limit"].AsInt;

    // Each enhance_item entry is split in two: its stat_bonus goes into EquipmentEnhanceBonusStat,
    // and the rest is kept in EquipmentEnhanceConfig under a 1-based key.
    JSONArray EnhanceItem = data ["enhance_item"].AsArray;
    EquipmentEnhanceConfig = new SimpleJSON.JSONClass ();
    EquipmentEnhanceBonusStat = new List<int>();
    for (int i = 0; i < EnhanceItem.Count; i++) {
      // Only entries that carry stat_bonus add to the bonus list, so a list position matches an
      // entry index only when every earlier entry also had stat_bonus.
      if (EnhanceItem [i].AsObject ["stat_bonus"] != null) {
        EquipmentEnhanceBonusStat.Add(EnhanceItem [i].AsObject ["stat_bonus"].AsInt);
        // This removes stat_bonus from the source JSON object itself, so the object stored below
        // no longer contains it.
        EnhanceItem [i].AsObject.Remove ("stat_bonus");
      }

      if (EnhanceItem [i].AsObject ["material"] != null  && 
        EnhanceItem [i].AsObject ["chance"] != null &&
        EnhanceItem [i].AsObject ["cost"] != null) {
        // Entry i is stored under the key i + 1, so the first entry becomes "1"; entries missing
        // material, chance or cost are skipped and leave a gap in the keys.
        EquipmentEnhanceConfig.AddIfNotExists ((i + 1).ToString (), EnhanceItem [i].AsObject);
      }
    }
    FairyRefillTime = data ["fairy"] ["refill_time"].AsInt;
    FairyHarvestLimit = data ["fairy"] ["limit_harvest"].AsInt;
  }

  public int getRefillTime(int count)
  {
    // Multiplies the harvests still missing by the time per refill; for example limit 5, refill
    // time 600 and count 2 give 1800. A count above the limit gives a negative result.
    return (FairyHarvestLimit - count) * FairyRefillTime;
  }
}

public struct UpgradeCost
{
  public int[] TownHall;
  public int[] Alchemist;
  public int[] BlackSmith;
  public int[] Farm;
  public int[] Forest;
  public int[] River;
  public int[] Mine;

  public UpgradeCost (JSONNode data)
  {
    TownHall = Utils.ParseJSONToIntArray (data ["town_hall"]);
    Alchemist = Utils.ParseJSONToIntArray (data ["alchemist"]);
    BlackSmith = Utils.ParseJSONToIntArray (data ["black_smith"]);
    Farm = Utils.ParseJSONToIntArray (data ["farm"]);
    Forest = Utils.ParseJSONToIntArray (data ["forest"]);
    River = Utils.ParseJSONToIntArray (data ["river"]);
    Mine = Utils.ParseJSONToIntArray (data ["mine"]);
  }
}
#endregion

#region RefillDuration
public struct ConfigRefillDuration
{
  public int Ap;
  public int ArenaOrb;
  public int HouseTreasure;

  public ConfigRefillDuration (JSONNode data)
  {
    this.Ap = data ["i_ap"].AsInt;
    this.ArenaOrb = data ["i_arena_orb"].AsInt;
    HouseTreasure = data ["i_house_treasre"].AsInt;
  }
}
#endregion

#region Job
public struct ConfigJob
{
  public Dictionary<int,int> UnlockCost;
  public Dictionary<int,int> OLevelupSkillCost;
  public Dictionary<int,int> OLevelupSkillRate;
  public Dictionary<int,int> OSkillLevelEffective;

  public ConfigJob (JSONNode data)
  {
    UnlockCost = new Dictionary<int, int> ();
    foreach (string key in data["o_unlock_cost"].AsObject.Keys) {
      // Object keys are parsed with int.Parse, so a non-numeric key throws FormatException and
      // stops construction.
      UnlockCost.Add ((int.Parse(key)), data ["o_unlock_cost"] [key].AsInt);
    }

    OLevelupSkillCost = new Dictionary<int, int> ();
    foreach (string key in data["o_levelup_skill_cost"].AsObject.Keys) {
      OLevelupSkillCost.Add ( int.Parse( key), data ["o_levelup_skill_cost"] [key].AsInt);
    }

    OLevelupSkillRate = new Dictionary<int, int> ();
    foreach (string key in data["o_levelup_skill_rate"].AsObject.Keys) {
      OLevelupSkillRate.Add (int.Parse(key), data ["o_levelup_skill_rate"] [key].AsInt);
    }

    OSkillLevelEffective = new Dictionary<int, int> ();
    foreach (string key in data["o_skill_level_effective"].AsObject.Keys) {
      OSkillLevelEffective.Add (int.Parse(key), data ["o_skill_level_effective"] [key].AsInt);
    }
  }
}
#endregion

#region UnitQuest
public struct ConfigUnitQuest
{
  public int BaseAP;
  public int Tier;
  public int Battle;

  public ConfigUnitQuest (JSONNode data)
  {
    BaseAP = data ["ap"].AsInt;
    Tier = data ["tier"].AsInt;
    Battle = data ["battle"].AsInt;
  }

  public int AP {
    get {
      // This needs GameManager.instance and its event data to be loaded first. With event ID 12
      // the cost is three quarters, rounded up, so BaseAP 10 gives 7.5, which becomes 8.
      if (GameManager.instance.GameData.Event.ThreeDayEventID == 12) {
        return Mathf.CeilToInt (BaseAP * 3f / 4f);
      }
      return BaseAP;
    }
  }
}
#endregion

#region UnitPrice
public struct UnitPrice
{
  public string Rarity;
  public int BasePrice;
  public int ExtraPrice;

  public UnitPrice (string rarity, JSONNode data)
  {
    Rarity = rarity;
    BasePrice = data ["base_price"].AsInt;
    ExtraPrice = data ["extra_price"].AsInt;
  }
}
#endregion

#region UnitLevelupStatUp
public struct UnitLevelupStatUp
{
  public Dictionary<string,UnitStatusUp> Focus;

  public UnitLevelupStatUp (JSONNode data)
  {
    Focus = new Dictionary<string, UnitStatusUp> ();
    // Every key of the node becomes one UnitStatusUp entry holding that key's atk, def, rec and
    // hp.
    foreach (string key in data.AsObject.Keys) {
      Focus.Add (key, new UnitStatusUp (data [key]));
    }
  }
}

public struct UnitStatusUp
{
  public int ATK;
  public int DEF;
  public int REC;
  public int HP;

  public UnitStatusUp (JSONNode data)
  {
    ATK = data ["atk"].AsInt;
    DEF = data ["def"].AsInt;
    REC = data ["rec"].AsInt;
    HP = data ["hp"].AsInt;
  }
}
#endregion

#region UnitLevelupSkillRate
public struct UnitLevelupSkillRate
{
  public Dictionary<string,int> SkillLevel;

  public UnitLevelupSkillRate (JSONNode data)
  {
    SkillLevel = new Dictionary<string, int> ();
    foreach (string key in data.AsObject.Keys) {
      SkillLevel.Add (key, data [key].AsInt);
    }
  }

  /// <summary>
  /// The int overload only converts to a string, so level 3 is looked up as "3".
  /// </summary>
  public int get(int level) {
    return get (level.ToString ());
  }

  public int get (string level)
  {
    if (SkillLevel.ContainsKey (level)) {
      return SkillLevel [level];
    }

    // An unknown level throws instead of returning a default, so callers must pass only levels
    // that exist in the config.
    throw new UnityException ("Cannot find rate for skill level:" + level);
  }
}
#endregion

#region UnitLevelupSkillCost
public struct UnitLevelupSkillCost
{
  public Dictionary<string,int> SkillLevel;

  public UnitLevelupSkillCost (JSONNode data)
  {
    SkillLevel = new Dictionary<string, int> ();
    foreach (string key in data.AsObject.Keys) {
      SkillLevel.Add (key, data [key].AsInt);
    }
  }

  /// <summary>
  /// Converts the level to its string key; the string overload below throws when that key is
  /// absent.
  /// </summary>
  public int get(int level) {
    return get (level.ToString ());
  }
  public int get (string Level)
  {
    if (SkillLevel.ContainsKey (Level)) {
      return SkillLevel [Level];
    }

    throw new UnityException ("Cannot find config cost for skill level:" + Level);
  }
}

public struct UnitRarityLevelupSkillCost
{
  public Dictionary<string,int> Level;

  public UnitRarityLevelupSkillCost (JSONNode data)
  {
    Level = new Dictionary<string, int> ();
    foreach (string key in data.AsObject.Keys) {
      Level.Add (key, data [key].AsInt);
    }
  }
}
#endregion

#region Event

public struct ConfigEvent
{
  public EventData[] EventList;
  public int ThreeDayEventID;
  public string ThreeDayEventExpired;

  public ConfigEvent (JSONNode data)
  {
    // One EventData is made per child of data, so the count includes the child that holds
    // 3_day_event as well.
    EventList = new EventData[data.Count];
    for (int i = 0; i < data.Count; i++) {
      EventList [i] = new EventData (data [i]);
    }
    ThreeDayEventID = data ["3_day_event"] ["id"].AsInt;
    ThreeDayEventExpired = data ["3_day_event"] ["expire"].AsString;
  }

  public bool ThreeDayEventNew{
    get{ 
      // PlayerPrefs.GetInt returns 0 when SeenThreeDayEvent was never saved, so any nonzero event
      // ID reads as new until that ID is stored under the key.
      return !(ThreeDayEventID == PlayerPrefs.GetInt ("SeenThreeDayEvent"));
    }
  }
}

public struct EventData
{
  public EventData (JSONNode data){
  }
}
#endregion





#region reward


public struct MileReward
{
  public int Point;
  public Reward RewardData;

  public MileReward (JSONNode data)
  {
    Point = data ["score"].AsInt;
    RewardData = new Reward (data ["reward"]);
  }
}


public struct DamageContestReward
{
  public string Type;
  public string Damage;
  public string Quest;
  public Reward RewardData;

  public DamageContestReward(JSONNode data) {
    Type = data ["condition"]["type"].AsString;
    Damage = data ["condition"]["damage"].AsString;
    Quest = data ["condition"]["quest"].AsString;
    RewardData = new Reward (data ["reward"]);
  }

  public void SetDetail(UILabel lbl) {
    // The localization key is built from Type, so Type "X" looks up
    // "dmg_contest_reward_X_var_var"; the formatted Damage and the Quest are passed as its two
    // arguments.
    lbl.text = Localization.Get ("dmg_contest_reward_" + Type + "_var_var", Utils.NumberFormat(Damage), Quest);
  }
}
#endregion

#region Arena

public struct ArenaGemExchange
{
  public ArenaGemExchange (JSONNode data)
  {
  }
}

public struct ArenaReward
{
  public int Point;
  public int Rank;
  public Reward RewardData;

  public ArenaReward (JSONNode data)
  {
    Point = data ["point"].AsInt;
    Rank = data ["rank"].AsInt;
    RewardData = new Reward (data ["reward"]);
  }
}

public struct ArenaGemReward
{
  public ArenaGemReward (JSONNode data)
  {
  }
}
#endregion
#endregion
#region DataConfig
/// <summary>
/// Unlike the structs above, this is a class, so copies share one ByID dictionary.
/// </summary>
public class ItemStruct
{
  public Dictionary <string, ItemData> ByID;

  public ItemStruct (JSONNode data)
  {
    ByID = new Dictionary<string, ItemData> ();

    foreach (string key in data.AsObject.Keys) {
      // Items are keyed by the JSON object key as a string, which is why the int overload of get
      // converts before looking up.
      ByID.Add (key, new ItemData (data [key]));
    }
  }

  public ItemData get (int id) {
    return get (id.ToString());
  }

  public ItemData get(string id) {
    if (ByID.ContainsKey (id)) {
      return ByID [id];
    }

    // A missing ID throws rather than returning null, so callers never get a null ItemData from
    // get.
    throw new UnityException ("Cannot find Data Item ID:" + id);
  }

  /// <summary>
  /// Scans every item on each call, in dictionary order, and returns a new list that is empty when
  /// no item has the given type.
  /// </summary>
  public List<ItemData> ByType(GlobalEnum.ItemType type)
  {
    List<ItemData> ret = new List<ItemData>();

    foreach (ItemData itemData in ByID.Values)
    {
      if(itemData.Type == type)
      {
        ret.Add(itemData);
      }
    }
    return ret;
  }
}
#endregion
