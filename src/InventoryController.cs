/*
 * Shows the player's stored items as a scrolling grid of icons and runs a sell mode on top of that
 * grid. Render builds one icon per item on its first pass and afterwards only refills the existing
 * icons in the current sort order. ButtonSell switches the town state to selling and calls
 * SellInit, which resets the SellItems map. Selecting an icon adds its full stack, and the amount
 * slider can lower it, while Check keeps the total and the commit button current. ButtonSellCommit
 * may ask for confirmation before SellConfirm sends SellItems to the server, and SellCB forces the
 * next Render to rebuild the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using StringBuilder = System.Text.StringBuilder;

public class InventoryController : MonoBehaviour
{
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public GameObject BottomBar;
	public GameObject Command;
	public GameObject SellBar;
	public Item CurrentSell;
	public GameObject[] Items;

	public BagContainer bagContainer;

	/// <summary>
	/// Maps storage ID to the amount to sell. It is created only in SellInit, so SellInit must run
	/// before SellSelect, SellUnSelect, Check or a commit.
	/// </summary>
	private Dictionary<int, int> SellItems;
	private GlobalEnum.ItemSort SortBy;
	/// <summary>
	/// While true, the next Render clears the grid and instantiates fresh icons. It starts true so
	/// the first Render builds the grid.
	/// </summary>
	private bool MustRender = true;

	public void Show()
	{
		Render();
	}

	/// <summary>
	/// Label for the active sort key. ID is shown as is, and any unlisted enum value gives an empty
	/// string.
	/// </summary>
	string CurrentSort { get {
		switch(SortBy) {
			case GlobalEnum.ItemSort.ACQUIRE:return Localization.Get("acquired");
			case GlobalEnum.ItemSort.COUNT:return Localization.Get("count");
			case GlobalEnum.ItemSort.ID:return "ID";
			case GlobalEnum.ItemSort.NAME:return Localization.Get("name");
			case GlobalEnum.ItemSort.TYPE:return Localization.Get("type");
		}
		return string.Empty;
	}}

	private void Render()
	{
		Command.transform.Find("CapacityBG").Find("BottomLabel").GetComponent<UILabel>().text = Localization.Get("sort") + ": " + CurrentSort;
		GameManager.instance.UserObj.OItem.SetCapacity(Command.transform.Find("CapacityBG").Find("UpperLabel").GetComponent<UILabel>());
		// The first pass creates one icon per item; later passes only refill existing icons, and
		// the grid is rebuilt when the item count no longer matches the number of icons.
		if (!MustRender && GameManager.instance.UserObj.OItem.SortBy(SortBy).Count() != Grid.transform.childCount)
			MustRender = true;
		if (MustRender) {
			Utils.ClearGrid(Grid);
			var items = GameManager.instance.UserObj.OItem.SortBy(SortBy);
			foreach (var eq in items ) {
				var obj = Instantiate(Resources.Load("Item")) as GameObject;
				// Gives every icon a 120 by 120 click area, whatever the size in the prefab.
				obj.GetComponent<BoxCollider>().size = new Vector3(120.0f, 120.0f);

				var icon = obj.GetComponent<ItemIcon>();
				icon.SetInfo(eq);
				icon.SetImage(IconManager.instance.Get(eq.Codename, "item"));

				// make it draggable with the scrollview
				obj.AddComponent<UIDragScrollView>().scrollView = ScrollView;
				var objTransform = obj.transform;
				Grid.AddChild(objTransform);
				// Resets the scale after reparenting so the icon keeps the grid's scale.
				objTransform.localScale = Vector3.one;
			}
			MustRender = false;
		} else {
			var items = GameManager.instance.UserObj.OItem.SortBy(SortBy);
			Transform g = Grid.transform;
			int i = 0;
			foreach ( var eq in items ) {
				ItemIcon icon = g.GetChild(i++).GetComponent<ItemIcon>();
				icon.SetInfo(eq);
				icon.SetImage(IconManager.instance.Get(eq.Codename, "item"));
			}
		}
	}

	public void ButtonManageBag()
	{
		bagContainer.Show();
	}

	public void ButtonAllItems()
	{
		TownPanel.instance.home.EnterInventory();
	}

	public void ButtonSort()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		// Cycles NAME → ACQUIRE → TYPE → COUNT → ID → NAME. Before the first press SortBy holds
		// the enum's default value.
		switch (SortBy) {
			case GlobalEnum.ItemSort.NAME:SortBy = GlobalEnum.ItemSort.ACQUIRE;break;
			case GlobalEnum.ItemSort.ACQUIRE:SortBy = GlobalEnum.ItemSort.TYPE;break;
			case GlobalEnum.ItemSort.TYPE:SortBy = GlobalEnum.ItemSort.COUNT;break;
			case GlobalEnum.ItemSort.COUNT:SortBy = GlobalEnum.ItemSort.ID;break;
			case GlobalEnum.ItemSort.ID:SortBy = GlobalEnum.ItemSort.NAME;break;
		}
		Render();
	}

	public void ButtonSell()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		Navigation.instance.GoTo(Navigation.GamePage.Town);
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY_SELL;
		Navigation.instance.setLabel();
		// Shows the grid, the command area with its cancel button and the sell bar, and hides the
		// normal bottom bar.
		Utils.Show(ScrollView.gameObject, Command, Command.transform.Find("ButtonSellCancel").gameObject, SellBar);
		Utils.Hide(BottomBar);
		SellInit();
	}

	private void CheckDisable()
	{
		var EquipList = GameManager.instance.UserObj.OUnit.EquipedList;
		// Walks the Items array rather than the grid children. Each icon whose storage ID is
		// equipped gets a warning, and SetWarning also blocks clicks on it.
		for (var i = 0; i < Items.Length; i++)
			if (EquipList.Contains(Items[i].GetComponent<ItemIcon>().StorageID))
				Items[i].GetComponent<ItemIcon>().SetWarning("Equiped");
	}

	public void ButtonSellCancel()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Cancel);
		TownPanel.instance.home.EnterInventory();
		var list = Grid.GetChildList();
		foreach (var obj in list)
			obj.GetComponent<ItemIcon>().SetSelected(false);
	}

	public void ButtonSellCommit()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		// The first weapon, armor or pet among the chosen items opens one Yes/No box, whose yes
		// runs SellConfirm, and ends the method. If none is found, the sale goes ahead without
		// asking.
		foreach (var d in SellItems.Keys) {
			switch (GameManager.instance.UserObj.OItem.Item(d).Type) {
				case GlobalEnum.ItemType.WEAPON:
				case GlobalEnum.ItemType.ARMOR:
				case GlobalEnum.ItemType.PET:
					MessageBoxPanel.instance.Show(string.Empty, Localization.Get("confirm_to_sell_equipment"),
					                              MessageBoxPanel.Type.YesNo, SellConfirm);
					return;
				default:
					break;
			}
		}
		SellConfirm();
	}

	public void SellConfirm()
	{
		// Sends the whole storage-ID-to-amount map as a JSON string under the "json" key.
		RequestHelper.sendRequest(ConfigUrl.ItemSell, SellCB, new JSONClass{{"json", Utils.ToJSONClass(SellItems).ToString()}});
	}

	private void SellCB(JSONNode data)
	{
		// Sold items change counts and storage IDs, so the next Render must rebuild the grid
		// instead of refilling it.
		MustRender = true;
		TownPanel.instance.home.EnterInventory();
		if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("ItemSell");
		}
	}

	public void SellInit()
	{
		SellItems = new Dictionary<int, int>();
		SellBar.transform.Find("ButtonSellCommit").GetComponent<UIButton>().isEnabled = false;
		SellBar.transform.Find("TotalZenyLabel").GetComponent<UILabel>().text = "0";
		Utils.Hide(SellBar.transform.Find("PriceLabel").gameObject,
		           SellBar.transform.Find("AmountLabel").gameObject,
		           SellBar.transform.Find("AmountScroll").gameObject);
		CheckDisable();
	}

	public void SellSelect(int StorageID)
	{
		SoundManager.SFX.Play(SoundManager.SFX.Select);
		// Defaults to selling the whole stack. Dictionary.Add throws if this storage ID is already
		// selected, so every select must be paired with SellUnSelect.
		SellItems.Add(StorageID, GameManager.instance.UserObj.OItem.Item(StorageID).Count);
		Utils.Show(SellBar.transform.Find("PriceLabel").gameObject);
		GameManager.instance.UserObj.OItem.Item(StorageID).Data.LabelPrice(SellBar.transform.Find("PriceLabel").GetComponent<UILabel>());
		// The amount slider appears only for stacks above one. A single item always sells its one
		// copy.
		if (GameManager.instance.UserObj.OItem.Item(StorageID).Count > 1)
			ShowAmountScroll(GameManager.instance.UserObj.OItem.Item(StorageID));
		else
			Utils.Hide(SellBar.transform.Find("AmountScroll").gameObject,
			           SellBar.transform.Find("AmountLabel").gameObject);
	}

	void ShowAmountScroll(Item obj)
	{
		Utils.Show(SellBar.transform.Find("AmountScroll").gameObject,
		           SellBar.transform.Find("AmountLabel").gameObject);
		CurrentSell = obj;
		var scroll = SellBar.transform.Find("AmountScroll").GetComponent<UISlider>();
		// A value of 1 means the whole stack, which matches the default amount set in SellSelect.
		scroll.value = 1.0f;
		scroll.onDragFinished = UpdateDic;
	}

	public void UpdateAmount()
	{
		var scroll = SellBar.transform.Find("AmountScroll").GetComponent<UISlider>();
		// Maps slider 0..1 onto 1..Count. For example, Count 5 and value 0.5 give round(0.5 × 4) +
		// 1 = 3.
		SellBar.transform.Find("AmountLabel").GetComponent<UILabel>().text = (Mathf.RoundToInt(scroll.value * (CurrentSell.Count - 1)) +
		                                                                      1).ToString() + Localization.Get("ea");
	}

	public void Check()
	{
		SellBar.transform.Find("ButtonSellCommit").GetComponent<UIButton>().isEnabled = SellItems.Count > 0;
		SellBar.transform.Find("TotalZenyLabel").GetComponent<UILabel>().text = TotalSell.ToString();
	}

	private int TotalSell { get {
		var summ = 0;
		foreach(var d in SellItems.Keys)
			summ += GameManager.instance.UserObj.OItem.Item(d).Data.SellPrice * SellItems[d];
		return summ;
	}}

	private void UpdateDic()
	{
		var scroll = SellBar.transform.Find("AmountScroll").GetComponent<UISlider>();
		// Snaps the slider to steps of 1/Count, then derives the amount. For example, Count 5 and
		// value 0.47 give round(2.35) = 2, so the value becomes 0.4, and the amount is round(0.4 ×
		// 4) + 1 = 3.
		scroll.value = ((float)Mathf.RoundToInt(scroll.value * CurrentSell.Count)) / ((float)CurrentSell.Count);
		SellItems[CurrentSell.StorageID] = Mathf.RoundToInt(scroll.value * (CurrentSell.Count - 1)) + 1;
		Check();
	}

	public void SellUnSelect(int StorageID)
	{
		SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);
		// Removing a storage ID that is not in the map does nothing.
		SellItems.Remove(StorageID);
		Utils.Hide(SellBar.transform.Find("PriceLabel").gameObject,
		           SellBar.transform.Find("AmountScroll").gameObject,
		           SellBar.transform.Find("AmountLabel").gameObject);
	}
}
