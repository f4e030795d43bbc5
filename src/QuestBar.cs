/*
 * Shows one quest in a quest list from its JSON row and the dungeon table: name, battle count, AP
 * cost, a clear or new status label, an optional first-time bonus icon and up to four drop slots.
 * RenderByDungeonID must run before SetDropCheckImage, because it stores the JSON and dungeon ID
 * that the drop icons read. Clicking the bar sets this quest as the current dungeon and opens the
 * prepare stage.
 */
using UnityEngine;
using SimpleJSON;

public class QuestBar : MonoBehaviour {
	public DungeonData Dungeon;
	public UI2DSprite Boss;
	public UISprite Status;
	public UISprite Bonus;
	public UILabel Name;
	public UILabel Battle;
	public UILabel AP;
	public Transform UnitDrop;

	private SimpleJSON.JSONClass Data;
	private int id;

	public void RenderByDungeonID(int ID, JSONClass data){
		Data = data;
		id = ID;
		Dungeon = GameManager.instance.DungeonData.get(ID);
		Name.text = data["quest_name"].AsString;
		Battle.text = "Battle " + data["battle_count"].AsString;
		AP.text = data["ap"].AsString;
		// StatusSpriteName reads Dungeon.ID, so the Dungeon assignment above has to come first.
		Status.spriteName = StatusSpriteName;
		//Start Bonus
		if(GameManager.instance.UserObj.Dungeon.BonusPicked.Contains(ID))
		{
			Utils.Hide(Bonus.gameObject);
		}
		else
		{
			Utils.Show(Bonus.gameObject);
			// The bonus field is compared as serialized text, so a bonus stored as the string
			// "null" counts as having no bonus.
			if(data["bonus"].ToString() == "\"null\"")
			{
				Utils.Hide(Bonus.gameObject);
			}
			else
			{
				Utils.Show(Bonus.gameObject);
				switch((string)data["bonus"]["type"])
				{
				case "point": case "gem":
					Bonus.spriteName = "gem_75x75";
					break;
				case "karma":
					Bonus.spriteName = "stardust_75x75";
					break;
				case "money":
					Bonus.spriteName = "zeny_75x75";
					break;
				case "skill":
					Bonus.spriteName = "skill_75x75";
					break;
				case "race":
					Bonus.spriteName = "race_75x75";
					break;
				case "item":
					Bonus.spriteName = "item_75x75";
					break;
				case "unit":
					// Units rarer than 3 get the premium icon: rarity 4 gives unit_ssr_75x75, and
					// rarity 3 or less gives unit_r_75x75.
					if(GameManager.instance.UnitData.get((string)data["bonus"]["id"]).Rarity > 3)
						Bonus.spriteName = "unit_ssr_75x75";
					else
						Bonus.spriteName = "unit_r_75x75";
					break;
				default:
					Debug.LogError("Unknown Quest Bonus Type:" + (string)data["bonus"]["type"]);
					break;
				}
			}
		}
		//End Bonus

		for(int i=0;i<4;i++){
			// Shows only as many of the four slots as there are drop entries. With two entries,
			// slots 0 and 1 are shown and slots 2 and 3 are hidden.
			if(i<data["drop_check"].AsArray.Count){
				Utils.Show(UnitDrop.GetChild(i).gameObject);
			} else{
				Utils.Hide(UnitDrop.GetChild(i).gameObject);
			}
		}
	}
	
	public void SetBossImage(Sprite img){
		Boss.sprite2D = img;
		// Puts the boss image one layer below the status label so the label stays on top; the size
		// is then fixed at 120 by 120.
		Boss.depth = Status.depth-1;
		Boss.SetDimensions(120, 120);
	}

	public void SetDropCheckImage(){
		for(int i=0;i<Data["drop_check"].AsArray.Count;i++){
			// Drop[i] lists the dungeons where drop slot i has already been recorded. Only those
			// slots get their real item or unit icon; the rest keep the prefab image.
			if(GameManager.instance.UserObj.Dungeon.Drop[i].Contains(id)){
				switch((string)Data["drop_check"][i]["type"].AsString){
				case "item":
					UnitDrop.GetChild(i).GetChild(0).GetComponent<UI2DSprite>().sprite2D 
						= IconManager.instance.Get(GameManager.instance.ItemData.get((string)Data["drop_check"][i]["id"]).Codename, "item");
					break;
				case "unit":
					UnitDrop.GetChild(i).GetChild(0).GetComponent<UI2DSprite>().sprite2D 
						= IconManager.instance.Get(GameManager.instance.UnitData.get((string)Data["drop_check"][i]["id"]).CodeName, "unit");
					break;
				// Entries that are neither items nor units leave the slot image unchanged.
				default:
					break;
				}
			}
		}
	}

	private string StatusSpriteName 
	{
		get{
			// Completed dungeons show the clear label and every other dungeon shows the new label.
			if(GameManager.instance.UserObj.Dungeon.Completes.Contains(Dungeon.ID)) {
				return "label_quest_clear";
			} else {
				return "label_quest_new";
			}
		}
	}

	void OnClick() {
		LoadingPanel.instance.ShowSmall();
		
		// Set current dungeon data.
		GameManager.instance.UserObj.CurrentDungeonID = Dungeon.ID;

		QuestPanel.instance.Show(QuestPanel.QuestStage.Prepare, delegate() {
			// This runs as a callback once the prepare stage is shown, entering it as a normal
			// quest with this dungeon's AP.
			PreparePanel.instance.Enter(PreparePanel.DungeonType.QUEST,Dungeon.AP);
		});
	}
}
