/*
 * Fills an evolution-result footer of six labels. Every label is blanked each time the component
 * is enabled. Show then copies the old unit name, the new unit's name tagged "Lv.1" and its four
 * stats from UnitPanel's UnitEvolve record.
 */
using UnityEngine;

public class FuseFooterEvolve : MonoBehaviour 
{
	public UILabel NewUnit;
	public UILabel BaseUnit;
	public UILabel HP;
	public UILabel ATK;
	public UILabel DEF;
	public UILabel REC;

	void OnEnable()
	{
		NewUnit.text = string.Empty;
		BaseUnit.text = string.Empty;
		HP.text = string.Empty;
		ATK.text = string.Empty;
		DEF.text = string.Empty;
		REC.text = string.Empty;
	}

	public void Show()
	{
		// Show must run after UnitPanel has filled UnitEvolve, because every label is read from
		// that record.
		var info = UnitPanel.instance.UnitEvolve;
		BaseUnit.text = Utils.UpperCaseFirst(info.OldName);
		NewUnit.text = Utils.UpperCaseFirst(info.NewUnit.Name) + " Lv.1";
		HP.text = "HP: " + info.NewUnit.HP;
		ATK.text = "ATK: " + info.NewUnit.ATK;
		DEF.text = "DEF: " + info.NewUnit.DEF;
		REC.text = "REC: " + info.NewUnit.REC;
	}
}
