/*
 * Drives the town alchemist screen through three sub-pages: a main page, a list of craft formulas,
 * and a create page for one formula. Show copies the player's item dictionary into Items. Crafting
 * then spends karma and edits that copy locally through Use and Add, while each craft is tallied
 * per formula in PostData. Hide sends the tally to the craft endpoint in one request and clears it
 * when the reply arrives. Each page move goes through PageController: a before-callback sets the
 * navigation state, and an after-callback records the current page and runs any one-shot hook.
 */
using UnityEngine;
using System.Collections.Generic;

public class Alchemist : MonoBehaviour {
	
	#region Public Variable
	// Tab 0 Main
	public GameObject MainContainer;
	public UILabel SpeechLabel;
	// For Save
	[HideInInspector] public SimpleJSON.JSONArray PostData = new SimpleJSON.JSONArray();
	/// <summary>
	/// Working copy of the player's item stacks, keyed by storage ID as a string. Show must run
	/// first, because every count, use and add reads it.
	/// </summary>
	private Dictionary<string, Item> Items;
	
	// Tab 1 List
	public GameObject ListContainer;
	public UIGrid ListGrid;
	public GameObject ItemPrototype;
	public GameObject GoToCraftMaterialButton;

	// Tab 2 Create
	public GameObject CreateContainer;
	public ItemList CreateItem;
	public UIGrid MaterialGrid;
	public GameObject MaterialItemPrototype;
	public UIButton CreateButton;
	public UILabel CostLabel;
	[HideInInspector] public System.Action AfterShowCb;
	public string CurrentCraftType = "alchemist";
	/// <summary>
	/// True once the formula list has been fetched for CurrentCraftType during this visit. Hide
	/// resets it, so the next visit fetches again.
	/// </summary>
	private bool CraftListUpdated = false;
	/// <summary>
	/// Formula ID on the create page, or -1 before any is chosen. It lets a revisit of the same
	/// formula refresh counts instead of rebuilding the rows.
	/// </summary>
	private int CurrentItemCreateID = -1;
	
	[HideInInspector] public System.Action AfterEnterList;
	[HideInInspector] public System.Action AfterEnterCreate;
	public UIGrid MenuButtonGrid;
	
	/// <summary>
	/// Town alchemist level at which the craft-material button appears.
	/// </summary>
	private int CraftMaterialUnlockLevel = 3;
	#endregion
	
