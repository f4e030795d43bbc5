/*
 * Shows one pending request or invite row; the type string passed to SetInfo decides which buttons
 * appear and which server call Remove makes. Remove cancels an invite or removes a request, and
 * Accept first checks the friend capacity. All these requests only hide the loading panel and log
 * analytics in their callbacks.
 */
using UnityEngine;
using SimpleJSON;

public class FriendRequestRow : MonoBehaviour
{
    public UI2DSprite Image;

    public UISprite Border;
    public UISprite RankBorder;
    public UILabel LevelLabel;

    public UISprite FlagIcon;
    public UILabel InfoLabel;

    public UILabel DateRequestLabel;
    public GameObject RemoveButton;
    public GameObject AcceptButton;

    Friend.Request RequestData;
    /// <summary>
    /// Only "invite" changes behaviour; any other value acts as a request.
    /// </summary>
    string Type;

    public void SetInfo(Friend.Request data, string type)
    {
        RequestData = data;
        Type = type;

        data.Avatar.Render(Border, RankBorder, LevelLabel);

        FlagIcon.spriteName = data.CountryCode;
        InfoLabel.text = Localization.Get("lv") + data.Level + " " + data.NickName;
        DateRequestLabel.text = data.Invite.ToString();

        // For invites, the remove button is anchored onto the accept button's rect with zero
        // offsets, then the accept button is hidden, so remove takes its place.
        if (type == "invite")
        {
            RemoveButton.GetComponent<UISprite>().SetAnchor(AcceptButton, 0, 0, 0, 0);
            Utils.Hide(AcceptButton);
        }

        Character character = new Character(
                RequestData.Avatar.Gender,
                RequestData.Avatar.RaceID,
                RequestData.Avatar.JobID
                );
        Image.sprite2D = IconManager.instance.Get(character.CodeName, "job");
    }

    public void Remove()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        LoadingPanel.instance.ShowSmall();

        if (Type == "invite")
        {
            RequestHelper.sendRequest(ConfigUrl.friend_cancel_invite(RequestData.ID), delegate(JSONNode data) {
                LoadingPanel.instance.Hide();

                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("FriendCancelInvite");
                }
                GoogleAnalyticsV4.instance.LogEvent("Friend", "CancelInvite", "FriendCancelInvite", 1);
            });
        }
        else
        {
            // Requests use the same friend_remove endpoint as the friend list, with a one-element
            // JSON array of the ID as a string, e.g. ID 7 sends ["7"].
            RequestHelper.sendRequest(
                ConfigUrl.friend_remove,
                delegate(JSONNode data)
                {
                    LoadingPanel.instance.Hide();

                    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                    {
                        GoogleAnalyticsV4.instance.LogScreen("FriendRemove");
                    }
                    GoogleAnalyticsV4.instance.LogEvent("Friend", "Remove", "FriendRequestRemove", 1);
                },
                new JSONClass
			    { { "json", new JSONArray(){RequestData.ID.ToString()}.ToString() } }
            );
        }
    }

    public void Accept()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);

        // Refuses locally when the list is already full: e.g. 50 friends with 50 slots shows the
        // capacity message and sends nothing.
        if (GameManager.instance.UserObj.OFriend.Friends.Count >= GameManager.instance.UserObj.OFriend.SlotMax)
        {
            MessageBoxPanel.instance.Show(Localization.Get("error_your_friend_capacity_is_full_please_remove_some_friend_to_be_able_to_accept_this_friend"));
        }
        else
        {
            LoadingPanel.instance.ShowSmall();

            RequestHelper.sendRequest(ConfigUrl.friend_accept(RequestData.ID), delegate(JSONNode data) {
                LoadingPanel.instance.Hide();

                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                {
                    GoogleAnalyticsV4.instance.LogScreen("FriendAccept");
                }
                GoogleAnalyticsV4.instance.LogEvent("Friend", "Accept", "FriendAccept", 1);
            });
        }
    }
}
