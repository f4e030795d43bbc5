/*
 * Drives one act entry in a list. SetInfo fills it from ActData as a dungeon episode, and locked
 * entries show the Unknown object instead of the name. SetEvent turns it into an unlocked event
 * entry. OnClick uses the stored type, data and map name to decide what to open.
 */
using UnityEngine;
using System;
using UnityEngine.UI; 

public class ActBar : MonoBehaviour {

	public UILabel HeaderLabel;
	public GameObject ActName;
	public GameObject Unknown;

	private ActData _actData;
	private string MapName;
	private bool Unlocked;
	private enum ActType { Dungeon, Event }
	private ActType Type;

	public void SetInfo (ActData data, bool unlocked) {
		Type = ActType.Dungeon;
		_actData = data;
		HeaderLabel.text = Localization.Get("episode") + " " + data.Episode;
		// The map name comes from the episode number: episode 3 gives map_3, which OnClick
		// compares with the user's current map.
		MapName = "map_" + data.Episode;
		Unlocked = unlocked;
		if (Unlocked) {	
			Utils.Hide(Unknown);
			Utils.Show(ActName);
			ActName.GetComponent<UILabel>().text = data.Name;
		} else {
			Utils.Show(Unknown);
			Utils.Hide(ActName);
		}
	}

	public void SetEvent() {
		Type = ActType.Event;
		HeaderLabel.text = string.Empty;
		Utils.Hide(Unknown);
		Utils.Show(ActName);
		ActName.GetComponent<UILabel>().text = "Event";
		Unlocked = true;
	}

    void OnClick() {
		if (Unlocked) {
			var currentPage = Navigation.instance.Current;
			// On the menu page a click opens the story view and returns. On any other page it
			// falls through to the map switch below.
			if (currentPage != Navigation.GamePage.Menu) {
				
			} else {
				MenuPanel.instance.Show(MenuPanel.MenuState.STORY2);
				if (Type == ActType.Dungeon) {
					MenuPanel.instance.Story2Controller.Render(_actData);
				} else {
					MenuPanel.instance.Story2Controller.RenderEvent();
				}
				return;
			}
			SoundManager.SFX.Play(SoundManager.SFX.Menu);
			if (GameManager.instance.UserObj.CurrentMapName != MapName) {
				GameManager.instance.UserObj.CurrentMapName = MapName;
				Utils.RemoveAllChildren(QuestPanel.instance.mapController.SV.transform, true);
	            StartCoroutine(QuestPanel.instance.mapController.LoadMap(MapName));
				QuestPanel.instance.mapController.ForceLoad();
			}
			
			Utils.Hide(QuestPanel.instance.mapController.Chapter.gameObject);
		} else {
		}
    }
}
