using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The list of owned units from which one is put on the team slot picked on the team page
/// (UnitPanel.UnitSelecting).
/// </summary>
public class TeamSelectController : MonoBehaviour {

	public UIScrollView ScrollView;
	public UIGrid Grid;

	private GameObject UnitIconPrototype;

	public void Show(Action cb) {
		Utils.Show(gameObject);
		StartCoroutine(render(cb));
	}

	private IEnumerator render(Action cb) {
		if (UnitIconPrototype == null) {
			ResourceRequest requestUnitIcon = Resources.LoadAsync<GameObject>("Unit");
			yield return requestUnitIcon;
			UnitIconPrototype = requestUnitIcon.asset as GameObject;
		}

		Utils.ClearGrid(Grid);
		List<Unit> units = GameManager.instance.UserObj.OUnit.Sorted;
		for (int i = 0; i < units.Count; i++) {
			GameObject obj = Instantiate(UnitIconPrototype) as GameObject;
			obj.name = units[i].StorageID.ToString();
			Grid.AddChild(obj.transform);
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<UIDragScrollView>().scrollView = ScrollView;

			UnitIcon icon = obj.GetComponent<UnitIcon>();
			icon.Index = i;
			icon.StorageID = units[i].StorageID;
			icon.Image.sprite2D = IconManager.instance.Get(units[i].Data.CodeName, "unit");
			icon.setBorder(units[i].Element);
			icon.setInfo(units[i]);
			icon.setEnhance(units[i]);
			icon.SetInParty();
			icon.SetFavorite();
		}
		Grid.Reposition();
		ScrollView.ResetPosition();
		cb();
	}

	/// <summary>
	/// Puts the unit on the selected slot of the active team; null or -1 empties the slot. A unit
	/// already elsewhere in the team trades places with the slot's old unit.
	/// </summary>
	public void TeamUpdate(int? StorageID) {
		Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		int position = UnitPanel.instance.UnitSelecting;

		if (StorageID.HasValue && StorageID.Value > -1) {
			int from = team.TeamUnitStorageID.IndexOf(StorageID.Value);
			if (from > -1) {
				team.TeamUnitStorageID[from] = team.TeamUnitStorageID[position];
			}
			team.TeamUnitStorageID[position] = StorageID.Value;
		} else {
			team.TeamUnitStorageID[position] = null;
		}
		// The shown team's icons follow at once: the caller reads their units for the bonds next.
		GameObject shown;
		if (UnitPanel.instance.TeamController.Teams.TryGetValue(team.TeamID.ToString(), out shown)) {
			shown.GetComponent<TeamInfo>().SetInfo(team);
		}
	}
}
