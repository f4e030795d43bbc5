/*
 * Updates the friend menu's badges from the user's friend data. The request and gift badges show
 * their counts and hide when a count is zero or less. The message badge is hidden on every render.
 */
using UnityEngine;


public class MenuScrollView : MonoBehaviour 
{
    public GameObject FriendRequestNotice;
    public UILabel FriendRequestNoticeLabel;
    public GameObject RecieveGiftNotice;
    public UILabel RecieveGiftNoticeLabel;
    public GameObject MessageNotice;
    public UILabel MessageNoticeLabel;

    public void Render()
    {
        if (GameManager.instance.UserObj.OFriend.Requests.Count <= 0)
        {
            Utils.Hide(FriendRequestNotice);
        }
        else
        {
            Utils.Show(FriendRequestNotice);
            FriendRequestNoticeLabel.text = GameManager.instance.UserObj.OFriend.Requests.Count.ToString();
        }

        if (GameManager.instance.UserObj.OFriend.Gifts.Count <= 0)
        {
            Utils.Hide(RecieveGiftNotice);
        }
        else
        {
            Utils.Show(RecieveGiftNotice);
            RecieveGiftNoticeLabel.text = GameManager.instance.UserObj.OFriend.Gifts.Count.ToString();
        }

        Utils.Hide(MessageNotice);
    }
    
}
