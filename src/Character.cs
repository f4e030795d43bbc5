using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GlobalEnum;

/// <summary>
/// The player's own hero: gender, race, the current job and the record of every job, and the
/// hero's equipment by storage id. Other players' heroes are built from gender, race and job only.
/// </summary>
public class Character
{
	public GlobalEnum.Gender Gender;
	public int CurrentRaceID;
	public int CurrentJobID;
	public int? WeaponStorageID;
	public int? ArmorStorageID;
	public int? PetStorageID;
	public int[] Races;
	public Dictionary<string, int> ClassEnhanceLevel;
	public Dictionary<int, Job> Jobs;

	public Character(GlobalEnum.Gender gender, int raceID, int jobID)
	{
		Gender = gender;
		CurrentRaceID = raceID;
		CurrentJobID = jobID;
		Races = new int[] { raceID };
		ClassEnhanceLevel = new Dictionary<string, int>();
		Jobs = new Dictionary<int, Job>();
	}

	public Character(JSONNode data)
	{
		Gender = GlobalEnum.GenderExtensions.Parse(data["gender"].AsString);
		CurrentRaceID = data["race_id"].AsInt;
		CurrentJobID = data["job_id"].AsInt;
		WeaponStorageID = StorageID(data["weapon_storage_id"]);
		ArmorStorageID = StorageID(data["armor_storage_id"]);
		PetStorageID = StorageID(data["pet_storage_id"]);
		Races = Utils.ParseJSONToIntArray(data["a_race_serialized"]);
		ClassEnhanceLevel = new Dictionary<string, int>();
		if (data["a_class"].AsObject != null)
		{
			foreach (string key in data["a_class"].AsObject.Keys)
			{
				ClassEnhanceLevel.Add(key, data["a_class"][key].AsInt);
			}
		}
		UpdateJobs(data["job"]);
	}

	// An empty slot comes as null or a negative id.
	static int? StorageID(JSONNode data)
	{
		if (data == null || data.AsString == string.Empty || data.AsInt < 0)
		{
			return null;
		}
		return data.AsInt;
	}

	/// <summary>
	/// Replaces every job record; the object is keyed by job id, or an array is keyed by each
	/// entry's "id".
	/// </summary>
	public void UpdateJobs(JSONNode data)
	{
		Jobs = new Dictionary<int, Job>();
		if (data.AsObject != null)
		{
			foreach (string key in data.AsObject.Keys)
			{
				Jobs.Add(int.Parse(key), new Job(data[key]));
			}
		}
		else if (data.AsArray != null)
		{
			foreach (JSONNode item in data.AsArray)
			{
				Jobs.Add(item["id"].AsInt, new Job(item));
			}
		}
	}

	public Job CurrentJob
	{
		get
		{
			if (Jobs.ContainsKey(CurrentJobID))
			{
				return Jobs[CurrentJobID];
			}
			throw new UnityException("Cannot find job record:" + CurrentJobID);
		}
	}

	public RaceData CurrentRace { get { return GameManager.instance.RaceData.get(CurrentRaceID); } }

	public GlobalEnum.Element element { get { return CurrentRace.Element; } }

	/// <summary>
	/// The hero's picture is the current job's picture for the hero's gender, e.g. "novice_male".
	/// </summary>
	public string CodeName { get { return GameManager.instance.JobData.get(CurrentJobID).GetSpriteName(Gender); } }

	public bool ReachLevelMax { get { return CurrentJob.Level >= CurrentJob.Data.LevelMax; } }

	public void SetBorder(UISprite border)
	{
		border.spriteName = element.Border();
	}

	public void SetShadow(UISprite shadow)
	{
		SetShadow(shadow, true);
	}

	/// <summary>
	/// The hero is always a middle-sized figure.
	/// </summary>
	public void SetShadow(UISprite shadow, bool makePixelPerfect)
	{
		shadow.spriteName = "shadow_mid";
		if (makePixelPerfect)
		{
			shadow.MakePixelPerfect();
		}
	}

	public void SetStat(UILabel atk, UILabel def, UILabel hp, UILabel rec)
	{
		atk.text = CurrentJob.LabelATK;
		def.text = CurrentJob.LabelDEF;
		hp.text = CurrentJob.LabelHP;
		rec.text = CurrentJob.LabelREC;
	}

	public void Equip(GlobalEnum.ItemType type, int storageID)
	{
		switch (type)
		{
			case GlobalEnum.ItemType.WEAPON:
				WeaponStorageID = storageID;
				break;
			case GlobalEnum.ItemType.ARMOR:
				ArmorStorageID = storageID;
				break;
			case GlobalEnum.ItemType.PET:
				PetStorageID = storageID;
				break;
		}
	}

	public void UnEquip(GlobalEnum.ItemType type)
	{
		switch (type)
		{
			case GlobalEnum.ItemType.WEAPON:
				WeaponStorageID = null;
				break;
			case GlobalEnum.ItemType.ARMOR:
				ArmorStorageID = null;
				break;
			case GlobalEnum.ItemType.PET:
				PetStorageID = null;
				break;
		}
	}

	/// <summary>
	/// Copies this hero into another one, for a before/after comparison. Job records are shared,
	/// which is safe because UpdateJobs replaces them rather than changing them.
	/// </summary>
	public void CopyDataTo(Character other)
	{
		other.Gender = Gender;
		other.CurrentRaceID = CurrentRaceID;
		other.CurrentJobID = CurrentJobID;
		other.WeaponStorageID = WeaponStorageID;
		other.ArmorStorageID = ArmorStorageID;
		other.PetStorageID = PetStorageID;
		other.Races = (int[])Races.Clone();
		other.ClassEnhanceLevel = new Dictionary<string, int>(ClassEnhanceLevel);
		other.Jobs = new Dictionary<int, Job>(Jobs);
	}
}
