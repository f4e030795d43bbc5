/*
 * Shows one friend with avatar, level, country, online state, relation bars and equipment, and
 * tells a tap from a long press. Update, OnPress and OnDrag share onPress, pressTime and isDrag. A
 * press held one second without dragging opens the friend's character info. A release before that,
 * with no drag, is a click that picks this friend as partner through PreparePanel.
 */
using UnityEngine;

public class FriendBar : MonoBehaviour {
	
	[HideInInspector] public Friend.Avatar Avatar;
	[HideInInspector] public long ID;
	
	private bool onPress = false;
	private float pressTime = 0;
	private bool isDrag = false;
	private Friend.Accepted Data;

	#region UnityEditor assign variable
	public UISprite Border;
	public UISprite RankBorder;
	public UISprite Country;
	public UISprite OnlineSprite;
	public UILabel CharacterLevel;
	public UILabel PlayerLevel;
	public UILabel PlayerName;
	public UILabel OnlineLabel;
	public UILabel Bonus;
	
	public Transform RelationBar;
	
	public GameObject LogoFavorite;
	public GameObject LogoFriend;
	public UI2DSprite CharacterImage;
	public UI2DSprite WeaponImage;
	public UI2DSprite ArmorImage;
	#endregion
	
	void Update()
	{
		if(onPress && !isDrag)
		{
			pressTime += Time.deltaTime;
			if(pressTime >= 1.0f)
			{
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				// Clearing onPress stops the timer so the info opens only once. pressTime stays at
				// one or more, so the later release does not also click.
				onPress = false;
				isDrag = false;
				GameManager.instance.LoadCharacterInfo(Data.Avatar);
			}
		}
	}

	public void SetInfo(Friend.Accepted data) 
	{
		Data = data;
		ID = data.ID;
		Avatar = data.Avatar;

		Country.spriteName = data.CountryCode;
		PlayerName.text = data.NickName;
		PlayerLevel.text = "Lv." + data.Level;
		data.Avatar.Render(Border, RankBorder, CharacterLevel);
		Utils.SetOnlineIcon(data.LastAccessTime, OnlineLabel, OnlineSprite);

		// Bars are child objects named with two digits, so Relation 3 shows "01", "02" and "03".
		// RelationBonus is indexed by the same value.
		for (int i = 1; i <= data.Relation; i++) {
			Utils.Show(RelationBar.FindChild(i.ToString("D2")).FindChild("Bar").gameObject);
		}
		Bonus.text = Localization.Get("stat")+"\n+"+GameManager.instance.GameData.Friend.RelationBonus[data.Relation]+"%";

		if(data.Favorite){
			Utils.Show(LogoFavorite);
			Utils.Hide(LogoFriend);
		}else{
			Utils.Show(LogoFriend);
			Utils.Hide(LogoFavorite);
		}

		CharacterImage.depth = 8;
		CharacterImage.sprite2D = IconManager.instance.Get(Avatar.CodeName, "job");
		// Equipment icons are set only for positive IDs, and otherwise keep their current sprite.
		if(data.WeaponID > 0)
			WeaponImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.WeaponID).Codename,"item");
		if(data.ArmorID > 0)
			ArmorImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.ArmorID).Codename,"item");

		if (GameManager.instance.GameData.Event.ThreeDayEventID == 8) {
			transform.FindChild("LabelHonor").GetComponent<UILabel>().text = "[b]+40[/b]";
		}else {
			transform.FindChild("LabelHonor").GetComponent<UILabel>().text = "[b]+20[/b]";
		}
	}

	void OnPress(bool press)
	{
		onPress = press;
		if(press){
			pressTime = 0;
		}else if(!isDrag && pressTime < 1.0f){
			isDrag = false;
			Click();
			return;
		}
		isDrag = false;
	}

	void OnDrag(Vector2 DragPosition)
	{
		isDrag = true;
	}
	
	void Click()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		GameManager.instance.PartnerIsGuest = false;
		GameManager.instance.PartnerID = ID;
		PreparePanel.instance.FriendBarClick(this);
	}
}
