/*
 * Loads item sprites from asset bundles. Load groups the items by bundle URL (the drop bundle or
 * the id bundle) and requests each bundle once through RequestHelper.SimpleWWW. It merges the
 * sprites from ImageHelper.LoadSprites into one dictionary keyed by codename and passes it to the
 * callback after the last bundle's reply is handled. SetImage then gives those sprites to the
 * waiting widgets, and DownloadBundle does the same load for a single bundle as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item images: each item's sprite, named by its codename, lives in the item bundle of its id
/// block (the drop bundle for drops).
/// </summary>
public static class ItemHelper
{
    public static IEnumerator DownloadBundle(string url, List<string> names, Action<Dictionary<string, Sprite>> callback)
    {
        yield return RequestHelper.SimpleWWW(url, www => callback(ImageHelper.LoadSprites(www, names)), true);
    }

    public static void LoadImage(Item[] items, Action<Dictionary<string, Sprite>> callback)
    {
        Load(items, false, callback);
    }

    public static void LoadImageDrop(Item[] items, Action<Dictionary<string, Sprite>> callback)
    {
        Load(items, true, callback);
    }

    private static void Load(Item[] items, bool isDrop, Action<Dictionary<string, Sprite>> callback)
    {
        // Maps each bundle URL to the distinct codenames wanted from it, so items sharing a bundle
        // cost one request and a repeated codename is loaded once.
        Dictionary<string, List<string>> bundles = new Dictionary<string, List<string>>();
        foreach (Item item in items)
        {
            string url = isDrop ? item.DropBundleName : item.BundleName;
            if (!bundles.ContainsKey(url))
            {
                bundles.Add(url, new List<string>());
            }
            if (!bundles[url].Contains(item.Codename))
            {
                bundles[url].Add(item.Codename);
            }
        }

        Dictionary<string, Sprite> all = new Dictionary<string, Sprite>();
        // Counts bundles still waiting; with two bundles the first reply takes it to 1 and the
        // second to 0, which fires the callback.
        int left = bundles.Count;
        if (left == 0)
        {
            // With no items no reply would ever bring the count to zero, so the callback runs here
            // with the empty dictionary.
            callback(all);
            return;
        }
        foreach (KeyValuePair<string, List<string>> bundle in bundles)
        {
            List<string> names = bundle.Value;
            RequestHelper.SimpleWWW(bundle.Key, www =>
            {
                foreach (KeyValuePair<string, Sprite> pair in ImageHelper.LoadSprites(www, names))
                {
                    // Indexing rather than Add lets a codename from a later bundle replace an
                    // earlier one instead of throwing.
                    all[pair.Key] = pair.Value;
                }
                left--;
                if (left == 0)
                {
                    callback(all);
                }
            }, true);
        }
    }

    /// <summary>
    /// Puts each loaded sprite on every widget waiting for that name; other components (a unit
    /// icon) get it through their setImage.
    /// </summary>
    public static void SetImage<T>(Dictionary<string, Sprite> sprites, Dictionary<string, List<T>> widgets) where T : Component
    {
        foreach (KeyValuePair<string, List<T>> pair in widgets)
        {
            if (!sprites.ContainsKey(pair.Key))
            {
                continue;
            }
            foreach (T widget in pair.Value)
            {
                UI2DSprite sprite = widget as UI2DSprite;
                if (sprite != null)
                {
                    sprite.sprite2D = sprites[pair.Key];
                }
                else
                {
                    widget.gameObject.SendMessage("setImage", sprites[pair.Key]);
                }
            }
        }
    }
}
