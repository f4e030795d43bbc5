using UnityEngine;
using SimpleJSON;
using GlobalEnum;

/// <summary>
/// One unit the player owns, keyed by its storage id; the template comes from the unit table by ID.
/// </summary>
public class Unit
{
	public int StorageID;
	public int ID;
	public int Level;
	public int Exp;
	public int ExpMax;
	public int LastExpMax;
	public int EnhanceLevel;
	public bool WideEnhance;
	public int SkillLevel;
	public int WeaponStorageID;
	public int ArmorStorageID;
	public bool IsFavorite;
	public int Acquired;
	public int Price;

	public Unit(JSONNode data)
	{
		StorageID = data["storage_id"].AsInt;
		ID = data["id"].AsInt;
		Level = data["level"].AsInt;
		Exp = data["exp"].AsInt;
		ExpMax = data["exp_max"].AsInt;
		LastExpMax = data["last_exp_max"].AsInt;
		EnhanceLevel = data["enhance_level"].AsInt;
		WideEnhance = data["wide_enhance"].AsBool;
		SkillLevel = data["skill_level"].AsInt;
		// Unequipped slots are -1; a missing key counts as unequipped too.
		WeaponStorageID = data["weapon_storage_id"] != null ? data["weapon_storage_id"].AsInt : -1;
		ArmorStorageID = data["armor_storage_id"] != null ? data["armor_storage_id"].AsInt : -1;
		IsFavorite = data["is_favorite"].AsBool;
		Acquired = data["acquired"].AsInt;
		// Zeny paid when the unit is sold.
		Price = data["price"].AsInt;
	}

	public UnitData Data { get { return GameManager.instance.UnitData.get(ID); } }

	public string Name { get { return Data.Name; } }
	public int Rarity { get { return Data.Rarity; } }
	public GlobalEnum.Element Element { get { return Data.Element; } }
	public int Cost { get { return Data.Cost; } }

	public int HP { get { return StatCal("hp", Level); } }
	public int ATK { get { return StatCal("atk", Level); } }
	public int DEF { get { return StatCal("def", Level); } }
	public int REC { get { return StatCal("rec", Level); } }

	/// <summary>
	/// True once the unit has reached its template's level cap.
	/// </summary>
	public bool LevelMax { get { return Level >= Data.LevelMax; } }

	public int StatCal(string stat, int level)
	{
		return StatCal(stat, level, EnhanceLevel);
	}

	/// <summary>
	/// Each enhance level adds EnhanceStatUp percent to the template stat, floored: 200 at +3 with
	/// a 5% step gives floor(200*115/100) = 230.
	/// </summary>
	public int StatCal(string stat, int level, int enhance)
	{
		float baseStat = Data.StatCal(stat, level);
		return Mathf.FloorToInt(baseStat * (100f + enhance * GameManager.instance.GameData.Unit.EnhanceStatUp) / 100f);
	}

	public int StatDiff(string stat, int level, int enhance, int newLevel, int newEnhance)
	{
		return StatCal(stat, newLevel, newEnhance) - StatCal(stat, level, enhance);
	}

	public string LabelLevel { get { return Localization.Get("lv") + Level.ToString() + "/" + Data.LevelMax.ToString(); } }
	public string LabelHP { get { return "HP: " + HP.ToString(); } }
	public string LabelATK { get { return "ATK: " + ATK.ToString(); } }
	public string LabelDEF { get { return "DEF: " + DEF.ToString(); } }
	public string LabelREC { get { return "REC: " + REC.ToString(); } }
	public string LabelCOST { get { return Localization.Get("cost_bp") + ": " + Cost.ToString(); } }
	// The COST sort shows the unit's cost under the short "AP" caption.
	public string LabelAP { get { return "AP: " + Cost.ToString(); } }
	public string LabelType { get { return Localization.Get("unit_type") + ": " + GlobalEnum.UnitStatExtensions.Label(Data.Focus); } }
	public string LabelSkillLevel { get { return Localization.Get("lv") + SkillLevel.ToString() + "/" + Data.SkillLevelMax.ToString(); } }
	public string LabelSkillLevelNext { get { return Localization.Get("lv") + (SkillLevel + 1).ToString() + "/" + Data.SkillLevelMax.ToString(); } }

	public void Equip(GlobalEnum.ItemType Type, int StorageID)
	{
		switch (Type)
		{
			case GlobalEnum.ItemType.WEAPON:
				WeaponStorageID = StorageID;
				break;
			case GlobalEnum.ItemType.ARMOR:
				ArmorStorageID = StorageID;
				break;
		}
	}

	public void UnEquip(GlobalEnum.ItemType Type)
	{
		switch (Type)
		{
			case GlobalEnum.ItemType.WEAPON:
				WeaponStorageID = -1;
				break;
			case GlobalEnum.ItemType.ARMOR:
				ArmorStorageID = -1;
				break;
		}
	}

	public void setBorder(UISprite border)
	{
		border.spriteName = Element.Border();
	}

	public void setElementIcon(UISprite sprite)
	{
		sprite.spriteName = Element.Icon();
	}

	/// <summary>
	/// The bar shows progress inside the current level: exp 150 between 100 and 300 gives 0.25. A
	/// maxed unit shows a full bar.
	/// </summary>
	public void setExp(UIProgressBar bar)
	{
		if (LevelMax || ExpMax <= LastExpMax)
		{
			bar.value = 1f;
		}
		else
		{
			bar.value = (float)(Exp - LastExpMax) / (float)(ExpMax - LastExpMax);
		}
	}

	public void setExpLabel(UILabel label)
	{
		if (LevelMax)
		{
			label.text = Localization.Get("max");
		}
		else
		{
			label.text = (Exp - LastExpMax).ToString() + "/" + (ExpMax - LastExpMax).ToString();
		}
	}

	public void setFavorite(ButtonUnitFavorite button)
	{
		button.UnitStorageID = StorageID;
		button.GetComponent<UISprite>().spriteName = IsFavorite ? "unit_fav_yes" : "unit_fave_no";
	}
}
