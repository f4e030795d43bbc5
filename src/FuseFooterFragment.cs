using UnityEngine;

/// <summary>
/// Result footer of a fragment summon: the unit the fragments turned into, at level 1.
/// </summary>
public class FuseFooterFragment : MonoBehaviour
{
	public UILabel NewUnit;
	public UILabel HP;
	public UILabel ATK;
	public UILabel DEF;
	public UILabel REC;

	void OnEnable()
	{
		NewUnit.text = string.Empty;
		HP.text = string.Empty;
		ATK.text = string.Empty;
		DEF.text = string.Empty;
		REC.text = string.Empty;
	}

	public void Show(UnitData unit)
	{
		NewUnit.text = Utils.UpperCaseFirst(unit.Name) + " Lv.1";
		HP.text = "HP: " + unit.HP;
		ATK.text = "ATK: " + unit.ATK;
		DEF.text = "DEF: " + unit.DEF;
		REC.text = "REC: " + unit.REC;
	}
}
