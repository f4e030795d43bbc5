using System;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Root panel of the arena. GameManager fills the tournament and battle count reset times from the
/// arena enter answer before ShowHome. From the home page the ranking, the tournament's rewards and
/// the exchange open as sub pages.
/// </summary>
public class ArenaPanel : MonoBehaviour
{
	public static ArenaPanel instance;
	public GameObject Container;
	public ArenaHomeContainer homeContainer;
	public RankingContainer rankingContainer;
	public GameObject rewardContainer;
	public UIGrid rewardGrid;
	public GameObject exchangeContainer;
	public UIGrid exchangeGrid;
	[HideInInspector]
	public DateTime TournamentEndTime;
	[HideInInspector]
	public DateTime BattleCountResetTime;

	void Awake() {
		instance = this;
		SoundManager.BGM.Play(SoundManager.BGM.Menu);
	}

	public void ShowHome() {
		Utils.Show(Container);
		Utils.Show(homeContainer.gameObject);
		Navigation.instance.GoTo(Navigation.GamePage.Arena);
		Navigation.instance.Show();
		Navigation.instance.setLabel();
		homeContainer.Render(TournamentEndTime, BattleCountResetTime);
	}

	public void ShowRanking() {
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		rankingContainer.Show();
	}

	public void ShowReward() {
		ShowPage(rewardContainer, rewardGrid, "Main/Arena/ArenaRewardRow", delegate (GameObject rowPrototype) {
			ConfigArena config = GameManager.instance.GameData.Arena;
			int point = GameManager.instance.UserObj.Arena.Point;
			foreach (ArenaReward reward in config.PointReward) {
				AddRow<ArenaRewardRow>(rewardGrid, rowPrototype).SetInfo(reward.RewardData, reward.Point, point, true);
			}
			foreach (ArenaReward reward in config.RankReward) {
				AddRow<ArenaRewardRow>(rewardGrid, rowPrototype).SetRankInfo(reward.RewardData, reward.Rank, point);
			}
		});
	}

	public void ShowExchange() {
		ShowPage(exchangeContainer, exchangeGrid, "Main/Arena/ArenaExchangeRow", delegate (GameObject rowPrototype) {
			foreach (ArenaShopData data in GameManager.instance.ArenaShopData.ByID.Values) {
				AddRow<ArenaExchangeRow>(exchangeGrid, rowPrototype).SetInfo(data);
			}
		});
	}

	/// <summary>
	/// A sub page slides in over the home page; its grid is refilled once the row prefab has loaded.
	/// </summary>
	void ShowPage(GameObject page, UIGrid grid, string rowPath, Action<GameObject> addRows) {
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		Utils.Show(page);
		PageController.instance.AnimateSubPageForword(homeContainer.gameObject, page);
		Utils.LoadAsync(rowPath, delegate (GameObject rowPrototype) {
			Utils.ClearGrid(grid);
			addRows(rowPrototype);
			grid.Reposition();
		});
	}

	/// <summary>
	/// Back from a sub page slides the home page in again; from the home page it leaves the arena.
	/// </summary>
	public void NavBackButton() {
		if (homeContainer.gameObject.activeSelf) {
			Navigation.instance.CloseButton();
			return;
		}
		GameObject[] pages = { rankingContainer.gameObject, rewardContainer, exchangeContainer };
		PageController.instance.AnimateSubPageBackword(pages, homeContainer.gameObject, delegate () { }, delegate () { });
	}

	/// <summary>
	/// Buys a row of the arena shop; the server checks its price and limit.
	/// </summary>
	public void Exchange(int ID) {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		LoadingPanel.instance.ShowSmall();
		RequestHelper.sendRequest(ConfigUrl.ArenaExchange(ID), delegate (JSONNode data) {
			LoadingPanel.instance.Hide();
			GoogleAnalyticsV4.instance.LogEvent("Arena", "Exchange", ID.ToString(), 1);
		});
	}

	T AddRow<T>(UIGrid grid, GameObject prototype) where T : Component {
		GameObject row = (GameObject)Instantiate(prototype);
		grid.AddChild(row.transform);
		return row.GetComponent<T>();
	}

	public void Hide() { Hide(true); }
	public void Hide(bool isDestroy) {
		Utils.Hide(Container);
		if (isDestroy) {
			Destroy(gameObject);
		}
	}

	void OnDestroy() {
		instance = null;
	}
}
