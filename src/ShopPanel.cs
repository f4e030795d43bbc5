/*
 * Drives the shop screen, which has three tabs that share one panel (gem shop, other shop and
 * Gcoin trade) plus a VIP detail sub-page. Each tab has a button handler that fades the old
 * container out, starts a render coroutine and fades the new container in one AnimationTime later.
 * CurrentState records the tab on screen and feeds NavText and the navigation label. The list tabs
 * load a row prefab, ask the server for entries and fill a table. The VIP page builds one
 * swipeable page per tier from GameData.VIP.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopPanel : MonoBehaviour
{
	/// <summary>
	/// Singleton reference, set in Awake and cleared in OnDestroy.
	/// </summary>
	public static ShopPanel instance;
	public enum ShopState { GemShop, VIPDetail, GcoinTrade, OtherShop }
	public UITable GemShopTable;
	public UIScrollView GemShopSv;
	public UITable GcoinTable;
	public UIScrollView GcoinShopSv;
	public UIGrid OtherShopGrid;
	public UISprite VIPSprite;
	public UILabel VIPPointLabel;

	[HideInInspector]
	public ShopState CurrentState;


	/// <summary>
	/// Localized title for the current state. GemShop and any unlisted state fall to the default
	/// "gem_shop" key.
	/// </summary>
	public string NavText {
		get {
			switch (CurrentState)
			{
				case ShopState.OtherShop:
					return Localization.Get("other_shop");
				case ShopState.VIPDetail:
					return Localization.Get("vip_detail");
				case ShopState.GcoinTrade:
					return Localization.Get("gcoin_trade");
				default:
					return Localization.Get("gem_shop");
			}
		}
	}

	public GameObject Container,
	GemShopContainer,
	OtherShopContainer,
	GcoinTradeContainer,
	VIPDetailContainer;
	[HideInInspector]
	public ImageHelper imageHelper;

	/// <summary>
	/// Registers the singleton and adds an ImageHelper component to this object at run time.
	/// </summary>
	void Awake()
	{
		instance = this;
		imageHelper = gameObject.AddComponent<ImageHelper>();
		imageHelper.depth = 8;
	}

	/// <summary>
	/// Animated entry: renders the gem shop with forceShow so its container is visible at once.
	/// Menu bar, panel hiding and music wait for the page animation to finish.
	/// </summary>
	public void Show()
	{
		Navigation.instance.Current = Navigation.GamePage.Shop;
		RenderGemShop(true);
		PageController.instance.AnimateMainPage(gameObject, () =>
		{
			AnimateShowCompleted();
		});

		PageController.instance.PageLoadCompleted();
		// The screen is logged only while the "NewUserFirstTime" pref is unset or 0.
		if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("Payment");
		}
	}

	/// <summary>
	/// Runs as the completion callback of the main-page animation started in Show().
	/// </summary>
	private void AnimateShowCompleted()
	{
		MenuBarController.instance.Show();
		GameManager.instance.HideAllMainPanel("shop");
		SoundManager.BGM.Play(SoundManager.BGM.Menu, true);
	}

	/// <summary>
	/// Instant entry to a named tab: sets the panel alpha directly instead of animating. The
	/// caller's string picks the tab.
	/// </summary>
	public void Show(string Page)
	{
		CurrentState = ShopState.GemShop;
		Navigation.instance.Current = Navigation.GamePage.Shop;

		gameObject.GetComponent<UIPanel>().alpha = 1;
		MenuBarController.instance.Show();
		GameManager.instance.HideAllMainPanel("shop");

		switch (Page)
		{
			case "GemShop":
				RenderGemShop(true);
				break;
			case "OtherShop":
				RenderOtherShop(true);
				break;
			case "GcoinTrade":
				RenderGcoinTrade(true);
				break;
			// An unrecognized page name is reported to the server, and nothing is rendered.
			default:
				Utils.SendErrorToServer("Unknown ShopPage: " + Page);
				break;
		}
	}

	/// <summary>
	/// Hides by alpha only, so the object and its rows stay alive for the next Show.
	/// </summary>
	public void Hide()
	{
		gameObject.GetComponent<UIPanel>().alpha = 0;
	}

	/// <summary>
	/// Tab switch back to gems. Only the Other or Gcoin container is faded out. From GemShop or
	/// VIPDetail nothing fades.
	/// </summary>
	public void GemShopButton()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu, false);
		if (CurrentState == ShopState.OtherShop)
		{
			TweenAlpha.Begin(OtherShopContainer, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;
		}
		else if (CurrentState == ShopState.GcoinTrade)
		{
			TweenAlpha.Begin(GcoinTradeContainer, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;
		}

		// forceShow is false, so the render leaves container alphas alone. The delayed tween below
		// fades the gem container in after the fade-out has run.
		RenderGemShop(false);
		Utils.DoNextSecs(PageController.instance.AnimationTime, GemShopTweenAlpha);
	}
	private void GemShopTweenAlpha()
	{
		TweenAlpha.Begin(GemShopContainer, PageController.instance.AnimationTime, 1).method = UITweener.Method.EaseOut;
	}

	public void RenderGemShop(bool forceShow)
	{
		StartCoroutine(renderGemShop(forceShow));
	}
	/// <summary>
	/// Fills GemShopTable from the server list and refreshes the VIP point header. The rows are
	/// built after the async prefab load and inside the request callback, so they appear some
	/// frames after this starts.
	/// </summary>
	IEnumerator renderGemShop(bool forceShow)
	{
		int vipLevel = GameManager.instance.UserObj.VIPLevel;
		int nextLevel = vipLevel + 1;
		VIPSprite.spriteName = "vip_" + vipLevel;
		// Defaults to the current tier's threshold. The next tier's threshold replaces it only if
		// that tier exists. With 5 tiers, level 3 shows VIP[4]'s points, and level 4 keeps its own
		// VIP[4] value.
		int nextExp = GameManager.instance.GameData.VIP[vipLevel]["vip_point"].AsInt;
		if (GameManager.instance.GameData.VIP.Count > nextLevel)
		{
			nextExp = GameManager.instance.GameData.VIP[nextLevel]["vip_point"].AsInt;
		}
		// "n0" adds group separators, and some cultures use the Arabic thousands separator, so it
		// is swapped for a comma. 12345 shows as "12,345".
		VIPPointLabel.text = Localization.Get("vip_point") + ": " + (GameManager.instance.UserObj.VipPoint.ToString("n0").Replace("٬",",")) + " / " + (nextExp.ToString("n0").Replace("٬", ","));
		// Direct alpha set, used when entering without a cross-fade. Exactly one of the three
		// containers is left visible.
		if (forceShow)
		{
			GemShopContainer.GetComponent<UIWidget>().alpha = 1;
			OtherShopContainer.GetComponent<UIWidget>().alpha = 0;
			GcoinTradeContainer.GetComponent<UIWidget>().alpha = 0;
		}

		CurrentState = ShopState.GemShop;
		Navigation.instance.setLabel();
		// Old rows are cleared before the request, so each render rebuilds the whole list.
		Utils.ClearTable(GemShopTable);
		GemShopTable.transform.parent.GetComponent<UIPanel>().alpha = 1;

		List<PaymentData> PaymentList = new List<PaymentData>();
		// Two loading steps are taken here, ShowSmall and a stayCount increment. The callback
		// below calls Hide twice, once for each.
		LoadingPanel.instance.ShowSmall();
		LoadingPanel.instance.stayCount += 1;
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Shop/GemShopRow");
		yield return request;
		GameObject gemShopRow = request.asset as GameObject;		
		
		// Two passes over the same array put every "deal" entry first and then all other entries,
		// each group in server order.
		RequestHelper.sendRequest(ConfigUrl.GcoinShopList, (data)=>{
			if (data.AsArray != null)
			{
				foreach(JSONNode j in data.AsArray)
				{
					if (j["type"].AsString != "deal")
						continue;
					GameObject use = GameObject.Instantiate(gemShopRow) as GameObject;
					use.GetComponent<UIDragScrollView>().scrollView = GemShopSv;
					use.GetComponent<GemShopRow>().SetInfo(new PaymentData(j));
					GemShopTable.AddChild(use.transform);
				}
				foreach (JSONNode j in data.AsArray)
				{
					if (j["type"].AsString == "deal")
						continue;
					GameObject use = GameObject.Instantiate(gemShopRow) as GameObject;
					use.GetComponent<UIDragScrollView>().scrollView = GemShopSv;
					use.GetComponent<GemShopRow>().SetInfo(new PaymentData(j));
					GemShopTable.AddChild(use.transform);
				}
			}

			// Reposition runs after all rows are added, so the table lays them out once. The
			// scroll view is then reset to the top.
			GemShopTable.Reposition();
			GemShopSv.ResetPosition();
			
			LoadingPanel.instance.Hide();
			LoadingPanel.instance.Hide();
		});
	}

	/// <summary>
	/// Fades the gem container out, then fades the other-shop container in after AnimationTime.
	/// Called from the gem shop tab.
	/// </summary>
	public void OtherShopButton()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		TweenAlpha.Begin(GemShopContainer, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;

		RenderOtherShop(false);
		Utils.DoNextSecs(PageController.instance.AnimationTime, OtherShopTweenAlpha);
	}
	private void OtherShopTweenAlpha()
	{
		TweenAlpha.Begin(OtherShopContainer, PageController.instance.AnimationTime, 1).method = UITweener.Method.EaseOut;
	}

	private void RenderOtherShop(bool forceShow)
	{
		StartCoroutine(renderOtherShop(forceShow));
	}

	/// <summary>
	/// Builds the other-shop grid from GameManager's ShopData only when the grid is empty. Later
	/// calls reuse the rows and only refresh them.
	/// </summary>
	IEnumerator renderOtherShop(bool forceShow)
	{
		if (forceShow)
		{
			GemShopContainer.GetComponent<UIWidget>().alpha = 0;
			OtherShopContainer.GetComponent<UIWidget>().alpha = 1;
			GcoinTradeContainer.GetComponent<UIWidget>().alpha = 0;
		}
		
		CurrentState = ShopState.OtherShop;
		Navigation.instance.setLabel();

		if (OtherShopGrid.transform.childCount <= 0)
		{
			UIScrollView ScrollView = OtherShopGrid.transform.parent.GetComponent<UIScrollView>();
			ShopData[] ShopList = GameManager.instance.ShopData.List;
			ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Shop/OtherShopRow");
			yield return request;
			GameObject otherShopRowPrototype = request.asset as GameObject;
			foreach (ShopData shop in ShopList)
			{
				GameObject row = GameObject.Instantiate(otherShopRowPrototype) as GameObject;
				// Each row is named by its shop ID.
				row.name = shop.ID.ToString();
				row.GetComponent<UIDragScrollView>().scrollView = ScrollView;
				row.GetComponent<OtherShopRow>().SetInfo(shop);
				OtherShopGrid.AddChild(row.transform);
			}

			OtherShopGrid.Reposition();
			ScrollView.ResetPosition();
		}
		else
		{
			// Rows already exist, so each one only refreshes its own display.
			OtherShopReRender();
		}
	}

	/// <summary>
	/// Public so other code can ask the existing rows to refresh. It does nothing before the grid
	/// has first been built.
	/// </summary>
	public void OtherShopReRender()
	{
		List<Transform> children = OtherShopGrid.GetChildList();
		foreach (Transform child in children)
		{
			child.GetComponent<OtherShopRow>().ReRender();
		}
	}

	/// <summary>
	/// Mirrors OtherShopButton for the Gcoin tab: fade the gem container out, render without
	/// forcing, then fade the Gcoin container in after one AnimationTime.
	/// </summary>
	public void GcoinTradeButton()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		TweenAlpha.Begin(GemShopContainer, PageController.instance.AnimationTime, 0).method = UITweener.Method.EaseOut;

		RenderGcoinTrade(false);
		Utils.DoNextSecs(PageController.instance.AnimationTime, GcoinTradeTweenAlpha);
	}
	private void GcoinTradeTweenAlpha()
	{
		TweenAlpha.Begin(GcoinTradeContainer, PageController.instance.AnimationTime, 1).method = UITweener.Method.EaseOut;
	}

	private void RenderGcoinTrade(bool forceShow)
	{
		StartCoroutine(renderGcoinTrade(forceShow));
	}
	/// <summary>
	/// Same flow as renderGemShop, but fills GcoinTable and GcoinShopSv and sets a fixed
	/// "buy_with_gcoin" label instead of NavText.
	/// </summary>
	IEnumerator renderGcoinTrade(bool forceShow)
	{
		if (forceShow)
		{
			GemShopContainer.GetComponent<UIWidget>().alpha = 0;
			OtherShopContainer.GetComponent<UIWidget>().alpha = 0;
			GcoinTradeContainer.GetComponent<UIWidget>().alpha = 1;
		}
		
		CurrentState = ShopState.GcoinTrade;
		Navigation.instance.setLabel(Localization.Get("buy_with_gcoin"));
		Utils.ClearTable(GcoinTable);
		GcoinTable.transform.parent.GetComponent<UIPanel>().alpha = 1;

		List<PaymentData> PaymentList = new List<PaymentData>();
		LoadingPanel.instance.ShowSmall();
		LoadingPanel.instance.stayCount += 1;
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Shop/GemShopRow");
		yield return request;
		GameObject gemShopRow = request.asset as GameObject;		
		
		// The same deals-first ordering as the gem shop. The two Hide calls balance ShowSmall and
		// the stayCount increment above.
		RequestHelper.sendRequest(ConfigUrl.GcoinShopList, (data)=>{
			if (data.AsArray != null)
			{
				foreach(JSONNode j in data.AsArray)
				{
					if (j["type"].AsString != "deal")
						continue;
					GameObject use = GameObject.Instantiate(gemShopRow) as GameObject;
					use.GetComponent<UIDragScrollView>().scrollView = GcoinShopSv;
					use.GetComponent<GemShopRow>().SetInfo(new PaymentData(j));
					GcoinTable.AddChild(use.transform);
				}
				foreach (JSONNode j in data.AsArray)
				{
					if (j["type"].AsString == "deal")
						continue;
					GameObject use = GameObject.Instantiate(gemShopRow) as GameObject;
					use.GetComponent<UIDragScrollView>().scrollView = GcoinShopSv;
					use.GetComponent<GemShopRow>().SetInfo(new PaymentData(j));
					GcoinTable.AddChild(use.transform);
				}
			}

			GcoinTable.Reposition();
			GcoinShopSv.ResetPosition();
			
			LoadingPanel.instance.Hide();
			LoadingPanel.instance.Hide();
		});
	}

	/// <summary>
	/// Sets the state and label before the pages exist. The slide from the gem container to the VIP
	/// container starts only in the callback, after renderVIPDetail has built every page. Both
	/// animation callbacks are empty.
	/// </summary>
	public void OnClickViewDetailButton()
	{
		LoadingPanel.instance.ShowSmall();
		CurrentState = ShopState.VIPDetail;
		Navigation.instance.setLabel();

		StartCoroutine(renderVIPDetail(()=>
		{
			PageController.instance.AnimateSubPageForword(GemShopContainer, VIPDetailContainer, ()=>
			{
				
			},()=>{
				
			});
		}));
		if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("VIPDetail");
		}
	}

	public UILabel DetailPageVIPPointLabel,
	DetailPageNeedMoreLabel;
	public UIScrollView DetailPageScrollView;
	public UIGrid DetailPagePageGrid;
	public GameObject DetailPagePagePrototype,
	DetailPageNormalDetailPrototype,
	DetailPageIncreaseDetailPrototype,
	DetailPageNewDetailPrototype;
	public UIGrid DetailPagePaginationGrid;
	public GameObject DetailPagePaginationDotPrototype;

	private static Action OnOpenLiveStreamDetail, OnCloseLiveStreamDetail, OnLoadLiveStreamDetail;
	private static Dictionary<string, int> LiveStreamLevelDictionary;

	/// <summary>
	/// Baseline value for each VIP bonus key. A tier's value for a key is shown only when it
	/// differs from this baseline, so a key such as secret_shop_reset_cost shows only when its
	/// value is not 3.
	/// </summary>
	private Dictionary<string, float> vipMapper = new Dictionary<string, float>()
	{
		{ "summon_wide_enhance_unit_chance",1 }, //"Wide Enhance Unit Chance" //strong unit summon probability bonus
		{ "enhance_weapon_chance",			0 }, //"Weapon Enhance Chance" //(Probability of success) Weapon strengthening probability bonus
		{ "levelup_skill_chance",			0 }, //"Skill Level Up Upgrade Chance" //enhance skill success rate bonus
		{ "30d_deal_bonus",					0 }, //"30 Day Deal Bonus" //Extra reward from 30 days package
		{ "sell_unit_bonus_pearl",			0 }, //"Item Sell Bonus Pearl" //weapon sale price bonus
		{ "alchemist_blacksmith_discount",	0 }, //"Alchemist Blacksmith Discount" //blacksmith, alchemist usage fee discount
		{ "drop_double_item_chance",		0 }, //"Drop double item chance" //Chance of getting double drop quest item
		{ "secret_shop_reset_cost",			3 }, //"Secret Shop Reset Cost"
		{ "summon_many_free_unit",			0 }, //"Summon Many Free Unit" //summon ten times free (once per day)
		{ "metal_gate_time",				0 }, //"Metal Gate Time"
		{ "upgrade_evo_discount",			0 }, //"Upgrade Evo Discount"
		{ "currency_drop_bonus",			0 }, //"Currency Drop Bonus" //Currency drop probability bonus
		{ "friend_slot_bonus",				0 }, //"Friend Slot Bonus" //number of friend slots
		{ "item_slot_bonus",				0 }, //"Item Slot Bonus" //number of item slots
		{ "unit_slot_bonus",				0 }, //"Unit Slot Bonus" //number of unit slots
		{ "upgrade_success",				1 }, //"Upgrade Success" //Enhance success rate bonus
		{ "exp_bonus",						0 }, //"Exp Bonus" //Exp acquisition bonus
		{ "ap_max",							0 }, //"Ap Max" //stamina increase
		{ "extra_cost",						0 }  //"Extra Cost"
	};
	/// <summary>
	/// Display scale per key: the raw tier value is multiplied before it is formatted into its
	/// localized label. An enhance_weapon_chance of 0.05 times 100 gives 5.
	/// </summary>
	private Dictionary<string, float> vipMultiplier = new Dictionary<string, float>()
	{
		{ "summon_wide_enhance_unit_chance",1 }, //"Wide Enhance Unit Chance" //strong unit summon probability bonus
		{ "enhance_weapon_chance",			100 }, //"Weapon Enhance Chance" //(Probability of success) Weapon strengthening probability bonus
		{ "levelup_skill_chance",			100 }, //"Skill Level Up Upgrade Chance" //enhance skill success rate bonus
		{ "30d_deal_bonus",					100 }, //"30 Day Deal Bonus" //Extra reward from 30 days package
		{ "sell_unit_bonus_pearl",			100 }, //"Item Sell Bonus Pearl" //weapon sale price bonus
		{ "alchemist_blacksmith_discount",	100 }, //"Alchemist Blacksmith Discount" //blacksmith, alchemist usage fee discount
		{ "drop_double_item_chance",		100 }, //"Drop double item chance" //Chance of getting double drop quest item
		{ "secret_shop_reset_cost",			1 }, //"Secret Shop Reset Cost"
		{ "summon_many_free_unit",			1 }, //"Summon Many Free Unit" //summon ten times free (once per day)
		{ "metal_gate_time",				1 }, //"Metal Gate Time"
		{ "upgrade_evo_discount",			100 }, //"Upgrade Evo Discount"
		{ "currency_drop_bonus",			100 }, //"Currency Drop Bonus" //Currency drop probability bonus
		{ "friend_slot_bonus",				1 }, //"Friend Slot Bonus" //number of friend slots
		{ "item_slot_bonus",				1 }, //"Item Slot Bonus" //number of item slots
		{ "unit_slot_bonus",				1 }, //"Unit Slot Bonus" //number of unit slots
		{ "upgrade_success",				1 }, //"Upgrade Success" //Enhance success rate bonus
		{ "exp_bonus",						100 }, //"Exp Bonus" //Exp acquisition bonus
		{ "ap_max",							1 }, //"Ap Max" //stamina increase
		{ "extra_cost",						1 }  //"Extra Cost"
	};
	/// <summary>
	/// Selection marker (first child) of each pagination dot, in the order the pages were built.
	/// OnVIPPageCenter uses it to hide all markers.
	/// </summary>
	private List<GameObject> PaginationSelected = new List<GameObject>();

	/// <summary>
	/// Builds the VIP detail pager: header labels, one page and one pagination dot per non-empty
	/// tier, then centers on the player's tier. Yields between steps spread the work over frames,
	/// and cb runs once all pages exist.
	/// </summary>
	IEnumerator renderVIPDetail(Action cb)
	{
		DetailPageVIPPointLabel.text = GameManager.instance.UserObj.VipPoint.ToString("n0").Replace("٬",",");
		int myVIPLevel = GameManager.instance.UserObj.VIPLevel;

		int nextExp = 0;
		// If reading or parsing the next tier fails (for example at the top tier), the current
		// tier's threshold is used. The "need more" label then clamps to 0.
		try
		{
			nextExp = int.Parse(GameManager.instance.GameData.VIP[myVIPLevel + 1]["vip_point"]);
		}
		catch
		{
			nextExp = int.Parse(GameManager.instance.GameData.VIP[myVIPLevel]["vip_point"]);
		}
		// Points still needed, never negative. With a threshold of 5000 and 3200 points, it shows
		// 1800.
		DetailPageNeedMoreLabel.text = Localization.Get("need_more_var_to_reach_next_tier", Mathf.Max(0, nextExp - GameManager.instance.UserObj.VipPoint).ToString("n0").Replace("٬", ","));

		// Old pages, dots and markers are cleared so repeated visits do not stack pages.
		Utils.ClearGrid(DetailPagePageGrid);
		Utils.ClearGrid(DetailPagePaginationGrid);
		PaginationSelected.Clear();

		yield return null;
		for (int vipLevel = 0; vipLevel < GameManager.instance.GameData.VIP.AsArray.Count; vipLevel++)
		{
			// Tiers with an empty object get no page and no pagination dot. Pages and dots are
			// named by their vipLevel and looked up by that name.
			if (GameManager.instance.GameData.VIP[vipLevel].AsObject.Count > 0)
			{
				GameObject Page = GameObject.Instantiate(DetailPagePagePrototype) as GameObject;
				UIScrollView PageScrollView = Page.GetComponent<UIScrollView>();
				Page.transform.FindChild("BackCollider").GetComponent<UIDragScrollView>().scrollView = DetailPageScrollView;
				
				Page.name = vipLevel.ToString();
				DetailPagePageGrid.AddChild(Page.transform);
				
				#region header container
				Transform headerContainer = Page.transform.FindChild("HeaderContainer");
				
				headerContainer.GetComponent<UIDragScrollViewOneAxisAtATime>().horizontalScrollView = DetailPageScrollView;
				
				//VIP Badge
				headerContainer.GetChild(0).GetComponent<UISprite>().spriteName = "vip_" + vipLevel;
				
				//current or next
				UILabel VIPLevelLabel = headerContainer.GetChild(1).GetComponent<UILabel>();
				// Header label: gold for the player's tier, green for the tier just above, and
				// white with no prefix for all others.
				if (vipLevel == myVIPLevel)
				{
					VIPLevelLabel.text = Localization.Get("current_tier") + " : ";
					VIPLevelLabel.color = Utils.color(255, 210, 63);
				}
				else if (vipLevel == myVIPLevel + 1)
				{
					VIPLevelLabel.text = Localization.Get("next_tier") + " : ";
					VIPLevelLabel.color = Utils.color(28, 255, 28);
				}
				else
				{
					VIPLevelLabel.text = " : ";
					VIPLevelLabel.color = Color.white;
				}
					
				//VIP Point
				headerContainer.GetChild(2).GetComponent<UILabel>().text = GameManager.instance.GameData.VIP[vipLevel]["vip_point"].AsInt.ToString("n0").Replace("٬", ",") + " " + Localization.Get("vip_point");
				#endregion
				
				//Details
				UIGrid detailGrid = Page.transform.FindChild("DetailGrid").GetComponent<UIGrid>();
				if (vipLevel == 8)
				{
					Debug.Log(vipLevel);
				}
				// Entries follow vipMapper's key order. A key the tier data lacks is skipped.
				foreach (var key in vipMapper.Keys)
				{
					if (GameManager.instance.GameData.VIP[vipLevel][key] == null)
						continue;

					Transform detail = null;
					// Compares with the previous tier. If the previous tier held the baseline, the
					// bonus is new (gold label). If it differed in either direction, the increase
					// prototype is used (green). If it was the same, the normal prototype is used
					// (white).
					if (GameManager.instance.GameData.VIP[vipLevel][key].AsFloat != vipMapper[key])
					{
						//current
						if (GameManager.instance.GameData.VIP[vipLevel - 1][key].AsFloat != vipMapper[key])
						{
							//increase
							if (GameManager.instance.GameData.VIP[vipLevel - 1][key].AsFloat < GameManager.instance.GameData.VIP[vipLevel][key].AsFloat)
							{
								detail = GameObject.Instantiate(DetailPageIncreaseDetailPrototype).transform;
								UILabel label = detail.FindChild("Label").GetComponent<UILabel>();
								label.text = "[1efe1e] " + Localization.Get("vip_bonus_label_" + key, GameManager.instance.GameData.VIP[vipLevel][key].AsFloat * vipMultiplier[key]) + "[-]";
							}
							else if (GameManager.instance.GameData.VIP[vipLevel - 1][key].AsFloat > GameManager.instance.GameData.VIP[vipLevel][key].AsFloat)
							{
								//increase
								detail = GameObject.Instantiate(DetailPageIncreaseDetailPrototype).transform;
								UILabel label = detail.FindChild("Label").GetComponent<UILabel>();
								label.text = "[1efe1e] " + Localization.Get("vip_bonus_label_" + key, GameManager.instance.GameData.VIP[vipLevel][key].AsFloat * vipMultiplier[key]) + "[-]";
							}
							else
							{
								//normal
								detail = GameObject.Instantiate(DetailPageNormalDetailPrototype).transform;
								UILabel label = detail.FindChild("Label").GetComponent<UILabel>();
								label.text = "[ffffff]" + Localization.Get("vip_bonus_label_" + key, GameManager.instance.GameData.VIP[vipLevel][key].AsFloat * vipMultiplier[key]) + "[-]";
							}
						}
						else
						{
							//new
							detail = GameObject.Instantiate(DetailPageNewDetailPrototype).transform;
							UILabel label = detail.FindChild("Label").GetComponent<UILabel>();
							label.text = "[ffd23f] " + Localization.Get("vip_bonus_label_" + key, GameManager.instance.GameData.VIP[vipLevel][key].AsFloat * vipMultiplier[key]) + "[-]";
						}
					}
						
					// Only keys that produced a row get drag wiring: horizontal drags move between
					// pages, vertical drags scroll within this page.
					if (detail != null)
					{
						UIDragScrollViewOneAxisAtATime dragScrollViewOneAxisAtATime = detail.GetComponent<UIDragScrollViewOneAxisAtATime>();
						dragScrollViewOneAxisAtATime.horizontalScrollView = DetailPageScrollView;
						dragScrollViewOneAxisAtATime.verticalScrollView = PageScrollView;
						detailGrid.AddChild(detail);
						detail = null;
					}
				}

				//Pagination
				GameObject PaginationDot = GameObject.Instantiate(DetailPagePaginationDotPrototype) as GameObject;
				// The dot shares its page's name, which is how OnVIPPageCenter finds it.
				PaginationDot.name = vipLevel.ToString();
				DetailPagePaginationGrid.AddChild(PaginationDot.transform);
				PaginationSelected.Add(PaginationDot.transform.GetChild(0).gameObject);
				// One frame per tier keeps a long tier list from building in a single frame.
				yield return null;
				// When the grid Y scale is not 1, each page's clip height is set to 400 and the x,
				// y and width values are kept.
				if (GameManager.instance.getGridScaleY != 1)
				{
					Vector4 old = PageScrollView.panel.baseClipRegion;
					PageScrollView.panel.baseClipRegion = new Vector4(old.x, old.y, old.z, 400);
				}
			}
		}

		// Centering is wired only after every page exists, so onCenter always finds a matching
		// dot.
		DetailPageScrollView.centerOnChild = DetailPagePageGrid.GetComponent<UICenterOnChild>();
		DetailPageScrollView.centerOnChild.onCenter = OnVIPPageCenter;

		yield return null;
		// cb starts the slide-in animation before the grids are repositioned on the next frames.
		cb();

		yield return null;
		DetailPagePageGrid.Reposition();
		DetailPagePaginationGrid.Reposition();
		yield return null;
		// Pages whose clip region changed reset their scroll position on the following frame.
		if (GameManager.instance.getGridScaleY != 1)
		{
			List<Transform> children = DetailPagePageGrid.GetChildList();
			foreach (Transform child in children)
			{
				Utils.DoNextFrame(child.GetComponent<UIScrollView>().ResetPosition);
			}
		}
		// Centers on the page named after the player's own tier.
		DetailPageScrollView.centerOnChild.CenterOn(DetailPagePageGrid.transform.FindChild(myVIPLevel.ToString()));

		// Hides the loading indicator that OnClickViewDetailButton showed.
		LoadingPanel.instance.Hide();
	}
	/// <summary>
	/// Callback for centering: clears every selection marker and then shows only the marker of the
	/// dot named like the centered page.
	/// </summary>
	void OnVIPPageCenter(GameObject centeredObject)
	{
		Utils.Hide(PaginationSelected.ToArray());
		// Page names are vipLevel numbers, matching the name of the dot built for the same tier.
		Utils.Show(DetailPagePaginationGrid.transform.FindChild(centeredObject.name).GetChild(0).gameObject);
	}

	/// <summary>
	/// Slides back from VIP detail to the gem container. The state, label and a forced gem shop
	/// re-render run only when the animation completes.
	/// </summary>
	public void BackFromVIPDetail()
	{
		PageController.instance.AnimateSubPageBackword(VIPDetailContainer, GemShopContainer, ()=>
		{
			CurrentState = ShopState.GemShop;
			Navigation.instance.setLabel();
			RenderGemShop(true);
		},()=>{

		});
	}

	/// <summary>
	/// Clears the static reference so it does not outlive the destroyed object.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
	}
}
