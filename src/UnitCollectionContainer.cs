using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The unit collection of the menu: one icon per unit of the game in id order. A unit the player
/// has met shows its image, faded when none is owned now; any other shows only its rarity.
/// </summary>
public class UnitCollectionContainer : MonoBehaviour {

	public UIScrollView ScrollView;
	public UIGrid Grid;

	[HideInInspector]
	public bool MustRender = true;

	public void Show() {
		Utils.Show(gameObject);
		if (MustRender) {
			LoadingPanel.instance.ShowSmall();
			GameManager.instance.StartCoroutine(render());
		}
	}

	public void Hide() {
		Utils.Hide(gameObject);
	}

	/// <summary>
	/// Rebuilds the grid now if it is shown, else the next time it is.
	/// </summary>
	public void Rerender() {
		MustRender = true;
		if (gameObject.activeSelf) {
			Show();
		}
	}

	IEnumerator render() {
		ResourceRequest requestUnitIcon = Resources.LoadAsync<GameObject>("Unit");
		yield return requestUnitIcon;
		GameObject unitIconPrototype = requestUnitIcon.asset as GameObject;

		List<UnitData> units = new List<UnitData>(GameManager.instance.UnitData.ByID.Values);
		units.Sort((a, b) => a.ID.CompareTo(b.ID));

		OUnit ounit = GameManager.instance.UserObj.OUnit;
		Utils.ClearGrid(Grid);
		foreach (UnitData unit in units) {
			GameObject obj = Instantiate(unitIconPrototype) as GameObject;
			obj.name = unit.ID.ToString();
			Grid.AddChild(obj.transform);
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<UIDragScrollView>().scrollView = ScrollView;

			UnitIcon icon = obj.GetComponent<UnitIcon>();
			icon.UnitID = unit.ID;
			icon.StorageID = -1;
			if (ounit.Unlocks.ContainsKey(unit.ID.ToString())) {
				icon.setBorder(unit.Element);
				icon.setStar(unit.Rarity);
				icon.Image.sprite2D = IconManager.instance.Get(unit.CodeName, "unit");
				icon.SetFadeOverlay(!ounit.Find(unit.ID).HasValue);
			} else {
				icon.setUnknowStar(unit.Rarity);
				icon.SetFadeOverlay(false);
				icon.CanClick = false;
			}
		}

		PageController.instance.EndWaitBeforeAnimate();
		yield return null;
		Grid.Reposition();
		ScrollView.ResetPosition();
		LoadingPanel.instance.Hide();
		MustRender = false;
	}
}
