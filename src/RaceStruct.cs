/*
 * Keeps each race record of a JSON object under its key and looks one up by id, throwing a
 * UnityException when the id is unknown.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct RaceStruct
{
    public Dictionary<string, RaceData> ByID;

    public RaceStruct(JSONNode data)
    {
        ByID = new Dictionary<string, RaceData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new RaceData(data[id]));
        }
    }

    /// <summary>
    /// The number is looked up as its decimal string, so 7 finds the key "7".
    /// </summary>
    public RaceData get(int id)
    {
        return get(id.ToString());
    }

    public RaceData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }
        throw new UnityException("Cannot find race data for id:" + id);
    }
}
