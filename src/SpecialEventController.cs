/*
 * Drives a special-event menu whose home, detail, reward and ranking pages all read one JSON
 * payload. RenderHome has to run first, because it stores the payload in Data, which the reward
 * coroutine, Cutscene and NPC read later. Each page button hides every container except its own
 * through HideAll and then animates forward from the home page. Reward and ranking rows are built
 * in coroutines once their row prefabs finish loading asynchronously. Opening the ranking page
 * fetches the rankings once, and the two tabs then switch between the friend and world lists kept
 * in rankingData.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJSON;
public class SpecialEventController : MonoBehaviour {
	public enum PlayerType {
		Friend,
		World
	}
    public GameObject parentScrollView;
    public GameObject homeContainer;
	public UILabel Score;

	public GameObject detailContainer;

	public GameObject rewardContainer;
	public UIScrollView rewardScrollView;
	public UIGrid rewardGrid;

	public GameObject rankingContainer;
	public UIButton rankingFriendButton;
	public UILabel rankingFriendButtonLabel;
	public UIButton rankingWorldButton;
	public UILabel rankingWorldButtonLabel;
	public UIScrollView rankingScrollView;
	public UIGrid rankingGrid;

	private JSONClass Data;
	private JSONNode rankingData;
	/// <summary>
	/// Starts as Friend, the enum's first value, so the first ranking view shows friends, and
	/// reopening the page shows whichever tab was chosen last.
	/// </summary>
	private PlayerType currentPlayerType;

	public void RenderHome(JSONNode data){
        VortexPanel.instance.currentState = VortexPanel.VortexState.SpecialEventHome;

        // Passing false keeps parentScrollView active on the home page, while every sub-page
        // button passes true to hide it.
        HideAll(homeContainer, false);

		// Data stays null until this runs, so Cutscene, NPC and the reward page depend on
		// RenderHome having been called.
		Data = data.AsObject;

		Score.text = Localization.Get("var_event_sp_score", data["user_data"]["score"].AsString);
		Score.alignment = NGUIText.Alignment.Right;

	}

	public void ButtonDetailClick(){
        VortexPanel.instance.currentState = VortexPanel.VortexState.SpecialEventDetail;
        HideAll(detailContainer, true);

		PageController.instance.AnimateSubPageForword(homeContainer, detailContainer);

	}

	public void ButtonRewardClick(){
		HideAll(rewardContainer, true);
		PageController.instance.AnimateSubPageForword(homeContainer, rewardContainer);
		StartCoroutine(RenderReward());
	}

	public void ButtonRankingFriend(){
		// The tab is rendered from inside the page animation's callback, not directly.
		PageController.instance.AnimateInnerPage(rankingScrollView.gameObject, delegate {
			RenderRanking(PlayerType.Friend);
		});

	}

	public void ButtonRankingWorld(){
		PageController.instance.AnimateInnerPage(rankingScrollView.gameObject, delegate {
			RenderRanking(PlayerType.World);	
		});
	}

	public void ButtonRankingClick(){
		LoadingPanel.instance.ShowSmall();
		
		HideAll(rankingContainer, true);
		PageController.instance.AnimateSubPageForword(homeContainer, rankingContainer);
		
		// The response is cached in rankingData, so switching tabs afterwards reuses it without a
		// new request.
		RequestHelper.sendRequest(ConfigUrl.EventSPRanking, delegate (JSONNode data) {
			rankingData = data;
			RenderRanking(currentPlayerType);
			LoadingPanel.instance.Hide();
		});
	}

	private IEnumerator RenderReward(){
        VortexPanel.instance.currentState = VortexPanel.VortexState.SpecialEventReward;

        ResourceRequest requestRow = Resources.LoadAsync<GameObject>("Main/Arena/ArenaRewardRow");
		// Both prefabs finish loading before the grid is cleared, so the old rows stay visible
		// until their replacements are ready.
		yield return requestRow;

		ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
		yield return requestEmptyQuestBar;

		Utils.ClearGrid(rewardGrid);

		// One row is added per key of the reward object, and each row receives that reward's point
		// value together with the user's current score.
		foreach(string key in  Data["reward"].AsObject.Keys) {
			GameObject row = (GameObject)Instantiate(requestRow.asset as GameObject);

			MileReward reward = new MileReward(Data["reward"][key]);
			
			rewardGrid.AddChild(row.transform);
			row.GetComponent<ArenaRewardRow>().SetInfo(reward.RewardData, reward.Point, Data["user_data"]["score"].AsInt);
		}

		// The empty bar is added after every reward row, so it sits last when Reposition lays out
		// the grid.
		GameObject Empty = (GameObject)Instantiate(requestEmptyQuestBar.asset as GameObject);
		rewardGrid.AddChild(Empty.transform);
		rewardGrid.Reposition();
	}

	private void RenderRanking(PlayerType playerType){
        VortexPanel.instance.currentState = VortexPanel.VortexState.SpecialEventRanking;

        currentPlayerType = playerType;
		// The chosen tab's button is disabled and its collider switched off so it cannot be
		// pressed again. The other tab is re-enabled, turned black, and has its bold tags
		// stripped.
		switch(playerType){
		case PlayerType.Friend:
			rankingFriendButton.SetState(UIButtonColor.State.Disabled, true);
			rankingFriendButton.GetComponent<BoxCollider>().enabled = false;
			
			rankingFriendButtonLabel.color = Color.white;
			rankingFriendButtonLabel.BBCodeBold = true;
			rankingFriendButtonLabel.text = rankingFriendButtonLabel.text;
			
			rankingWorldButton.SetState(UIButtonColor.State.Normal, true);
			rankingWorldButton.GetComponent<BoxCollider>().enabled = true;
			
			rankingWorldButtonLabel.color = Color.black;
			rankingWorldButtonLabel.BBCodeBold = false;
			// Removes literal bold tags, so "[b]World[/b]" becomes "World".
			rankingWorldButtonLabel.text = rankingWorldButtonLabel.text.Replace("[b]", string.Empty).Replace("[/b]", string.Empty);
			RenderRankingCallback(rankingData["friend"]);
			break;
		case PlayerType.World:
			rankingWorldButton.SetState(UIButtonColor.State.Disabled, true);
			rankingWorldButton.GetComponent<BoxCollider>().enabled = false;
			
			rankingWorldButtonLabel.color = Color.white;
			rankingWorldButtonLabel.BBCodeBold = true;
			rankingWorldButtonLabel.text = rankingWorldButtonLabel.text;
			
			rankingFriendButton.SetState(UIButtonColor.State.Normal, true);
			rankingFriendButton.GetComponent<BoxCollider>().enabled = true;
			
			rankingFriendButtonLabel.color = Color.black;
			rankingFriendButtonLabel.BBCodeBold = false;
			rankingFriendButtonLabel.text = rankingFriendButtonLabel.text.Replace("[b]", string.Empty).Replace("[/b]", string.Empty);
			RenderRankingCallback(rankingData["world"]);
			break;
		}
	}
	
	private void RenderRankingCallback(JSONNode data){
		StartCoroutine(renderRankingCallback(data));
	}
	
	private IEnumerator renderRankingCallback(JSONNode data){
		JSONArray ranks = data.AsArray;

		ResourceRequest requestRankingRow = Resources.LoadAsync<GameObject>("Main/Arena/RankingRow");
		yield return requestRankingRow;

		Utils.ClearGrid(rankingGrid);

		// When the node is not a JSON array, no rows are added, but the grid is still repositioned
		// and the scroll view reset.
		if(ranks != null){
			for(int i=0;i<ranks.Count;++i){
				GameObject Row = (GameObject)Instantiate(requestRankingRow.asset as GameObject);
				rankingGrid.AddChild(Row.transform);

				RankingRow rankingRow = Row.GetComponent<RankingRow>();
				
				// Ranks are numbered from one, so the first array entry is shown as rank 1.
				rankingRow.SetInfo(ranks[i], "event_sp", i+1);
				
				// The character is built from the avatar's gender, race and job only so that its
				// CodeName can select the job icon.
				Character character = new Character(
					GlobalEnum.GenderExtensions.Parse((string)ranks[i]["avatar"]["gender"]),
					ranks[i]["avatar"]["race_id"].AsInt,
					ranks[i]["avatar"]["job_id"].AsInt);
				
				character.SetBorder(rankingRow.Border);
				
				rankingRow.CharacterLevelLabel.text = Localization.Get("lv") + ranks[i]["avatar"]["level"].AsInt.ToString();
				rankingRow.Image.sprite2D = IconManager.instance.Get(character.CodeName, "job");
			}
		} 
		
		rankingGrid.Reposition();
		rankingScrollView.ResetPosition();
	}

	private void HideAll(GameObject exception, bool hideParent){
		// The parent scroll view turned off here is turned back on in OnDisable.
		parentScrollView.SetActive(!hideParent);
		Utils.Hide(new GameObject[]{homeContainer, detailContainer, rewardContainer, rankingContainer});
		Utils.Show(exception);
	}

	private void OnDisable(){
		Utils.Show(parentScrollView);
	}
	public bool Cutscene(){
		// The dungeon is looked up by the id that was saved under "event_enter_id".
		string dungeonID = PlayerPrefs.GetString("event_enter_id");
		int PreCutsceneID =  Data["dungeon"]["data"][dungeonID]["pre_cutscene_id"].AsInt;
		int PostCutsceneID = Data["dungeon"]["data"][dungeonID]["post_cutscene_id"].AsInt;
		
		// Clearing the post-cutscene id to 0 first keeps an earlier dungeon's value from
		// lingering. It is set again only when the id is positive and not yet completed.
		PlayerPrefs.SetInt("event_post_cutscene_id", 0);
		if(PostCutsceneID > 0 && !GameManager.instance.UserObj.CompleteCutsceneEvent.Contains(PostCutsceneID)){
			PlayerPrefs.SetInt("event_post_cutscene_id", PostCutsceneID);
		}
		
		// Returns true only after scheduling an unseen pre-cutscene, and otherwise returns false.
		if(PreCutsceneID > 0 && !GameManager.instance.UserObj.CompleteCutsceneEvent.Contains(PreCutsceneID)){
			Loader.plotPanel(HeaderFooterPanel.instance.gameObject, delegate {
				PreparePanel.instance.Hide();
				
				PlotPanel.instance.InitEvent(PreCutsceneID);
			});
			
			return true;
		}
		return false;
	}

	public DungeonData.NPCPartner[] NPC{
		get{
			string dungeonID = PlayerPrefs.GetString("event_enter_id");
			
			// The array is sized from the dungeon's npc list, and each entry is then built from
			// the element at the same index.
			DungeonData.NPCPartner[] NPC = new DungeonData.NPCPartner[Data["dungeon"]["data"][dungeonID]["npc"].AsArray.Count];
			
			for(int i=0;i<NPC.Length;++i) {
				NPC[i] = new DungeonData.NPCPartner(Data["dungeon"]["data"][dungeonID]["npc"][i]);
			}
			return NPC;
		}
	}
}
