using SimpleJSON;

/// <summary>
/// What the player has opened for a unit template: its album picture shared, its skill unlocked
/// by quest, and whether its quest can be played now.
/// </summary>
public class UnitUnlock
{
	public bool IsShared;
	public bool IsUnlockSkill;
	public bool ShowDoQuest;

	public UnitUnlock(JSONNode data)
	{
		IsShared = data["is_shared"].AsBool;
		IsUnlockSkill = data["is_unlock_skill"].AsBool;
		ShowDoQuest = data["show_do_quest"].AsBool;
	}

	public UnitUnlock(int id, bool isShared, bool isUnlockSkill, bool showDoQuest)
	{
		IsShared = isShared;
		IsUnlockSkill = isUnlockSkill;
		ShowDoQuest = showDoQuest;
	}
}
