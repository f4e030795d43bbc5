/*
 * Grid cell for one stored item that keeps its item ID, storage ID and count label. Clicks are
 * routed by TownPanel's current state: in sell mode they toggle selection, and in the two fragment
 * states they select or unselect the icon. Outside the town, a click goes to the battle result
 * background. A warning blocks clicks until SetInfo or UnsetWarning clears it.
 */
using UnityEngine;

public class ItemIcon : MonoBehaviour {
	public UILabel Count;
	public int ID;
	public int StorageID;
	public UI2DSprite Image;
	public GameObject Selected;
	public UILabel Warning;

	bool CanClick;

	public void SetInfo(Item item) {
		ID = item.ID;
		StorageID = item.StorageID;
		Count.text = "x" + item.Count;
		CanClick = true;
	}
	public void SetImage (Sprite sprite) {
		Image.sprite2D = sprite;
	}

	void OnClick() {
		// CanClick is set false by SetWarning and true again by SetInfo or UnsetWarning.
		if (!CanClick) return;
		if(TownPanel.instance !=null)
			switch(TownPanel.instance.CurrentState) {
				case TownPanel.TownState.HOME_INVENTORY_SELL:ToggleSelect();break;
				case TownPanel.TownState.HOME_INVENTORY_FRAGMENT:SetSelected(true);
															     TownPanel.instance.home.FragmentSelect(StorageID);
															     break;
				case TownPanel.TownState.HOME_INVENTORY_FRAGMENT_SELECTED:
					// Only the icon that holds the current fragment selection can unselect it.
					// Clicks on any other icon are ignored.
					if (StorageID == TownPanel.instance.home.SelectedStorageID) {
						SetSelected(false);
						TownPanel.instance.home.FragmentUnselect();
					}
					break;
			}
		else if (BattleManager.instance != null)
			ResultPanelBackground.instance.OnClick();
	}

	public void SetWarning(string txt) {
		CanClick = false;
		Utils.Show(Warning.gameObject);
		Warning.text = txt;
	}

	public void UnsetWarning() {
		CanClick = true;
		Utils.Hide(Warning.gameObject);
	}

	public void ToggleSelect () {
		// The active state of the Selected marker is the only record of whether this icon is
		// selected.
		SetSelected(!Selected.activeSelf);
	}

	public void SetSelected (bool obj) {
		if(TownPanel.instance !=null)
		{
			if (obj) {
				Utils.Show(Selected);
				if (TownPanel.instance.CurrentState == TownPanel.TownState.HOME_INVENTORY_SELL)
					TownPanel.instance.home.SellSelect(StorageID);
			} else {
				Utils.Hide(Selected);
				if (TownPanel.instance.CurrentState == TownPanel.TownState.HOME_INVENTORY_SELL)
					TownPanel.instance.home.SellUnSelect(StorageID);
			}
			// After each change in sell mode, Check refreshes the total and the commit button.
			if (TownPanel.instance.CurrentState == TownPanel.TownState.HOME_INVENTORY_SELL)
				TownPanel.instance.home.Check();
		}
	}
}
