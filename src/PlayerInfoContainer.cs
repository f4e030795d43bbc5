/*
 * Shows the player's profile page and handles edits to the description, name and country flag.
 * Each edit is sent through RequestHelper, and the success callback updates the local user object
 * and repaints. Render runs on every enable: it repaints, shows the synced or not-synced block by
 * login type, and resets edit mode. The name and flag dialogs are sub-states of MenuPanel. Opening
 * one writes MenuPanel.CurrentState directly and refreshes navigation, and cancelling restores
 * PLAYER_INFO, so MenuPanel's back button can route to ChangeNameCancel or ChangeFlagCancel.
 */
using UnityEngine;
using SimpleJSON;

public class PlayerInfoContainer : MonoBehaviour
{
    public UISprite Flag;
    public UILabel PlayerDataLabel;
    public UILabel PlayerIDLabel;
    public ImageHelper PlayerCharacterImage;
    public UILabel DescriptionLabel;
    public UIButton EditButton;
    public GameObject NotSyncContainer;
    public GameObject SyncContainer;
    public UITexture FacebookImage;
    public UILabel FacebookNameLabel;
    public GameObject ChangeNameContainer;
    public UIInput ChangeNameInput;
    public GameObject ChangeFlagContainer;

    /// <summary>
    /// Decides what Edit does next. Render resets it to Normal on each enable.
    /// </summary>
    private EditMode CurrentMode;

    void OnEnable()
    {
        this.Render();
    }

    void Render()
    {
        this.Paint();

        // Only the login type "guest" shows the not-synced block. Any other value, including an
        // absent key, shows the synced block with the game ID.
        if (PlayerPrefs.GetString("LoginType") == "guest")
        {
            Utils.Show(this.NotSyncContainer);
            Utils.Hide(this.SyncContainer);
        }
        else
        {
            Utils.Show(this.SyncContainer);
            Utils.Hide(this.NotSyncContainer);
            FacebookNameLabel.text = SelneTixSDK.mGameID;
        }
        
        this.SetMode(EditMode.Normal);
    }

    void Paint()
    {
        Flag.spriteName = GameManager.instance.UserObj.Country;
        // Built as the localized "lv" prefix, the level, a space and the name.
        PlayerDataLabel.text = Localization.Get("lv") + GameManager.instance.UserObj.Level.ToString() + " " + GameManager.instance.UserObj.Name;
        PlayerIDLabel.text = "ID " + GameManager.instance.UserObj.UserID;
        this.PlayerCharacterImage.GetComponent<UI2DSprite>().sprite2D= IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job");
        DescriptionLabel.text = GameManager.instance.UserObj.Info;
    }

    /// <summary>
    /// Works as a toggle: the first press enters Edit mode, the second returns to Normal and sends
    /// the text. The text is read from a UIInput on the Edit button's own GameObject.
    /// </summary>
    public void Edit()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        switch (this.CurrentMode)
        {
            case EditMode.Normal: this.SetMode(EditMode.Edit); break;
            case EditMode.Edit:
                this.SetMode(EditMode.Normal);
                LoadingPanel.instance.ShowSmall();

                RequestHelper.sendRequest(ConfigUrl.set_info, (JSONNode data) => {
                    // The loading indicator is hidden only in this success callback.
                    LoadingPanel.instance.Hide();

                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("PlayerDescriptionEdit");
                    }
                }, new JSONClass()
                {
                    {"user_info", EditButton.GetComponent<UIInput>().value}
                });

