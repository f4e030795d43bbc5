/*
 * Drives one NPC partner row in the partner list: SetInfo fills the labels, element border and
 * unit icon from the partner's data and keeps its list position. Touch input then splits into a
 * tap or a long press: OnPress and Update time the hold, and OnDrag cancels both. A tap records
 * the partner's list index as the chosen non-guest partner and hands the bar to PreparePanel. A
 * hold of one second opens the unit info screen instead.
 */
using UnityEngine;

public class NPCBar : MonoBehaviour {
	public UILabel Name;
	public UILabel Level;
	public UISprite Border;
	public UI2DSprite Image;
	public UI2DSprite WeaponImage;
	public UI2DSprite ArmorImage;

	[HideInInspector]
	public int index;
	[HideInInspector]
	public int ID;

	private DungeonData.NPCPartner Data;
	//1 Second Long Press to Open Status
	private bool onPress;
	private float pressTime;
	private bool isDrag;

	void Update() {
		// The timer only runs while the finger is down and has not dragged, so scrolling the list
		// never opens the info screen.
		if (onPress && !isDrag) {
			pressTime += Time.deltaTime;
			if (pressTime >= 1f){
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				// Clearing onPress makes the long press fire once per hold; on release pressTime
				// is still at least 1, so OnPress takes the last branch and no click follows.
				onPress = false;
				isDrag = false;
				GameManager.instance.LoadUnitInfo(Data);
			}
		}
	}

	void OnPress(bool press){
		onPress = press;
		if (press) {
			pressTime = 0f;
		} else if (!isDrag && pressTime < 1f) {
			isDrag = false;
			Click();
		} else {
			isDrag = false;
		}
	}

	void OnDrag(Vector2 DragPosition){
		isDrag = true;
	}
	
	public void SetInfo(DungeonData.NPCPartner data, int i) {
		Data = data;
		// The level appears twice on purpose: as a prefix of the name label and on its own in the
		// Level label.
		Name.text = Localization.Get("lv") + data.Level.ToString () + " " + GameManager.instance.UnitData.get(data.ID).Name;
		Level.text = Localization.Get("lv") + " " + data.Level.ToString ();
		Border.spriteName = GameManager.instance.UnitData.get(data.ID).ElementBorder;
		ID = data.ID;
		index = i;
		Image.sprite2D = IconManager.instance.Get(GameManager.instance.UnitData.get (data.ID).CodeName, "unit");
		// Puts the icon one layer below the border so the frame draws over it.
		Image.depth = Border.depth-1;

		// The honor reward label reads +40 while the three-day event ID equals 8, and +20
		// otherwise.
		if(GameManager.instance.GameData.Event.ThreeDayEventID == 8)
			transform.FindChild ("LabelHonor").GetComponent<UILabel>().text = "[b]+40[/b]";
		else
			transform.FindChild ("LabelHonor").GetComponent<UILabel>().text = "[b]+20[/b]";
	}

	void Click() {
		GameManager.instance.PartnerIsGuest = false;
		// The partner is identified by its position in the dungeon's NPC array, not by its unit
		// ID.
		GameManager.instance.PartnerID = (long)index;
		PreparePanel.instance.NPCBarClick(this);
	}
}
