/*
 * Builds one unit template from its JSON node: identity, level 1 and max stats, evolve and skill
 * materials, unit quests, skills and battle presentation, all read once in the constructor.
 * StatCal interpolates a stat between the base fields and the private statMax table; its static
 * overloads take the numbers as arguments, so other stat sets can reuse the same growth. Family,
 * evolution and bond properties look up GameManager.instance on every access, so they need the
 * game data loaded. MaterialTotal and BondUnit read only data this struct already holds, plus
 * those lookups.
 */
using GlobalEnum;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct UnitData
{
    public int ID;
    public string Name;
    public string NickName;
    public string CodeName;
    public GlobalEnum.UnitType Type;
    public GlobalEnum.Element Element;
    public GlobalEnum.Gender Gender;
    public int Rarity;
    public int Cost;
    public int LevelMax;
    public int SkillLevelMax;
    public bool SkillNeedQuest;
    public string Focus;
    public int FamilyID;
    public int EvolveCost;
    public int Pearl;

    // Stats at level 1; the *Max ones are reached at LevelMax.
    public int HP;
    public int ATK;
    public int DEF;
    public int REC;
    /// <summary>
    /// Keyed by the lowercase names "hp", "atk", "def" and "rec". It is set only in the
    /// constructor, so StatCal needs a UnitData built from JSON.
    /// </summary>
    Dictionary<string, int> statMax;

    public MaterialData[] EvolveMaterial;
    public MaterialData[] UpskillMaterial;
    public QuestData[] Quest;

    public Skill ActiveSkill;
    public Skill PassiveSkill;
    public Skill LeaderSkill;
    public Skill BondUnitSkill;
    public Skill BondWeaponSkill;
    public JSONClass SkillJSON;

    public int Height;
    public string Shadow;
    public float SpriteSize;
    public SpriteSheet SpriteSheets;
    public ParticleData Particle;
    public GlobalEnum.AttackPosition atkPosition;
    public string atkSwingClip;
    public string atkHitClip;
    public GlobalEnum.AttackPosition skillPosition;
    public string skillSwingClip;
    public string skillHitClip;
    public string damageClip;
    public string deadClip;

    public string Crc;
    public string CrcBig;

    public UnitData(JSONNode data)
    {
        ID = data["id"].AsInt;
        // Uses the localized text under "data_unit_name_" plus the id when that key exists.
        // Otherwise it falls back to the raw JSON name.
        Name = Localization.Exists("data_unit_name_" + ID) ? Localization.Get("data_unit_name_" + ID) : data["name"].AsString;
        NickName = data["nickname"].AsString;
        CodeName = data["codename"].AsString;
        Type = GlobalEnum.UnitTypeExtensions.Parse(data["type"].AsString);
        Element = GlobalEnum.ElementExtensions.Parse(data["element"].AsString);
        Gender = GlobalEnum.GenderExtensions.Parse(data["gender"].AsString);
        Rarity = data["rarity"].AsInt;
        Cost = data["cost"].AsInt;
        LevelMax = data["level_max"].AsInt;
        SkillLevelMax = data["skill_level_max"].AsInt;
        SkillNeedQuest = data["skill_need_quest"].AsBool;
        Focus = data["focus"].AsString;
        FamilyID = data["family_id"].AsInt;
        EvolveCost = data["evolve_cost"].AsInt;
        Pearl = data["pearl"].AsInt;

        HP = data["hp"].AsInt;
        ATK = data["atk"].AsInt;
        DEF = data["def"].AsInt;
        REC = data["rec"].AsInt;
        statMax = new Dictionary<string, int>()
        {
            { "hp", data["hp_max"].AsInt },
            { "atk", data["atk_max"].AsInt },
            { "def", data["def_max"].AsInt },
            { "rec", data["rec_max"].AsInt }
        };

        // No material means the unit does not evolve (EvolveMaterial stays null).
        EvolveMaterial = MaterialData.ParseList(data["evolve_material"]);
        // Unlike EvolveMaterial, this falls back to an empty array, so callers can loop over it
        // without a null check.
        UpskillMaterial = MaterialData.ParseList(data["upskill_material"]) ?? new MaterialData[0];

        // A missing or non-array "quest" gives a zero-length array, so Quest is never null after
        // construction.
        Quest = new QuestData[data["quest"].AsArray == null ? 0 : data["quest"].AsArray.Count];
        for (int i = 0; i < Quest.Length; i++)
        {
            Quest[i] = new QuestData(data["quest"][i]);
        }

        // Active and passive descriptions come from sibling keys. The leader and bond descriptions
        // sit inside their own objects.
        ActiveSkill = new Skill(data["active_skill"], data["active_skill_description"].AsString);
        PassiveSkill = new Skill(data["passive_skill"], data["passive_skill_description"].AsString);
        LeaderSkill = new Skill(data["leader_skill"], data["leader_skill"]["description"].AsString);
        BondUnitSkill = new Skill(data["bond_unit"], data["bond_unit"]["description"].AsString);
        BondWeaponSkill = new Skill(data["bond_weapon"], data["bond_weapon"]["description"].AsString);
        // Same layout as BossData.SkillJSON, with the bonds; a missing bond is an empty object.
        SkillJSON = new JSONClass()
        {
            { "active", data["active_skill"]["effect"].AsArray ?? new JSONArray() },
            { "active_particle", data["active_skill"]["particle"] },
            { "active_count", data["active_skill"]["count"] },
            { "active_cutscene", data["active_skill"]["cutscene"] },
            { "passive", data["passive_skill"].AsArray ?? new JSONArray() },
            { "leader", data["leader_skill"]["effect"].AsArray ?? new JSONArray() },
            { "bond_unit", data["bond_unit"].AsObject ?? new JSONClass() },
            { "bond_weapon", data["bond_weapon"].AsObject ?? new JSONClass() }
        };

        Height = data["height"].AsInt;
        Shadow = data["shadow"].AsString;
        SpriteSize = data["sprite_size"].AsFloat;
        SpriteSheets = new SpriteSheet(data["sprite_sheet"]);
        Particle = new ParticleData(data["particle"]);
        atkPosition = GlobalEnum.AttackPositionExtensions.Parse(data["atk_position"].AsString);
        atkSwingClip = data["atk_swing_clip"].AsString;
        atkHitClip = data["atk_hit_clip"].AsString;
        skillPosition = GlobalEnum.AttackPositionExtensions.Parse(data["skill_position"].AsString);
        skillSwingClip = data["skill_swing_clip"].AsString;
        skillHitClip = data["skill_hit_clip"].AsString;
        damageClip = data["damage_clip"].AsString;
        deadClip = data["dead_clip"].AsString;

        Crc = data["crc"].AsString;
        // "0" marks a unit without a big picture.
        CrcBig = string.IsNullOrEmpty(data["crc_big"].AsString) ? "0" : data["crc_big"].AsString;
    }

    /// <summary>
    /// The stat ("hp", "atk", "def" or "rec") at a level: level 1 gives the base value, LevelMax
    /// the max value, and the levels between grow in equal steps, rounded down.
    /// </summary>
    public int StatCal(string stat, int level)
    {
        // An unknown stat name throws in BaseStat before statMax is read.
        return StatCal(stat, level, LevelMax, BaseStat(stat, HP, ATK, DEF, REC), statMax);
    }

    /// <summary>
    /// The same growth for a job's stats (JobData.StatCal).
    /// </summary>
    public static int StatCal(string stat, int level, int levelMax, int baseStat, Dictionary<string, int> statMax)
    {
        // When levelMax is 1 or missing, the division below would be by zero or negative, so the
        // base value is returned for every level.
        if (levelMax <= 1)
        {
            return baseStat;
        }
        // Example: base 100, max 500, levelMax 51, level 26 gives 100 + floor(400 × 25 / 50) =
        // 300. Level 1 gives the base and level 51 the max. The float cast keeps the fraction
        // until FloorToInt.
        return baseStat + Mathf.FloorToInt((statMax[stat] - baseStat) * (float)(level - 1) / (levelMax - 1));
    }

    public static int BaseStat(string stat, int hp, int atk, int def, int rec)
    {
        switch (stat)
        {
            case "hp":
                return hp;
            case "atk":
                return atk;
            case "def":
                return def;
            case "rec":
                return rec;
            default:
                // Callers must pass one of the four lowercase keys; anything else, including "HP",
                // throws.
                throw new UnityException("Unknown stat:" + stat);
        }
    }

    public string ActiveSkillDescription()
    {
        // With no level given, the description is the one at skill level 1.
        return ActiveSkillDescription(1);
    }

    public string ActiveSkillDescription(int skillLevel)
    {
        return ActiveSkill.DescriptionAt(skillLevel);
    }

    public string ElementBorder
    {
        get { return Element.Border(); }
    }

    public string BundleName
    {
        // Integer division groups ids 1 to 400 into units_0.unity3d and 401 to 800 into
        // units_1.unity3d.
        get
        {
            // Unit icons are bundled by 400 ids, as items are.
            return "units_" + Mathf.FloorToInt((ID - 1) / 400) + ".unity3d";
        }
    }

    public FamilyData Family
    {
        get { return GameManager.instance.FamilyData.get(FamilyID); }
    }

    /// <summary>
    /// The unit this one evolves into: the next form of its family, or null for the last form or
    /// a unit without a family.
    /// </summary>
    public int? EvolveTo
    {
        get
        {
            // Family id 0 means the unit has no family, so the family is never looked up.
            if (FamilyID == 0)
            {
                return null;
            }
            // A unit missing from its family's Evolution list gives -1 and returns null. Otherwise
            // the position after its own is passed to Family.EvolveTo.
            int form = System.Array.IndexOf(Family.Evolution, ID);
            if (form < 0)
            {
                return null;
            }
            return Family.EvolveTo(form + 1);
        }
    }

    /// <summary>
    /// Units needed to evolve, by unit id, adding up the materials that name the same unit.
    /// </summary>
    public Dictionary<int, int> TotalEvoMaterial
    {
        get { return MaterialTotal(EvolveMaterial); }
    }

    public static Dictionary<int, int> MaterialTotal(MaterialData[] materials)
    {
        Dictionary<int, int> total = new Dictionary<int, int>();
        if (materials == null)
        {
            return total;
        }
        foreach (MaterialData m in materials)
        {
            // Only unit materials are counted; other material types are skipped.
            if (m.Type != GlobalEnum.MaterialType.UNIT)
            {
                continue;
            }
            // Entries naming the same unit are summed. Unit 12 with counts 1 and 2 gives {12: 3}.
            if (total.ContainsKey(m.ID))
            {
                total[m.ID] += m.Count;
            }
            else
            {
                total.Add(m.ID, m.Count);
            }
        }
        return total;
    }

    /// <summary>
    /// The first form of the family this unit bonds with, or null without a bond.
    /// </summary>
    public UnitData? BondUnit
    {
        get
        {
            // SkillJSON holds an empty object when there is no bond, so the missing "family_id"
            // reads as 0 and fails the check below.
            int familyID = SkillJSON["bond_unit"]["family_id"].AsInt;
            // ByID is keyed by strings, hence the ToString. The check keeps get from being called
            // with an id the family table lacks.
            if (familyID > 0 && GameManager.instance.FamilyData.ByID.ContainsKey(familyID.ToString()))
            {
                return GameManager.instance.FamilyData.get(familyID).FirstForm;
            }
            return null;
        }
    }

    /// <summary>
    /// The weapon this unit bonds with, or null without a bond.
    /// </summary>
    public ItemData BondWeapon
    {
        get
        {
            // As with BondUnit, a missing bond reads as item id 0 and returns null.
            int itemID = SkillJSON["bond_weapon"]["item_id"].AsInt;
            if (itemID > 0 && GameManager.instance.ItemData.ByID.ContainsKey(itemID.ToString()))
            {
                return GameManager.instance.ItemData.get(itemID);
            }
            return null;
        }
    }

    public void SetShadow(UISprite shadow)
    {
        // Defaults to resizing the sprite to its native pixel size.
        SetShadow(shadow, true);
    }

    public void SetShadow(UISprite shadow, bool makePixelPerfect)
    {
        // The sprite name is "shadow_" followed by the unit's Shadow value, so each shadow must
        // exist under that name in the atlas.
        shadow.spriteName = "shadow_" + Shadow;
        if (makePixelPerfect)
        {
            // In NGUI this sets the widget to the sprite's own size, overriding any size set in
            // the layout.
            shadow.MakePixelPerfect();
        }
    }

    /// <summary>
    /// One tier of the unit's own quest: the unit level it needs and its reward.
    /// </summary>
    public struct QuestData
    {
        /// <summary>
        /// The unit level needed to reach this tier.
        /// </summary>
        public int RequireLevel;
        /// <summary>
        /// Kept as raw JSON; this struct does not parse it.
        /// </summary>
        public JSONNode Reward;

        public QuestData(JSONNode data)
        {
            RequireLevel = data["require_level"].AsInt;
            Reward = data["reward"];
        }
    }
}
