/*
 * Loads unit families from JSON, each with a name, a rarity and an ordered list of unit ids for
 * its evolution line. Lookups go by id, or by name through getID, and FirstForm and EvolveTo read
 * positions in that list.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public struct FamilyStruct
{
    public Dictionary<string, FamilyData> ByID;

    public FamilyStruct(JSONNode data)
    {
        ByID = new Dictionary<string, FamilyData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new FamilyData(data[id]));
        }
    }

    public FamilyData get(int id)
    {
        return get(id.ToString());
    }

    public FamilyData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }
        throw new UnityException("Cannot find family data for " + id);
    }

    public int? getID(string familyName)
    {
        foreach (string s in ByID.Keys)
        {
            // Names match ignoring case and treating spaces as underscores, so "Fire Dragon"
            // matches "fire_dragon"; the first hit in enumeration order wins and no hit gives
            // null.
            if (ByID[s].Name.Replace(" ", "_").ToLower() == familyName.Replace(" ", "_").ToLower())
            {
                return ByID[s].ID;
            }
        }
        return null;
    }
}

public struct FamilyData
{
    public int ID;
    public string Name;
    public int[] Evolution;
    public int Rarity;

    public FamilyData(JSONNode data)
    {
        ID = data["id"].AsInt;
        Name = data["name"];
        Rarity = data["rarity"].AsInt;

        Evolution = new int[data["a_evolution"].AsArray.Count];
        for (int i = 0; i < Evolution.Length; i++)
        {
            Evolution[i] = data["a_evolution"][i].AsInt;
        }
    }

    public UnitData FirstForm
    {
        get{ return GameManager.instance.UnitData.get(Evolution[0]); }
    }

    public int? EvolveTo(int form)
    {
        if (Evolution == null)
        {
            return null;
        }
        else
        {
            // Form is a position in the evolution list: with three entries, form 2 returns the
            // last id and form 3 returns null.
            if (Evolution.Length > form)
            {
                return Evolution[form];
            }
            else
            {
                return null;
            }
        }
    }
}
