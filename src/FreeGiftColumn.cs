/*
 * Fills one column of the send-gift screen from a FreeGiftData and keeps it in GiftData. A "money"
 * gift shows the fixed currency image, and any other type shows an item icon looked up through an
 * Item built from the gift's id and count.
 */
using UnityEngine;

public class FreeGiftColumn : MonoBehaviour {
	[HideInInspector] public FreeGiftData GiftData;
	
	#region UnityEditor assign variable
	public GameObject ImageZeny;
	public UI2DSprite Image2DSprite;
	public UILabel NameLabel;
	public GameObject Checkbox;
	public UIOnClick OnCheckboxClick;
	#endregion
	
	public void SetInfo(FreeGiftData data)
	{
		GiftData = data;
		NameLabel.text = Localization.Get("select_friend_to_send") + " " + data.Name;
		
		if(data.Data["type"].AsString == "money")
		{
			Utils.Show(ImageZeny);
			Utils.Hide(Image2DSprite.gameObject);
		}
		else
		{
			Utils.Hide(ImageZeny);
			Utils.Show(Image2DSprite.gameObject);
			Image2DSprite.sprite2D = IconManager.instance.Get(new Item(0, data.Data["id"].AsInt, data.Data["count"].AsInt).Codename, "item");
		}
	}
}
