using GlobalEnum;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// A job of the player's character. Most of it comes in a male and a female version: name,
/// picture, height and battle sounds.
/// </summary>
public struct JobData
{
    public int ID;
    public string CodeName;
    public string MName;
    public string FName;
    public int Rarity;
    public int MaxRarity;
    public int LevelMax;
    public int SkillLevelMax;

    // Stats at level 1; the *Max ones are reached at LevelMax.
    public int HP;
    public int ATK;
    public int DEF;
    public int REC;
    Dictionary<string, int> statMax;

    public MaterialData[] Unlock;
    public MaterialData[] UpSkill;
    public RequireData[] Require;

    public Skill ActiveSkill;
    public Skill PassiveSkill;
    public Skill LeaderSkill;

    public int MHeight;
    public int FHeight;
    public SpriteSheet SpriteSheetsMale;
    public SpriteSheet SpriteSheetsFemale;
    public ParticleData Particle;
    public GlobalEnum.AttackPosition atkPosition;
    public string atkSwingClip;
    public string atkHitClip;
    public GlobalEnum.AttackPosition skillPosition;
    public string skillSwingClip;
    public string skillHitClip;
    public string maleDamageClip;
    public string maleDeadClip;
    public string femaleDamageClip;
    public string femaleDeadClip;

    public string CrcMale;
    public string CrcFemale;

    public JobData(JSONNode data)
    {
        ID = data["id"].AsInt;
        CodeName = data["codename"].AsString;
        MName = Localization.Exists("data_job_name_male_" + ID) ? Localization.Get("data_job_name_male_" + ID) : data["m_name"].AsString;
        FName = Localization.Exists("data_job_name_female_" + ID) ? Localization.Get("data_job_name_female_" + ID) : data["f_name"].AsString;
        Rarity = data["rarity"].AsInt;
        MaxRarity = data["max_rarity"].AsInt;
        LevelMax = data["level_max"].AsInt;
        SkillLevelMax = data["skill_level_max"].AsInt;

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

        // A job without unlock materials or requirements keeps null there.
        Unlock = MaterialData.ParseList(data["unlock"]);
        UpSkill = MaterialData.ParseList(data["upskill_material"]) ?? new MaterialData[0];
        if (data["require"].AsArray != null && data["require"].AsArray.Count > 0)
        {
            Require = new RequireData[data["require"].AsArray.Count];
            for (int i = 0; i < Require.Length; i++)
            {
                Require[i] = new RequireData(data["require"][i]);
            }
        }
        else
        {
            Require = null;
        }

        ActiveSkill = new Skill(data["active_skill"], data["active_skill_description"].AsString);
        PassiveSkill = new Skill(data["passive_skill"], data["passive_skill_description"].AsString);
        LeaderSkill = new Skill(data["leader_skill"], data["leader_skill"]["description"].AsString);

        MHeight = data["m_height"].AsInt;
        FHeight = data["f_height"].AsInt;
        SpriteSheetsMale = new SpriteSheet(data["sprite_sheet_male"]);
        SpriteSheetsFemale = new SpriteSheet(data["sprite_sheet_female"]);
        Particle = new ParticleData(data["particle"]);
        atkPosition = GlobalEnum.AttackPositionExtensions.Parse(data["atk_position"].AsString);
        atkSwingClip = data["atk_swing_clip"].AsString;
        atkHitClip = data["atk_hit_clip"].AsString;
        skillPosition = GlobalEnum.AttackPositionExtensions.Parse(data["skill_position"].AsString);
        skillSwingClip = data["skill_swing_clip"].AsString;
        skillHitClip = data["skill_hit_clip"].AsString;
        maleDamageClip = data["male_damage_clip"].AsString;
        maleDeadClip = data["male_dead_clip"].AsString;
        femaleDamageClip = data["female_damage_clip"].AsString;
        femaleDeadClip = data["female_dead_clip"].AsString;

        CrcMale = data["crc_male"].AsString;
        CrcFemale = data["crc_female"].AsString;
    }

    public string JobName(GlobalEnum.Gender gender)
    {
        return gender == GlobalEnum.Gender.MALE ? MName : FName;
    }

    /// <summary>
    /// The picture of the job for a gender, e.g. "novice_male"; a gender of NONE gives "_none".
    /// </summary>
    public string GetSpriteName(GlobalEnum.Gender gender)
    {
        return CodeName + "_" + gender.AsString();
    }

    /// <summary>
    /// Level 1 gives the base value, LevelMax the max value, the levels between grow in equal
    /// steps, rounded down.
    /// </summary>
    public int StatCal(string stat, int level)
    {
        return UnitData.StatCal(stat, level, LevelMax, UnitData.BaseStat(stat, HP, ATK, DEF, REC), statMax);
    }

    /// <summary>
    /// Each enhance level adds the configured percent (GameData.Unit.EnhanceStatUp) of the stat
    /// at that level, rounded down.
    /// </summary>
    public int StatCal(string stat, int level, int enhanceLevel)
    {
        return Mathf.FloorToInt(StatCal(stat, level) * (100f + enhanceLevel * GameManager.instance.GameData.Unit.EnhanceStatUp) / 100f);
    }

    public string ActiveSkillDescription(int skillLevel)
    {
        return ActiveSkill.DescriptionAt(skillLevel);
    }

    /// <summary>
    /// Zeny to unlock the job, set by rarity in the game config.
    /// </summary>
    public int UnlockCost
    {
        get { return GameManager.instance.GameData.Job.UnlockCost[Rarity]; }
    }

    /// <summary>
    /// Units needed to unlock the job, by unit id.
    /// </summary>
    public Dictionary<int, int> TotalEvoMaterial
    {
        get { return UnitData.MaterialTotal(Unlock); }
    }

    public string BundleName
    {
        get
        {
            // Job icons are bundled by 400 ids, as items are.
            return "jobs_" + Mathf.FloorToInt((ID - 1) / 400) + ".unity3d";
        }
    }

    /// <summary>
    /// A job the character must have first: at Level, or mastered (at its LevelMax) when Level
    /// is 0.
    /// </summary>
    public struct RequireData
    {
        public int ID;
        public int Level;

        public RequireData(JSONNode data)
        {
            ID = data["id"].AsInt;
            Level = data["level"].AsInt;
        }
    }
}
