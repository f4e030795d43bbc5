/*
 * Loads unit, item and job icon sprites at startup and serves them by codename to the rest of the
 * UI. Awake registers the static instance and starts a coroutine that blocks the loading panel and
 * downloads the three groups one after another through imageHelper. Each result is stored in its
 * own dictionary; after the last group the panel is unblocked and Ready is set. Lookups read those
 * dictionaries, so calls made before Ready can find them empty and throw. Currency lookups accept
 * several alias names per currency and map each to one of six fixed item codenames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class IconManager : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake and cleared in OnDestroy; other classes reach the loaded sprites
    /// through it.
    /// </summary>
    public static IconManager instance;

    public ImageHelper imageHelper;

    public Sprite UnitEquipWeapon;
    public Sprite UnitEquipArmor;

    /// <summary>
    /// Each dictionary starts empty and is replaced wholesale, not merged, when its download group
    /// completes.
    /// </summary>
    Dictionary<string, Sprite> UnitIconSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> ItemIconSprites = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> JobIconSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Set true only at the end of LoadIcon, after all three download groups have finished.
    /// </summary>
    [HideInInspector]
    public bool Ready = false;

    void Awake()
    {
        instance = this;
        StartCoroutine(LoadIcon());
    }

    IEnumerator LoadIcon()
    {
        // Blocks the UI for the whole load; it is unblocked only after the job group finishes.
        LoadingPanel.instance.Block(true);

        var BundleUrls = new List<string>();
        var Codenames = new List<string>();

        // init unit sprites
        foreach(UnitData unit in GameManager.instance.UnitData.ByID.Values)
        {
            BundleUrls.Add(unit.BundleName);
            Codenames.Add(unit.CodeName);
        }
        // Yielding on the nested coroutine makes each group finish before the lists are cleared
        // and refilled for the next one.
        yield return StartCoroutine(imageHelper.DownloadSprites(BundleUrls.ToArray ()  , Codenames, delegate(Dictionary<string, Sprite> Sprites)	{
            DownloadSpritesCompleted("unit", Sprites);
        }));

        BundleUrls.Clear();
        Codenames.Clear();

        // init item sprites
        foreach(ItemData item in GameManager.instance.ItemData.ByID.Values)
        {
            BundleUrls.Add(item.BundleName);
            Codenames.Add(item.Codename);
        }
        // The six currency codenames are appended with no matching bundle URL; Get(type) later
        // reads exactly these six keys from the item dictionary.
        Codenames.Add("arena_coin");
        Codenames.Add("gem");
        Codenames.Add("honor_pts");
        Codenames.Add("pearl");
        Codenames.Add("stardust");
        Codenames.Add("zeny");
        yield return StartCoroutine(imageHelper.DownloadSprites(BundleUrls.ToArray (), Codenames, delegate(Dictionary<string, Sprite> Sprites)	{
            DownloadSpritesCompleted("item", Sprites);
        }));

        BundleUrls.Clear();
        Codenames.Clear();

        // init job sprites
        foreach (JobData job in GameManager.instance.JobData.ByID.Values)
        {
            BundleUrls.Add(job.BundleName);
            Codenames.Add(job.CodeName);
            // Each job adds one bundle URL but three names: its codename plus its female and male
            // sprite names.
            Codenames.Add(job.GetSpriteName(GlobalEnum.Gender.FEMALE));
            Codenames.Add(job.GetSpriteName(GlobalEnum.Gender.MALE));
        }
        yield return StartCoroutine(imageHelper.DownloadSprites(BundleUrls.ToArray(), Codenames, delegate(Dictionary<string, Sprite> Sprites)
        {
            DownloadSpritesCompleted("job", Sprites);
        }));

        LoadingPanel.instance.Block(false);
        Ready = true;
    }

    /// <summary>
    /// Routes a finished download to the dictionary named by type; any other type string is
    /// ignored.
    /// </summary>
    void DownloadSpritesCompleted(string type, Dictionary<string, Sprite> aSourceSprites)
    {
        switch(type)
        {
            case "unit":
                UnitIconSprites = aSourceSprites;
                break;

            case "item":
                ItemIconSprites = aSourceSprites;
                break;

            case "job":
                JobIconSprites = aSourceSprites;
                break;
        }
    }

    /// <summary>
    /// Formats an amount with the currency's display name, and aliases share a label, so "money"
    /// and "zeny" both give NumberFormat(count) followed by " Zeny". Unknown types throw.
    /// </summary>
    public string GetText(string type, int count)
    {
        switch(type)
        {
            case "arena_coin":
            case "arena_gem":
                return Utils.NumberFormat(count) + " Arena Gem";

            case "gem":
            case "point":
                return Utils.NumberFormat(count) + " Gem";

            case "honor_pts":
            case "honor_point":
            case "honor":
                return Utils.NumberFormat(count) + " Honor Point";

            case "pearl":
                return Utils.NumberFormat(count) + " Pearl";

            case "stardust":
            case "karma":
                return Utils.NumberFormat(count) + " Stardust";

            case "zeny":
            case "money":
                return Utils.NumberFormat(count) + " Zeny";

            default:
                throw new Exception("Cannot find Icon for type: " + type + " [ They have only arena_coin, gem, honor_pts, pearl, stardust and zeny ]");
        }
    }

    /// <summary>
    /// Maps a currency name or alias to one of the six fixed item codenames and returns that
    /// sprite; a missing key throws from the dictionary indexer, as it does before the item group
    /// has loaded.
    /// </summary>
    public Sprite Get(string type)
    {
        switch (type)
        {
            case "arena_coin":
            case "arena_gem":
                return ItemIconSprites["arena_coin"];

            case "gem":
            case "point":
                return ItemIconSprites["gem"];

            case "honor_pts":
            case "honor_point":
            case "honor":
                return ItemIconSprites["honor_pts"];

            case "pearl":
                return ItemIconSprites["pearl"];

            case "stardust":
            case "karma":
                return ItemIconSprites["stardust"];

            case "zeny":
            case "money":
                return ItemIconSprites["zeny"];

            default:
                throw new Exception("Cannot find Icon for type: " + type + " [ They have only arena_coin, gem, honor_pts, pearl, stardust and zeny ]");
        }
    }

    /// <summary>
    /// Looks up codename in the dictionary picked by type, throwing with the codename when it is
    /// absent and with the type when that is not unit, job or item.
    /// </summary>
    public Sprite Get(string codename, string type)
    {
        switch(type)
        {
            case "unit":
                if (UnitIconSprites.ContainsKey(codename))
                {
                    return UnitIconSprites[codename];
                }
                else
                {
                    throw new Exception("Cannot find unit icon codename: " + codename);
                }

            case "job":
                if (JobIconSprites.ContainsKey(codename))
                {
                    return JobIconSprites[codename];
                }
                else
                {
                    throw new Exception("Cannot find job icon codename: " + codename);
                }

            case "item":
                if (ItemIconSprites.ContainsKey(codename))
                {
                    return ItemIconSprites[codename];
                }
                else
                {
                    throw new Exception("Cannot find item icon codename: " + codename);
                }
        }

        throw new Exception("Cannot find icon type: " + type);
    }

    /// <summary>
    /// Drops the static handle and the cached sprites, then asks Unity to unload assets that
    /// nothing references anymore.
    /// </summary>
    void OnDestroy()
    {
        instance = null;

        UnitIconSprites.Clear();
        ItemIconSprites.Clear();
        JobIconSprites.Clear();

        Resources.UnloadUnusedAssets();
    }
}
