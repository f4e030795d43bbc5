/*
 * On its first enable only, in arena and friend battles, hides the unit-acquired, item-acquired
 * and tutorial entries and repositions the grid to close the gaps.
 */
using UnityEngine;

public class BattleMenuContainer : MonoBehaviour
{
	public UIGrid Grid;
	public GameObject UnitAccquired;
	public GameObject ItemAccuired;
	public GameObject BattleTutorial;

	private bool render = true;

	private void OnEnable()
	{
		if (render)
		{
			if (GameManager.instance.BattleMode == "arena" || GameManager.instance.BattleMode == "friend") {
				Utils.Hide(UnitAccquired,
						   ItemAccuired,
						   BattleTutorial);
				Grid.Reposition ();
			}
			render = false;
		}
	}
}
