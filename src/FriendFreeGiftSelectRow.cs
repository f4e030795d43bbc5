/*
 * Shows one friend in the send-gift list with up to three wishlist icons and a send button enabled
 * by the friend's CanGift flag. Send only records the choice locally. It clears CanGift on the
 * user's stored friend entry and maps the friend ID to the selected gift ID in
 * FriendPanel.GiftSent.
 */
using UnityEngine;
using SimpleJSON;

public class FriendFreeGiftSelectRow : MonoBehaviour {
	
	#region UnityEditor assign variable
	public UI2DSprite Image;
	public UISprite Border;
	public UISprite RankBorder;
	public UILabel LevelLabel;
	public UISprite FlagIcon;
	public UILabel InfoLabel;
	public UI2DSprite[] Wishlist2DSprite;
	public UISprite[] WishlistSprite;
	public UIButton SendButton;
	#endregion
	
	public Friend.Accepted FriendData;
	
	public void SetInfo(Friend.Accepted data)
	{
		FriendData = data;
		data.Avatar.Render(Border, RankBorder, LevelLabel);
		FlagIcon.spriteName = data.CountryCode;
		InfoLabel.text = Localization.Get("lv") + data.Level + " " + data.NickName;
		Image.sprite2D = IconManager.instance.Get(new Character(data.Avatar.Gender,data.Avatar.RaceID,data.Avatar.JobID).CodeName,"job");
		SendButton.isEnabled = data.CanGift;


		for(int i = 0 ; i < data.WishList.Count; i++){
			// Any exception while reading a wishlist entry hides both sprites of that slot, and
			// the loop carries on with the next entry.
			try{
				FreeGiftData temp_data = GameManager.instance.FreeGiftData.get(data.WishList[i]);

				if ((string)temp_data.Data["type"] == "money")
				{
					Utils.Hide(Wishlist2DSprite[i].gameObject);
					Utils.Show(WishlistSprite[i].gameObject);
				}
				else
				{
					Utils.Show(Wishlist2DSprite[i].gameObject);
					Utils.Hide(WishlistSprite[i].gameObject);
					Wishlist2DSprite[i].sprite2D = IconManager.instance.Get(new Item(0, temp_data.Data["id"].AsInt, temp_data.Data["count"].AsInt).Codename, "item");
				}
			}catch{
				Utils.Hide(Wishlist2DSprite[i].gameObject);
				Utils.Hide(WishlistSprite[i].gameObject);
			}
		}
		
		// Slots past the wishlist length, up to the third, are hidden. With two entries, only
		// index 2 is hidden.
		for(int i = data.WishList.Count ; i < 3 ; i++){
			Utils.Hide(Wishlist2DSprite[i].gameObject,WishlistSprite[i].gameObject);
		}
	}
	
	public void Send()
	{
		if(FriendData.CanGift)
		{
			SoundManager.SFX.Play(SoundManager.SFX.OK,false);
			GameManager.instance.UserObj.OFriend.Friends[FriendData.ID.ToString()].CanGift = false;
			FriendPanel.instance.GiftSent.Add(FriendData.ID.ToString(),FriendPanel.instance.CurrentSelectedGiftID.ToString());
			SendButton.isEnabled = false;
		}
	}
}
