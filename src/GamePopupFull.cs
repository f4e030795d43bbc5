/*
 * Shows a full-screen popup with one content window chosen by state: a web view for news and
 * detail pages, a support form, or terms and conditions. Show stores a close callback, shows the
 * container and the chosen window, and records that window. Hide hides the recorded window and the
 * container, then runs the callback. The support form is handed Hide, so finishing it closes the
 * popup.
 */
using System;
using GlobalEnum;
using UnityEngine;

public class GamePopupFull : MonoBehaviour
{
    #region Variables

    public static GamePopupFull instance;

    public GameObject TitleBar;
    public UILabel TitleText;

    public GameObject Container;
    public WebViewCaller WebView;
    public Support support;
    public GameObject termsAndConditions;
    public UIScrollView termAndConditionScrollview;

    // 닫힐 때 콜백
    private Action CloseCallback;
    
    /// <summary>
    /// Hide uses this to know which child window Show displayed.
    /// </summary>
    private GameObject CurrentGameWindow;

    #endregion

    #region Unity built-in methods

    private void Awake()
    {
        instance = this;

        // Reparenting keeps the world scale, so the local scale is reset to one.
        transform.parent = GameManager.instance.transform;
        transform.localScale = Vector3.one;
        
        // 패널 마진
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        Transform bottomRightWindow = GameObject.FindGameObjectWithTag("SizeReference").transform;
        Transform bottomLeftWindow = bottomRightWindow.GetChild(0);

        panel.leftAnchor.Set(bottomLeftWindow, 0, 0);
        panel.rightAnchor.Set(bottomLeftWindow, 1, 0);
        panel.bottomAnchor.Set(bottomRightWindow, 0, 0);
        panel.topAnchor.Set(bottomRightWindow, 1, 0);

        // Starts as a no-op so Hide works before any Show call.
        CloseCallback = () => { };
    }

    #endregion

    #region Public methods

    public void Show(GamePopupFullState state)
    {
        // Uses a no-op close callback.
        Show(state, () => { });
    }

    public void Show(GamePopupFullState state, Action closeCallback)
    {
        // The new callback replaces the previous one even if the popup is still open.
        CloseCallback = closeCallback;

        Utils.Show(Container);
        switch (state)
        {
            case GamePopupFullState.NEWS:
                TitleText.text = Localization.Get("news");
                WebView.SetUrl(ConfigUrl.News);
                Utils.Show(WebView.gameObject);
                CurrentGameWindow = WebView.gameObject;

                // 분석 체크
                if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    // These screens are logged only while NewUserFirstTime is 0 or unset.
                    GoogleAnalyticsV4.instance.LogScreen("News");
                }
                break;
            case GamePopupFullState.SUPPORT:
                TitleText.text = Localization.Get("support");
                // The form gets Hide as its close callback, so a successful submit hides this
                // popup and runs CloseCallback.
                support.Show(Hide);
                CurrentGameWindow = support.gameObject;

                // 분석 체크
                if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("Support");
                }
                break;
            case GamePopupFullState.TERMS_AND_CONDITIONS:
                Utils.Show(termsAndConditions);
                TitleText.text = Localization.Get("term_and_condition");
                CurrentGameWindow = termsAndConditions;
                // The scroll position is reset one frame later, after the window has been shown.
                Utils.DoNextFrame(termAndConditionScrollview.ResetPosition);
                
                // 분석 체크
                if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("TermsAndCondition");
                }
                break;
            case GamePopupFullState.EVENT_SP_DETAIL:
                // Both detail states load a state-specific URL into the web view.
                WebView.SetUrl(ConfigUrl.Detail(state));
                Utils.Show(WebView.gameObject);
                TitleText.text = Localization.Get("detail");
                CurrentGameWindow = WebView.gameObject;
                break;
            case GamePopupFullState.DAMAGE_CONTEST_DETAIL:
                WebView.SetUrl(ConfigUrl.Detail(state));
                Utils.Show(WebView.gameObject);
                TitleText.text = Localization.Get("detail");
                CurrentGameWindow = WebView.gameObject;
                break;
            default:
                // An unlisted state throws after the container has already been shown.
                throw new Exception("Undefined popup type");

        }
    }

    public void Hide()
    {
        Utils.Hide(CurrentGameWindow);
        Utils.Hide(Container);
        CloseCallback();
    }

    #endregion

    private void OnDestroy()
    {
        instance = null;
    }
}
