/*
 * One material slot whose look is set by one of several calls, with CurrentState recording
 * UNKNOWN, KNOWN or NONE. Unknown and AnyRarity show placeholder sprites, and Selected shows the
 * icon and border of a specific owned unit. Found shows how many copies of a unit are owned
 * against how many are needed, and HideAll blanks the slot.
 */
using UnityEngine;

public class MaterialIcon : MonoBehaviour {
	public enum MaterialState{
		UNKNOWN,KNOWN,NONE
	}
	public ImageHelper Image;
	public UISprite ImageIcon;
	public UISprite Border;
	public UILabel BottomText;
	public int Index;
	public GameObject OverRay;
	public MaterialState CurrentState = MaterialState.NONE;

	public MaterialIcon() {
	}

	public void Unknown() {
		CurrentState = MaterialState.UNKNOWN;
		Utils.Hide(OverRay);
		Image.GetComponent<UI2DSprite>().sprite2D = null;
		HideBorder();
		HideText();
		ShowImageIcon();
		ImageIcon.spriteName = "unit_unknown";
	}

	public void AnyRarity(int current) {
		CurrentState = MaterialState.UNKNOWN;
		Image.GetComponent<UI2DSprite>().sprite2D = null;
		HideBorder();
		ShowImageIcon();
		// The sprite name is built from the star count, so 3 gives "unit_any_star_3".
		ImageIcon.spriteName = "unit_any_star_" + current;
		ShowText("Select");
	}

	public void Selected(int StorageID) {
		CurrentState = MaterialState.KNOWN;
		var unit = GameManager.instance.UserObj.OUnit.Unit(StorageID);
		ShowBorder();
		HideImageIcon();
		Utils.Show(Image.gameObject);
		Image.GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(unit.Data.CodeName, "unit");
		unit.setBorder(Border);
	}

	public void Found(int UnitID, int Count, int Need, bool SameAsBase) {
		CurrentState = MaterialState.KNOWN;
		// When the material is the same unit as the base, one owned copy is the base itself and is
		// not counted. For example, Count 3, Need 3 and SameAsBase give "Have 2", so the overlay
		// is shown and the text turns red.
		if ( SameAsBase )
			Count--;
		ShowBorder();
		HideImageIcon();
		ImageIcon.spriteName = "temp_img";
		Border.spriteName = GameManager.instance.UnitData.get(UnitID).ElementBorder;
		// A count that drops below zero is shown as 0.
		ShowText("Have " + (Count > 0 ? Count : 0));
		if ( Count >= Need ) {
			Utils.Hide(OverRay);
			BottomText.color = new Color(255, 255, 255);
		} else {
			Utils.Show(OverRay);
			BottomText.color = new Color(255, 0, 0);
		}
	}

	void ShowImageIcon() {
		Utils.Show(ImageIcon.gameObject);
	}

	void HideImageIcon() {
		Utils.Hide(ImageIcon.gameObject);
	}

	void HideBorder() {
		// Deactivates only when the object is active.
		if (Border.gameObject.activeSelf) {
			Border.gameObject.SetActive(false);
		}
	}

	void ShowBorder() {
		Border.gameObject.SetActive(true);
	}

	void HideText() {
		if (BottomText.gameObject.activeSelf) {
			BottomText.gameObject.SetActive(false);
		}
	}

	void ShowText(string message) {
		BottomText.gameObject.SetActive(true);
		BottomText.text = message;
	}

	public void HideAll() {
		CurrentState = MaterialState.NONE;
		Image.GetComponent<UI2DSprite>().sprite2D = null;
		HideImageIcon();
		HideBorder();
		HideText();
		Utils.Hide(OverRay);
	}
}
