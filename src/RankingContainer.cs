/*
 * Shows arena rankings along two axes, tournament or MMR and friend or world, fetching one list
 * from the server for each pair. Show places the container and renders the tournament/friend pair,
 * sliding the page in from the arena home container. The four button handlers re-render with
 * FromInnerPage set, which fades the list out, refetches it and fades it back in. The loading
 * overlay goes up before each fetch and is hidden in AnimateScrollViewFinished, which either
 * animation reaches. The current pair is kept in two fields so each button changes only one axis.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class RankingContainer : MonoBehaviour
{
	public enum RankingType {
		TOURNAMENT = 0,
		MMR = 1
	};

	public enum PlayerType {
		FRIEND = 0,
		WORLD = 1
	};

	public UIButton FriendButton;
	public UILabel FriendButtonLabel;
	public UIButton WorldButton;
	public UILabel WorldButtonLabel;
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public UIButton TournamentRankButton;
	public UILabel TournamentRankButtonLabel;
	public UIButton MMRRankButton;
	public UILabel MMRRankButtonLabel;

	private RankingType CurrentRankingType;
	private PlayerType CurrentPlayerType;

	public void Show () {
		LoadingPanel.instance.ShowSmall ();
		// Shifts the container left by its own widget width, e.g. a width of 640 gives x = -640,
		// before the sub-page animation moves it.
		transform.localPosition = new Vector3(-gameObject.GetComponent<UIWidget>().width, 0);
		Render (RankingType.TOURNAMENT, PlayerType.FRIEND);
	}

	public void Render (RankingType rankingType, PlayerType playerType) {
		Render (rankingType, playerType, false);
	}

	/// <summary>
	/// The active button of each pair is disabled so it can't be pressed again. Both fields are
	/// stored before any request, because the callbacks read them.
	/// </summary>
	public void Render (RankingType rankingType, PlayerType playerType, bool FromInnerPage) {
		switch (playerType) {
			case PlayerType.FRIEND:
				FriendButton.isEnabled = false;
				WorldButton.isEnabled = true;
				break;
			case PlayerType.WORLD:
				WorldButton.isEnabled = false;
				FriendButton.isEnabled = true;
				break;
		}

		CurrentPlayerType = playerType;

		switch (rankingType) {
			case RankingType.TOURNAMENT:
				TournamentRankButton.isEnabled = false;
				MMRRankButton.isEnabled = true;
				break;
			case RankingType.MMR:
				TournamentRankButton.isEnabled = true;
				MMRRankButton.isEnabled = false;
				break;
		}

		CurrentRankingType = rankingType;

		// In this path the grid is cleared and the loading overlay shown only after the fade-out
		// delay, so the old rows stay visible while they fade.
		if (FromInnerPage) {
			TweenAlpha.Begin (ScrollView.gameObject, PageController.instance.AnimationTime, 0f);
			Utils.DoNextSecs (PageController.instance.AnimationTime, delegate () {
				AnimationFromInnerPageCompleted (FromInnerPage);
			});
		} else {
			Utils.ClearGrid (Grid);
			// Enum names are sent unchanged, e.g. "TOURNAMENT" and "FRIEND".
			RequestHelper.sendRequest (ConfigUrl.ArenaRanking (CurrentRankingType.ToString (), CurrentPlayerType.ToString ()), delegate (JSONNode data) {
				RenderCallback (data, FromInnerPage);
			});
		}
	}

	private void AnimationFromInnerPageCompleted(bool FromInnerPage) {
		Utils.ClearGrid (Grid);
		LoadingPanel.instance.ShowSmall ();
		RequestHelper.sendRequest (ConfigUrl.ArenaRanking (CurrentRankingType.ToString (), CurrentPlayerType.ToString ()), delegate (JSONNode data) {
			RenderCallback (data, FromInnerPage);
		});
	}

	/// <summary>
	/// A response that isn't an array adds no rows, but the animation below still runs and hides
	/// the loading overlay.
	/// </summary>
	private void RenderCallback (JSONNode data, bool FromInnerPage) {
		Utils.Show (gameObject);

		JSONArray ranks = data.AsArray;
		if (ranks != null) {
			// Rows are created in the async load callback. Rank is the list position plus one, so
			// the first entry is rank 1, and the lowercase mode name matches RankingRow's
			// "tournament" and "mmr" cases.
			Utils.LoadAsync ("Main/Arena/RankingRow", delegate (GameObject rankingRowPrototype) {
				for (var i = 0; i < ranks.Count; i++) {
					var rankingRow = (Instantiate (rankingRowPrototype) as GameObject);
					Grid.AddChild (rankingRow.transform);

					RankingRow rankingRowComponent = rankingRow.GetComponent<RankingRow> ();
					rankingRowComponent.SetInfo (ranks [i], CurrentRankingType.ToString().ToLower(), i + 1);

					// Builds the avatar from gender, race and job so it can set the row's border
					// and choose the job icon by its codename.
					Character character = new Character (GlobalEnum.GenderExtensions.Parse (ranks [i] ["avatar"] ["gender"].AsString), ranks [i] ["avatar"] ["race_id"].AsInt, ranks [i] ["avatar"] ["job_id"].AsInt);
					character.SetBorder (rankingRowComponent.Border);
					rankingRowComponent.CharacterLevelLabel.text = Localization.Get ("lv") + ranks [i] ["avatar"] ["level"].AsInt;
					rankingRowComponent.Image.sprite2D = IconManager.instance.Get (character.CodeName, "job");
				}
			});
		}

		if (FromInnerPage) {
			TweenAlpha.Begin (ScrollView.gameObject, PageController.instance.AnimationTime, 1f).SetOnFinished (new EventDelegate.Callback (AnimateScrollViewFinished));
		} else {
			Navigation.instance.setLabel ();
			// The first render slides from HomeContainer to this container and passes
			// AnimateScrollViewFinished together with an empty callback.
			PageController.instance.AnimateSubPageForword (ArenaPanel.instance.Container.transform.FindChild ("HomeContainer").gameObject, gameObject, AnimateScrollViewFinished, delegate () {
				// do nothing
			});
		}
	}

	/// <summary>
	/// Re-anchors the grid after new rows arrive and hides the overlay shown in Show or
	/// AnimationFromInnerPageCompleted.
	/// </summary>
	void AnimateScrollViewFinished () {
		Grid.GetComponent<UIWidget>().ResetAndUpdateAnchors();
		LoadingPanel.instance.Hide ();
	}

	// Event Handlers
	public void RankingTypeTournament () {
		// Each handler keeps the other axis from its field; switching to MMR while world is
		// selected renders MMR/WORLD and logs "MMR_WORLD".
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		Render (RankingType.TOURNAMENT, CurrentPlayerType, true);
		GoogleAnalyticsV4.instance.LogEvent ("Arena", "Ranking", "TOURNAMENT_" + CurrentPlayerType.ToString (), 1);
	}
	public void RankingTypeMMR () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		Render (RankingType.MMR, CurrentPlayerType, true);
		GoogleAnalyticsV4.instance.LogEvent ("Arena", "Ranking", "MMR_" + CurrentPlayerType.ToString (), 1);
	}
	public void PlayerTypeFriend () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		Render (CurrentRankingType, PlayerType.FRIEND, true);
		GoogleAnalyticsV4.instance.LogEvent ("Arena", "Ranking", CurrentRankingType.ToString () + "_FRIEND", 1);
	}
	public void PlayerTypeWorld () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		Render (CurrentRankingType, PlayerType.WORLD, true);
		GoogleAnalyticsV4.instance.LogEvent ("Arena", "Ranking", CurrentRankingType.ToString () + "_WORLD", 1);
	}
}
