/*
 * Parses boss definitions from a JSON object keyed by id into BossData structs held in a
 * dictionary. Each boss reads its element, height and shadow through the GlobalEnum parsers,
 * builds Skill objects for its skills, and keeps a reshaped JSON bundle of skill data plus an
 * optional minion object. RefData resolves the boss's base unit through GameManager on each read.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public struct BossStruct
{
    public Dictionary<string, BossData> ByID;

    public BossStruct(JSONNode data)
    {
        ByID = new Dictionary<string, BossData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new BossData(data[id]));
        }
    }

    public BossData get(int id)
    {
        // Indexes the dictionary directly, so an unknown id raises KeyNotFoundException rather
        // than the UnityException used by the other lookups.
        return ByID[id.ToString()];
    }
}

public struct BossData
{
    public int ID;
    public int RefID;
    public GlobalEnum.Element Element;
    public Skill ActiveSkill;
    public Skill PassiveSkill;
    public JSONClass SkillJSON;
    public GlobalEnum.UnitHeight Height;
    public GlobalEnum.UnitShadow Shadow;
    public float Size;
    public int Position;
    public JSONClass Minion;

    public BossData(JSONNode data)
    {
        ID = data["id"].AsInt;
        RefID = data["ref_id"].AsInt;
        Element = GlobalEnum.ElementExtensions.Parse((string)data["element"]);
        // A skill node equal to the quoted text null means the boss has no such skill, and the
        // field stays null.
        if (data["active_skill"] == "\"null\"")
        {
            ActiveSkill = null;
        }
        else
        {
            ActiveSkill = new Skill(data["active_skill"], data["active_skill_description"].AsString);
        }
        if (data["passive_skill"] == "\"null\"")
        {
            PassiveSkill = null;
        }
        else
        {
            PassiveSkill = new Skill(data["passive_skill"], data["passive_skill_description"].AsString);
        }
        // The active entry takes only the effect list when active_skill is an object and an empty
        // array otherwise, while passive keeps the whole node only when it is an array.
        SkillJSON = new JSONClass()
        {
            { "active", ((JSONNode)data["active_skill"].AsObject == null) ? new JSONArray() : data["active_skill"]["effect"] },
            { "active_particle", data["active_skill"]["particle"] },
            { "active_count", data["active_skill"]["count"] },
            { "active_cutscene", data["active_skill"]["cutscene"] },
            { "passive", ((JSONNode)data["passive_skill"].AsArray == null) ? new JSONArray() : data["passive_skill"] }
        };
        Height = GlobalEnum.UnitHeightExtensions.Parse((string)data["height"]);
        Shadow = GlobalEnum.UnitShadowExtensions.Parse((string)data["shadow"]);
        Size = data["size"].AsFloat;
        Position = data["position"].AsInt;

        if (data["minion"] == "\"null\"")
        {
            Minion = null;
        }
        else
        {
            Minion = data["minion"].AsObject;
        }
    }

    public UnitData RefData
    {
        get { return GameManager.instance.UnitData.get(RefID); }
    }
}
