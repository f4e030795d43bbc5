/*
 * Pearl shop screen that animates from the town to a main page and from there to a list of offers.
 * The row prototype loads asynchronously from Start. RenderShopList builds one row per offer the
 * first time, keyed by offer ID both in aPearlShopData and in the row's name, and afterwards only
 * refreshes the buttons. Buy checks capacity for item and unit rewards, sends the purchase request
 * and re-renders when the request completes.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PearlShopContainer : MonoBehaviour {
	public GameObject MainContainer;
	public UILabel SpeechLabel;
	public GameObject ShopContainer;
	public UIGrid Grid;
	public UILabel PearlLabel;
	/// <summary>
	/// Stays null until LoadResources finishes. RenderShopList instantiates it, so the shop list
	/// must not be built before loading completes.
	/// </summary>
	private GameObject pearlShopRowPrototype;

	/// <summary>
	/// Keyed by offer ID as a string, the same text as the row's name, so Buy can find the offer
	/// from the clicked row.
	/// </summary>
	private Dictionary<string, PearlShopData> aPearlShopData = new Dictionary<string, PearlShopData>();
	/// <summary>
	/// True once the rows exist. Later renders look rows up by name instead of creating them.
	/// </summary>
	private bool Created;
	/// <summary>
	/// Filled lazily from IconManager on the first GetTypeSprite call.
	/// </summary>
	private Sprite WeaponSprite;
	private Sprite ArmorSprite;

	IEnumerator LoadResources() {
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Town/PearlShopRow");
		yield return request;
		pearlShopRowPrototype = request.asset as GameObject;
	}

	void Start() {
		StartCoroutine(LoadResources());
	}

	public void Show() {
		Utils.Show(gameObject);
		SoundManager.SFX.Play(SoundManager.SFX.Menu, false);

		// The before callback sets the town state and navigation label, and the after callback
		// records the page that is now current.
		PageController.instance.AnimateSubPageForword(
				TownPanel.instance.TownContainer,
				MainContainer,
				() => AnimateTownToMainBefore(),
				() => AnimateTownToMainAfter());

		if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen("PearlShop");
		}
	}

	private void AnimateTownToMainBefore() {
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.PEARL_SHOP_MAIN;
		Navigation.instance.setLabel();
		SpeechLabel.text = Localization.Get("pearl_shop_speech");
		TownPanel.instance.ReplacePlayerName(SpeechLabel);
		MenuBarController.instance.Show();
	}

	private void AnimateTownToMainAfter() {
		TownPanel.instance.CurrentPageGameObject = MainContainer;
	}

	public void Hide() {
		Utils.Hide(gameObject);
	}

	public void ShowShop() {
		SoundManager.SFX.Play(SoundManager.SFX.Menu, false);
		RenderShopList();

		PageController.instance.AnimateSubPageForword(
				MainContainer,
				ShopContainer,
				() => AnimateMainToShopBefore(),
				() => AnimateMainToShopAfter());
	}

	private void AnimateMainToShopBefore() {
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.PEARL_SHOP_SHOP;
		Navigation.instance.setLabel();
	}

	private void AnimateMainToShopAfter() {
		TownPanel.instance.CurrentPageGameObject = ShopContainer;
	}

	private void RenderShopList() {
		// "D5" pads to five digits, so 42 pearls show as "x00042".
		PearlLabel.text = "x" + GameManager.instance.UserObj.Money.Pearl.ToString("D5");
		if (!Created) {
			UIScrollView sv = Grid.transform.parent.GetComponent<UIScrollView>();
			// Cleared before adding because Dictionary.Add throws on a duplicate offer ID.
			aPearlShopData.Clear();


			foreach (PearlShopData shopData in GameManager.instance.PearlShopData.List) {
				// The offer named "Summon Ticket" is skipped while the flag is set. The refresh
				// branch skips it too, so it never looks up a row that was never built.
				if (GameManager.instance.GameData.Item.DisableSummonTicket && shopData.Name == "Summon Ticket") {
					continue;
				}

				aPearlShopData.Add(shopData.ID.ToString(), shopData);

				GameObject obj = (GameObject)Instantiate(pearlShopRowPrototype);
				obj.name = shopData.ID.ToString();
				Transform objTransform = obj.transform;

				UILabel nameLabel = objTransform.Find("NameLabel").GetComponent<UILabel>();
				nameLabel.text = shopData.Name;

				// Only item rewards get a description and type block. Any other reward type hides
				// the type block.
				if (shopData.aReward["type"].AsString == "item") {
					ItemData itemData = GameManager.instance.ItemData.get(shopData.aReward["id"].AsInt);
					UILabel descriptionLabel = objTransform.Find("DescriptionLabel").GetComponent<UILabel>();
					descriptionLabel.text = itemData.Description;

					switch (itemData.Type) {
						case GlobalEnum.ItemType.WEAPON:
						case GlobalEnum.ItemType.ARMOR:
							Transform typeContainer = objTransform.Find("TypeContainer");
							typeContainer.Find("TypeSprite").GetComponent<UI2DSprite>().sprite2D = GetTypeSprite(itemData.Type);
							typeContainer.Find("TypeLabel").GetComponent<UILabel>().text = Utils.UpperCaseFirst(itemData.Type.ToString(), ' ', false);
							typeContainer.Find("BaseLabel").GetComponent<UILabel>().text = BaseStatType(itemData.Type) + " +" + itemData.BaseStat.ToString("n0").Replace("٬", ",");
							break;
						default:
							Utils.Hide(objTransform.Find("TypeContainer").gameObject);
							descriptionLabel.topAnchor.Set(0.7f, 0.0f);
							break;
					}
				} else {
					Utils.Hide(objTransform.Find("TypeContainer").gameObject);
				}

				Transform objButtonTransform =  objTransform.Find("Button");
				objButtonTransform.Find("PriceLabel").GetComponent<UILabel>().text = shopData.Price.ToString("n0").Replace("٬", ",");
				UIButton objButton = objButtonTransform.GetComponent<UIButton>();
				// An offer is enabled only when its price is at most the current pearl count.
				// Disabled buttons get no click handler.
				if (shopData.Price > GameManager.instance.UserObj.Money.Pearl) {
					objButton.isEnabled = false;
				} else {
					objButton.isEnabled = true;
					// Binds Buy by name with the row's GameObject as its parameter. Clearing first
					// stops handlers from piling up across renders.
					EventDelegate ed = new EventDelegate(this, "Buy");
					ed.parameters[0] = new EventDelegate.Parameter(obj);
					objButton.onClick.Clear();
					objButton.onClick.Add(ed);
				}

				Grid.AddChild(objTransform);
				// Expects the row prefab to carry a UIDragScrollView and the grid's parent to
				// carry the UIScrollView.
				objTransform.GetComponent<UIDragScrollView>().scrollView = sv;

				GameObject imgSpriteObject = objTransform.Find("ImageContainer").Find("ImageSprite").gameObject;
				GameObject img2DSpriteObject = objTransform.Find("ImageContainer").Find("Image2DSprite").gameObject;

				switch (shopData.aReward["type"].AsString) {
					case "item":
						Utils.Hide(imgSpriteObject);
						Utils.Show(img2DSpriteObject);
						// A temporary Item with storage ID 0 is built only to get the icon
						// codename.
						Item item = new Item(0, shopData.aReward["id"].AsInt, shopData.aReward["count"].AsInt);
						img2DSpriteObject.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(item.Codename, "item");
						img2DSpriteObject.GetComponent<UI2DSprite>().depth = 4;
						break;
					case "money":
						Utils.Show(imgSpriteObject);
						Utils.Hide(img2DSpriteObject);
						imgSpriteObject.GetComponent<UISprite>().spriteName = "zeny";
						break;
					case "ticket":
						Utils.Show(imgSpriteObject);
						Utils.Hide(img2DSpriteObject);
						imgSpriteObject.GetComponent<UISprite>().spriteName = "summon_ticket";
						break;
					case "unit":
						Utils.Show(imgSpriteObject);
						Utils.Hide(img2DSpriteObject);

						int unitID = shopData.aReward["id"].AsInt;

						// Only unit ID 26 has a sprite mapped here. Any other unit reward is
						// reported to the server and keeps whatever sprite the prefab had.
						if (unitID == 26) {
							imgSpriteObject.GetComponent<UISprite>().spriteName = "metalo_3";
						} else {
							Utils.SendErrorToServer("Cannot find reward: " + shopData.aReward.ToString());
						}
						break;
					default:
						Utils.SendErrorToServer("Unknown Rewatd Type: " + (string)shopData.aReward["type"]);
						break;
				}
			}
			Created = true;
		} else {
			// Refresh pass: names, prices and images stay as built, and only the enabled state and
			// click handlers are updated against the new pearl count.
			Transform g = Grid.transform;

			foreach(PearlShopData shopData in GameManager.instance.PearlShopData.List) {
				if (GameManager.instance.GameData.Item.DisableSummonTicket && shopData.Name == "Summon Ticket") {
					continue;
				}

				Transform obj = g.Find(shopData.ID.ToString());
				UIButton button = obj.Find("Button").GetComponent<UIButton>();
				if (shopData.Price > GameManager.instance.UserObj.Money.Pearl) {
					button.isEnabled = false;
				} else {
					button.isEnabled = true;
					EventDelegate ed = new EventDelegate(this, "Buy");
					ed.parameters[0] = new EventDelegate.Parameter(obj.gameObject);
					button.onClick.Clear();
					button.onClick.Add(ed);
				}
			}
		}
	}
	public void Buy(GameObject Item){
		SoundManager.SFX.Play(SoundManager.SFX.OK);

		switch (aPearlShopData[Item.name].aReward["type"].AsString) {
			case "item":
				ItemData itemData = GameManager.instance.ItemData.get(aPearlShopData[Item.name].aReward["id"].AsInt);
				// Slots used are ceil(count / SlotMax). For example, with SlotMax 99, owning 98
				// and buying 5 gives prev 1 and next 2, so a new slot is needed and the purchase
				// is refused while storage is over capacity.
				int prev = Mathf.CeilToInt((float)GameManager.instance.UserObj.OItem.CountByID(itemData.ID)/(float)itemData.SlotMax);
				int next = Mathf.CeilToInt((float)(GameManager.instance.UserObj.OItem.CountByID(itemData.ID)+aPearlShopData[Item.name].aReward["count"].AsInt)/(float)itemData.SlotMax);
				if(prev<next&& GameManager.instance.UserObj.OItem.OverCap) {
					OverCapPanel.instance.Show(OverCapPanel.Type.ITEM);
					return;
				}
				break;
			case "unit":
				// Unit rewards are refused outright while unit storage is over capacity.
				if(GameManager.instance.UserObj.OUnit.OverCap) {
					OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
					return;
				}
				break;
		}

		// The loading panel stays up until SendRequestShopPearlBuyCompleted hides it from the
		// success callback.
		LoadingPanel.instance.ShowSmall();
		// The row's name is the offer ID, so it parses back to the ID the request needs.
		RequestHelper.sendRequest(ConfigUrl.shop_pearl_buy(int.Parse(Item.name)), data => {
			SendRequestShopPearlBuyCompleted();

			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen("PearlShopBuy");
			}
		});
	}

	private void SendRequestShopPearlBuyCompleted()
	{
		LoadingPanel.instance.Hide();
		// Re-rendering updates the pearl label and re-checks which offers are still affordable.
		RenderShopList();
	}

	/// <summary>
	/// Gets the type sprite.
	/// </summary>
	/// <returns>The type sprite.</returns>
	/// <param name="type">Type.</param>
	private Sprite GetTypeSprite(GlobalEnum.ItemType type) {
		if (!WeaponSprite) {
			WeaponSprite = IconManager.instance.UnitEquipWeapon;
		}
		if (!ArmorSprite) {
			ArmorSprite = IconManager.instance.UnitEquipArmor;
		}

		switch (type) {
			case GlobalEnum.ItemType.WEAPON:
				return WeaponSprite;
			case GlobalEnum.ItemType.ARMOR:
				return ArmorSprite;
			default:
				throw new System.Exception("Cannot find item type: " + type);
		}
	}

	/// <summary>
	/// Gets the name of the base stat type.
	/// </summary>
	/// <returns>The base stat type.</returns>
	/// <param name="type">Type.</param>
	private string BaseStatType(GlobalEnum.ItemType type) {
		switch (type) {
			case GlobalEnum.ItemType.WEAPON:
				return "ATK";
			case GlobalEnum.ItemType.ARMOR:
				return "DEF";
			default:
				throw new System.Exception("Cannot find item type: " + type);
		}
	}

	void OnDestroy() {
		pearlShopRowPrototype = null;
	}
}
