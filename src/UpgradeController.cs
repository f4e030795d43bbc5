using UnityEngine;
using SimpleJSON;

/// <summary>
/// Picks a base and the units fused into it. For a unit upgrade UpgradeUnits holds the base's
/// storage id first and then the materials; for a character upgrade the hero is the base and
/// UpgradeUnits holds only the materials. Checker and Index hold the materials in selection order,
/// so material number n (the badge on its icon) is Checker[n - 1].
/// </summary>
public class UpgradeController : MonoBehaviour {

	public UILabel LabelCount;
	public UIButton ButtonUpgrade;
	public GameObject MissionCursor;

	[HideInInspector]
	public JSONArray UpgradeUnits = new JSONArray();

	private bool IsCharacter {
		get { return UnitPanel.instance.currentState == UnitPanel.UnitStage.CHARACTER_UPGRADE; }
	}

	// The materials start after the base in a unit upgrade.
	private int MaterialStart {
		get { return IsCharacter ? 0 : 1; }
	}

	/// <summary>
	/// Starts a unit upgrade: nothing is picked and the next unit tapped becomes the base.
	/// </summary>
	public void Upgrade() {
		Reset();
	}

	/// <summary>
	/// Starts a character upgrade: the hero is the base and every unit tapped is a material.
	/// </summary>
	public void CharacterBase() {
		Reset();
	}

	private void Reset() {
		UnitPanel.instance.InitChecker();
		UpgradeUnits = new JSONArray();
		foreach (GameObject g in UnitPanel.instance.UnitController.UnitIcon) {
			UnitIcon icon = g.GetComponent<UnitIcon>();
			icon.RedCircleNumber.SetActive(false);
			Utils.Hide(icon.BaseLogo.gameObject);
		}
		Paint();
	}

	public void UpgradeBase(int StorageID) {
		UnitPanel.instance.InitChecker();
		UpgradeUnits = new JSONArray();
		UpgradeUnits.Add(new JSONData(StorageID));
		Paint();
	}

	private void Paint() {
		int count = UpgradeUnits.Count - (IsCharacter ? 0 : Mathf.Min(1, UpgradeUnits.Count));
		LabelCount.text = count.ToString() + " Units";
		ButtonUpgrade.isEnabled = count > 0;
	}

	/// <summary>
	/// Base selection: material units can't be upgraded; the hero stays tappable to switch to the
	/// character upgrade.
	/// </summary>
	public void UpgradeDisable() {
		UnitPanel.instance.UnitController.UnitGrid.GetChild(0).GetComponent<CharacterIcon>().UnSetWarning();

		OUnit ounit = GameManager.instance.UserObj.OUnit;
		foreach (GameObject g in UnitPanel.instance.UnitController.UnitIcon) {
			UnitIcon icon = g.GetComponent<UnitIcon>();
			if (!ounit.Units.ContainsKey(icon.StorageID.ToString())) {
				continue;
			}
			icon.unsetWarning();
			if (ounit.Unit(icon.StorageID).Data.Type == GlobalEnum.UnitType.Material) {
				icon.setWarning("warning_material_unit");
			}
		}
	}

	/// <summary>
	/// Material selection: favourite units and team members can't be fused away. In a unit upgrade
	/// the base stays tappable (it leads back to base selection) and the hero can't be a material;
	/// in a character upgrade the hero's icon leads back to base selection.
	/// </summary>
	public void UpgradeAddDisable(bool isUnit) {
		CharacterIcon characterIcon = UnitPanel.instance.UnitController.UnitGrid.GetChild(0).GetComponent<CharacterIcon>();
		if (isUnit) {
			characterIcon.SetWarning("warning_character");
		} else {
			characterIcon.UnSetWarning();
		}

		OUnit ounit = GameManager.instance.UserObj.OUnit;
		foreach (GameObject g in UnitPanel.instance.UnitController.UnitIcon) {
			UnitIcon icon = g.GetComponent<UnitIcon>();
			if (!ounit.Units.ContainsKey(icon.StorageID.ToString())) {
				continue;
			}
			icon.unsetWarning();
			if (isUnit && IsBase(icon)) {
				continue;
			}
			if (ounit.Unit(icon.StorageID).IsFavorite) {
				icon.setWarning("warning_favorite_unit");
			} else if (ounit.mountedToTeam(icon.StorageID)) {
				icon.setWarning("warning_unit_in_team");
			}
		}
		Paint();
	}

