using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Client side of the game server protocol. Every call is posted with the user id, the session
/// token, the device id and a fresh random token that the server echoes back; the answer's data
/// goes to the callback, an error answer goes to the message box.
/// </summary>
public class RequestHelper : MonoBehaviour
{
    private class Call
    {
        public string url;
        public Action<JSONNode> callback;
        public JSONClass data;
        public bool isUpdateGameData;
        public bool useCache;
        public bool isRetry;
    }

    private static RequestHelper _instance;
    private static RequestHelper instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject("RequestHelper");
                DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<RequestHelper>();
            }
            return _instance;
        }
    }

    private static Dictionary<string, Call> Calls = new Dictionary<string, Call>();
    private static Dictionary<string, JSONNode> Cache = new Dictionary<string, JSONNode>();

    /// <summary>
    /// Queues a call and returns its random token. Unless isSendImmediately is false the call
    /// starts at once; otherwise startCall(token) sends it.
    /// </summary>
    public static string sendRequest(string url, Action<JSONNode> callback = null, JSONClass data = null, bool isUpdateGameData = true, bool useCache = false, bool isSendImmediately = true, bool isRetry = false)
    {
        string rand = RandomToken();
        Call call = new Call();
        call.url = url;
        call.callback = callback;
        call.data = data;
        call.isUpdateGameData = isUpdateGameData;
        call.useCache = useCache;
        call.isRetry = isRetry;
        Calls[rand] = call;

        if (isSendImmediately)
        {
            instance.StartCoroutine(startCall(rand));
        }
        return rand;
    }

    /// <summary>
    /// Sends the call queued under randToken and finishes when its answer has been handled.
    /// </summary>
    public static IEnumerator startCall(string randToken)
    {
        Call call;
        if (!Calls.TryGetValue(randToken, out call))
        {
            yield break;
        }
        Calls.Remove(randToken);

        string fullUrl = call.url.StartsWith("http") ? call.url : ConfigGame.SiteUrl + call.url;
        string cacheKey = fullUrl + (call.data != null ? call.data.ToString() : string.Empty);

        if (call.useCache && Cache.ContainsKey(cacheKey))
        {
            if (call.callback != null)
            {
                call.callback(Cache[cacheKey]);
            }
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", PlayerPrefs.GetString("UserID"));
        form.AddField("token", PlayerPrefs.GetString("Token"));
        form.AddField("device_id", ConfigGame.deviceID ?? string.Empty);
        form.AddField("rand", randToken);
        if (call.data != null)
        {
            form.AddField("data", call.data.ToString());
        }

        WWW www = new WWW(fullUrl, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            NetworkError(call, www.error);
            yield break;
        }

        JSONNode result = null;
        try
        {
            result = JSON.Parse(www.text);
        }
        catch (Exception)
        {
            result = null;
        }

        if (result == null || result["status"] == null)
        {
            NetworkError(call, "Bad answer from " + call.url);
            yield break;
        }

        if (result["status"].AsString != "ok")
        {
            ServerError(result["error_code"].AsInt, result["message"].AsString);
            yield break;
        }

        if (result["rand"].AsString != randToken)
        {
            NetworkError(call, "Token mismatch from " + call.url);
            yield break;
        }

        JSONNode data = result["data"];
        if (call.url.StartsWith(ConfigUrl.register) || call.url == ConfigUrl.auth)
        {
            KeepSession(data);
        }

        if (call.useCache)
        {
            Cache[cacheKey] = data;
        }

        if (call.isUpdateGameData && result["a_update"] != null && GameManager.instance != null && GameManager.instance.UserObj != null)
        {
            GameManager.instance.UpdateGameData(result["a_update"], call.url);
        }

        if (call.callback != null)
        {
            call.callback(data);
        }

        if (call.isUpdateGameData && result["a_alert"] != null && GameManager.instance != null)
        {
            GameManager.instance.aAlert(result["a_alert"], call.url);
        }
    }

    /// <summary>
    /// Downloads a file (an asset bundle, an image, a page). A path not starting with "http" is a
    /// cached asset bundle under the device's image folder with isCache, else a page of the site.
    /// With isCache the downloaded version, or else its crc, is recorded under "bundle:" + url. A
    /// failed download is tried again up to retry times; the callback gets the last WWW either way.
    /// </summary>
    public static Coroutine SimpleWWW(string url, Action<WWW> callback, bool isCache = false, int version = -1, string crc = "0", int retry = 0)
    {
        return instance.StartCoroutine(_SimpleWWW(url, callback, isCache, version, crc, retry));
    }

    private static IEnumerator _SimpleWWW(string url, Action<WWW> callback, bool isCache, int version, string crc, int retry)
    {
        string fullUrl = url.StartsWith("http") ? url : (isCache ? ConfigGame.ImageUrl : ConfigGame.SiteUrl) + url;
        WWW www = null;
        for (int i = 0; i <= Mathf.Max(0, retry); i++)
        {
            www = new WWW(fullUrl);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                break;
            }
            Debug.LogWarning("Download failed (" + (i + 1) + "): " + fullUrl + " " + www.error);
        }

        if (isCache && (version >= 0 || crc != "0") && string.IsNullOrEmpty(www.error))
        {
            PlayerPrefs.SetString("bundle:" + url, version >= 0 ? version.ToString() : crc);
        }

        if (callback != null)
        {
            callback(www);
        }
    }

    private static string RandomToken()
    {
        return Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    /// <summary>
    /// Register and auth answers carry the player's id, session token and register time; later
    /// calls send them back.
    /// </summary>
    private static void KeepSession(JSONNode data)
    {
        if (data == null)
        {
            return;
        }
        if (data["user_id"] != null && data["user_id"].AsString != string.Empty)
        {
            PlayerPrefs.SetString("UserID", data["user_id"].AsString);
        }
        if (data["token"] != null && data["token"].AsString != string.Empty)
        {
            PlayerPrefs.SetString("Token", data["token"].AsString);
        }
        if (data["register_time"] != null && data["register_time"].AsString != string.Empty && ConfigGame.instance != null)
        {
            ConfigGame.instance.RegisterTime = data["register_time"].AsString;
        }
    }

    private static void ServerError(int errorCode, string message)
    {
        Debug.LogWarning("Server error " + errorCode + ": " + message);
        if (LoadingPanel.instance)
        {
            LoadingPanel.instance.Hide();
        }
        if (MessageBoxPanel.instance)
        {
            MessageBoxPanel.instance.Show(Localization.Get("error"), message);
        }
    }

    private static void NetworkError(Call call, string error)
    {
        Debug.LogWarning("Network error: " + call.url + " " + error);
        if (LoadingPanel.instance)
        {
            LoadingPanel.instance.Hide();
        }
        if (!MessageBoxPanel.instance)
        {
            return;
        }
        if (call.isRetry)
        {
            // Yes sends the same call again with a new token.
            MessageBoxPanel.instance.Show(Localization.Get("error"), Localization.Get("error_network_retry"), MessageBoxPanel.Type.YesNo, () =>
                {
                    sendRequest(call.url, call.callback, call.data, call.isUpdateGameData, call.useCache, true, true);
                });
        }
        else
        {
            MessageBoxPanel.instance.Show(Localization.Get("error"), Localization.Get("error_network"));
        }
    }
}
