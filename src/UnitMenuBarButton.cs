/*
 * A single component that serves every button in the unit screen's bottom menu bar, choosing its
 * behaviour from its own GameObject name. The arrow buttons cycle the active team. Other buttons
 * navigate, sort, or toggle the upgrade, evolve, skill level-up and sell modes of UnitPanel. Each
 * toggle button turns into a red cancel button through ChangeToCancel when it enters its mode. A
 * second press in that mode restores it with BackToNormal and returns UnitPanel to its normal list
 * behind a small loading panel. Clicks that come too soon after the previous accepted click are
 * ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class UnitMenuBarButton : MonoBehaviour {
	/// <summary>
	/// Time.time of the last accepted click. It starts at 0, so clicks in the first quarter second
	/// after launch are also dropped.
	/// </summary>
	float LastClickTime;

	public UnitMenuBarButton() {}

	/// <summary>
	/// Only the four toggle buttons turn off UILocalize on their first child, so the label text
	/// written by ChangeToCancel and BackToNormal is not replaced by the localized key.
	/// </summary>
	void Start() {
		switch(gameObject.name) {
			case "UpgradeButton":
			case "EvolveButton":
			case "LevelUpSkillButton":
			case "SellButton":
				transform.GetChild(0).GetComponent<UILocalize>().enabled = false;
				break;
		}
	}

	//this function is called in all button that place in the menubar at the bottm of screen.
	public void OnClick () {
		// Debounce: a click at 10.0 is accepted, a click at 10.2 is dropped (0.2 < 0.25), and one
		// at 10.3 is accepted. Dropped clicks do not move LastClickTime.
		if ( Time.time - LastClickTime < 0.25f ) return;
		LastClickTime = Time.time;
		switch(gameObject.name) {
			case "ButtonLeft":
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				// ActiveTeamID wraps within 1..10. Going left from 1 gives 10, and any other value
				// is decremented.
				if( GameManager.instance.UserObj.ActiveTeamID == 1 ){
					GameManager.instance.UserObj.ActiveTeamID = 10;
				}else{
					GameManager.instance.UserObj.ActiveTeamID -= 1;
				}
				// Centres whichever team list is on screen: UnitPanel's on the Unit page,
				// TeamPanel's on any other page.
				if(Navigation.instance.Current == Navigation.GamePage.Unit){
					UnitPanel.instance.TeamController.CenterOn(GameManager.instance.UserObj.ActiveTeamID);
				}else{
					TeamPanel.instance.TeamManage.CenterOn(GameManager.instance.UserObj.ActiveTeamID);
				}
				break;
			case "ButtonRight":
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				// Going right from 10 wraps to 1, and any other value is incremented.
				if( GameManager.instance.UserObj.ActiveTeamID == 10 ){
					GameManager.instance.UserObj.ActiveTeamID = 1;
				}else{
					GameManager.instance.UserObj.ActiveTeamID += 1;
				}
				if(Navigation.instance.Current == Navigation.GamePage.Unit){
					UnitPanel.instance.TeamController.CenterOn(GameManager.instance.UserObj.ActiveTeamID);
				}else{
					TeamPanel.instance.TeamManage.CenterOn(GameManager.instance.UserObj.ActiveTeamID);
				}
				break;
			case "AllUnit":
				Navigation.instance.GoTo( Navigation.GamePage.Unit);
				SoundManager.SFX.Play(SoundManager.SFX.Menu);
				UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL);
				break;

			case "TeamManage":
				// While an evolve or skill level up selection is active the team button does
				// nothing, so those modes must be left through their own cancel button first. On
				// the team page itself it leaves the page as it is.
				switch (UnitPanel.instance.currentState) {
					case UnitPanel.UnitStage.UNIT_EVOLVE:
					case UnitPanel.UnitStage.UNIT_LEVELUP_SKILL:
					case UnitPanel.UnitStage.TEAM_MANAGE:
					case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
					case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
					break;
					default:
						Navigation.instance.GoTo( Navigation.GamePage.Unit);
						SoundManager.SFX.Play(SoundManager.SFX.Menu);
						UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_MANAGE);
						break;
				}
				break;

			case "SortButton":
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				UnitPanel.instance.UnitController.ChangeSort();
				GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitSort", 1);
				break;

			// Toggle: in any of the four upgrade states the button acts as cancel, and from any
			// other state it enters UNIT_UPGRADE.
			case "UpgradeButton":
				Navigation.instance.GoTo( Navigation.GamePage.Unit);
				switch (UnitPanel.instance.currentState) {
					case UnitPanel.UnitStage.UNIT_UPGRADE:
					case UnitPanel.UnitStage.UNIT_UPGRADE_BASE:
					case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
					case UnitPanel.UnitStage.CHARACTER_UPGRADE:
						SoundManager.SFX.Play(SoundManager.SFX.Cancel);
						BackToNormal("upgrade");
						Utils.Hide(UnitPanel.instance.UnitUpgrade.gameObject);
						LoadingPanel.instance.ShowSmall();
						// Show(callback) resets UnitPanel to NORMAL and hands the loading panel's
						// Hide to the unit list as its completion callback.
						UnitPanel.instance.Show(LoadingPanel.instance.Hide);
						break;

					default:
						SoundManager.SFX.Play(SoundManager.SFX.OK);
						ChangeToCancel();
						UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_UPGRADE);

						// for tutorial
						gameObject.GetComponent<UIButton>().isEnabled = true;
						if(UnitPanel.instance.UnitController.MissionCursor1.activeSelf) {
							// Reads the first entry of the user's beginner missions. The cursor
							// moves to the upgrade panel only while that mission is
							// mission_beginner_7.
							JSONClass mission = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
							if(mission["codename"].AsString == "mission_beginner_7") {
								Utils.Show(UnitPanel.instance.UnitUpgrade.MissionCursor);
								Utils.Hide(UnitPanel.instance.UnitController.MissionCursor1);
							} else {
								Utils.Hide(UnitPanel.instance.UnitUpgrade.MissionCursor);
							}
						}
						break;
				}

				break;
			// Same toggle as upgrade, but cancel applies only in UNIT_EVOLVE and UNIT_EVOLVE_BASE.
			case "EvolveButton":
				Navigation.instance.GoTo( Navigation.GamePage.Unit);
				switch (UnitPanel.instance.currentState) {
					case UnitPanel.UnitStage.UNIT_EVOLVE:
					case UnitPanel.UnitStage.UNIT_EVOLVE_BASE:
						SoundManager.SFX.Play(SoundManager.SFX.Cancel);
						BackToNormal("evolve");
						LoadingPanel.instance.ShowSmall();
						UnitPanel.instance.Show(LoadingPanel.instance.Hide);
						break;

					default:
						SoundManager.SFX.Play(SoundManager.SFX.OK);
						ChangeToCancel();
						UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_EVOLVE);
						gameObject.GetComponent<UIButton>().isEnabled = true;
						break;
				}
				break;

			// Cancel covers both the unit and the character skill level-up states.
			case "LevelUpSkillButton":
				Navigation.instance.GoTo( Navigation.GamePage.Unit);
				switch (UnitPanel.instance.currentState) {
					case UnitPanel.UnitStage.CHARACTER_LEVELUP_SKILL:
					case UnitPanel.UnitStage.UNIT_LEVELUP_SKILL:
						SoundManager.SFX.Play(SoundManager.SFX.Cancel);
						BackToNormal("level_up_skill");
						LoadingPanel.instance.ShowSmall();
						UnitPanel.instance.Show(LoadingPanel.instance.Hide);
						break;

					default:
						SoundManager.SFX.Play(SoundManager.SFX.OK);
						ChangeToCancel();
						UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_LEVELUP_SKILL);
						gameObject.GetComponent<UIButton>().isEnabled = true;
						break;
				}
				break;

			// Only UNIT_SELL counts as the sell mode. On cancel, the sell panel is hidden after
			// the reset to NORMAL has started.
			case "SellButton":
				Navigation.instance.GoTo( Navigation.GamePage.Unit);
				switch (UnitPanel.instance.currentState) {
					case UnitPanel.UnitStage.UNIT_SELL:
						SoundManager.SFX.Play(SoundManager.SFX.Cancel);
						BackToNormal("sell");
						LoadingPanel.instance.ShowSmall();
						UnitPanel.instance.Show(LoadingPanel.instance.Hide);
						Utils.Hide(UnitPanel.instance.UnitSell.gameObject);
						break;
					
					default:
						SoundManager.SFX.Play(SoundManager.SFX.OK);
						ChangeToCancel();
						UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_SELL);
						gameObject.GetComponent<UIButton>().isEnabled = true;
						break;
				}
				break;

			// Any button name not matched above asks the header/footer panel to show its menubar.
			default:
				HeaderFooterPanel.instance.Show("menubar");
				break;
		}
	}

	//change the button image and text to be cancel button.
	public void ChangeToCancel() {
		// The label is the first UILabel found on this object or its children. It gets the
		// localized "cancel" text with a white, bold style.
		UIButton Button = gameObject.GetComponent<UIButton>();
		Button.normalSprite = "button_130x80_red";
		Button.pressedSprite = "button_130x80_red_down";

		UILabel ButtonLabel = gameObject.GetComponentInChildren<UILabel>();
		ButtonLabel.color = Color.white;
		ButtonLabel.BBCodeBold = true;
		ButtonLabel.text = Localization.Get("cancel");
	}

	//change the button back to normal button.
	//name is for reset the text base on input paramenter.
	public void BackToNormal(string name) {
		// The name argument is a localization key, and callers pass "upgrade", "evolve",
		// "level_up_skill" or "sell". The sprites and label style are restored to the white look.
		UIButton Button = gameObject.GetComponent<UIButton>();
		Button.normalSprite = "button_130x80_white";
		Button.pressedSprite = "button_130x80_white_down";

		UILabel ButtonLabel = gameObject.GetComponentInChildren<UILabel>();
		ButtonLabel.color = Color.black;
		ButtonLabel.BBCodeBold = false;
		gameObject.GetComponentInChildren<UILabel>().text = Localization.Get(name);
	}
}
