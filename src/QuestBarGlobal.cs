/*
 * Fills one row of a quest list and starts the matching quest when the row is clicked. One of four
 * render methods fills the row from a dungeon entry, a unit quest, a vortex event, or a special or
 * damage-contest event. Each render method also sets CurrentState, which tells OnClick which
 * prepare flow to open. Shared helpers set the AP colour, the status label, the bonus icon and the
 * condition labels. SetCondition also decides the CurrentRestrict value that OnClick passes on.
 * QuestController calls RenderByDungeonID first and then SetBossImage, SetDropCheckImage and
 * SetSpecialBarBackground, because SetDropCheckImage reads the Data and QuestID that the render
 * stored.
 */
using UnityEngine;
using SimpleJSON;

public class QuestBarGlobal:MonoBehaviour {
	public DungeonData Dungeon;
	public UI2DSprite Boss;
	public UISprite StatusImage;
	public UISprite BonusImage;
	public UISprite SpecialBg;
	public UILabel NameLabel;
	public UILabel BattleCountLabel;
	public UILabel DetailLabel;
	public UILabel APLabel;
	public UILabel APText;
	public Transform UnitDrop;
	public UISprite Star;
	public Transform Tier;
	public GameObject ConditionContainer;
	public UIScrollView[] ConditionSv;
	public UILabel[] ConditionLabel;
	/// <summary>
	/// Only RenderByDungeonID sets this, and SetDropCheckImage reads it, so that method works only
	/// on rows filled from a dungeon.
	/// </summary>
	private JSONClass Data;
	private int QuestID;
	private string UnitID;
	public EventBarData BarData;
	
	/// <summary>
	/// Only the event render methods set this, and only the VORTEX branch of OnClick reads it.
	/// </summary>
	PreparePanel.DungeonType DungeonType;

    public QuestBarGlobal.State CurrentState = QuestBarGlobal.State.QUEST;
	public JSONClass CurrentRestrict;
	/// <summary>
	/// The data argument is one dungeon entry, which must hold quest_name, battle_count, ap, bonus,
	/// drop_check and restrict.
	/// </summary>
	public void RenderByDungeonID(int ID,JSONClass data){
		CurrentState = QuestBarGlobal.State.QUEST;
		Data = data;
		QuestID = ID;
		this.Dungeon = GameManager.instance.DungeonData.get(ID);
		NameLabel.text = data["quest_name"].AsString;
		BattleCountLabel.text = "Battle " + data ["battle_count"].AsString;
		SetAPColor(data ["ap"].AsInt);
		// The row shows the clear label when the user's completed list holds this dungeon.
		// Otherwise it shows the new label.
		SetStatusIcon(true,GameManager.instance.UserObj.Dungeon.get().Completes.Contains(Dungeon.ID));
		
		// Once the bonus has been picked for this dungeon, the bonus icon stays hidden whatever
		// the data holds.
		if (GameManager.instance.UserObj.Dungeon.get().BonusPicked.Contains(ID))
		{
			Utils.Hide(BonusImage.gameObject);
		}
		else
		{
			Utils.Show(BonusImage.gameObject);
			// The bonus is treated as absent when its node serializes to the quoted text null. Any
			// other value is passed to SetBonus.
			if (data ["bonus"].ToString() == "\"null\"") {
				Utils.Hide(BonusImage.gameObject);
			} else {
				Utils.Show (BonusImage.gameObject);
				SetBonus(data ["bonus"]);
			}
		}

		Utils.Show(UnitDrop.gameObject);
		// UnitDrop must have at least four children. The first N are shown, where N is the
		// drop_check count, so two drops show children 0 and 1 and hide 2 and 3. Their icons are
		// set later by SetDropCheckImage.
		for(int i=0;i<4;i++){
			if(i<data["drop_check"].AsArray.Count){
				Utils.Show(UnitDrop.GetChild(i).gameObject);
			}else{
				Utils.Hide(UnitDrop.GetChild(i).gameObject);
			}
		}
		
		SetCondition(data["restrict"]);
	}
	public void RenderByUnitID(string id,bool isNew){
		CurrentState = QuestBarGlobal.State.UNITQUEST;
		this.UnitID = id;
		UnitData unit_data = GameManager.instance.UnitData.get(id);
		// The quest config is looked up by the unit's rarity written as a string, so every unit of
		// the same rarity gets the same AP, battle count and tier count.
		ConfigUnitQuest quest_data = GameManager.instance.GameData.Unit.UnitQuest[unit_data.Rarity.ToString()];

		NameLabel.text = unit_data.Name;
		SetAPColor(quest_data.AP);
		BattleCountLabel.text = "Battle " + quest_data.Battle.ToString();
		
		SetStatusIcon(isNew);
		
		Utils.Show(Tier.gameObject);
		SetStar(unit_data.Rarity);
		// The Tier children must have integer names. For example, with a quest Tier of 3 and a
		// CurrentTier of 1, children "1" to "3" are shown and "4" and above are hidden. Among the
		// shown children, only "1" shows its Done marker.
		foreach (Transform tier in Tier) 
		{			
			if(int.Parse(tier.gameObject.name)>quest_data.Tier){
				Utils.Hide(tier.gameObject);
			}else{
				Utils.Show(tier.gameObject);
				if(int.Parse(tier.gameObject.name)>GameManager.instance.UserObj.OUnit.Quests[id].CurrentTier){
					Utils.Hide(tier.FindChild("Done").gameObject);
				}else{
					Utils.Show(tier.FindChild("Done").gameObject);
				}
			}
		}
		
		// The bonus icon comes from the reward of the unit quest step that the user is currently
		// on.
		SetBonus(unit_data.Quest[GameManager.instance.UserObj.OUnit.Quests[id].Current].Reward);
		JSONClass restrict = GameManager.instance.GameData.Unit.GetUnitQuestRestrict(UnitID);
		SetCondition(restrict);
	}

