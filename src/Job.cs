using UnityEngine;
using SimpleJSON;

/// <summary>
/// The character's progress in one job; the job's template comes from the job table by ID.
/// </summary>
public class Job
{
	public int ID;
	public int Level;
	public int Exp;
	public int ExpMax;
	public int LastExpMax;
	public int EnhanceLevel;
	public int SkillLevel;
	public GlobalEnum.JobStatus Status;

	public Job(JSONNode data)
	{
		ID = data["id"].AsInt;
		Level = data["level"].AsInt;
		Exp = data["exp"].AsInt;
		ExpMax = data["exp_max"].AsInt;
		LastExpMax = data["last_exp_max"].AsInt;
		EnhanceLevel = data["enhance_level"].AsInt;
		SkillLevel = data["skill_level"].AsInt;
		Status = GlobalEnum.JobStatusExtensions.Parse(data["status"].AsString);
	}

	public JobData Data { get { return GameManager.instance.JobData.get(ID); } }

	// Lets a job record stand where its template is asked for.
	public static implicit operator JobData(Job job)
	{
		return job.Data;
	}

	/// <summary>
	/// The job name follows the player's gender, as the job icons show it.
	/// </summary>
	public string Name { get { return Data.JobName(GameManager.instance.UserObj.Character.Gender); } }

	public int HP { get { return StatCal("hp", Level); } }
	public int ATK { get { return StatCal("atk", Level); } }
	public int DEF { get { return StatCal("def", Level); } }
	public int REC { get { return StatCal("rec", Level); } }

	public int StatCal(string stat, int level)
	{
		return Data.StatCal(stat, level, EnhanceLevel);
	}

	public int StatDiff(string stat, int level, int enhance, int newLevel, int newEnhance)
	{
		return Data.StatCal(stat, newLevel, newEnhance) - Data.StatCal(stat, level, enhance);
	}

	public string LabelLevel { get { return Localization.Get("lv") + Level.ToString() + "/" + Data.LevelMax.ToString(); } }
	public string LabelHP { get { return "HP: " + HP.ToString(); } }
	public string LabelATK { get { return "ATK: " + ATK.ToString(); } }
	public string LabelDEF { get { return "DEF: " + DEF.ToString(); } }
	public string LabelREC { get { return "REC: " + REC.ToString(); } }
	public string LabelSkillLevel { get { return Localization.Get("lv") + SkillLevel.ToString(); } }
	public string LabelSkillLevelNext { get { return Localization.Get("lv") + (SkillLevel + 1).ToString(); } }

	public void SetJobLevel(UILabel levelLabel, UILabel skillLevelLabel)
	{
		levelLabel.text = Localization.Get("lv") + string.Format("{0}/{1}", Level, Data.LevelMax);
		skillLevelLabel.text = LabelSkillLevel;
	}

	/// <summary>
	/// Shows progress inside the current level, as units do; a job at its level cap shows a full
	/// bar and "max".
	/// </summary>
	public void SetJobExp(UIProgressBar bar, UILabel label)
	{
		SetJobExpBar(bar);
		if (IsLevelMax)
		{
			label.text = Localization.Get("max");
		}
		else
		{
			label.text = (Exp - LastExpMax).ToString() + "/" + (ExpMax - LastExpMax).ToString();
		}
	}

	public void SetJobExpBar(UIProgressBar bar)
	{
		if (IsLevelMax)
		{
			bar.value = 1f;
		}
		else
		{
			bar.value = (float)(Exp - LastExpMax) / (float)(ExpMax - LastExpMax);
		}
	}

	bool IsLevelMax { get { return Level >= Data.LevelMax || ExpMax <= LastExpMax; } }

	public void SetSkill(UILabel label)
	{
		label.text = Data.ActiveSkillDescription(SkillLevel);
	}
}
