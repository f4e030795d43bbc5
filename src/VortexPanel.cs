/*
 * A singleton panel that hosts the vortex list and the quest container, and keeps the current view
 * in currentState. NavBackButton and NavText branch on that state. VortexQuestContainer and
 * VortexQuestItem write it as views change. GlobeButton switches to the quest panel and then
 * destroys this panel.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class VortexPanel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and nulled in OnDestroy, so other scripts find it null once the panel is gone.
	/// </summary>
	public static VortexPanel instance;
	public GameObject Container;
	public VortexContainer vortexContainer;
	public VortexQuestContainer vortexQuestContainer;
	/// <summary>
	/// Public so other scripts can set it, but hidden in the inspector.
	/// </summary>
	[HideInInspector]
	public VortexState currentState;

	public enum VortexState {Vortex, VortexQuest, SpecialEventHome, SpecialEventDetail, SpecialEventReward, SpecialEventRanking, DamageContestHome, DamageContestDetail, DamageContestReward, DamageContestRanking, Prepare}

	public string NavText {
		get {
			switch (currentState) {
				case VortexState.VortexQuest: return Localization.Get("select_quest");
				default: return string.Empty;
			}
		}
	}

//------------------------------MAIN METHOD------------------------------
	void Awake() {
		instance = this;
		SoundManager.BGM.Play(SoundManager.BGM.Menu);
	}

	public void Show() {
		Utils.Show(Container);
	}
	public void Hide() { Hide(true); }
	/// <summary>
	/// Hide() with no argument destroys the whole panel object; pass false to only hide Container.
	/// </summary>
	public void Hide(bool isDestroy) {
		Utils.Hide(Container);
		if (isDestroy) {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Moves one step back. The quest list and both event homes return to the vortex list. Event
	/// detail, reward and ranking views reopen their event home with the backward slide, using the
	/// data cached on vortexContainer. From Prepare it returns only when PreparePanel reports true.
	/// </summary>
	public void NavBackButton() {
		switch (currentState) {
			case VortexState.Vortex:
				CloseButton();
				break;
			case VortexState.VortexQuest:
			case VortexState.SpecialEventHome:
			case VortexState.DamageContestHome:
				vortexContainer.Show();
				break;
			case VortexState.SpecialEventDetail:
			case VortexState.SpecialEventReward:
			case VortexState.SpecialEventRanking:
				vortexQuestContainer.ShowSpecialEvent(vortexContainer.Data["special_event"], true);
				break;
			case VortexState.DamageContestDetail:
			case VortexState.DamageContestReward:
			case VortexState.DamageContestRanking:
				vortexQuestContainer.ShowDamageContest(vortexContainer.Data["dmg_contest"], true);
				break;
			case VortexState.Prepare:
				if (PreparePanel.instance.NavBackButton) {
					currentState = VortexState.VortexQuest;
					Navigation.instance.setLabel(Localization.Get("select_quest"));
					MenuBarController.instance.Hide();
				}
				break;
		}
	}
	public void CloseButton() { Navigation.instance.Close(false); }

	public void GlobeButton() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		StartCoroutine(SwitchToQuest());

		GoogleAnalyticsV4.instance.LogEvent("DimensionGate", "TopPanel", "DimensionGateQuest", 1);
	}

	IEnumerator SwitchToQuest() {
		// Waits for the quest panel to load, then one more frame, before Hide destroys this panel.
		yield return StartCoroutine(GameManager.instance.loadQuestPanel());
		yield return null;
		Hide();
	}

	public void HideAllChildren() {
		Transform xform = Container.transform;
		// The child count is read once; the loop only hides children and never removes them.
		int numChild = xform.childCount;
		for (int i = 0; i < numChild; i++) {
			Utils.Hide(xform.GetChild(i).gameObject);
		}
	}

//------------------------------CACHED METHOD------------------------------
	void OnDestroy() {
		instance = null;
	}
}
