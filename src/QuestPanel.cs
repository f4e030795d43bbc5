/*
 * Runs a quest screen with three stages: map, quest selection and preparation. The current
 * instance is kept in a static field, set in Awake and cleared in OnDestroy. Show records the new
 * stage, switches the map or quest views, the menu bar and the navigation bar, then opens cutscene
 * 6 or plays menu music. NavText and NavBackButton read the recorded stage to choose the label and
 * the step back.
 */
using System;
using UnityEngine;

public class QuestPanel : MonoBehaviour {
	public static QuestPanel instance;
	public GameObject container;
	public MapController mapController;
	public QuestController questController;
	[HideInInspector]
	public int DungeonGroupID;
	[HideInInspector]
	public bool TeamRefresh;
	[HideInInspector]
	public QuestStage currentState;
	/// <summary>
	/// Dungeon handed to the map on the next Map stage, then reset to null so later map visits get
	/// no dungeon.
	/// </summary>
	public int? currentDungeonID;
	public static int LoadedTeamIndex;
	public enum QuestStage {
		Map,
		QuestSelect,
		Prepare
	};
	public string NavText {
		get {
			switch (currentState) {
			case QuestStage.QuestSelect:
				return Localization.Get("select_quest");
			case QuestStage.Prepare:
				// The Prepare label depends on PreparePanel's own sub-state, so
				// PreparePanel.instance must exist here.
				PreparePanel.PrepareState state = PreparePanel.instance.CurrentState;
				if (state == PreparePanel.PrepareState.ManageBag)
					return Localization.Get("manage_bag");
				else
					return string.Empty;
			}
			return string.Empty;
		}}
	
	public void NavBackButton (Navigation nav) {
		switch (currentState) {
		case QuestStage.Map:
			nav.CloseButton();
			break;
		case QuestStage.QuestSelect:
			Show(QuestStage.Map, () => {
			});
			break;
		case QuestStage.Prepare:
			// Backs out only when PreparePanel allows it, going to QuestSelect if DungeonGroupID >
			// 0 and to Map otherwise.
			if (PreparePanel.instance.NavBackButton) {
				if (DungeonGroupID > 0) {
					Show(QuestStage.QuestSelect, () => {
					});
				} else {
					Show(QuestStage.Map, () => {
					});
				}
			}
			break;
		}
	}

	void Awake() {
		instance = this;
		TeamRefresh = false;
		DungeonGroupID = 0;
	}


	public void Show(QuestStage target, Action cb) {
		SoundManager.SFX.Play(SoundManager.SFX.Menu, false);
		Utils.Show(container);
		currentState = target;
		
		switch (target) {
		case QuestStage.Map:
			ShowMap(currentDungeonID);
			currentDungeonID = null;
			break;
		case QuestStage.Prepare:
			// Only the Prepare stage uses cb.
			Loader.preparePanel(questController.QuestScrollView.gameObject, cb);
			MenuBarController.instance.Hide(false);
			break;
		case QuestStage.QuestSelect:
			MenuBarController.instance.Hide(true);
			Utils.Show(questController.gameObject);
			Utils.Hide(mapController.gameObject);
			Navigation.instance.Show();
			Navigation.instance.setLabel(Localization.Get("select_quest"));
			break;
		}

		// Cutscene 6 opens while it is uncompleted and MaxDungeonID is exactly 3.
		if (!GameManager.instance.UserObj.CompleteCutscene.Contains(6) && GameManager.instance.UserObj.Dungeon.MaxDungeonID == 3) {
			Loader.plotPanel(HeaderFooterPanel.instance.gameObject, () => {
				PlotPanel.instance.Init(6);
			});
		} else {
			SoundManager.BGM.Play(SoundManager.BGM.Menu);
		}
	}
	
	void ShowMap (int? currentDungeonID) {
		Utils.Show(new GameObject[] { container, mapController.gameObject });
		HeaderFooterPanel.instance.MenuBar.Hide();
		Utils.Hide(new GameObject[] { questController.gameObject });
		GameManager.instance.PartnerIsGuest = false;
		mapController.Show(currentDungeonID);
		Navigation.instance.Hide();
	}

	public void Hide() {
		Hide(true);
	}

	/// <summary>
	/// With false, only the container is hidden and the panel survives.
	/// </summary>
	public void Hide(bool isDestroy) {
		Utils.Hide(container);
		if (isDestroy) {
			Destroy(this.gameObject);
			Resources.UnloadUnusedAssets();
		}
	}
	
	void OnDestroy() {
		instance = null;
		Resources.UnloadUnusedAssets();
	}
}
