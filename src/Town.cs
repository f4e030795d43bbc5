using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The player's town as "town_enter" sends it: buildings, resource fields, what is unlocked or new,
/// and the crafting formulas of the last craft list opened.
/// </summary>
public class Town
{
	public Building TownHall;
	public Building Alchemist;
	public Building BlackSmith;
	public Resource Farm;
	public Resource Forest;
	public Resource River;
	public Resource Mine;
	public bool isEnhanceUnlock;
	public bool isEnhanceNew;
	public bool isSecretShopUnlock;
	public bool isSecretShopNew;
	public CraftData Craft;

	public Town(JSONNode data)
	{
		TownHallUpdateData(data);
		isEnhanceUnlock = data["is_enhance_unlock"].AsBool;
		isEnhanceNew = data["is_enhance_new"].AsBool;
		isSecretShopUnlock = data["is_secret_shop_unlock"].AsBool;
		isSecretShopNew = data["is_secret_shop_new"].AsBool;
		Craft = new CraftData(data["a_formula"]);
	}

	/// <summary>
	/// Rebuilds the buildings and fields after the town hall page or an upgrade.
	/// </summary>
	public void TownHallUpdateData(JSONNode data)
	{
		TownHall = new Building(data["town_hall"]);
		Alchemist = new Building(data["alchemist"]);
		BlackSmith = new Building(data["black_smith"]);
		Farm = new Resource(data["farm"]);
		Forest = new Resource(data["forest"]);
		River = new Resource(data["river"]);
		Mine = new Resource(data["mine"]);
	}

	public void CraftList(JSONNode data)
	{
		Craft = new CraftData(data["a_formula"]);
	}

	public class CraftData
	{
		public List<Formula> Lists;

		public CraftData(JSONNode data)
		{
			Lists = new List<Formula>();
			for (int i = 0; i < data.Count; i++)
			{
				Lists.Add(new Formula(data[i]));
			}
		}

		public Formula FindByID(int ID)
		{
			foreach (Formula f in Lists)
			{
				if (f.ID == ID) return f;
			}
			throw new UnityException("Cannot find formula ID:" + ID);
		}
	}
}
