/*
 * Drives the skill level-up screen for either the selected unit or the character's current job.
 * LevelUpSkill or LevelUpSkillCharacter fills the before/after skill labels and then calls Render.
 * Render looks up cost and success rate by current skill level, lays out the required material
 * slots and enables the button only when zeny and materials suffice. Prepare moves the unit panel
 * into a prepare stage, and Commit or CommitCharacter sends the request and hands the response to
 * UnitFuse. BaseUnit is set only by LevelUpSkill, so on the unit path it must run before Render,
 * Prepare and Commit.
 */
using UnityEngine;
using System;

public class LevelUpSkillController : MonoBehaviour
{
    public UIButton UpSkillButton;
    public UILabel Cost;
    public UILabel Chance;
    public UILabel BeforeSkillNameLabel;
    public UILabel BeforeSkillLevelLabel;
    public UILabel BeforeSkillDescriptionLabel;
    public UILabel AfterSkillNameLabel;
    public UILabel AfterSkillLevelLabel;
    public UILabel AfterSkillDescriptionLabel;
    /// <summary>
    /// Each slot needs children named Image, BottomText, Overlay and Border. Render resets the
    /// first five slots and uses one slot per unit of required material, so the material counts
    /// must add up to no more than the array length.
    /// </summary>
    public Transform[] Materials;

    [HideInInspector]
    public Unit BaseUnit;
    private GameStruct Config;

    private void Awake()
    {
        // Cached once in Awake; holds the per-level cost and rate tables used by Render and
        // Prepare.
        Config = GameManager.instance.GameData;
    }

    private void Hide()
    {
        Utils.Hide(gameObject);
    }

    public void LevelUpSkill()
    {
        BaseUnit = GameManager.instance.UserObj.OUnit.Unit(UnitPanel.instance.UnitSelecting);
        BeforeSkillNameLabel.text = Localization.Get("skill_of_unit", BaseUnit.Name);
        BeforeSkillLevelLabel.text = BaseUnit.LabelSkillLevel;
        BeforeSkillDescriptionLabel.text = BaseUnit.Data.ActiveSkillDescription(BaseUnit.SkillLevel);

        AfterSkillNameLabel.text = Localization.Get("skill_of_unit", BaseUnit.Name);
        AfterSkillLevelLabel.text = BaseUnit.LabelSkillLevelNext;
        // The "after" preview asks for the description at SkillLevel + 1, so it shows the level
        // the upgrade would reach.
        AfterSkillDescriptionLabel.text = BaseUnit.Data.ActiveSkillDescription(BaseUnit.SkillLevel + 1);

        // false selects the unit tables and BaseUnit's materials inside Render.
        Render(false);
    }

    public void LevelUpSkillCharacter()
    {
        // The character path reads the current job each time and never touches BaseUnit.
        BeforeSkillNameLabel.text = Localization.Get("skill_of_unit", GameManager.instance.UserObj.Character.CurrentJob.Name);
        BeforeSkillLevelLabel.text = GameManager.instance.UserObj.Character.CurrentJob.LabelSkillLevel;
        BeforeSkillDescriptionLabel.text = GameManager.instance.UserObj.Character.CurrentJob.Data.ActiveSkillDescription(GameManager.instance.UserObj.Character.CurrentJob.SkillLevel);
        AfterSkillNameLabel.text = Localization.Get("skill_of_unit", GameManager.instance.UserObj.Character.CurrentJob.Name);
        AfterSkillLevelLabel.text = GameManager.instance.UserObj.Character.CurrentJob.LabelSkillLevelNext;
        AfterSkillDescriptionLabel.text = GameManager.instance.UserObj.Character.CurrentJob.Data.ActiveSkillDescription(GameManager.instance.UserObj.Character.CurrentJob.SkillLevel + 1);

        Render(true);
    }

