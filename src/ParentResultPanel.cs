/*
 * Shows the end-of-battle reward screen from BattleManager's results: a bonus reward row, zeny,
 * stardust and XP totals, an animated XP bar, and grids of earned item and unit icons. Show fills
 * most of this at once, but it requests unit sprites in one batch from imageHelper. The panel
 * Container is activated, and the caller's callback runs, only when that batch returns. ExpAdd
 * runs as a coroutine alongside it, stepping the XP bar from the pre-battle level and XP through
 * the gained amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ParentResultPanel : MonoBehaviour
{
	/// <summary>
	/// Kept inactive by Show until unit sprites have loaded, then activated just before the
	/// callback.
	/// </summary>
	public GameObject Container;
	public GuestAddController GuestAdd;

	public GameObject BonusContainer;

	public GameObject EventPoint;

	public UISprite BonusSprite;
	public UI2DSprite Bonus2DSprite;

	public UILabel BonusLabel;

	public UILabel ZenyLabel;

	public UILabel StarDustLabel;

	public UILabel XpLabel;

	public UIProgressBar XpProgressBar;

	public UILabel XpCountLabel;

	public UIGrid ItemGrid;

	public UIGrid UnitGrid;

	/// <summary>
	/// Row count used for the item grid layout instead of the default of 3; null keeps the default.
	/// </summary>
	public float? OverRideItemRow;

	/// <summary>
	/// Row count used for the unit grid layout instead of the default of 2; null keeps the default.
	/// </summary>
	public float? OverRideUnitRow;

	public ImageHelper imageHelper;

	/// <summary>
	/// The callback is invoked only from the unit sprite load completion, so it never runs if Show
	/// throws first, for example on an unknown bonus type.
	/// </summary>
	public void Show(int sumMoney, int sumStarDust, int SumExp, Action callback)
	{
		LoadingPanel.instance.Hide();

		//========================================================================================================
		//Find and Pair Bonus Reward With Asset

		if (BattleManager.instance.BonusReward != null && BattleManager.instance.BonusReward.Count > 0)
		{
			// Cases with a text label and a sprite name use BonusSprite; race, item and unit clear
			// spriteName and fill Bonus2DSprite instead, from different sources at different
			// times.
			BonusContainer.SetActive(true);

			switch (BattleManager.instance.BonusReward["type"].AsString)
			{
				case "point":
				case "gem":
					// The "n0" format adds culture-dependent group separators; replacing the
					// Arabic thousands separator with a comma keeps figures consistent, e.g. 12345
					// shows as "12,345 GEM".
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " GEM";
					BonusSprite.spriteName = "gem"; break;

				case "karma":
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " STARDUST";
					BonusSprite.spriteName = "stardust"; break;

				case "money":
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " ZENY";
					BonusSprite.spriteName = "zeny"; break;

				case "honor_point":
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " HONOR POINTS";
					BonusSprite.spriteName = "honor_pts"; break;

				case "pearl":
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " PEARL";
					BonusSprite.spriteName = "pearl"; break;

				case "arena_coin":
					BonusLabel.text = BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",")+ " ARENA COINS";
					BonusSprite.spriteName = "arena_coin"; break;

				case "skill":
					BonusLabel.text = Localization.Get("passive_skill_unlocked");
					BonusSprite.spriteName = "skill_75x75"; break;

				case "race":
					var race = GameManager.instance.RaceData.get(BattleManager.instance.BonusReward["id"].AsInt);
					BonusLabel.text = race.Name;
					BonusLabel.text += " " + Localization.Get("unlocked");
					BonusSprite.spriteName = null;

					// The race icon arrives asynchronously from the race icon bundle, keyed by the
					// race codename.
					imageHelper.Load("general/races_icon.unity3d", race.Codename, delegate (System.Collections.Generic.Dictionary<string, UnityEngine.Sprite> Sprites)
					{
						LoadRaceImageComplete(Sprites, race.Codename);
					});
					break;

				case "item":
					var item = GameManager.instance.ItemData.get(BattleManager.instance.BonusReward["id"].AsInt);
					BonusLabel.text = item.Name + " x" + BattleManager.instance.BonusReward["count"].AsInt.ToString("n0").Replace("٬", ",");
					BonusSprite.spriteName = null;
					// Item sprites are already cached in inventorySprites, so this one is set at
					// once; the indexer throws if the codename is missing.
					Bonus2DSprite.sprite2D = BattleManager.instance.inventorySprites[item.Codename];
					break;

				case "unit":
					var unit = GameManager.instance.UnitData.get(BattleManager.instance.BonusReward["id"].AsInt);
					BonusLabel.text = unit.Name;
					// The unit picture is set later in LoadUnitInGridComplete, after the grid's
					// sprite batch loads.
					BonusSprite.spriteName = null;
					break;

				case "enhancer":
					BonusLabel.text = "Enhancer x" + BattleManager.instance.BonusReward["count"].AsInt;
					BonusSprite.spriteName = "unit_enhancer_75x75";
					break;

				case "enhance_equip":
					BonusLabel.text = Localization.Get("enhance_equip_unlocked");
					BonusSprite.spriteName = "enhance_75x75";
					break;

				case "secret_shop":
					BonusLabel.text = Localization.Get("secret_shop_unlocked");
					BonusSprite.spriteName = "secretshop_75x75";
					break;

				// Throwing here skips all remaining setup, so the grids, the XP animation and the
				// callback never happen.
				default: throw new Exception("Cannot find bonus type: " + BattleManager.instance.BonusReward["type"].AsString);
			}
		}
		else
		{
			BonusContainer.SetActive(false);
		}

		//========================================================================================================
		// Assign Reward Text

		ZenyLabel.text = "Zeny +" + sumMoney.ToString("n0").Replace("٬", ",");
		StarDustLabel.text = "Stardust +" + sumStarDust.ToString("n0").Replace("٬", ",");
		XpLabel.text = "XP +" + SumExp.ToString("n0").Replace("٬", ",");

		GameManager.instance.UserObj.SetExpBar(XpProgressBar);
		GameManager.instance.UserObj.SetExpLabel(XpCountLabel);
		// The coroutine then overwrites the bar value and the count label every frame while it
		// animates.
		StartCoroutine(ExpAdd(SumExp));

		//========================================================================================================
		//Add Items to Grid
		var ItemPrefab = Resources.Load<GameObject>("Item");
		var itemScrollView = ItemGrid.transform.parent.GetComponent<UIScrollView>();
		
		foreach (var item in BattleManager.instance.CurrentItems.List)
		{
			var itemObj = GameObject.Instantiate(ItemPrefab);
			var itemtf = itemObj.transform;
			ItemGrid.AddChild(itemtf);
			itemObj.GetComponent<UIDragScrollView>().scrollView = itemScrollView;

			var itemData = itemObj.GetComponent<ItemIcon>();

			Item myItem = new Item(0, item.ID, item.Count);
			itemData.SetInfo(myItem);
			
			// A missing sprite is logged and the icon is left without an image, rather than
			// aborting the screen.
			if (BattleManager.instance.inventorySprites.ContainsKey(myItem.Codename))
				itemData.SetImage(BattleManager.instance.inventorySprites[myItem.Codename]);
			else
			{
				Debug.LogError("Cannot find item codename: " + myItem.Codename);
				itemData.SetImage(null);
			}
		}

		// By default the grid holds 3 rows of 5. Once it has more children, the columns widen so
		// the row count stays fixed: 20 items give maxPerLine = ceil(20 / 3) = 7. The count covers
		// every child under the grid.
		if (ItemGrid.transform.childCount > (OverRideItemRow.HasValue ? OverRideItemRow.Value * 5 : 15))
		{
			ItemGrid.maxPerLine = Mathf.CeilToInt(ItemGrid.transform.childCount / (OverRideItemRow.HasValue ? OverRideItemRow.Value : 3f));
		}

		//========================================================================================================
		//Add Units
		var unitScrollView = UnitGrid.transform.parent.GetComponent<UIScrollView>();
		var unitNameToLoad = new List<string>();
		var unitBundleNameToLoad = new List<string>();
		Dictionary<string, List<UnitIcon>> aUnitIcon = new Dictionary<string, List<UnitIcon>>();

		// The bonus unit's codename joins the same load batch so its sprite comes back with the
		// grid sprites; LoadUnitInGridComplete repeats this check to pick it out.
		if (BattleManager.instance.BonusReward != null && BattleManager.instance.BonusReward.Count > 0 && BattleManager.instance.BonusReward["type"].AsString == "unit")
		{
			UnitData BonusRewardUnit = GameManager.instance.UnitData.get(BattleManager.instance.BonusReward["id"].AsInt);
			unitNameToLoad.Add(BonusRewardUnit.CodeName);
			unitBundleNameToLoad.Add(BonusRewardUnit.BundleName);
		}

		var UnitPrefab = Resources.Load<GameObject>("Battle/Unit");
		foreach (var unit in BattleManager.instance.CurrentUnits.List)
		{
			var unitData = GameManager.instance.UnitData.get(unit.ID);
			unitNameToLoad.Add(unitData.CodeName);
			unitBundleNameToLoad.Add(unitData.BundleName);

            // Dictionary.Add throws on a duplicate key, so each entry in CurrentUnits must have a
            // distinct codename; all Count copies of a unit share one icon list.
            aUnitIcon.Add(unitData.CodeName, new List<UnitIcon>());

            for (int i = 0; i < unit.Count; i++)
			{
				var unitObj = GameObject.Instantiate(UnitPrefab);

				// Tapping a unit icon is forwarded to the result background's click handler.
				UIEventListener.Get(unitObj).onClick += delegate (GameObject go)
				{
					ResultPanelBackground.instance.OnClick();
				};

				unitObj.GetComponent<BoxCollider>().size = new Vector3(115, 115, 0);
				var unittf = unitObj.transform;
				UnitGrid.AddChild(unittf);
				unitObj.GetComponent<UIDragScrollView>().scrollView = unitScrollView;

				var UnitIcon = unitObj.GetComponent<UnitIcon>();
                aUnitIcon[unitData.CodeName].Add(UnitIcon);

                UnitIcon.setBorder(unitData.Element);
				UnitIcon.setStar(unitData.Rarity);
			}
		}

		// Same sizing as the item grid but with 2 default rows: 13 units exceed 10, giving
		// maxPerLine = ceil(13 / 2) = 7.
		if (UnitGrid.transform.childCount > (OverRideUnitRow.HasValue ? OverRideUnitRow.Value * 5 : 10))
		{
			UnitGrid.maxPerLine = Mathf.CeilToInt(UnitGrid.transform.childCount / (OverRideUnitRow.HasValue ? OverRideUnitRow.Value : 2f));
		}
        
		imageHelper.Load(unitBundleNameToLoad.ToArray(), unitNameToLoad, null, delegate (System.Collections.Generic.Dictionary<string, UnityEngine.Sprite> Sprites)
		{
            // Icons get their sprites before the Container is shown, so the panel never appears
            // with blank unit icons.
            LoadUnitInGridComplete(Sprites, aUnitIcon);
            Container.SetActive(true);
			callback();
		});
	}

    private void LoadUnitInGridComplete(System.Collections.Generic.Dictionary<string, UnityEngine.Sprite> Sprites, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<UnitIcon>> aUnitIcon)
	{
        if (BattleManager.instance.BonusReward != null && BattleManager.instance.BonusReward.Count > 0 && BattleManager.instance.BonusReward["type"].AsString == "unit")
        {
            UnitData BonusRewardUnit = GameManager.instance.UnitData.get(BattleManager.instance.BonusReward["id"].AsInt);
            // The Dictionary indexer throws if the batch returned no sprite for this codename.
            Bonus2DSprite.sprite2D = Sprites[BonusRewardUnit.CodeName];
        }
        ItemHelper.SetImage(Sprites, aUnitIcon);

    }

    private void LoadRaceImageComplete(System.Collections.Generic.Dictionary<string, UnityEngine.Sprite> Sprites, string codename)
    {
        Bonus2DSprite.sprite2D = Sprites[codename];
    }

    private IEnumerator ExpAdd(int Count)
	{
		//Mock the working in server, as there is no time to solve the unsync between client and server
		int currentLevel = BattleManager.instance.LevelBefore;

		float minExp = currentLevel > 1? GameManager.instance.GameData.ExpMaxGet(currentLevel - 1) : 0; //This is in max, so the previous level's max is the minimum.
		// Both values are made relative to the start of the level: at level 3 with thresholds 300
		// and 600 and 450 XP before the battle, the bar starts at 150 / 300 = 0.5.
		float currentExp = BattleManager.instance.ExpBefore - minExp;
		float maxExp = GameManager.instance.GameData.ExpMaxGet(currentLevel) - minExp;
		float Remain = Count;

		while (Remain > 0)
		{
			XpCountLabel.text = Mathf.RoundToInt(currentExp) + "/" + Mathf.RoundToInt(maxExp);
			float rate = currentExp / maxExp;
			XpProgressBar.value = rate;
			// Yielding a plain value makes Unity resume the coroutine on the next frame.
			yield return rate; //Temp wait, so it won't be too quick

			//Calculate how much exp will add each time
			var Step = Count * Time.deltaTime / 2;
			// Step depends on frame time, so the whole gain animates over about two seconds
			// whatever the frame rate: gaining 100 XP at 0.02 s per frame adds 1 per frame.
			currentExp += Step;
			Remain -= Step;

			//Level up Code, in case exp goes overflow
			if (currentExp >= maxExp)
			{
				// Overflow carries into the next level, and maxExp becomes that level's span.
				currentLevel++;
				currentExp -= maxExp;

				// The animation stops once the level passes the length of the XP table.
				if (GameManager.instance.GameData.ExpMaxLength < currentLevel || GameManager.instance.GameData.ExpMaxLength < (currentLevel - 1))
				{
					//when you out of maxlength
					break;
				}
				else
				{
					// Any exception from ExpMaxGet also ends the animation instead of stopping the
					// coroutine with an error.
					try
					{
						maxExp = GameManager.instance.GameData.ExpMaxGet(currentLevel) - GameManager.instance.GameData.ExpMaxGet(currentLevel - 1);
					}
					catch { break; }
				}
			}
		}
	}
    public void ShowGuestAdd()
    {
        Utils.Show(GuestAdd.gameObject);

        GuestAdd.Show(GameManager.instance.PartnerGuest);

        // Stats come from the army entry at index 5 of the first-time player data.
        GuestAdd.SetStat(BattleManager.instance.playerDataFirstTime["army"][5].AsObject);
    }
}
