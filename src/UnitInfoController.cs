/*
 * Shows a unit's detail panel in one of four modes: a unit the player owns, a base unit from the
 * catalogue, another player's unit described by JSON, or a dungeon NPC partner. Each public
 * SetInfo method records its source data and mode, resets the bottom skill to the leader skill,
 * and calls Render. Render runs the mode's setup for equipment, quest gems, rarity stars, bond
 * images and button visibility, then calls Paint, which fills the text labels and the bottom skill
 * panel. The bottom skill panel steps through leader, passive, bond unit and bond weapon skills on
 * button clicks and repaints each time. All four setup paths end in loadImage, which loads the
 * unit art and then fires the callback passed to the SetInfo method once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GlobalEnum;

public class UnitInfoController : MonoBehaviour
{
	/// <summary>
	/// Scene references assigned in the Inspector. The render code clears rarityGrid and
	/// questGemGrid and refills them with instantiated icon prefabs.
	/// </summary>
	public UIGrid rarityGrid;
	public UIGrid questGemGrid;
	public UISprite elementIconSprite;
	public UILabel enhanceLabel;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel focusLabel, hpLabel, atkLabel, defLabel, recLabel;
	public UILabel costLabel;

	public UIProgressBar expProgressBar;
	public UILabel expLabel;
	public UIScrollView unitSkillScrollView;
	public UILabel unitSkillDescriptionLabel;
	public UILabel unitSkillLevelLabel;
	public UIScrollView bottomSkillScrollView;
	public UILabel bottomSkillDescriptionLabel;
	public UILabel nextBottomSkillLabel;
	public UI2DSprite bondImageSprite;
	public UISprite bottomSkillTypeSprite;
	public GameObject unitQuestRequire;
	public GameObject unitQuestDo;
	public ButtonUnitFavorite favoriteIcon;
	public GameObject storyButton;
	public GameObject saveToAlbumButton;
	public EquipmentIcon weaponIcon;
	public EquipmentIcon armorIcon;
	public UI2DSprite unitSprite;

	/// <summary>
	/// Selects which data Render and Paint read: MyUnit reads mUnit, OtherPlayerUnit reads
	/// mJSONData, NPC reads mNPCdata, and BaseUnit reads only mUnitData.
	/// </summary>
	public enum UnitInfoStage
	{
		BaseUnit,
		MyUnit,
		OtherPlayerUnit,
		NPC
	}

	/// <summary>
	/// Which skill the bottom panel shows. OnClickButtonNextSkill steps through these in
	/// declaration order and skips a bond entry whose image is null.
	/// </summary>
	enum BottomSkill
	{
		LeaderSkill,
		PassiveSkill,
		BondUnitSkill,
		BondWeaponSkill
	}

	[HideInInspector]
	public UnitInfoStage currentStage = UnitInfoStage.MyUnit;
	/// <summary>
	/// Every SetInfo method resets this to LeaderSkill, so each newly shown unit opens on its
	/// leader skill.
	/// </summary>
	BottomSkill currentButtomSkill = BottomSkill.LeaderSkill;

	/// <summary>
	/// Icons for the bond partner unit and the bond weapon. The render paths set them,
	/// setBottomSkill draws them, and OnClickButtonNextSkill reads them to decide whether the bond
	/// steps are offered.
	/// </summary>
	Sprite BondUnitImage;
	Sprite BondWeaponImage;
	/// <summary>
	/// Set only by SetInfoByStorageID and read only on the MyUnit paths; mUnitData is set by all
	/// four SetInfo methods.
	/// </summary>
	Unit mUnit;
	UnitData mUnitData;
	int mStorageID;
	bool mIsDontShowDoQuest;
	JSONClass mJSONData;
	DungeonData.NPCPartner mNPCdata;
	/// <summary>
	/// loadImage invokes this once the unit image is ready and then replaces it with an empty
	/// action, so a later load does not call the same callback again.
	/// </summary>
	System.Action mCallback = () => { };
	/// <summary>
	/// Only SetInfoByUnitID sets this; RenderForBaseUnit reads it to decide whether the
	/// save-to-album button appears.
	/// </summary>
	bool isUnitCanSave = false;
	/// <summary>
	/// Codename of the image last loaded into unitSprite. loadImage skips reloading when the name
	/// matches, and Clean resets it to null.
	/// </summary>
	string lastImageUnitCodename;

	/// <summary>
	/// Shows a unit the player owns, looked up by its storage slot in the user's unit list.
	/// isDontShowDoQuest hides both quest panels.
	/// </summary>
	public void SetInfoByStorageID(int storageID, bool isDontShowDoQuest, System.Action callback)
	{
		currentStage = UnitInfoStage.MyUnit;
		currentButtomSkill = BottomSkill.LeaderSkill;

		this.mStorageID = storageID;
		this.mIsDontShowDoQuest = isDontShowDoQuest;
		mCallback = callback;

		mUnit = GameManager.instance.UserObj.OUnit.Unit(storageID);
		mUnitData = mUnit.Data;

		Render();
	}

	/// <summary>
	/// Shows another player's unit. The JSON must carry unit_id, and the render and paint code also
	/// read the level, stats, focus, enhance and equipment fields from it.
	/// </summary>
	public void SetInfoByJSONClassData(JSONClass jsonData, System.Action callback)
	{
		currentStage = UnitInfoStage.OtherPlayerUnit;
		currentButtomSkill = BottomSkill.LeaderSkill;

		mJSONData = jsonData;
		mCallback = callback;

		mUnitData = GameManager.instance.UnitData.get(jsonData["unit_id"].AsInt);

		Render();
	}

	/// <summary>
	/// Shows an NPC partner. Its stats are computed later from the NPC's level through StatCal.
	/// </summary>
	public void SetInfoByNPCData(DungeonData.NPCPartner npcData, System.Action callback)
	{
		currentStage = UnitInfoStage.NPC;
		currentButtomSkill = BottomSkill.LeaderSkill;

		mNPCdata = npcData;
		mCallback = callback;

		mUnitData = GameManager.instance.UnitData.get(npcData.ID);

		Render();
	}

	/// <summary>
	/// Shows a catalogue unit at level 1. isCanSave decides whether the save-to-album button
	/// appears.
	/// </summary>
	public void SetInfoByUnitID(int unitID, System.Action callback, bool isCanSave)
	{
		currentStage = UnitInfoStage.BaseUnit;
		currentButtomSkill = BottomSkill.LeaderSkill;

		mUnitData = GameManager.instance.UnitData.get(unitID);
		mCallback = callback;
		isUnitCanSave = isCanSave;

		Render();
	}

	/// <summary>
	/// Runs the mode's setup and then paints. For the two coroutine modes, StartCoroutine runs the
	/// body only up to its first yield before it returns. Paint can therefore run before the rest
	/// of that setup, including the bond image lookups, has finished.
	/// </summary>
	void Render()
	{
		switch (currentStage)
		{
			case UnitInfoStage.MyUnit:
				GameManager.instance.StartCoroutine(RenderForMyUnit());
				break;
			case UnitInfoStage.BaseUnit:
				GameManager.instance.StartCoroutine(RenderForBaseUnit());
				break;
			case UnitInfoStage.OtherPlayerUnit:
				RenderForOtherPlayerUnit();
				break;
			case UnitInfoStage.NPC:
				RenderForNPC();
				break;
		}

		Paint();
	}

	/// <summary>
	/// Owned-unit setup. It fills the element, experience, quest gems, quest panels, rarity,
	/// favorite, equipment and bond images, then loads the unit image. It suspends while the quest
	/// gem prefabs load asynchronously.
	/// </summary>
	IEnumerator RenderForMyUnit()
	{
		mUnit.setElementIcon(elementIconSprite);
		mUnit.setExp(expProgressBar);
		mUnit.setExpLabel(expLabel);

		//Quest Gem
		OUnit userOUnit = GameManager.instance.UserObj.OUnit;
		Utils.ClearGrid(questGemGrid);

		// Quest progress is keyed by the unit ID as a string, and a unit with no entry gets no
		// gems. Filled gems are drawn for Current and blank gems for the rest up to Max. For
		// example, Current 2 and Max 5 give 2 filled gems and then 3 blank ones.
		if (userOUnit.Quests.ContainsKey(mUnitData.ID.ToString()))
		{
			if (userOUnit.Quests[mUnitData.ID.ToString()].Current > 0)
			{
				ResourceRequest requestQuestGemIcon = Resources.LoadAsync<GameObject>("IconQuestGem");
				yield return requestQuestGemIcon;

				for (int i = 0; i < userOUnit.Quests[mUnitData.ID.ToString()].Current; i++)
				{
					GameObject QuestGem = Instantiate(requestQuestGemIcon.asset as GameObject);
					questGemGrid.AddChild(QuestGem.transform);
					QuestGem.transform.localScale = Vector3.one;
					QuestGem.GetComponent<UISprite>().depth = 20;
				}
			}

			if (userOUnit.Quests[mUnitData.ID.ToString()].Max > userOUnit.Quests[mUnitData.ID.ToString()].Current)
			{
				ResourceRequest requestQuestGemBlank = Resources.LoadAsync<GameObject>("IconQuestGemBlank");
				yield return requestQuestGemBlank;

				for (int i = userOUnit.Quests[mUnitData.ID.ToString()].Current; i < userOUnit.Quests[mUnitData.ID.ToString()].Max; i++)
				{
					GameObject QuestGem = Instantiate(requestQuestGemBlank.asset as GameObject);
					questGemGrid.AddChild(QuestGem.transform);
					QuestGem.transform.localScale = Vector3.one;
					QuestGem.GetComponent<UISprite>().depth = 20;
				}
			}

			// Waits one frame, then lays out the grid with the gems added above.
			yield return null;

			questGemGrid.Reposition();
		}

		// Material units, and callers that pass isDontShowDoQuest, get neither quest panel.
		// Otherwise both panels are handed to setQuestRequire along with the unit ID.
		if (mUnit.Data.Type == GlobalEnum.UnitCategory.Material || mIsDontShowDoQuest)
		{
			Utils.Hide(unitQuestRequire);
			Utils.Hide(unitQuestDo);
		}
		else
		{
			Utils.Show(unitQuestRequire);

			GameManager.instance.UserObj.OUnit.setQuestRequire(unitQuestRequire, unitQuestDo, mUnitData.ID);
		}

		// The unit's own rarity gives the filled stars, and the family rarity sets how far the
		// blank stars run.
		SetRarity(mUnit.Rarity, mUnit.Data.Family.Rarity);

		mUnit.setFavorite(favoriteIcon);

		Utils.Show(weaponIcon.gameObject);
		Utils.Show(armorIcon.gameObject);
		Utils.Show(storyButton);

		//ARMS
		if (mUnit.WeaponStorageID > -1)
		{
			// Reached only for a storage ID above -1. Any lower ID counts as an empty slot and
			// gets the default weapon placeholder.
			Item weapon = GameManager.instance.UserObj.OItem.Item(mUnit.WeaponStorageID);
			weaponIcon.SetEquipmentInfo(weapon);
			weaponIcon.SetImage(IconManager.instance.Get(weapon.Codename, "item"));
		}
		else
		{
			weaponIcon.Unset(IconManager.instance.UnitEquipWeapon);
		}

		if (mUnit.ArmorStorageID > -1)
		{
			Item armor = GameManager.instance.UserObj.OItem.Item(mUnit.ArmorStorageID);
			armorIcon.SetEquipmentInfo(armor);
			armorIcon.SetImage(IconManager.instance.Get(armor.Codename, "item"));
		}
		else
		{
			armorIcon.Unset(IconManager.instance.UnitEquipArmor);
		}

		Utils.Hide(saveToAlbumButton);

		// BondWeaponImage is set only when the skill JSON names a positive item_id that exists in
		// ItemData. Otherwise it is cleared, so the next-skill button skips the weapon step.
		if (mUnit.Data.SkillJSON["bond_weapon"]["item_id"].AsInt > 0 && GameManager.instance.ItemData.ByID.ContainsKey(mUnit.Data.SkillJSON["bond_weapon"]["item_id"].AsString))
		{
			BondWeaponImage = IconManager.instance.Get(GameManager.instance.ItemData.get(mUnit.Data.SkillJSON["bond_weapon"]["item_id"].AsInt).Codename, "item");
		}
		else
		{
			BondWeaponImage = null;
		}

		if (mUnit.Data.SkillJSON["bond_unit"]["family_id"].AsInt > 0 && GameManager.instance.FamilyData.ByID.ContainsKey(mUnit.Data.SkillJSON["bond_unit"]["family_id"].AsString))
		{
			// The bond partner shown is the first entry of the named family's Evolution list, and
			// its unit icon becomes BondUnitImage.
			UnitData BondUnit = GameManager.instance.UnitData.get(GameManager.instance.FamilyData.get(mUnit.Data.SkillJSON["bond_unit"]["family_id"].AsInt).Evolution[0]);

			BondUnitImage = IconManager.instance.Get(BondUnit.CodeName, "unit");
		}

		loadImage(mUnit.Data.CodeName);
	}

	/// <summary>
	/// Catalogue setup with no experience, equipment or favorite. Quest gems are still read from
	/// the player's own quest progress for this unit ID.
	/// </summary>
	IEnumerator RenderForBaseUnit()
	{
		elementIconSprite.spriteName = mUnitData.Element.Icon();

		expProgressBar.value = 0;
		expLabel.text = string.Empty;

		Utils.Hide(unitQuestRequire);
		OUnit userOUnit = GameManager.instance.UserObj.OUnit;

		Utils.ClearGrid(questGemGrid);

		if (userOUnit.Quests.ContainsKey(mUnitData.ID.ToString()))
		{
			if (userOUnit.Quests[mUnitData.ID.ToString()].Current > 0)
			{
				ResourceRequest requestQuestGemIcon = Resources.LoadAsync<GameObject>("IconQuestGem");
				yield return requestQuestGemIcon;

				for (int i = 0; i < userOUnit.Quests[mUnitData.ID.ToString()].Current; i++)
				{
					GameObject QuestGem = Instantiate(requestQuestGemIcon.asset as GameObject);
					questGemGrid.AddChild(QuestGem.transform);
					QuestGem.transform.localScale = Vector3.one;
					QuestGem.GetComponent<UISprite>().depth = 20;
				}
			}

			if (userOUnit.Quests[mUnitData.ID.ToString()].Max > userOUnit.Quests[mUnitData.ID.ToString()].Current)
			{
				ResourceRequest requestQuestGemBlank = Resources.LoadAsync<GameObject>("IconQuestGemBlank");
				yield return requestQuestGemBlank;

				for (int i = userOUnit.Quests[mUnitData.ID.ToString()].Current; i < userOUnit.Quests[mUnitData.ID.ToString()].Max; i++)
				{
					GameObject QuestGem = Instantiate(requestQuestGemBlank.asset as GameObject);
					questGemGrid.AddChild(QuestGem.transform);
					QuestGem.transform.localScale = Vector3.one;
					QuestGem.GetComponent<UISprite>().depth = 20;
				}
			}

			yield return null;

			questGemGrid.Reposition();
		}

		SetRarity(mUnitData.Rarity, mUnitData.Family.Rarity);

		Utils.Hide(weaponIcon.gameObject);
		Utils.Hide(armorIcon.gameObject);

		if (isUnitCanSave)
		{
			Utils.Show(saveToAlbumButton);
			// The bubble on the save button stays visible while the player's unlock record for
			// this unit is not yet shared.
			saveToAlbumButton.transform.FindChild("Bubble").gameObject.SetActive(!userOUnit.Unlock(mUnitData.ID).IsShared);
		}
		else
		{
			Utils.Hide(saveToAlbumButton);
		}
		saveToAlbumButton.GetComponent<UIButton>().isEnabled = true;

		if (mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt > 0 && GameManager.instance.ItemData.ByID.ContainsKey(mUnitData.SkillJSON["bond_weapon"]["item_id"].AsString))
		{
			BondWeaponImage = IconManager.instance.Get(GameManager.instance.ItemData.get(mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt).Codename, "item");
		}
		else
		{
			BondWeaponImage = null;
		}

		if (mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt > 0 && GameManager.instance.FamilyData.ByID.ContainsKey(mUnitData.SkillJSON["bond_unit"]["family_id"].AsString))
		{
			UnitData BondUnit = GameManager.instance.UnitData.get(GameManager.instance.FamilyData.get(mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt).Evolution[0]);

			BondUnitImage = IconManager.instance.Get(BondUnit.CodeName, "unit");
		}

		Utils.Hide(favoriteIcon.gameObject);

		// Only this path moves the story button's anchors; the other setup paths leave them as
		// they are.
		storyButton.GetComponent<UISprite>().rightAnchor.absolute = -10;
		storyButton.GetComponent<UISprite>().leftAnchor.absolute = -110;

		loadImage(mUnitData.CodeName);
	}

	/// <summary>
	/// Other-player setup. Equipment is rebuilt from weapon_id and armor_id in the JSON, and an ID
	/// of 0 or less shows the empty slot placeholder.
	/// </summary>
	void RenderForOtherPlayerUnit()
	{
		elementIconSprite.spriteName = mUnitData.Element.Icon();

		expProgressBar.value = 0;
		expLabel.text = string.Empty;

		Utils.Hide(unitQuestRequire);

		SetRarity(mUnitData.Rarity, mUnitData.Family.Rarity);

		Utils.Show(weaponIcon.gameObject);
		Utils.Show(armorIcon.gameObject);
		Utils.Hide(saveToAlbumButton);

		if (mJSONData["weapon_id"].AsInt > 0)
		{
			Item itemCheck = new Item(0, mJSONData["weapon_id"].AsInt, 1);

			// The enhance level is copied only when it is positive; otherwise the new Item keeps
			// its constructed value.
			if (mJSONData["weapon_enhance_level"].AsInt > 0)
			{
				itemCheck.EnhanceLevel = mJSONData["weapon_enhance_level"].AsInt;
			}

			weaponIcon.SetEquipmentInfo(itemCheck);
			weaponIcon.SetImage(IconManager.instance.Get(itemCheck.Codename, "item"));
		}
		else
		{
			weaponIcon.Unset(IconManager.instance.UnitEquipWeapon);
		}

		if (mJSONData["armor_id"].AsInt > 0)
		{
			Item itemCheck = new Item(0, mJSONData["armor_id"].AsInt, 1);

			if (mJSONData["armor_enhance_level"].AsInt > 0)
			{
				itemCheck.EnhanceLevel = mJSONData["armor_enhance_level"].AsInt;
			}

			armorIcon.SetEquipmentInfo(itemCheck);
			armorIcon.SetImage(IconManager.instance.Get(itemCheck.Codename, "item"));
		}
		else
		{
			armorIcon.Unset(IconManager.instance.UnitEquipArmor);
		}

		// Unlike the owned view, the bond weapon image appears only when the bond item is one this
		// player has equipped as weapon or armor.
		if (mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt > 0)
		{
			if (mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt == mJSONData["weapon_id"].AsInt || mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt == mJSONData["armor_id"].AsInt)
			{
				BondWeaponImage = IconManager.instance.Get(GameManager.instance.ItemData.get(mUnitData.SkillJSON["bond_weapon"]["item_id"].AsInt).Codename, "item");
			}
			else
			{
				BondWeaponImage = null;
			}
		}
		else
		{
			BondWeaponImage = null;
		}

		if (mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt > 0 && GameManager.instance.FamilyData.ByID.ContainsKey(mUnitData.SkillJSON["bond_unit"]["family_id"].AsString))
		{
			UnitData BondUnit = GameManager.instance.UnitData.get(GameManager.instance.FamilyData.get(mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt).Evolution[0]);

			BondUnitImage = IconManager.instance.Get(BondUnit.CodeName, "unit");
		}

		Utils.Hide(storyButton);
		
		Utils.Hide(favoriteIcon.gameObject);

		loadImage(mUnitData.CodeName);
	}

	/// <summary>
	/// NPC setup shows the element, rarity, equipment slots and bond unit image. It hides the
	/// quest, story, favorite and save controls.
	/// </summary>
	void RenderForNPC()
	{
		elementIconSprite.spriteName = mUnitData.Element.Icon();

		expProgressBar.value = 0;
		expLabel.text = string.Empty;

		Utils.Hide(unitQuestRequire);

		SetRarity(mUnitData.Rarity, mUnitData.Family.Rarity);

		Utils.Show(weaponIcon.gameObject);
		Utils.Show(armorIcon.gameObject);
		Utils.Hide(saveToAlbumButton);

		if (mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt > 0 && GameManager.instance.FamilyData.ByID.ContainsKey(mUnitData.SkillJSON["bond_unit"]["family_id"].AsString))
		{
			UnitData BondUnit = GameManager.instance.UnitData.get(GameManager.instance.FamilyData.get(mUnitData.SkillJSON["bond_unit"]["family_id"].AsInt).Evolution[0]);

			BondUnitImage = IconManager.instance.Get(BondUnit.CodeName, "unit");
		}

		Utils.Hide(storyButton);
		
		Utils.Hide(favoriteIcon.gameObject);

		loadImage(mUnitData.CodeName);
	}

	/// <summary>
	/// Public so callers can repaint without rerunning the setup. The skill scroll views are reset
	/// one frame later, after the label texts set here have changed.
	/// </summary>
	public void Paint()
	{
		switch (currentStage)
		{
			case UnitInfoStage.MyUnit:
				PaintForMyUnit();
				break;
			case UnitInfoStage.BaseUnit:
				PaintForBaseUnit();
				break;
			case UnitInfoStage.OtherPlayerUnit:
				PaintForOtherPlayerUnit();
				break;
			case UnitInfoStage.NPC:
				PaintForNPC();
				break;
		}

		Utils.DoNextFrame(DescriptionResetPosition);
	}

	void PaintForMyUnit()
	{
		// The enhance level shows as +N, cyan when WideEnhance is set and orange otherwise. A
		// level of 0 leaves the label empty.
		if (mUnit.EnhanceLevel > 0)
		{
			enhanceLabel.text = "+" + mUnit.EnhanceLevel;

			if (mUnit.WideEnhance)
			{
				enhanceLabel.color = new Color(0f, 1f, 1f, 1f);
			}
			else
			{
				enhanceLabel.color = new Color(1f, 0.5f, 0f, 1f);
			}
		}
		else
		{
			enhanceLabel.text = string.Empty;
		}

		nameLabel.text = Utils.UpperCaseFirst(mUnit.Name);
		levelLabel.text = mUnit.LabelLevel;

		if (mUnit.Data.Type == GlobalEnum.UnitCategory.Material)
		{
			focusLabel.text = Localization.Get("unit_type") + ": " + Localization.Get("material");
		}
		else
		{
			focusLabel.text = mUnit.LabelType;
		}

		hpLabel.text = mUnit.LabelHP;
		atkLabel.text = mUnit.LabelATK;
		defLabel.text = mUnit.LabelDEF;
		recLabel.text = mUnit.LabelREC;

		costLabel.text = mUnit.LabelCOST;

		// Owned units show the active skill at their own skill level. The level label is hidden
		// when SkillLevelMax is 0.
		unitSkillDescriptionLabel.text = mUnit.Data.ActiveSkillDescription(mUnit.SkillLevel);
		unitSkillLevelLabel.gameObject.SetActive(mUnit.Data.SkillLevelMax > 0);
		if (unitSkillLevelLabel.gameObject.activeSelf)
		{
			unitSkillLevelLabel.text = mUnit.LabelSkillLevel;
		}

		setBottomSkill(mUnit);

		questGemGrid.Reposition();
		rarityGrid.Reposition();
	}

	/// <summary>
	/// Builds every label from the JSON fields. The active skill is always shown as level 1 of
	/// SkillLevelMax.
	/// </summary>
	void PaintForOtherPlayerUnit()
	{
		UnitData data = GameManager.instance.UnitData.get(mJSONData["unit_id"].AsInt);

		if (mJSONData["enhance_level"].AsInt > 0)
		{
			enhanceLabel.text = "+" + mJSONData["enhance_level"].AsInt.ToString();
			if (mJSONData["wide_enhance"].AsBool)
			{
				enhanceLabel.color = new Color(0f, 1f, 1f, 1f);
			}
			else
			{
				enhanceLabel.color = new Color(1f, 0.5f, 0f, 1f);
			}
		}
		else
		{
			enhanceLabel.text = string.Empty;
		}

		nameLabel.text = Utils.UpperCaseFirst(data.Name);
		levelLabel.text = Localization.Get("lv") + " " + mJSONData["level"].AsInt;

		if (data.Type == GlobalEnum.UnitCategory.Material)
		{
			focusLabel.text = Localization.Get("unit_type") + ": " + Localization.Get("material");
		}
		else
		{
			focusLabel.text = Localization.Get("unit_type") + ": " + UnitStatExtensions.Label(mJSONData["focus"].AsString);
		}
		hpLabel.text = "HP: " + mJSONData["hp"].AsInt;
		atkLabel.text = "ATK: " + mJSONData["atk"].AsInt;
		defLabel.text = "DEF: " + mJSONData["def"].AsInt;
		recLabel.text = "REC: " + mJSONData["rec"].AsInt;

		costLabel.text = Localization.Get("cost_bp") + " " + data.Cost;

		unitSkillDescriptionLabel.text = data.ActiveSkillDescription();
		unitSkillLevelLabel.gameObject.SetActive(data.SkillLevelMax > 0);
		if (unitSkillLevelLabel.gameObject.activeSelf)
		{
			unitSkillLevelLabel.text = Localization.Get("lv") + 1 + "/" + data.SkillLevelMax;
		}

		// Passing a forceShow value stops setBottomSkill from checking the viewer's own unlock
		// records. Passive text depends on the JSON listing passive skills, and bond weapon text
		// on that item being equipped.
		switch (currentButtomSkill)
		{
			case BottomSkill.LeaderSkill:
				setBottomSkill(data, true);
				break;
			case BottomSkill.PassiveSkill:
				setBottomSkill(data, mJSONData["passive_skill"].Count > 0);
				break;
			case BottomSkill.BondUnitSkill:
				setBottomSkill(data, true);
				break;
			case BottomSkill.BondWeaponSkill:
				setBottomSkill(data, data.SkillJSON["bond_weapon"]["item_id"].AsInt > 0 && (data.SkillJSON["bond_weapon"]["item_id"].AsInt == mJSONData["weapon_id"].AsInt || data.SkillJSON["bond_weapon"]["item_id"].AsInt == mJSONData["armor_id"].AsInt));
				break;
		}

		rarityGrid.Reposition();
	}

	void PaintForNPC()
	{
		UnitData data = GameManager.instance.UnitData.get(mNPCdata.ID);

		enhanceLabel.text = string.Empty;

		nameLabel.text = Utils.UpperCaseFirst(data.Name);
		// Shows the level as current over the unit's maximum, for example Lv.10/50.
		levelLabel.text = "Lv." + mNPCdata.Level + "/" + data.LevelMax;

		focusLabel.text = "TYPE: Cool";
		hpLabel.text = "HP: " + data.StatCal("hp", mNPCdata.Level);
		atkLabel.text = "ATK: " + data.StatCal("atk", mNPCdata.Level);
		defLabel.text = "DEF: " + data.StatCal("def", mNPCdata.Level);
		recLabel.text = "REC: " + data.StatCal("rec", mNPCdata.Level);

		unitSkillDescriptionLabel.text = data.ActiveSkillDescription();
		unitSkillLevelLabel.gameObject.SetActive(data.SkillLevelMax > 0);
		if (unitSkillLevelLabel.gameObject.activeSelf)
		{
			unitSkillLevelLabel.text = "LV.1/" + data.SkillLevelMax;
		}

		bottomSkillTypeSprite.spriteName = "label_skill_leader";
		bottomSkillDescriptionLabel.text = data.LeaderSkill.Description;

		// setBottomSkill below sets the sprite and description again for whichever skill is
		// current.
		switch (currentButtomSkill)
		{
			case BottomSkill.LeaderSkill:
				setBottomSkill(data, true);
				break;
			case BottomSkill.PassiveSkill:
				setBottomSkill(data, true);
				break;
			case BottomSkill.BondUnitSkill:
				setBottomSkill(data, true);
				break;
			case BottomSkill.BondWeaponSkill:
				setBottomSkill(data, false);
				break;
		}

		rarityGrid.Reposition();
	}

	/// <summary>
	/// Base units show level 1 values: StatCal at level 1, skill level 1 of the maximum, and no
	/// type.
	/// </summary>
	void PaintForBaseUnit()
	{
		enhanceLabel.text = string.Empty;

		nameLabel.text = Utils.UpperCaseFirst(mUnitData.Name);
		levelLabel.text = Localization.Get("lv") + " " + 1;

		if (mUnitData.Type == GlobalEnum.UnitCategory.Material)
		{
			focusLabel.text = Localization.Get("unit_type") + ": " + Localization.Get("material");
		}
		else
		{
			focusLabel.text = Localization.Get("unit_type") + ": " + Localization.Get("no_type");
		}
		hpLabel.text = "HP: " + mUnitData.StatCal("hp", 1);
		atkLabel.text = "ATK: " + mUnitData.StatCal("atk", 1);
		defLabel.text = "DEF: " + mUnitData.StatCal("def", 1);
		recLabel.text = "REC: " + mUnitData.StatCal("rec", 1);

		costLabel.text = Localization.Get("cost_bp") + " " + mUnitData.Cost;

		unitSkillDescriptionLabel.text = mUnitData.ActiveSkillDescription();
		unitSkillLevelLabel.gameObject.SetActive(mUnitData.SkillLevelMax > 0);
		if (unitSkillLevelLabel.gameObject.activeSelf)
		{
			unitSkillLevelLabel.text = Localization.Get("lv") + 1 + "/" + mUnitData.SkillLevelMax;
		}

		setBottomSkill(mUnitData);

		rarityGrid.Reposition();
	}

	void setBottomSkill(Unit unit)
	{
		setBottomSkill(unit.Data);
	}

	/// <summary>
	/// Writes the bottom skill's type sprite, description and next-skill label for
	/// currentButtomSkill. With forceShow null, the user's OUnit unlock and bond records decide
	/// what is revealed. Hidden text shows as ???.
	/// </summary>
	void setBottomSkill(UnitData unitData, bool? forceShow = null)
	{
		// The anchor goes back to 20 on every call, and the bond branches move it to 60 when they
		// run.
		if (bottomSkillScrollView.panel != null)
		{
			bottomSkillScrollView.panel.leftAnchor.absolute = 20;
		}

		bondImageSprite.sprite2D = null;
		Utils.Hide(bondImageSprite.transform.parent.gameObject);

		SetNextBottomSkillLabel(nextBottomSkillLabel);

		switch (currentButtomSkill)
		{
			case BottomSkill.LeaderSkill:
				bottomSkillTypeSprite.spriteName = "label_skill_leader";
				bottomSkillDescriptionLabel.text = unitData.LeaderSkill.Description;

				break;
			case BottomSkill.PassiveSkill:
				bottomSkillTypeSprite.spriteName = "label_skill_passive";

				// && binds tighter than ||. The text therefore shows when forceShow is true, when
				// the skill needs no quest, or, with no forceShow, when the user has unlocked it.
				// forceShow false on a quest skill gives ???.
				if (forceShow.HasValue && forceShow.Value == true || !unitData.SkillNeedQuest || (!forceShow.HasValue && GameManager.instance.UserObj.OUnit.Unlock(unitData.ID).IsUnlockSkill))
				{
					bottomSkillDescriptionLabel.text = unitData.PassiveSkill.Description;
				}
				else
				{
					bottomSkillDescriptionLabel.text = "???";
				}

				break;
			case BottomSkill.BondUnitSkill:
				bottomSkillTypeSprite.spriteName = "label_skill_bond";

				// A description of "None" is shown as is, with no icon and no anchor change.
				if (unitData.BondUnitSkill.Description == "None")
				{
					bottomSkillDescriptionLabel.text = "None";
				}
				else
				{
					if (BondUnitImage != null)
					{
						Utils.Show(bondImageSprite.transform.parent.gameObject);
						bondImageSprite.sprite2D = BondUnitImage;
						bondImageSprite.SetDimensions(40, 40);
						bondImageSprite.depth = bondImageSprite.transform.parent.GetComponent<UISprite>().depth + 1;
					}

					bottomSkillScrollView.panel.leftAnchor.absolute = 60;

					// Any forceShow value, true included, gives ???. Without one, the text shows
					// only if the user's BondedUnit list holds this family ID.
					if (forceShow.HasValue || !GameManager.instance.UserObj.OUnit.BondedUnit.Contains(unitData.FamilyID))
					{
						bottomSkillDescriptionLabel.text = "???";
					}
					else
					{
						bottomSkillDescriptionLabel.text = unitData.BondUnitSkill.Description;
					}
				}

				break;
			case BottomSkill.BondWeaponSkill:
				bottomSkillTypeSprite.spriteName = "label_skill_weapon";

				if (unitData.BondWeaponSkill.Description == "None")
				{
					bottomSkillDescriptionLabel.text = "None";
				}
				else
				{
					if (BondWeaponImage != null)
					{
						Utils.Show(bondImageSprite.transform.parent.gameObject);
						bondImageSprite.sprite2D = BondWeaponImage;
						bondImageSprite.SetDimensions(40, 40);
						bondImageSprite.depth = bondImageSprite.transform.parent.GetComponent<UISprite>().depth + 1;
					}
					
					bottomSkillScrollView.panel.leftAnchor.absolute = 60;
					
					// The text shows for forceShow true, or with no forceShow when the user's
					// BondedWeapon list holds this family ID. forceShow false gives ???.
					if ((forceShow.HasValue && forceShow.Value == true) || (!forceShow.HasValue && GameManager.instance.UserObj.OUnit.BondedWeapon.Contains(unitData.FamilyID)))
					{
						bottomSkillDescriptionLabel.text = unitData.BondWeaponSkill.Description;
					}
					else
					{
						bottomSkillDescriptionLabel.text = "???";
					}
				}
				
				break;
		}
	}

	public void OnClickButtonDoQuest()
	{
		// The quest entry and its analytics event run only after the vortex panel has loaded.
		GameManager.instance.LoadVortextPanel(() => {
			VortexPanel.instance.vortexContainer.EnterUnitQuest();
			GoogleAnalyticsV4.instance.LogEvent("Unit", "UnitInfo", "UnitQuestDo", 1);
		});
	}

	/// <summary>
	/// Steps Leader, Passive, BondUnit, BondWeapon and back to Leader, skipping a bond step whose
	/// image is null, then repaints. For example, with only a bond weapon image the order is
	/// Leader, Passive, BondWeapon, Leader.
	/// </summary>
	public void OnClickButtonNextSkill()
	{
		switch (currentButtomSkill)
		{
			case BottomSkill.LeaderSkill:
				currentButtomSkill = BottomSkill.PassiveSkill;
				break;
			case BottomSkill.PassiveSkill:

				if (BondUnitImage != null)
				{
					currentButtomSkill = BottomSkill.BondUnitSkill;
				}
				else if (BondWeaponImage != null)
				{
					currentButtomSkill = BottomSkill.BondWeaponSkill;
				}
				else
				{
					currentButtomSkill = BottomSkill.LeaderSkill;
				}

				break;
			case BottomSkill.BondUnitSkill:
				
				if(BondWeaponImage != null)
				{
					currentButtomSkill = BottomSkill.BondWeaponSkill;
				}
				else
				{
					currentButtomSkill = BottomSkill.LeaderSkill;
				}
				break;
			case BottomSkill.BondWeaponSkill:
				currentButtomSkill = BottomSkill.LeaderSkill;
				break;
		}

		Paint();

		GoogleAnalyticsV4.instance.LogEvent("Unit", "UnitInfo", "UnitNextSkillButton", 1);
	}

	public void OnClickButtonStory()
	{
		// Loads the story panel prefab, anchors it to the HeaderFooterPanel container and shows
		// the story for this unit's data entry.
		Utils.InstantiateEasy(gameObject, "Main/Unit/UnitStoryPanel", (StoryPanel) =>
		{
			StoryPanel.GetComponent<UIPanel>().SetAnchor(HeaderFooterPanel.instance.Container);
			StoryPanel.GetComponent<UnitStoryPanel>().Show(GameManager.instance.UnitData.ByID[mUnitData.ID.ToString()]);
			
			GoogleAnalyticsV4.instance.LogEvent("Unit", "UnitInfo", "UnitStory", 1);
		});
	}

	public void OnClickButtonSaveToAlbum()
	{
		SaveToAlbum(GameManager.instance.UnitData.ByID[mUnitData.ID.ToString()].CodeName);

		GoogleAnalyticsV4.instance.LogEvent("Unit", "UnitInfo", "UnitSaveToAlbum", 1);
	}

	/// <summary>
	/// Runs the star coroutine on GameManager rather than on this component.
	/// </summary>
	void SetRarity(int currentRarity, int maxRarity)
	{
		GameManager.instance.StartCoroutine(setRarity(currentRarity, maxRarity));
	}

	/// <summary>
	/// Always fills six slots: filled stars up to currentRarity, blank stars up to maxRarity, then
	/// empty stars up to 6. For example, current 3 and max 5 give 3 filled, 2 blank and 1 empty.
	/// The grid is cleared only after all three prefabs have loaded.
	/// </summary>
	IEnumerator setRarity(int currentRarity, int maxRarity)
	{
		ResourceRequest requestStarIcon = Resources.LoadAsync<GameObject>("IconStar");
		ResourceRequest requestStarIconBlank = Resources.LoadAsync<GameObject>("IconStarBlank");
		ResourceRequest requestStarIconEmpty = Resources.LoadAsync<GameObject>("IconStarEmpty");

		yield return requestStarIcon;
		yield return requestStarIconBlank;
		yield return requestStarIconEmpty;
		
		Utils.ClearGrid(rarityGrid);
		
		for (int i = 0; i < currentRarity; i++)
		{
			GameObject Star = Instantiate(requestStarIcon.asset as GameObject);
			rarityGrid.AddChild(Star.transform);
			Star.transform.localScale = Vector3.one;
			Star.GetComponent<UISprite>().depth = 20;
		}
		
		for (int i = currentRarity; i < maxRarity; i++)
		{
			GameObject Star = Instantiate(requestStarIconBlank.asset as GameObject);
			rarityGrid.AddChild(Star.transform);
			Star.transform.localScale = Vector3.one;
			Star.GetComponent<UISprite>().depth = 20;
		}
		
		for (int i = maxRarity; i < 6; i++)
		{
			GameObject Star = Instantiate(requestStarIconEmpty.asset as GameObject);
			rarityGrid.AddChild(Star.transform);
			Star.transform.localScale = Vector3.one;
			Star.GetComponent<UISprite>().depth = 20;
		}
		
		yield return null;
		
		rarityGrid.Reposition();
		// Reposition runs a frame after the stars are added, then the grid's scale is set back to
		// one.
		rarityGrid.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// With the same codename there is no reload, and the callback fires at once. With a new
	/// codename the callback waits for the asset bundle load. lastImageUnitCodename is updated only
	/// then, so a repeated call before completion loads the image again.
	/// </summary>
	void loadImage(string codename)
	{
		if (lastImageUnitCodename != codename)
		{
			unitSprite.GetComponent<ImageHelper>().Load("unit/"+codename+".unity3d", "info", (sprites) =>
			{
				lastImageUnitCodename = codename;
				mCallback();
				mCallback = () => { };
			});
		}
		else
		{
			// Lays out the quest gems again on the path that skips the image load.
			questGemGrid.Reposition();

			mCallback();
			mCallback = () => { };
		}
	}

	/// <summary>
	/// Scrolls both skill descriptions back to their start after new text is shown.
	/// </summary>
	void DescriptionResetPosition()
	{
		unitSkillScrollView.ResetPosition();
		bottomSkillScrollView.ResetPosition();
	}

	/// <summary>
	/// Plays the OK sound, shows the small loading panel and raises its stayCount, then runs
	/// Utils.FbLoginPublish. Inside it, the save request is sent with the unit ID, codename, type
	/// unit and the stored access token. On success the bubble is hidden, a message is shown, the
	/// unit collection rerenders and the loading panel is hidden.
	/// </summary>
	void SaveToAlbum(string codeName)
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);

		LoadingPanel.instance.ShowSmall();
		LoadingPanel.instance.stayCount++;

		StartCoroutine(Utils.FbLoginPublish(() => 
		                {
			RequestHelper.sendRequest(ConfigUrl.PathUserAlbumSave,
			                          (data) =>
			                          {
				Utils.Hide(saveToAlbumButton.transform.FindChild("Bubble").gameObject);
				MessageBoxPanel.instance.Show(Localization.Get("save_success"));
				MenuPanel.instance.UnitCollectionController.Rerender();
				LoadingPanel.instance.Hide();
				LoadingPanel.instance.Hide();

				// The SaveAlbum screen is logged only while the NewUserFirstTime pref is 0 or
				// unset.
				if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
				{
					GoogleAnalyticsV4.instance.LogScreen("SaveAlbum");
				}
			}, 
			                          (new JSONClass
			{
				{"id", mUnitData.ID.ToString()},
				{"codename", codeName},
				{"type", "unit"},
				{"access_token", GameManager.instance.FBAccessToken}
			})
			                          );
		})
		          );
	}

	/// <summary>
	/// Names the skill the next button leads to. The choice depends on whether mUnitData's BondUnit
	/// and BondWeapon are non-null, mirroring the order in OnClickButtonNextSkill.
	/// </summary>
	void SetNextBottomSkillLabel(UILabel label)
	{
		switch (currentButtomSkill)
		{
			case BottomSkill.LeaderSkill:
				label.text = "Passive";
				break;
			case BottomSkill.PassiveSkill:
				if (mUnitData.BondUnit != null)
				{
					label.text = "Bond";
				}
				else if (mUnitData.BondWeapon != null)
				{
					label.text = "Weapon";
				}
				else
				{
					label.text = "Leader";
				}
				break;
			case BottomSkill.BondUnitSkill:
				if (mUnitData.BondWeapon != null)
				{
					label.text = "Weapon";
				}
				else
				{
					label.text = "Leader";
				}
				break;
			case BottomSkill.BondWeaponSkill:
				label.text = "Leader";
				break;
		}
	}

    /// <summary>
    /// Clears the shown sprite and forgets its codename, so the next loadImage reloads the image.
    /// It then asks Unity to unload assets that are no longer referenced.
    /// </summary>
    public void Clean()
    {
        unitSprite.sprite2D = null;
        lastImageUnitCodename = null;
        Resources.UnloadUnusedAssets();
    }
}