    private void Render(bool isCharacter)
    {
        bool CanUpSkill = true;
        int baseCost = 0;
        int chance = 0;
        MaterialData[] baseMaterials = new MaterialData[] { };

        if (isCharacter)
        {
            Job job = GameManager.instance.UserObj.Character.CurrentJob;

            // Both tables are indexed by the current skill level. A job at level 3 reads entry 3
            // as the cost and rate of moving to level 4.
            baseCost = Config.Job.OLevelupSkillCost[job.SkillLevel];
            chance = Config.Job.OLevelupSkillRate[job.SkillLevel];
            baseMaterials = job.Data.UpSkill;
        }
        else
        {
            baseCost = Config.Unit.OLevelupSkillCost[BaseUnit.SkillLevel];
            chance = Config.Unit.OLevelupSkillRate[BaseUnit.SkillLevel];
            baseMaterials = BaseUnit.Data.UpskillMaterial;
        }

        // While this event ID is active, the cost is cut by 20% and rounded: 1250 becomes 1000,
        // and 333 becomes 266.4, which rounds to 266.
        if (GameManager.instance.GameData.Event.ThreeDayEventID == 3)
        {
            baseCost = Mathf.RoundToInt((float)baseCost * 0.8f);
        }

        Cost.text = Utils.NumberFormat(baseCost);
        // The shown chance is the rate times (1 + VIP bonus), capped at 100. A rate of 60 with a
        // 0.5 bonus shows 90%. The colour still comes from the unboosted 60, which gives yellow.
        ChanceSet(Localization.Get("chance") + " " + Utils.NumberFormat(Mathf.Min((float)chance * (1f + GameManager.instance.UserObj.VIPEffect("levelup_skill_chance")), 100f)) + "%", chance);

        // Compares the possibly discounted cost with the user's zeny. The error text replaces the
        // chance, and passing 0 turns it red.
        if (baseCost > GameManager.instance.UserObj.Money.Zeny)
        {
            CanUpSkill = false;
            ChanceSet(Localization.Get("error_not_enough_zeny"), 0);
        }

        // Hides every part of all five slots first, so any slot beyond the needed materials stays
        // empty.
        for (int i = 0; i < 5; i++)
        {
            Utils.Hide(Materials[i].FindChild("Image").gameObject);
            Utils.Hide(Materials[i].FindChild("BottomText").gameObject);
            Utils.Hide(Materials[i].FindChild("Overlay").gameObject);
            Utils.Hide(Materials[i].FindChild("Border").gameObject);
        }

        int count = 0;
        for (int i = 0; i < baseMaterials.Length; i++)
        {
            MaterialData data = baseMaterials[i];
            int haveCount = GameManager.instance.UserObj.OItem.CountByID(data.ID);
            // Each unit of a material gets its own slot. With Count 2 and one owned, slot j=0
            // passes (1-0=1), but j=1 fails (1-1=0), so it gets the overlay and red text and
            // blocks the upgrade.
            for (int j = 0; j < data.Count; j++)
            {
                Utils.Show(Materials[count].FindChild("Border").gameObject);
                Utils.Show(Materials[count].FindChild("BottomText").gameObject);
                UILabel BottomText = Materials[count].FindChild("BottomText").GetComponent<UILabel>();
                // Every slot of the same material shows the total owned, not a per-slot number.
                BottomText.text = Localization.Get("have") + " " + haveCount.ToString();
                if (haveCount - j < 1)
                {
                    Utils.Show(Materials[count].FindChild("Overlay").gameObject);
                    BottomText.color = Color.red;
                    CanUpSkill = false;
                    // Runs after the zeny check, so a material shortage overwrites the zeny
                    // message when both apply.
                    ChanceSet(Localization.Get("error_not_enough_material"), 0);
                }
                else
                {
                    Utils.Hide(Materials[count].FindChild("Overlay").gameObject);
                    BottomText.color = Color.white;
                }
                // Built only to resolve the item's Codename for the icon lookup.
                Item item = new Item(0, data.ID, data.Count);
                Utils.Show(Materials[count].FindChild("Image").gameObject);
                Materials[count].FindChild("Image").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(item.Codename, "item");
                count++;
            }
        }

        // Stays enabled only if no zeny or material check cleared CanUpSkill.
        UpSkillButton.isEnabled = CanUpSkill;
    }

