/*
 * Fills a character info view from either the player's own character or a friend's avatar. It
 * writes job, gender buttons, race, portrait, rarity stars, leader/passive skill text, equipment
 * icons and stats into the wired widgets. Both SetInfo paths share the same helpers. The player
 * path reads equipment through the user's item storage, while the friend path looks up item
 * definitions by item ID and takes enhance levels from the avatar. The two bottom skill texts are
 * kept in fields so ButtonNextSkill can swap them without new data. Gender buttons call the server
 * and, on success, reload job text and portrait.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System;

public class CharacterInfoController : MonoBehaviour
{
    public UIGrid RarityGrid;
    public UISprite RaceElement;
    public UILabel EnhanceLabel;
    public UILabel JobName;
    public UILabel JobLevel;
    public UILabel JobExp;
    public UILabel RaceName;
    public UILabel HP;
    public UILabel ATK;
    public UILabel DEF;
    public UILabel REC;
    public UIScrollView JobSkillScrollView;
    public UILabel JobSkillDescription;
    public UIScrollView BottomSkillScrollView;
    public UILabel BottomSkillDescription;
    public UISprite BottomSKillHeader;
    public UILabel NextBottomSkill;
    public UILabel JobSkillLevel;
    public UIProgressBar JobExpBar;
    public UIButton ButtonMale;
    public UIButton ButtonFemale;
    public ImageHelper Image;
    public UI2DSprite Weapon;
    public UI2DSprite Armor;
    public UILabel WeaponEnhanceLabel;
    public UILabel ArmorEnhanceLabel;
    public UI2DSprite Pet;
    public GameObject jobRaceSelectButton;
    public GameObject CharacterWeaponCursor;
    public GameObject ChangeRaceButtonCursor;
    /// <summary>
    /// These flags are set once a tutorial cursor has been shown, so every later SetInfo call hides
    /// that cursor instead of showing it again.
    /// </summary>
    bool CharacterWeaponCursorIsShown = false;
    bool ChangeRaceButtonCursorIsShown = false;

    private enum BottomSkill
    {
        Leader,
        Passive
    };

    /// <summary>
    /// This selects which stored bottom skill text is displayed; each SetInfo call resets it to
    /// Leader.
    /// </summary>
    BottomSkill ShowingBottomSkill;
    /// <summary>
    /// These hold the last non-empty descriptions passed to SetBottomSkill, so a redraw with null
    /// arguments can show them again.
    /// </summary>
    string mLeaderSkillDescription;
    string mPassiveSkillDescription;

    public void SetInfo()
    {
        // The callback is a no-op, so callers that don't need to know when the portrait has loaded
        // can skip it.
        SetInfo(() => { });
    }

    /// <summary>
    /// This is the player path. The callback is passed to SetImage and runs once the portrait load
    /// finishes; rarity stars may still be building at that point.
    /// </summary>
    public void SetInfo(Action callback)
    {
        // This is reset before SetBottomSkill runs, so a refreshed view always opens on the leader
        // skill.
        ShowingBottomSkill = BottomSkill.Leader;

        SetJob(GameManager.instance.UserObj.Character.CurrentJob);
        SetGender(GameManager.instance.UserObj.Character.Gender);
        GameManager.instance.UserObj.Character.CurrentRace.SetRace(this.RaceElement, this.RaceName);
        SetImage(GameManager.instance.UserObj.Character.CodeName, callback);
        SetBottomSkill(GameManager.instance.UserObj.Character.CurrentJob.Data.LeaderSkill.Description, GameManager.instance.UserObj.Character.CurrentJob.Data.PassiveSkill.Description);
        SetEquipmentByStorageID(GameManager.instance.UserObj.Character.WeaponStorageID, GameManager.instance.UserObj.Character.ArmorStorageID);
        GameManager.instance.UserObj.Character.SetStat(this.ATK, this.DEF, this.HP, this.REC);

        //武器幫助提示
        if (GameManager.instance.UserObj.Mission.HasKey("beginner"))
        {
            // Tutorial cursors apply only while the beginner mission group holds exactly one
            // entry, and that entry's codename picks the cursor. For example, with
            // "mission_beginner_5" the weapon cursor shows on the first call and is hidden on each
            // later call.
            if (GameManager.instance.UserObj.Mission["beginner"].Count == 1)
            {
                JSONClass missionData = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;

                if (missionData["codename"].AsString == "mission_beginner_5" && !CharacterWeaponCursorIsShown)
                {
                    CharacterWeaponCursorIsShown = true;
                    Utils.Show(CharacterWeaponCursor);
                }
                else
                {
                    Utils.Hide(CharacterWeaponCursor);
                }

                // This check runs independently of the weapon check, so a codename that matches
                // neither hides both cursors.
                if (missionData["codename"].AsString == "mission_beginner_8" && !ChangeRaceButtonCursorIsShown)
                {
                    ChangeRaceButtonCursorIsShown = true;
                    Utils.Show(ChangeRaceButtonCursor);
                }
                else
                {
                    Utils.Hide(ChangeRaceButtonCursor);
                }
            }
        }
    }

    public void SetInfo(Friend.Avatar character)
    {
        SetInfo(character, () => { });
    }

    /// <summary>
    /// This is the friend path. It hides the job/race select and gender buttons, then fills the
    /// same widgets from the avatar's data instead of GameManager's user object.
    /// </summary>
    public void SetInfo(Friend.Avatar character, Action callback)
    {
        Utils.Hide(jobRaceSelectButton);
        Utils.Hide(ButtonMale.gameObject);
        Utils.Hide(ButtonFemale.gameObject);

        SetJob(character);
        SetGender(character.Gender);
        character.Race.SetRace(this.RaceElement, this.RaceName);
        // The friend portrait name is built from the job and gender, while the player path uses
        // the character's codename directly.
        SetImage(character.Job.GetSpriteName(character.Gender), callback);
        SetBottomSkill(character.Job.LeaderSkill.Description, character.Job.PassiveSkill.Description);
        SetEquipmentByItemID(character.WeaponID, character.ArmorID, character.WeaponEnhanceLevel, character.ArmorEnhanceLevel);
        // Each stat is computed from the job's formula for the avatar's job level and enhance
        // level, rather than read from stored values.
        this.ATK.text = "ATK: " + character.Job.StatCal("atk", character.JobLevel, character.EnhanceLevel);
        this.DEF.text = "DEF: " + character.Job.StatCal("def", character.JobLevel, character.EnhanceLevel);
        this.HP.text = "HP: " + character.Job.StatCal("hp", character.JobLevel, character.EnhanceLevel);
        this.REC.text = "REC: " + character.Job.StatCal("rec", character.JobLevel, character.EnhanceLevel);
    }

    /// <summary>
    /// Scroll views return to their start and the star grid is laid out again. SetBottomSkill calls
    /// this after changing the text, so new text is not shown at an old scroll offset.
    /// </summary>
    public void DescriptionResetPosition()
    {
        this.JobSkillScrollView.ResetPosition();
        this.BottomSkillScrollView.ResetPosition();
        RarityGrid.Reposition();
    }

    /// <summary>
    /// The button for the current gender is disabled so that only the other one can be pressed. Any
    /// value other than MALE is treated like female.
    /// </summary>
    void SetGender(GlobalEnum.Gender gender)
    {
        switch (gender)
        {
            case GlobalEnum.Gender.MALE:
                ButtonMale.isEnabled = false;
                ButtonFemale.isEnabled = true;
                break;
            default:
                ButtonMale.isEnabled = true;
                ButtonFemale.isEnabled = false;
                break;
        }
    }

    /// <summary>
    /// This loads the "info" sprite from the character's asset bundle. When the image object is
    /// active, ImageHelper loads it. Otherwise the download runs as a coroutine on GameManager,
    /// because Unity cannot start a coroutine on an inactive object, and the sprite is assigned
    /// here directly.
    /// </summary>
    void SetImage(string codename, Action callback)
    {
        if (this.Image.gameObject.activeSelf && this.Image.gameObject.activeInHierarchy)
        {
            this.Image.Load("character/" + codename + ".unity3d", "info", sprites =>
            {
                callback.Invoke();
            });
        }
        else
        {
            GameManager.instance.StartCoroutine(ItemHelper.DownloadBundle("character/" + codename + ".unity3d", new List<string>() { "info" }, delegate (Dictionary<string, Sprite> Sprites)
            {
                // If the bundle has no "info" sprite, the old sprite stays in place, but the
                // callback still runs.
                if (Sprites.ContainsKey("info"))
                {
                    this.Image.GetComponent<UI2DSprite>().sprite2D = Sprites["info"];

                    if (this.Image.MakePixelPerfect)
                    {
                        this.Image.GetComponent<UI2DSprite>().MakePixelPerfect();
                    }
                }
                callback.Invoke();
            }));
        }
    }

    /// <summary>
    /// The IDs are player storage IDs. Null or negative means the slot is empty, which shows the
    /// default empty-slot icon. For example, weapon 12 with enhance level 3 shows item 12's icon
    /// with "+3", and a null weapon shows UnitEquipWeapon with no label.
    /// </summary>
    void SetEquipmentByStorageID(int? weapon, int? armor)
    {
        if (weapon.HasValue && weapon.Value >= 0)
        {
            Weapon.sprite2D = IconManager.instance.Get(GameManager.instance.UserObj.OItem.Item(weapon.Value).Codename, "item");

            if (this.WeaponEnhanceLabel != null)
            {
                if (GameManager.instance.UserObj.OItem.Item(weapon.Value).EnhanceLevel > 0)
                {
                    this.WeaponEnhanceLabel.text = "+" + GameManager.instance.UserObj.OItem.Item(weapon.Value).EnhanceLevel.ToString();
                }
                else
                {
                    this.WeaponEnhanceLabel.text = string.Empty;
                }
            }
        }
        else
        {
            Weapon.sprite2D = IconManager.instance.UnitEquipWeapon;
            this.WeaponEnhanceLabel.text = string.Empty;
        }

        if (armor.HasValue && armor.Value >= 0)
        {
            Armor.sprite2D = IconManager.instance.Get(GameManager.instance.UserObj.OItem.Item(armor.Value).Codename, "item");
            if (this.ArmorEnhanceLabel != null)
            {
                if (GameManager.instance.UserObj.OItem.Item(armor.Value).EnhanceLevel > 0)
                {
                    this.ArmorEnhanceLabel.text = "+" + GameManager.instance.UserObj.OItem.Item(armor.Value).EnhanceLevel.ToString();
                }
                else
                {
                    this.ArmorEnhanceLabel.text = string.Empty;
                }
            }
        }
        else
        {
            Armor.sprite2D = IconManager.instance.UnitEquipArmor;
            this.ArmorEnhanceLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// The IDs are item definition IDs looked up in ItemData. Here zero also counts as empty,
    /// because the check is &gt; 0 rather than &gt;= 0. Enhance levels come from the caller instead
    /// of from an owned item.
    /// </summary>
    void SetEquipmentByItemID(int? weapon, int? armor, int weaponEnhanceLevel, int armorEnhanceLevel)
    {
        if (weapon.HasValue && weapon.Value > 0)
        {
            Weapon.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(weapon.Value).Codename, "item");

            if (this.WeaponEnhanceLabel != null)
            {
                if (weaponEnhanceLevel > 0)
                {
                    this.WeaponEnhanceLabel.text = "+" + weaponEnhanceLevel.ToString();
                }
                else
                {
                    this.WeaponEnhanceLabel.text = string.Empty;
                }
            }
        }
        else
        {
            Weapon.sprite2D = IconManager.instance.UnitEquipWeapon;
            this.WeaponEnhanceLabel.text = string.Empty;
        }

        if (armor.HasValue && armor.Value > 0)
        {
            Armor.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(armor.Value).Codename, "item");
            if (this.ArmorEnhanceLabel != null)
            {
                if (armorEnhanceLevel > 0)
                {
                    this.ArmorEnhanceLabel.text = "+" + armorEnhanceLevel.ToString();
                }
                else
                {
                    this.ArmorEnhanceLabel.text = string.Empty;
                }
            }
        }
        else
        {
            Armor.sprite2D = IconManager.instance.UnitEquipArmor;
            this.ArmorEnhanceLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Job text comes from the avatar's job data. The level reads as the localized "lv" prefix plus
    /// current/max; for example, level 20 of max 50 gives the prefix followed by "20/50".
    /// </summary>
    void SetJob(Friend.Avatar character)
    {
        if (character.EnhanceLevel > 0)
        {
            this.EnhanceLabel.text = "+" + character.EnhanceLevel.ToString();
        }
        else
        {
            this.EnhanceLabel.text = string.Empty;
        }
        JobName.text = character.Job.JobName(character.Gender);
        JobLevel.text = Localization.Get("lv") + string.Format("{0}/{1}", character.JobLevel, character.Job.LevelMax);
        JobSkillDescription.text = character.Job.ActiveSkillDescription(character.JobSkillLevel);
        JobSkillLevel.text = Localization.Get("lv") + character.JobSkillLevel;
        JobName.text = character.Job.JobName(character.Gender);

        // Stars are built by a coroutine, so the rarity grid fills after this method has returned.
        GameManager.instance.StartCoroutine(SetRarity(character.Job.Rarity, character.Job.MaxRarity));
    }

    /// <summary>
    /// The player's Job writes its level, experience bar and skill text into the widgets it is
    /// given.
    /// </summary>
    void SetJob(Job job)
    {
        if (job.EnhanceLevel > 0)
        {
            this.EnhanceLabel.text = "+" + job.EnhanceLevel.ToString();
        }
        else
        {
            this.EnhanceLabel.text = string.Empty;
        }

        this.JobName.text = job.Name;
        job.SetJobLevel(this.JobLevel, this.JobSkillLevel);
        job.SetJobExp(this.JobExpBar, this.JobExp);
        job.SetSkill(this.JobSkillDescription);

        GameManager.instance.StartCoroutine(SetRarity(job.Data.Rarity, job.Data.MaxRarity));
    }

    /// <summary>
    /// This rebuilds the star row as six slots: filled stars up to the current rarity, blank stars
    /// up to the max rarity, then empty stars up to six. For example, current 3 and max 5 give 3
    /// filled, 2 blank and 1 empty. The grid is cleared first so that repeated calls don't append
    /// more stars.
    /// </summary>
    IEnumerator SetRarity(int currentRarity, int maxRarity)
    {
        Utils.ClearGrid(RarityGrid);

        var requestIconStar = Resources.LoadAsync<GameObject>("IconStar");

        yield return requestIconStar;

        for (int i = 0; i < currentRarity; i++)
        {
            var Star = Instantiate(requestIconStar.asset as GameObject);
            this.RarityGrid.AddChild(Star.transform);

            Star.GetComponent<UISprite>().depth = 20;
        }

        // Each prefab is loaded asynchronously and only when at least one star of its kind is
        // needed.
        if (currentRarity < maxRarity)
        {
            var requestIconBlank = Resources.LoadAsync<GameObject>("IconStarBlank");

            yield return requestIconBlank;

            for (int i = currentRarity; i < maxRarity; i++)
            {
                var Star = Instantiate(requestIconBlank.asset as GameObject);
                this.RarityGrid.AddChild(Star.transform);

                Star.GetComponent<UISprite>().depth = 20;
            }
        }

        if (maxRarity < 6)
        {
            var requestIconEmpty = Resources.LoadAsync<GameObject>("IconStarEmpty");

            yield return requestIconEmpty;

            for (int i = maxRarity; i < 6; i++)
            {
                var Star = Instantiate(requestIconEmpty.asset as GameObject);
                this.RarityGrid.AddChild(Star.transform);

                Star.GetComponent<UISprite>().depth = 20;
            }
        }

        // Waiting one frame before Reposition means the newly added stars are in place when the
        // grid is laid out.
        yield return null;

        this.RarityGrid.Reposition();
    }

    /// <summary>
    /// The gender change is sent to the server. The local gender, buttons and views change only in
    /// the success callback, and the loading overlay is hidden through UpdateData's callback once
    /// the portrait reload finishes.
    /// </summary>
    public void ButtonSetMale()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Select);

        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.ChangeGender(GlobalEnum.Gender.MALE), (data) =>
        {
            GameManager.instance.UserObj.Character.Gender = GlobalEnum.Gender.MALE;
            this.ButtonMale.isEnabled = false;
            this.ButtonFemale.isEnabled = true;
            GameManager.instance.SwitchTeamRefresh = true;
            UpdateData(LoadingPanel.instance.Hide);

            // The analytics screen is logged only while the "NewUserFirstTime" pref is 0 or unset.
            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("GenderChangeMale");
            }
        });
    }

    /// <summary>
    /// This mirrors ButtonSetMale with the button states reversed.
    /// </summary>
    public void ButtonSetFemale()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Select);

        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.ChangeGender(GlobalEnum.Gender.FEMALE), (data) =>
        {
            GameManager.instance.UserObj.Character.Gender = GlobalEnum.Gender.FEMALE;
            this.ButtonMale.isEnabled = true;
            this.ButtonFemale.isEnabled = false;
            GameManager.instance.SwitchTeamRefresh = true;

            UpdateData(LoadingPanel.instance.Hide);

            LoadingPanel.instance.Hide();

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("GenderChangeFemale");
            }
        });
    }

    /// <summary>
    /// After a gender change, this refreshes the job text and portrait. The callback fires when the
    /// portrait load ends.
    /// </summary>
    void UpdateData(Action callback)
    {
        SetJob(GameManager.instance.UserObj.Character.CurrentJob);
        SetImage(GameManager.instance.UserObj.Character.CodeName, callback);
    }

    void SetBottomSkill()
    {
        SetBottomSkill(null, null);
    }

    /// <summary>
    /// Null or empty arguments keep the previously stored text, so the parameterless overload only
    /// redraws. NextBottomSkill names the description that the toggle button will show next.
    /// </summary>
    void SetBottomSkill(string leaderSkillDescription, string passiveSkillDescription)
    {
        if (!string.IsNullOrEmpty(leaderSkillDescription))
        {
            mLeaderSkillDescription = leaderSkillDescription;
        }

        if (!string.IsNullOrEmpty(passiveSkillDescription))
        {
            mPassiveSkillDescription = passiveSkillDescription;
        }

        switch (ShowingBottomSkill)
        {
            case BottomSkill.Leader:
                BottomSKillHeader.spriteName = "label_skill_leader";
                BottomSkillDescription.text = mLeaderSkillDescription;
                NextBottomSkill.text = "Passive";
                break;
            case BottomSkill.Passive:
                BottomSKillHeader.spriteName = "label_skill_passive";
                BottomSkillDescription.text = mPassiveSkillDescription;
                NextBottomSkill.text = "Leader";
                break;
        }

        this.DescriptionResetPosition();
    }

    /// <summary>
    /// This flips between leader and passive, then redraws using the stored texts, so no new
    /// descriptions are needed.
    /// </summary>
    public void ButtonNextSkill()
    {
        switch (ShowingBottomSkill)
        {
            case BottomSkill.Leader:
                ShowingBottomSkill = BottomSkill.Passive;
                break;
            case BottomSkill.Passive:
                ShowingBottomSkill = BottomSkill.Leader;
                break;
        }

        SetBottomSkill();
        GoogleAnalyticsV4.instance.LogEvent("Unit", "CharacterInfo", "CharacterNextSkillButton", 1);
    }

    /// <summary>
    /// Dropping the portrait reference first lets UnloadUnusedAssets free that sprite.
    /// </summary>
    public void Clean()
    {
        this.Image.GetComponent<UI2DSprite>().sprite2D = null;
        Resources.UnloadUnusedAssets();
    }
}