	public void RenderByEventID(int id, EventBarData Data)
	{
        CurrentState = QuestBarGlobal.State.VORTEX;
		QuestID = id;
		BarData = Data;
		DungeonType = PreparePanel.DungeonType.EVENT;

		// Completion is checked against the vortex container's complete list by the id as a
		// string. A cleared event shows the clear label and no bonus.
		if(VortexPanel.instance.vortexContainer.Data["complete"].AsArray.Contain(id.ToString()))
		{
			SetStatusIcon(false,true);
			Utils.Hide(this.BonusImage.gameObject);
		}
		else
		{
			SetStatusIcon(true);
			if(Data.Bonus != null && Data.Bonus["type"] != null)
			{
				SetBonus(Data.Bonus);
				Utils.Show(this.BonusImage.gameObject);
			}
			else
			{
				Utils.Hide(this.BonusImage.gameObject);
			}
		}
		
		SetAPColor(Data.AP);
		this.NameLabel.text = Localization.Get("data_event_name_" + id.ToString());
		this.BattleCountLabel.text = Localization.Get("battle") + " " + Data.BattleCount;
		this.SetCondition(Data.Restrict);
	}

	public void RenderEventSP(JSONNode data, bool complete)
	{
        CurrentState = QuestBarGlobal.State.VORTEX;
		
		// The row's GameObject must already be named with the integer quest id, or int.Parse
		// throws. The same rule holds in RenderDamageContest.
		QuestID = int.Parse (gameObject.name);
		
		this.NameLabel.text = data["name"].AsString;
		DungeonType = PreparePanel.DungeonType.EVENT_SP;
		// A new EventBarData is built from the same node, so OnClick can read the AP from
		// BarData.AP, as it does for RenderByEventID rows.
		this.BarData = new EventBarData(data);
		this.BattleCountLabel.text = Localization.Get("battle") + " " + data["battle_count"].AsString;
		this.SetBossImage(IconManager.instance.Get(GameManager.instance.UnitData.get(data["boss_ref_id"].AsInt).CodeName,"unit"));
		this.SetAPColor(data["ap"].AsInt);

        
		if(complete)
		{
			SetStatusIcon(false,true);
			Utils.Hide(BonusImage.gameObject);
		}		
		else
		{
			SetStatusIcon(true);
			
			if(data["bonus"] != null && data["bonus"]["type"] != null)
			{
				SetBonus(data["bonus"]);
				Utils.Show(BonusImage.gameObject);
			}
			else
			{
				Utils.Hide(BonusImage.gameObject);
			}
		}
		
		SetCondition(data["restrict"]);
	}

