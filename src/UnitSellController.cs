/*
 * Keeps the sell selection for the unit page. Add and Remove keep UnitPanel's Checker (storage
 * ids), Index (icon positions) and Counter in step with the Units JSON array and the running zeny
 * and pearl totals, and renumber the remaining order badges. Commit runs a rarity check when any
 * chosen unit has rarity 3 or more, then a yes/no confirmation, then posts Units to the sell
 * endpoint. The response clears the selection, re-renders the list and marks icons that cannot be
 * sold. Start runs Reset, which creates Units.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class UnitSellController : MonoBehaviour {

	public UILabel LabelCount;
	public UILabel LabelTotal;

	public GameObject PearlContainer;
	public UILabel PearlLabel;

	public UIButton ButtonSell;
	public UIButton ButtonClear;
	
	UnitController UnitControl;
	[HideInInspector]
	public JSONArray Units;

	int TotalZeny;
	int TotalPearl;

	public void Start() {
		Reset();

		// Cached after Reset; Result renders through it.
		UnitControl = UnitPanel.instance.UnitController;
	}

	private void Reset() {
		foreach(GameObject g in UnitPanel.instance.UnitController.UnitIcon) {
			g.GetComponent<UnitIcon>().RedCircleNumber.gameObject.SetActive(false);
		}
		UnitPanel.instance.InitChecker();
		TotalZeny = 0;
		TotalPearl = 0;
		Units = new JSONArray();
		ButtonSell.isEnabled = false;
		ButtonClear.isEnabled = false;
		Utils.Hide(PearlContainer);
		Paint();
	}

	public void Clear() {
		SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);

		Reset();
	}

	private void Paint() {
		LabelCount.text = UnitPanel.instance.Counter.ToString() + " Units";
		// Formats with group separators and swaps a locale-specific group separator for a comma.
		LabelTotal.text = TotalZeny.ToString("n0").Replace("٬", ",");
		
		if(TotalPearl > 0) {
			Utils.Show(PearlContainer);
			// The pearl label applies the VIP sell bonus, so 100 pearls with a 0.2 bonus show 120.
			// The confirmation text uses the unbonused total.
			PearlLabel.text = Utils.NumberFormat( TotalPearl * (1f + GameManager.instance.UserObj.VIPEffect("sell_unit_bonus_pearl")));
		} else {
			Utils.Hide(PearlContainer);
		}
	}

	public void Add(UnitIcon current) {
		// Each selection appends to Checker, Index and Units at the same position, so list index
		// n-1 is the n-th chosen unit; Remove relies on this.
		UnitPanel.instance.Checker.Add(current.StorageID);
		UnitPanel.instance.Index.Add(current.Index);

		Units.Add( new JSONData(current.StorageID) );
		TotalZeny += GameManager.instance.UserObj.OUnit.Unit(current.StorageID).Price;
		TotalPearl += current.Data.Pearl;

		UnitPanel.instance.Counter++;
		ButtonSell.isEnabled = true;
		ButtonClear.isEnabled = true;
		Paint();
	}

	/// <summary>
	/// number is the 1-based order badge of the unit being deselected. The totals are reduced
	/// through Checker before it shrinks, then the later icons are renumbered down. For example,
	/// with Counter 4 and number 2, the icons at Index[2] and Index[3] get badges 2 and 3. Index is
	/// removed only after the loop, because the loop reads it at the old positions.
	/// </summary>
	public void Remove(int number ) {
		OUnit ounit = GameManager.instance.UserObj.OUnit;
		TotalZeny -= ounit.Units[UnitPanel.instance.Checker[number - 1].ToString()].Price;
		TotalPearl -= ounit.Units[UnitPanel.instance.Checker[number - 1].ToString()].Data.Pearl;

		int Counter = UnitPanel.instance.Counter;
		GameObject[] UnitIcons = UnitPanel.instance.UnitController.UnitIcon;

		UnitPanel.instance.Checker.RemoveAt (number - 1);
		
		Units.Remove(number - 1);
		
		if (number < Counter) {
			for (int j = number; j < Counter; j++) {
				UnitIcons [UnitPanel.instance.Index [j]].GetComponent<UnitIcon> ().setNumber (j);
			}
		}
		
		UnitPanel.instance.Index.RemoveAt (number - 1);
		UnitPanel.instance.Counter -= 1;
		Paint ();
		
		if (Units.AsArray.Count < 1) {
			ButtonSell.isEnabled = false;
			ButtonClear.isEnabled = false;
		}
	}

	public void Commit() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);

		if(FoundRare) {
			MessageBoxPanel.instance.CheckRarity(UnitSellConfirm);
		} else {
			UnitSellConfirm();
		}
	}

	/// <summary>
	/// Becomes true as soon as any selected unit has rarity 3 or higher.
	/// </summary>
	bool FoundRare {
		get {
			bool b = true;
			bool found = false;
			
			for (int i = 0; i < Units.Count; i++) {
				if(GameManager.instance.UserObj.OUnit.Unit( Units[i].AsInt ).Rarity >= 3) {
					found |= b;
				} else {
					continue;
				}
			}

			return found;
		}
	}

	private void UnitSellConfirm() {
		// Built from the unit count and zeny; a pearl clause is appended when there are pearls,
		// otherwise the text ends with a question mark.
		string content = Localization.Get("unit_sell_confirm_1", new string[] {Units.Count.ToString(), TotalZeny.ToString() } );
		if( TotalPearl > 0 ) {
			content += Localization.Get("unit_sell_confirm_2", new string[] { TotalPearl.ToString() } );
		} else {
			content += "?";
		}
		
		MessageBoxPanel.instance.Show(Localization.Get("unit_sell_title"), content, MessageBoxPanel.Type.YesNo, PostSell);
	}

	private void PostSell() {
		LoadingPanel.instance.ShowSmall();
		
		// Sends the selection as a JSON array of storage ids in the "json" field.
		RequestHelper.sendRequest ( ConfigUrl.UnitSell, Result, new JSONClass() {{"json", Units.ToString() }});
	}

	public void Result(JSONNode data) {
		// Reset clears the selection before re-rendering; Disable runs in the render callback,
		// after the icons exist.
		Reset();
		UnitControl.MustRender = true;
		UnitControl.Render ( () => {
			Disable ();
			UnitControl.UnitGrid.Reposition();
			UnitControl.ScrollView.ResetPosition ();
			LoadingPanel.instance.Hide ();
			
			if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
				GoogleAnalyticsV4.instance.LogScreen ("UnitSell");
			}
		});
	}

	public bool Check(UnitIcon current) {
		// Returns false when the unit is already selected.
		if(UnitPanel.instance.Checker.Contains(current.StorageID)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// The first grid child is treated as the character icon and always gets a warning. A unit icon
	/// whose unit is still stored has its warning cleared and then gets the first reason that
	/// matches: favorite, NPC, or in a team. Icons whose unit is no longer stored are hidden.
	/// </summary>
	public void Disable() {
		(UnitPanel.instance.UnitController.UnitGrid.GetChild (0).GetComponent<CharacterIcon> () ).SetWarning("warning_character");

		GameObject[] UnitIcons = UnitPanel.instance.UnitController.UnitIcon;
		OUnit ounit = GameManager.instance.UserObj.OUnit;
		
		for (int i = 0; i < UnitIcons.Length; i++) {
			UnitIcon uiScript = UnitIcons [i].GetComponent<UnitIcon>();

			if (ounit.Units.ContainsKey (uiScript.StorageID.ToString ())) {
				uiScript.unsetWarning ();

				if (ounit.Units [uiScript.StorageID.ToString ()].IsFavorite) {
					uiScript.setWarning ("warning_favorite_unit");
				} else if(ounit.Unit(uiScript.StorageID).Data.Type == GlobalEnum.UnitType.NPC) {
					uiScript.setWarning( "warning_npc_unit");
				} else if (ounit.mountedToTeam (uiScript.StorageID)) {
					uiScript.setWarning ("warning_unit_in_team");
				}
			} else {
				Utils.Hide(UnitIcons [i]);
			}
		}
	}
}
