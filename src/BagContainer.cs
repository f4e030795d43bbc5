/*
 * Shows the player's item bags as pages in an NGUI scroll view, each page with five slots filled
 * from the user's item sets. Render rebuilds the slot contents, then centers on the active bag a
 * frame later. Centering calls OnCenter, which records the new active bag and updates the page
 * dots. The page buttons, fill and clear each change the active bag or its set and then render
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class BagContainer : MonoBehaviour {
	/// <summary>
	/// One list of slot transforms per bag page, rebuilt by Render in grid child order.
	/// </summary>
	[HideInInspector] public List<List<Transform>> Bags = new List<List<Transform>>();
	
	public UIScrollView ScrollView;
	public Transform Grid;
	
	public UILabel BagNumberLabel;
	public Transform DotContainer;
	
	public void Show () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		Utils.Show (this.gameObject);
		TownPanel.instance.CurrentState = TownPanel.TownState.HOME_BAG;
		Navigation.instance.setLabel();
		
		if (BagSelectItemContainer.instance != null) {
			BagSelectItemContainer.instance.Hide();
			}
	}
	
	public void Hide () {
		Utils.Hide (this.gameObject);
	}
	
	void OnEnable () {
		StartCoroutine (AfterEnable());
	}
	
	private IEnumerator AfterEnable () {
		// Must wait NGUI UpdateWrapContent, so wait to next frame
		yield return null;
		Render();
	}
	
	public void Render () {
		Bags.Clear();
		
		for (int gridCount = 0; gridCount < Grid.childCount; gridCount++) {

			Transform grid = Grid.GetChild(gridCount);
			Bags.Add(new List<Transform>());
			
			// Sets are keyed by 1-based bag number as a string, so grid child 0 reads set "1".
			var curBag = (gridCount+1).ToString ();
			for (int i = 0; i < 5; i = i + 1) {
				Transform Slot = grid.FindChild ("Slot" + (i+1).ToString ());
				Bags[gridCount].Add (Slot);
				
				// Slots past the set's slot count are blanked.
				if (i < GameManager.instance.UserObj.OItem.Sets[curBag].Slot.Count) {
					UsableSlot item = GameManager.instance.UserObj.OItem.Sets[curBag].Slot[i];
					Item item_instance = new Item(0, item.ItemID, 1);
					Utils.Show (Slot.gameObject);
					Slot.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get (item_instance.Codename, "item");
					Slot.FindChild("ItemCountLabel").GetComponent<UILabel>().text = "x" + item.Count.ToString ();
					Slot.FindChild("ItemNameLabel").GetComponent<UILabel>().text = item_instance.Name;
				}
				else {
					Slot.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = null;
					Slot.FindChild("ItemCountLabel").GetComponent<UILabel>().text = string.Empty;
					Slot.FindChild("ItemNameLabel").GetComponent<UILabel>().text = string.Empty;
				}
			}
		}
		
		// Centering is deferred to the next frame. It triggers OnCenter, which sets ActiveBagID
		// from the centered bag.
		Grid.GetComponent<UICenterOnChild>().onCenter = OnCenter;
		ScrollView.centerOnChild = Grid.GetComponent<UICenterOnChild>();
		Utils.DoNextFrame (() => {
			ScrollView.centerOnChild.CenterOn( Grid.FindChild ("Bag" + GameManager.instance.UserObj.ActiveBagID.ToString ()));
		});
	}
	
	public void OnCenter (GameObject CenteredObject) {
		GameManager.instance.BagChanged = true;
		
		// Page objects are named Bag followed by their number, and Substring(3) drops the prefix.
		// For example, Bag4 gives 4.
		var bagID  = int.Parse (CenteredObject.name.Substring (3));
		BagNumberLabel.text = Localization.Get ("bag") + " " + bagID;
		GameManager.instance.UserObj.ActiveBagID = bagID;
		// Dots are in bag order, and only the active bag's dot shows its first child.
		for (int i = 0; i < DotContainer.childCount; i++) {
			if (i+1 == GameManager.instance.UserObj.ActiveBagID) {
				Utils.Show(DotContainer.GetChild(i).GetChild(0).gameObject);
			}
			else {
				Utils.Hide(DotContainer.GetChild(i).GetChild(0).gameObject);
			}		
		}
	}
	
	public void ChangePage (GameObject dir) {
		if (dir.name == "ButtonPrev") {
			GameManager.instance.UserObj.ActiveBagID--;
			// Wraps within 1 to 10: previous from 1 goes to 10, and next from 10 goes to 1.
			if (GameManager.instance.UserObj.ActiveBagID < 1) {
				GameManager.instance.UserObj.ActiveBagID = 10;
			}
		}
		else if (dir.name == "ButtonNext") {
			GameManager.instance.UserObj.ActiveBagID++;
			if (GameManager.instance.UserObj.ActiveBagID > 10) {
				GameManager.instance.UserObj.ActiveBagID = 1;
			}
		}
		
		Render();
	}
	
	public void FillUp () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		// Refills the active bag's set, then re-renders to show the result.
		GameManager.instance.UserObj.OItem.Sets[GameManager.instance.UserObj.ActiveBagID.ToString()].Refill();
		Render();
	}
	
	public void ClearAll () {
		SoundManager.SFX.Play (SoundManager.SFX.OK);
		GameManager.instance.UserObj.OItem.Sets[GameManager.instance.UserObj.ActiveBagID.ToString()].Clear();
		Render ();
	}
}
