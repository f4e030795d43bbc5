/*
 * Loads event groups from JSON, each holding a two-level map of event bars, together with lists of
 * new-moon and full-moon strings from a separate lunar node. EventGroupStruct offers lookups by
 * group id, a search for which group contains a given event id, and a checked path to a bar's NPC
 * partners. EventBarData keeps the raw node alongside parsed fields such as AP cost, drop
 * previews, bonus, partners and restrictions.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct EventGroupStruct
{
    public Dictionary<string, EventGroupData> ByID;
    public List<string> NewMoon;
    public List<string> FullMoon;

    public EventGroupStruct(JSONNode data, JSONNode lunarData)
    {
        ByID = new Dictionary<string, EventGroupData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new EventGroupData(data[id]));
        }

        NewMoon = new List<string>();
        // Both lunar lists keep the strings in their JSON order.
        foreach (JSONNode D in lunarData["new_moon"].AsArray)
        {
            NewMoon.Add(D.AsString);
        }

        FullMoon = new List<string>();
        foreach (JSONNode E in lunarData["full_moon"].AsArray)
        {
            FullMoon.Add((string)E);
        }
    }

    public EventGroupData get(string x)
    {
        if (ByID.ContainsKey(x))
        {
            return ByID[x];
        }

        throw new UnityException("Cannot find event group data for id:" + x);
    }

    public EventGroupData get(int id)
    {
        return get(id.ToString());
    }

    public string FindEventName(int id)
    {
        return FindEventName(id.ToString());
    }

    public string FindEventName(string id)
    {
        string eventName = string.Empty;
        // Scans every group and every key; the result is the name of the last matching group in
        // dictionary enumeration order, or an empty string when no group contains the id.
        foreach (EventGroupData data in ByID.Values)
        {
            foreach (string s in data.Data.Keys)
            {
                if (data.Data[s].ContainsKey(id))
                {
                    eventName = data.Name;
                }
            }
        }
        return eventName;
    }

    public DungeonData.NPCPartner[] getNPC(int groupID, string eventKey, string eventID)
    {
        return getNPC(groupID.ToString(), eventKey, eventID);
    }

    public DungeonData.NPCPartner[] getNPC(string groupID, string eventKey, string eventID)
    {
        // Each level is checked separately so the exception message names whichever of group id,
        // key or event id was missing.
        if (!ByID.ContainsKey(groupID))
        {
            throw new UnityException("Cannot find event group data for id:" + groupID);
        }
        if (!ByID[groupID].Data.ContainsKey(eventKey))
        {
            throw new UnityException("Cannot find event group data for key:" + eventKey);
        }
        if (!ByID[groupID].Data[eventKey].ContainsKey(eventID))
        {
            throw new UnityException("Cannot find event group data for event id:" + eventID);
        }
        return ByID[groupID].Data[eventKey][eventID].NPC;
    }
}

public struct EventGroupData
{
    public int ID;
    public string Name;
    public Dictionary<string, Dictionary<string, EventBarData>> Data;

    public EventGroupData(JSONNode data)
    {
        ID = data["id"].AsInt;
        // Prefers the localized text for the group id, for example key data_event_group_name_5 for
        // id 5, and falls back to the raw name field.
        Name = Localization.Exists("data_event_group_name_" + (string)data["id"]) ? Localization.Get("data_event_group_name_" + (string)data["id"]) : data["name"].AsString;
        Data = new Dictionary<string, Dictionary<string, EventBarData>>();

        // The outer keys select a bar list and the inner keys are event ids, the shape that
        // FindEventName and getNPC walk.
        foreach (string s in data["data"].AsObject.Keys)
        {
            Data.Add(s, new Dictionary<string, EventBarData>());
            foreach (string s2 in data["data"][s].AsObject.Keys)
            {
                Data[s].Add(s2, new EventBarData(data["data"][s][s2]));
            }
        }
    }

    public Dictionary<string, EventBarData> Bar(string x)
    {
        if (Data.ContainsKey(x))
        {
            return Data[x];
        }
        else
        {
            throw new UnityException("Cannot find Bar Data for Event ID:" + x + " in " + Name);
        }
    }

    public Dictionary<string, EventBarData> Bar(int id)
    {
        return Bar(id.ToString());
    }

    public bool CanEnter
    {
        get
        {
            return true;
        }
    }
}

public struct EventBarData
{
    public int BossRefID;
    public string Name;
    public int AP;
    public int BattleCount;
    public JSONClass[] DropShow;
    public JSONClass Bonus;
    public DungeonData.NPCPartner[] NPC;
    public JSONNode Data;
    public JSONClass Restrict;

    public EventBarData(JSONNode data)
    {
        Data = data;
        BossRefID = data["boss_ref_id"].AsInt;
        Name = data["name"];
        AP = data["ap"].AsInt;
        BattleCount = data["battle_count"].AsInt;
        // Each drop_show element is stored as a JSON object, in array order.
        DropShow = new JSONClass[data["drop_show"].AsArray.Count];
        for (int i = 0; i < DropShow.Length; i++)
        {
            DropShow[i] = data["drop_show"][i].AsObject;
        }
        Bonus = data["bonus"].AsObject;
        NPC = new DungeonData.NPCPartner[data["npc"].AsArray.Count];
        for (int i = 0; i < NPC.Length; i++)
        {
            NPC[i] = new DungeonData.NPCPartner(data["npc"][i]);
        }
        // Restrict is never left null: a missing, non-object or empty restrict node becomes a new
        // empty JSONClass, so callers can read it without a null check.
        if (data["restrict"] != null && data["restrict"].AsObject != null && data["restrict"].AsObject.Count > 0)
        {
            Restrict = data["restrict"].AsObject;
        }
        else
        {
            Restrict = new JSONClass();
        }
    }
}
