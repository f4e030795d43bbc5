using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Wraps a StringBuilder so JsonToLuaObject can build its output with += instead of Append.
    /// </summary>
    public struct StringBuilderConcat
    {
        private System.Text.StringBuilder sb;

        public static explicit operator StringBuilderConcat(System.Text.StringBuilder sb)
        {
            StringBuilderConcat sbc = new StringBuilderConcat();
            sbc.sb = sb;
            return sbc;
        }

        public static StringBuilderConcat operator +(StringBuilderConcat sbc, string text)
        {
            sbc.sb.Append(text);
            return sbc;
        }

        public override string ToString()
        {
            return sb.ToString();
        }
    }

    //Load bundle stuff
    private int currentLoad { get { return _currentLoad; } set { _currentLoad = value; } }
    private int maxLoad { get { return _maxLoad; } set { _maxLoad = value; } }

    /// <summary>
    /// The bundles still to download for the units on the field, by full address, each with the
    /// slots ("p1_0", "p2_5") that take their sprites from it. A unit whose sprite helper already
    /// holds textures is loaded and left out. Reading it registers those slots' sprite helpers in
    /// aSpriteHelper and aParam for LoadSpriteCompleted, and restarts the load count at 0 of the
    /// number of helpers.
    /// </summary>
    private Dictionary<string, List<string>> aURL
    {
        get
        {
            Dictionary<string, List<string>> urls = new Dictionary<string, List<string>>();
            aSpriteHelper.Clear();
            aParam.Clear();
            maxLoad = 0;
            currentLoad = 0;

            for (int i = 0; i < 6; i++)
            {
                if (playerData != null && i < AllyUnits.Count)
                {
                    URLAdd(urls, playerData["army"][i], AllyUnits[i].spriteHelper, "p1_" + i, true, i == 5 && !isVersusPlayer);
                }
                if (enemyData != null && i < EnemyUnits.Count)
                {
                    URLAdd(urls, enemyData["army"][i], EnemyUnits[i].spriteHelper, "p2_" + i, false, false);
                }
            }
            return urls;
        }
    }

    private void URLAdd(Dictionary<string, List<string>> urls, JSONNode unit, SpriteHelper helper, string slot, bool isAlly, bool isFriend)
    {
        if (unit.AsObject == null || unit.AsObject.Count <= 0 || helper.Textures.Count > 0)
        {
            return;
        }

        string url = ConfigGame.ImageUrl + UnitBundleName(unit);
        if (!urls.ContainsKey(url))
        {
            urls.Add(url, new List<string>());
            aSpriteHelper.Add(url, new List<SpriteHelper>());
            aParam.Add(url, new List<_param>());
        }
        urls[url].Add(slot);
        aSpriteHelper[url].Add(helper);
        aParam[url].Add(new _param(SpriteSheetGet(unit), isAlly, isFriend,
            Resources.Load<AudioClip>("Sound_effect/Unit/" + unit["damage_clip"].AsString),
            Resources.Load<AudioClip>("Sound_effect/Unit/" + unit["dead_clip"].AsString)));
        maxLoad++;
    }

    /// <summary>
    /// The same bundle names as the reserve units': a boss above size 1 comes from the big-unit
    /// bundle, every other unit from the folder of its unitType.
    /// </summary>
    private string UnitBundleName(JSONNode unit)
    {
        if (unit["unitType"].AsString == "boss")
        {
            if (unit["size"].AsFloat <= 1)
                return "unit/" + unit["codename"].AsString + ".unity3d";
            else
                return "unit_big/" + unit["codename"].AsString + "_big.unity3d";
        }
        return unit["unitType"].AsString + "/" + unit["codename"].AsString + ".unity3d";
    }

    /// <summary>
    /// The wave that the label has moved on to ("2/2") takes the field: its enemies come from the
    /// server's wave list, the enemy figures and HP bars start anew (their bundles load in
    /// initNextWave), and the battle script starts the wave.
    /// </summary>
    void NextWaveSet()
    {
        CurrentWave = wave["current"].AsInt;
        enemyData = aWaveData[CurrentWave - 1].AsObject;
        BossIndex = enemyData["boss_index"].AsInt;
        isBundleLoaded = false;
        foreach (EnemyUnit enemy in EnemyUnits)
        {
            enemy.spriteHelper.Clear(true, false);
        }
        ResetAllEnemyHP();
        CallLuaInitWave();
    }

    IEnumerator _callLuaInit()
    {
        yield return StartCoroutine(_callLuaInit(true, false));
    }

    /// <summary>
    /// The statusRemove counterpart: each listed unit of the side gets its status, then the log
    /// advances.
    /// </summary>
    void statusAdd(JSONNode action)
    {
        if (action["player"].AsString == "p1")
        {
            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                AllyUnits[_action["position"].AsInt].StatusAdd((string)_action["status"]);
            }
        }
        else if (action["player"].AsString == "p2")
        {
            foreach (JSONNode _action in action["aAction"].AsArray)
            {
                EnemyUnits[_action["position"].AsInt].StatusAdd((string)_action["status"]);
            }
        }
        else
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
        logRun(++currentLogIndex);
    }

    /// <summary>
    /// The next wave's units could not be downloaded: the battle can't go on, so the player is
    /// sent back to the quest list.
    /// </summary>
    void ShowNextWaveError()
    {
        LoadingPanel.instance.Hide();
        MessageBoxPanel.instance.Show(
            "Loading Error", // Hard-code
            Localization.Get("err_bundle_1"),
            MessageBoxPanel.Type.OK,
            GetToQuestList
        );
    }

    void GetToQuestList()
    {
        Clean();
        SceneController.instance.LoadLevel("Main", battleMode);
    }

    #region Drops
    private IEnumerator StardustAdd(Transform Parent, int Count)
    {
        yield return StartCoroutine(StardustAdd(Parent, Count, null, null));
    }

    /// <summary>
    /// MoneyAdd's split, over the stardust drop range and with stardust icons.
    /// </summary>
    private IEnumerator StardustAdd(Transform Parent, int Count, int? forceDropCount, Action OnFinish)
    {
        return MoneyAdd(Parent, Count, forceDropCount, OnFinish, true);
    }

    /// <summary>
    /// One zeny (or stardust) icon: it bounces out of the fallen enemy, lies still, then flies to
    /// its counter, which only then grows by count.
    /// </summary>
    private IEnumerator MoneyIconCreate(Transform Parent, int group, int count, int order, bool stardust)
    {
        DropingCount++;

        float randYMin = 7.5f * 5 - (order * 5);
        GameObject _Icon = MyObjectPool.instance.Spawn(stardust ? StarDustIcon : MoneyIcon, Parent, new Vector3(0f, randYMin));
        UI2DSprite rewardIcon = stardust ? StardustRewardIcon : MoneyRewardIcon;
        yield return StartCoroutine(DropIconFly(_Icon, stardust ? "icon_stardust_white_alpha_" : "icon_zeny_white_alpha_", rewardIcon, group, order));

        if (stardust)
        {
            CurrentStarDust += count;
            StarDustLabel.text = "x" + CurrentStarDust.ToString("D5");
        }
        else
        {
            CurrentMoney += count;
            MoneyLabel.text = "x" + CurrentMoney.ToString("D5");
        }
        SoundManager.SFX.Play(PickUpClip, false);

        MyObjectPool.instance.Recycle(_Icon);
        if (stardust)
        {
            StardustRewardIconCoroutine = BlinkAgain(StardustRewardIconCoroutine, rewardIcon);
        }
        else
        {
            MoneyRewardIconCoroutine = BlinkAgain(MoneyRewardIconCoroutine, rewardIcon);
        }

        DropingCount--;
    }

    /// <summary>
    /// Stops the counter icon's running blink and starts it again.
    /// </summary>
    private Coroutine BlinkAgain(Coroutine running, UI2DSprite rewardIcon)
    {
        if (running != null)
        {
            StopCoroutine(running);
        }
        return StartCoroutine(RewardIconBlink(rewardIcon));
    }

    /// <summary>
    /// A dropped item shows its own image and counts into the item counter when it arrives.
    /// </summary>
    private IEnumerator ItemAdd(Transform Parent, Item item)
    {
        DropingCount++;

        GameObject _Icon = MyObjectPool.instance.Spawn(ItemIcon, Parent, new Vector3(0f, 37.5f));
        if (itemDropSprites != null && itemDropSprites.ContainsKey(item.Codename))
        {
            _Icon.GetComponent<UI2DSprite>().sprite2D = itemDropSprites[item.Codename];
        }
        yield return StartCoroutine(DropIconFly(_Icon, null, ItemRewardIcon, 1, 0));

        CurrentItems.Add(item.ID, item.Count);
        ItemDropLabel.text = "x" + CurrentItems.sum.ToString("D2");
        SoundManager.SFX.Play(PickUpClip, false);

        MyObjectPool.instance.Recycle(_Icon);
        if (ItemRewardIconCoroutine != null)
        {
            StopCoroutine(ItemRewardIconCoroutine);
        }
        ItemRewardIconCoroutine = StartCoroutine(RewardIconBlink(ItemRewardIcon));

        DropingCount--;
    }

    /// <summary>
    /// A dropped unit falls as the drop sprite of its rarity (UnitDropSprites from 1 star up). A
    /// unit of 3 stars or more also flashes its R, SR or SSR sign with the rare pick-up sound.
    /// </summary>
    private IEnumerator UnitAdd(Transform Parent, UnitData unit)
    {
        DropingCount++;

        GameObject _Icon = MyObjectPool.instance.Spawn(UnitIcon, Parent, new Vector3(0f, 37.5f));
        if (UnitDropSprites != null && unit.Rarity >= 1 && unit.Rarity <= UnitDropSprites.Length)
        {
            _Icon.GetComponent<UI2DSprite>().sprite2D = UnitDropSprites[unit.Rarity - 1];
        }

        Sprite rarityGet = null;
        if (unit.Rarity >= 5) rarityGet = UnitGetSSR;
        else if (unit.Rarity == 4) rarityGet = UnitGetSR;
        else if (unit.Rarity == 3) rarityGet = UnitGetR;
        if (rarityGet != null)
        {
            GameObject _Get = MyObjectPool.instance.Spawn(UnitRarityGetIcon, Parent, new Vector3(0f, 150f));
            _Get.GetComponent<UI2DSprite>().sprite2D = rarityGet;
            SoundManager.SFX.Play(PickUpRareClip, false);
            Utils.DoNextSecs(1f, () => { MyObjectPool.instance.Recycle(_Get); });
        }

        yield return StartCoroutine(DropIconFly(_Icon, null, UnitRewardIcon, 1, 0));

        CurrentUnits.Add(unit.ID, 1);
        UnitDropLabel.text = "x" + CurrentUnits.sum.ToString("D2");
        SoundManager.SFX.Play(PickUpClip, false);

        MyObjectPool.instance.Recycle(_Icon);
        if (UnitRewardIconCoroutine != null)
        {
            StopCoroutine(UnitRewardIconCoroutine);
        }
        UnitRewardIconCoroutine = StartCoroutine(RewardIconBlink(UnitRewardIcon));

        DropingCount--;
    }

    /// <summary>
    /// The drop's path at 24 fps: a 10-frame arc to a random side, a 3-frame bounce, 0.3 s on the
    /// ground, a group delay of 0.1 s per group, then 10 frames of flight onto the counter icon.
    /// With a sprite prefix the white overlay fades out on the way down and back in on the way
    /// up ("icon_zeny_white_alpha_90" to "_0" and back to "_100").
    /// </summary>
    private IEnumerator DropIconFly(GameObject _Icon, string spritePrefix, UI2DSprite target, int group, int order)
    {
        float randX = UnityEngine.Random.Range(-100, 100);
        float randYMax = UnityEngine.Random.Range(150, 300);
        float randYMin = _Icon.transform.localPosition.y;
        int dir = randX > 0 ? 1 : -1;

        Transform _IconTrans = _Icon.transform;
        UISprite sprite = spritePrefix != null ? _Icon.GetComponent<UISprite>() : null;
        // Later icons draw above earlier ones.
        _Icon.GetComponent<UIWidget>().depth = 13 + order;

        float[] arcX = { 0.25f, 0.33f, 0.415f, 0.47f, 0.5f, 0.53f, 0.585f, 0.67f, 0.75f, 1f };
        float[] arcY = { 0.5f, 0.75f, 0.825f, 0.93f, 1f, 0.93f, 0.825f, 0.75f, 0.5f, 0f };
        for (int i = 0; i < arcX.Length; i++)
        {
            yield return new WaitForSeconds(0.0416666666666f);
            _IconTrans.localPosition = new Vector2(randX * arcX[i], randYMax * arcY[i] + randYMin);
            if (sprite != null)
            {
                sprite.spriteName = spritePrefix + (90 - i * 10).ToString();
            }
        }

        SoundManager.SFX.Play(DropClip, false);
        yield return new WaitForSeconds(0.0416666666666f);
        _IconTrans.localPosition = new Vector2(randX + (10 * dir), randYMin + 20);
        yield return new WaitForSeconds(0.0416666666666f);
        _IconTrans.localPosition = new Vector2(randX + (20 * dir), randYMin + 40);
        yield return new WaitForSeconds(0.0416666666666f);
        _IconTrans.localPosition = new Vector2(randX + (30 * dir), randYMin);
        SoundManager.SFX.Play(DropClip, false);

        yield return new WaitForSeconds(0.3f);
        _IconTrans.parent = target.transform;

        yield return new WaitForSeconds(0.1f * group);
        float diffX = _IconTrans.localPosition.x / 10;
        float diffY = _IconTrans.localPosition.y / 10;
        for (int i = 1; i <= 10; i++)
        {
            yield return new WaitForSeconds(0.0416666666666f);
            _IconTrans.localPosition = new Vector2(_IconTrans.localPosition.x - diffX, _IconTrans.localPosition.y - diffY);
            if (sprite != null)
            {
                sprite.spriteName = spritePrefix + (i * 10).ToString();
            }
        }
    }

    /// <summary>
    /// The counter icon pops to 40 px with half flash, then shrinks back to 30 px.
    /// </summary>
    private IEnumerator RewardIconBlink(UI2DSprite rewardIcon)
    {
        rewardIcon.SetDimensions(40, 40);
        rewardIcon.material.SetFloat("_FlashAmount", 0.5f);
        yield return new WaitForSeconds(0.0416666666666f);

        rewardIcon.SetDimensions(35, 35);
        rewardIcon.material.SetFloat("_FlashAmount", 0.25f);
        yield return new WaitForSeconds(0.0416666666666f);

        rewardIcon.SetDimensions(30, 30);
        rewardIcon.material.SetFloat("_FlashAmount", 0);
    }
    #endregion
}
