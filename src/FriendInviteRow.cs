/*
 * Fills one invite-candidate row from a server JSON object and lets the player send a friend
 * invite from it. SetInfo stores the JSON in Data, which the picture coroutine and AddFriend read
 * later, so SetInfo must run first. AddFriend sends the invite request. Its callback swaps the add
 * button for the success text and logs analytics, with separate names for rows that carry a fbuid.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class FriendInviteRow : MonoBehaviour
{
    public UI2DSprite Image;

    public UISprite Border;
    public UISprite RankBorder;
    public UILabel LevelLabel;

    public UISprite FlagIcon;
    public UILabel InfoLabel;
    public UITexture FacebookImage;
    public UILabel FacebookNameLabel;
    public GameObject AddButton;
    public GameObject RequestSucccessText;

    [HideInInspector]
    public JSONClass Data;


    /// <summary>
    /// Resets the add button and success text first, so a reused row starts in its un-sent state.
    /// </summary>
    public void SetInfo(JSONClass data)
    {
        Data = data;
        Utils.Show(AddButton);
        Utils.Hide(RequestSucccessText);

        // Two levels are shown: the avatar level on the character badge, and the top-level level
        // field next to the nickname in InfoLabel.
        LevelLabel.text = Localization.Get("lv") + data["avatar"]["level"].AsInt;
        Debug.LogError(RankBorder);
        Debug.LogError(GameManager.instance.GameData);
        Debug.LogError(GameManager.instance.GameData.Arena);
        RankBorder.spriteName = GameManager.instance.GameData.Arena.GetRankBorderSpriteName(data["avatar"]["border"].AsInt);

        FlagIcon.spriteName = (string)data["country"];
        InfoLabel.text = Localization.Get("lv") + data["level"].AsInt + " " + (string)data["nick"];

        FacebookNameLabel.text = (string)data["firstname"] + " " + (string)data["lastname"];
        // With no fbuid the Facebook picture and name are hidden; otherwise both are shown and the
        // picture loads in a coroutine.
        if (data["fbuid"] == null)
        {
            Utils.Hide(FacebookImage.gameObject, FacebookNameLabel.gameObject);
        }
        else
        {
            Utils.Show(FacebookImage.gameObject, FacebookNameLabel.gameObject);
            StartCoroutine(LoadFacebookImage());
        }



        // The job icon is looked up by the CodeName of a Character built from the avatar's gender,
        // race and job.
        Character character = new Character(
            GlobalEnum.GenderExtensions.Parse((string)Data["avatar"]["gender"]),
            Data["avatar"]["race_id"].AsInt,
            Data["avatar"]["job_id"].AsInt
        );
        character.SetBorder(Border);
        Image.sprite2D = IconManager.instance.Get(character.CodeName, "job");
    }

    IEnumerator LoadFacebookImage()
    {
        // Asks the Facebook Graph API for a 50 by 50 profile picture of the stored fbuid; on error
        // the texture is left unchanged and the error text is reported.
        WWW www = new WWW("https://graph.facebook.com/" + (string)Data["fbuid"] + "/picture?width=50&height=50");
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            FacebookImage.mainTexture = www.texture;
        }
        else
        {
            Utils.SendErrorToServer("Cannot load facebook image error: " + www.error);
        }
    }

    public void AddFriend()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        LoadingPanel.instance.ShowSmall();

        long userId = Data["user_id"].AsLong;

        // Falls back to the id field when user_id reads as 0.
        if (userId == 0)
        {
            userId = Data["id"].AsLong;
        }

        RequestHelper.sendRequest(ConfigUrl.friend_invite(userId), (JSONNode data) =>
        {
            SendRequestFriendInviteCompleted();
        });
    }

    void SendRequestFriendInviteCompleted()
    {
        Utils.Show(RequestSucccessText);
        Utils.Hide(AddButton);
        LoadingPanel.instance.Hide();

        // The screen log fires only while the NewUserFirstTime pref is 0, which is also its value
        // when unset; the event is logged every time.
        if (Data["fbuid"] == null)
        {
            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("FriendDirectAdd");
            }
            GoogleAnalyticsV4.instance.LogEvent("Friend", "AddFriend", "FriendDirectAdd", 1);

        }
        else
        {
            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
            {
                GoogleAnalyticsV4.instance.LogScreen("FriendFacebookAdd");
            }
            GoogleAnalyticsV4.instance.LogEvent("Friend", "AddFriendByFacebook", "FriendFacebookAdd", 1);
        }
    }
}
