/*
 * Fills the five UnitIcon slots of one team card from a Team, looking units up by storage id in
 * the user's OUnit. SetInfo and SetQuestPrepare differ in how they handle clicks and the
 * character's slot. SetBond marks units whose bond family is among the team's non-reserve units.
 * LoadAllTeamThumbnail downloads unit thumbnails one at a time and then the character's.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TeamInfo : MonoBehaviour
{
	/// <summary>
	/// Index equals the team slot 0–4. Each icon also stores that index as its Position.
	/// </summary>
	public UnitIcon[] Units;
	public int TeamID;
	
	/// <summary>
	/// Every slot is made clickable. Empty slots are cleared so an icon reused from another team
	/// shows nothing stale.
	/// </summary>
	public void SetInfo(Team info)
	{
		OUnit OUnitInfo = GameManager.instance.UserObj.OUnit;
		
		TeamID = info.TeamID;
		
		List<int> FamilyID = info.ListFamilyID;

				for (int i = 0; i < 5; i++) {
						if (info.TeamUnitStorageID [i].HasValue) {
								Units [i].setTeamUnitInfo (OUnitInfo.Unit (info.TeamUnitStorageID [i].Value), false);
						} else {
								Units [i].setEmpty ();
						}
						Units [i].CanClick = true;
						Units [i].Position = i;
				}
	}
	
	public void SetBond(Team team)
	{
		OUnit OUnitInfo = GameManager.instance.UserObj.OUnit;
		
		TeamID = team.TeamID;
		
		for(int y = 0; y < 5; y++)
		{
			if(team.TeamUnitStorageID[y].HasValue)
			{
				Units[y].HideBondActivate();
				
				// Only units whose bond_unit entry is non-empty are checked. The marker shows when
				// that entry's family_id is in the team's non-reserve families, and a missing
				// BondUnit then throws.
				if(Units[y].Data.SkillJSON["bond_unit"].Count > 0)
				{
					
					if(team.ListFamilyIDExcludeReserve.Contains(Units[y].Data.SkillJSON["bond_unit"]["family_id"].AsInt))
					{
						if(Units[y].Data.BondUnit.HasValue)
						{
							Units[y].ShowBondActivate(IconManager.instance.Get(Units[y].Data.BondUnit.Value.CodeName, "unit"));
						}
						else
						{
							throw new UnityException("Cannot find bond unit");
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The character's slot gets the current job's level label and enhancement only when it holds
	/// no unit. Icons are clickable only on the Unit page.
	/// </summary>
	public void SetQuestPrepare(Team team)
	{
		OUnit OUnitInfo = GameManager.instance.UserObj.OUnit;
		TeamID = team.TeamID;
		
		for(int y = 0; y < 5; ++y)
		{
			if(team.TeamUnitStorageID[y].HasValue)
			{
				Units[y].setTeamUnitInfo(OUnitInfo.Unit(team.TeamUnitStorageID[y].Value), false);
			}
			else if(y == team.CharacterPosition)
			{				 
				Units[y].setLabel(GameManager.instance.UserObj.Character.CurrentJob.LabelLevel);
				Units[y].setEnhance(GameManager.instance.UserObj.Character.CurrentJob);
			}
			else
			{
				Units[y].setEmpty();
			}
			
			if(Navigation.instance.Current == Navigation.GamePage.Unit)
			{
				Units[y].CanClick = true;
			}
			else
			{
				Units[y].CanClick = false;
			}
			
			Units[y].Position = y;
		}	
	}
	
	/// <summary>
	/// Each download is awaited before the next starts. The callbacks are empty, so any result
	/// comes from DownloadAndCache itself.
	/// </summary>
	IEnumerator LoadAllTeamThumbnail(Team info)
	{
		for(int i = 0; i < 5; ++i)
		{
			if(info.TeamUnitStorageID[i].HasValue)
			{
				yield return StartCoroutine(Units[i].gameObject.GetComponent<ImageHelper>().DownloadAndCache("unit/" + 
				                                                                                              GameManager.instance.UserObj.OUnit.Unit(info.TeamUnitStorageID[i].Value).Data.CodeName + ".unity3d",
					                     new List<string>{ "thumbnail" }, Units[i].gameObject,
					                     
					                     delegate(Dictionary<string, Sprite> cb)
					                     {
					}));
			}
		}

		UnitIcon character = Units [info.CharacterPosition].GetComponent<UnitIcon>();
		character.setElement (GameManager.instance.UserObj.Character.element);
		
		ImageHelper charImageHelper = character.gameObject.GetComponent<ImageHelper>();
		Utils.Show(charImageHelper.gameObject);
		
		yield return StartCoroutine(charImageHelper.DownloadAndCache("character/" + GameManager.instance.UserObj.Character.CodeName + ".unity3d",
		                     new List<string>{ "thumbnail" }, character.gameObject,
		                     
		                     delegate(Dictionary<string, Sprite> cb)
		                     {
		}));
	}

}
