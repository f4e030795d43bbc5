/*
 * Fills one ranking row from a JSON entry. The rankingType string decides which rank number and
 * score are shown and whether the MMR tier icon appears. UpdateRankNumber draws arena ranks 1 to
 * 10 as sprites and all other ranks as localized text, then sets the rank border sprite.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class RankingRow : MonoBehaviour {
	public UITable TopContainerTable;
	public UI2DSprite Image;
	public UISprite Border;
	public UISprite RankBorder;
	public UILabel CharacterLevelLabel;
	public UISprite FlagIcon;
	public UISprite MmrIcon;
	public UILabel InfoLabel;
	public UILabel RankNumberLabel;
	public UISprite RankNumberSprite;
	public UILabel PointLabel;

	/// <summary>
	/// The country value is used directly as the flag sprite name. An unmatched rankingType sets
	/// only the flag and the level/nick label.
	/// </summary>
	public void SetInfo(JSONNode data, String rankingType, int rank) {
		FlagIcon.spriteName = data ["country"];
		InfoLabel.text = Localization.Get ("lv") + data ["level"].AsInt + " " + data ["nick"];

		switch (rankingType) {
		case "tournament":
			// Tournament rows use the server's rank field, while "mmr" rows use the list position
			// the caller passes in.
			UpdateRankNumber (data["rank"].AsInt, data["avatar"]["border"].AsInt);
			PointLabel.text = Utils.NumberFormat(data ["point"].AsInt) + " " + Localization.Get ("pts");

			Utils.Show (MmrIcon.gameObject);
			// The tier icon name comes from the MMR value through the arena data, so the sprite is
			// "mmr_icon_" plus that tier.
			MmrIcon.spriteName = "mmr_icon_" + GameManager.instance.GameData.Arena.GetMMRrank(data["mmr"].AsInt);
			TopContainerTable.repositionNow = true;
			break;
		case "mmr":
			UpdateRankNumber (rank, data["avatar"]["border"].AsInt);
			PointLabel.text = Localization.Get (Localization.Get ("mmr")) + " " + Utils.NumberFormat (data ["mmr"].AsInt);

			Utils.Show(MmrIcon.gameObject);
			MmrIcon.spriteName = "mmr_icon_" + GameManager.instance.GameData.Arena.GetMMRrank(data["mmr"].AsInt);
			TopContainerTable.repositionNow = true;
			break;
		case "event_sp":
			// Event modes pass true, so even a rank of 3 is shown as text rather than a sprite.
			UpdateRankNumber (data["rank"].AsInt, data ["avatar"] ["border"].AsInt, true);
			PointLabel.text = Utils.NumberFormat(data ["point"].AsInt) + " " + Localization.Get ("pts");

			Utils.Hide (MmrIcon.gameObject);
			break;
		case "damage_contest":
			UpdateRankNumber (data["rank"].AsInt, data ["avatar"] ["border"].AsInt, true);
			PointLabel.text = "DMG " + Utils.NumberFormat(data ["point"].AsInt);

			Utils.Hide (MmrIcon.gameObject);
			break;
		}
	}

	// Arena's rank number is limited to 10.
	public void UpdateRankNumber (int rank, int percentile) {
		UpdateRankNumber (rank, percentile, false);
	}

	// EventArena's rank number has no limit.
	public void UpdateRankNumber(int rank, int borderType, bool isNotArena) {
		// E.g. arena rank 7 gives the sprite "label_rank_7", and rank 25 gives the "number_short"
		// text followed by the formatted 25.
		if (rank > 10 || isNotArena) {
			Utils.Show (RankNumberLabel.gameObject);
			RankNumberLabel.text = Localization.Get ("number_short") + " " + Utils.NumberFormat (rank);
		} else {
			Utils.Show(RankNumberSprite.gameObject);
			RankNumberSprite.spriteName = "label_rank_" + rank;
		}

		// The border is set from borderType in both branches.
		RankBorder.spriteName = GameManager.instance.GameData.Arena.GetRankBorderSpriteName (borderType);
	}
}
