/*
 * Renders one accepted friend, opens their profile on click, and can send a remove request.
 * SetInfo must run first, because Remove and OnClick read the stored Friend.Accepted. A click
 * fetches the friend's info and passes both the stored friend and the response to GameManager,
 * which opens the user info panel.
 */
using UnityEngine;
using SimpleJSON;

public class FriendListRow : MonoBehaviour
{
    public UI2DSprite Image;

    public UISprite Border;
    public UISprite RankBorder;
    public GameObject FavoriteIcon;
    public UILabel CharacterLevelLabel;

    public UISprite FlagIcon;
    public UILabel PlayerLevelLabel;
    public UILabel PlayerNameLabel;

    public Transform RelationContainer;

    public UISprite OnlineContainer;
    public UILabel OnlineLabel;
    public UIButton RemoveButton;

    public UI2DSprite WeaponImage;
    public UI2DSprite ArmorImage;

    Friend.Accepted FriendData;

    public void SetInfo(Friend.Accepted data)
    {
        FriendData = data;

        data.Avatar.Render(Border, RankBorder, CharacterLevelLabel);

        if (data.Favorite)
        {
            Utils.Show(FavoriteIcon);
        }
        else
        {
            Utils.Hide(FavoriteIcon);
        }

        FlagIcon.spriteName = data.CountryCode;

        PlayerLevelLabel.text = Localization.Get("lv") + data.Level;
        PlayerNameLabel.text = data.NickName;

        // Each child of RelationContainer is a slot whose first child is a star. Slot i shows its
        // star when Relation is at least i + 1, so Relation 2 with five slots lights the first
        // two.
        for (int i = 0; i < this.RelationContainer.childCount; i++)
        {
            GameObject star = RelationContainer.GetChild(i).GetChild(0).gameObject;
            if (data.Relation < (i + 1))
            {
                Utils.Hide(star);
            }
            else
            {
                Utils.Show(star);
            }
        }

        Utils.SetOnlineIcon(data.LastAccessTime, OnlineLabel, OnlineContainer);

        // Favorites get a disabled remove button, so in Edit mode it appears but cannot be
        // pressed.
        if (FriendData.Favorite)
        {
            RemoveButton.isEnabled = false;
        }

        Character character = new Character(
                FriendData.Avatar.Gender,
                FriendData.Avatar.RaceID,
                FriendData.Avatar.JobID
                );
        Image.sprite2D = IconManager.instance.Get(character.CodeName, "job");
        // Equipment icons are set only for IDs above 0; otherwise the image keeps whatever sprite
        // it had.
        if (data.WeaponID > 0)
        {
            WeaponImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.WeaponID).Codename, "item");
        }
        if (data.ArmorID > 0)
        {
            ArmorImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.ArmorID).Codename, "item");
        }
    }

    public void SetRemoveButton(bool show)
    {
        RemoveButton.gameObject.SetActive(show);
    }

    public void Remove()
    {
        LoadingPanel.instance.ShowSmall();

        // The body carries a one-element JSON array of the friend's ID as a string, e.g. ID 42
        // gives ["42"]. The callback only hides loading and logs, so this row and the list are not
        // changed here.
        RequestHelper.sendRequest(
            ConfigUrl.friend_remove,
            delegate(JSONNode data) {
                LoadingPanel.instance.Hide();

                GoogleAnalyticsV4.instance.LogEvent("Friend", "Remove", "FriendListRemove", 1);
            },
            new JSONClass
			{ { "json", new JSONArray(){FriendData.ID.ToString()}.ToString() } }
        );
    }

    void OnClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);
        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.friend_info(FriendData.ID), delegate(JSONNode data) {
            SendRequestFriendInfoCompleted(data);
            GoogleAnalyticsV4.instance.LogEvent("Friend", "Info", "FriendInfo", 1);
        });
    }

    void SendRequestFriendInfoCompleted(JSONNode data)
    {
        // The info panel takes the bio text, army array and character position from the response,
        // and the remaining fields from the stored row data.
        GameManager.instance.lastFriendFight = FriendData;
        GameManager.instance.lastUserInfoData = data;
        GameManager.instance.LoadUserInfoPanel(
            FriendData.ID,
            FriendData.CountryCode,
            FriendData.Level,
            FriendData.NickName,
            (string)data["info"]["info"],
            true,
            FriendData.CanFight,
            FriendData.Favorite,
            data["info"]["army"].AsArray,
            data["info"]["character_position"].AsInt
        );
    }
}