    /// <summary>
    /// Sets the text and picks a colour from chance. Above 75 is green, above 67 yellow-green,
    /// above 50 yellow, above 33 orange, above 25 red-orange, and anything else red. For example,
    /// 70 gives (127,255,0), and error calls pass 0 to force red.
    /// </summary>
    private void ChanceSet(string sChance, int chance)
    {
        Chance.text = sChance;
        if (chance > 75)
        {
            Chance.color = Utils.color(0, 255, 0);
        }
        else if (chance > 67)
        {
            Chance.color = Utils.color(127, 255, 0);
        }
        else if (chance > 50)
        {
            Chance.color = Utils.color(255, 255, 0);
        }
        else if (chance > 33)
        {
            Chance.color = Utils.color(255, 171, 0);
        }
        else if (chance > 25)
        {
            Chance.color = Utils.color(255, 85, 0);
        }
        else
        {
            Chance.color = Utils.color(255, 0, 0);
        }
    }

    public void DisableUnit()
    {
        // Clears the warning on every unit icon, then flags units that cannot have their skill
        // levelled.
        GameObject[] ObjList = UnitPanel.instance.UnitController.UnitIcon;

        for (int i = 0; i < ObjList.Length; i++)
        {
            UnitIcon icon = ObjList[i].GetComponent<UnitIcon>();
            icon.unsetWarning();

            if (GameManager.instance.UserObj.OUnit.Unit(icon.StorageID).Data.Type == GlobalEnum.UnitType.Material)
            {
                icon.setWarning("warning_material_unit");
                // The continue gives a material unit only the material warning, never the
                // max-level one as well.
                continue;
            }

            if (GameManager.instance.UserObj.OUnit.Unit(icon.StorageID).SkillLevel >= icon.Data.SkillLevelMax)
            {
                icon.setWarning("warning_skill_level_max");
            }
        }

        // Expects the grid's first child to be the character icon. It is flagged when the current
        // job's skill level has reached its maximum.
        CharacterIcon characterIcon = UnitPanel.instance.UnitController.UnitGrid.GetChild(0).GetComponent<CharacterIcon>();
        characterIcon.UnSetWarning();
        if (GameManager.instance.UserObj.Character.CurrentJob.SkillLevel >= GameManager.instance.UserObj.Character.CurrentJob.Data.SkillLevelMax)
        {
            characterIcon.SetWarning("warning_skill_level_max");
        }
    }

    public void Prepare()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        // This panel and the navigation are hidden before the zeny check, whichever branch
        // follows.
        Hide();
        Navigation.instance.Hide();

        if (UnitPanel.instance.currentState == UnitPanel.UnitStage.CHARACTER_LEVELUP_SKILL)
        {
            // Compares zeny with the job table cost at the current level. The message box is
            // shown, but this branch still goes on to the prepare stage.
            if (GameManager.instance.UserObj.Money.Zeny < Config.Job.OLevelupSkillCost[GameManager.instance.UserObj.Character.CurrentJob.SkillLevel])
            {
                MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_zeny"));
            }
            UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_LEVELUP_SKILL_PREPARE);
            UnitPanel.instance.UnitFuse.PrepareLevelUpSkillCharacter();
        }
        else
        {
            // On the unit path, too little zeny shows a message and returns before any stage
            // change.
            if (GameManager.instance.UserObj.Money.Zeny < Config.Unit.OLevelupSkillCost[BaseUnit.SkillLevel])
            {
                MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_zeny"));
                return;
            }

            UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_LEVELUP_SKILL_PREPARE);
            UnitPanel.instance.UnitFuse.PrepareLevelUpSkillUnit();
        }
    }

    public void Commit()
    {
        RequestHelper.sendRequest(ConfigUrl.UnitUpSkill(BaseUnit.StorageID),
            (data) =>
            {
                SendRequestUnitUpSkillCompleted(data);
                // Analytics
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    GoogleAnalyticsV4.instance.LogScreen("LevelupSkillUnit");
            });
        // Called once sendRequest returns. ResultData is filled whenever the callback runs.
        UnitPanel.instance.UnitFuse.UpSkillResult();
    }

    public void CommitCharacter()
    {
        RequestHelper.sendRequest(ConfigUrl.CharacterUpSkill,
            (data) =>
            {
                SendRequestUnitUpSkillCompleted(data);
                // Analytics
                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    GoogleAnalyticsV4.instance.LogScreen("LevelupSkillCharacter");
            });
        UnitPanel.instance.UnitFuse.UpSkillResultCharacter();
    }

    private void SendRequestUnitUpSkillCompleted(SimpleJSON.JSONNode data)
    {
        // Both commit paths store their response here for UnitFuse to read.
        UnitPanel.instance.UnitFuse.ResultData = data;
    }
}