	/// <summary>
	/// This matches RenderEventSP step for step. It differs only in the DungeonType it stores,
	/// which OnClick passes to PreparePanel.Enter.
	/// </summary>
	public void RenderDamageContest(JSONNode data, bool complete)
	{		
        CurrentState = QuestBarGlobal.State.VORTEX;
		
		QuestID = int.Parse (gameObject.name);
		
		this.NameLabel.text = data["name"].AsString;
		DungeonType = PreparePanel.DungeonType.DAMAGE_CONTEST;
		this.BarData = new EventBarData(data);
		this.BattleCountLabel.text = Localization.Get("battle") + " " + data["battle_count"].AsString;
		this.SetBossImage(IconManager.instance.Get(GameManager.instance.UnitData.get(data["boss_ref_id"].AsInt).CodeName,"unit"));
		this.SetAPColor(data["ap"].AsInt);
		
		if(complete)
		{
			SetStatusIcon(false,true);
			Utils.Hide(BonusImage.gameObject);
		}		
		else
		{
			SetStatusIcon(true);
			
			if(data["bonus"] != null && data["bonus"]["type"] != null)
			{
				SetBonus(data["bonus"]);
				Utils.Show(BonusImage.gameObject);
			}
			else
			{
				Utils.Hide(BonusImage.gameObject);
			}
		}
		
		SetCondition(data["restrict"]);		
	}

	public void SetBossImage(Sprite img){
		Boss.sprite2D = img;
		// Drawing the boss one depth below the status image keeps the new or clear label on top of
		// the portrait.
		Boss.depth = StatusImage.depth - 1;
		Boss.SetDimensions(120, 120);
	}
	public void SetStar(int count){
		Utils.Show(Star.gameObject);
		Star.spriteName = "star_"+count.ToString();
	}
	
