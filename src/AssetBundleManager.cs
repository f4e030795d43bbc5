/*
 * Runs the start screen, which waits for a touch, asks the server for a file check and then
 * decides whether asset bundles must be downloaded. LoadAll either starts the download or goes
 * straight to the init_load request. The download first counts the bundles that need fetching into
 * Max, then fetches units, characters, maps and the other bundles in that order. Each fetched
 * bundle advances Current and the progress bar. When all groups finish, it records that bundles
 * were loaded, logs analytics and sends init_load. Each bundle group is one coroutine whose mode
 * decides between counting and loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class AssetBundleManager : MonoBehaviour
{

    #region Variables
    
    public static AssetBundleManager instance;

    #region Object

    public GameObject WaitTouchContainer;
    public UILabel UserIDLabel;
    public UILabel VersionLabel;

    public GameObject LoadingContainer;
    public UIProgressBar ProgressBar;
    public UILabel LoadingTextLabel;
    public UILabel PercentLabel;

    public GameObject WarningLabel;

    public GameObject EffectParticle;

    #endregion

    private enum LoadBundleMode
    {
        LOAD,
        COUNT
    }

    /// <summary>
    /// The job with this ID has both character sprites forced into download even when they were
    /// never cached.
    /// </summary>
    private int NoviceJobID = 1;

    /// <summary>
    /// Current and Max are shared by the counting and loading passes: Max is filled before
    /// downloading, and Current grows by one for each bundle LoadBundle actually fetches.
    /// </summary>
    private float Current;
    private float Max;
    
    public GamePopupFull gamePopup;

    /// <summary>
    /// An entry from the other-bundle JSON is forced into download when its "id" is in this list.
    /// </summary>
    private List<string> HomeAssetList = new List<string>{"1","2","3","5","128"};
    #endregion

    #region Unity Built-In Methods

    private void Awake()
    {
        instance = this;

        // Setting the parent keeps the world scale, so the local scale is reset to one afterward.
        transform.parent = GameManager.instance.transform;
        transform.localScale = Vector3.one;

        // 패널 마진
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        // The panel is stretched so its left and right edges follow the tagged object's first
        // child and its top and bottom follow the tagged object.
        Transform bottomRightWindow = GameObject.FindGameObjectWithTag("SizeReference").transform;
        Transform bottomLeftWindow = bottomRightWindow.GetChild(0);

        panel.leftAnchor.Set(bottomLeftWindow, 0, 0);
        panel.rightAnchor.Set(bottomLeftWindow, 1, 0);
        panel.bottomAnchor.Set(bottomRightWindow, 0, 0);
        panel.topAnchor.Set(bottomRightWindow, 1, 0);
    }

    // Use this for initialization
    private void Start()
    {
        // 사운드 체크
        SoundManager.BGM.Play(SoundManager.BGM.Intro);

        // UI Localizing
        UserIDLabel.text = "[86E1C5FF]ID " + GameManager.instance.UserID + "   " + "[FFFFFF][Log out]";
        VersionLabel.text = "ver " + ConfigGame.instance.StoreBundleVersion;
        if (ConfigGame.instance.Server != ConfigGame.SERVER.Production)
        {
            VersionLabel.text += " (" + ConfigGame.instance.Server.ToString() + ")";
        }

        // 로딩 패널 숨기기
        LoadingPanel.instance.Hide();
    }

    #endregion

    #region Event

    public void Touch()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        Utils.Hide(WaitTouchContainer);
        Utils.Show(LoadingContainer);

        // 초기화 추가
        RequestHelper.sendRequest(ConfigUrl.file_check, GameManager.instance.initDB);

        // GamePopupFull
        if (GameManager.instance.IsShowNews)
        {
            // News is shown a second later, and closing it destroys the popup and releases unused
            // assets; without news the popup object is destroyed at once, so
            // GamePopupFull.instance is gone in both paths.
            Utils.DoNextSecs(1f, () =>
                {
                    GamePopupFull.instance.Show(GlobalEnum.GamePopupFullState.NEWS, () =>
                        {
                            Destroy(GamePopupFull.instance.gameObject);
                            Resources.UnloadUnusedAssets();
                        });
                });
        }
        else
        {
            Destroy(GamePopupFull.instance.gameObject);
        }
    }

    #endregion

    #region Public methods

    public void LoadAll(JSONNode jsonBundleDB)
    {

        // Bundles are downloaded when this device never marked them loaded or the DB was updated;
        // otherwise the game goes straight to init_load.
        if (PlayerPrefs.GetInt("BundleLoaded", 0) == 0 || GameManager.instance.isDBUpdated == false)
        {
            // 시작
            StartCoroutine(LoadAllInternal(jsonBundleDB));
        }
        else
        {
            RequestHelper.sendRequest(ConfigUrl.init_load, GameManager.instance.InitLoad);
        }
    }

    private IEnumerator LoadAllInternal(JSONNode jsonBundleDB)
    {
        int recentSecond;
        // The old sleep timeout is saved and screen sleep is disabled for the downloads, then
        // restored once all groups are done.
        recentSecond = Screen.sleepTimeout;
        Screen.sleepTimeout = -1;

        Utils.Show(LoadingTextLabel.gameObject, PercentLabel.gameObject, WarningLabel);

        // In COUNT mode no coroutine ever yields, so each StartCoroutine runs to the end before
        // returning and Max is final here; when Max is 0 all downloads are skipped but
        // BundleLoaded is still set.
        ProgressBarMaxCal(jsonBundleDB);
        if (Max > 0)
        {
            ProgressBarStart();

            // Each yield waits for the whole group to finish before the next starts, so all groups
            // share one progress count.
            yield return StartCoroutine(LoadUnit(LoadBundleMode.LOAD));
            yield return StartCoroutine(LoadCharacter(LoadBundleMode.LOAD));
            yield return StartCoroutine(LoadMap(LoadBundleMode.LOAD));
            yield return StartCoroutine(LoadOtherBundle(jsonBundleDB, LoadBundleMode.LOAD));
        }

        Screen.sleepTimeout = recentSecond;

        if (Debug.isDebugBuild) Debug.Log("Load Asset Bundle completed.");
        // With this flag set, later LoadAll calls skip downloading unless the DB was updated.
        PlayerPrefs.SetInt("BundleLoaded", 1);

        // 분석
        if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 1)
        {
            GoogleAnalyticsV4.instance.LogScreen("AfterLoadBundleNewUser1");
        }
        else if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 2)
        {
            GoogleAnalyticsV4.instance.LogScreen("AfterLoadBundleNewUser2");
        }

        // 게임 Init
        RequestHelper.sendRequest(ConfigUrl.init_load, GameManager.instance.InitLoad);
    }

    private void ProgressBarMaxCal(JSONNode data)
    {
        Max = 0;

        // Loading bundle
        StartCoroutine(LoadUnit(LoadBundleMode.COUNT));
        StartCoroutine(LoadCharacter(LoadBundleMode.COUNT));
        StartCoroutine(LoadOtherBundle(data, LoadBundleMode.COUNT));
        StartCoroutine(LoadMap(LoadBundleMode.COUNT));
    }

    private void ProgressBarStart()
    {
        Current = 0;
        ProgressBar.value = 0;

        PercentLabel.text = "0%";
        LoadingTextLabel.text = Localization.Get("loading_data") + "(" + (Current + 1) + "/" + Max + ")";
    }

    /// <summary>
    /// With Max 4, ProgressBarStart shows "(1/4)" and 0%; the first update writes "(1/4)" again,
    /// then Current becomes 1, giving 25.00% and a bar value of 0.25; the fourth update writes
    /// "(4/4)" and 100.00%.
    /// </summary>
    private void ProgressBarUpdate()
    {
        LoadingTextLabel.text = Localization.Get("loading_data") + "(" + (Current + 1) + "/" + Max + ")";
        Current++;
        PercentLabel.text = (Current / Max * 100).ToString("n2").Replace("?", ",") + "%";
        ProgressBar.value = Current / Max;
    }

    private IEnumerator LoadUnit(LoadBundleMode mode)
    {
        foreach (UnitData unit in GameManager.instance.UnitData.ByID.Values)
        {
            bool force = false;
            // Units whose ID matches the tutorial summon's "honor" or "rare" entry are forced into
            // download.
            if (unit.ID == GameManager.instance.OnRegisterTutorialSummon["honor"].AsInt)
            {
                force = true;
            }
            else if (unit.ID == GameManager.instance.OnRegisterTutorialSummon["rare"].AsInt)
            {
                force = true;
            }

            if (mode == LoadBundleMode.LOAD)
            {
                yield return StartCoroutine(LoadBundle("unit/" + unit.CodeName, unit.Crc, force));
            }
            else
            {
                CountBundle("unit/" + unit.CodeName, unit.Crc, force);
            }

            // A CrcBig of "0" means the unit has no big bundle, so none is counted or loaded for
            // it.
            if (unit.CrcBig != "0")
            {
                if (mode == LoadBundleMode.LOAD)
                {
                    yield return StartCoroutine(LoadBundle("unit_big/" + unit.CodeName + "_big", unit.CrcBig, false));
                }
                else
                {
                    CountBundle("unit_big/" + unit.CodeName + "_big", unit.CrcBig, false);
                }
            }
        }
    }

    private IEnumerator LoadCharacter(LoadBundleMode mode)
    {
        foreach (JobData job in GameManager.instance.JobData.ByID.Values)
        {
            // Both the male and female sprite bundles are handled for each job with the same force
            // flag.
            bool forceLoad = job.ID == NoviceJobID;

            if (mode == LoadBundleMode.LOAD)
            {
                yield return StartCoroutine(LoadBundle("character/" + job.GetSpriteName(GlobalEnum.Gender.MALE), job.CrcMale, forceLoad));
                yield return StartCoroutine(LoadBundle("character/" + job.GetSpriteName(GlobalEnum.Gender.FEMALE), job.CrcFemale, forceLoad));
            }
            else
            {
                CountBundle("character/" + job.GetSpriteName(GlobalEnum.Gender.MALE), job.CrcMale, forceLoad);
                CountBundle("character/" + job.GetSpriteName(GlobalEnum.Gender.FEMALE), job.CrcFemale, forceLoad);
            }
        }
    }

    private IEnumerator LoadOtherBundle(JSONNode data, LoadBundleMode mode)
    {
        foreach (string key in data.AsObject.Keys)
        {
            string dir = data[key]["dir"].AsString;
            string name = data[key]["name"].AsString;
            // The checksum key includes the device type, so each platform compares against its own
            // CRC.
            string crc = data[key]["crc_" + ConfigGame.deviceType];
            bool forceLoad = HomeAssetList.Contains(data[key]["id"].AsString);
            if (mode == LoadBundleMode.LOAD)
            {
                yield return StartCoroutine(LoadBundle(dir + "/" + name, crc, forceLoad));
            }
            else
            {
                CountBundle(dir + "/" + name, crc, forceLoad);
            }
        }
    }

    private IEnumerator LoadMap(LoadBundleMode mode)
    {
        foreach (ActData map in GameManager.instance.ActData.ByID.Values)
        {
            if (mode == LoadBundleMode.LOAD)
            {
                // Only the map for episode "1-1" is forced into download.
                yield return StartCoroutine(LoadBundle("map/map_" + map.Episode, map.Crc, map.Episode == "1-1"));
            }
            else
            {
                CountBundle("map/map_" + map.Episode, map.Crc, map.Episode == "1-1");
            }
        }
    }

    private IEnumerator LoadBundle(string url, string crc, bool forceUpdate)
    {
        WWW www = null;

        // 번들은 로드했는데 업데이트 대상이 아니라면 다음으로 넘어간다
        if (forceUpdate == false && PlayerPrefs.HasKey("bundle:" + url + ".unity3d") == false)
        {
            yield break;
        }
        if (PlayerPrefs.GetString("bundle:" + url + ".unity3d") == crc)
        {
            yield break;
        }
        yield return RequestHelper.SimpleWWW(url + ".unity3d", result => www = result, true, -1, crc, 1);

        // 번들 캐싱 끝
        if (www != null && string.IsNullOrEmpty(www.error) && www.assetBundle != null)
        {
            www.assetBundle.Unload(false);
        }

        // Progress advances after every download attempt, whether or not it succeeded.
        ProgressBarUpdate();

        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 가지고 있는 번들과 CRC가 다른것만 카운트한다
    /// </summary>
    /// <param name="forceUpdate">강제 업데이트 여부</param>
    private void CountBundle(string url, string crc, bool forceUpdate)
    {
        // Max grows for a cached bundle whose stored CRC differs, or for an uncached one only when
        // forced; an uncached, unforced bundle is not counted.
        if (PlayerPrefs.HasKey("bundle:" + url + ".unity3d"))
        {
            if (PlayerPrefs.GetString("bundle:" + url + ".unity3d") != crc)
            {
                ++Max;
            }
        }
        else if (forceUpdate)
        {
            ++Max;
        }
    }

    public void TermAndConditionShow()
    {
        gamePopup.Show(GlobalEnum.GamePopupFullState.TERMS_AND_CONDITIONS);
    }
    
    public void Support()
    {
        // 링크 열기
        Application.OpenURL("https://m.me/ExampleGamePage");
    }

    public void Logout()
    {
        // On confirm, the panel and the popup are destroyed by object name before logging out.
        MessageBoxPanel.instance.Show(Localization.Get("logout"), Localization.Get("logout_confirm"), MessageBoxPanel.Type.YesNo, () =>
        {
            // 자원 회수
            Destroy(GameObject.Find("LoadAssetBundlePanel"));
            Destroy(GameObject.Find("GamePopupFull"));

            Utils.LogOut();
        });
    }

    #endregion

    /// <summary>
    /// The particle object is destroyed with this manager, and the static instance is cleared.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(EffectParticle);
        EffectParticle = null;
        
        instance = null;
    }
}