	public void Show () {
		Utils.Show (gameObject);
		
		if (GameManager.instance.TownObj.Alchemist.Level >= CraftMaterialUnlockLevel) {
			Utils.Show(GoToCraftMaterialButton);
		} else {
			Utils.Hide(GoToCraftMaterialButton);
		}
		
		SoundManager.SFX.Play (SoundManager.SFX.Menu);

		// The town leave flush and the item snapshot run in the before-callback, so they happen as
		// the page starts to change.
		PageController.instance.AnimateSubPageForword (TownPanel.instance.TownContainer, MainContainer, () => {
			AnimateTownToMainBefore ();
			MenuButtonGrid.Reposition();
		}, () => {
			AnimateTownToMainAfter ();
		});
		
		// Logs a different analytics screen for each tutorial stage stored in NewUserFirstTime.
		// Values other than 0, 1 and 2 log nothing.
		if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1) {
			GoogleAnalyticsV4.instance.LogScreen ("AlchemistTutorialNewUser1");
			
		} else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2) {
			GoogleAnalyticsV4.instance.LogScreen ("AlchemistTutorialNewUser2");
			
		} else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen ("Alchemist");		
		}
	}	
	
	
	private void AnimateTownToMainBefore () {		
		// Pending town changes go to the leave endpoint. TownPanel's buffer is replaced before the
		// reply arrives, so later changes start a fresh batch.
		if (TownPanel.instance.PostData.Count > 0) {
			SimpleJSON.JSONClass LeavePostData = new SimpleJSON.JSONClass();
			LeavePostData["json"] = TownPanel.instance.PostData.ToString();
			TownPanel.instance.PostData = new SimpleJSON.JSONClass();
			LoadingPanel.instance.ShowSmall();
			RequestHelper.sendRequest(ConfigUrl.TownLeave, (d) => {
				LoadingPanel.instance.Hide();
				if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
					GoogleAnalyticsV4.instance.LogScreen ("TownLeave");			
				}
			}, LeavePostData);
		}
		
		Navigation.instance.GoTo ();
		TownPanel.instance.CurrentState = TownPanel.TownState.ALCHEMIST;
		Navigation.instance.setLabel ();
		
		SpeechLabel.text = Localization.Get ("alchemist_speech");
		TownPanel.instance.ReplacePlayerName (SpeechLabel);
		
		// A new dictionary is built from the user's items, so adding or removing slots here leaves
		// the user's dictionary itself unchanged.
		Items = new Dictionary<string, Item>(GameManager.instance.UserObj.OItem.Items);
		MenuBarController.instance.Show ();
	}
	
	private void AnimateTownToMainAfter () {
		TownPanel.instance.CurrentPageGameObject = MainContainer;
		// One-shot hook: it is invoked once after the page shows and then cleared.
		if (AfterShowCb != null) {
			AfterShowCb();
			AfterShowCb = null;
		}
	}
	
	
	public void Hide () {
		// A request is sent only when crafts were made. PostData is emptied in the reply handler,
		// not here, so it still holds the tally while the request is in flight.
		if (PostData.Count > 0) {
			LoadingPanel.instance.ShowSmall ();
			
			RequestHelper.sendRequest (ConfigUrl.TownCraft, (data) => {				
				SendRequestTownCraftCompleted();
				if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
					GoogleAnalyticsV4.instance.LogScreen ("CraftAlchemist");
				}
			}, new SimpleJSON.JSONClass() {
				{ "json", PostData.ToString() }
			});
		}
			
		CraftListUpdated = false;
		Utils.Hide (gameObject);
	}
	
	private void SendRequestTownCraftCompleted () {
		PostData = new SimpleJSON.JSONArray ();
		LoadingPanel.instance.Hide ();
	}
		
	public void EnterCreateItemList() {
		EnterList(null);
	}
	
	public void EnterList (GameObject targetButton) {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		string newCraftType;
		// Null (from EnterCreateItemList) or the button named CreateButton selects the alchemist
		// list. Any other button selects alchemize.
		if (targetButton == null || targetButton.name == "CreateButton") {
			newCraftType = "alchemist";
		} else {
			newCraftType = "alchemize";
		}
		
		// The cached list is reused only if it was fetched this visit for the same craft type.
		// Otherwise the list is requested and stored through CraftList, and
		// AnimateMainToListAfter(true) hides the loading panel after the animation.
		if (CraftListUpdated == true && this.CurrentCraftType == newCraftType) {
			this.CurrentCraftType = newCraftType;
			RenderList ();
			PageController.instance.AnimateSubPageForword (MainContainer, ListContainer, () => {
				AnimateMainToListBefore ();
			}, () => {
				AnimateMainToListAfter (false);
			});
		} else {
			this.CurrentCraftType = newCraftType;
			LoadingPanel.instance.ShowSmall ();
			RequestHelper.sendRequest(ConfigUrl.TownCraftList(CurrentCraftType), (data) => {
				GameManager.instance.TownObj.CraftList(data);
				CraftListUpdated = true;
				RenderList();
				
				PageController.instance.AnimateSubPageForword (MainContainer, ListContainer, () => {
					AnimateMainToListBefore ();
				}, () => {
					AnimateMainToListAfter (true);
				});
			});
		}
		
	}

	private void AnimateMainToListBefore () {
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.ALCHEMIST_CREATE_LIST;
		
		// The alchemist list uses the default label, and the alchemize list shows the
		// craft_material text.
		if (this.CurrentCraftType == "alchemist") {
			Navigation.instance.setLabel();
		} else {
			Navigation.instance.setLabel(Localization.Get("craft_material"));		
		}
	}
	
	private void AnimateMainToListAfter (bool isHideLoading) {
		TownPanel.instance.CurrentPageGameObject = ListContainer;
		if (AfterEnterList != null) {
			AfterEnterList();
			AfterEnterList = null;
		}
		if (isHideLoading) {
			LoadingPanel.instance.Hide();
		}
	}
	
	public void RenderList () {
		Utils.Show(ListContainer);
		Utils.ClearGrid (ListGrid);
		
		foreach (Formula f in GameManager.instance.TownObj.Craft.Lists) {
			GameObject item = (GameObject)Instantiate(ItemPrototype);
			// The row name holds the formula ID, which EnterCreate parses back with int.Parse.
			item.name = f.ID.ToString();
			item.GetComponent<UIOnClick>().onClick = new EventDelegate(this, "EnterCreate");
			// Shows the owned count of the product and flags the row when materials fall short.
			// Karma is not checked here.
			item.GetComponent<ItemList>().Set(f.Get.ID, CountByID(f.Get.ID), !EnoughMaterial(f));
			ListGrid.AddChild(item.transform);
			item.transform.localScale = Vector3.one;
		}
	}
	
	public void EnterCreate(GameObject Item) {
		EnterCreateByID(int.Parse(Item.name));
	}
	
	public void EnterCreateByID (int ItemID) {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		
		PageController.instance.AnimateSubPageForword (ListContainer, CreateContainer, () => {
			AnimateListToCreateBefore (ItemID);
		}, () => {
			AnimateListToCreateAfter ();
		});
	}
	
	private void AnimateListToCreateBefore (int ItemID) {
		AnimateMainToListBefore ();
		
		// For the same formula as before, the material rows already exist, so only the counts and
		// the button are refreshed.
		if (CurrentItemCreateID == ItemID) {
			UpdateCreateData();
		} else {
			CurrentItemCreateID = ItemID;
			foreach (Formula f in GameManager.instance.TownObj.Craft.Lists) {
				if (f.ID == CurrentItemCreateID) {
					CreateItem.Set(f.Get.ID, CountByID(f.Get.ID));
					
					// Cost after the VIP discount, rounded up. For example, cost 101 with an
					// effect of 0.15 gives 85.85, shown as 86. CanCraft and Create use the same
					// formula.
					CostLabel.text = Utils.NumberFormat(Mathf.CeilToInt(f.Cost * (1-GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
					Utils.ClearGrid (MaterialGrid);
					foreach (CraftItem ci in f.Give) {
						Item item = new Item (0, ci.ID, 1);
						int Have = CountByID(item.ID);
						int Use = ci.Count;

						GameObject MaterialItem = (GameObject)Instantiate(MaterialItemPrototype);
						// Each row is named by the material's item ID so UpdateCreateData can find
						// it with FindChild.
						MaterialItem.name = ci.ID.ToString ();
						Transform MI = MaterialItem.transform;
						MI.FindChild("ImageContainer").FindChild("Image").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(item.Codename, "item");
						MI.FindChild("NameLabel").GetComponent<UILabel>().text = item.Name;	
						// Format n0 adds digit grouping, and the replace turns the Arabic
						// thousands separator into a comma.
						MI.FindChild("HaveLabel").GetComponent<UILabel>().text = Have.ToString("n0").Replace("٬", ",");
						if (Have < Use) MI.FindChild("HaveLabel").GetComponent<UILabel>().color = Color.red;
						MI.FindChild("UseLabel").GetComponent<UILabel>().text = Use.ToString("n0").Replace("٬", ",");		
						
						MaterialGrid.AddChild(MI);
						MI.localScale = Vector3.one;
			
					}
					
					if (CanCraft(f)) {
						CreateButton.isEnabled = true;
					} else {
						CreateButton.isEnabled = false;
					}
					break;				
				}
			}				
		}
	}
	
	private void AnimateListToCreateAfter () {
		TownPanel.instance.CurrentPageGameObject = CreateContainer;
		if (AfterEnterCreate != null) {
			AfterEnterCreate();
			AfterEnterCreate = null;
		}
	}
	
	private void UpdateCreateData () {
		foreach (Formula f in GameManager.instance.TownObj.Craft.Lists) {
			if (f.ID == CurrentItemCreateID) {
				CreateItem.SetCount(CountByID(f.Get.ID));
				foreach (CraftItem ci in f.Give) {
					Item item = new Item (0, ci.ID, 1);
					int Have = CountByID(item.ID);
					int Use = ci.Count;
					
					// Relies on the rows that AnimateListToCreateBefore built for this same
					// formula.
					Transform MI = MaterialGrid.transform.FindChild(item.ID.ToString());
					MI.FindChild("HaveLabel").GetComponent<UILabel>().text = Have.ToString("n0").Replace("٬", ",");
					if (Have < Use) MI.FindChild("HaveLabel").GetComponent<UILabel>().color = Color.red;
					MI.FindChild("UseLabel").GetComponent<UILabel>().text = Use.ToString("n0").Replace("٬", ",");
				}
				
				if (CanCraft(f)) {
					CreateButton.isEnabled = true;
				} else {
					CreateButton.isEnabled = false;
				}
				break;
			}
		}		
	}
	
	public void Create () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		// When the slot count is at or above the user's cap, nothing is crafted and the over-cap
		// panel is shown instead.
		if (ItemOverCap) {
			OverCapPanel.instance.Show (OverCapPanel.Type.ITEM);
		}
		else {
			foreach(Formula f in GameManager.instance.TownObj.Craft.Lists) {
		
				if (f.ID == CurrentItemCreateID) {
					// Karma is deducted locally. The server learns of the craft only through
					// PostData when Hide runs.
					GameManager.instance.UpdateKarma(GameManager.instance.UserObj.Money.Karma - Mathf.CeilToInt(f.Cost * (1-GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
					foreach (CraftItem ci in f.Give) {
						Use(ci.ID, ci.Count);
					}
					
					Add(f.Get.ID, f.Get.Count);
					
					
					// Merges into an existing entry for this formula. For example, crafting
					// formula 7 twice gives one entry with count 2.
					bool isFoundPostData = false;
					for (int n = 0; n < PostData.Count; n++) {
						if (PostData[n]["formula_id"].AsInt == f.ID) {
							PostData[n]["count"].AsInt++;
							isFoundPostData = true;
						}
					}
					if (isFoundPostData == false) {
						PostData.Add(
							new SimpleJSON.JSONClass() {
								{
									"formula_id", f.ID.ToString ()
								},
								{
									"count", "1"
								}
							}
						);
					}
					
					break;
				}
			}
		
			// Refreshes the create page so the counts and the button match the new stock and
			// karma.
			UpdateCreateData();
		}
	}
	
	/// <summary>
	/// Sums counts across every stack with this item ID, and returns 0 when there are none.
	/// </summary>
	private int CountByID (int ItemID) {
		int Count = 0;
		
		foreach(string ID in Items.Keys) {
			if (Items[ID].ID == ItemID) {
				Count += Items[ID].Count;
			}
		}
		
		return Count;
	}
	
	
	/// <summary>
	/// Takes Count from stacks in dictionary order, emptying whole stacks first. For example, with
	/// stacks of 3 and 5 and Count 6, the 3-stack is marked empty leaving 3, then the 5-stack drops
	/// to 2. Returns false and changes nothing when the total is short.
	/// </summary>
	private bool Use(int ID, int Count) {
		if (Count > CountByID(ID)) {
			return false;
		}
		
		List<string> EmptySlot = new List<string> ();
		
		foreach (string StorageID in Items.Keys) {
			if (Items[StorageID].ID == ID) {
				if (Count > Items[StorageID].Count) {
					Count -= Items[StorageID].Count;
					
					EmptySlot.Add(StorageID);
				}
				else {
					Items[StorageID].Count -= Count;
					break;
				}
			}
		}
		
		// Empty stacks are removed after the loop, because removing keys while enumerating the
		// dictionary would throw.
		foreach (string StorageID in EmptySlot){
			Items.Remove(StorageID);
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Requires karma to cover the discounted cost, then checks for enough materials.
	/// </summary>
	private bool CanCraft (Formula formula) {
		if (Mathf.CeilToInt(formula.Cost * (1-GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))) > GameManager.instance.UserObj.Money.Karma) {
			return false;
		}		
		return EnoughMaterial (formula);
	}
	
	private bool EnoughMaterial (Formula formula) {
		for (int n = 0; n < formula.Give.Length; n++) {
			// Only item materials are handled; any other type throws.
			switch (formula.Give[n].Type) {
				case "item" :
					if (CountByID(formula.Give[n].ID) < formula.Give[n].Count) {
						return false;
					}
					break;
				default:
					throw new System.Exception ("Unknown Type for" + formula.Give[n].Type);
			}
		}
		return true;	
	}
	
	
	
	/// <summary>
	/// Tops up existing stacks of this ID to SlotMax, then opens new stacks. For example, with
	/// SlotMax 10, one stack at 7 and Count 15: the stack fills to 10 leaving 12, a new stack of 10
	/// is made, then one of 2.
	/// </summary>
	private void Add(int ID, int Count) {
		foreach (string StorageID in Items.Keys) {
			if (Items[StorageID].ID == ID) {
				if (Count > Items[StorageID].Data.SlotMax - Items[StorageID].Count) {
					Count -= (Items[StorageID].Data.SlotMax - Items[StorageID].Count);
					Items[StorageID].Count  = Items[StorageID].Data.SlotMax;
				}
				else {
					Items[StorageID].Count += Count;
					return;
				}
			}
		}
		
		// NextStorageID is read again for each new stack. Each added stack raises the highest ID,
		// so new IDs keep increasing.
		while (Count > GameManager.instance.ItemData.get(ID).SlotMax) {
			Items.Add(NextStorageID.ToString(), new Item(NextStorageID, ID, GameManager.instance.ItemData.get(ID).SlotMax));
			Count -= GameManager.instance.ItemData.get(ID).SlotMax;
		}
		Items.Add(NextStorageID.ToString(), new Item(NextStorageID, ID, Count));
	}
	
	private bool ItemOverCap
	{
		get 
		{ 
			// True once the slot count reaches the user's slot maximum. For example, 50 slots with
			// a maximum of 50 counts as over cap.
			if (Items.Count < GameManager.instance.UserObj.OItem.SlotMax) {
				return false;
			}
			return true;
		}
	}
	
	private int NextStorageID 
	{
		get
		{
			// Returns the highest storage ID plus one, so an empty dictionary yields 0.
			int NextID = -1;
			foreach (string StorageID in Items.Keys) {
				if (Items[StorageID].StorageID > NextID) {
					NextID = Items [StorageID].StorageID;
				}
			}
			return NextID + 1;
		}
	}
	
	
	public void Fight () {
		Debug.LogError ("TODO: Fight with Alchemist.");
	}
}