                break;
        }
    }

    /// <summary>
    /// Swaps the button between white/"edit" and blue/"done". SetState with immediate set to true
    /// applies the new sprite at once, without a color transition.
    /// </summary>
    void SetMode(EditMode Mode)
    {
        this.CurrentMode = Mode;

        switch (this.CurrentMode)
        {
            case EditMode.Normal:
                this.EditButton.normalSprite = "button_100x60_white";
                this.EditButton.pressedSprite = "button_100x60_white_down";
                ((UILabel)this.EditButton.transform.GetChild(0).GetComponent<UILabel>()).text = Localization.Get("edit");
                break;
            case EditMode.Edit:
                this.EditButton.normalSprite = "button_100x60_blue";
                this.EditButton.pressedSprite = "button_100x60_blue_down";
                ((UILabel)this.EditButton.transform.GetChild(0).GetComponent<UILabel>()).text = Localization.Get("done");
                break;
        }

        this.EditButton.SetState(UIButtonColor.State.Normal, true);
    }

    public void SyncWithFacebook()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        // On confirmation, the named loader and popup objects are destroyed, the session is logged
        // out and a fresh login starts.
        MessageBoxPanel.instance.Show(Localization.Get("facebook_connect"), Localization.Get("facebook_connect_notice"), MessageBoxPanel.Type.YesNo, () =>
        {
            Destroy(GameObject.Find("LoadAssetBundlePanel"));
			Destroy(GameObject.Find("GamePopupFull"));
            Utils.LogOut();
            SelneTixSDK.Login();
        });
    }

    /// <summary>
    /// Only plays the confirm sound.
    /// </summary>
    public void EditFacebookPermission()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
    }

    public void ChangeNameButton()
    {
        // Entering this sub-state makes NavText show "change_name" and makes MenuPanel's back
        // button call ChangeNameCancel.
        MenuPanel.instance.CurrentState = MenuPanel.MenuState.PLAYER_INFO_CHANGE_NAME;
        Navigation.instance.GoTo();
        Navigation.instance.setLabel();
        Utils.Show(this.ChangeNameContainer);
    }

    public void ChangeNameSubmit()
    {
        // The length must be 4 to 24 characters inclusive, and it is checked before the characters
        // are. After that, any punctuation or numeric character rejects the name, with punctuation
        // reported first. Example: "Ab12" passes the length check and fails with the number
        // message. char.IsNumber accepts any Unicode numeric, and symbols such as '+' are not
        // punctuation, so they pass.
        if (this.ChangeNameInput.value.Length < 4)
        {
            MessageBoxPanel.instance.Show(Localization.Get("name_length_cannot_less_than_4"));
            return;
        }
        else if (this.ChangeNameInput.value.Length > 24)
        {
            MessageBoxPanel.instance.Show(Localization.Get("name_length_cannot_more_than_24"));
            return;
        }

        bool has_punctuation = false;
        bool hasNumber = false;

        for (int i = 0; i < this.ChangeNameInput.value.Length; i++)
        {
            has_punctuation = has_punctuation || char.IsPunctuation(this.ChangeNameInput.value[i]);
            hasNumber = hasNumber || char.IsNumber(this.ChangeNameInput.value[i]);
        }

        if (has_punctuation)
        {
            MessageBoxPanel.instance.Show(Localization.Get("name_cannot_use_punctuation_character"));
            return;
        }
        else if (hasNumber)
        {
            MessageBoxPanel.instance.Show(Localization.Get("name_cannot_use_number"));
            return;
        }

        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.change_name, (JSONNode data) =>
        {
            // The stored name comes from the server response, not from the input. The header
            // status bar is updated to match.
            GameManager.instance.UserObj.ChangeName(data["name"]);

            HeaderFooterPanel.instance.StatusBar.NameLabel.text = GameManager.instance.UserObj.Name;
            this.Paint();
            LoadingPanel.instance.Hide();
            this.ChangeNameCancel();

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("PlayerNameChange");
            }

        },
        new JSONClass()
        {
            {"nickname", this.ChangeNameInput.value}
        });
    }

    public void ChangeNameCancel()
    {
        MenuPanel.instance.CurrentState = MenuPanel.MenuState.PLAYER_INFO;
        Navigation.instance.GoTo();
        Navigation.instance.setLabel();
        Utils.Hide(this.ChangeNameContainer);
    }

    public void ChangeFlagButton()
    {
        MenuPanel.instance.CurrentState = MenuPanel.MenuState.PLAYER_INFO_CHANGE_FLAG;
        Navigation.instance.GoTo();
        Navigation.instance.setLabel();
        Utils.Show(this.ChangeFlagContainer);
    }

    /// <summary>
    /// The country sent is the tapped flag GameObject's name. The value returned by the server
    /// becomes the flag sprite name when Paint runs.
    /// </summary>
    public void ChangeFlag(GameObject flag)
    {
        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.change_country, (JSONNode data) =>
        {
            GameManager.instance.UserObj.Country = data["country"];

            this.Paint();
            LoadingPanel.instance.Hide();
            this.ChangeFlagCancel();

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("CountryChange");
            }
        },
        new JSONClass()
        {
            {"country", flag.name}
        });
    }

    public void ChangeFlagCancel()
    {
        // Returns to the player-info state. This is also reached from MenuPanel's back button.
        MenuPanel.instance.CurrentState = MenuPanel.MenuState.PLAYER_INFO;
        Navigation.instance.GoTo();
        Navigation.instance.setLabel();
        Utils.Hide(this.ChangeFlagContainer);
    }

    private enum EditMode
    {
        Normal,
        Edit
    }
}
