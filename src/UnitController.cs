using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GlobalEnum;

/// <summary>
/// The unit list of the unit page: the hero's icon first in the grid, then one icon per owned
/// unit in the current sort order. UnitIcon[i] is the icon whose UnitIcon.Index is i.
/// </summary>
public class UnitController : MonoBehaviour {

	public UIScrollView ScrollView;
	public UIGrid UnitGrid;
	public UILabel BottomText;
	public GameObject MissionCursor1;

	[HideInInspector]
	public GameObject[] UnitIcon = new GameObject[0];

	// The list is rebuilt only when this is set; otherwise Render repaints the icons it has.
	[HideInInspector]
	public bool MustRender = true;

	private GameObject UnitIconPrototype;
	private GameObject CharacterIconPrototype;
	private Coroutine RenderCoroutine;

	public void Show() {
		Show(() => { });
	}

	public void Show(Action cb) {
		Utils.Show(gameObject);
		Render(cb);
	}

	public void Render() {
		Render(() => { });
	}

	public void Render(Action cb) {
		if (RenderCoroutine != null) {
			StopCoroutine(RenderCoroutine);
		}
		RenderCoroutine = StartCoroutine(render(cb));
	}

	private IEnumerator render(Action cb) {
		BottomText.text = GameManager.instance.SortBy.Label();

		if (MustRender) {
			if (UnitIconPrototype == null) {
				ResourceRequest requestUnitIcon = Resources.LoadAsync<GameObject>("Unit");
				yield return requestUnitIcon;
				UnitIconPrototype = requestUnitIcon.asset as GameObject;
			}
			if (CharacterIconPrototype == null) {
				ResourceRequest requestCharacterIcon = Resources.LoadAsync<GameObject>("Main/Unit/CharacterIcon");
				yield return requestCharacterIcon;
				CharacterIconPrototype = requestCharacterIcon.asset as GameObject;
			}

			Utils.ClearGrid(UnitGrid);

			GameObject character = Instantiate(CharacterIconPrototype) as GameObject;
			UnitGrid.AddChild(character.transform);
			character.transform.localScale = Vector3.one;

			List<Unit> units = GameManager.instance.UserObj.OUnit.Sorted;
			UnitIcon = new GameObject[units.Count];
			for (int i = 0; i < units.Count; i++) {
				GameObject icon = Instantiate(UnitIconPrototype) as GameObject;
				icon.name = units[i].StorageID.ToString();
				UnitGrid.AddChild(icon.transform);
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIDragScrollView>().scrollView = ScrollView;

				UnitIcon unitIcon = icon.GetComponent<UnitIcon>();
				unitIcon.Index = i;
				unitIcon.StorageID = units[i].StorageID;
				unitIcon.Image.sprite2D = IconManager.instance.Get(units[i].Data.CodeName, "unit");
				UnitIcon[i] = icon;
			}
			MustRender = false;
		}

		Paint();
		UnitGrid.Reposition();
		RenderCoroutine = null;
		cb();
	}

	/// <summary>
	/// Labels, borders and markers follow the units' current data and the current sort.
	/// </summary>
	private void Paint() {
		CharacterIcon characterIcon = UnitGrid.GetChild(0).GetComponent<CharacterIcon>();
		characterIcon.SetBorder();
		characterIcon.SetImage();
		characterIcon.SetEnahnce(GameManager.instance.UserObj.Character.CurrentJob);
		characterIcon.setInfo();
		characterIcon.UnSetWarning();

		OUnit ounit = GameManager.instance.UserObj.OUnit;
		for (int i = 0; i < UnitIcon.Length; i++) {
			UnitIcon unitIcon = UnitIcon[i].GetComponent<UnitIcon>();
			if (!ounit.Units.ContainsKey(unitIcon.StorageID.ToString())) {
				continue;
			}
			Unit unit = ounit.Unit(unitIcon.StorageID);
			unitIcon.CanClick = true;
			unitIcon.unsetWarning();
			Utils.Hide(unitIcon.BaseLogo.gameObject);
			unitIcon.RedCircleNumber.SetActive(false);
			unitIcon.setBorder(unit.Element);
			unitIcon.setInfo(unit);
			unitIcon.setEnhance(unit);
			unitIcon.SetInParty();
			unitIcon.SetFavorite();
		}
	}

	public void ChangeSort() {
		GameManager.instance.SortBy = GameManager.instance.SortBy.Next();
		MustRender = true;
		Render();
	}

	public void EnableAllBuntton() {
		foreach (UnitMenuBarButton button in UnitPanel.instance.GetComponentsInChildren<UnitMenuBarButton>(true)) {
			button.GetComponent<UIButton>().isEnabled = true;
		}
	}

	public void DisableAllButton() {
		DisableAllButton(string.Empty);
	}

	/// <summary>
	/// Every menu bar button is disabled except the one named, which stays the way out of the
	/// mode just entered.
	/// </summary>
	public void DisableAllButton(string except) {
		foreach (UnitMenuBarButton button in UnitPanel.instance.GetComponentsInChildren<UnitMenuBarButton>(true)) {
			button.GetComponent<UIButton>().isEnabled = button.name == except;
		}
	}
}