	private bool IsBase(UnitIcon icon) {
		return !IsCharacter && UpgradeUnits.Count > 0 && UpgradeUnits[0].AsInt == icon.StorageID;
	}

	/// <summary>
	/// A tap on a picked unit takes it out (the base goes back to base selection); any other unit
	/// is added as the next material.
	/// </summary>
	public void Check(UnitIcon current) {
		if (IsBase(current) || UnitPanel.instance.Checker.Contains(current.StorageID)) {
			SoundManager.SFX.Play(SoundManager.SFX.Cancel);
			current.UpgradeRemove();
		} else {
			SoundManager.SFX.Play(SoundManager.SFX.Select);
			current.UpgradeAdd();
		}
	}

	public void CheckCharacter(UnitIcon current) {
		Check(current);
	}

	public void Add(UnitIcon current) {
		UnitPanel.instance.Checker.Add(current.StorageID);
		UnitPanel.instance.Index.Add(current.Index);
		UpgradeUnits.Add(new JSONData(current.StorageID));
		Paint();
	}

	public void AddCharacter(UnitIcon current) {
		Add(current);
	}

	/// <summary>
	/// number is 1-based. The materials picked after it move down one place and get their new
	/// numbers, as in the sell list.
	/// </summary>
	public void Remove(int number) {
		GameObject[] UnitIcons = UnitPanel.instance.UnitController.UnitIcon;

		UpgradeUnits.Remove(MaterialStart + number - 1);
		UnitPanel.instance.Checker.RemoveAt(number - 1);

		for (int j = number; j < UnitPanel.instance.Index.size; j++) {
			UnitIcons[UnitPanel.instance.Index[j]].GetComponent<UnitIcon>().setNumber(j);
		}

		UnitPanel.instance.Index.RemoveAt(number - 1);
		UnitPanel.instance.Counter -= 1;
		Paint();
	}

	/// <summary>
	/// True when any material has rarity 3 or more, which asks for a confirmation first.
	/// </summary>
	public bool FoundRareUnit {
		get { return FoundRare(1); }
	}

	public bool FoundRareCharacter {
		get { return FoundRare(0); }
	}

	private bool FoundRare(int start) {
		for (int i = start; i < UpgradeUnits.Count; i++) {
			if (GameManager.instance.UserObj.OUnit.Unit(UpgradeUnits[i].AsInt).Rarity >= 3) {
				return true;
			}
		}
		return false;
	}

	private JSONArray Materials(int start) {
		JSONArray materials = new JSONArray();
		for (int i = start; i < UpgradeUnits.Count; i++) {
			materials.Add(new JSONData(UpgradeUnits[i].AsInt));
		}
		return materials;
	}

	/// <summary>
	/// The result screen opens at once; ResultData is filled when the server answers.
	/// </summary>
	public void Commit() {
		int baseStorageID = UpgradeUnits[0].AsInt;
		RequestHelper.sendRequest(ConfigUrl.UnitUpgrade + baseStorageID, (data) => {
			UnitPanel.instance.UnitController.MustRender = true;
			if (GameManager.instance.UserObj.OUnit.mountedToTeam(baseStorageID)) {
				UnitPanel.instance.TeamRefresh = true;
			}
			UnitPanel.instance.UnitFuse.ResultData = data;
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen("UnitUpgrade");
			}
		}, new JSONClass() { { "json", Materials(1).ToString() } });
		UnitPanel.instance.UnitFuse.UpgradeResult();
	}

	public void CommitCharacter() {
		RequestHelper.sendRequest(ConfigUrl.CharacterUpgrade, (data) => {
			UnitPanel.instance.UnitController.MustRender = true;
			UnitPanel.instance.UnitFuse.ResultData = data;
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen("CharacterUpgrade");
			}
		}, new JSONClass() { { "json", Materials(0).ToString() } });
		UnitPanel.instance.UnitFuse.CharacterUpgradeResult();
	}
}
