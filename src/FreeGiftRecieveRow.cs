/*
 * Shows one received gift with its item or currency image and the sender's job portrait, and
 * claims it in Recieve. Claiming records the gift ID in FriendPanel.GiftRecieve and hides the row.
 * It then removes the gift from the user's gift list and refreshes the notification badge and the
 * menu scroll view.
 */
using UnityEngine;

public class FreeGiftRecieveRow : MonoBehaviour {
	
	[HideInInspector] public RecieveGiftContainer recieveGiftContainer;
	private Friend.Gift GiftData;
	
	#region UnityEditor assign variable
	public GameObject ImageZeny;
	public UI2DSprite Image2DSprite;
	public UILabel NameLabel;
	public UI2DSprite SenderImage;
	public UILabel SenderLabel;
	#endregion
	
	public void SetInfo(Friend.Gift data)
	{
		GiftData = data;
		
		NameLabel.text = data.GiftData.Name;
		SenderLabel.text = Localization.Get("send_from") + " " + data.SenderName;
		
		if(GiftData.GiftData.Data["type"].AsString == "money")
		{
			Utils.Show(ImageZeny);
			Utils.Hide(Image2DSprite.gameObject);
		}
		else
		{
			Utils.Hide(ImageZeny);
			Utils.Show(Image2DSprite.gameObject);
			Image2DSprite.sprite2D = IconManager.instance.Get(new Item(0, GiftData.GiftData.Data["id"].AsInt, GiftData.GiftData.Data["count"].AsInt).Codename, "item");
		}

		Character Leader = new Character(GiftData.SenderAvatar.Gender, GiftData.SenderAvatar.RaceID, GiftData.SenderAvatar.JobID);
		SenderImage.sprite2D = IconManager.instance.Get(Leader.CodeName,"job");
	}
	
	public void Recieve()
	{
		FriendPanel.instance.GiftRecieve.Add(GiftData.ID);
		// The row is found as a grid child named after the gift ID, so rows must carry that name
		// when they are added.
		Utils.Hide(recieveGiftContainer.Grid.transform.FindChild(GiftData.ID.ToString()).gameObject);
		FriendPanel.instance.recieveGiftContainer.Grid.Reposition();
		
		// Stays -1 when no gift with this ID is in the list, and then nothing is removed.
		int key = -1;
		for(int i = 0; i < GameManager.instance.UserObj.OFriend.Gifts.Count; i++)
		{
			if(GameManager.instance.UserObj.OFriend.Gifts[i].ID == GiftData.ID)
			{
				key = i;
				break;
			}
		}

		if(key != -1){
			GameManager.instance.UserObj.OFriend.Gifts.RemoveAt(key);
		}
		MenuBarController.instance.UpdateNotification();
		FriendPanel.instance.menuScrollView.Render ();
	}
}
