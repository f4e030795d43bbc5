/*
 * Gathers helpers used across the game: showing, hiding and fading objects, rebuilding child
 * hierarchies, loading prefabs, delaying calls, formatting numbers, text and durations, reading
 * JSON, cleaning up downloads, reporting errors and signing in with Facebook. Every
 * coroutine-based helper (delays, async loads, download cleanup) runs on one lazily created runner
 * object, so they keep going across scene loads. Times are seconds measured from ServerEpoch and
 * shifted by GameManager.instance.DiffTime when a GameManager exists. The Facebook helpers write
 * the access token and user id into GameManager.instance. The account link ends by clearing the
 * saved session and loading the "Restart" scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Shared helpers. Delayed calls and loads run on a hidden object that survives scene loads.
/// Times follow the server clock: local seconds from 1970-01-01 07:00 plus GameManager.DiffTime.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Has no members of its own; it exists only so static code has a MonoBehaviour to call
    /// StartCoroutine on.
    /// </summary>
    private class Runner : MonoBehaviour
    {
    }

    private static Runner _runner;
    private static Runner runner
    {
        get
        {
            // Unity's overloaded == also treats a destroyed runner as null, so a new hidden object
            // is created whenever the old one is gone.
            if (_runner == null)
            {
                GameObject obj = new GameObject("Utils");
                // DontDestroyOnLoad keeps pending delays and loads alive when a scene changes.
                UnityEngine.Object.DontDestroyOnLoad(obj);
                _runner = obj.AddComponent<Runner>();
            }
            return _runner;
        }
    }

    /// <summary>
    /// Built with an unspecified DateTimeKind, so subtracting it from DateTime.Now or a parsed date
    /// compares wall-clock values with no time-zone conversion.
    /// </summary>
    private static readonly DateTime ServerEpoch = new DateTime(1970, 1, 1, 7, 0, 0);
    /// <summary>
    /// A character's index in this string is its digit value, e.g. 'a' is 10 and 'z' is 35.
    /// </summary>
    private const string Base36Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

    #region Show / Hide
    public static void Show(params GameObject[] objs)
    {
        foreach (GameObject obj in objs)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }

    public static void Hide(params GameObject[] objs)
    {
        foreach (GameObject obj in objs)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Null objects are skipped, because Show and Hide skip them.
    /// </summary>
    public static void SetActive(GameObject obj, bool isActive)
    {
        if (isActive)
        {
            Show(obj);
        }
        else
        {
            Hide(obj);
        }
    }

    public static void ShowAllChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Show(parent.GetChild(i).gameObject);
        }
    }

    public static void HideAllChild(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Hide(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Only alpha changes, so the panel stays active and keeps running while unseen.
    /// </summary>
    public static void Invisible(UIPanel panel)
    {
        Invisible(panel, false);
    }

    public static void Invisible(UIPanel panel, bool isVisible)
    {
        panel.alpha = isVisible ? 1f : 0f;
    }

    public static void TweenShow(GameObject obj, float duration)
    {
        Show(obj);
        // Alpha is first forced to 0 at once, so the fade starts from transparent even if the
        // object was fully visible.
        TweenAlpha.Begin(obj, 0f, 0f);
        TweenAlpha.Begin(obj, duration, 1f);
    }

    public static void TweenHide(GameObject obj, float duration)
    {
        TweenHide(obj, duration, false);
    }

    /// <summary>
    /// Fades out, then hides the object, or destroys it when isDestroy.
    /// </summary>
    public static void TweenHide(GameObject obj, float duration, bool isDestroy)
    {
        TweenAlpha.Begin(obj, duration, 0f);
        // The wait matches the fade length. The object may be destroyed by then, and Unity's null
        // check catches that.
        DoNextSecs(duration, () =>
        {
            if (obj == null)
            {
                return;
            }
            if (isDestroy)
            {
                UnityEngine.Object.Destroy(obj);
            }
            else
            {
                Hide(obj);
                // Alpha goes back to 1 at once, so a later plain Show makes the object visible
                // instead of leaving it transparent.
                TweenAlpha.Begin(obj, 0f, 1f);
            }
        });
    }
    #endregion

    #region Hierarchy
    public static void AddChild(GameObject parent, GameObject child)
    {
        Transform t = child.transform;
        // Setting parent keeps the world position, which is why the local position and scale are
        // reset next.
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localScale = Vector3.one;
        // Only the child object's own layer is copied; its descendants keep theirs.
        child.layer = parent.layer;
    }

    public static void ClearGrid(UIGrid grid)
    {
        RemoveAllChildren(grid.transform, false);
    }

    public static void ClearTable(UITable table)
    {
        RemoveAllChildren(table.transform, false);
    }

    /// <summary>
    /// Children are detached first so a Reposition in the same frame no longer counts them.
    /// </summary>
    public static void RemoveAllChildren(Transform parent, bool isImmediate)
    {
        List<GameObject> children = new List<GameObject>();
        // Children are gathered first because detaching them one by one shifts the indexes and
        // shrinks childCount during the loop.
        for (int i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i).gameObject);
        }
        foreach (GameObject child in children)
        {
            child.transform.parent = null;
            if (isImmediate)
            {
                UnityEngine.Object.DestroyImmediate(child);
            }
            else
            {
                UnityEngine.Object.Destroy(child);
            }
        }
    }

    /// <summary>
    /// Puts a label named after the content under an empty grid, e.g. "No equipment".
    /// </summary>
    public static void AddLabelIfGridIsEmpty(UIGrid grid, string name)
    {
        // A grid that already has a child, including an earlier EmptyLabel, gets no second label.
        if (grid.transform.childCount > 0)
        {
            return;
        }
        GameObject obj = NGUITools.AddChild(grid.gameObject);
        obj.name = "EmptyLabel";
        UILabel label = obj.AddComponent<UILabel>();
        // The localized "no_item_var" text must hold "{0}", which is replaced by name.
        label.text = Localization.Get("no_item_var").Replace("{0}", name);
    }

    public static void ResetScrollview(UIScrollView scrollView)
    {
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Sets the local position; a component left out keeps its current value.
    /// </summary>
    public static void setPosition(this Transform t, float? x = null, float? y = null, float? z = null)
    {
        Vector3 position = t.localPosition;
        // A null argument keeps the current component, e.g. setPosition(y: 5) on (1, 2, 3) gives
        // (1, 5, 3).
        t.localPosition = new Vector3(x ?? position.x, y ?? position.y, z ?? position.z);
    }

    public static void setPosition(this GameObject obj, float? x = null, float? y = null, float? z = null)
    {
        setPosition(obj.transform, x, y, z);
    }

    public static void setScale(Transform t, float x, float y, float z)
    {
        t.localScale = new Vector3(x, y, z);
    }

    public static void LoadAsync(string path, Action<GameObject> callback)
    {
        runner.StartCoroutine(_loadAsync(path, callback));
    }

    private static IEnumerator _loadAsync(string path, Action<GameObject> callback)
    {
        ResourceRequest request = Resources.LoadAsync<GameObject>(path);
        yield return request;
        // The asset is null when nothing at path loads as a GameObject, and the callback still
        // runs with that null.
        callback(request.asset as GameObject);
    }

    /// <summary>
    /// Loads the prefab at path and adds a copy of it under parent.
    /// </summary>
    public static void InstantiateEasy(this GameObject parent, string path, Action<GameObject> callback)
    {
        LoadAsync(path, (GameObject prefab) =>
        {
            // Runs only after the asynchronous load finishes, so the copy never exists within the
            // same call.
            GameObject obj = NGUITools.AddChild(parent, prefab);
            callback(obj);
        });
    }
    #endregion

    #region Delay
    public static void DoNextFrame(Action action)
    {
        DoNextFrame(1, action);
    }

    public static void DoNextFrame(int frames, Action action)
    {
        // With frames 0 the coroutine never yields, and StartCoroutine runs the action before this
        // call returns.
        runner.StartCoroutine(_doNextFrame(frames, action));
    }

    private static IEnumerator _doNextFrame(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
        {
            // Each null yield waits one rendered frame.
            yield return null;
        }
        action();
    }

    public static void DoNextSecs(float seconds, Action action)
    {
        runner.StartCoroutine(_doNextSecs(seconds, action));
    }

    private static IEnumerator _doNextSecs(float seconds, Action action)
    {
        // WaitForSeconds counts scaled time, so Time.timeScale stretches or pauses the delay.
        yield return new WaitForSeconds(seconds);
        action();
    }
    #endregion

    #region Text
    public static bool empty(string str)
    {
        // Besides null and "", the server strings "0" and "null" also count as empty.
        return string.IsNullOrEmpty(str) || str == "0" || str == "null";
    }

    public static bool empty(JSONNode node)
    {
        // A node holding 0 has Value "0", so it is empty too.
        return node == null || empty(node.Value);
    }

    public static string NumberFormat(double number)
    {
        // Up to two decimals, dropped when zero: 1234.5 gives "1,234.5" and 1234 gives "1,234".
        return number.ToString("#,0.##", CultureInfo.InvariantCulture);
    }

    public static string NumberFormat(double number, int decimals)
    {
        // The pattern gets one optional digit per decimal, e.g. 3 gives "#,0.###", so 1234.5678
        // becomes "1,234.568". Negative counts are treated as 0.
        return number.ToString("#,0." + new string('#', Mathf.Max(decimals, 0)), CultureInfo.InvariantCulture);
    }

    public static string NumberFormat(string number)
    {
        double value;
        // Invariant culture means "1234.5" always parses with '.' as the decimal point; text that
        // does not parse is returned unchanged.
        if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return NumberFormat(value);
        }
        return number;
    }

    public static Color color(int r, int g, int b)
    {
        // Channels are scaled from 0–255 to 0–1 with full opacity, e.g. (255, 128, 0) gives about
        // (1, 0.502, 0, 1).
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }

    public static string UpperCaseFirst(string text)
    {
        return UpperCaseFirst(text, ' ', false);
    }

    public static string UpperCaseFirst(string text, char separator)
    {
        return UpperCaseFirst(text, separator, false);
    }

    /// <summary>
    /// "unit_capacity" with '_' and removeSeparator gives "UnitCapacity"; "iron sword" with ' '
    /// gives "Iron Sword".
    /// </summary>
    public static string UpperCaseFirst(string text, char separator, bool removeSeparator)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        string[] words = text.Split(separator);
        for (int i = 0; i < words.Length; i++)
        {
            // Empty pieces from doubled separators are kept, so the spacing of the text survives
            // the join.
            if (words[i].Length > 0)
            {
                words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1);
            }
        }
        return string.Join(removeSeparator ? string.Empty : separator.ToString(), words);
    }

    /// <summary>
    /// Separator placed before an item of a list in a sentence: nothing before the first, " or "
    /// before the last, ", " otherwise.
    /// </summary>
    public static string AddOrSeperator(int length, bool isLast)
    {
        if (length == 0)
        {
            return string.Empty;
        }
        // length is the count of items already written; building "a, b or c" adds nothing before
        // a, ", " before b and the localized " or " before c.
        return isLast ? " " + Localization.Get("or") + " " : ", ";
    }

    public static string SystemLanguage
    {
        get
        {
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "th":
                    return "th";
                case "my":
                    // The platform reports Burmese as "my", and the game maps it to "mm". Every
                    // other language falls back to "en".
                    return "mm";
                default:
                    return "en";
            }
        }
    }

    public static long Base36ToBase10(string value)
    {
        long result = 0;
        foreach (char c in value.Trim().ToLower())
        {
            // The input is trimmed and lowercased first, so "ZZ" and " zz " are read alike.
            int digit = Base36Digits.IndexOf(c);
            if (digit < 0)
            {
                // Any character outside 0–9 and a–z makes the whole result 0.
                return 0;
            }
            // Horner's rule: "zz" gives 35 × 36 + 35 = 1295.
            result = result * 36 + digit;
        }
        return result;
    }

    public static string Base10ToBase36(string value)
    {
        long number;
        if (!long.TryParse(value, out number))
        {
            return string.Empty;
        }
        return Base10ToBase36(number);
    }

    public static string Base10ToBase36(long number)
    {
        if (number == 0)
        {
            return "0";
        }
        StringBuilder sb = new StringBuilder();
        // Only positive numbers enter the loop, so a negative number yields an empty string.
        while (number > 0)
        {
            sb.Insert(0, Base36Digits[(int)(number % 36)]);
            number /= 36;
        }
        // The output is uppercase, e.g. 1295 gives "ZZ". Base36ToBase10 lowercases its input, so
        // the round trip still matches.
        return sb.ToString().ToUpper();
    }
    #endregion

    #region Time
    public static double Timestamp()
    {
        // Without a GameManager the offset is 0 and the result is the local clock alone.
        double diff = GameManager.instance != null ? GameManager.instance.DiffTime : 0;
        return (DateTime.Now - ServerEpoch).TotalSeconds + diff;
    }

    public static DateTime DateTimeNow()
    {
        // Adds the server-adjusted seconds back onto the epoch, giving the server's current
        // wall-clock time.
        return ServerEpoch.AddSeconds(Timestamp());
    }

    public static double StrToTime(string time)
    {
        DateTime date;
        if (!DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            // Text that does not parse gives 0 rather than an error.
            return 0;
        }
        // Measured from the same epoch as Timestamp, but with no DiffTime added.
        return (date - ServerEpoch).TotalSeconds;
    }

    public static string timeToString(double seconds)
    {
        return timeToString(seconds, 3);
    }

    /// <summary>
    /// "hh:mm:ss", or its first length parts ("hh:mm" for 2), the last one rounded up, so it
    /// reads all zeros only once the time is due.
    /// </summary>
    public static string timeToString(double seconds, int length)
    {
        // unit is the size of the last part shown: length 3 gives 1 second, 2 gives 60 and 1 gives
        // 3600. Lengths outside 1–3 are clamped.
        long unit = (long)Math.Pow(60, 3 - Mathf.Clamp(length, 1, 3));
        // For 3661 seconds at length 2: ceil(3661 / 60) = 62, so total is 3720, and 1:02:00 prints
        // as "01:02". Negative input becomes 0.
        long total = (long)Math.Max(0, Math.Ceiling(seconds / unit)) * unit;
        // Hours are not capped at 24, so 90000 seconds shows "25:00:00".
        long[] parts = new long[] { total / 3600, total % 3600 / 60, total % 60 };
        List<string> result = new List<string>();
        for (int i = 0; i < Mathf.Clamp(length, 1, 3); i++)
        {
            result.Add(parts[i].ToString("00"));
        }
        return string.Join(":", result.ToArray());
    }

    public static string timeToLongString(double seconds)
    {
        return timeToLongString(seconds, false, false);
    }

    public static string timeToLongString(double seconds, bool withMinute)
    {
        return timeToLongString(seconds, withMinute, false);
    }

    /// <summary>
    /// "2 day 3 hour", with minutes and seconds when asked; zero days are left out.
    /// </summary>
    public static string timeToLongString(double seconds, bool withMinute, bool withSecond)
    {
        // Fractions are dropped and negatives become 0. For 90061 seconds this gives 1 day, 1
        // hour, 1 minute and 1 second.
        long total = (long)Math.Max(0, Math.Floor(seconds));
        long day = total / 86400;
        long hour = total % 86400 / 3600;
        long minute = total % 3600 / 60;
        long second = total % 60;
        List<string> result = new List<string>();
        if (day > 0)
        {
            result.Add(day + " " + Localization.Get("day"));
        }
        // Hours are always listed, even when 0, so under an hour with no minutes reads "0 hour".
        result.Add(hour + " " + Localization.Get("hour"));
        if (withMinute)
        {
            result.Add(minute + " " + Localization.Get("minute"));
        }
        if (withSecond)
        {
            result.Add(second + " " + Localization.Get("second"));
        }
        return string.Join(" ", result.ToArray());
    }

    /// <summary>
    /// Online within the last five minutes shows the online state, otherwise the time since the
    /// last access.
    /// </summary>
    public static void SetOnlineIcon(double lastAccessTime, UILabel label, UISprite sprite)
    {
        // lastAccessTime is compared with the server-adjusted clock, so it must be on the
        // Timestamp scale.
        double passed = Timestamp() - lastAccessTime;
        if (passed < 300)
        {
            label.text = Localization.Get("online");
            sprite.color = Color.green;
        }
        else
        {
            // Minutes are added only under a day, e.g. 7260 seconds gives "2 hour 1 minute ago"
            // and 90000 gives "1 day 1 hour ago".
            label.text = timeToLongString(passed, passed < 86400) + " " + Localization.Get("ago");
            sprite.color = Color.gray;
        }
    }

    /// <summary>
    /// Step per frame so that a level's bar fills in one second from where it stands.
    /// </summary>
    public static float CalStepProgressBar(float max, float current, float ratio)
    {
        // The remaining distance is scaled up by the share of the bar not yet filled. For max 100,
        // current 40 and ratio 0.5: 60 / 0.5 = 120.
        float range = ratio < 1f ? (max - current) / (1f - ratio) : max - current;
        // Split over 30 steps, so 120 gives a step of 4. The step is never below 1, so the bar
        // always moves.
        return Mathf.Max(range / 30f, 1f);
    }
    #endregion

    #region JSON and collections
    public static bool IsSetJSONObject(JSONNode node)
    {
        // An object node with no members counts as not set.
        return node != null && node.AsObject != null && node.Count > 0;
    }

    public static bool IsSetJSONArray(JSONNode node)
    {
        return node != null && node.AsArray != null && node.Count > 0;
    }

    public static int[] ParseJSONToIntArray(JSONNode node)
    {
        List<int> result = new List<int>();
        if (node == null)
        {
            return result.ToArray();
        }
        // A JSON array is read item by item. Anything else is read as comma-separated text, so
        // "1,2,3" and [1,2,3] give the same result.
        if (node.AsArray != null && node.Count > 0)
        {
            foreach (JSONNode item in node.AsArray)
            {
                result.Add(item.AsInt);
            }
        }
        else
        {
            // Pieces that are not integers are skipped, e.g. "4, x, 7" gives [4, 7].
            foreach (string item in ParseJSONToListString(node, ','))
            {
                int value;
                if (int.TryParse(item, out value))
                {
                    result.Add(value);
                }
            }
        }
        return result.ToArray();
    }

    public static List<string> ParseJSONToListString(JSONNode node, char separator)
    {
        List<string> result = new List<string>();
        if (node == null)
        {
            return result;
        }
        if (node.AsArray != null && node.Count > 0)
        {
            foreach (JSONNode item in node.AsArray)
            {
                // Array items are taken as they are, without the trimming and empty-dropping
                // applied to split text.
                result.Add(item.Value);
            }
            return result;
        }
        // Split text is trimmed and blank pieces are dropped, e.g. " a,,b " gives ["a", "b"].
        foreach (string item in node.Value.Split(separator))
        {
            if (item.Trim() != string.Empty)
            {
                result.Add(item.Trim());
            }
        }
        return result;
    }

    public static JSONClass ToJSONClass<K, V>(Dictionary<K, V> dict)
    {
        JSONClass result = new JSONClass();
        foreach (KeyValuePair<K, V> pair in dict)
        {
            // Keys and values are stored as their ToString text, so numbers become JSON strings.
            result.Add(pair.Key.ToString(), pair.Value.ToString());
        }
        return result;
    }

    /// <summary>
    /// A new list of a's items followed by b's; a and b are left as they are.
    /// </summary>
    public static List<T> Merge<T>(this List<T> a, List<T> b)
    {
        List<T> result = a != null ? new List<T>(a) : new List<T>();
        if (b != null)
        {
            result.AddRange(b);
        }
        return result;
    }

    public static Dictionary<K, V> Merge<K, V>(Dictionary<K, V> a, Dictionary<K, V> b)
    {
        // Unlike the list Merge, b's entries are written into a itself, and a is returned. A key
        // present in both takes b's value.
        Dictionary<K, V> result = a != null ? a : new Dictionary<K, V>();
        if (b != null)
        {
            foreach (KeyValuePair<K, V> pair in b)
            {
                result[pair.Key] = pair.Value;
            }
        }
        return result;
    }

    public static JSONArray Merge(JSONArray a, JSONArray b)
    {
        // A new array receives the same item nodes from a, then from b.
        JSONArray result = new JSONArray();
        foreach (JSONNode item in a)
        {
            result.Add(item);
        }
        foreach (JSONNode item in b)
        {
            result.Add(item);
        }
        return result;
    }

    public static void AddIfNotExist<T>(this List<T> list, T item)
    {
        // Uses the type's Equals, so the check costs a scan of the whole list.
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    public static void AddIfNotExist<K, V>(this Dictionary<K, V> dict, K key)
    {
        // A missing key is added with default(V), e.g. 0 or null.
        AddIfNotExist(dict, key, default(V));
    }

    /// <summary>
    /// An existing entry is left as it is.
    /// </summary>
    public static void AddIfNotExist<K, V>(this Dictionary<K, V> dict, K key, V value)
    {
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, value);
        }
    }
    #endregion

    #region WWW
    /// <summary>
    /// Unloads the bundle a download holds and frees the download.
    /// </summary>
    public static Coroutine WWWClean(WWW www)
    {
        return runner.StartCoroutine(_wwwClean(www));
    }

    private static IEnumerator _wwwClean(WWW www)
    {
        if (www != null)
        {
            // The bundle is only touched when the download succeeded. Unload(false) frees the
            // bundle but keeps assets already loaded from it.
            if (string.IsNullOrEmpty(www.error) && www.assetBundle != null)
            {
                www.assetBundle.Unload(false);
            }
            www.Dispose();
        }
        // The cleanup runs at once when the coroutine starts; yielding the returned Coroutine also
        // waits one frame.
        yield return null;
    }

    public static Coroutine WWWCleanAndError(WWW www)
    {
        if (www != null)
        {
            // The url and error are logged before the cleanup disposes of the download.
            Debug.LogWarning("Download failed: " + www.url + " " + www.error);
        }
        return WWWClean(www);
    }
    #endregion

    #region Error report
    /// <summary>
    /// Reports an error to the server's log. With a message, the player also sees it in the
    /// message box. Logged as a warning, since errors logged as errors are reported again.
    /// </summary>
    public static void SendErrorToServer(string log, string message = null, Exception e = null, string data = "", User user = null, string luaLog = "")
    {
        Debug.LogWarning("SendErrorToServer: " + log + (e != null ? "\n" + e : string.Empty));
        // The message box appears only when a message is given and a MessageBoxPanel instance
        // exists.
        if (!string.IsNullOrEmpty(message) && MessageBoxPanel.instance)
        {
            MessageBoxPanel.instance.Show(Localization.Get("error"), message);
        }

        JSONClass post = new JSONClass();
        post.Add("log", log);
        post.Add("exception", e != null ? e.ToString() : string.Empty);
        post.Add("data", data ?? string.Empty);
        post.Add("lua_log", luaLog ?? string.Empty);
        // Each field sent is text; the scene, app version and optional player level help place the
        // error.
        post.Add("scene", Application.loadedLevelName);
        post.Add("app_version", ConfigGame.instance != null ? ConfigGame.instance.AppVersion : string.Empty);
        if (user != null)
        {
            post.Add("level", user.Level.ToString());
        }
        RequestHelper.sendRequest(ConfigUrl.ErrorLog, null, post, false);
    }

    public static void LogAndSendErrorToServer(string type, string key, string error, string data, Exception e, User user)
    {
        // The text reads "type (key): error". No message is passed, so the player sees no message
        // box.
        SendErrorToServer(type + " (" + key + "): " + error, null, e, data, user, string.Empty);
    }
    #endregion

    #region Account
    /// <summary>
    /// Facebook is initialised once; the callback runs when it is ready.
    /// </summary>
    public static void FacebookInit(Action callback)
    {
        // An already initialised SDK runs the callback at once, within this call.
        if (Facebook.Unity.FB.IsInitialized)
        {
            callback();
        }
        else
        {
            Facebook.Unity.FB.Init(() => callback());
        }
    }

    /// <summary>
    /// Runs action once the player is logged in to Facebook, asking for the login when needed.
    /// </summary>
    public static IEnumerator FbLoginPublish(Action action)
    {
        // A coroutine: it must be started with StartCoroutine, and it waits frame by frame for the
        // init flag.
        bool isInit = false;
        FacebookInit(() => isInit = true);
        while (!isInit)
        {
            yield return null;
        }
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            action();
            yield break;
        }
        bool isDone = false;
        // Both the failure and success branches set isDone, so the wait below ends either way.
        Facebook.Unity.FB.LogInWithReadPermissions(ConfigGame.FacebookScope, delegate(Facebook.Unity.ILoginResult result)
        {
            isDone = true;
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                // On a cancelled or failed login, action never runs; the loading panel is hidden
                // and the player is told instead.
                LoadingPanel.instance.Hide();
                MessageBoxPanel.instance.Show(Localization.Get("facebook_login_cancelled"));
            }
            else
            {
                GameManager.instance.FBAccessToken = result.AccessToken.TokenString;
                action();
            }
        });
        while (!isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Links the account to Facebook: after the login the player logs in again as a Facebook
    /// user. A cancelled login runs onFail.
    /// </summary>
    public static void StartSyncFacebook(Action onFail, Action onSuccess)
    {
        FacebookInit(() =>
        {
            Facebook.Unity.FB.LogInWithReadPermissions(ConfigGame.FacebookScope, delegate(Facebook.Unity.ILoginResult result)
            {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    onFail();
                    return;
                }
                // The Facebook id and token are saved, and the login type is stored before the
                // session is cleared.
                GameManager.instance.FBUID = result.AccessToken.UserId;
                GameManager.instance.FBAccessToken = result.AccessToken.TokenString;
                PlayerPrefs.SetString("LoginType", "facebook");
                // onSuccess runs before LogOut starts loading the "Restart" scene.
                onSuccess();
                LogOut();
            });
        });
    }

    /// <summary>
    /// Forgets the session and starts again from the login.
    /// </summary>
    public static void LogOut()
    {
        // Only the saved session keys are removed; LoginType stays, so the next login uses it.
        PlayerPrefs.DeleteKey("UserID");
        PlayerPrefs.DeleteKey("Token");
        PlayerPrefs.DeleteKey("RegisterTime");
        // Flushes the deletions to storage before the scene change.
        PlayerPrefs.Save();
        SceneController.instance.LoadLevel("Restart");
    }
    #endregion
}
