/*
 * A Unity row that shows one reward and whether the player has reached it. Awake hides every child
 * of RightContainer, and each setter then shows only the pieces it needs: a point threshold, a
 * rank threshold, or a damage-contest state.
 */
using UnityEngine;

public class ArenaRewardRow : MonoBehaviour {
	public UI2DSprite RewardImage2D;
	public UISprite RewardImage;
	public UILabel RewardLabel;
	public UILabel PointLabel;
	public GameObject UncheckContainer;
	public GameObject Check;
	public GameObject ArenaIcon;
	public UITable PointTable;

	void Awake() {
		Utils.HideAllChild(transform.FindChild("RightContainer"));
	}

	public void SetInfo(Reward reward, int Point, int PlayerPoint) {
		SetInfo(reward, Point, PlayerPoint, false);
	}

	public void SetInfo(Reward reward, int Point, int PlayerPoint, bool isShowArenaIcon) {
		reward.SetInfo(RewardLabel, RewardImage, RewardImage2D);
		// Reached when PlayerPoint is at least Point: 500 against 300 shows Check, while 200 shows
		// UncheckContainer with the point label set to 300 plus the localized "pts" text.
		if (PlayerPoint >= Point) {
			Utils.Show(Check);
		} else {
			Utils.Show(UncheckContainer);
			PointLabel.text = Utils.NumberFormat(Point) + " " + Localization.Get("pts");
		}
		ArenaIcon.SetActive(isShowArenaIcon);
		Utils.setPosition(PointTable.transform, 0f, 0f, 0f);
		// Reposition runs on the next frame, after the show and hide changes above.
		Utils.DoNextFrame(PointTable.Reposition);
	}

	public void SetRankInfo(Reward reward, int Rank, int PlayerPoint) {
		reward.SetInfo(RewardLabel, RewardImage, RewardImage2D);
		// Uses the same at-least comparison as SetInfo, but the label reads localized "rank", the
		// number, then "+".
		if (PlayerPoint >= Rank) {
			Utils.Show(Check);
		} else {
			Utils.Show(UncheckContainer);
			PointLabel.text = Localization.Get("rank") + " " + Utils.NumberFormat(Rank) + "+";
		}
		ArenaIcon.SetActive(false);
		Utils.setPosition(PointTable.transform, 0f, 0f, 0f);
		Utils.DoNextFrame(PointTable.Reposition);
	}

	public void SetDamageContest (DamageContestReward obj, bool unlock, bool complete, bool Seen) {
		obj.RewardData.SetInfo(RewardLabel, RewardImage, RewardImage2D);
		var Content = transform.FindChild("RightContainer");
		RewardLabel.spacingY = 60;
		Check.transform.localPosition = new Vector3(45f, 35f);
		Utils.Show(Content.FindChild("DamageContestContainer").gameObject);
		obj.SetDetail(Content.FindChild("DamageContestContainer/Detail").GetComponent<UILabel>());
		// Locked rows grey the label and show Locked. Completed rows show Check. Other unlocked
		// rows show NewIcon only when not Seen.
		if (unlock) {
			if (complete) {
				Utils.Show(Check);
			} else {
				if (Seen) {
					Utils.Hide(transform.FindChild("Reward/NewIcon").gameObject);
				} else {
					Utils.Show(transform.FindChild("Reward/NewIcon").gameObject);
				}
			}
		} else {
			RewardLabel.color = new Color(170f / 255f, 170f / 255f, 170f / 255f, 1f);
			Utils.Show(transform.FindChild("Reward/Locked").gameObject);
		}
	}
}