	/// <summary>
	/// This maps the bonus type to an icon sprite. An unrecognised type logs an error and leaves
	/// the sprite as it was.
	/// </summary>
	public void SetBonus(JSONNode data)
	{
		switch((string)data["type"])
		{
			case "point":
			case "gem":
				this.BonusImage.spriteName = "gem";
				break;
			case "karma":
				this.BonusImage.spriteName = "stardust";
				break;
			case "money":
				this.BonusImage.spriteName = "zeny";
				break;
			case "honor_point":
				this.BonusImage.spriteName = "honor_pts";
				break;
			case "pearl":
				this.BonusImage.spriteName = "pearl";
				break;
			case "arena_coin":
				this.BonusImage.spriteName = "arena_coin";
				break;
			case "skill":
				this.BonusImage.spriteName = "skill_75x75";
				break;
			case "race":
				this.BonusImage.spriteName = "race_75x75";
				break;
			case "item":
			// A positive item id uses that item's own bonus icon. An id of zero or less falls back
			// to the generic item sprite.
			if(data["id"].AsInt > 0)
			{
				this.BonusImage.spriteName = GameManager.instance.ItemData.get(data["id"].AsInt).BonusIcon;
			}
			else
			{
				this.BonusImage.spriteName = "item_75x75";
			}
			break;
			case "unit":
				// Units with a rarity above 3 get the SSR icon. A rarity of 3 or less gets the R
				// icon.
				if(GameManager.instance.UnitData.get((string)data["id"]).Rarity > 3)
				{
					this.BonusImage.spriteName = "unit_ssr_75x75";
				}
				else
				{
					this.BonusImage.spriteName = "unit_r_75x75";
				}
				break;
			case "enhancer":
				this.BonusImage.spriteName = "unit_enhancer_75x75";
				break;
			case "enhance_equip":
				this.BonusImage.spriteName = "enhance_75x75";
				break;
			case "secret_shop":
				this.BonusImage.spriteName = "secretshop_75x75";
				break;
			default:
				Debug.LogError("Unknown " + CurrentState.ToString() + " Bonus Type:" + (string)data["type"]);
				break;
		}		
	}
	public void SetDropCheckImage(){	

		Dungeon dungeon_data = GameManager.instance.UserObj.Dungeon.get();

		// This walks the drop_check list by index and pairs entry i with the user's Drop[i] list.
		// The icon is replaced only when that list holds this quest's id. Other entries keep the
		// sprite they already had.
		for(int i=0;i<this.Data["drop_check"].AsArray.Count;i++){
			if(dungeon_data.Drop[i] != null &&  dungeon_data.Drop[i].Contains(this.QuestID)){
				switch(this.Data["drop_check"][i]["type"].AsString){
					case "item":
						this.UnitDrop.GetChild(i).GetChild(0).GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get((string)this.Data["drop_check"][i]["id"]).Codename,"item");
						break;
					case "unit":
						this.UnitDrop.GetChild(i).GetChild(0).GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(GameManager.instance.UnitData.get((string)this.Data["drop_check"][i]["id"]).CodeName,"unit");
						break;
				}
			}
		}

	}

	void SetStatusIcon (bool isNew) {
		SetStatusIcon (isNew, false);
	}

	/// <summary>
	/// The clear label takes precedence, so passing isNew true with isClear true still shows the
	/// clear label.
	/// </summary>
	void SetStatusIcon (bool isNew, bool isClear) {
		if(isClear) {
			StatusImage.spriteName = "label_quest_clear";
			Utils.Show(StatusImage.gameObject);
		}
		else if(isNew) {
			StatusImage.spriteName = "label_quest_new";
			Utils.Show(StatusImage.gameObject);
		}
		else {
			Utils.Hide(StatusImage.gameObject);
		}
	}
	public void SetAPColor(int NeedAP)
	{
		
		// The colour is judged against the player's maximum AP, not the current AP. With a Max of
		// 50, a cost of 60 turns red, while a cost of 50 stays gold at 252, 209, 65.
		if(GameManager.instance.UserObj.Ap.Max < NeedAP)
		{
			APLabel.color = Color.red;
			APText.color = Color.red;
		}
		else
		{
			APLabel.color = Utils.color(252,209,65);
			APText.color = Utils.color(252,209,65);
		}
		
		// The label keeps the bare number because the UNITQUEST branch of OnClick parses it back
		// with int.Parse.
		APLabel.text = NeedAP.ToString();
	}

	public void SetDamageContestScore(JSONNode data)
	{
		Utils.Show(DetailLabel.gameObject);
		// A highest or total of zero or less shows as a dash. Other values use the n0 format with
		// group separators and no decimals, so 1234567 reads 1,234,567.
		DetailLabel.text = Localization.Get("dmg_contest_quest_var_var", new object[]{data["highest"].AsInt > 0 ? data["highest"].AsInt.ToString("n0"):"-", data["total"].AsInt > 0 ? data["total"].AsInt.ToString("n0"):"-"});
	}

	public void SetSpecialBarBackground(string spriteName) 
	{
		// A non-empty name shows the special background. An empty name only clears the sprite name
		// and leaves the object's visibility as it was.
		if (spriteName != string.Empty) {
			Utils.Show (SpecialBg.gameObject);
		}
		SpecialBg.spriteName = spriteName;
	}

	public enum State : int
	{
		QUEST = 0,		
		UNITQUEST=1,
		VORTEX = 2
	}

	/// <summary>
	/// This fills at most three condition labels, so ConditionLabel needs at least three entries.
	/// Keys under rule come first, then keys under battle_rule. For example, a rule limit_element
	/// of fire and water plus a battle_rule not_ko gives two labels, and the third is set to a
	/// single space.
	/// </summary>
	public void SetCondition(JSONNode data)
	{
		CurrentRestrict = null;
		if (Utils.IsSetJSONObject (data)) {
			if(
					(Utils.IsSetJSONObject(data["rule"])) 
					|| 
					Utils.IsSetJSONObject(data["battle_rule"])
			){
				// The bar's own sprite and the container switch only when the container's
				// visibility has to change. Rows that already show conditions just have their
				// labels rewritten.
				if (!ConditionContainer.activeSelf) {
					UISprite sprite = base.gameObject.GetComponent<UISprite>();
					sprite.spriteName = "quest_select_bg_condition";
					sprite.MakePixelPerfect();
					Utils.Show (ConditionContainer);
				}
				
				int offset=0;
				
				if(Utils.IsSetJSONObject(data) &&Utils.IsSetJSONObject(data["rule"])){
					// CurrentRestrict is assigned only when a rule object exists. Otherwise it
					// stays null, so OnClick passes no restriction on.
					CurrentRestrict = data.AsObject;
					if(offset < data["rule"].AsObject.Count)
					{
						foreach (string each in data["rule"].AsObject.Keys)
						{				
							
							
							
							if(offset >= 3) //更多 # 無法顯示
							{
								break;
							}
							
							
							string detail = string.Empty;
							
							switch (each){
								case "limit_element":	
									if(Utils.IsSetJSONArray(data["rule"]["limit_element"]))
									{
										JSONArray limit_element = data["rule"]["limit_element"].AsArray;
										for(int i=0;i<limit_element.Count;i++){									
											// Each entry is prefixed with whatever
											// Utils.AddOrSeperator returns for the current text
											// length and for whether this is the last entry.
											detail += Utils.AddOrSeperator (detail.Length, i==limit_element.Count-1) + Localization.Get((string) limit_element[i]);
										}
									}
									break;
								case "limit_job":	
									if(Utils.IsSetJSONArray(data["rule"]["limit_job"]))
									{
										JSONArray limit_job = data["rule"]["limit_job"].AsArray;
										for(int i=0;i<limit_job.Count;i++){
											detail +=  Utils.AddOrSeperator (detail.Length, i==limit_job.Count-1) + GameManager.instance.JobData.GetJobName((string) limit_job[i]);
										}
									}
									break;
								case "limit_rarity":															
									// A rarity or cost that is missing, zero or negative leaves
									// the detail empty, but the label is still written.
									if(data["rule"]["limit_rarity"] != null && data["rule"]["limit_rarity"].AsInt>0){	
										detail = data["rule"]["limit_rarity"].AsInt.ToString();
									}
									break;
								case "limit_sex":
									if(Utils.IsSetJSONArray(data["rule"]["limit_sex"])){		
										JSONArray limit_sex = data["rule"]["limit_sex"].AsArray;
										for(int i=0;i<limit_sex.Count;i++){
											detail +=  Utils.AddOrSeperator (detail.Length, i==limit_sex.Count-1) + Localization.Get("gender_" + GlobalEnum.GenderExtensions.ParseString((string)limit_sex[i]));									
										}										
									}
									break;
								case "limit_cost":										
									if(data["rule"]["limit_cost"] != null && data["rule"]["limit_cost"].AsInt>0){	
										detail = data["rule"]["limit_cost"].AsInt.ToString();
									}
									break;								
								default:	
									// An unknown rule key still takes a label slot, with an empty
									// detail.
									Debug.LogError("Unknown Restrict type:" + each);
									break;
							}
							ConditionLabel[offset].text =  " " + Localization.Get("restrict_" + each, new object[]{detail}) + " ";
							offset++;
						}
					}				
				}
				
				if(Utils.IsSetJSONObject(data["battle_rule"])){					
					foreach (string each in data["battle_rule"].AsObject.Keys){
						if(offset >= 3) //更多 # 無法顯示
						{
							break;
						}
						// Battle-rule keys other than not_revive and not_ko are skipped and take
						// no slot.
						switch(each){
							case "not_revive":									
								ConditionLabel[offset].text =  " " + Localization.Get("restrict_" + each) + " ";
								offset++;
								break;
							case "not_ko":
								ConditionLabel[offset].text =  " " + Localization.Get("restrict_" + each) + " ";
								offset++;
								break;
						}			
											
					}					
				}
				
				// Any slots left over are blanked, so text from a previous render does not linger.
				for(;offset<3;offset++)
				{					
					ConditionLabel[offset].text = " ";
				}							
			}else{
				if (ConditionContainer.activeSelf) {																
					UISprite sprite = base.gameObject.GetComponent<UISprite>();
					sprite.spriteName = "quest_select_bg";
					sprite.MakePixelPerfect();
					Utils.Hide (ConditionContainer);				
					foreach (UILabel label in ConditionLabel) {
						label.text = string.Empty;
					}

				}			
			}
		} else {
			if (ConditionContainer.activeSelf) {																
				UISprite sprite = base.gameObject.GetComponent<UISprite>();
				sprite.spriteName = "quest_select_bg";
				sprite.MakePixelPerfect();
				Utils.Hide (ConditionContainer);
				foreach (UILabel label in ConditionLabel) {
					label.text = string.Empty;
				}
			}
		}

		// The scroll views are reset on every path, including when the condition container is
		// hidden.
		foreach (UIScrollView sv in ConditionSv) {
			sv.ResetPosition();
		}
	}

    /// <summary>
    /// The bar does not handle the click itself. It hands off to the panel flow chosen by
    /// CurrentState, and each flow passes CurrentRestrict to PreparePanel.Enter.
    /// </summary>
    private void OnClick()
    {
        switch (CurrentState)
        {
            case QuestBarGlobal.State.QUEST:
				LoadingPanel.instance.ShowSmall();
                GameManager.instance.UserObj.CurrentDungeonID = Dungeon.ID;
                // The quest panel is hidden, and the prepare panel entered with the dungeon's AP,
                // only once Show reaches the Prepare stage and runs this callback.
                QuestPanel.instance.Show(QuestPanel.QuestStage.Prepare, () =>
                {
                    QuestPanel.instance.Hide(false);
                    PreparePanel.instance.Enter(PreparePanel.DungeonType.QUEST, Dungeon.AP,CurrentRestrict);
                });
                break;

            case QuestBarGlobal.State.UNITQUEST:
                SoundManager.SFX.Play(SoundManager.SFX.Menu);
                // The unit id is handed on through PlayerPrefs under unit_quest_id before the
                // prepare panel loads.
                PlayerPrefs.SetString("unit_quest_id", UnitID);
                VortexPanel.instance.currentState = VortexPanel.VortexState.Prepare;
                Loader.preparePanel(VortexPanel.instance.vortexQuestContainer.QuestScrollView.gameObject, () =>
                {
                    VortexPanel.instance.Hide(false);
                    PreparePanel.instance.Enter(PreparePanel.DungeonType.UNIT_QUEST, int.Parse(APLabel.text),CurrentRestrict);
                    MenuBarController.instance.Hide(false);
                });
                break;

            case QuestBarGlobal.State.VORTEX:
                SoundManager.SFX.Play(SoundManager.SFX.Menu);
                Navigation.instance.GoTo();
                VortexPanel.instance.currentState = VortexPanel.VortexState.Prepare;
                Loader.preparePanel(VortexPanel.instance.vortexQuestContainer.QuestScrollView.gameObject, () =>
                {
                    VortexPanel.instance.Hide(false);
                    // The event id is written to PlayerPrefs only inside the load callback, just
                    // before PreparePanel.Enter runs.
                    PlayerPrefs.SetString("event_enter_id", QuestID.ToString());
                    PreparePanel.instance.Enter(this.DungeonType, this.BarData.AP,CurrentRestrict);
                    MenuBarController.instance.Hide(false);
                });
                break;
        }
    }
}
