/*
 * Shows the unlock screen for one job: name, stats, rarity, pictures, zeny cost, prerequisite jobs
 * and material units. The unlock button is enabled only when the cost, material and prerequisite
 * checks all pass. Render takes JobData, stores its ID and loads the images. ReRender repeats the
 * checks from the stored ID without reloading the images. Each check writes its own labels and may
 * set Status to its error, and the button hands off to UnitPanel's fuse flow.
 */
using UnityEngine;
using System.Collections.Generic;

public class JobUnlockController : MonoBehaviour 
{
	public UILabel Condition;
	public UILabel Cost;
	public UILabel Status;
	public UILabel NewJobName;
	public UILabel NewJobHP;
	public UILabel NewJobATK;
	public UILabel NewJobDEF;
	public UILabel NewJobREC;
	public UISprite NewJobStar;
	public UISprite NewJobBorder;
	public ImageHelper CurrentJobImage;
	public ImageHelper NewJobImage;
	public JobMaterialIcon[] MaterialUnits;
	public UIButton ButtonUnlock;
	
	[HideInInspector]public int CurrentJobID;

	void OnEnable()
	{
		// ShowOver(20) runs on enable; OnDisable passes 5 unless the info panel exists.
		Navigation.instance.ShowOver(20);
	}

	public void Render(JobData data)
	{
		CurrentJobID = data.ID;
		
		Status.text = string.Empty;
		
		NewJobName.text = data.JobName(GameManager.instance.UserObj.Character.Gender);
		SetStatus(data);
		
		NewJobStar.spriteName = "icon_unitstar_" + data.Rarity;
		
		// One sprite name serves both the large picture, loaded from a character bundle, and the
		// small icon taken from IconManager.
		string spriteName = data.GetSpriteName(GameManager.instance.UserObj.Character.Gender);
		CurrentJobImage.Load(
			"character/" + spriteName + ".unity3d",
			"info", 
			RenderCurrentJob);

		NewJobImage.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(spriteName, "job");

		// The three checks are arguments, so all run before ConditionCheck and every label gets
		// filled. Requirements runs last, so its message wins in Status when it fails.
		ButtonUnlock.isEnabled = 
			ConditionCheck(
				UnlockCost(data.UnlockCost), 
				Materials(data),
				Requirements(data));
			
		// The screen view is logged only while the NewUserFirstTime pref is 0 or unset.
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("JobUnlock");
		}
	}

	public void ReRender()
	{
		JobData data = GameManager.instance.JobData.get(CurrentJobID);
		
		Status.text = string.Empty;
		
		NewJobName.text = data.JobName(GameManager.instance.UserObj.Character.Gender);
		SetStatus(data);
		
		NewJobStar.spriteName = "icon_unitstar_" + data.Rarity;

		ButtonUnlock.isEnabled = 
			ConditionCheck(
				UnlockCost(data.UnlockCost), 
				Materials(data),
				Requirements(data));
	}

	#region check condition
	/// <summary>
	/// Always writes the cost label. It fails when the user's Zeny is below the cost; an equal
	/// amount passes.
	/// </summary>
	private bool UnlockCost(int cost)
	{
		Cost.text = Utils.NumberFormat(cost);
		if (GameManager.instance.UserObj.Money.Zeny < cost)
		{
			Status.text = Localization.Get("error_not_enough_zeny");
			return false;
		}
		return true;
	}

	private bool Requirements(JobData data)
	{
		bool enough = true;
		Condition.text = string.Empty;
		
		// With no requirements, Condition stays empty and the check passes.
		if(data.Require == null)
		{
			return true;
		}

		for (int i = 0; i < data.Require.Length; i++) 
		{
			string text = "- ";
			// A Level of 0 means the required job must be at its LevelMax. Any other value is a
			// minimum level for a job that must also not be LOCKED.
			if(data.Require[i].Level == 0)
			{
				text += "Mastered " + Utils.UpperCaseFirst(GameManager.instance.JobData.get(data.Require[i].ID).JobName(GameManager.instance.UserObj.Character.Gender));
				if(!GameManager.instance.UserObj.Character.Jobs.ContainsKey(data.Require[i].ID) ||
					GameManager.instance.UserObj.Character.Jobs[data.Require[i].ID].Level < GameManager.instance.JobData.get(data.Require[i].ID).LevelMax)
				{
					// NGUI colour tags mark the line red when unmet and black when met; each line
					// ends with a newline.
					text = "[FF0000]" + text + "[-]\n";
					Status.text = Localization.Get("condition_not_met");
					enough = false;
				}
				else
				{
					text = "[000000]" + text + "[-]\n";
				}
			}
			else
			{
				text += Utils.UpperCaseFirst(GameManager.instance.JobData.get(data.Require[i].ID).JobName(GameManager.instance.UserObj.Character.Gender)) + 
						" Lv." + data.Require[i].Level;
				if(!GameManager.instance.UserObj.Character.Jobs.ContainsKey(data.Require[i].ID) ||
					GameManager.instance.UserObj.Character.Jobs[data.Require[i].ID].Status == GlobalEnum.JobStatus.LOCKED ||
					GameManager.instance.UserObj.Character.Jobs[data.Require[i].ID].Level < data.Require[i].Level)
				{
					text = "[FF0000]" + text + "[-]\n";
					Status.text = Localization.Get("condition_not_met");
					enough = false;
				}
				else
				{
					text = "[000000]" + text + "[-]\n";
				}
			}

			Condition.text += text;
		}

		// Drops the newline after the last requirement line.
		Condition.text = Condition.text.Substring(0, Condition.text.Length - 1);
		return enough;
	}

	private bool ConditionCheck(bool FactA, bool FactB, bool FactC)
	{
		return FactA && FactB && FactC;
	}

	/// <summary>
	/// Rechecked at tap time, excluding mounted units. For example, a need of 2 with 3 owned and 2
	/// mounted leaves 1, so a message box appears and nothing proceeds.
	/// </summary>
	public void ButtonUnlockClick()
	{
		JobData data = GameManager.instance.JobData.get(CurrentJobID);
		if(data.Unlock != null)
		{
			foreach(MaterialData m in data.Unlock)
			{
				List<int> excludes = GameManager.instance.UserObj.OUnit.UnitsMounted;
				if(data.TotalEvoMaterial[m.ID] > GameManager.instance.UserObj.OUnit.CountExclude(m.ID, excludes))
				{
					MessageBoxPanel.instance.Show(
						Localization.Get("cannot_unlock_now"),
						Localization.Get("some_meterail_is_fatorited_or_being_in_team")
					);
					return;
				}
			}
		}
		
		// FusePrepare runs before this panel hides and before PrepareJobUnlock receives the job
		// ID.
		UnitPanel.instance.FusePrepare();
		
		Utils.Hide(gameObject);
		
		UnitPanel.instance.UnitFuse.PrepareJobUnlock(CurrentJobID);
		UnitPanel.instance.UnitFuse.Header.text = "Job Unlock";
	}

	private bool Materials(JobData data)
	{
		// Called before any Checker.Add below, which collects the IDs of materials in short
		// supply.
		UnitPanel.instance.InitChecker();

		if(data.Unlock == null)
		{
			for (int n = 0; n < MaterialUnits.Length; n++)
			{
				Utils.Hide(MaterialUnits[n].gameObject);
			}
			return true;
		}
		
		bool completed = true;
		// Material i fills slot i; slots beyond the material count are hidden.
		for (int i = 0; i < MaterialUnits.Length; i++) 
		{
			if(i < data.Unlock.Length)
			{
				Utils.Show(MaterialUnits[i].gameObject);
				switch(data.Unlock[i].Type)
				{
					case GlobalEnum.MaterialType.UNIT:
						// For jobs above rarity 3, a material unit missing from the user's Unlocks
						// is shown as unknown and counts as missing.
						if(data.Rarity > 3 && !GameManager.instance.UserObj.OUnit.Unlocks.ContainsKey(data.Unlock[i].ID.ToString()))
						{
							MaterialUnits[i].SetUnknow();
							completed = false;
							Status.text = Localization.Get("error_not_enough_material");
						}
						else
						{
							UnitData unitData = GameManager.instance.UnitData.get(data.Unlock[i].ID);
							MaterialUnits[i].SetUnit(unitData);

							// The need is read from TotalEvoMaterial by unit ID and compared with
							// owned units not mounted; a shortfall turns the count red.
							if (GameManager.instance.JobData.get(CurrentJobID).TotalEvoMaterial[unitData.ID] > GameManager.instance.UserObj.OUnit.CountExclude(unitData.ID, GameManager.instance.UserObj.OUnit.UnitsMounted))
							{
								MaterialUnits[i].Bottom.color = Color.red;
								completed = false;
								Status.text = Localization.Get("error_not_enough_material");
								UnitPanel.instance.Checker.Add(data.Unlock[i].ID);
							}
						}
						break;

						default:
							// Only UNIT materials are handled; any other type throws.
							throw new UnityException("Unknown unlock material for " + data.CodeName); 
				}
			}
			else
			{
				MaterialUnits[i].Hide();
			}
		}

		return completed;
	}
	#endregion
	
	private void RenderCurrentJob(Dictionary<string, Sprite> dic)
	{
		// The loaded picture is scaled to 0.66 of its size.
		CurrentJobImage.transform.localScale = Vector3.one * 0.66f;
	}
	
	private void SetStatus(JobData data)
	{
		NewJobHP.text = "HP: " + Utils.NumberFormat(data.HP);
		NewJobATK.text = "ATK: " + Utils.NumberFormat(data.ATK);
		NewJobDEF.text = "DEF: " + Utils.NumberFormat(data.DEF);
		NewJobREC.text = "REC: " + Utils.NumberFormat(data.REC);
	}
	
	public void GetSuggestMaterialDrop(GameObject materialObj)
	{
		// The tapped slot's GameObject name is its index into MaterialUnits and Unlock.
		if(MaterialUnits[int.Parse(materialObj.name)].CurrentState == JobMaterialIcon.MaterialState.KNOWN)
		{
			JobData currentJob = GameManager.instance.JobData.get(CurrentJobID);
			
			if(currentJob.Unlock[int.Parse(materialObj.name)].Type == GlobalEnum.MaterialType.UNIT)
			{
				UnitData material = (UnitData)currentJob.Unlock[int.Parse(materialObj.name)].Data;
				
				// Uses the same visibility rule as Materials: a job of rarity 3 or less, or a unit
				// already in Unlocks.
				if(currentJob.Rarity <= 3 || GameManager.instance.UserObj.OUnit.Unlocks.ContainsKey(material.ID.ToString()))
				{
					string hasInDungeon = GameManager.instance.UserObj.SuggestDungeonDropUnit(material);
					string hasInEvent = GameManager.instance.UserObj.SuggestEventDropUnit(material);
					
					// Dungeon sources and event sources get different colours and are joined by a
					// newline only when both are non-empty.
					string text =
						(hasInDungeon == string.Empty? string.Empty : "[ef4623][b]" + hasInDungeon + "[/b][-]") +
						(hasInDungeon != string.Empty && hasInEvent != string.Empty? "\n" : string.Empty) +
						(hasInEvent == string.Empty? string.Empty : "[5bc3fc][b]" + hasInEvent + "[/b][-]");
					
					MessageBoxPanel.instance.Show(
						Localization.Get("you_can_find_this_material_from"),
						text,
						MessageBoxPanel.Type.OK,
						null,
						null,
						true
					);
				}
			}
		}
	}
	
	public void Clean()
	{
		CurrentJobImage.GetComponent<UI2DSprite>().sprite2D = null;
		NewJobImage.GetComponent<UI2DSprite>().sprite2D = null;
		// Sprite references are cleared first so UnloadUnusedAssets can free those textures.
		Resources.UnloadUnusedAssets();
	}

	void OnDisable()
	{
		if(!UnitAndCharacterInfoPanel.instance)
		{
			Navigation.instance.ShowOver(5);
		}
	}
}
