/*
 * Runs the town's secret shop pages. Show checks the unlock flag, sends any pending town post data
 * and slides from the town to the main container. ShowShop then asks the server for the list and
 * slides on to the shop container. Every server reply goes through LoadShopListComplete, which
 * stores the list in SecretShopData, sets the refresh cost and deadline, starts the countdown
 * coroutine and rebuilds the grid of SecretShopItem rows. A purchase goes to the server and then
 * lowers the stored quota locally, while Hide and LoadShopList use the shared coroutine handle to
 * stop the countdown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GlobalEnum;
using SimpleJSON;

public class SecretShopController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; each SecretShopItem reaches the controller through it
	/// when its buy button is pressed.
	/// </summary>
	public static SecretShopController instance;
	public GameObject MainContainer;
	public UILabel SpeechLabel;
	public GameObject ShopContainer;
	public UIGrid Grid;
	public UILabel TimeLabel;
	public UILabel RefreshNowLabel;

	public UIButton ButtonRefresh;
	public UILabel RefreshPriceLabel;
	/// <summary>
	/// Holds its starting value only until the first server reply, when LoadShopListComplete
	/// overwrites it with reset_cost; the confirm message and the refresh button check both read
	/// it.
	/// </summary>
	int RefreshCost = 3;
	/// <summary>
	/// Loaded asynchronously from Start; RenderShopList instantiates it once per row, so it must
	/// finish loading before a list is rendered.
	/// </summary>
	GameObject secretShopPrototype;
	List<SecretShopItem> ItemList = new List<SecretShopItem>();
	/// <summary>
	/// Server list keyed by entry key; each row takes its key as its GameObject name, and Buy uses
	/// that name to find the entry again.
	/// </summary>
	JSONClass SecretShopData;
	DateTime refreshTime;
	Coroutine timeLabelCoroutine;

	void Awake()
	{
		instance = this;
	}

	IEnumerator LoadResources()
	{
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Town/SecretShopItem");
		yield return request;
		secretShopPrototype = request.asset as GameObject;
	}

	void Start()
	{
		StartCoroutine(LoadResources());
	}

	public void Show()
	{
		// While the shop is locked, Show returns without showing anything.
		if(!GameManager.instance.TownObj.isSecretShopUnlock)
		{
			return;
		}

		Utils.Show(gameObject);
		SoundManager.SFX.Play(SoundManager.SFX.Menu);

		RefreshNowLabel.text = Localization.Get("refresh") + ":";

		Utils.DoNextFrame(()=>{
			PageController.instance.AnimateSubPageForword(TownPanel.instance.TownContainer, MainContainer, ()=>{
				AnimateTownToMainBefore();
			},()=>{
				AnimateTownToMainAfter();
			});
		});

		// Screen logging only happens while the NewUserFirstTime preference is 0.
		if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("SecretShop");
		}
	}

	void AnimateTownToMainBefore()
	{
		// Pending town data is sent only when there is some. PostData is replaced before the
		// request, so anything added afterwards goes into a new object, and navigation continues
		// without waiting for the reply.
		if (TownPanel.instance.PostData.Count > 0)
		{
			JSONClass PostDataParam = new JSONClass{
				{"json", TownPanel.instance.PostData.ToString()}
			};

			TownPanel.instance.PostData = new JSONClass();

			LoadingPanel.instance.ShowSmall();
			RequestHelper.sendRequest(ConfigUrl.TownLeave, (JSONNode data) => {
				LoadingPanel.instance.Hide();
				
				if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
				{
					GoogleAnalyticsV4.instance.LogScreen("TownLeave");
				}
			}, PostDataParam);
		}

		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.SECRET_SHOP_MAIN;
		Navigation.instance.setLabel();

		SpeechLabel.text = Localization.Get("secret_shop_speech");
		TownPanel.instance.ReplacePlayerName(SpeechLabel);
		
		MenuBarController.instance.Show();
	}

	void AnimateTownToMainAfter()
	{
		TownPanel.instance.CurrentPageGameObject = MainContainer;
	}

	public void Hide()
	{
		if (timeLabelCoroutine != null)
		{
			StopCoroutine(timeLabelCoroutine);
		}
		Utils.Hide(gameObject);
	}

	public void ShowShop()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		LoadShopList();
	}

	void AnimateMainToShopBefore()
	{
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.SECRET_SHOP_SHOP;
		Navigation.instance.setLabel();
	}

	void AnimateMainToShopAfter()
	{
		TownPanel.instance.CurrentPageGameObject = ShopContainer;
	}

	void LoadShopList()
	{
		LoadingPanel.instance.ShowSmall();
		if (timeLabelCoroutine != null)
		{
			StopCoroutine(timeLabelCoroutine);
		}
		RequestHelper.sendRequest(ConfigUrl.TownSecretShopEnter, (JSONNode data) => {
			LoadShopListComplete(data, true);
			if(GameManager.instance.TownObj.isSecretShopNew)
			{
				GameManager.instance.TownObj.isSecretShopNew = false;
				TownPanel.instance.SecretShopNewIcon.SetActive(GameManager.instance.TownObj.isSecretShopNew);
			}
		});
	}

	/// <summary>
	/// RefreshList uses this overload: it handles the reply the same way but skips the page slide
	/// and fades the grid back in.
	/// </summary>
	void LoadShopListComplete(JSONNode data)
	{
		LoadShopListComplete(data, false);
	}

	void LoadShopListComplete(JSONNode data, bool isAnimateSubPage)
	{
		RefreshCost = data["reset_cost"].AsInt;
		// The refresh button works only when the player's gems cover the cost; for example, a cost
		// of 3 with 2 gems disables it.
		ButtonRefresh.isEnabled = RefreshCost <= GameManager.instance.UserObj.Money.Gem;
		SecretShopData = data["list"].AsObject;
		RefreshPriceLabel.text = RefreshCost.ToString();
		// reset_time is a count of seconds added to a fixed base moment. TimeLabelTick compares
		// the result with Utils.DateTimeNow, so both must be on the same clock.
		refreshTime = new DateTime(1970, 1, 1, 7, 0, 0).AddSeconds(data["reset_time"].AsDouble);
		// Each server reply starts a new countdown.
		timeLabelCoroutine = StartCoroutine(TimeLabelTick());

		if (isAnimateSubPage)
		{
			RenderShopList();

			Utils.Show(ShopContainer);
			PageController.instance.AnimateSubPageForword(MainContainer, ShopContainer, ()=>{
				AnimateMainToShopBefore();
			},()=>{
				AnimateMainToShopAfter();
			});
		}
		else
		{
			RenderShopList();
			Utils.Show(ShopContainer);
			
			// RefreshList faded the grid to alpha 0; this brings it back to full over 0.2 seconds.
			if(Grid.gameObject.GetComponent<UIWidget>().alpha < 1)
			{
				TweenAlpha.Begin(Grid.gameObject, 0.2f, 1);
			}
		}
	}

	void RenderShopList()
	{
		LoadingPanel.instance.Hide();

		UIScrollView scrollView = Grid.transform.parent.GetComponent<UIScrollView>();

		// Old rows and the ItemList references are cleared first, so ItemList always matches the
		// rows now in the grid.
		Utils.ClearGrid(Grid);
		ItemList.Clear();
		foreach (string key in SecretShopData.Keys)
		{
			JSONClass itemObj = SecretShopData[key].AsObject;
			
			if(itemObj != null)
			{
				// Summon Ticket entries are matched by display name and left out while game data
				// disables them.
				if(GameManager.instance.GameData.Item.DisableSummonTicket && itemObj["name"] == "Summon Ticket")
				{
					continue;
				}

				GameObject itemObject = (GameObject)GameObject.Instantiate(secretShopPrototype);
				SecretShopItem secretShopItem = itemObject.GetComponent<SecretShopItem>();
				ItemList.Add(secretShopItem);
				secretShopItem.UpdateData(itemObj, key);
				Grid.AddChild(itemObject.transform);
				itemObject.transform.localScale = Vector3.one;
			}

			// Grid layout and scroll reset wait one frame so the grid sees its new children; this
			// is queued once for each key.
			Utils.DoNextFrame(()=>{
				Grid.Reposition();
                scrollView.ResetPosition();
			});
		}
	}

	IEnumerator TimeLabelTick()
	{
		bool isUpdate = false;

		while(true)
		{
			DateTime now = Utils.DateTimeNow();
			double timeDiff = refreshTime.Subtract(now).TotalSeconds;

			// Remaining time is capped for display: 9000 seconds left is shown as 7200.
			if (timeDiff > 7200)
			{
				timeDiff = 7200;
			}

			string newTime = Localization.Get("auto_refresh_in") + ": " + Utils.timeToString(timeDiff, 2);

			// The label is written only when its text changes. The loop ends only when such a
			// change happens at zero or below, and the rows are then rebuilt from the stored list
			// without a new server call.
			if (newTime != TimeLabel.text)
			{
				TimeLabel.text = newTime;

				if (timeDiff <= 0)
				{
					isUpdate = true;
					break;
				}
			}

			yield return new WaitForSeconds(1f);
		}

		if(isUpdate)
		{
			RenderShopList();
		}
	}

	public void RefreshListConfirm()
	{
		// The yes/no dialog appears until the player accepts it once. After that, the flag on
		// UserObj sends later refreshes straight through with only a sound.
		if(!GameManager.instance.UserObj.isSecretShopRefreshed)
		{
			MessageBoxPanel.instance.Show(string.Empty,
				Localization.Get("are_you_sure_spend_gem", RefreshCost),
				MessageBoxPanel.Type.YesNo,
				()=>{
					GameManager.instance.UserObj.isSecretShopRefreshed = true;
					RefreshList();
			});
		}
		else
		{
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			RefreshList();
		}
	}

	public void RefreshList()
	{
		LoadingPanel.instance.ShowSmall();
		// The grid fades out while the request runs; LoadShopListComplete(data) fades it back in.
		TweenAlpha.Begin(Grid.gameObject, 0.1f, 0);
		RequestHelper.sendRequest(ConfigUrl.TownSecretShopRefresh, (JSONNode data) => {
			LoadShopListComplete(data);
			
			if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
			{
				GoogleAnalyticsV4.instance.LogScreen("SecretShopRefresh");
			}
		});
	}

	public void BuyConfirm(GameObject buyItem)
	{
		Buy(buyItem);
	}

	public void Buy(GameObject buyItem)
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		
		// The row's name is its list key and must parse as an int to build the buy URL.
		string key = buyItem.name;
		switch (RewardTypeExtensions.Parse(SecretShopData[key]["a_reward"]["type"].AsString))
		{
		case RewardType.INVENTORY:
			ItemData itemData = GameManager.instance.ItemData.get(SecretShopData[key]["a_reward"]["id"].AsInt);

			// Items with a UserLimit are refused once the owned count reaches it; for example, a
			// limit of 1 with 1 owned is refused.
			if (itemData.UserLimit > 0 && GameManager.instance.UserObj.OItem.CountByID(itemData.ID) >= itemData.UserLimit)
			{
				MessageBoxPanel.instance.Show(Localization.Get("cannot_buy_item"), Localization.Get("gift_fail_item_var_over_user_limit", itemData.Name));
				return;
			}


			// The purchase is blocked only when it needs a new stack slot while the inventory is
			// over capacity. With SlotMax 10, owning 20 and buying 1 gives ceil(2.0)=2 against
			// ceil(2.1)=3, so it is blocked. Owning 15 and buying 3 stays at 2 slots and goes
			// through.
			if(Mathf.CeilToInt((float)GameManager.instance.UserObj.OItem.CountByID(itemData.ID)/(float)itemData.SlotMax)
				< Mathf.CeilToInt((float)(GameManager.instance.UserObj.OItem.CountByID(itemData.ID)
				+ SecretShopData[key]["a_reward"]["count"].AsInt)/(float)itemData.SlotMax)
				&& GameManager.instance.UserObj.OItem.OverCap)
			{
				OverCapPanel.instance.Show(OverCapPanel.Type.ITEM);
				return;
			}
			
			break;
		case RewardType.UNIT:
			// Unit rewards are blocked while the unit roster is over capacity; other reward types
			// skip all checks.
			if (GameManager.instance.UserObj.OUnit.OverCap)
			{
				OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
				return;
			}
			break;
		}

		LoadingPanel.instance.ShowSmall();
		RequestHelper.sendRequest(ConfigUrl.TownSecretShopBuyID(int.Parse(key)), (JSONNode data) => {

			Utils.DoNextFrame(()=>{
				// After the server accepts the purchase, the refresh button and each row's price
				// are checked again against the new balances.
				ButtonRefresh.isEnabled = RefreshCost <= GameManager.instance.UserObj.Money.Gem;

				for(int i = 0; i < ItemList.Count; i++)
				{
					ItemList[i].CheckPrice();
				}
				
				// The quota is lowered by one and written back as a string, so the stored list and
				// the row show the same value.
				int quotaNum = SecretShopData[key]["quota"].AsInt-1;
				SecretShopData[key]["quota"] = quotaNum.ToString();
				buyItem.GetComponent<SecretShopItem>().UpdateQuota(quotaNum);
				LoadingPanel.instance.Hide();
			});
			
			if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
			{
				GoogleAnalyticsV4.instance.LogScreen("SecretShopBuy");
			}
		});
	}
	
	void OnDestroy()
	{
		instance = null;
		secretShopPrototype = null;
	}
}
