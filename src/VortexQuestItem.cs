/*
 * Renders one quest bar for an event, damage contest or special event dungeon and starts
 * preparation when it is clicked. Each Render method stores the id, the EventBarData and the
 * dungeon type. It then toggles the clear and new icons and the bonus image by completion, and
 * sets the AP and name labels. OnClick later passes the stored type and AP to PreparePanel and
 * saves the id for VortexQuestContainer.NPC.
 */
using UnityEngine;
using SimpleJSON;

public class VortexQuestItem : MonoBehaviour {
	public UI2DSprite BossImage;
	public GameObject IconNew;
	public GameObject IconClear;
	public UILabel APLabel;
	public UILabel AP;
	public UILabel NameLabel;
	public UILabel BattleCountLabel;
	public UISprite BonusImage;
	public EventBarData BarData;
	public string GroupName;

	/// <summary>
	/// Set by each Render method and sent to PreparePanel.Enter on click.
	/// </summary>
	PreparePanel.DungeonType DungeonType;
	int ID;

	public void Render (int id, EventBarData Data, string group) {
		ID = id;
		BarData = Data;
		GroupName = group;
		DungeonType = PreparePanel.DungeonType.EVENT;
		// Completion is found by looking up the id, as text, in the complete array of
		// vortexContainer.Data.
		if (VortexPanel.instance.vortexContainer.Data["complete"].AsArray.Contain(id.ToString())) {
			Utils.Show(IconClear);
			Utils.Hide(IconNew);
			Utils.Hide(BonusImage.gameObject);
		} else {
			Utils.Hide(IconClear);
			Utils.Show(IconNew);
			// A bonus image is shown only for an uncleared bar whose bonus has a type.
			if (Data.Bonus != null && Data.Bonus["type"] != null) {
				SetBonusImage(BonusImage, Data.Bonus);
				Utils.Show(BonusImage.gameObject);
			} else {
				Utils.Hide(BonusImage.gameObject);	
			}
		}
		APLabel.text = Data.AP + "";
		NameLabel.text = Localization.Get("data_event_name_" + id.ToString());
		BattleCountLabel.text = Localization.Get("battle") +" "+ Data.BattleCount;
	}

	/// <summary>
	/// An item bonus uses the BonusIcon of the item with the given id; other types go through
	/// GetBonusSpriteName. Any failure, such as an unknown type, is logged and sent to the server,
	/// leaving BonusImage's sprite unchanged while the caller still shows it.
	/// </summary>
	private void SetBonusImage(UISprite img, JSONClass data) {
		try {
			if (data ["type"].AsString == "item") {
				BonusImage.spriteName = GameManager.instance.ItemData.get (data ["id"].AsInt).BonusIcon;
			} else {
				BonusImage.spriteName = GetBonusSpriteName(data ["type"].AsString);
			}
		} catch(System.Exception ex) {
			Debug.LogException(ex);
			Utils.SendErrorToServer(ex.Message);
		}
	}

	private string GetBonusSpriteName(string type) {
		switch (type) {
		case "point": return "gem";
		case "money": return "zeny";
		case "pearl": return "pearl";
		case "karma": return "stardust";
		case "unit": return "icon_unit";
		}
		throw new System.Exception ("Cannot find bonusType: " + type);
	}

	public void RenderDamageContest(JSONNode data, bool complete) {
		// The id is parsed from the object's name, so the object must already be named with a
		// numeric id, or int.Parse throws.
		ID = int.Parse(gameObject.name);
		NameLabel.text = data["name"].AsString;
		DungeonType = PreparePanel.DungeonType.DAMAGE_CONTEST;
		BarData = new EventBarData(data);
		BattleCountLabel.text = Localization.Get("battle") +" "+ data["battle_count"].AsString;
		SetImage(IconManager.instance.Get(GameManager.instance.UnitData.get(data["boss_ref_id"].AsInt).CodeName, "unit"));
		SetAPColor(data["ap"].AsInt);
		if (complete) {
			Utils.Show(IconClear);
			Utils.Hide(IconNew);
			Utils.Hide(BonusImage.gameObject);
		} else {
			Utils.Hide(IconClear);
			Utils.Show(IconNew);
			if (data["bonus"] != null && data["bonus"]["type"] != null) {
				SetBonusImage(BonusImage, data["bonus"] as JSONClass);
				Utils.Show(BonusImage.gameObject);
			} else {
				Utils.Hide(BonusImage.gameObject);
			}
		}
	}

	public void SetDamageContestScore(JSONNode data) {
		Utils.Show(transform.FindChild("DamageContestContainer").gameObject);
		// A value of zero or below shows as a dash. Otherwise n0 formatting adds group separators,
		// so 12345 becomes 12,345 under an English culture.
		transform.FindChild("DamageContestContainer/Detail").GetComponent<UILabel>().text = Localization.Get("dmg_contest_quest_var_var", new object[2]{
			data["highest"].AsInt > 0 ? data["highest"].AsInt.ToString("n0") : "-", 
			data["total"].AsInt > 0 ? data["total"].AsInt.ToString("n0") : "-"
		});
	}

	public void RenderEventSP(JSONNode data, bool complete) {
		ID = int.Parse(gameObject.name);
		NameLabel.text = data["name"].AsString;
		DungeonType = PreparePanel.DungeonType.EVENT_SP;
		BarData = new EventBarData(data);
		BattleCountLabel.text = Localization.Get("battle") +" "+ data["battle_count"].AsString;
		SetImage(IconManager.instance.Get(GameManager.instance.UnitData.get(data["boss_ref_id"].AsInt).CodeName, "unit"));
		SetAPColor(data["ap"].AsInt);
		if (complete) {
			Utils.Show(IconClear);
			Utils.Hide(IconNew);
			Utils.Hide(BonusImage.gameObject);
		} else {
			Utils.Hide(IconClear);
			Utils.Show(IconNew);
			if (data["bonus"] != null && data["bonus"]["type"] != null) {
				SetBonusImage(BonusImage, data["bonus"] as JSONClass);
				Utils.Show(BonusImage.gameObject);
			} else {
				Utils.Hide(BonusImage.gameObject);
			}
		}
	}

	public void SetImage(Sprite img) {
		BossImage.sprite2D = img;
		// One depth below the clear icon, so that icon draws over the boss image.
		BossImage.depth = IconClear.GetComponent<UISprite>().depth - 1;
		BossImage.SetDimensions(120, 120);
	}

	public void SetAPColor(int NeedAP) {
		// Red only when the needed AP exceeds the player's maximum, for example a maximum of 50
		// against a need of 60; an exact match is not red.
		if (GameManager.instance.UserObj.Ap.Max < NeedAP ) {
			AP.color = Color.red;
			APLabel.color = Color.red;
		} else {
			AP.color = Utils.color(252, 209, 65);
			APLabel.color = Utils.color(252, 209, 65);
		}
		APLabel.text = NeedAP+"";
	}

	private void OnClick() {
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		Navigation.instance.GoTo();
		VortexPanel.instance.currentState = VortexPanel.VortexState.Prepare;
	    // The state is set to Prepare before the panel loads. The callback then saves the id for
	    // VortexQuestContainer.NPC and enters PreparePanel with the stored type and AP.
	    Loader.preparePanel(VortexPanel.instance.vortexQuestContainer.QuestScrollView.gameObject, () => {
            PlayerPrefs.SetString("event_enter_id", ID + "");
		    PreparePanel.instance.Enter(DungeonType, BarData.AP);
		    MenuBarController.instance.Hide(false);
		});
	}
}
