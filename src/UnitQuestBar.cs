/*
 * Fills a single unit quest bar with the unit's name, AP cost, battle count, rarity stars, tier
 * markers and bonus icon, all taken from the rarity-based baseline in game data and the player's
 * progress on that unit. A click stores the unit id in PlayerPrefs and opens the prepare panel
 * with the AP shown on the bar.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GlobalEnum;

public class UnitQuestBar : MonoBehaviour {
	

	#region Public Reference#

	public UILabel NameLabel;
	public UILabel APLabel;
	public UILabel BattleCountLabel;
	public UISprite BonusImage;
    public UISprite Star;
    public Transform Tier;
	public UI2DSprite BossImage;
    public GameObject NewQuestLogo;
	
	#endregion

	#region Private Reference#

	private string UnitID;

    private static Dictionary<string, int> avl;

	#endregion
	
	#region Draw#
	public void RenderByUnitID(string id, bool isNew){
		UnitID = id;
		var unit = GameManager.instance.UnitData.get(id);
        var baseline = GameManager.instance.GameData.Unit.UnitQuest[unit.Rarity.ToString()];
        NameLabel.text = unit.Name;
        APLabel.text = baseline.AP.ToString();
        BattleCountLabel.text = "Battle " + baseline.Battle.ToString();
        NewQuestLogo.SetActive(isNew);
        
        SetStar(unit.Rarity);
        // Tier children are named by number. For example, with a baseline tier of 3 and a current
        // tier of 1, children "1" to "3" are shown, only "1" shows Done, and "4" is hidden.
        foreach (Transform t in Tier)
        {
            if (int.Parse(t.gameObject.name) > baseline.Tier)
            {
                Utils.Hide(t.gameObject);
            }
            else
            {
                Utils.Show(t.gameObject);
                if (int.Parse(t.gameObject.name) > GameManager.instance.UserObj.OUnit.Quests[id].CurrentTier)
                {
                    Utils.Hide(t.FindChild("Done").gameObject);
                }
                else
                {
                    Utils.Show(t.FindChild("Done").gameObject);
                }
            }
        }

        // The bonus icon reflects the reward of the quest step at the player's current index for
        // this unit.
        var Reward = unit.Quest[GameManager.instance.UserObj.OUnit.Quests[id].Current].Reward;

        switch ((string)Reward["type"])
        {
            case "point":
            case "gem":
                BonusImage.spriteName = "gem_75x75";
                break;
            case "karma":
                BonusImage.spriteName = "stardust_75x75";
                break;
            case "money":
                BonusImage.spriteName = "zeny_75x75";
                break;
            case "skill":
                BonusImage.spriteName = "skill_75x75";
                break;
            case "race":
                BonusImage.spriteName = "race_75x75";
                break;
            case "item":
                BonusImage.spriteName = "item_75x75";
                break;
            case "unit":
                // A unit reward with rarity above 3 gets the SSR icon, so rarity 4 gives
                // "unit_ssr_75x75" and rarity 3 gives "unit_r_75x75".
                BonusImage.spriteName = GameManager.instance.UnitData.get((string)Reward["id"]).Rarity > 3 ? "unit_ssr_75x75" : "unit_r_75x75";
                break;
            case "enhance_equip":
                BonusImage.spriteName = "enhance_75x75";
                break;
            case "secret_shop":
                BonusImage.spriteName = "secretshop_75x75";
                break;
            // The labels, stars and tiers have already been set by the time an unknown type
            // throws.
            default:
                throw new UnityException("Unknown Bonus Type:" + (string)unit.Quest[GameManager.instance.UserObj.OUnit.Quests[id].Current].Reward["type"]);
        }
	}

	public void SetBossImage(Sprite img){
		BossImage.sprite2D = img;
        // Placing the boss image one depth below the new-quest logo makes the logo draw over it.
        BossImage.depth = NewQuestLogo.GetComponent<UISprite>().depth - 1;
	}

    public void SetStar(int count)
    {
        Star.gameObject.SetActive(true);
        // The sprite name comes from the count, so rarity 3 gives "star_3".
        Star.spriteName = "star_" + count.ToString();
    }

	#endregion

	#region Action#
	
	void OnClick(){
		SoundManager.SFX.Play (SoundManager.SFX.Menu);

		PlayerPrefs.SetString("unit_quest_id", UnitID);
        VortexPanel.instance.currentState = VortexPanel.VortexState.Prepare;
        Loader.preparePanel(VortexPanel.instance.vortexQuestContainer.QuestScrollView.gameObject, delegate {
            // The AP cost is parsed back from the label, which RenderByUnitID filled with the
            // baseline AP as a plain number.
            PreparePanel.instance.Enter(PreparePanel.DungeonType.UNIT_QUEST, int.Parse(APLabel.text));
            MenuBarController.instance.Hide(false);
        });
	}
	
	#endregion
}
