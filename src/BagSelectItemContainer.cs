using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Picks the usable items of the active bag from the ones the player owns. A click puts an item in
/// the bag or takes it out at once; OnDone runs when the player is done, so the caller can redraw
/// its bag. The static instance is set in Awake and cleared in OnDestroy.
/// </summary>
public class BagSelectItemContainer : MonoBehaviour {
	public static BagSelectItemContainer instance;

	public GameObject Container;
	public UILabel BagNumberLabel;
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public UILabel SlotLabel;

	[HideInInspector]
	public Action OnDone;

	/// <summary>
	/// A bag holds five slots, as BagContainer shows them.
	/// </summary>
	private const int SlotCount = 5;

	private GameObject itemIconPrototype;
	private List<ItemIcon> ItemIcons = new List<ItemIcon>();

	void Awake () {
		instance = this;
		itemIconPrototype = Resources.Load<GameObject>("Item");
	}

	private ItemSet ActiveSet {
		get {
			return GameManager.instance.UserObj.OItem.Sets[GameManager.instance.UserObj.ActiveBagID.ToString()];
		}
	}

	public void Render () {
		Render(null);
	}

	/// <summary>
	/// One icon for each usable item kind owned, those in the active bag marked selected.
	/// </summary>
	public void Render (Action cb) {
		Utils.Show(Container);
		BagNumberLabel.text = Localization.Get("bag") + " " + GameManager.instance.UserObj.ActiveBagID;
		Utils.ClearGrid(Grid);
		ItemIcons = new List<ItemIcon>();

		List<int> shown = new List<int>();
		foreach (Item item in GameManager.instance.UserObj.OItem.SortBy(GlobalEnum.ItemSort.ID)) {
			if (item.Type != GlobalEnum.ItemType.USABLE || shown.Contains(item.ID)) {
				continue;
			}
			shown.Add(item.ID);

			GameObject g = Instantiate(itemIconPrototype) as GameObject;
			g.name = item.ID.ToString();
			g.GetComponent<UIDragScrollView>().scrollView = ScrollView;
			ItemIcon itemIcon = g.GetComponent<ItemIcon>();
			itemIcon.SetInfo(new Item(item.StorageID, item.ID, GameManager.instance.UserObj.OItem.CountByID(item.ID)));
			itemIcon.SetImage(IconManager.instance.Get(item.Codename, "item"));
			UIEventListener.Get(g).onClick = OnClickItem;
			ItemIcons.Add(itemIcon);
			Grid.AddChild(g.transform);
			g.transform.localScale = Vector3.one;
		}
		ScrollView.ResetPosition();
		UpdateSelected();

		if (cb != null) {
			cb();
		}
	}

	private List<int> BagItemIDs {
		get {
			List<int> ids = new List<int>();
			foreach (UsableSlot slot in ActiveSet.Slot) {
				ids.Add(slot.ItemID);
			}
			return ids;
		}
	}

	private void UpdateSelected () {
		List<int> ids = BagItemIDs;
		foreach (ItemIcon itemIcon in ItemIcons) {
			if (ids.Contains(itemIcon.ID)) {
				Utils.Show(itemIcon.Selected);
			} else {
				Utils.Hide(itemIcon.Selected);
			}
		}
		SlotLabel.text = ids.Count + "/" + SlotCount;
	}

	/// <summary>
	/// Puts the item in the bag, or takes it out; a full bag takes no more.
	/// </summary>
	public void OnClickItem (GameObject item) {
		int ID = int.Parse(item.name);
		List<int> ids = BagItemIDs;
		if (ids.Contains(ID)) {
			SoundManager.SFX.Play(SoundManager.SFX.Cancel);
			ids.Remove(ID);
		} else if (ids.Count < SlotCount) {
			SoundManager.SFX.Play(SoundManager.SFX.Select);
			ids.Add(ID);
		} else {
			return;
		}
		ActiveSet.Update(ids);
		UpdateSelected();
	}

	public void Done () {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		if (OnDone != null) {
			OnDone();
		}
		// In battle preparation the bag steps back to the prepare view as the navigation's back
		// does there, and that step hides this container.
		if (PreparePanel.instance != null && PreparePanel.instance.CurrentState == PreparePanel.PrepareState.ManageBag) {
			Navigation.instance.BackButton();
			return;
		}
		Hide();
	}

	public void Hide () {
		Destroy(gameObject);
	}

	void OnDestroy () {
		instance = null;
		itemIconPrototype = null;
	}
}
