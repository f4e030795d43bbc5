/*
 * Drives the unit evolution screen. Evolve must run first: it sets BaseUnit from the unit selected
 * in UnitPanel and NewUnit from that unit's EvolveTo, and every later method reads both. Evolve
 * then calls Render, which fills the icons and material slots, and Paint, which fills the labels
 * and calls Check to decide whether the evolve button is enabled. Prepare checks capacity and
 * whether enough materials are free, then hands off to the fuse panel. Commit sends the evolve
 * request, and its response loads the result image before the result data is stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvolveController : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel LevelLabel;
	public UILabel HPLabel;
	public UILabel ATKLabel;
	public UILabel DEFLabel;
	public UILabel RECLabel;
	public UILabel CurrentCostLabel;
	public UILabel NextCostLabel;
	public UILabel ConditionLabel;
	public UILabel CostLabel;
	public UISprite UnitStar;
	public UIButton ButtonEvo;
	public GameObject[] MaterialList;
	public ImageHelper BaseUnitImage;
	public GameObject NewUnitImage;
	[HideInInspector] public string OldName;
	[HideInInspector] public Unit BaseUnit;
	[HideInInspector] public UnitData NewUnit;

	/// <summary>
	/// Five slot scripts, filled from the first five MaterialList entries in Render.
	/// GetSuggestMaterialDrop reads their state by slot index.
	/// </summary>
	private MaterialIcon[] MaterialIconScript = new MaterialIcon[5];

	public void Evolve()
	{
		BaseUnit = GameManager.instance.UserObj.OUnit.Unit(UnitPanel.instance.UnitSelecting);
		// EvolveTo.Value throws if the selected unit has no evolved form, so this screen expects a
		// unit that can evolve.
		NewUnit = GameManager.instance.UnitData.get(BaseUnit.Data.EvolveTo.Value);
		// The button starts disabled on each call, and only the final branch of Check turns it
		// back on.
		ButtonEvo.isEnabled = false;

		Render();
		Paint();
	}

	private void Render()
	{
		// The slots stay hidden while they are refilled and are shown again at the end of Render.
		Utils.Hide(MaterialList);

		UnitIcon UnitIconScript = BaseUnitImage.GetComponent<UnitIcon>();
		UnitIconScript.setBorder(BaseUnit.Element);

		UnitStar.spriteName = "star_" + BaseUnit.Data.Rarity;

		UI2DSprite Icon = BaseUnitImage.GetComponent<UI2DSprite>();
		Icon.depth = 9;
		Icon.sprite2D = IconManager.instance.Get(BaseUnit.Data.CodeName, "unit");

		// The new form stays hidden until its asset bundle finishes loading, and the callback then
		// shows it as a dark silhouette.
		Utils.Hide(NewUnitImage);
		gameObject.GetComponent<ImageHelper>().Load(
			"unit/" + NewUnit.CodeName + ".unity3d"
			, new List<string>() { "info" }
			, NewUnitImage
			, (sprites) =>
			{
				LoadUnitNewCompleted();
			});

		//Find Material
		UnitPanel.instance.InitChecker();

		//Clear All Material
		for (var i = 0; i < 5; i++)
		{
			// Every slot is reset before filling, so a slot with no material left over from an
			// earlier unit stays blank.
			MaterialIconScript[i] = MaterialList[i].GetComponent<MaterialIcon>();
			MaterialIconScript[i].HideAll();
		}

		//Find Material
		var j = 0;
		// j advances once per material, so material k goes to slot k. GetSuggestMaterialDrop
		// relies on this by using one index for both arrays.
		foreach (var aMaterial in NewUnit.EvolveMaterial)
		{
			var CurrentMaterial = MaterialIconScript[j];
			// Only UNIT materials are handled. A unit material is revealed when the base rarity is
			// 2 or lower, or when its ID is in Unlocks. Otherwise the slot shows as unknown.
			switch (aMaterial.Type)
			{
				//Unit
				case GlobalEnum.MaterialType.UNIT:

					//Unsring
					if (BaseUnit.Data.Rarity <= 2 || GameManager.instance.UserObj.OUnit.Unlocks.ContainsKey("" + aMaterial.ID))
					{
						//Found
						CurrentMaterial.Found(
							aMaterial.ID,
							GameManager.instance.UserObj.OUnit.CountID(aMaterial.ID),
							NewUnit.TotalEvoMaterial[aMaterial.ID],
							BaseUnit.ID == aMaterial.ID
						);

						//Add Checker
						UnitPanel.instance.Checker.Add(aMaterial.ID);

						//Material Image
						var aMaterialUnit = GameManager.instance.UnitData.ByID["" + aMaterial.ID];
						// The slot's first child holds the material's picture.
						var aMaterialImage = MaterialList[j].transform.GetChild(0).gameObject;
						var aIcon = aMaterialImage.GetComponent<UI2DSprite>();
						aIcon.depth = 3;
						aIcon.sprite2D = IconManager.instance.Get(aMaterialUnit.CodeName, "unit");
						Utils.Show(aMaterialImage);
					}
					else
					{
						CurrentMaterial.Unknown();
					}
					break;
			}
			j++;
		}
		Utils.Show(MaterialList);
	}

	private void LoadUnitNewCompleted()
	{
		Utils.Show(NewUnitImage);
		NewUnitImage.transform.localPosition = new Vector3(0f, 50f, 0f);
		NewUnitImage.transform.localScale = Vector3.one * 0.66f;
		NewUnitImage.GetComponent<UI2DSprite>().color = new Color(0f,0f,0f,0.63523f);
	}

	private void Check(Unit baseUnit, UILabel condition)
	{
		// The checks run in order: max level, then materials, then zeny. Only the first failing
		// check sets a red message. If any check fails, the button stays disabled.
		if (!(baseUnit.LevelMax))
		{
			condition.text = Localization.Get("must_be_level_max");
			condition.color = Color.red;
		}
		else if (NewUnit.EvolveMaterial != null && !(MaterialCheck(NewUnit.EvolveMaterial)))
		{
			condition.text = Localization.Get("error_not_enough_material");
			condition.color = Color.red;
		}
		else if (GameManager.instance.UserObj.Money.Zeny < baseUnit.Data.EvolveCost)
		{
			condition.text = Localization.Get("error_not_enough_zeny");
			condition.color = Color.red;
		}
		else
		{
			ButtonEvo.isEnabled = true;
			condition.text = Localization.Get("ready_to_evolve");
			condition.color = Color.green;
		}
	}

	/// <summary>
	/// Returns false at the first material the user lacks. For example, if 2 copies of ID 10 are
	/// needed, the base unit is ID 10 and the user owns 3, then Found becomes 2 and the check
	/// passes. With 2 owned, Found is 1 and the check fails.
	/// </summary>
	private bool MaterialCheck(MaterialData[] Materials)
	{
		for (var i = 0; i < Materials.Length; i++)
		{
			switch (Materials[i].Type)
			{
				//Unit
				case GlobalEnum.MaterialType.UNIT:

                    int Found = GameManager.instance.UserObj.OUnit.CountID(Materials[i].ID);
					if (Materials[i].ID == BaseUnit.ID) Found--; //Check for Base Unit meterial (Count -1 Become EvolveMaterial count)
					if (Found < NewUnit.TotalEvoMaterial[Materials[i].ID]) return false;
					break;

                // An unrecognised material type is reported to the server and counts as not
                // enough.
                default:
                    Utils.SendErrorToServer("Unknown Material Type: " + Materials[i].Type.ToString());
                    return false;
			}
		}

		return true;
	}
	
	private void Paint()
	{
		NameLabel.text = BaseUnit.Name;
		LevelLabel.text = BaseUnit.LabelLevel;
		HPLabel.text = BaseUnit.LabelHP;
		ATKLabel.text = BaseUnit.LabelATK;
		DEFLabel.text = BaseUnit.LabelDEF;
		RECLabel.text = BaseUnit.LabelREC;
		CurrentCostLabel.text = Localization.Get("cost_bp") + ": " + BaseUnit.Cost.ToString();
		NextCostLabel.text = Localization.Get("cost_bp") + ": " + NewUnit.Cost.ToString();
		// "n0" adds group separators, and any Arabic thousands separator the culture produces is
		// changed to a comma.
		CostLabel.text = BaseUnit.Data.EvolveCost.ToString("n0").Replace("٬", ",");

		Check(BaseUnit, ConditionLabel);
	}

	public void DisableUnit()
	{
		// The first child of the unit grid gets a general warning, separate from the per-icon loop
		// below.
		UnitPanel.instance.UnitController.UnitGrid.GetChild(0).GetComponent<CharacterIcon>().SetWarning("warning_character");

		GameObject[] Units = UnitPanel.instance.UnitController.UnitIcon;
		OUnit OU = GameManager.instance.UserObj.OUnit;
		for (var i = 0; i < Units.Length; i++)
		{
			var UnitIconScript = Units[i].GetComponent<UnitIcon>();
			// Each icon's warning is cleared first, so warnings from an earlier pass do not carry
			// over.
			UnitIconScript.unsetWarning();

			//Cannot Evolve
			if (OU.Unit(UnitIconScript.StorageID).Data.EvolveTo.HasValue)
			{
				if (GameManager.instance.UnitData.get((OU.Unit(UnitIconScript.StorageID).Data.EvolveTo.Value)).EvolveMaterial == null)
                {
                    UnitIconScript.setWarning("warning_cannot_evolve");
                }
			}
			else
			{
                UnitIconScript.setWarning("warning_cannot_evolve");
			}

			//Max Level
			if (OU.Unit(UnitIconScript.StorageID).Data.FamilyID == 0)
            {
                UnitIconScript.setWarning("warning_cannot_evolve");
            }
			else if (!OU.Unit(UnitIconScript.StorageID).Data.EvolveTo.HasValue)
            {
                UnitIconScript.setWarning("warning_max_form");
            }
		}
	}

	public void Prepare()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);

		// When the unit box is over capacity, the over-cap panel opens and evolution stops here.
		if (GameManager.instance.UserObj.OUnit.OverCap)
        {
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
            return;
        }
        
        //checking available eglement...
        foreach (MaterialData each in NewUnit.EvolveMaterial)
        {
        	List<int> UnitsMounted = GameManager.instance.UserObj.OUnit.UnitsMounted;
        	// UnitsMounted builds a new list on each read, so the base unit is added to this pass's
        	// list only: it is excluded from the available count along with team members, and the
        	// add is guarded because the base unit may already be in a team.
        	if (!(UnitsMounted.Contains(BaseUnit.StorageID))) UnitsMounted.Add(BaseUnit.StorageID);
        	// For example, if 2 copies are needed and only 1 is neither in a team nor the base
        	// unit, the error box appears and Prepare stops.
        	if (NewUnit.TotalEvoMaterial[each.ID] > GameManager.instance.UserObj.OUnit.CountExclude(each.ID, UnitsMounted))
        	{
            	MessageBoxPanel.instance.Show(Localization.Get("error_cannot_evolve_now"), Localization.Get("some_meterail_is_fatorited_or_being_in_team"));
                return;
	        }
        }
        
		// These steps run only after every material check passes, and they swap this screen for
		// the fuse panel.
		UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_EVOLVE_PREPARE);
		UnitPanel.instance.UnitFuse.PrepareEvolve();
		Navigation.instance.Hide();
		Utils.Hide(gameObject);
    }

	public void Commit()
	{
		// The name is captured before the request is sent, while BaseUnit still describes the
		// unevolved unit.
		OldName = BaseUnit.Name + " LV.MAX";
		RequestHelper.sendRequest(ConfigUrl.UnitEvolve(BaseUnit.StorageID),
			(data) =>
			{
				SendRequestUnitEvolveComplete(data);
                // The screen is logged only when the preference is 0 or unset.
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                { GoogleAnalyticsV4.instance.LogScreen("UnitEvolve"); }
            }
		);

		// EvoResult runs right after sending and does not wait for the response. ResultData is set
		// later, in LoadUnitFuseCompleted.
		UnitPanel.instance.UnitFuse.EvoResult();
    }

	private void SendRequestUnitEvolveComplete(SimpleJSON.JSONNode data)
	{
        // The response's "id" picks the unit data whose image is loaded into the fuse panel's
        // target.
        UnitPanel.instance.UnitFuse.TargetImage.GetComponent<ImageHelper>().Load(
            "unit/" + GameManager.instance.UnitData.get(data["id"].AsInt).CodeName + ".unity3d",
			"info",
            (aSprite) =>
            {
                LoadUnitFuseCompleted(data);
            }
        );
	}

	private void LoadUnitFuseCompleted(SimpleJSON.JSONNode data)
	{
		UnitPanel.instance.UnitFuse.ResultData = data;

		//Refresh Team
		if (GameManager.instance.UserObj.OUnit.mountedToTeam(BaseUnit.StorageID)) 
            UnitPanel.instance.TeamRefresh = true;
	}
	
	public void GetSuggestMaterialDrop(GameObject materialObj)
	{
		// The GameObject name is parsed as the slot index. Suggestions are offered only for
		// revealed unit materials.
		if (MaterialIconScript[int.Parse(materialObj.name)].CurrentState == MaterialIcon.MaterialState.KNOWN && NewUnit.EvolveMaterial[int.Parse(materialObj.name)].Type == GlobalEnum.MaterialType.UNIT)
		{
			var materialUnit = (UnitData)NewUnit.EvolveMaterial[int.Parse(materialObj.name)].Data;

			//Unsring
			if (BaseUnit.Data.Rarity <= 2 || GameManager.instance.UserObj.OUnit.Unlocks.ContainsKey("" + materialUnit.ID))
			{
				//Get Suggestions
				var dungeonDropText = GameManager.instance.UserObj.SuggestDungeonDropUnit(materialUnit);
				var eventDropText = GameManager.instance.UserObj.SuggestEventDropUnit(materialUnit);

				// Each non-empty source is wrapped in NGUI colour and bold tags, and a newline is
				// added only when both are present. If both are empty, the text is empty.
				var suggestionText =
					(dungeonDropText == string.Empty ? string.Empty : "[ef4623][b]" + dungeonDropText + "[/b][-]") +
					(dungeonDropText != string.Empty && eventDropText != string.Empty ? "\n" : string.Empty) +
					(eventDropText == string.Empty ? string.Empty : "[5bc3fc][b]" + eventDropText + "[/b][-]");

				MessageBoxPanel.instance.Show(Localization.Get("you_can_find_this_material_from"), suggestionText, MessageBoxPanel.Type.OK, null, null, true);
			}
		}
	}

    public void Clean()
    {
        // The sprite reference is dropped first so that UnloadUnusedAssets can release the
        // texture.
        NewUnitImage.GetComponent<UI2DSprite>().sprite2D = null;
        Resources.UnloadUnusedAssets();        
    }
}
