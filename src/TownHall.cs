/*
 * Runs the town hall pages. Show slides from the town to the main page and sends any pending town
 * post data. EnterUpgrade fetches town data and slides to the upgrade page, and Upgrade sends one
 * building's upgrade and then redraws. Each server reply is stored in TownObj through
 * TownHallUpdateData before RenderUpgradeContainer reads levels and costs, so that order must be
 * kept. Each child of the upgrade grid is matched by name to a building or resource and gets a
 * level label, a preview of up to five icons for the next level, and either an upgrade button or
 * the reason it is unavailable.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class TownHall : MonoBehaviour
{
	public GameObject MainContainer;
	public UILabel SpeechLabel;

	public GameObject UpgradeContainer;
	public UIGrid UpgradeGrid;

	/// <summary>
	/// Loaded asynchronously from Start; NewInNextLevelSet instantiates it once per preview icon.
	/// </summary>
	GameObject itemIconPrototype;

	IEnumerator LoadResources()
	{
		ResourceRequest request = Resources.LoadAsync<GameObject>("Main/Town/ItemIcon50x50");
		yield return request;
		itemIconPrototype = request.asset as GameObject;
	}

	void Start()
	{
		StartCoroutine(LoadResources());
	}

	public void Show()
	{
		Utils.Show(gameObject);
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		PageController.instance.AnimateSubPageForword(TownPanel.instance.TownContainer, MainContainer, ()=>{
			AnimateTownToMainBefore();
		},()=>{
			AnimateTownToMainAfter();
		});

		if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
		{
			GoogleAnalyticsV4.instance.LogScreen("Townhall");
		}
	}

	void AnimateTownToMainBefore()
	{
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.TOWNHALL;
		Navigation.instance.setLabel();

		SpeechLabel.text = Localization.Get("town_hall_speech");
		TownPanel.instance.ReplacePlayerName(SpeechLabel);
		
		MenuBarController.instance.Show();
		
		// Pending town data is sent after the page state is set. PostData is replaced before the
		// request, so new entries start in an empty object.
		if (TownPanel.instance.PostData.Count > 0)
		{
			LoadingPanel.instance.ShowSmall();

			JSONClass PostDataParam = new JSONClass{
				{"json", TownPanel.instance.PostData.ToString()}
			};

			TownPanel.instance.PostData = new JSONClass();
			RequestHelper.sendRequest(ConfigUrl.TownLeave, (JSONNode data) => {
				LoadingPanel.instance.Hide();
				
				if(PlayerPrefs.GetInt("NewUserFirstTime") == 0)
				{
					GoogleAnalyticsV4.instance.LogScreen("TownLeave");
				}
			}, PostDataParam);
		}
	}

	void AnimateTownToMainAfter()
	{
		TownPanel.instance.CurrentPageGameObject = MainContainer;
	}

	public void Hide()
	{
		Utils.Hide(gameObject);
	}

	public void EnterUpgrade()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		LoadingPanel.instance.ShowSmall();
		RequestHelper.sendRequest(ConfigUrl.TownHallEnter, (JSONNode data) => {
			// The slide's before callback stores the reply and renders the page, so the upgrade
			// page is filled before it slides in.
			PageController.instance.AnimateSubPageForword(MainContainer, UpgradeContainer, ()=>{
				AnimateMainToUpgradeBefore(data);
			},()=>{
				AnimteMainToUpgradeAfter();
			});
		});
	}

	void AnimateMainToUpgradeBefore(JSONNode data)
	{
		Navigation.instance.GoTo();
		TownPanel.instance.CurrentState = TownPanel.TownState.TOWNHALL_UPGRADE;
		Navigation.instance.setLabel();

		GameManager.instance.TownObj.TownHallUpdateData(data);
		RenderUpgradeContainer();

		LoadingPanel.instance.Hide();
	}

	void AnimteMainToUpgradeAfter()
	{
		TownPanel.instance.CurrentPageGameObject = UpgradeContainer;
	}

	public void Upgrade(GameObject Place)
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		LoadingPanel.instance.ShowSmall();
		// The name of the Place GameObject is used as the building key in the upgrade URL.
		RequestHelper.sendRequest(ConfigUrl.TownUpgrade(Place.name), (JSONNode data) => {
			SendRequestTownUpGradeComplete(data);
			GoogleAnalyticsV4.instance.LogEvent("Town", "TownhallUpgrade", Place.name, 1);
		});
	}

	void SendRequestTownUpGradeComplete(JSONNode data)
	{
		GameManager.instance.TownObj.TownHallUpdateData(data);
		RenderUpgradeContainer();
		LoadingPanel.instance.Hide();
	}

	void RenderUpgradeContainer()
	{
		List<Transform> Childs = UpgradeGrid.GetChildList();
		
		foreach (Transform item in Childs)
		{
			Building building = null;
			Resource resource = null;
			string name = null;
			int maxLevel = 0;
			
			// Buildings and resources use separate types. maxLevel is the number of upgrade cost
			// entries, so with five costs, level 5 counts as maxed.
			switch (item.name)
			{
			case "town_hall":
				building = GameManager.instance.TownObj.TownHall;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.TownHall.Length;
				name = "Town Hall";
				break;
			case "alchemist":
				building = GameManager.instance.TownObj.Alchemist;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.Alchemist.Length;
				name = "Alchemist";
				break;
			case "black_smith":
				building = GameManager.instance.TownObj.BlackSmith;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.BlackSmith.Length;
				name = "Blacksmith";
				break;
			case "farm":
				resource = GameManager.instance.TownObj.Farm;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.Farm.Length;
				name = "Farm";
				break;
			case "forest":
				resource = GameManager.instance.TownObj.Forest;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.Forest.Length;
				name = "Forest";
				break;
			case "river":
				resource = GameManager.instance.TownObj.River;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.River.Length;
				name = "River";
				break;
			case "mine":
				resource = GameManager.instance.TownObj.Mine;
				maxLevel = GameManager.instance.GameData.Town.UpgradeCost.Mine.Length;
				name = "Mine";
				break;
			}

			if(building != null)
			{
				// The n0 format adds thousands separators, and the Replace turns one
				// culture-specific separator character into a comma.
				item.FindChild("NameLabel").GetComponent<UILabel>().text = name + " " + Localization.Get("lv") + building.Level.ToString("n0").Replace("٬", ",");

				// The town hall row has no description and no next-level preview.
				if (name != "Town Hall")
				{
					item.FindChild("DescriptionLabel").GetComponent<UILabel>().text = Localization.Get("whats_new_at_lv") + (building.Level + 1).ToString();
					NewInNextLevelSet(item.FindChild("NewInNextLevelContainer").GetComponent<UIGrid>(), building.Upgrade.Info);
				}
				
				Transform statusContainer =  item.FindChild("StatusContainer");
				Transform buttonUpgrade =  statusContainer.FindChild("Button");
				UILabel labelLevelMax = statusContainer.FindChild("LevelMax").GetComponent<UILabel>();
				Utils.Show(buttonUpgrade.gameObject);
				labelLevelMax.text = string.Empty;

				// Max level is checked first: the description and the button are hidden, and the
				// label reads max level.
				if(building.Level >= maxLevel)
				{
					Utils.Hide(item.FindChild("DescriptionLabel").gameObject);
					Utils.Hide(buttonUpgrade.gameObject);
					labelLevelMax.text = Localization.Get("max_level");
				}
				else if(building.Level >= GameManager.instance.TownObj.TownHall.Level && item.name != "town_hall")
				{
					// Other buildings cannot go past the town hall: with the town hall at 3 and an
					// alchemist at 3, the row asks for town hall level 4.
					Utils.Hide(buttonUpgrade.gameObject);
					labelLevelMax.text = Localization.Get("require_town_hall_lv") + (GameManager.instance.TownObj.TownHall.Level+1).ToString();
				}
				else
				{
					buttonUpgrade.FindChild("Label").GetComponent<UILabel>().text = building.Upgrade.Cost.ToString("n0").Replace("٬", ",");
					// The upgrade button is enabled only when the player's karma covers the cost.
					buttonUpgrade.GetComponent<UIButton>().isEnabled = building.Upgrade.Cost <= GameManager.instance.UserObj.Money.Karma;
				}
			}
			else
			{
				// Resource rows follow the building rules, except that every resource is capped by
				// the town hall level and always shows a next-level preview.
				item.FindChild("NameLabel").GetComponent<UILabel>().text = name + " " + Localization.Get("lv") + resource.Level.ToString("n0").Replace("٬", ",");
				item.FindChild("DescriptionLabel").GetComponent<UILabel>().text = Localization.Get("whats_new_at_lv") + (resource.Level + 1).ToString();

				NewInNextLevelSet(item.FindChild("NewInNextLevelContainer").GetComponent<UIGrid>(), resource.Upgrade.Info);

				Transform statusContainer =  item.FindChild("StatusContainer");
				Transform buttonUpgrade =  statusContainer.FindChild("Button");
				UILabel labelLevelMax = statusContainer.FindChild("LevelMax").GetComponent<UILabel>();
				Utils.Show(buttonUpgrade.gameObject);
				labelLevelMax.text = string.Empty;
				
				if (resource.Level >= maxLevel)
				{
					Utils.Hide(item.FindChild("DescriptionLabel").gameObject);
					Utils.Hide(buttonUpgrade.gameObject);
					labelLevelMax.text = Localization.Get("max_level");
				}
				else if (resource.Level >= GameManager.instance.TownObj.TownHall.Level)
				{
					Utils.Hide(buttonUpgrade.gameObject);
					labelLevelMax.text = Localization.Get("require_town_hall_lv") + (GameManager.instance.TownObj.TownHall.Level+1).ToString();
				}
				else
				{
					buttonUpgrade.FindChild("Label").GetComponent<UILabel>().text = resource.Upgrade.Cost.ToString("n0").Replace("٬", ",");
					buttonUpgrade.GetComponent<UIButton>().isEnabled = resource.Upgrade.Cost <= GameManager.instance.UserObj.Money.Karma;
				}
			}
		}
	}

	void NewInNextLevelSet(UIGrid grid, List<string> info)
	{
		Utils.ClearGrid(grid);

		int len = 0;
		foreach(string UrlImageKey in info)
		{
			// The counter goes up before the check, so the sixth entry stops the loop and at most
			// five icons appear.
			if(++len > 5)
			{
				break;
			}

			Transform item = ((GameObject)GameObject.Instantiate(itemIconPrototype)).transform;
			grid.AddChild(item);
			item.localScale = Vector3.one;
			// "zeny" and "stardust" are used directly as sprite names; any other key is an item id
			// whose codename gives its icon.
			switch (UrlImageKey)
			{
				case "zeny":
				case "stardust":
					item.FindChild("ImageSprite").GetComponent<UISprite>().spriteName = UrlImageKey;
					break;
				default:
					item.FindChild("Image2DSprite").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(UrlImageKey).Codename, "item");
					break;
			}
		}
	}

	public void Fight()
	{
		Debug.LogError("TODO: Fight with Mayor");
	}

	void OnDestroy()
	{
		itemIconPrototype = null;
	}
}
