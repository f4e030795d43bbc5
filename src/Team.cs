using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One squad: slots 0-4 fight and the slots after them are reserves. The hero stands on
/// CharacterPosition, whose slot holds no unit; slot 0 is the leader.
/// </summary>
public class Team
{
	public int TeamID;
	public int CharacterPosition;
	public List<int?> TeamUnitStorageID;

	public Team(JSONNode data)
	{
		TeamID = data["team_id"].AsInt;
		CharacterPosition = data["character_position"].AsInt;
		TeamUnitStorageID = new List<int?>();
		for (int i = 0; i < data["team_unit_storage_id"].AsArray.Count; i++)
		{
			// Empty slots come as null or as the string "null", as PostTeamData writes them.
			JSONNode slot = data["team_unit_storage_id"][i];
			if (slot == null || slot.AsString == "null" || slot.AsString == string.Empty)
			{
				TeamUnitStorageID.Add(null);
			}
			else
			{
				TeamUnitStorageID.Add(slot.AsInt);
			}
		}
	}

	public bool isTeamMember(int StorageID)
	{
		return TeamUnitStorageID.Contains(StorageID);
	}

	/// <summary>
	/// True when the hero or any unit stands in the team.
	/// </summary>
	public bool AnyUnit()
	{
		if (CharacterPosition >= 0 && CharacterPosition < TeamUnitStorageID.Count) return true;
		foreach (int? id in TeamUnitStorageID)
		{
			if (id.HasValue) return true;
		}
		return false;
	}

	/// <summary>
	/// The sum of the costs of every unit in the team, reserves included.
	/// </summary>
	public int Cost
	{
		get
		{
			int cost = 0;
			foreach (int? id in TeamUnitStorageID)
			{
				if (id.HasValue)
				{
					cost += GameManager.instance.UserObj.OUnit.Unit(id.Value).Cost;
				}
			}
			return cost;
		}
	}

	public string LabelCost { get { return Cost.ToString(); } }

	public List<int> ListFamilyID { get { return FamilyIDs(TeamUnitStorageID.Count); } }

	public List<int> ListFamilyIDExcludeReserve { get { return FamilyIDs(5); } }

	List<int> FamilyIDs(int slots)
	{
		List<int> rValue = new List<int>();
		for (int i = 0; i < slots && i < TeamUnitStorageID.Count; i++)
		{
			if (TeamUnitStorageID[i].HasValue)
			{
				rValue.Add(GameManager.instance.UserObj.OUnit.Unit(TeamUnitStorageID[i].Value).Data.FamilyID);
			}
		}
		return rValue;
	}

	/// <summary>
	/// The leader's skill: the hero's job skill when the hero leads, else the unit on slot 0;
	/// empty when slot 0 is empty.
	/// </summary>
	public string LeaderSkill
	{
		get
		{
			if (CharacterPosition == 0)
			{
				return GameManager.instance.UserObj.Character.CurrentJob.Data.LeaderSkill.Description;
			}
			if (TeamUnitStorageID.Count > 0 && TeamUnitStorageID[0].HasValue)
			{
				return GameManager.instance.UserObj.OUnit.Unit(TeamUnitStorageID[0].Value).Data.LeaderSkill.Description;
			}
			return string.Empty;
		}
	}
}
