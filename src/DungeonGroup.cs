/*
 * Loads act and dungeon group tables from JSON. ActStruct accepts either an array, keyed by
 * position, or an object, keyed by its own keys. Each DungeonGroupData splits its normal and hard
 * dungeon entries into dictionaries keyed by dungeon id, skipping placeholder entries, and records
 * the lowest and highest normal dungeon ids; DungeonStruct reads HardModeData when hard mode is
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct ActStruct
{
    public Dictionary<string, ActData> ByID;

    public ActStruct(JSONNode data)
    {
        ByID = new Dictionary<string, ActData>();

        if (data.AsArray != null)
        {
            // An array of three acts yields keys "0", "1" and "2"; input that is neither an array
            // nor an object leaves ByID empty.
            for (int i = 0; i < data.AsArray.Count; i++)
            {
                ByID.Add(i.ToString(), new ActData(data[i]));
            }
        }
        else if (data.AsObject != null)
        {
            foreach (string id in data.AsObject.Keys)
            {
                ByID.Add(id, new ActData(data[id]));
            }
        }
    }
}

public struct DungeonGroupStruct
{
    public Dictionary<string, DungeonGroupData> ByID;

    public DungeonGroupStruct(JSONNode data)
    {
        ByID = new Dictionary<string, DungeonGroupData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new DungeonGroupData(data[id]));
        }
    }

    public DungeonGroupData get(int id)
    {
        return get(id.ToString());
    }

    public DungeonGroupData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }
        else
        {
            throw new UnityException("Cannot Find DungeonGroupData for id:" + id);
        }
    }
}

public struct DungeonGroupData
{
    public int GroupID;
    public string Background;
    public Dictionary<string, JSONClass> DungeonData;
    public Dictionary<string, JSONClass> HardModeData;
    public int lastDungeonID;
    public int firstDungeonID;

    public DungeonGroupData(JSONNode data)
    {
        GroupID = data["id"].AsInt;
        Background = data["bg"];
        DungeonData = new Dictionary<string, JSONClass>();
        HardModeData = new Dictionary<string, JSONClass>();
        // Starting at the extreme int values lets the first real id replace both; a group with no
        // real entries keeps these values.
        lastDungeonID = int.MinValue;
        firstDungeonID = int.MaxValue;

        foreach (string s in data["data"].AsObject.Keys)
        {
            if (data["data"][s].ToString() == "\"0\"")
            {
                // Do nothing, because there are now sparse id, which is riddled with '0's
            }
            else
            {
                // Writes the localized name back into the input JSON node, so the stored object
                // and any other holder of that node see quest_name.
                data["data"][s]["quest_name"] = Localization.Get("data_dungeon_name_" + s);
                DungeonData.Add(s, data["data"][s].AsObject);
                // Keys must parse as integers; for ids 101, 102 and 105 the bounds end as first
                // 101 and last 105.
                int id = int.Parse(s);
                lastDungeonID = Mathf.Max(lastDungeonID, id);
                firstDungeonID = Mathf.Min(firstDungeonID, id);
            }
        }

        if (data["hard"].AsObject != null)
        {
            foreach (string s in data["hard"].AsObject.Keys)
            {
                if (data["hard"][s].ToString() == "\"0\"")
                {
                    // Do nothing, because there are now sparse id, which is riddled with '0's
                }
                else
                {
                    HardModeData.Add(s, data["hard"][s].AsObject);
                }
            }
        }
    }
}
