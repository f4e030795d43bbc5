/*
 * Reads the game config node into typed sections for events, friends, items, jobs, town, refill,
 * units and arena, plus flags, caps and raw JSON arrays. The experience table is parsed once into
 * a private int array, which only ExpMaxGet and ExpMaxLength read.
 */
using SimpleJSON;

/// <summary>
/// The game config sent with init_load.
/// </summary>
public class GameStruct
{
    public ConfigEvent Event;
    public ConfigFriend Friend;
    public ConfigItem Item;
    public ConfigJob Job;
    public ConfigTown Town;
    public ConfigRefillDuration Refill;
    public ConfigUnit Unit;
    public ConfigArena Arena;
    public JSONArray Ads;
    public JSONArray VIP;
    public JSONArray RedeemCodeList;
    public bool RedeemCodeEnable;
    public bool NoticeEnable;
    public bool DealDiscount;
    public int MaxCG;
    public int MaxEventCG;
    public int MaxKoma;
    public int MaxEventKoma;
    int[] expMax;

    public GameStruct(JSONNode data)
    {
        Event = new ConfigEvent(data["event"]);
        Friend = new ConfigFriend(data["friend"]);
        Item = new ConfigItem(data["item"]);
        Job = new ConfigJob(data["job"]);
        Town = new ConfigTown(data["town"]);
        Refill = new ConfigRefillDuration(data["refill"]);
        Unit = new ConfigUnit(data["unit"]);
        Arena = new ConfigArena(data["arena"]);
        // A missing or non-array entry becomes an empty array, so readers can take Count or index
        // without a null check.
        Ads = data["ads"].AsArray ?? new JSONArray();
        // VIP level n is entry n; level 0 is the player without VIP.
        VIP = data["vip"].AsArray ?? new JSONArray();
        RedeemCodeList = data["redeem_code_list"].AsArray ?? new JSONArray();
        RedeemCodeEnable = data["redeem_code_enable"].AsBool;
        NoticeEnable = data["notice_enable"].AsBool;
        DealDiscount = data["deal_discount"].AsBool;
        MaxCG = data["max_cg"].AsInt;
        MaxEventCG = data["max_event_cg"].AsInt;
        MaxKoma = data["max_koma"].AsInt;
        MaxEventKoma = data["max_event_koma"].AsInt;
        expMax = Utils.ParseJSONToIntArray(data["exp_max"]);
    }

    /// <summary>
    /// The experience total at which a player level ends: level 1 is the first entry.
    /// </summary>
    public int ExpMaxGet(int level)
    {
        // Valid levels run from 1 to ExpMaxLength: level 3 reads entry 2, and level 0 or anything
        // past the table's length throws IndexOutOfRangeException.
        return expMax[level - 1];
    }

    public int ExpMaxLength
    {
        get { return expMax.Length; }
    }
}
