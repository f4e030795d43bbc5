/*
 * Shows a web page inside the popup. Init sizes a native web view to the UI panel and shows a
 * loading panel. It downloads the page set through SetUrl, writes it to a local HTML file and
 * loads that file. SetUrl must be called before Init runs.
 */
using System;
using UnityEngine;

public class WebViewCaller : MonoBehaviour
{
    #region Variables

    public UIPanel Root;
    
    public UISprite Titlebar;

    public WebViewObject WebViewObject;

    private string url = null;
    #endregion

    #region Unity built-in methods

    private void Start()
    {
        // In the LoadAssetBundle scene Init runs once at Start, while in other scenes it runs one
        // frame after each enable.
        if (SceneController.instance.CurrentSceneNameGet() == "LoadAssetBundle")
        {
            Init();
        }
    }

    private void OnEnable()
    {
        if (SceneController.instance.CurrentSceneNameGet() != "LoadAssetBundle")
        {
            Utils.DoNextFrame(Init);
        }
    }

    #endregion

    #region Public methods

    public void SetUrl(string url)
    {
        this.url = url;
    }

    public void Init()
    {
        LoadingPanel.instance.ShowSmall();
        WebViewObject.Init(msg => { }, true);
        // For example, a 1280-pixel screen with a Root width of 600 gives a scale of about 2.13,
        // which makes each side margin round to 43 pixels.
        var scale = Screen.width/Root.width;
        // Example: a Root width of 600 gives 20 UI units on each side, scaled to pixels.
        int marginLR = Mathf.RoundToInt((640 - Root.width)/2 * scale);
        // The top margin is the title bar's bottom anchor offset in pixels, so the page starts
        // below the bar.
        WebViewObject.SetMargins(marginLR, (int)System.Math.Round(System.Math.Abs(Titlebar.bottomAnchor.absolute) * scale), marginLR, 0);
        WebViewObject.SetVisibility(true);

        string filePath = System.IO.Path.Combine(Application.persistentDataPath, "sample.html");
        string html = string.Empty;
        // Spaces in the local path are escaped as %20 for the file URL, and the loading panel is
        // hidden only once the download callback runs.
        RequestHelper.SimpleWWW(url, www =>
            {
                html = www.text;
                System.IO.File.WriteAllText(filePath, html);

                // Load Local html
                this.WebViewObject.LoadURL("file://" + filePath.Replace(" ", "%20"));
                GoogleAnalyticsV4.instance.LogScreen("WebViewCompleted");
                LoadingPanel.instance.Hide();
            } , false, 3, "0", 1);
    }
    #endregion
}
