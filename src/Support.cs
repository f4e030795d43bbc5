/*
 * Runs the support form inside the full-screen popup. Show fills in the user ID, device info and
 * the remembered name and email, and stores the close callback. Submitting saves name and email,
 * sends the form fields to the server and, when the response arrives, shows a thank-you message,
 * hides the loading panel and runs the callback.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class Support : MonoBehaviour
{
    #region Variables

    public UILabel UserID;
    public UILabel DeviceInfo;
    public UIInput Name;
    public UIInput Email;
    public UIInput Subject;
    public UIInput Message;
    public UIScrollView MessageScrollview;
    
    /// <summary>
    /// Starts as a no-op until Show supplies a real callback.
    /// </summary>
    private Action CloseCallback = () => { };

    #endregion

    #region Event

    public void SubmitSupportForm()
    {
        // Name and email are saved before sending, so the next Show prefills them even if the
        // request gets no reply.
        PlayerPrefs.SetString("SupportName", Name.value);
        PlayerPrefs.SetString("SupportEmail", Email.value);

        LoadingPanel.instance.ShowSmall();
        
        // 서버로 전송 요청
        RequestHelper.sendRequest(ConfigUrl.Support, (obj) =>
            {
                SendSupportComplete();
                // 분석 체크
                if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("SupportSubmit");
                }
            }, new JSONClass
                { {"user_id", UserID.text}, {"name", Name.value}, {"email", Email.value}, {"subject", Subject.value}, {"message", Message.value}, {"device_info", DeviceInfo.text}, {"device_uuid", SystemInfo.deviceUniqueIdentifier}
                });
    }

    private void SendSupportComplete()
    {
        MessageBoxPanel.instance.Show(Localization.Get("report_bug_callback_text"));
        // The small loading panel shown on submit is hidden only here, after the server replies.
        LoadingPanel.instance.Hide();
        CloseCallback();
    }

    public void Show(Action callback)
    {
        Utils.Show(this.gameObject);
        // Produces text such as a model name and an OS string joined by an underscore.
        DeviceInfo.text = SystemInfo.deviceModel + "_" + SystemInfo.operatingSystem;
        UserID.text = GameManager.instance.UserID;

        Name.value = PlayerPrefs.GetString("SupportName");
        Email.value = PlayerPrefs.GetString("SupportEmail");
        
        CloseCallback = callback;

        Utils.DoNextFrame(MessageScrollview.ResetPosition);
    }

    #endregion
}
