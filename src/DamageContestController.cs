using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The damage contest's pages above its quest list: home, details, the rewards of each quest's
/// damage and the ranking. Data holds the last payload passed to RenderHome.
/// </summary>
public class DamageContestController : MonoBehaviour
{
	public GameObject homeContainer;
	public GameObject detailContainer;
	public GameObject rewardContainer;
	public UIGrid rewardGrid;
	public GameObject rankingContainer;
	public UIGrid rankingGrid;

	private JSONNode Data;

	public void RenderHome(JSONNode data) {
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestHome;
		Data = data;
		HideAll(homeContainer);
	}

	public void ButtonDetailClick() {
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestDetail;
		HideAll(detailContainer);
		PageController.instance.AnimateSubPageForword(homeContainer, detailContainer);
	}

	/// <summary>
	/// A reward is unlocked with its quest and complete once the quest's best (highest hit or total
	/// damage, as its type says) reaches its damage; a reward not yet seen is marked new once.
	/// </summary>
	public void ButtonRewardClick() {
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestReward;
		HideAll(rewardContainer);
		PageController.instance.AnimateSubPageForword(homeContainer, rewardContainer);
		Utils.LoadAsync("Main/Arena/ArenaRewardRow", delegate (GameObject rowPrototype) {
			Utils.ClearGrid(rewardGrid);
			JSONNode dungeon = Data["user_data"]["dungeon"];
			List<string> Unlock = new List<string>(dungeon["unlock"].AsString.Split(','));
			for (int i = 0; i < Data["reward"].Count; i++) {
				DamageContestReward reward = new DamageContestReward(Data["reward"][i]);
				GameObject row = (GameObject)Instantiate(rowPrototype);
				rewardGrid.AddChild(row.transform);
				string seenKey = "dmg_contest_reward_seen_" + i;
				row.GetComponent<ArenaRewardRow>().SetDamageContest(reward, Unlock.Contains(reward.Quest),
					dungeon["data"][reward.Quest][reward.Type].AsDouble >= double.Parse(reward.Damage), PlayerPrefs.GetInt(seenKey, 0) == 1);
				PlayerPrefs.SetInt(seenKey, 1);
			}
			rewardGrid.Reposition();
		});
	}

	public void ButtonRankingClick() {
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestRanking;
		LoadingPanel.instance.ShowSmall();
		HideAll(rankingContainer);
		PageController.instance.AnimateSubPageForword(homeContainer, rankingContainer);
		RequestHelper.sendRequest(ConfigUrl.DamageContestRanking, delegate (JSONNode data) {
			Utils.LoadAsync("Main/Arena/RankingRow", delegate (GameObject rowPrototype) {
				Utils.ClearGrid(rankingGrid);
				for (int i = 0; i < data.Count; i++) {
					GameObject row = (GameObject)Instantiate(rowPrototype);
					rankingGrid.AddChild(row.transform);
					row.GetComponent<RankingRow>().SetInfo(data[i], "damage_contest", i + 1);
				}
				rankingGrid.Reposition();
				LoadingPanel.instance.Hide();
			});
		});
	}

	void HideAll(GameObject exception) {
		Utils.Hide(new GameObject[] { homeContainer, detailContainer, rewardContainer, rankingContainer });
		Utils.Show(exception);
	}
}
