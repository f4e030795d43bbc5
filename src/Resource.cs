using SimpleJSON;

/// <summary>
/// A town resource field (farm, forest, river, mine) at its level, with the next level's upgrade.
/// </summary>
public class Resource
{
	public int Level;
	public Building.UpgradeData Upgrade;

	public Resource(JSONNode data)
	{
		Level = data["level"].AsInt;
		Upgrade = new Building.UpgradeData(data["upgrade"]);
	}
}
