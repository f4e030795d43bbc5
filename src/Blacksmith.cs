/*
 * Drives the town blacksmith screens: a main menu, a craft list (normal or special), a per-formula
 * craft page and an equipment enhance page. Crafting is simulated on a private copy of the
 * player's inventory, and each craft is added to PostData as a count per formula. The batch is
 * sent to the server when the screen is hidden, or at once during a beginner mission step.
 * Enhancing goes straight to the server, then reloads the copy and redraws the page. Page changes
 * go through PageController, with a "before" callback that sets navigation state and fills
 * widgets, and an "after" callback that records the current page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Blacksmith : MonoBehaviour {
	
	/// <summary>
	/// Widgets of the main menu page; GoToEnhanceButton is shown only once enhancing is unlocked
	/// for the town.
	/// </summary>
	public GameObject MainContainer = null;
	public UILabel NPCLabel = null;
	public UILabel SpeechLabel = null;
	public UISprite BlacksmithSprite = null;
	public GameObject GoToEnhanceButton = null;
	public UIGrid MenuButtonGrid = null;
	
	/// <summary>
	/// Widgets of the shared list page, which holds either craft formulas (ItemPrototype rows) or
	/// equipment to enhance (EquipmentPrototype rows); the two mode buttons switch between normal
	/// and special crafting.
	/// </summary>
	public GameObject ListContainer = null;
	public UIGrid ListGrid = null;
	public GameObject ItemPrototype = null;
	public GameObject EquipmentPrototype = null;
	public GameObject MaterialItemPrototype = null;
	public UIButton NormalCraftButton = null;
	public UIButton SpecialCraftButton = null;
	
	/// <summary>
	/// Widgets of the normal craft page; CraftMaterialGrid holds one MaterialItemPrototype row per
	/// ingredient, named by ingredient item ID so later refreshes can find it.
	/// </summary>
	public GameObject CreateContainer = null;
	public ItemList CreateItem = null;
	public UIGrid CraftMaterialGrid = null;
	public UIButton CreateButton = null;
	public UILabel CraftCostLabel = null;
	
	/// <summary>
	/// Widgets of the special craft page, laid out like the normal craft page plus an optional
	/// extra cost that uses copies of the result item.
	/// </summary>
	public GameObject SpecialCraftContainer = null;
	public ItemList SpecialCraftItem = null;
	public UIGrid SpecialCraftMaterialGrid = null;
	public UIButton BeginSpecialCraftButton = null;
	public UILabel SpecialCraftCostLabel = null;
    /// <summary>
    /// Every sprite in this array is set to the icon of the formula's result item.
    /// </summary>
    public UI2DSprite[] aRandomItem = null;
    public UILabel SpChanceItemLabel = null;
    public UILabel SpChanceItemAmount = null;
    public UI2DSprite SpChanceItemSprite = null;
    public UIToggle SpChanceItemToggle = null;

	/// <summary>
	/// Widgets of the enhance page: the current item, a preview one level higher, and the single
	/// material row; MaxEnhanceContainer replaces the material area when no higher level is
	/// configured.
	/// </summary>
	public GameObject EnhanceContainer = null;
	public EquipmentIcon EquipmentResult = null;
	public EquipmentIcon EquipmentCurrent = null;
	public UIGrid EnhanceMaterialGrid = null;	
	public UIButton EnhanceButton = null;
	public UILabel EnhanceCostLabel = null;
	public UILabel EnhanceChanceLabel = null;
	public GameObject EnhanceMaterialContainer = null;
	public GameObject MaxEnhanceContainer = null;
	
	/// <summary>
	/// Overlay that shows the enhance result sprite and, on success, fireworks on the forward
	/// particle camera.
	/// </summary>
	public GameObject ResultContainer = null;
	public UISprite ResultSprite = null;
	public GameObject FireworkParticle = null;

	/// <summary>
	/// Working copy of the inventory, keyed by storage ID as a string. It is rebuilt from
	/// UserObj.OItem.Items on entry and after server replies, so local craft changes only add or
	/// remove entries here, never in the user's own dictionary.
	/// </summary>
	private Dictionary<string, Item> Items = null;
	
	/// <summary>
	/// Formula ID shown on the create or special craft page; -1 means none, which forces the next
	/// page entry to rebuild the material grid.
	/// </summary>
	private int CurrentItemCreateID = -1;
	/// <summary>
	/// True once the craft list has been fetched during this visit; Hide clears it so the next
	/// visit fetches again.
	/// </summary>
	private bool CraftListUpdated = false;
	/// <summary>
	/// Makes the next UpdateEnhanceData redraw even when the same storage ID is requested again;
	/// set on entry and after each enhance.
	/// </summary>
	private bool isForceRefreshEnhance = true;
	private string CurrentEnhanceStorageID = null;
	/// <summary>
	/// Number of fireworks launched by the current RandomFirework run; the loop stops after five.
	/// </summary>
	private int fireworkCount = 0;
	private Coroutine fireworkCoroutine = null;
	
	/// <summary>
	/// Entry point from the town: shows this object, animates from the town container to the main
	/// page, and clears any enhance result left on screen.
	/// </summary>
	public void Show() {
        Utils.Show(gameObject);
		if(GameManager.instance.TownObj.isEnhanceUnlock) {
			Utils.Show(GoToEnhanceButton);
		} else {
			Utils.Hide(GoToEnhanceButton);
		}
        SoundManager.SFX.Play (SoundManager.SFX.Menu, false);
		
		// The before callback also repositions the menu grid, because the enhance button may have
		// just been shown or hidden.
		PageController.instance.AnimateSubPageForword(TownPanel.instance.TownContainer, MainContainer, delegate(){
			AnimateTownToMainBefore();
			MenuButtonGrid.Reposition();
		}, delegate(){
			AnimateTownToMainAfter();
		});
		
		HideEnhanceResult();
        if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
        {
            GoogleAnalyticsV4.instance.LogScreen("Blacksmith");
        }
        // The tutorial cursor is shown only while "beginner" holds exactly one mission and its
        // codename is mission_beginner_4.
        if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
        {
            JSONClass Mission = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
            if (Mission["codename"].AsString == "mission_beginner_4")
            {
                Utils.Show(TownPanel.instance.BlacksmithCursor2);
            }
            else
            {
                Utils.Hide(TownPanel.instance.BlacksmithCursor2);
            }
        }
	}
	#region Show Animation
	/// <summary>
	/// Refreshes the inventory copy and the NPC dialogue before the main page slides in.
	/// </summary>
	private void AnimateTownToMainBefore() {		
		// Town changes still pending in TownPanel.PostData are sent first, and the copy is rebuilt
		// only once the server answers, so counts include those changes; the pending data is
		// cleared before the request goes out.
		if(TownPanel.instance.PostData.Count > 0) {
			JSONClass PostData = new JSONClass {
				{"json", TownPanel.instance.PostData.ToString()},
			};
			TownPanel.instance.PostData = new JSONClass();

            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.TownLeave, delegate(JSONNode data) {
                SendRequestTownLeaveCompleted();
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("TownLeave");
                }
            }, PostData);
		} else {
            Items = new Dictionary<string, Item>(GameManager.instance.UserObj.OItem.Items);
		}
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.BLACKSMITH;
        Navigation.instance.setLabel();
		// The NPC sprite, name and speech depend on whether enhancing is unlocked.
		if(GameManager.instance.TownObj.isEnhanceUnlock) {
			BlacksmithSprite.spriteName = "blacksmith2";
			NPCLabel.text = "Arin:";
			SpeechLabel.text = Localization.Get("blacksmith2_speech");
		} else {
			BlacksmithSprite.spriteName = "blacksmith";
			NPCLabel.text = "Bernard:";
			SpeechLabel.text = Localization.Get("blacksmith_speech");
		}
		// Forces the enhance page to redraw on its next entry even if the same item is chosen
		// again.
		isForceRefreshEnhance = true;
        TownPanel.instance.ReplacePlayerName(SpeechLabel);
        MenuBarController.instance.Show();
	}
	
	private void AnimateTownToMainAfter() {
		TownPanel.instance.CurrentPageGameObject = MainContainer;
	}

    /// <summary>
    /// Rebuilds the inventory copy after the town leave request and hides the small loading panel.
    /// </summary>
    private void SendRequestTownLeaveCompleted()
    {
        Items = new Dictionary<string, Item>(GameManager.instance.UserObj.OItem.Items);
        LoadingPanel.instance.Hide();
    }
	#endregion
	
	/// <summary>
	/// Leaving the screen sends every craft batched in PostData as one TownCraft request; PostData
	/// is emptied only when the reply arrives.
	/// </summary>
	public void Hide() {
		if(PostData.Count > 0) {
			LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.TownCraft, delegate (JSONNode data) {
                SendRequestTownCraftComplete();
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("CraftBlacksmith");
                }
            }, new JSONClass {
				{"json", PostData.ToString()},
			});
		}
		CraftListUpdated = false;
        Utils.Hide(gameObject);
	}

    /// <summary>
    /// Clears the craft batch after the server accepted it; Create and SpecialCraft also call this
    /// when they send the batch early.
    /// </summary>
    private void SendRequestTownCraftComplete()
    {
        PostData = new JSONArray();
        LoadingPanel.instance.Hide();
    }
	
	#region CraftList
	/// <summary>
	/// Pending crafts, one object per formula: {"formula_id", "count"}. Create and SpecialCraft
	/// raise count when the formula is already present, so three crafts of formula 12 give a single
	/// entry with count 3.
	/// </summary>
	[HideInInspector]
	public JSONArray PostData = new JSONArray();
	
	/// <summary>
	/// Opens the craft list in normal mode. Once the list has been fetched in this visit it renders
	/// from cache; otherwise it loads "black_smith" formulas, stores them in TownObj, and hides the
	/// loading panel after the page animation finishes.
	/// </summary>
	public void EnterCraftList() {
        SoundManager.SFX.Play(SoundManager.SFX.Menu, false);
		if(CraftListUpdated) {
			RenderCraftList();
			PageController.instance.AnimateSubPageForword(MainContainer, ListContainer, delegate(){
				AnimateMainToListBefore();
			}, delegate(){
				AnimateMainToListAfter(false);
			});
		} else {
			LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.TownCraftList("black_smith"), delegate(JSONNode data) {
				GameManager.instance.TownObj.CraftList(data);
				CraftListUpdated = true;
				RenderCraftList();
				PageController.instance.AnimateSubPageForword(MainContainer, ListContainer, delegate(){
					AnimateMainToListBefore();
				}, delegate(){
					AnimateMainToListAfter(true);
				});
			});
		}
        if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
        {
            JSONClass Mission = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
            if (Mission["codename"].AsString == "mission_beginner_4")
            {
                Utils.Show(TownPanel.instance.BlacksmithCursor3);
            }
            else
            {
                Utils.Hide(TownPanel.instance.BlacksmithCursor3);
            }
        }
	}
	
	/// <summary>
	/// Switch handler for the Normal and Special buttons; the button of the active mode is
	/// disabled. It resets CurrentItemCreateID so the next craft page rebuilds its grid.
	/// </summary>
	public void ChangeCraftMode(GameObject gameObj) {
        CraftListUpdated = true;
        CurrentItemCreateID = -1;
		// The clicked object's name, without "Button", picks the mode, so a button named
		// "NormalButton" selects normal crafting.
		if(gameObj.name.Replace("Button", string.Empty) == "Normal") {
			NormalCraftButton.isEnabled = false;
			SpecialCraftButton.isEnabled = true;
		} else {
			NormalCraftButton.isEnabled = true;
			SpecialCraftButton.isEnabled = false;
		}
		
		// Fades the grid out over 0.15 s and rebuilds it after 0.16 s, when the fade has ended.
		// NormalCraftButton.isEnabled is true exactly in special mode, so it is passed as
		// isSpecialCraft.
		Utils.TweenHide(ListGrid.gameObject, 0.15f);
		Utils.DoNextSecs(0.16f, delegate() {
			RenderCraftList(NormalCraftButton.isEnabled);
			Utils.TweenShow(ListGrid.gameObject, 0.15f);	
			// Repositions one frame later, after the new rows are laid out.
			Utils.DoNextFrame(delegate() {
				ListGrid.Reposition();
			});
		});
	}
	#endregion
	
	#region EnhanceList
	/// <summary>
	/// Opens the equipment enhance list. When enhancing is flagged new, the server is told once and
	/// the town's new icon is hidden in the reply; the list opens without waiting for it.
	/// </summary>
	public void EnterEnhanceList() {
        SoundManager.SFX.Play(SoundManager.SFX.Menu, false);
		if(GameManager.instance.TownObj.isEnhanceNew) {
			RequestHelper.sendRequest(ConfigUrl.TownEnterNewBlackSmith, delegate(JSONNode data) {
				GameManager.instance.TownObj.isEnhanceNew = false;
				TownPanel.instance.BlacksmithNewIcon.SetActive(GameManager.instance.TownObj.isEnhanceNew);
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("NewBlacksmithEnterFirstTime");
                }
			});			
		} 
		RenderEnhanceList();
		PageController.instance.AnimateSubPageForword(MainContainer, ListContainer, delegate(){
			AnimateMainToListBefore(true);
		}, delegate() {
			AnimateMainToListAfter(false);
		});
	}
	#endregion
	
	#region ListAnimation
	private void AnimateMainToListBefore() {
		AnimateMainToListBefore(false);
	}
	
	/// <summary>
	/// Runs before each list or detail page appears; it sets the town state the navigation bar uses
	/// and relabels it. The enhance pages pass true and the craft pages false.
	/// </summary>
	private void AnimateMainToListBefore(bool isEnhance) {
		Navigation.instance.GoTo();
		if(isEnhance) {
			TownPanel.instance.CurrentState = TownPanel.TownState.BLACKSMITH_ENHANCE_LIST;
		} else {
			TownPanel.instance.CurrentState = TownPanel.TownState.BLACKSMITH_CREATE_LIST;
		}
        Navigation.instance.setLabel();
	}
	
	/// <summary>
	/// Records the list as the current page; only the first fetch of the craft list shows a loading
	/// panel, so only that path hides it here.
	/// </summary>
	private void AnimateMainToListAfter(bool isHideLoading) {
		TownPanel.instance.CurrentPageGameObject = ListContainer;
		if(isHideLoading) {
			LoadingPanel.instance.Hide();
		}
	}
	#endregion
	
	#region RenderList
	public void RenderCraftList() {
		RenderCraftList(false);
	}
	
	/// <summary>
	/// Fills the list grid from the town's formula list. In special mode only formulas at even
	/// positions (2nd, 4th, …) appear, since index is incremented before the odd check.
	/// </summary>
	public void RenderCraftList(bool isSpecialCraft) {
		Utils.Show(ListContainer);
		Utils.ClearGrid(ListGrid);
		int index = 0;		
		foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
			index++;
			if( isSpecialCraft && index %2 > 0) {
				continue;
			}
			GameObject equipmentObject = GameObject.Instantiate(ItemPrototype) as GameObject;			
			equipmentObject.name = formula.ID.ToString();
			
			if(isSpecialCraft) {
				// Each row is named by formula ID, and clicking it calls EnterCreate or
				// EnterSpecialCraft, which parse that name back to the ID.
				equipmentObject.GetComponent<UIOnClick>().onClick = new EventDelegate(this, "EnterSpecialCraft");
                Navigation.instance.setLabel(Localization.Get("create_equipment_special"));
			} else {
				equipmentObject.GetComponent<UIOnClick>().onClick = new EventDelegate(this, "EnterCreate");
			}
			
			// The third argument is true when the player lacks any ingredient, counting equipped
			// items.
			equipmentObject.GetComponent<ItemList>().
				Set(
					formula.Get.ID, 
					CountByID(formula.Get.ID), 
					!EnoughMaterial(formula)
				);
			
			ListGrid.AddChild(equipmentObject.transform);
			equipmentObject.transform.localScale = Vector3.one;
		}
		ListGrid.Reposition();
	}
	
	/// <summary>
	/// Lists every weapon and armor in the user's inventory as an enhance candidate, named by
	/// storage ID.
	/// </summary>
	public void RenderEnhanceList() {
		Dictionary<int,int> EquipedItem = GameManager.instance.UserObj.OUnit.EquipedItem;
		List<Item> Weapons = GameManager.instance.UserObj.OItem.ListByType(GlobalEnum.ItemType.WEAPON);
		Weapons = Utils.Merge<Item>(Weapons, GameManager.instance.UserObj.OItem.ListByType(GlobalEnum.ItemType.ARMOR));

		HideEnhanceResult();
		Utils.Show(ListContainer);
		Utils.ClearGrid(ListGrid);
		
		foreach(Item item in Weapons) {			
			GameObject itemObject = GameObject.Instantiate(EquipmentPrototype) as GameObject;
			EquipmentIcon itemScript = itemObject.GetComponent<EquipmentIcon>();;
			itemObject.name = item.StorageID.ToString();	
			itemScript.SetEquipmentInfo(item);
			itemScript.SetImage(IconManager.instance.Get(item.Codename, "item"));
			// The length of EquipmentEnhanceConfig is the level cap: only items below it get a
			// click handler and a material check, so items at the cap cannot be opened.
			if(item.EnhanceLevel < GameManager.instance.GameData.Town.EquipmentEnhanceConfig.Count) {
				itemObject.GetComponent<UIOnClick>().onClick = new EventDelegate(this, "EnterEnhance");
				if(!EnoughEnhanceMaterial(itemObject.name)) {
					itemScript.SetWarning(Localization.Get("no_material"));
				}
			} else {
				itemScript.SetWarning(string.Empty);
			}
			
			// Items held in the character's own armor, weapon or pet slot show the character's job
			// icon; items held by a unit show that unit's icon.
			if(GameManager.instance.UserObj.Character.ArmorStorageID.Equals(item.StorageID) || GameManager.instance.UserObj.Character.WeaponStorageID.Equals(item.StorageID) || GameManager.instance.UserObj.Character.PetStorageID.Equals(item.StorageID)) {
				itemScript.SetHolderImage(IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job"), true);			
			} else if( EquipedItem.ContainsKey(item.StorageID) ) {
				itemScript.SetHolderImage(IconManager.instance.Get(GameManager.instance.UnitData.get(EquipedItem[item.StorageID]).CodeName, "unit"), true);
			}
			
			ListGrid.AddChild(itemObject.transform);
			itemObject.transform.localScale = Vector3.one;
		}
		
		Utils.AddLabelIfGridIsEmpty(ListGrid, Localization.Get("equipment"));
		
		// Repositions one frame later so the newly added rows are included in the layout.
		Utils.DoNextFrame(ListGrid.Reposition);
	}
	#endregion
	
	#region EnterCreate
	public void EnterCreate(GameObject Item) {		
		EnterCreateByID(int.Parse(Item.name));
	}
	
	/// <summary>
	/// Opens the normal craft page for a formula ID, hiding the tutorial cursor that points at the
	/// list.
	/// </summary>
	public void EnterCreateByID(int ItemID) {
        Utils.Hide(TownPanel.instance.BlacksmithCursor3);
        SoundManager.SFX.Play (SoundManager.SFX.Menu, false);
		PageController.instance.AnimateSubPageForword(ListContainer, CreateContainer, delegate(){
			AnimateListToCreateBefore(ItemID);			
		}, delegate() {
			AnimateListToCreateAfter();
		});	
	}
	#endregion
	#region CreateAnimation
	/// <summary>
	/// Fills the create page. When the same formula is reopened only the counts in the existing
	/// rows are refreshed; otherwise the rows are rebuilt from scratch.
	/// </summary>
	private void AnimateListToCreateBefore(int ItemID) {
		AnimateMainToListBefore();
		if(CurrentItemCreateID == ItemID) {
			UpdateCreateData();
		} else {
            CurrentItemCreateID = ItemID;
			foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
				if(formula.ID == CurrentItemCreateID) {					
					CreateItem.Set(
						formula.Get.ID, 
						CountByID(formula.Get.ID)
					);
					// The cost shown is the formula cost after the VIP discount, rounded up; for
					// example, cost 999 with discount 0.1 gives 899.1, shown as 900. Create and
					// CanCraft use the same formula.
					CraftCostLabel.text = Utils.NumberFormat(Mathf.CeilToInt(formula.Cost * (1 - GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
					Utils.ClearGrid(CraftMaterialGrid);
					foreach(CraftItem craftItem in formula.Give) {
						// A throwaway Item with storage ID 0 and count 1 is built only to read the
						// ingredient's name and codename.
						Item MaterialItem = new Item (0, craftItem.ID, 1);
						int HaveMaterialCount = CountByID (MaterialItem.ID);
						int UseMaterialCount = craftItem.Count;
						GameObject MaterialItemObject = GameObject.Instantiate (MaterialItemPrototype) as GameObject;
						MaterialItemObject.name = craftItem.ID.ToString ();
						Transform MaterialItemTransform = MaterialItemObject.transform;
						// The prototype is expected to contain ImageContainer/Image, NameLabel,
						// HaveLabel and UseLabel children.
						MaterialItemTransform.FindChild ("ImageContainer").FindChild ("Image").GetComponent <UI2DSprite> ().sprite2D = IconManager.instance.Get (MaterialItem.Codename, "item");
						MaterialItemTransform.FindChild ("NameLabel").GetComponent <UILabel> ().text = MaterialItem.Name;
						// The "n0" format adds thousands separators, and under some cultures it
						// yields the Arabic thousands separator, which is replaced with a comma so
						// 12345 reads "12,345".
						MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().text = HaveMaterialCount.ToString ("n0").Replace("٬", ",");
						// Owned count, equipped items included, turns red when below the amount
						// the formula needs.
						if (HaveMaterialCount < UseMaterialCount)
							MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().color = Color.red;
						
						MaterialItemTransform.FindChild ("UseLabel").GetComponent <UILabel> ().text = UseMaterialCount.ToString ("n0").Replace("٬", ",");						
						CraftMaterialGrid.AddChild (MaterialItemTransform);
						MaterialItemTransform.localScale = Vector3.one;
					}
					// The create button needs both enough karma for the discounted cost and enough
					// of every ingredient.
					if (CanCraft (formula)) {
						CreateButton.isEnabled = true;
					} else {
						CreateButton.isEnabled = false;
					}
					
					break;
				}
				
			}
		}
	}
	
	private void AnimateListToCreateAfter() {
		TownPanel.instance.CurrentPageGameObject = CreateContainer;		
	}
	
	/// <summary>
	/// Refreshes counts in the rows that already exist after a craft or reentry; each row is found
	/// by the ingredient ID it was named with, so it relies on the grid built for the same formula.
	/// </summary>
	private void UpdateCreateData() {
		foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
			if(formula.ID == CurrentItemCreateID) {
				CreateItem.SetCount(
					CountByID(formula.Get.ID)
				);
				foreach(CraftItem craftItem in formula.Give) {
					Item MaterialItem = new Item (0, craftItem.ID, 1);
					int HaveMaterialCount = CountByID (MaterialItem.ID);
					int UseMaterialCount = craftItem.Count;
					Transform MaterialItemTransform = CraftMaterialGrid.transform.FindChild(MaterialItem.ID.ToString());
					MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().text = HaveMaterialCount.ToString ("n0").Replace("٬", ",");
					if (HaveMaterialCount < UseMaterialCount)
						MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().color = Color.red;
					
					MaterialItemTransform.FindChild ("UseLabel").GetComponent <UILabel> ().text = UseMaterialCount.ToString ("n0").Replace("٬", ",");
							
				}
				
				if(CanCraft(formula)) {
					CreateButton.isEnabled = true;
				} else {
					CreateButton.isEnabled = false;
				}
				break;
			}
		}
	}
	#endregion
	#region Create
	/// <summary>
	/// Crafts once on the local copy: charges karma, consumes ingredients, adds the result and
	/// records the craft in PostData. The server hears of it when the screen is hidden.
	/// </summary>
	public void Create() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		// ItemOverCap compares stack count with the inventory slot limit, so a full inventory
		// stops crafting even when the result could join an existing stack.
		if(ItemOverCap) {
			OverCapPanel.instance.Show(OverCapPanel.Type.ITEM);
		} else {
			foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
				if(formula.ID == CurrentItemCreateID) {
					foreach(CraftItem craftItem in formula.Give) {
						// This check excludes equipped items, while the displayed counts include
						// them, so a player who seems to have enough can still be refused here.
						if(CountByID(craftItem.ID, false) < craftItem.Count) {
							MessageBoxPanel.instance.Show(Localization.Get("error_cannot_create"), Localization.Get("sorry_some_material_is_equiped"));
							return;						
						}
					}
					
					// Karma is reduced by the same discounted, rounded-up cost shown on the page.
					GameManager.instance.UpdateKarma(GameManager.instance.UserObj.Money.Karma - Mathf.CeilToInt(formula.Cost * (1 - GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
					
					foreach(CraftItem craftItem in formula.Give) {
						Use(craftItem.ID, craftItem.Count);
					}
					
					// Ingredients are removed before the result is added, so stacks emptied by Use
					// can no longer take part of the new items.
					Add(formula.Get.ID, formula.Get.Count);
					
					
					bool DataExists = false;
					for(int i = 0; i < PostData.Count; i++) {
						if(PostData[i]["formula_id"].AsInt == formula.ID) {
							DataExists = true;
							PostData[i]["count"].AsInt++;
						}
					}
					
					if(!DataExists) {
						PostData.Add(new JSONClass() {
							{"formula_id", formula.ID.ToString()},
							{"count", "1"},
						});
					}
					
					// Redraws counts and the button state from the updated copy, so repeated
					// crafts see the reduced stock.
					UpdateCreateData();
                    // Mission Beginner 4
                    if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
                    {
                        JSONClass Mission = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
                        if (Mission["codename"].AsString == "mission_beginner_4")
                        {
                            LoadingPanel.instance.ShowSmall();

                            RequestHelper.sendRequest(ConfigUrl.TownCraft, delegate(JSONNode data)
                            {
                                SendRequestTownCraftComplete();
                                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                                {
                                    GoogleAnalyticsV4.instance.LogScreen("CraftBlacksmith");
                                }
                            }, new JSONClass
                            {
                                {"json", PostData.ToString()},
                            });
                            // This break leaves only the mission check; the break below ends the
                            // search over formulas.
                            break;
                        }
                    }
					break;
				}
			}
		}
	}
	#endregion
	#region EnterSpecialCraft
	public void EnterSpecialCraft(GameObject Item) {		
		EnterSpecialCraftByID(int.Parse(Item.name));
	}
	
	/// <summary>
	/// Opens the special craft page for a formula ID, hiding the tutorial cursor that points at the
	/// list.
	/// </summary>
	public void EnterSpecialCraftByID(int ItemID) {
        Utils.Hide(TownPanel.instance.BlacksmithCursor3);
        SoundManager.SFX.Play (SoundManager.SFX.Menu, false);
		PageController.instance.AnimateSubPageForword(ListContainer, SpecialCraftContainer, delegate(){
			AnimateListToSpecialCraftBefore(ItemID);			
		}, delegate() {
			AnimateListToSpecialCraftAfter();
		});	
	}
	#endregion
	#region SpecialCarftAnimation
	/// <summary>
	/// Fills the special craft page like the normal one, plus the optional "use result item" toggle
	/// and the result icons.
	/// </summary>
	private void AnimateListToSpecialCraftBefore(int ItemID) {
		AnimateMainToListBefore();
		if(CurrentItemCreateID == ItemID) {
			UpdateSpecialCraftData();
		} else {
            CurrentItemCreateID = ItemID;
			foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
				if(formula.ID == CurrentItemCreateID) {					
					SpecialCraftItem.Set(
						formula.Get.ID, 
						CountByID(formula.Get.ID)
					);
					
					SpecialCraftCostLabel.text = Utils.NumberFormat(Mathf.CeilToInt(formula.Cost * (1 - GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
                    // The toggle offers spending _spUse copies of the result item and is enabled
                    // only when more than that many are owned, so owning exactly _spUse leaves it
                    // disabled.
                    int _spHave = CountByID(formula.Get.ID);
                    int _spUse = formula.Get.Count;
                    SpChanceItemLabel.text = Localization.Get("use") + " " + GameManager.instance.ItemData.get(formula.Get.ID).Name + " x" + _spUse;
                    SpChanceItemAmount.text = "x" + _spHave;
                    SpChanceItemSprite.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(formula.Get.ID).Codename, "item");
                    // Toggle state is set one frame later, after the page is shown; it always
                    // starts unchecked.
                    Utils.DoNextFrame(delegate() {
                        SpChanceItemToggle.value = false;
                        SpChanceItemToggle.enabled = (_spHave > _spUse);
                        SpChanceItemAmount.color = (SpChanceItemToggle.enabled) ? Color.white : Color.red;
                    });
                    foreach (UI2DSprite Sprite in aRandomItem)
                    {
                        Sprite.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(formula.Get.ID).Codename, "item");
                    }
					Utils.ClearGrid(SpecialCraftMaterialGrid);
					foreach(CraftItem craftItem in formula.Give) {
						Item MaterialItem = new Item (0, craftItem.ID, 1);
						int HaveMaterialCount = CountByID (MaterialItem.ID);
						int UseMaterialCount = craftItem.Count;						
						GameObject MaterialItemObject = GameObject.Instantiate (MaterialItemPrototype) as GameObject;
						MaterialItemObject.name = craftItem.ID.ToString ();
						Transform MaterialItemTransform = MaterialItemObject.transform;
						MaterialItemTransform.FindChild ("ImageContainer").FindChild ("Image").GetComponent <UI2DSprite> ().sprite2D = IconManager.instance.Get (MaterialItem.Codename, "item");
						MaterialItemTransform.FindChild ("NameLabel").GetComponent <UILabel> ().text = MaterialItem.Name;
						MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().text = HaveMaterialCount.ToString ("n0").Replace("٬", ",");
						if (HaveMaterialCount < UseMaterialCount)
							MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().color = Color.red;
						
						MaterialItemTransform.FindChild ("UseLabel").GetComponent <UILabel> ().text = UseMaterialCount.ToString ("n0").Replace("٬", ",");						
						SpecialCraftMaterialGrid.AddChild (MaterialItemTransform);
						MaterialItemTransform.localScale = Vector3.one;
					}
					if (CanCraft (formula)) {
						BeginSpecialCraftButton.isEnabled = true;
					} else {
						BeginSpecialCraftButton.isEnabled = false;
					}
					
					break;
				}
				
			}
		}
	}
	
	private void AnimateListToSpecialCraftAfter() {
		TownPanel.instance.CurrentPageGameObject = SpecialCraftContainer;		
	}
	
	/// <summary>
	/// Special craft counterpart of UpdateCreateData, which also refreshes the owned count and
	/// toggle of the result item.
	/// </summary>
	private void UpdateSpecialCraftData() {
		foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
			if(formula.ID == CurrentItemCreateID) {
				SpecialCraftItem.SetCount(
					CountByID(formula.Get.ID)
				);
                int _spHave = CountByID(formula.Get.ID);
                int _spUse = formula.Get.Count;
                SpChanceItemAmount.text = "x" + _spHave;
                Utils.DoNextFrame(delegate() {
                    SpChanceItemToggle.value = false;
                    SpChanceItemToggle.enabled = (_spHave > _spUse);
                    SpChanceItemAmount.color = (SpChanceItemToggle.enabled) ? Color.white : Color.red;
                });
				foreach(CraftItem craftItem in formula.Give) {
					Item MaterialItem = new Item (0, craftItem.ID, 1);
					int HaveMaterialCount = CountByID (MaterialItem.ID);
					int UseMaterialCount = craftItem.Count;
					Transform MaterialItemTransform = SpecialCraftMaterialGrid.transform.FindChild(MaterialItem.ID.ToString());
					MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().text = HaveMaterialCount.ToString ("n0").Replace("٬", ",");
					if (HaveMaterialCount < UseMaterialCount)
						MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().color = Color.red;
					
					MaterialItemTransform.FindChild ("UseLabel").GetComponent <UILabel> ().text = UseMaterialCount.ToString ("n0").Replace("٬", ",");
							
				}
				
				if(CanCraft(formula)) {
					BeginSpecialCraftButton.isEnabled = true;
				} else {
					BeginSpecialCraftButton.isEnabled = false;
				}
				break;
			}
		}
	}
	#endregion
	#region SpecialCraft
	/// <summary>
	/// Performs a special craft with the same steps and checks as Create: cap, unequipped
	/// ingredients, karma, stock changes, PostData and the early send for the beginner mission.
	/// </summary>
	public void SpecialCraft() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		if(ItemOverCap) {
			OverCapPanel.instance.Show(OverCapPanel.Type.ITEM);
		} else {
			foreach(Formula formula in GameManager.instance.TownObj.Craft.Lists) {
				if(formula.ID == CurrentItemCreateID) {
					foreach(CraftItem craftItem in formula.Give) {
						if(CountByID(craftItem.ID, false) < craftItem.Count) {
							MessageBoxPanel.instance.Show(Localization.Get("error_cannot_create"), Localization.Get("sorry_some_material_is_equiped"));
							return;						
						}
					}
					
					// Karma is charged at the formula's discounted cost, as in Create.
					GameManager.instance.UpdateKarma(GameManager.instance.UserObj.Money.Karma - Mathf.CeilToInt(formula.Cost * (1 - GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))));
					
					foreach(CraftItem craftItem in formula.Give) {
						Use(craftItem.ID, craftItem.Count);
					}
					
					Add(formula.Get.ID, formula.Get.Count);					
					
					bool DataExists = false;
					for(int i = 0; i < PostData.Count; i++) {
						if(PostData[i]["formula_id"].AsInt == formula.ID) {
							DataExists = true;
							PostData[i]["count"].AsInt++;
						}
					}
					
					if(!DataExists) {
						PostData.Add(new JSONClass() {
							{"formula_id", formula.ID.ToString()},
							{"count", "1"},
						});
					}
					
					UpdateSpecialCraftData();
                    // Mission Beginner 4
                    if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
                    {
                        JSONClass Mission = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
                        if (Mission["codename"].AsString == "mission_beginner_4")
                        {
                            LoadingPanel.instance.ShowSmall();

                            RequestHelper.sendRequest(ConfigUrl.TownCraft, delegate(JSONNode data)
                            {
                                SendRequestTownCraftComplete();
                                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                                {
                                    GoogleAnalyticsV4.instance.LogScreen("CraftBlacksmith");
                                }
                            }, new JSONClass
                            {
                                {"json", PostData.ToString()},
                            });
                            break;
                        }
                    }
                    break;
				}
			}
		}
	}
	#endregion
	
	#region EnterEnhance
	public void EnterEnhance(GameObject Item) {		
		EnterEnhanceByID(Item.name);
	}
	
	/// <summary>
	/// Opens the enhance page for the item whose storage ID is given as a string, which is how rows
	/// are named in RenderEnhanceList.
	/// </summary>
	public void EnterEnhanceByID(string storageID) {
        SoundManager.SFX.Play (SoundManager.SFX.Menu, false);
		PageController.instance.AnimateSubPageForword(ListContainer, EnhanceContainer, delegate(){
			AnimateListToEnhanceBefore(storageID);			
		}, delegate() {
			AnimateListToEnhanceAfter();
		});	
	}
	#endregion
	#region EnhanceAnimation
	/// <summary>
	/// Clears any earlier result overlay before the enhance page slides in.
	/// </summary>
	private void AnimateListToEnhanceBefore(string storageID) {
		HideEnhanceResult();
		AnimateMainToListBefore(true);
		UpdateEnhanceData(storageID);
	}
	
	private void AnimateListToEnhanceAfter() {
		TownPanel.instance.CurrentPageGameObject = EnhanceContainer;		
	}
	
	/// <summary>
	/// Redraws the enhance page only for a new storage ID or when a refresh is forced; an ID
	/// missing from the user's inventory changes nothing.
	/// </summary>
	private void UpdateEnhanceData(string storageID) {
		if(CurrentEnhanceStorageID != storageID || isForceRefreshEnhance) {
			isForceRefreshEnhance = false;
			if(GameManager.instance.UserObj.OItem.Items.ContainsKey(storageID)) {
				CurrentEnhanceStorageID = storageID;
				Item item = GameManager.instance.UserObj.OItem.Items[storageID];
				// item1 is a copy of the item one level higher, used only for the preview; at the
				// cap it keeps the current level.
				Item item1 = new Item(item.StorageID, item.ID, item.Count);
				JSONClass EnhanceConfig = GameManager.instance.GameData.Town.EquipmentEnhanceConfig;
				if(item.EnhanceLevel >= GameManager.instance.GameData.Town.EquipmentEnhanceConfig.Count) {
					Utils.Hide(EnhanceMaterialContainer);
					Utils.Show(MaxEnhanceContainer);
					item1.EnhanceLevel = item.EnhanceLevel;
				} else {
					Utils.Show(EnhanceMaterialContainer);
					Utils.Hide(MaxEnhanceContainer);
					item1.EnhanceLevel = item.EnhanceLevel + 1;
				}
				EquipmentCurrent.SetEquipmentInfo(item);
				EquipmentCurrent.SetImage(IconManager.instance.Get(item.Codename, "item"));
				EquipmentResult.SetEquipmentInfo(item1);
				EquipmentResult.SetImage(IconManager.instance.Get(item1.Codename, "item"));					
				
				if(item.EnhanceLevel < GameManager.instance.GameData.Town.EquipmentEnhanceConfig.Count) {
					// Cost is read from the config entry at the current level, by rarity; when the
					// three-day event ID is 6 it is scaled by 0.8 and rounded, so 1250 becomes
					// 1000.
					JSONNode CostNode = EnhanceConfig[item.EnhanceLevel]["cost"];
					int Cost = CostNode[item.Data.Rarity.ToString()].AsInt;
					if(GameManager.instance.GameData.Event.ThreeDayEventID == 6) {
						Cost = Mathf.RoundToInt(Cost * 0.8f);
					}
					// The base chance is raised by the VIP bonus; base 50 with bonus 0.1 gives 55,
					// shown as "55.00%" and colored yellow.
					float Chance = EnhanceConfig[item.EnhanceLevel]["chance"].AsFloat * (1 + GameManager.instance.UserObj.VIPEffect("enhance_weapon_chance"));
					EnhanceCostLabel.text = Utils.NumberFormat (Cost);
					EnhanceChanceLabel.text = Utils.NumberFormat (Chance, 2) + "%";
					EnhanceChanceLabel.color = PercentColor (Chance);
					// The material ID comes from the config entry at the current level, keyed by
					// the lowercased item type, so weapons and armor can need different materials.
					int MaterialID = EnhanceConfig[item.EnhanceLevel]["material"][item.Type.ToString().ToLower()].AsInt;
					Item MaterialItem = new Item(0, MaterialID, 1);
					int HaveMaterialCount = CountByID (MaterialItem.ID);
					int UseMaterialCount = EnhanceConfig[item.EnhanceLevel]["material"]["count"].AsInt;
					GameObject MaterialItemObject = GameObject.Instantiate (MaterialItemPrototype) as GameObject;
					MaterialItemObject.name = MaterialID.ToString ();
					Transform MaterialItemTransform = MaterialItemObject.transform;
					MaterialItemTransform.FindChild ("ImageContainer").FindChild ("Image").GetComponent <UI2DSprite> ().sprite2D = IconManager.instance.Get (MaterialItem.Codename, "item");
					MaterialItemTransform.FindChild ("NameLabel").GetComponent <UILabel> ().text = MaterialItem.Name;
					MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().text = HaveMaterialCount.ToString ("n0").Replace("٬", ",");
					if (HaveMaterialCount < UseMaterialCount)
						MaterialItemTransform.FindChild ("HaveLabel").GetComponent <UILabel> ().color = Color.red;
					
					MaterialItemTransform.FindChild ("UseLabel").GetComponent <UILabel> ().text = UseMaterialCount.ToString ("n0").Replace("٬", ",");
					// The grid is cleared only after the new row is built, and it always holds
					// exactly one material row.
					Utils.ClearGrid(EnhanceMaterialGrid);
					EnhanceMaterialGrid.AddChild (MaterialItemTransform);
					MaterialItemTransform.localScale = Vector3.one;
					// Enhancing is allowed only with enough karma for the cost and enough
					// material, counting equipped items.
					EnhanceButton.isEnabled = (GameManager.instance.UserObj.Money.Karma >= Cost && (HaveMaterialCount >= UseMaterialCount));
				}				
			}
		}
	}
	#endregion
	#region CallEnhance
	/// <summary>
	/// Asks the server to enhance the current item; the server decides the outcome. The reply
	/// reloads the inventory copy, forces a page redraw, then shows the result string it returned.
	/// </summary>
	public void CallEnhance() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(ConfigUrl.EnhanceItem(CurrentEnhanceStorageID), delegate(JSONNode data) {
			Items = new Dictionary<string, Item>(GameManager.instance.UserObj.OItem.Items);
			isForceRefreshEnhance = true;
			UpdateEnhanceData(CurrentEnhanceStorageID);
			TweenResult(data["result"].AsString);
			LoadingPanel.instance.Hide();
            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("ItemEnhance");
            }
		});
	}
	#endregion
	
	#region Result
	/// <summary>
	/// Stops any firework run and hides the particle camera and result overlay; called on entering
	/// the screen, the enhance list and the enhance page.
	/// </summary>
	public void HideEnhanceResult() {
		if(fireworkCoroutine != null) {
			StopCoroutine(fireworkCoroutine);
		}
		Utils.Hide(GameManager.instance.ParticleCameraForword);
		Utils.Hide(this.ResultContainer);
	}
	
	/// <summary>
	/// Slides the result sprite to the center over 0.3 s while input is blocked. The sprite name is
	/// "unit_fuseresult_" plus the server's result string.
	/// </summary>
	private void TweenResult(string result) {	
		LoadingPanel.instance.Block(true);
		Utils.Show (ResultContainer);
		ResultSprite.spriteName = "unit_fuseresult_" + result;
		ResultSprite.transform.localPosition = new Vector3 (ResultSprite.transform.localPosition.x, 0);
		TweenPosition.Begin(ResultSprite.gameObject, 0.3f, Vector3.zero).method = UITweener.Method.EaseOut;
		Utils.DoNextSecs(0.3f, delegate() {
			LoadingPanel.instance.Block(false);
			// Only the result "success" starts fireworks, after restarting the counter and
			// stopping any earlier run.
			if(result == "success") {
				if(fireworkCoroutine != null) {
					StopCoroutine(fireworkCoroutine);
				}
				fireworkCount = 0;
				fireworkCoroutine = StartCoroutine(RandomFirework());
			}
		});
	}
	
	/// <summary>
	/// Spawns up to five fireworks, checking fireworkCount before it is incremented, at random
	/// positions (x from -200 to 200, y from 0 to 300), with 0.5 to 1 s between them; it stops
	/// early if TownPanel is gone.
	/// </summary>
	private IEnumerator RandomFirework() {
		while(TownPanel.instance != null && fireworkCount++ < 5) {
			Utils.Show(GameManager.instance.ParticleCameraForword);
			Transform Firework = GameObject.Instantiate(FireworkParticle).transform;
			Firework.parent = GameManager.instance.ParticleCameraForword.transform;
			Firework.localScale = Vector3.one;
			Firework.localPosition = new Vector3 (UnityEngine.Random.Range (-200f, 200f), UnityEngine.Random.Range (0f, 300f), 0f);
			yield return new WaitForSeconds (UnityEngine.Random.Range (0.5f, 1f));
		}
	}
	#endregion
	
	#region Utils
	/// <summary>
	/// Maps a chance in percent to a color from green to red; 80 and above is pure green, 50–59.99
	/// yellow, below 25 red.
	/// </summary>
	private Color PercentColor(float chance) {
		if (chance >= 80) {
			return Utils.color(0, 255, 0);
		} else if (chance >= 75) {
			return Utils.color(85, 255, 0);
		} else if (chance >= 60) {
			return Utils.color(171, 255, 0);
		} else if (chance >= 50) {
			return Utils.color(255, 255, 0);
		} else if (chance >= 40) {
			return Utils.color(255, 171, 0);
		} else if (chance >= 25) {
			return Utils.color(255, 85, 0);
		} else {
			return Utils.color(255, 0, 0);
		}
	}
	
	private int CountByID (int ItemID) {
		return CountByID (ItemID, true);
	}
	
	/// <summary>
	/// Sums the Count of every stack in the local copy with this item ID. With EquipedCount false,
	/// stacks whose storage ID is in the units' equipped list are skipped, so every key must parse
	/// as an int.
	/// </summary>
	private int CountByID (int ItemID, bool EquipedCount) {
		List<int> EquipedList = GameManager.instance.UserObj.OUnit.EquipedList; ;
		int count = 0;

		foreach (string key in Items.Keys) {
			if (Items [key].ID == ItemID) {
				if (EquipedCount || !EquipedList.Contains (int.Parse (key))) {
					count += Items [key].Count;
				}
			}
			
		}
		return count;
	}

	/// <summary>
	/// Removes Count units from unequipped stacks in dictionary order and returns false without
	/// change if they hold too few. For 7 units over stacks of 5 and 4, the first stack is marked
	/// and Count drops to 2, then the second drops to 2.
	/// </summary>
	private bool Use (int ID, int Count) {
		if (Count > CountByID (ID, false))
			return false;
		
		List<int> EquipedList = GameManager.instance.UserObj.OUnit.EquipedList;
		List<string> waitDelete = new List<string> ();
		foreach (string key in Items.Keys) {
			if (Items [key].ID == ID && !EquipedList.Contains (int.Parse (key))) {
				if (Count > Items [key].Count) {
					Count -= Items [key].Count;
					waitDelete.Add (key);
				} else {
					Items [key].Count -= Count;
					break;
				}
			}
		}
		// Spent stacks are removed after the loop because a Dictionary cannot be changed while its
		// keys are being enumerated.
		foreach (string key in waitDelete) {
			Items.Remove (key);
		}
		return true;
	}
	
	/// <summary>
	/// True when karma covers the discounted cost, rounded up, and every ingredient is owned in
	/// sufficient amount.
	/// </summary>
	private bool CanCraft (Formula formula) {
		if (Mathf.CeilToInt(formula.Cost * (1 - GameManager.instance.UserObj.VIPEffect("alchemist_blacksmith_discount"))) > GameManager.instance.UserObj.Money.Karma)
			return false;
		
		return EnoughMaterial (formula);
	}
	
	/// <summary>
	/// Checks material for the next enhance level of a stored item; it indexes the config by the
	/// current level, so callers must keep the item below the level cap.
	/// </summary>
	private bool EnoughEnhanceMaterial(string storageID) {
		Item item = GameManager.instance.UserObj.OItem.Items[storageID];
		JSONClass EnhanceConfig = GameManager.instance.GameData.Town.EquipmentEnhanceConfig;
		int MaterialID = EnhanceConfig[item.EnhanceLevel]["material"][item.Type.ToString().ToLower()].AsInt;
		Item MaterialItem = new Item(0, MaterialID, 1);
		int HaveMaterialCount = CountByID (MaterialItem.ID);
		return HaveMaterialCount >= EnhanceConfig[item.EnhanceLevel]["material"]["count"].AsInt;
	}
	
	/// <summary>
	/// Checks every ingredient counting equipped items; any ingredient type other than "item"
	/// throws.
	/// </summary>
	private bool EnoughMaterial (Formula formula) {
		for (int i = 0; i < formula.Give.Length; ++i) {
			switch(formula.Give[i].Type) {
			case "item":
				if (CountByID (formula.Give [i].ID) < formula.Give [i].Count) {
					return false;
				}
				break;
			default:
				throw new Exception("Unknown Type for" + formula.Give[i].Type);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Adds Count units to the local copy: first it fills existing stacks of that item up to
	/// SlotMax, then it opens new full stacks and a last stack for the rest. With SlotMax 99, a
	/// stack of 95 and 110 to add: 4 fill that stack, one new stack holds 99 and another holds 7.
	/// </summary>
	private void Add (int ID, int Count) {
		foreach (string key in Items.Keys) {
			if (Items [key].ID == ID) {
				if (Count > Items [key].Data.SlotMax - Items [key].Count) {
					Count -= Items [key].Data.SlotMax - Items [key].Count;
					Items [key].Count = Items [key].Data.SlotMax;
				} else {
					Items [key].Count += Count;
					return;
				}
			}
		}
		
		while (Count > GameManager.instance.ItemData.get(ID).SlotMax) {
			// NextStorageID is recomputed after each insert, so each new stack gets a new key.
			Items.Add (NextStorageID.ToString (), new Item (NextStorageID, ID, GameManager.instance.ItemData.get(ID).SlotMax));
			Count -= GameManager.instance.ItemData.get(ID).SlotMax;
		}
		
		Items.Add (NextStorageID.ToString (), new Item (NextStorageID, ID, Count));
		
	}
	
	/// <summary>
	/// Counts stacks, not units, against the inventory slot limit; reaching the limit already
	/// counts as over cap.
	/// </summary>
	private bool ItemOverCap {
		get {
			if (Items.Count < GameManager.instance.UserObj.OItem.SlotMax)
				return false;
			return true;
		}
	}
	
	
	/// <summary>
	/// One more than the highest storage ID in the local copy, or 0 when it is empty; IDs 3 and 10
	/// give 11.
	/// </summary>
	private int NextStorageID {
		get {
			int MaxID = -1;
			foreach (string key in Items.Keys) {
				if (Items [key].StorageID > MaxID) {
					MaxID = Items [key].StorageID;
				}
			}
			return MaxID + 1;
		}
	}
	#endregion
	
	#region Fight
	public void Fight() {
		Debug.LogError("TODO: Fight with Blacksmith.");
	}
	#endregion
	
}
