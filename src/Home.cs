/*
 * Runs the town home screen and its item inventory. It moves between the town view, the home main
 * page, the inventory list, sell mode, fragment mode and the bag pages. Each move records its
 * screen in TownPanel.instance.CurrentState, set between Navigation.GoTo and Navigation.setLabel.
 * UpdateInventoryListScrollView reads that state to re-anchor the list, so it must run after the
 * state changes. Sell choices build up in SellItems (storage ID to amount), are totalled by
 * TotalSell and are posted as JSON on commit. Icons are cloned from a prefab that Start loads
 * asynchronously, so RenderInventoryList needs that load to have finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Home : MonoBehaviour {
	public GameObject MainContainer;
	public UILabel SpeechLabel;

	public GameObject InventoryContainer;
	public UIScrollView InventoryScrollView;
	public UIGrid InventoryGrid;
	public UILabel ItemCountLabel;
	public UILabel SortTypeLabel;

	public GameObject InventoryBottomBar;
	public UIButton ButtonSort;
	public UIButton ButtonSell;
	public UIButton ButtonFragment;


	public GameObject ButtonSellCancel;
	public GameObject SellBar;

	public GameObject ButtonFragmentCancel;
	public GameObject FragmentBar;

	public GameObject BagContainer;
	public UIScrollView BagScrollView;
	public UIGrid BagGrid;
	public UILabel BagNumberLabel;

	public Transform PaginationContainer;

	public FuseController fuseController;

	[HideInInspector]
	public List<ItemIcon> InventoryItemIcons = new List<ItemIcon> ();

	/// <summary>
	/// Sent as one JSON string to TownCraft when Hide runs with a non-empty array. It is replaced
	/// by an empty array only when that request's callback fires.
	/// </summary>
	private JSONArray PostData = new JSONArray();



	[HideInInspector]
	public int SelectedStorageID = -1;

	[HideInInspector]
	public Item CurrentSell;

	[HideInInspector]
	public System.Action AfterShow;

	/// <summary>
	/// Maps a storage ID to the amount to sell. It is recreated on entering sell mode and after
	/// each completed sale.
	/// </summary>
	private Dictionary<int, int> SellItems;
	private GlobalEnum.ItemSort SortBy;

	private GameObject itemIconPrototype;

	/// <summary>
	/// Resources.LoadAsync returns at once, and yielding on the request resumes this coroutine only
	/// after the "Item" prefab has loaded. Until then itemIconPrototype stays null.
	/// </summary>
	private IEnumerator LoadResources()
	{
		ResourceRequest request = Resources.LoadAsync<GameObject>("Item");
		yield return request;
		itemIconPrototype = request.asset as GameObject;

	}

	// Use this for initialization
	void Start () {
		// Start does not wait for the load, so the prototype arrives some frames later.
		StartCoroutine (LoadResources ());
	}

	public void Show () {
		Utils.Show (gameObject);
		SoundManager.SFX.Play (SoundManager.SFX.Menu);

		// AnimateTownToMainBefore and AnimateTownToMainAfter are passed as the before and after
		// hooks of the slide from the town container to MainContainer.
		PageController.instance.AnimateSubPageForword (
			TownPanel.instance.TownContainer,
			MainContainer,
			() => {
				AnimateTownToMainBefore();
			},
			() => {
				AnimateTownToMainAfter();
			}
		);

		// A NewUserFirstTime of 1 or 2 logs a tutorial screen and 0 logs the normal screen. Any
		// other value logs nothing.
		if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1){
			GoogleAnalyticsV4.instance.LogScreen("TownHomeTutorialNewUser1");
		}
		else if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2){
			GoogleAnalyticsV4.instance.LogScreen("TownHomeTutorialNewUser2");
		}
		else if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0){
			GoogleAnalyticsV4.instance.LogScreen("TownHome");
		}

	}

	private void AnimateTownToMainBefore ()
	{
		// Town changes left in TownPanel.PostData are flushed to TownLeave. The buffer is replaced
		// before the request goes out, so entries added later go into a new batch.
		if (TownPanel.instance.PostData.Count > 0) {
			JSONClass postData = new JSONClass ();
			postData.Add ("json", TownPanel.instance.PostData.ToString ());
			TownPanel.instance.PostData = new JSONClass ();
			LoadingPanel.instance.ShowSmall ();
			RequestHelper.sendRequest (ConfigUrl.TownLeave, (JSONNode data2) => {
				LoadingPanel.instance.Hide ();
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0){
					GoogleAnalyticsV4.instance.LogScreen("TownLeave");
				}
			}, postData);
		}

		// Every state change in this class uses the same order: GoTo, then set CurrentState, then
		// setLabel.
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME;
		Navigation.instance.setLabel ();

		SpeechLabel.text = Localization.Get ("home_speech");
		TownPanel.instance.ReplacePlayerName (SpeechLabel);
		MenuBarController.instance.Show ();

		// The bag selection container exists only after ManageBagReal has instantiated it, hence
		// the null check.
		if (BagSelectItemContainer.instance != null)
			BagSelectItemContainer.instance.Hide();
	}

	private void AnimateTownToMainAfter ()
	{
		TownPanel.instance.CurrentPageGameObject = MainContainer;
		if (AfterShow != null) {
			AfterShow ();
			// Clearing the hook after it runs keeps it from firing on a later Show.
			AfterShow = null;
		}
	}

	public void Hide () {
		// The page is hidden without waiting for the TownCraft response. The loading panel is
		// closed in the completion handler.
		if (PostData.Count > 0) {
			LoadingPanel.instance.ShowSmall ();
			RequestHelper.sendRequest (ConfigUrl.TownCraft, (data) => {
				SendRequesTownCraftCompleted();
			}, new JSONClass {{
					"json", PostData.ToString ()
				}});
		}

		// BagContainer is hidden as well, so the bag page does not stay visible after leaving
		// home.
		Utils.Hide (new GameObject[] { gameObject, BagContainer });
	}

	private void SendRequesTownCraftCompleted ()
	{
		PostData = new JSONArray();
		LoadingPanel.instance.Hide ();
	}

	public void EnterInventory () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		// The list is built before the slide, so the grid is already filled when it comes into
		// view.
		RenderInventoryList ();
		PageController.instance.AnimateSubPageForword (
			MainContainer,
			InventoryContainer,
			AnimateMainToInventoryBefore,
			AnimateMainToInventoryAfter
		);
	}

	private void AnimateMainToInventoryBefore ()
	{
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY;
		Navigation.instance.setLabel ();
	}

	private void AnimateMainToInventoryAfter ()
	{
		TownPanel.instance.CurrentPageGameObject = InventoryContainer;
		if (AfterEnterInventory != null) {
			AfterEnterInventory ();
			AfterEnterInventory = null;
		}
	}

	/// <summary>
	/// Label for the active sort, shown as "sort: …". ID is shown as is, and the other sorts are
	/// localized.
	/// </summary>
	private string CurrentSort {
		get {
			switch(SortBy) {
			case GlobalEnum.ItemSort.ACQUIRE: return Localization.Get("acquired");
			case GlobalEnum.ItemSort.COUNT: return Localization.Get("count");
			case GlobalEnum.ItemSort.ID: return "ID";
			case GlobalEnum.ItemSort.NAME: return Localization.Get("name");
			case GlobalEnum.ItemSort.TYPE: return Localization.Get("type");
			default: return string.Empty;
			}
		}
	}

	public void RenderInventoryList () {

		Utils.Show (InventoryContainer);
		SortTypeLabel.text = Localization.Get("sort") + ": " + CurrentSort;
		GameManager.instance.UserObj.OItem.SetCapacity (ItemCountLabel);
		// The grid is cleared and the icon list replaced together, so InventoryItemIcons holds
		// exactly the icons now in the grid.
		Utils.ClearGrid (InventoryGrid);
		InventoryItemIcons = new List<ItemIcon> ();
		List<Item> items = GameManager.instance.UserObj.OItem.SortBy (SortBy);

		foreach (Item item in items) {

			GameObject g = Instantiate(itemIconPrototype) as GameObject;
			// Each icon drags the inventory scroll view, and its collider is set to a 120-unit
			// cube for touch.
			g.GetComponent<UIDragScrollView> ().scrollView = InventoryScrollView;
			g.GetComponent<BoxCollider> ().size = Vector3.one * 120;

			ItemIcon itemIcon = g.GetComponent<ItemIcon> ();
			InventoryItemIcons.Add (itemIcon);
			itemIcon.SetInfo (item);
			itemIcon.SetImage (IconManager.instance.Get (item.Codename, "item"));

			Transform t = g.transform;
			InventoryGrid.AddChild (t);
		}
		// After a rebuild the list returns to its start, and the bottom anchor is fitted to
		// whatever bar the current state shows.
		InventoryScrollView.ResetPosition ();
		UpdateInventoryListScrollView ();

	}

	/// <summary>
	/// Pins the scroll panel's bottom edge to the bar visible in the current state. Relative 1 is
	/// the top of that target and 0 is its bottom. States not listed, such as HOME_BAG, leave the
	/// anchor unchanged but still reset it.
	/// </summary>
	private void UpdateInventoryListScrollView () {
		UIPanel panel = InventoryScrollView.GetComponent<UIPanel> ();
		switch (TownPanel.instance.CurrentState) {
		case TownPanel.TownState.HOME:
		case TownPanel.TownState.HOME_INVENTORY:
			panel.bottomAnchor.Set (InventoryBottomBar.transform.GetChild (0), 1f, 0);
			break;
		case TownPanel.TownState.HOME_INVENTORY_SELL:
			// In sell mode the list stops above the amount slider while it is shown, and otherwise
			// above the whole sell bar.
			Transform amountScroll = SellBar.transform.FindChild ("AmountScroll");
			if (amountScroll.gameObject.activeSelf) {
				panel.bottomAnchor.Set (amountScroll, 1f, 0);
			} else {
				panel.bottomAnchor.Set (SellBar.transform, 1f, 0);
			}
			break;
		case TownPanel.TownState.HOME_INVENTORY_FRAGMENT:
			panel.bottomAnchor.Set (InventoryBottomBar.transform.GetChild (0), 0f, 0);
			break;
		case TownPanel.TownState.HOME_INVENTORY_FRAGMENT_SELECTED:
			panel.bottomAnchor.Set (FragmentBar.transform, 1f, 0);
			break;
		}
		panel.ResetAndUpdateAnchors();
	}

	public void OnClickButtonSort () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		// Cycles NAME, ACQUIRE, TYPE, COUNT, ID and back to NAME. Any other value leaves SortBy
		// unchanged.
		switch (SortBy) {
		case GlobalEnum.ItemSort.NAME:		SortBy = GlobalEnum.ItemSort.ACQUIRE;	break;
		case GlobalEnum.ItemSort.ACQUIRE:	SortBy = GlobalEnum.ItemSort.TYPE;		break;
		case GlobalEnum.ItemSort.TYPE:		SortBy = GlobalEnum.ItemSort.COUNT;		break;
		case GlobalEnum.ItemSort.COUNT:		SortBy = GlobalEnum.ItemSort.ID;		break;
		case GlobalEnum.ItemSort.ID:		SortBy = GlobalEnum.ItemSort.NAME;		break;
		}
		RenderInventoryList ();
		GoogleAnalyticsV4.instance.LogEvent("Town", "Item", "Sort", 1);
	}

	public void OnClickButtonSell () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY_SELL;
		Navigation.instance.setLabel ();
		Utils.Show (new GameObject [] { ButtonSellCancel, SellBar });
		Utils.Hide (InventoryBottomBar);
		ButtonSort.isEnabled = false;
		ButtonFragment.isEnabled = false;

		SellItems = new Dictionary<int, int> ();

		// Commit stays disabled and the total reads 0 until Check sees a selection.
		SellBar.transform.FindChild("ButtonSellCommit").GetComponent<UIButton>().isEnabled = false;
		SellBar.transform.FindChild("TotalZenyLabel").GetComponent<UILabel>().text = "0";

		Utils.Hide (new GameObject [] {
			SellBar.transform.FindChild("PriceLabel").gameObject,
			SellBar.transform.FindChild("AmountLabel").gameObject,
			SellBar.transform.FindChild ("AmountScroll").gameObject
		});

		// ItemCheckWarning reads this list, so it must be filled before the ForEach below.
		Equiped = GameManager.instance.UserObj.OUnit.EquipedList;

		InventoryItemIcons.ForEach (ItemCheckWarning);
		UpdateInventoryListScrollView ();
		GoogleAnalyticsV4.instance.LogEvent("Town", "Item", "ItemSell", 1);
	}

	public void OnClickButtonFragment () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY_FRAGMENT;
		Navigation.instance.setLabel ();
		Utils.Hide (InventoryBottomBar);
		Utils.Show (ButtonFragmentCancel);
		ButtonSort.isEnabled = false;
		ButtonSell.isEnabled = false;


		// In fragment mode every non-fragment icon gets an empty warning and fragment icons stay
		// unmarked. CancelFragment's UnsetWarning removes the warning again.
		foreach (ItemIcon itemIcon in InventoryItemIcons) {
			if (GameManager.instance.ItemData.get (itemIcon.ID).Type != GlobalEnum.ItemType.FRAGMENT)
				itemIcon.SetWarning (string.Empty);
		}
		UpdateInventoryListScrollView ();
		GoogleAnalyticsV4.instance.LogEvent("Town", "Item", "Fragment", 1);
	}

	public void OnClickButtonFragmentCancel () {
		SoundManager.SFX.Play (SoundManager.SFX.Cancel);
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY;
		Navigation.instance.setLabel ();
		CancelFragment();
		UpdateInventoryListScrollView ();
	}

	public void OnClickButtonSellCancel () {
		SoundManager.SFX.Play (SoundManager.SFX.Cancel);
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY;
		Navigation.instance.setLabel ();
		CancelSell ();
		UpdateInventoryListScrollView ();
	}

	/// <summary>
	/// Restores the normal bar and buttons and clears selection and warnings. SellItems is left as
	/// is until sell mode is entered again.
	/// </summary>
	public void CancelSell () {
		Utils.Hide (new GameObject [] { ButtonSellCancel, SellBar });
		Utils.Show (InventoryBottomBar);
		ButtonSort.isEnabled = true;
		ButtonFragment.isEnabled = true;

		foreach (ItemIcon itemIcon in InventoryItemIcons) {
			itemIcon.SetSelected (false);
			itemIcon.UnsetWarning ();
		}
	}

	public void CancelFragment () {
		Utils.Hide (new GameObject [] { ButtonFragmentCancel, FragmentBar });
		Utils.Show (InventoryBottomBar);
		ButtonSort.isEnabled = true;
		ButtonSell.isEnabled = true;

		foreach (ItemIcon itemIcon in InventoryItemIcons) {
			itemIcon.SetSelected (false);
			itemIcon.UnsetWarning ();
		}
	}

	public void OnClickButtonSellCommit () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		// If any chosen item is a weapon, armor or pet, a yes/no box is shown with SellConfirm as
		// its handler. The return stops more boxes from opening. With no such item, the sale is
		// confirmed at once.
		foreach (int key in SellItems.Keys) {
			switch (GameManager.instance.UserObj.OItem.Item (key).Type) {
			case GlobalEnum.ItemType.WEAPON :
			case GlobalEnum.ItemType.ARMOR :
			case GlobalEnum.ItemType.PET :
				MessageBoxPanel.instance.Show (string.Empty, Localization.Get ("confirm_to_sell_equipment"), MessageBoxPanel.Type.YesNo, SellConfirm);
				return;
			}
		}
		SellConfirm ();
	}

	private void SellConfirm () {
		LoadingPanel.instance.ShowSmall ();
		// SellItems goes to ItemSell as a JSON object of storage IDs and amounts.
		RequestHelper.sendRequest(ConfigUrl.ItemSell, (data) => {
			SendRequestItemSellCompleted();
			if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0){
				GoogleAnalyticsV4.instance.LogScreen("ItemSell");
			}
		}, new JSONClass {{
				"json", Utils.ToJSONClass (SellItems).ToString ()
			}});
	}

	/// <summary>
	/// Stays in sell mode after the sale. The list is rebuilt, so warnings are applied again to the
	/// new icons. The state is still HOME_INVENTORY_SELL with the slider hidden, so the list
	/// anchors above SellBar.
	/// </summary>
	private void SendRequestItemSellCompleted () {
		RenderInventoryList ();
		SellItems = new Dictionary<int, int> ();
		SellBar.transform.FindChild ("ButtonSellCommit").GetComponent<UIButton> ().isEnabled = false;
		SellBar.transform.FindChild ("TotalZenyLabel").GetComponent<UILabel> ().text = "0";
		Utils.Hide (new GameObject [] {
			SellBar.transform.FindChild("PriceLabel").gameObject,
			SellBar.transform.FindChild("AmountLabel").gameObject,
			SellBar.transform.FindChild ("AmountScroll").gameObject
		});

		Equiped = GameManager.instance.UserObj.OUnit.EquipedList;

		InventoryItemIcons.ForEach (ItemCheckWarning);
		UpdateInventoryListScrollView ();
		LoadingPanel.instance.Hide();
	}

	private List<int> Equiped;
	/// <summary>
	/// Both checks run. An equipped item with a zero sell price gets SetWarning twice, with the
	/// unique-item text last.
	/// </summary>
	private void ItemCheckWarning (ItemIcon itemIcon) {
		if (Equiped.Contains (itemIcon.StorageID) )
			itemIcon.SetWarning ("Equiped");

		if (GameManager.instance.ItemData.get (itemIcon.ID).SellPrice == 0)
			itemIcon.SetWarning (Localization.Get("warning_unique_item"));
	}

	public void FragmentSelect (int StorageID) {
		SelectedStorageID = StorageID;
		SoundManager.SFX.Play (SoundManager.SFX.Select);
		Item item = GameManager.instance.UserObj.OItem.Item (StorageID);
		ItemData itemData = item.Data;

		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY_FRAGMENT_SELECTED;
		Navigation.instance.setLabel ();

		Utils.Show (FragmentBar);
		// Cost and required count come from the first aEffect entry. "n0" adds thousands
		// separators, and any Arabic thousands separator is turned into a comma.
		FragmentBar.transform.FindChild ("CostLabel").GetComponent<UILabel> ().text = itemData.aEffect[0]["cost"].AsInt.ToString ("n0").Replace ("٬", ",");


		var px = FragmentBar.transform.FindChild("CountContainer");
		// Both counts are floats, so the ratio is not integer division. Owning 3 of 10 gives 0.3,
		// and owning 12 of 10 is capped at 1 by Mathf.Min.
		var countOwned = (float) item.Count;
		var countFuseFragment = (float) itemData.aEffect[0]["count"].AsInt;

		px.FindChild("OwnedLabel").GetComponent<UILabel>().text = Localization.Get("have") + ": " + countOwned + "/" + countFuseFragment;
		px.FindChild("ProgressBar").GetComponent<UIProgressBar>().value = Mathf.Min(1f, countOwned / countFuseFragment);

		// Check Ok to FUSE
		UIButton ButtonCommit = FragmentBar.transform.FindChild ("ButtonCommit").GetComponent<UIButton> ();
		UILabel ReasonLabel = FragmentBar.transform.FindChild ("ReasonLabel").GetComponent<UILabel> ();
		// Zeny is checked first, so when both zeny and fragments are short only the zeny error is
		// shown.
		if (GameManager.instance.UserObj.Money.Zeny < itemData.aEffect [0] ["cost"].AsInt) {
			ButtonCommit.isEnabled = false;
			ReasonLabel.text = Localization.Get ("error_not_enough_zeny");
			ReasonLabel.color = Color.red;
		} else if (countOwned < countFuseFragment ) {
			ButtonCommit.isEnabled = false;
			ReasonLabel.text = Localization.Get ("error_not_enough_fragment");
			ReasonLabel.color = Color.red;
		} else {
			ButtonCommit.isEnabled = true;
			ReasonLabel.text = Localization.Get("ready_to_fuse");
			ReasonLabel.color = Color.green;
		}
		UpdateInventoryListScrollView ();
	}

	public void FragmentUnselect () {
		SelectedStorageID = -1;
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY_FRAGMENT;
		Navigation.instance.setLabel ();
		Utils.Hide (FragmentBar);
		UpdateInventoryListScrollView ();
	}

	public void SellSelect (int StorageID) {
		SoundManager.SFX.Play (SoundManager.SFX.Select);
		// The full stack count is recorded first, and the slider may lower it later.
		SellItems.Add (StorageID, GameManager.instance.UserObj.OItem.Item (StorageID).Count);

		UILabel PriceLabel = SellBar.transform.FindChild ("PriceLabel").GetComponent<UILabel> ();
		Utils.Show (PriceLabel.gameObject);
		GameManager.instance.UserObj.OItem.Item (StorageID).Data.LabelPrice (PriceLabel);

		int Count = GameManager.instance.UserObj.OItem.Item (StorageID).Count;
		UILabel AmountLabel = SellBar.transform.FindChild ("AmountLabel").GetComponent<UILabel> ();
		Utils.Show (AmountLabel.gameObject);
		AmountLabel.text = Count.ToString () + " " + Localization.Get(Localization.Get ("ea"));

		// Only stacks of more than one get the amount slider.
		if (Count > 1) {
			UISlider AmountScroll = SellBar.transform.FindChild ("AmountScroll").GetComponent<UISlider> ();
			Utils.Show (AmountScroll.gameObject);

			CurrentSell = GameManager.instance.UserObj.OItem.Item (StorageID);
			// The slider starts at 1, its maximum, which matches the full count already stored.
			// Count steps give one position per possible amount.
			AmountScroll.value = 1;
			AmountScroll.numberOfSteps = Count;
			// Earlier handlers are cleared so that handlers from previous selections do not pile
			// up.
			AmountScroll.onChange.Clear ();
			AmountScroll.onChange.Add (new EventDelegate (() => {
				OnChangeAmountScroll(AmountLabel, AmountScroll);
			}));
			UpdateInventoryListScrollView ();
		} else {
			Utils.Hide (SellBar.transform.FindChild ("AmountScroll").gameObject);
			UpdateInventoryListScrollView ();
		}
	}

	void OnChangeAmountScroll (UILabel AmountLabel, UISlider AmountScroll) {
		// Maps slider 0..1 onto 1..Count. With Count 5, a value of 0.5 gives round(0.5*4)+1 = 3, 0
		// gives 1, and 1 gives 5.
		SellItems [CurrentSell.StorageID] = Mathf.RoundToInt (AmountScroll.value * (CurrentSell.Count - 1)) + 1;
		AmountLabel.text = SellItems [CurrentSell.StorageID].ToString () + " " + Localization.Get(Localization.Get ("ea"));
		Check ();
	}

	public void SellUnSelect (int StorageID) {
		SoundManager.SFX.Play (SoundManager.SFX.Cancel);
		// Removes the entry and hides the price, amount and slider, then re-fits the list.
		SellItems.Remove (StorageID);

		Utils.Hide (new GameObject [] {
			SellBar.transform.FindChild ("PriceLabel").gameObject,
			SellBar.transform.FindChild ("AmountScroll").gameObject,
			SellBar.transform.FindChild("AmountLabel").gameObject
		});

		UpdateInventoryListScrollView ();
	}

	public void Check () {
		// Commit is enabled only while at least one item is chosen.
		SellBar.transform.FindChild ("ButtonSellCommit").GetComponent<UIButton> ().isEnabled = SellItems.Count > 0;
		SellBar.transform.FindChild ("TotalZenyLabel").GetComponent<UILabel> ().text = TotalSell.ToString ("n0").Replace ("٬", ",");
	}

	/// <summary>
	/// Sums SellPrice times the chosen amount for each entry. For example, 3 at 100 plus 1 at 50
	/// gives 350.
	/// </summary>
	private int TotalSell {
		get {
			int SUM = 0;
			foreach (int key in SellItems.Keys) {
				SUM += GameManager.instance.UserObj.OItem.Item (key).Data.SellPrice * SellItems [key];
			}
			return SUM;
		}
	}

	/// <summary>
	/// One-shot hook that AnimateMainToInventoryAfter runs once and then clears.
	/// </summary>
	public System.Action AfterEnterInventory;

	public void ButtonManageBag () {

		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		// Cross-fade: the inventory fades out while the bag page is shown at alpha 0. After
		// AnimationTime the state switches and the bag fades in.
		TweenAlpha.Begin (InventoryContainer, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;
		Utils.Show (BagContainer);
		BagContainer.GetComponent<UIWidget> ().alpha = 0;

		Utils.DoNextSecs (PageController.instance.AnimationTime, () => {
			Navigation.instance.GoTo ();
			TownPanel.instance.CurrentState = TownPanel.TownState.HOME_BAG;
			TownPanel.instance.CurrentPageGameObject = BagContainer;
			Navigation.instance.setLabel ();
			TweenAlpha tweenAlpha = TweenAlpha.Begin (BagContainer, PageController.instance.AnimationTime, 1);
			tweenAlpha.method = UITweener.Method.EaseOut;
			// The hook is checked when the delayed step runs, not at click time. It runs when the
			// fade-in finishes and is then cleared.
			if (AfterButtonManageBag != null) {
				tweenAlpha.SetOnFinished (new EventDelegate.Callback(()=>{
					AfterButtonManageBag();
					AfterButtonManageBag = null;
				}));
			}
		});
		GoogleAnalyticsV4.instance.LogEvent("Town", "Item", "ManageBag", 1);
	}

	public System.Action AfterButtonManageBag;

	public void ButtonAllItems () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		// Reverse cross-fade. The list is rebuilt while still invisible, and the state is still
		// HOME_BAG then, so the scroll anchor is left unchanged.
		TweenAlpha Tween = TweenAlpha.Begin (BagContainer, PageController.instance.AnimationTime, 0);
		Tween.method = UITweener.Method.EaseOut;
		Utils.Show (InventoryContainer);
		InventoryContainer.GetComponent<UIWidget> ().alpha = 0;
		RenderInventoryList ();
		Utils.DoNextSecs(PageController.instance.AnimationTime, () => {
			Navigation.instance.GoTo ();
			TownPanel.instance.CurrentState = TownPanel.TownState.HOME_INVENTORY;
			Navigation.instance.setLabel ();
			TweenAlpha.Begin (InventoryContainer, PageController.instance.AnimationTime, 1).method = UITweener.Method.EaseOut;
		});
		GoogleAnalyticsV4.instance.LogEvent("Town", "Item", "Inventory", 1);
	}

	/// <summary>
	/// Opens bag management with a callback that does nothing.
	/// </summary>
	public void ManageBag () {
		ManageBagReal (() => {
		});
	}

	public void ManageBagReal (System.Action cb) {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		// Instantiates the bag selection prefab under this object, then wires it up in the
		// callback.
		Utils.InstantiateEasy (gameObject, "Main/BagSelectItemContainer", (Panel) => {
			Navigation.instance.GoTo ();
			TownPanel.instance.CurrentState = TownPanel.TownState.HOME_BAG_MANAGE;
			Navigation.instance.setLabel ();
			UIPanel BagManagePanel = Panel.GetComponent<UIPanel> ();
			// One depth above the new panel keeps navigation drawn on top of it.
			Navigation.instance.panel.depth = BagManagePanel.depth + 1;
			// The panel stretches over TownPanel and its container over this object. Anchors
			// update on start, and the reset applies them at once.
			BagManagePanel.SetAnchor (TownPanel.instance.gameObject, 0, 0, 0, 0);
			BagManagePanel.updateAnchors = UIRect.AnchorUpdate.OnStart;
			BagManagePanel.ResetAndUpdateAnchors ();
			UIWidget WidgetContainer = BagSelectItemContainer.instance.Container.GetComponent<UIWidget> ();
			WidgetContainer.SetAnchor (gameObject, 0, 0, 0, 0);
			WidgetContainer.ResetAndUpdateAnchors ();
			BagSelectItemContainer.instance.Render (cb);
			// When finished, OnDoneBagSelectItemContainer returns to HOME_BAG and redraws the bag
			// page.
			BagSelectItemContainer.instance.OnDone = OnDoneBagSelectItemContainer;
		});
	}

	private void OnDoneBagSelectItemContainer () {
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_BAG;
		Navigation.instance.setLabel ();
		BagContainer.GetComponent<BagContainer> ().Render ();
	}

	/// <summary>
	/// Depends on a prior FragmentSelect, since it looks up the item by SelectedStorageID.
	/// </summary>
	public void OnFuseFragment () {
		Utils.Hide (InventoryContainer);
		Utils.Show (fuseController.gameObject);
		HeaderFooterPanel.instance.Hide ();
		fuseController.PrepareFragment (GameManager.instance.UserObj.OItem.Item (SelectedStorageID).Data);
	}

	/// <summary>
	/// Releases the reference to the loaded prefab when this object is destroyed.
	/// </summary>
	void OnDestroy () {
		itemIconPrototype = null;
	}
}
