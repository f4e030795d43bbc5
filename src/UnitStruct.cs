/*
 * Builds the unit template table from a JSON object keyed by id and looks templates up by that id;
 * int and long ids become their decimal string first, so 42 finds key "42".
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct UnitStruct
{
    public Dictionary<string, UnitData> ByID;

    public UnitStruct(JSONNode data)
    {
        ByID = new Dictionary<string, UnitData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new UnitData(data[id]));
        }
    }

    public UnitData this[int id]
    {
        get { return get(id); }
    }

    public UnitData get(int id)
    {
        return get(id.ToString());
    }

    public UnitData get(long id)
    {
        return get(id.ToString());
    }

    public UnitData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }
        // An unknown id throws instead of returning null, so callers never get an empty template.
        throw new UnityException("Cannot find unit data for id:" + id);
    }
}
