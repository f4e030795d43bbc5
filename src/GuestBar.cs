/*
 * Shows one guest player row and tells a tap apart from a long press. OnPress starts a timer, and
 * Update adds frame time while the press lasts without dragging. After one second it opens the
 * guest's character info. A release before one second without a drag runs Click, which stores the
 * guest as the partner and passes this row to PreparePanel.
 */
using UnityEngine;

public class GuestBar : MonoBehaviour {
    public UISprite Border;
	public UISprite RankBorder;
	public UISprite Country;
	public UISprite OnlineSprite;
	public UILabel CharacterLevel;
	public UILabel PlayerLevel;
	public UILabel PlayerName;
    public UILabel OnlineLabel;
    public UI2DSprite CharacterImage, WeaponImage, ArmorImage;
	[HideInInspector] public long ID;
	[HideInInspector] public Friend.Guest Data;
    private bool onPress;
	private float pressTime;
	private bool isDrag;

	void Update () {
		if (onPress && !isDrag) {
			pressTime += Time.deltaTime;
			// Clearing onPress stops the timer, so the long press fires once. The later release
			// then sees pressTime at 1 or more and skips Click.
			if (pressTime >= 1) {
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				onPress = false;
				isDrag = false;
				GameManager.instance.LoadCharacterInfo(Data.Avatar);
            }
		}
	}

	public void SetInfo (Friend.Guest data) {
		Data = data;
		ID = data.ID;
		Country.spriteName = data.CountryCode;
		Data = data;
		PlayerName.text = data.NickName;
		PlayerLevel.text = "Lv." + data.Level.ToString();
		
		data.Avatar.Render(Border, RankBorder, CharacterLevel);
		Utils.SetOnlineIcon(data.LastAccessTime, OnlineLabel, OnlineSprite);

        this.CharacterImage.depth = 8;
        this.CharacterImage.sprite2D = IconManager.instance.Get(data.Avatar.CodeName, "job");
        // Weapon and armor icons are set only for IDs above zero, so with no item the image keeps
        // whatever sprite it already had.
        if (data.WeaponID > 0) this.WeaponImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.WeaponID).Codename, "item");
        if (data.ArmorID > 0) this.ArmorImage.sprite2D = IconManager.instance.Get(GameManager.instance.ItemData.get(data.ArmorID).Codename, "item");
        
        // Double honor during three-day event 8
        if (GameManager.instance.GameData.Event.ThreeDayEventID == 8) {
            this.transform.FindChild("LabelHonor").GetComponent<UILabel>().text = "[b]+20[/b]";
        } else {
            this.transform.FindChild("LabelHonor").GetComponent<UILabel>().text = "[b]+10[/b]";
        }
	}

	void OnPress (bool press) {
		onPress = press;
        if (press) {
			pressTime = 0;
		} else if (!isDrag && pressTime < 1) {
			isDrag = false;
			Click();
			return;
		}
		// A press start, or a release that doesn't become a tap, clears the drag flag for the next
		// press.
		isDrag = false;
    }

	void OnDrag (Vector2 DragPosition) {
		isDrag = true;
	}

    void Click () {
        if (PreparePanel.instance) {
            SoundManager.SFX.Play(SoundManager.SFX.OK);
            GameManager.instance.PartnerIsGuest = true;
			GameManager.instance.PartnerGuest = Data;
			GameManager.instance.PartnerID = ID;
			PreparePanel.instance.GuestBarClick(this);
        }
	}
}
