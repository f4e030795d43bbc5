/*
 * Shows one free gift that can be sent. Selecting it stores its ID in
 * FriendPanel.CurrentSelectedGiftID and opens the friend selection container, where
 * FriendFreeGiftSelectRow.Send reads that ID.
 */
using UnityEngine;

public class FreeGiftRow : MonoBehaviour {
	
	private FreeGiftData GiftData;
	
	#region UnityEditor assign variable
	public GameObject ImageZeny;
	public UI2DSprite Image2DSprite;
	public UILabel NameLabel;
	#endregion

	public void SetInfo(FreeGiftData data)
	{
		GiftData = data;
		// When the event ID equals 9, the label shows NameDouble instead of Name.
		if (GameManager.instance.GameData.Event.ThreeDayEventID == 9) {
			NameLabel.text = data.NameDouble;
		}else {
			NameLabel.text = data.Name;
		}
		
		if(GiftData.Data["type"].AsString == "money")
		{
			Utils.Show(ImageZeny);
			Utils.Hide(Image2DSprite.gameObject);
		}
		else
		{
			Utils.Hide(ImageZeny);
			Utils.Show(Image2DSprite.gameObject);
			Image2DSprite.sprite2D = IconManager.instance.Get(new Item(0, GiftData.Data["id"].AsInt, GiftData.Data["count"].AsInt).Codename, "item");
		}
	}
	
	public void Select()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		FriendPanel.instance.CurrentSelectedGiftID = GiftData.ID;
		FriendPanel.instance.ShowChildByName("SendGiftSelectFriendContainer", "forword");
	}
}
