using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A town building (town hall, alchemist, blacksmith) at its level, and what its next level costs
/// in stardust and brings.
/// </summary>
public class Building
{
	public int Level;
	public UpgradeData Upgrade;

	public Building(JSONNode data)
	{
		Level = data["level"].AsInt;
		Upgrade = new UpgradeData(data["upgrade"]);
	}

	public class UpgradeData
	{
		public int Cost;
		public List<string> Info;

		public UpgradeData(JSONNode data)
		{
			Cost = data["cost"].AsInt;
			Info = new List<string>();
			for (int i = 0; i < data["info"].Count; i++)
			{
				Info.Add(data["info"][i].AsString);
			}
		}
	}
}
