using UnityEngine;

/// <summary>
/// The splash screen's login. A player who registered before logs in again at once with the
/// same login type; a new player picks guest or the game account.
/// </summary>
public class LoginPanel : MonoBehaviour
{
    public static LoginPanel instance;

    public GameObject Container;
    public UIInput GuestNameInput;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (ConfigGame.instance.RegisterTime != "0" && PlayerPrefs.GetString("LoginType") != string.Empty)
        {
            if (PlayerPrefs.GetString("LoginType") == "facebook")
            {
                GameManager.instance.FBUID = PlayerPrefs.GetString("fbuid");
                GameManager.instance.FBAccessToken = PlayerPrefs.GetString("fbAccessToken");
            }
            Login();
        }
        else
        {
            Utils.Show(Container);
        }
    }

    public void GuestButton()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        ConfigGame.instance.LoginType = "guest";
        GameManager.instance.GuestName = GuestNameInput.value;
        Login();
    }

    public void MGameButton()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        SelneTixSDK.Login();
    }

    /// <summary>
    /// The game account's login came back.
    /// </summary>
    public void OnLogin(string userID, string name, string token)
    {
        ConfigGame.instance.LoginType = "mgame";
        Login();
    }

    private void Login()
    {
        Utils.Hide(Container);
        LoadingPanel.instance.ShowSmall();
        GameManager.instance.Register();
    }

    void OnDestroy()
    {
        instance = null;
    }
}
