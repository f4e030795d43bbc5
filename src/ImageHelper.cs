/*
 * Downloads asset bundles through RequestHelper.SimpleWWW and pulls named sprites, or other
 * assets, out of them. Sprite loads end in Done or the multi-bundle callback: LoadSprites builds a
 * name-to-sprite map, SetTarget shows the first requested name on a UI2DSprite, and the caller's
 * callback gets the map. The multi-url paths merge bundles into one map, with later bundles
 * replacing earlier sprites of the same name. The generic DownloadAndCache adds prefabs as
 * children instead of setting a sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads named sprites from asset bundles. With a target, the first sprite loaded is set on the
/// target's UI2DSprite; without one, on this object's when it carries one.
/// </summary>
public class ImageHelper : MonoBehaviour
{
    /// <summary>
    /// When true, SetTarget calls the widget's MakePixelPerfect after assigning the sprite.
    /// </summary>
    public bool MakePixelPerfect = false;
    /// <summary>
    /// Depth given to the widget a sprite is set on; below zero leaves it.
    /// </summary>
    public int depth = -1;

    public void Load(string url, string name)
    {
        Load(url, new List<string>() { name }, null, null);
    }

    public void Load(string url, string name, Action<Dictionary<string, Sprite>> callback)
    {
        Load(url, new List<string>() { name }, null, callback);
    }

    public void Load(string url, string name, int version, Action<Dictionary<string, Sprite>> callback)
    {
        // The only overload that passes a version on to SimpleWWW; it sets the sprite on this
        // object's own UI2DSprite.
        RequestHelper.SimpleWWW(url, www => Done(www, new List<string>() { name }, null, callback), true, version);
    }

    public void Load(string url, List<string> names, GameObject target, Action<Dictionary<string, Sprite>> callback)
    {
        RequestHelper.SimpleWWW(url, www => Done(www, names, target, callback), true);
    }

    /// <summary>
    /// Loads the names from several bundles and calls back once with all of them.
    /// </summary>
    public void Load(string[] urls, List<string> names, GameObject target, Action<Dictionary<string, Sprite>> callback)
    {
        Dictionary<string, Sprite> all = new Dictionary<string, Sprite>();
        // Counts the downloads still out; each callback lowers it, and the one that brings it to
        // zero sets the target and calls back, so the callback fires once whatever order the
        // bundles arrive in.
        int left = urls.Length;
        if (left == 0)
        {
            // With no bundles, Done with a null download gives an empty map, sets nothing and
            // still calls back.
            Done(null, names, target, callback);
            return;
        }
        foreach (string url in urls)
        {
            RequestHelper.SimpleWWW(url, www =>
            {
                // A failed bundle adds nothing but still counts down, so one bad url does not stop
                // the callback.
                foreach (KeyValuePair<string, Sprite> pair in LoadSprites(www, names))
                {
                    all[pair.Key] = pair.Value;
                }
                left--;
                if (left == 0)
                {
                    SetTarget(all, names, target);
                    if (callback != null)
                    {
                        callback(all);
                    }
                }
            }, true);
        }
    }

    /// <summary>
    /// Loads the names from each bundle in turn; a bundle listed twice is downloaded once.
    /// </summary>
    public IEnumerator DownloadSprites(string[] urls, List<string> names, Action<Dictionary<string, Sprite>> callback)
    {
        Dictionary<string, Sprite> all = new Dictionary<string, Sprite>();
        List<string> done = new List<string>();
        foreach (string url in urls)
        {
            if (done.Contains(url))
            {
                continue;
            }
            done.Add(url);
            // Unlike the Load paths, nothing here sets a target sprite; the merged map reaches
            // only the callback, after the loop.
            yield return RequestHelper.SimpleWWW(url, www =>
            {
                foreach (KeyValuePair<string, Sprite> pair in LoadSprites(www, names))
                {
                    all[pair.Key] = pair.Value;
                }
            }, true);
        }
        if (callback != null)
        {
            callback(all);
        }
    }

    public IEnumerator DownloadAndCache(string url, string name)
    {
        return DownloadAndCache(url, new List<string>() { name }, null, null);
    }

    public IEnumerator DownloadAndCache(string url, string name, Action<Dictionary<string, Sprite>> callback)
    {
        return DownloadAndCache(url, new List<string>() { name }, null, callback);
    }

    public IEnumerator DownloadAndCache(string url, List<string> names, Action<Dictionary<string, Sprite>> callback)
    {
        return DownloadAndCache(url, names, null, callback);
    }

    public IEnumerator DownloadAndCache(string url, List<string> names, GameObject target, Action<Dictionary<string, Sprite>> callback)
    {
        yield return RequestHelper.SimpleWWW(url, www => Done(www, names, target, callback), true);
    }

    /// <summary>
    /// Loads named assets of another type (map prefabs) from a bundle; a prefab is put under this
    /// object.
    /// </summary>
    public IEnumerator DownloadAndCache<T>(string url, string name, Action<Dictionary<string, T>> callback) where T : UnityEngine.Object
    {
        yield return RequestHelper.SimpleWWW(url, www =>
        {
            Dictionary<string, T> assets = LoadAssets<T>(www, new List<string>() { name });
            foreach (T asset in assets.Values)
            {
                // Only GameObject assets are instantiated under this object through
                // NGUITools.AddChild; assets of other types reach the callback alone.
                if (asset is GameObject)
                {
                    NGUITools.AddChild(gameObject, asset as GameObject);
                }
            }
            if (callback != null)
            {
                callback(assets);
            }
        }, true);
    }

    private void Done(WWW www, List<string> names, GameObject target, Action<Dictionary<string, Sprite>> callback)
    {
        Dictionary<string, Sprite> sprites = LoadSprites(www, names);
        SetTarget(sprites, names, target);
        if (callback != null)
        {
            callback(sprites);
        }
    }

    private void SetTarget(Dictionary<string, Sprite> sprites, List<string> names, GameObject target)
    {
        UI2DSprite widget = null;
        if (target != null)
        {
            widget = target.GetComponent<UI2DSprite>();
        }
        else if (this != null && gameObject != null)
        {
            // Unity reports a destroyed component as null, so the check above skips this object if
            // it was destroyed before its download finished.
            widget = gameObject.GetComponent<UI2DSprite>();
        }
        // Only the first requested name is shown: with names ["a","b"] and only "b" loaded,
        // nothing is set, and a missing widget or empty name list also leaves it untouched.
        if (widget == null || names.Count == 0 || !sprites.ContainsKey(names[0]))
        {
            return;
        }
        widget.sprite2D = sprites[names[0]];
        if (depth >= 0)
        {
            widget.depth = depth;
        }
        if (MakePixelPerfect)
        {
            widget.MakePixelPerfect();
        }
    }

    /// <summary>
    /// The named sprites a downloaded bundle holds; a failed download gives none.
    /// </summary>
    public static Dictionary<string, Sprite> LoadSprites(WWW www, List<string> names)
    {
        return LoadAssets<Sprite>(www, names);
    }

    public static Dictionary<string, T> LoadAssets<T>(WWW www, List<string> names) where T : UnityEngine.Object
    {
        Dictionary<string, T> assets = new Dictionary<string, T>();
        // A missing download, an error text or a download without a bundle all give an empty map,
        // never null.
        if (www == null || !string.IsNullOrEmpty(www.error) || www.assetBundle == null)
        {
            return assets;
        }
        foreach (string name in names)
        {
            // Names the bundle lacks are left out, so callers must check for a key before
            // indexing; a name given twice fills one key.
            T asset = www.assetBundle.LoadAsset<T>(name);
            if (asset != null)
            {
                assets[name] = asset;
            }
        }
        return assets;
    }
}
