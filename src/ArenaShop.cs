/*
 * Builds an arena shop catalogue from a JSON object: each key becomes a dictionary entry whose
 * value is parsed field by field into an ArenaShopData struct. Lookups by int convert the id to
 * the string key and throw a UnityException when the key is absent, so callers must use ids that
 * exist in the loaded data.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ArenaShopStruct
{
    public Dictionary<string, ArenaShopData> ByID;

    public ArenaShopStruct(JSONNode data)
    {
        ByID = new Dictionary<string, ArenaShopData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new ArenaShopData(data[id]));
        }
    }

    public ArenaShopData get(int id)
    {
        return get(id.ToString());
    }

    public ArenaShopData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }

        throw new UnityException("Cannot find Arena Shop ID:" + id);
    }

    public void UpdateQuota(JSONNode data)
    {
    }
}

public struct ArenaShopData
{
    public int ID;
    public string Description;
    public Reward Reward;
    public int Price;
    public int Set;
    public double StartTimestamp;
    public double EndTimestamp;
    public int LimitPerUser;

    public ArenaShopData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Description = (string)data["name"];
        Reward = new Reward(data["reward"]);
        Price = data["price"].AsInt;
        Set = data["set"].AsInt;
        // Start and end arrive as strings and are converted by Utils.StrToTime into double
        // timestamps.
        StartTimestamp = Utils.StrToTime(data["start"].AsString);
        EndTimestamp = Utils.StrToTime(data["end"].AsString);
        LimitPerUser = data["limit_per_user"].AsInt;
    }
}
