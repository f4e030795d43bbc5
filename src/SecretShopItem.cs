/*
 * Draws one row of the secret shop grid. UpdateData reads a list entry, stores its reward, price,
 * currency and quota, fills the labels and turns on only the icon parts that fit the reward type.
 * SecretShopController also calls CheckPrice and UpdateQuota after a purchase. The row's buy
 * button hands its own GameObject to the controller, which finds the entry by the GameObject name
 * set here.
 */
using UnityEngine;
using GlobalEnum;
using SimpleJSON;

public class SecretShopItem : MonoBehaviour
{
	public UISprite ImageSprite;
	public UI2DSprite Image2DSprite;
	public UILabel NameLabel;
	public UILabel EnhanceLabel;
	public UILabel PriceLabel;
	public UILabel QuotaLabel;
	public UIButton ButtonBuy;
	public UISprite CurrencyImage;
	public UISprite Star;
	public UITable NameTable;
	JSONClass AReward;
	int Quota;
	int Price;
	Currency Currency;
	public UISprite BorderSprite;

	public void UpdateData(JSONClass dataObj, string index)
	{
		// The controller's Buy looks the entry up by this name, so it must stay the list key.
		gameObject.name = index;
		AReward = dataObj["a_reward"].AsObject;
		Price = dataObj["price"].AsInt;
	// Entries with no currency field are priced in zeny.
	if (dataObj["currency"] == null)
		{
			Currency = Currency.ZENY;
		}
		else
		{
			Currency = CurrencyExtesions.Parse(dataObj["currency"].AsString);
		}
		PriceLabel.text = Utils.NumberFormat(dataObj["price"].AsString);
		NameLabel.text = Utils.UpperCaseFirst(dataObj["name"].AsString, ' ');

		UpdateQuota(dataObj["quota"].AsInt);
		CheckPrice();

		// Every optional visual is hidden first, so each row shows only what its reward type turns
		// back on.
		Utils.Hide(ImageSprite.gameObject);
		Utils.Hide(Image2DSprite.gameObject);
		Utils.Hide(Star.gameObject);
		Utils.Hide(EnhanceLabel.gameObject);
		EnhanceLabel.color = new Color(0, 1, 1);

		switch (RewardTypeExtensions.Parse(AReward["type"].AsString))
		{
		case RewardType.INVENTORY:
			Utils.Show(Image2DSprite.gameObject);
			Image2DSprite.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.ByID[AReward["id"].AsString].Codename, "item");
			Image2DSprite.GetComponent<UI2DSprite>().depth = 4;
			break;
		case RewardType.UNIT:			
			Utils.Show(Image2DSprite.gameObject);
			Utils.Show(Star.gameObject);
			UnitData unitData = GameManager.instance.UnitData.ByID[AReward["id"].AsString];
			Star.spriteName = "star_" + unitData.Rarity;
			Image2DSprite.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.UnitData.ByID[AReward["id"].AsString].CodeName, "unit");
			Image2DSprite.GetComponent<UI2DSprite>().depth = 4;

			bool isEnhance = false;

			// A unit reward shows +N only when it has an option object with a non-zero
			// enhance_level; for example, 2 shows +2.
			if (AReward["option"].AsObject != null && AReward["option"]["enhance_level"].AsInt != 0)
			{
				isEnhance = true;
				EnhanceLabel.text = "+" + AReward["option"]["enhance_level"].AsInt + " ";
			}

			if(isEnhance)
			{
				Utils.Show(EnhanceLabel.gameObject);
			}
			else
			{
				Utils.Hide(EnhanceLabel.gameObject);
			}
			
			// The name table is re-laid out a frame later, after the label sizes have settled.
			Utils.DoNextFrame(()=>{
				NameTable.Reposition();
			});

			break;
		case RewardType.ENHANCER:			
			Utils.Show(Image2DSprite.gameObject);
			Utils.Show(Star.gameObject);			
			// Enhancer rewards use unit ID 1 for their icon and rarity, and always show their
			// enhance level.
			UnitData enhanceData = GameManager.instance.UnitData.ByID["1"];
			Star.spriteName = "star_" + enhanceData.Rarity;
			Image2DSprite.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.UnitData.ByID["1"].CodeName, "unit");
			Image2DSprite.GetComponent<UI2DSprite>().depth = 4;
			EnhanceLabel.text = "+" + AReward["option"]["enhance_level"].AsInt + " ";
			Utils.Show(EnhanceLabel.gameObject);

			Utils.DoNextFrame(()=>{
				NameTable.Reposition();
			});

			break;
		case RewardType.MONEY:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "zeny";
			break;
		case RewardType.ARENA_GEM:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "arena_coin";
			break;
		case RewardType.HONOR_POINT:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "honor_pts";
			break;
		case RewardType.PEARL:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "pearl";
			break;
		case RewardType.POINT:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "gem";
			break;
		case RewardType.STARDUST:
			Utils.Show(ImageSprite.gameObject);
			ImageSprite.GetComponent<UISprite>().spriteName = "stardust";
			break;
		default:
			// An unknown reward type leaves every icon hidden and is reported to the server.
			Utils.SendErrorToServer("Unknown Rewatd Type: " + (string)AReward["type"]);
			break;
		}
		
		SetButtonIcon();
	}

	void SetButtonIcon()
	{
		UISprite sprite = transform.FindChild("Button/Icon").GetComponent<UISprite>();
		
		// Only zeny and stardust change the button icon; other currencies keep the prefab's
		// sprite.
		switch (Currency)
		{
		case Currency.ZENY:
			sprite.spriteName = "icon_zeny_40x40";
			break;
		case Currency.STARDUST:
			sprite.spriteName = "icon_stardust_40x40";
			break;
		}
	}

	public void CheckPrice()
	{
		// Disables the button when the player's balance in this currency is below the price. It
		// never turns the button back on.
		if (Price > CurrencyExtesions.Count(Currency))
		{
			ButtonBuy.isEnabled = false;
		}
	}

	public void UpdateQuota(int quotaNum)
	{
		Quota = quotaNum;
		
		QuotaLabel.text = Localization.Get("quota") + ": " + Quota;

		// A row with a quota of 0 or less is grayed out and loses its buy button.
		if (Quota < 1)
		{
			ImageSprite.color = BorderSprite.color = GetComponent<UISprite>().color = Star.color = Image2DSprite.color = ImageSprite.color = Color.gray;
			EnhanceLabel.color = new Color(0, 0.5f, 0.5f);
			Utils.Hide(ButtonBuy.gameObject);
		}
	}

	/// <summary>
	/// Called by the row's buy button; passes this row's GameObject, whose name is its list key.
	/// </summary>
	public void Buy()
	{
		SecretShopController.instance.BuyConfirm(gameObject);
	}
}
