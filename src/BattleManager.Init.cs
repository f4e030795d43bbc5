/*
 * Sets up a battle from the server's start data and drives its loading screen until the battle can
 * begin. BattleInitUpdate runs the synchronous part. It reads player, enemy, wave, drop and
 * restriction data, then starts the image, particle and sprite loads. Each load it starts raises
 * LoadingProgressMax, and each finished load calls LoadingCheck, which raises LoadingProgress and
 * finishes the setup once the two meet. BattleInitUpdateAsync then loads the background, the
 * optional unit bundles and Lua in that order, and broadcasts "BattleLoadCompleted". initNextWave
 * and its callbacks reload the sprite bundles for later waves, counting with currentLoad and
 * maxLoad instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SLua;

public partial class BattleManager : MonoBehaviour
{
    public void BattleInitUpdate(SimpleJSON.JSONNode data, bool isLoadBundle)
    {
		// Funnel analytics are logged only for a level 1 player in dungeon 1 outside darklord
		// mode. The screen name depends on the NewUserFirstTime preference: 1 and 2 log different
		// screens, and any other value logs nothing. The same check is repeated at each later
		// stage, so the numbered screens show how far loading got.
		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle1NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle1NewUser2");
			}
		}
        
        // DataSetup must run before UiSetup and before the switch below, because both read
        // battleMode, which DataSetup copies from GameManager.
        BattleMenuPanel.instance.HideOther(false);
        DataSetup();
        UiSetup();
        SetSpeedAndTutorial();
        ResetAll();
        
        // Round-tripping through a string stores plain int copies of the level and experience from
        // before the battle, so later code can compare them with the values after the battle.
        LevelBefore = int.Parse(GameManager.instance.UserObj.Level.ToString());
        ExpBefore = int.Parse(GameManager.instance.UserObj.Exp.Current.ToString());
        
        BonusReward = data["bonus"].AsObject;
        
        CurrentWave = 1;
        LuaLog = string.Empty;

        // The Lua script version and source come with the battle data and are handed to IOProxy
        // before the Lua engine is started in BattleInitUpdateAsync.
        IOProxy.UpdateLuaVersion(data["lua_version"].AsInt, data["lua_string"].AsString);

        // The "country" key is removed from both sides before the data is stored and snapshotted
        // further down, so it is not kept in playerData, enemyData or their first-time copies.
        if (data["p1"]["country"] != null)
        {
            data["p1"].Remove("country");
        }
        if (data["p2"]["country"] != null)
        {
            data["p2"].Remove("country");
        }
        // DungeonEnterKey keeps the name of the field the entry id came under, alongside the id
        // itself. For "event_sp" the id is read from "event_enter_id" while the stored key is
        // "sp_enter_id". Friend and darklord battles set neither value here.
        switch (battleMode)
        {
            case "quest":
                DungeonEnterID = data["dungeon_enter_id"].AsString;
                DungeonEnterKey = "dungeon_enter_id";
                break;
            case "event":
            case "event_damage_contest":
                DungeonEnterID = data["event_enter_id"].AsString;
                DungeonEnterKey = "event_enter_id";
                break;
            case "event_sp":
                DungeonEnterID = data["event_enter_id"].AsString;
                DungeonEnterKey = "sp_enter_id";
                killBossInVarTurn = data["kill_boss_in_var_turn"].AsInt;
                break;
            case "arena":
                DungeonEnterID = data["enter_id"].AsString;
                DungeonEnterKey = "enter_id";
                // An arena battle without an enter_id is reported to the server, but setup still
                // goes on.
                if (string.IsNullOrEmpty(DungeonEnterID))
                {
                    Utils.SendErrorToServer("Empty enter_id at arena BattleInit data:" + data.ToString());
                }
                break;
            case "friend":
            case "darklord":
                break;
			case "unit_quest":
				DungeonEnterID = data["tier_enter_id"].AsString;
				DungeonEnterKey = "tier_enter_id";
				break;
            default:
                Debug.LogError("Undefined battle mode : " + battleMode);
                break;
        }

        // In a versus battle both armies come straight from p1 and p2. There is exactly one wave,
        // so "current" and "max" are both "1", and there are no drops or inventory.
        if (isVersusPlayer)
        {
            aWaveData = null;
            MoneyDrop = null;
            StardustDrop = null;
            playerData = data["p1"].AsObject;
            enemyData = data["p2"].AsObject;
            wave = new SimpleJSON.JSONClass() {
                {"current", CurrentWave.ToString()},
                {"max", CurrentWave.ToString()}
            };
            Inventory = null;

			if (battleMode == "arena")
				BackgroundName = "arena";
			else
	            BackgroundName = "village";

            // The opponent label is built from nick and level before those keys are removed from
            // both sides just below.
            EnemyInfoContainer.GetComponent<UILabel>().text = Localization.Get("opponent") + " : " + enemyData["nick"].AsString + " Lv." + enemyData["level"].AsInt;
            
            playerData.Remove("id");
            playerData.Remove("level");
            playerData.Remove("nick");
            
            enemyData.Remove("id");
            enemyData.Remove("level");
            enemyData.Remove("nick");
        }
        else
        {
            // In a stage battle the first wave (index CurrentWave - 1 = 0) becomes the current
            // enemy data. The wave total is the length of the wave array, so three waves give
            // {"current":"1","max":"3"}.
            aWaveData = data["wave"].AsArray;
            MoneyDrop = data["money"].AsObject;
            StardustDrop = data["star_dust"].AsObject;
            ExpDrop = data["exp"].AsInt;
            playerData = data["p1"].AsObject;
            enemyData = aWaveData[CurrentWave - 1].AsObject;
            wave = new SimpleJSON.JSONClass(){{"current", CurrentWave.ToString()}, {"max", data["wave"].AsArray.Count.ToString()}};
            Inventory = data["inventory"].AsArray;
            BossIndex = enemyData["boss_index"].AsInt;
            BackgroundName = data["background"].AsString;
            MaxDamageToBoss = 0;
            TotalDamageToBoss = 0;

            // DropItems feeds the drop sprite load and is filled only when showDropItem is set.
            // ImageDownloadItems gets every item regardless and also takes the bonus reward and
            // the inventory. Neither list removes duplicates: two enemies that each drop item 5
            // add two entries.
            List<Item> DropItems = new List<Item>();
            List<Item> ImageDownloadItems = new List<Item>();

            // The scan covers every wave, not just the first, so all drop images are requested up
            // front. Each army slot is checked in the three kill phases, and only drops whose type
            // is "item" are counted.
            for (int i = 0; i < aWaveData.Count; i++)
            {
                SimpleJSON.JSONArray aEnemyData = aWaveData[i]["army"].AsArray;
                if (aEnemyData != null && aEnemyData.Count > 0)
                {
                    foreach (SimpleJSON.JSONNode aEnemyArmy in aEnemyData.Children)
                    {
                        if (aEnemyArmy.AsObject != null && aEnemyArmy.AsObject.Count > 0) // Not empty data
                        {
                            foreach (string phase in new string[] { "normal", "overkill", "megakill" })
                            {
                                SimpleJSON.JSONArray aDropData = aEnemyArmy["drop"][phase].AsArray;
                                if (aDropData != null && aDropData.Count > 0)
                                {
                                    foreach (SimpleJSON.JSONClass aDrop in aDropData.Children)
                                    {
                                        if (aDrop["type"].AsString == "item")
                                        {
                                            if(showDropItem)
                                                DropItems.Add(new Item(0, aDrop["id"].AsInt, 1));
                                            ImageDownloadItems.Add(new Item(0, aDrop["id"].AsInt, 1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A wave's treasure counts as an item only when its type is "item". Its item id is
                // read from "data", not from "id".
                SimpleJSON.JSONClass aTreasure = aWaveData[i]["treasure"].AsObject;
                if (aTreasure != null && aTreasure.Count > 0)
                {
                    if (aTreasure["type"] != null && aTreasure["type"].AsString == "item")
                    {
                        if(showDropItem)
                            DropItems.Add(new Item(0, aTreasure["data"].AsInt, 1));
                        ImageDownloadItems.Add(new Item(0, aTreasure["data"].AsInt, 1));
                    }
                }
            }

            // Each image batch adds one expected step. Its callback (SetItemDropSprites or
            // SetInventorySprites) stores the sprites and calls LoadingCheck once, which balances
            // that step.
            if (DropItems.Count > 0)
            {
                LoadingProgressMax++;
                ItemHelper.LoadImageDrop(DropItems.ToArray(), delegate(Dictionary<string, Sprite> Sprites) { SetItemDropSprites(Sprites); });
            }

            if (BonusReward != null && BonusReward.Count > 0)
            {
                if (BonusReward["type"].AsString == "item")
                {
                    ImageDownloadItems.Add(new Item(0, BonusReward["id"].AsInt, BonusReward["count"].AsInt));
                }
            }
            for (int i = 0; i < Inventory.Count; i++)
            {
                ImageDownloadItems.Add(new Item(0, Inventory[i]["id"].AsInt, Inventory[i]["count"].AsInt));
            }//add all item(inventory/ reward) to download


            if (ImageDownloadItems.Count > 0)
            {
                LoadingProgressMax++;
                ItemHelper.LoadImage(ImageDownloadItems.ToArray(), delegate(Dictionary<string, Sprite> Sprites) { SetInventorySprites(Sprites); });
            }
        }

        // When special_message serializes to empty text, aSpMessageData is null. Otherwise it is
        // read as an array.
        if (string.IsNullOrEmpty(data["special_message"].ToString()))
        {
            aSpMessageData = null;
        }
        else
        {
            aSpMessageData = data["special_message"].AsArray;
        }
        
        // The not_ko restriction also forbids revival, while not_revive forbids only revival.
        // These flags are only ever set to true here, never reset.
        if (data["restrict"] != null && data["restrict"].AsObject != null && data["restrict"].AsObject.Count > 0)
        {
            if(data["restrict"]["not_ko"] != null)
            {
                isKOProhibited = true;
                isReviveProhibited = true;
            }
            else if(data["restrict"]["not_revive"] != null)
            {
                isReviveProhibited = true;
            }
        }
        
        // The first-time copies are made after AttachWaveUnitData, by serializing and re-parsing.
        // They are independent of later changes to playerData and enemyData.
        AttachWaveUnitData();

        playerDataFirstTime = SimpleJSON.JSON.Parse(playerData.ToString()).AsObject;
        enemyDataFirstTime = SimpleJSON.JSON.Parse(enemyData.ToString()).AsObject;

		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle2NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle2NewUser2");
			}
		}
        
        // Both armies are scanned over six slots. Each occupied slot adds one expected step. High
        // particle quality adds more steps for the particle loads below. Every loader started here
        // gets LoadingCheck as its callback, so each added step is matched by one finished load.
        for (int i = 0; i < 6; i++)
        {
            string particleName = "";
            if (playerData["army"][i].AsObject != null && playerData["army"][i].AsObject.Count > 0)
            {
                LoadingProgressMax++;
                // With "high" quality, a skill particle listed in P1P2Particle is loaded twice, as
                // "_p1" and "_p2", and adds two steps. Other skill particles add one step. For
                // example, one ally with a split skill particle and an attack particle adds 1 + 2
                // + 1 = 4 steps.
                if (particleQuality == "high")
                {
                    if (!Utils.empty(playerData["army"][i]["SkillParticleName"].AsString))
                    {
                        
                        particleName = playerData["army"][i]["SkillParticleName"].AsString;
                        LoadingProgressMax++;
                        if (P1P2Particle.Contains(particleName))
                        {
                            LoadingProgressMax++;
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName+ "_p1", LoadingCheck));
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", LoadingCheck));
                        }
                        else
                        {
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName, LoadingCheck));
                        }
                    }
                    if (!Utils.empty(playerData["army"][i]["ParticleName"].AsString))
                    {
                        particleName = playerData["army"][i]["ParticleName"].AsString;
                        // The attack particle is tied to this ally's slot, so only the ally's own
                        // "_p1" variant is loaded for split particles.
                        if (P1P2Particle.Contains(particleName))
                        {
                            particleName += "_p1";
                        }
                        LoadingProgressMax++;
                        StartCoroutine(loadAttackParticleToUnit("p1", particleName, i, LoadingCheck));
                    }
                }
            }
            if (enemyData["army"][i].AsObject != null && enemyData["army"][i].AsObject.Count > 0)
            {
                LoadingProgressMax++;
                if (particleQuality == "high")
                {
                    if (!Utils.empty(enemyData["army"][i]["SkillParticleName"].AsString))
                    {

                        particleName = enemyData["army"][i]["SkillParticleName"].AsString;
                        LoadingProgressMax++;
                        if (P1P2Particle.Contains(particleName))
                        {
                            LoadingProgressMax++;
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p1", LoadingCheck));
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", LoadingCheck));
                        }
                        else
                        {
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName, LoadingCheck));
                        }
                    }
                    if (!Utils.empty(enemyData["army"][i]["ParticleName"].AsString))
                    {
                        particleName = enemyData["army"][i]["ParticleName"].AsString;
                        // Enemy attack particles use the "_p2" variant and are attached through
                        // the "p2" side, which targets EnemyUnits.
                        if (P1P2Particle.Contains(particleName))
                        {
                            particleName += "_p2";
                        }
                        LoadingProgressMax++;
                        StartCoroutine(loadAttackParticleToUnit("p2", particleName, i,LoadingCheck));
                    }
                }
            }
        }
        
		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle3NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle3NewUser2");
			}
		}
        
        // This call counts as one step on its own. The rest of loading then continues in the
        // coroutine.
        LoadingCheck();
        StartCoroutine(BattleInitUpdateAsync(data, isLoadBundle));
    }


    /// <summary>
    /// Loads a particle prefab asynchronously and sets it as the attack particle of the unit at
    /// this position: "p2" targets EnemyUnits and any other side targets AllyUnits. With quality
    /// "off" it returns before loading and never calls cb, so callers that counted a loading step
    /// for it must not start it in that case.
    /// </summary>
    public IEnumerator loadAttackParticleToUnit(string side,string particleName, int position,Action cb) 
    {
        if (particleQuality == "off")
        {
            yield break;
        }
        ResourceRequest request = Resources.LoadAsync<GameObject>(getParticlePath(particleName));
        yield return request;
        if (side == "p2")
        {
            EnemyUnits[position].spriteHelper.AttackParticle = request.asset as GameObject;
        }
        else
        {
            AllyUnits[position].spriteHelper.AttackParticle = request.asset as GameObject;
        }
        cb();
    }
    
    /// <summary>
    /// Runs the later loading stages strictly in order, each waiting for the previous: background,
    /// optional unit bundles, Lua engine, Lua battle init, one frame, then the screen ratio layout.
    /// </summary>
    IEnumerator BattleInitUpdateAsync(SimpleJSON.JSONNode data, bool isLoadBundle)
    {
        // The background download counts one step, which SetBackgroundSprites balances by calling
        // LoadingCheck.
        LoadingProgressMax++;
		yield return this.StartCoroutine(
			ItemHelper.DownloadBundle("background/" + BackgroundName + ".unity3d", new List<string>() { "main", "blur_battle" }, delegate(Dictionary<string, Sprite> Sprites) { SetBackgroundSprites(Sprites); })
		);

		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle4NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle4NewUser2");
			}
		}

        if (isLoadBundle)
        {
            yield return StartCoroutine(LoadBundle());
        }

		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle5NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle5NewUser2");
			}
		}
        
        //Try init Lua Engine
        yield return StartCoroutine(TryLuaInit());
        
        yield return StartCoroutine(_callLuaInit());

        yield return null;

		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle5.5NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle5.5NewUser2");
			}
		}

        ScreenRatioSetup();

        // Without bundle loading, the sprite callbacks never arrive, so progress jumps straight to
        // the maximum. The LoadingCheck call that follows then takes it past the maximum and runs
        // the final setup.
        if (!isLoadBundle)
        {
            LoadingProgress = LoadingProgressMax;
        }
        LoadingCheck();

        // The pause keeps the full progress bar visible before the "BattleLoadCompleted"
        // broadcast.
        yield return new WaitForSeconds(.5f);//wait .5 seconds for display 100% of load resource progress
        Messenger.Broadcast("BattleLoadCompleted");

		if (GameManager.instance.UserObj.CurrentDungeonID == 1 && GameManager.instance.BattleMode != "darklord" && GameManager.instance.UserObj.Level == 1)
		{
			if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle6NewUser1");
			}
			else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
			{
				GoogleAnalyticsV4.instance.LogScreen("Battle6NewUser2");
			}
		}
    }
    
    #region Functions

    /// <summary>
    /// Copies the shared unit and job data and the battle mode from GameManager, and puts the turn
    /// state back to READY.
    /// </summary>
    private void DataSetup()
    {
        this.UnitData = GameManager.instance.UnitData;
        this.JobData = GameManager.instance.JobData;
        battleMode = GameManager.instance.BattleMode;
        CurrentTurnState = TurnState.READY;
    }
    
    /// <summary>
    /// The saved speed (default 1) is used unless cutscene 148 has not been seen, or this is
    /// dungeon 3 and it is not yet complete. In either case the speed is forced to 1 and the auto,
    /// speed and menu buttons are hidden. The button sprite name follows the speed, so speed 2
    /// gives "battle_button_speed_2x".
    /// </summary>
    private void SetSpeedAndTutorial()
    {
        BattleSpeed = PlayerPrefs.GetInt("BattleSpeed", 1);

        bool isFirstTimeStage = (GameManager.instance.UserObj.CurrentDungeonID == 3 && !GameManager.instance.UserObj.Dungeon.isComplete(3));

        if (!GameManager.instance.UserObj.CompleteCutscene.Contains(148) || isFirstTimeStage) //unlock auto/speed/menu
        {
            BattleSpeed = 1;
            Utils.Hide(AutoButton.gameObject, SpeedButton.gameObject, this.MenuButton.gameObject);
        }
        // Until cutscene 2 is complete, the first battle tutorial is shown and the item button is
        // disabled.
        if (!GameManager.instance.UserObj.CompleteCutscene.Contains(2)) //First Battle
        {
            BattleTutorial.Show(1);
            ItemButton.GetComponent<UIButton>().isEnabled = false; //disable ItemButton
        }
        SpeedButton.spriteName = "battle_button_speed_" + BattleSpeed.ToString() + "x";
    }
    
    /// <summary>
    /// Versus battles re-anchor the speed button and hide every drop, counter, item and damage
    /// container. A damage contest shows only the damage totals and hides the drop counters. Other
    /// stage battles are left as they are.
    /// </summary>
    private void UiSetup()
    {
        if (isVersusPlayer)
        {
            SpeedButton.GetComponent<UISprite>().leftAnchor.Set(SpeedButton.transform.parent, 0.0125f, 0);
            SpeedButton.GetComponent<UISprite>().rightAnchor.Set(SpeedButton.transform.parent, 0.0125f, 58);

            Utils.Hide(UnitCountContainer, ZenyContainer, StardustContainer, this.ItemContainer, UnitDropContainer, ItemButton, SingleAtkDamageContainer, TotalDamageContainer);
        }
        else
        {
            if (battleMode == "event_damage_contest")
            {
                Utils.Show(SingleAtkDamageContainer, TotalDamageContainer);
                Utils.Hide(ZenyContainer, StardustContainer, this.ItemContainer, UnitDropContainer);
            }
        }
    }
    
    /// <summary>
    /// Puts all six draggable units into the ATTACK state through the shared instance.
    /// </summary>
    private void ResetAll()
    {
        for (int i = 0; i < 6; i++)
        {
            instance.DragableUnits[i].SetState(GlobalEnum.BattleState.ATTACK);
        }
    }
    
    /// <summary>
    /// Runs only when the grid scale differs from 1. Allies move 20 units right and enemies 20
    /// units left, and both background layers move 20 units down with x reset to 0. Because new
    /// Vector3(x, y) is used, the z position of each moved object becomes 0. The buttons and the
    /// battle field are then scaled uniformly, so a scale of 0.9 shrinks each of them to 90
    /// percent.
    /// </summary>
    private void ScreenRatioSetup()
    {
        float screenRatioScale = IOProxy.GridScaleY;        
        if (screenRatioScale != 1)
        {
            //update character
            foreach (AllyUnit aUnit in AllyUnits)
            {
                Vector3 currentPos = aUnit.transform.localPosition;
                aUnit.transform.localPosition = new Vector3(currentPos.x + 20, currentPos.y);
            }
            foreach (EnemyUnit eUnit in EnemyUnits)
            {
                Vector3 currentPos = eUnit.transform.localPosition;
                eUnit.transform.localPosition = new Vector3(currentPos.x - 20, currentPos.y);
            }

            //update background
            Transform backgroundNotBlurContainer = UnitContainer.transform.FindChild("BackgroundNotBlur");
            backgroundNotBlurContainer.localPosition = new Vector3(0, backgroundNotBlurContainer.localPosition.y - 20);
            Transform backgroundBlurContainer = UnitContainer.transform.FindChild("BackgroundBlur");
            backgroundBlurContainer.localPosition = new Vector3(0, backgroundBlurContainer.localPosition.y - 20);

            //update button
            AttackButton.transform.parent.localScale = Vector3.one * screenRatioScale;
            ItemButton.transform.localScale = Vector3.one * screenRatioScale;
            SpeedButton.transform.localScale = Vector3.one * screenRatioScale;
            AutoButton.transform.localScale = Vector3.one * screenRatioScale;

            //update Battle Field
            UnitContainer.transform.localScale = Vector3.one * screenRatioScale;
        }
    }
    
    /// <summary>
    /// Each of these sprite callbacks stores its result and then reports one finished loading step.
    /// </summary>
    void SetItemDropSprites(Dictionary<string, Sprite> Sprites) { itemDropSprites = Sprites; LoadingCheck(); }
    
    void SetInventorySprites(Dictionary<string, Sprite> Sprites) { inventorySprites = Sprites; LoadingCheck(); }
    
    /// <summary>
    /// The "main" sprite is read without a check, while "blur_battle" is applied only when the
    /// bundle provided it.
    /// </summary>
    void SetBackgroundSprites(Dictionary<string, Sprite> Sprites) {
        BackgroundNormal.sprite2D = Sprites["main"];        
        if (Sprites.ContainsKey("blur_battle")) {
            BackgroundBlur.sprite2D = Sprites["blur_battle"];
        }

		LoadingCheck();
    }

    /// <summary>
    /// Downloads every bundle URL in aURL one at a time and hands each downloaded bundle to
    /// LoadSpriteCompleted.
    /// </summary>
    IEnumerator LoadBundle()
    {
        foreach (KeyValuePair<string, List<string>> data in aURL)
        {
            WWW www;
            // A URL gets at most 1 + max_retries = 3 attempts. The first two failures are only
            // logged, and the third is reported to the server.
            const int max_retries = 2;
            int retries = 0;
            while (true)
            {
                www = new WWW(data.Key);
                yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					break;
				}
				else
				{
					Utils.WWWCleanAndError(www);
					if (++retries <= max_retries)
					{
						Debug.Log("Battle_Bundle error (" + retries + ") : " + data.Key);
						Debug.Log(www.error);
					}
					else
					{
						Debug.Log("Battle_Bundle error (final) : " + data.Key);
						Debug.Log(www.error);
						
						Utils.LogAndSendErrorToServer("Battle_Bundle", data.Key, www.error, "",  null, GameManager.instance.UserObj);
						
						// Stamina is set to 0 and the battle flag is cleared before the error box
						// offers the way back to the quest list.
						GameManager.instance.UserObj.Ap.Current = 0; // Set stamina to 0. If player restart the app, he'll get the popup about loss stamina.
						GameManager.instance.IsBattle = false;
						
						MessageBoxPanel.instance.Show(
							"Loading Error", // Hard-code
							Localization.Get("err_bundle_1"),
							MessageBoxPanel.Type.OK,
							GetToQuestList
						);
					}
				}
            }
            
            LoadSpriteCompleted(data.Key, www);
        }
    }

    /// <summary>
    /// The request is kept in wwws so UnloadWWW can free its bundle later. aSpriteHelper[url] and
    /// aParam[url] are parallel lists: entry i of one pairs with entry i of the other, and each
    /// pair starts one sprite load that reports back through LoadingCheck.
    /// </summary>
    void LoadSpriteCompleted(string url, WWW www)
    {
        wwws.Add(www);
        for (int i = 0; i < aSpriteHelper[url].Count; i++)
        {
            StartCoroutine(aSpriteHelper[url][i].SetSprite(www, aParam[url][i].spriteSheet, aParam[url][i].isAlly, aParam[url][i].isFriend, aParam[url][i].damageClip, aParam[url][i].deadClip, LoadingCheck));
        }
    }

    /// <summary>
    /// Lua errors are routed to BattleSendError before the engine starts. After InitLua, readiness
    /// is polled once a second until a probe call succeeds, so this coroutine keeps waiting for as
    /// long as the probe fails.
    /// </summary>
    IEnumerator TryLuaInit()
    {
        LuaState.errorDelegate = 
            delegate(string msg) { 
                BattleSendError(new Exception(msg), "errorDelegate");
            };
        yield return StartCoroutine(IOProxy.InitLua());
        while (!IsLuaReady())
        {
            yield return new WaitForSeconds(1);
        }
        yield return null;
    }

    /// <summary>
    /// Readiness is judged by running seedSet(1) in the Lua state: any exception means not ready.
    /// Each successful probe also leaves the seed set to 1.
    /// </summary>
    bool IsLuaReady()
    {
        try
        {
            IOProxy.Lua.luaState.doString("seedSet(1)", "seedSet_initWave");
        }
        catch(Exception)
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Reloads the sprite bundles for the next wave, using the same three attempts per URL as
    /// LoadBundle. Completion is counted by currentLoad and maxLoad in
    /// LoadSpriteCompletedInInitNextWaveCheck, not by LoadingCheck.
    /// </summary>
    IEnumerator initNextWave(bool isTreasure)
    {
        this.wwws.Clear();
        bool has3DEffect = false;
        foreach (KeyValuePair<string, List<string>> data in aURL)
        {
            if (data.Key.Contains("effect-3d"))
            {
                has3DEffect = true;
            }
            
            int maxRetry = 2;
            int retry = 0;
            
            WWW www;
            while (true)
            {
                www = new WWW(data.Key);
                yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					break;
				}
				else if (++retry <= maxRetry)
				{
					Debug.Log("WWW error (" + retry + ") : " + data.Key);
					Debug.Log(www.error);
					Utils.WWWCleanAndError(www);
				}
				else
				{
					Debug.Log("WWW error (final) : " + data.Key);
					Debug.Log(www.error);
					
					// On final failure the error message is shown, the full URL list and user data
					// are sent to the server, and the coroutine stops. The remaining URLs are not
					// loaded and the sprites of this wave are never applied.
					MessageBoxPanel.instance.Show("Can't load resource_next");

					string additional_data = "";
					foreach(KeyValuePair<string, List<string>> kv in aURL)
					{
						additional_data += "aURL " + kv.Key + " : \n";
						foreach(string url in kv.Value)
						{
							additional_data += url + "\n";
						}
					}
					
					Utils.SendErrorToServer(
						"WWW error (initNextWave)",
						www.error + "[data.Key=" + data.Key + "]",
						null,
						additional_data + GameManager.instance.UserObj.ToString(),
						null
					);
					ShowNextWaveError();
					yield break;
				}
            }

            LoadSpriteCompletedInInitNextWave(data.Key, www, isTreasure);
        }
        
        // When no URL contains "effect-3d", one expected step is removed from LoadingProgressMax.
        if (!has3DEffect)
        {
            LoadingProgressMax--;
        }
    }

    /// <summary>
    /// Works like LoadSpriteCompleted, but each sprite load reports to the next-wave counter,
    /// carrying along whether the wave is a treasure wave.
    /// </summary>
    void LoadSpriteCompletedInInitNextWave(string url, WWW www, bool isTreasure)
    {
        wwws.Add(www);
        for (int i = 0; i < aSpriteHelper[url].Count; i++)
        {
            StartCoroutine(aSpriteHelper[url][i].SetSprite(www, aParam[url][i].spriteSheet, aParam[url][i].isAlly, aParam[url][i].isFriend, aParam[url][i].damageClip, aParam[url][i].deadClip, delegate()
            {
                LoadSpriteCompletedInInitNextWaveCheck(isTreasure);
            }));
        }
    }
    /// <summary>
    /// Each finished sprite raises currentLoad. Once it reaches maxLoad, the downloads are freed,
    /// the HP bars are shown (the boss bar only when BossIndex is above -1), and the treasure in
    /// enemy slot 5 fades in together with the attack button.
    /// </summary>
    void LoadSpriteCompletedInInitNextWaveCheck(bool isTreasure)
    {
        currentLoad++;
        if (currentLoad >= maxLoad)
        {
            UnloadWWW();

            isBundleLoaded = true;
            
            Utils.Show(EnemyHPContainer);
            if (BossIndex > -1)
            {
                Utils.Show(BossHPContainer);
            }
            
            if (isTreasure)
            {
                TweenAlpha.Begin(EnemyUnits[5].gameObject, 1, 1);
                TweenAlpha.Begin(EnemyUnits[5].spriteHelper.gameObject, 1, 1);
                TweenAlpha.Begin(EnemyUnits[5].StatusIcon.gameObject, 1, 1);
                TweenAlpha.Begin(EnemyUnits[5].Shadow.gameObject, 1, 1);

                AttackButton.FadeIn();
            }

            // Load Particle for Particle Hack
            for (int i = 0; i < 6; i++)
            {
                string particleName = "";
                if (enemyData["army"][i].AsObject != null && enemyData["army"][i].AsObject.Count > 0)
                {
                    if (!Utils.empty(enemyData["army"][i]["SkillParticleName"].AsString))
                    {
                        particleName = enemyData["army"][i]["SkillParticleName"].AsString;
                        if (P1P2Particle.Contains(particleName))
                        {
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p1", () => { }));
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", () => { }));
                        }
                        else
                        {
                            StartCoroutine(loadParticleAndAddToSkillParticles(particleName, () => { }));
                        }
                    }
                    if (!Utils.empty(enemyData["army"][i]["ParticleName"].AsString))
                    {
                        particleName = enemyData["army"][i]["ParticleName"].AsString;
                        if (P1P2Particle.Contains(particleName))
                        {
                            particleName += "_p2";
                        }

                        StartCoroutine(loadAttackParticleToUnit("p2", particleName, i, () => { }));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Loads a particle prefab by name into skillParticles and then calls cb. With quality "off",
    /// nothing is loaded and cb is not called.
    /// </summary>
    public IEnumerator loadParticleAndAddToSkillParticles(string name, Action cb)
    {
        if (particleQuality == "off")
        {
            yield break;
        }

        ResourceRequest request = Resources.LoadAsync<GameObject>(getParticlePath(name));
        yield return request;
        
        skillParticles.AddIfNotExist(name, request.asset as GameObject);
        cb();
    }
    /// <summary>
    /// Loads a single particle into preloadedParticle, replacing whatever was there before.
    /// </summary>
    private IEnumerator loadPreloadedParticle(string name)
    {
        if (particleQuality == "off")
        {
            yield break;
        }
        
        ResourceRequest request = Resources.LoadAsync<GameObject>(getParticlePath(name));
        yield return request;
        
        preloadedParticle = request.asset as GameObject;
    }
    /// <summary>
    /// Picks the side a skill's particle is drawn for. IDs 1 and 4 to 8 use the defender. IDs 2, 3
    /// and 9, and any unlisted ID, use the attacker.
    /// </summary>
    private string getParticleSide(int activeSkillID, string attacker, string defender)
    {
        switch (activeSkillID)
        {
            case 1://Cr-self
                return defender;
            case 2://Cr-enemy
                return attacker;
            case 3://Dodge
                return attacker;
            case 4://J-Cr-All-enemy
                return defender;
            case 5://J-Cr-All-self
                return defender;
            case 6://J-Cr-R-enemy
                return defender;
            case 7://J-Cr-R-self
                return defender;
            case 8://DirectEffect
                return defender;
            case 9://TargetInFrontSelfHeal
                return attacker;
            default:
                return attacker;
        }
    }

    /// <summary>
    /// Units and bosses take their sprite sheet from UnitData by unit_id. Anything else needs a
    /// positive job_id and uses the job's male sheet when gender is "male", otherwise the female
    /// one. Without a job_id, the node, both sides' data and the current turn are reported, and
    /// null is returned, which callers have to expect.
    /// </summary>
    public SpriteSheet SpriteSheetGet(SimpleJSON.JSONNode data)
    {
        switch (data["unitType"].AsString)
        {
            case "unit":
            case "boss":
                UnitData aUnit = GameManager.instance.UnitData.get(data["unit_id"].AsInt);
                return aUnit.SpriteSheets;
            default:
                if (data["job_id"].AsInt > 0)
                {
                    if (data["gender"].AsString == "male")
                    {
                        JobData aJob = GameManager.instance.JobData.get(data["job_id"].AsInt);
                        return aJob.SpriteSheetsMale;
                    }
                    else
                    {
                        JobData aJob = GameManager.instance.JobData.get(data["job_id"].AsInt);
                        return aJob.SpriteSheetsFemale;
                    }
                }
                else
                {
					string TestError = data.ToString();
					
					Exception ex = new Exception(
						"Cannot find job_id, " +
						"   data: " + data.ToString()
					);
					Utils.SendErrorToServer(
						TestError,
						null,
						ex,
						(new SimpleJSON.JSONClass{
			            	{
				            	"playerData",
				            	playerData.ToString()
				            	
				            },
			            	{
				            	"enemyData",
				            	enemyData.ToString()
				            },
			            	{
				            	"turn",
				            	CurrentTurn.ToString()
				            }
						}).ToString()
					);
					
					
					return null;
                }
        }
    }
    
    /// <summary>
    /// Frees every kept request that still holds a bundle, empties the list, and then asks Unity to
    /// unload assets that nothing references.
    /// </summary>
    private void UnloadWWW()
    {
		foreach (WWW www in wwws)
		{
			if (www != null && www.assetBundle != null)
			{
				Utils.WWWClean(www);
			}
		}

		wwws.Clear();
        
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Each call completes one step. When progress reaches the maximum, the guest image is taken
    /// from the "info" texture: in versus battles from the enemy unit at character_position,
    /// otherwise from ally slot 5. The downloads are then freed.
    /// </summary>
    void LoadingCheck()
    {
    	if (++LoadingProgress >= LoadingProgressMax)
        {
			if (isVersusPlayer) {
				if (EnemyUnits[enemyData["character_position"].AsInt].spriteHelper.Textures.ContainsKey("info"))
					GuestImage = EnemyUnits[enemyData["character_position"].AsInt].spriteHelper.Textures["info"];
			} else {
				if (AllyUnits[5].spriteHelper.Textures.ContainsKey("info"))
					GuestImage = AllyUnits[5].spriteHelper.Textures["info"];
			}

	        UnloadWWW();
        }
        
        if (LoadingPanel.instance != null)
        {
            // The final battle UI setup below runs only while a LoadingPanel exists. It re-anchors
            // the six damage widgets, hides the panel, replays any stored log, shows the HP bars,
            // refreshes the images, starts the music and starts the skill bar flashing.
            LoadingPanel.instance.ShowSceneLoad(LoadingProgress / LoadingProgressMax);
            if (LoadingProgress >= LoadingProgressMax)
            {
				Transform damageContainer = ScreenContainer.transform.FindChild("DamageContainer");
				Transform animationSequenceContainer = damageContainer.GetChild(0);
				Transform animationNumberContainer = damageContainer.GetChild(1);
				
				for (int i = 0; i < 6; i++)
				{
					animationSequenceContainer.GetChild(i).GetComponent<UIWidget>().ResetAndUpdateAnchors();
					animationNumberContainer.GetChild(i).GetComponent<UIWidget>().ResetAndUpdateAnchors();
				}
                
                AttackButton.KeepVariableValue();
                
                LoadingPanel.instance.Hide();
                
                if (log != null && log.Count > 0)
                {
                    logRunPrepare();
                    logRun(0);
                }

                isBundleLoaded = true;

                Utils.Show(EnemyHPContainer);
                if (BossIndex > -1)
                {
                    Utils.Show(BossHPContainer);
                }
                
                // The field and background anchors are switched to update only on start.
                UnitContainer.updateAnchors = UIRect.AnchorUpdate.OnStart;
                BackgroundNormal.updateAnchors =  UIRect.AnchorUpdate.OnStart;
                BackgroundBlur.updateAnchors =    UIRect.AnchorUpdate.OnStart;
                
                UpdatePlayerImage();
                UpdateEnemyImage();
                
                // Darklord battles play the boss music, and every other mode plays the stage
                // music.
                if (battleMode == "darklord")
                {
                    SoundManager.BGM.Play(SoundManager.BGM.BattleBoss);
                }
                else
                {
                    SoundManager.BGM.Play(SoundManager.BGM.BattleStage);
                }

                StartCoroutine(FlashMPBar());
            }
        }
    }
    
    /// <summary>
    /// Runs for as long as this object's coroutines keep running. Every 0.15 seconds, the overlay
    /// of each full skill bar switches between shown and hidden, so a full bar blinks with a 0.3
    /// second cycle. The overlay of a bar below 1 stays hidden.
    /// </summary>
    private IEnumerator FlashMPBar()
    {
        GameObject[] Overlays = new GameObject[6];
        for (int i = 0; i < 6; i++) {
            Overlays[i] = DragableUnits[i].SkillProgressBar.transform.FindChild("Overlay").gameObject;
            // The overlays are set half transparent once, before the blinking starts.
            Overlays[i].GetComponent<UISprite>().alpha = 0.5f;
        }

        bool showing = false;
        while (true)
        {
            yield return new WaitForSeconds(.15f);

            for (int i = 0; i < 6; i++)
            {
                if (Overlays[i] != null)
                {
                    if (DragableUnits[i].SkillProgressBar.value >= 1) {
                        Overlays[i].SetActive(showing);
                    } else {
                        Utils.Hide(Overlays[i]);
                    }
                }
            }
            showing = !showing;
        }
    }
    
    #endregion
}
