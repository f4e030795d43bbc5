/*
 * Loads free gift definitions from a JSON object keyed by id; each entry keeps its id, two name
 * strings and its raw data object, and a lookup by an absent id throws a UnityException.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class FreeGiftStruct
{
    public Dictionary<string, FreeGiftData> ByID;

    public FreeGiftStruct(JSONNode data)
    {
        ByID = new Dictionary<string, FreeGiftData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new FreeGiftData(data[id]));
        }
    }

    public FreeGiftData get(int id)
    {
        return get(id.ToString());
    }

    public FreeGiftData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }

        throw new UnityException("Cannot find Free Gift ID:" + id);
    }
}
public struct FreeGiftData
{
    public int ID;
    public string Name;
    public string NameDouble;
    public JSONClass Data;

    public FreeGiftData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = data["name"].AsString;
        NameDouble = data["name_double"].AsString;
        // The data node is kept as raw JSON for callers to read.
        Data = data["data"].AsObject;
    }
}
