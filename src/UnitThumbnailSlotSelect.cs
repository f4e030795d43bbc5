/*
 * Forwards clicks and long presses from a thumbnail slot to the UnitIcon on TargetUnit. A click
 * reaches the icon only when CanClick is true. A press held two seconds opens its info if the
 * target has a sprite. The long press is suppressed in the same UnitPanel and TeamPanel states
 * used by UnitReserve.
 */
using UnityEngine;
using System.Collections;

public class UnitThumbnailSlotSelect : MonoBehaviour {

	public GameObject TargetUnit;
	UnitIcon unitIcon;
	
	void Start () {
		unitIcon = TargetUnit.GetComponent<UnitIcon>();
	}

	public void OnClick() {
		if(unitIcon.CanClick) unitIcon.OnClick();
	}

	private void OnPress(bool isPressed) {
		if(UnitPanel.instance != null) {
			switch(UnitPanel.instance.currentState){
			case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
			case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
			case UnitPanel.UnitStage.UNIT_UPGRADE:
			case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
			case UnitPanel.UnitStage.UNIT_EVOLVE:
			case UnitPanel.UnitStage.CHARACTER_UPGRADE:
			case UnitPanel.UnitStage.UNIT_SELL:
				return;
			}
		}
		
		if(TeamPanel.instance != null) {
			switch(TeamPanel.instance.currentState){
			case TeamPanel.TeamState.TeamPosition:
			case TeamPanel.TeamState.TeamDestination:
				return;
			}
		}

		if(isPressed) {
			StartCoroutine( "WaitToShow" );
		} else {
			StopCoroutine ( "WaitToShow" );
		}
	}
	
	IEnumerator WaitToShow() {
		float StartTime = Time.time;
		
		// Measures elapsed Time.time and checks once per frame until two seconds have passed.
		while(Time.time - StartTime < 2) {
			yield return null;
		}

		// Info opens only when the target has a sprite set.
		if(TargetUnit.GetComponent<UI2DSprite>().sprite2D != null) {
			unitIcon.ShowUnitInfo(false);
		}
	}
}
