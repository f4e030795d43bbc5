using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The game config's unit part: enhance bonus, summon price, skill level-up cost and rate, and
/// the unit quests by rarity.
/// </summary>
public struct ConfigUnit
{
    public int EnhanceStatUp;
    public int SummonManyCost;
    public Dictionary<int, int> OLevelupSkillCost;
    public Dictionary<int, int> OLevelupSkillRate;
    public Dictionary<string, ConfigUnitQuest> UnitQuest;
    JSONNode unitQuestData;

    public ConfigUnit(JSONNode data)
    {
        EnhanceStatUp = data["enhance_stat_up"].AsInt;
        SummonManyCost = data["summon_many_cost"].AsInt;

        // Keys are skill levels and must parse as integers, as in ConfigJob.
        OLevelupSkillCost = new Dictionary<int, int>();
        foreach (string key in data["o_levelup_skill_cost"].AsObject.Keys)
        {
            OLevelupSkillCost.Add(int.Parse(key), data["o_levelup_skill_cost"][key].AsInt);
        }
        OLevelupSkillRate = new Dictionary<int, int>();
        foreach (string key in data["o_levelup_skill_rate"].AsObject.Keys)
        {
            OLevelupSkillRate.Add(int.Parse(key), data["o_levelup_skill_rate"][key].AsInt);
        }

        unitQuestData = data["unit_quest"];
        UnitQuest = new Dictionary<string, ConfigUnitQuest>();
        foreach (string rarity in data["unit_quest"].AsObject.Keys)
        {
            UnitQuest.Add(rarity, new ConfigUnitQuest(data["unit_quest"][rarity]));
        }
    }

    /// <summary>
    /// The team restrictions of a unit's quest, set by the unit's rarity; an empty object when
    /// there are none.
    /// </summary>
    public JSONClass GetUnitQuestRestrict(string unitID)
    {
        string rarity = GameManager.instance.UnitData.get(unitID).Rarity.ToString();
        JSONClass restrict = unitQuestData[rarity]["restrict"].AsObject;
        if (restrict == null)
        {
            return new JSONClass();
        }
        return restrict;
    }
}
