/*
 * Shows a single beginner mission. Init picks the title, buttons and cursor hints from the
 * mission's completion flag and from a PlayerPrefs flag keyed by its codename. It also sets the
 * localized description and fills the reward grid once icons are ready. GoNow maps the stored
 * codename to a cursor on the home panel or menu bar, loading the home panel first when it is
 * absent. GetReward claims the reward through a server request. The static instance is set in
 * Awake and cleared in OnDestroy, and the shown exit paths all destroy the panel.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BeginnerMissionPanel : MonoBehaviour {
	public static BeginnerMissionPanel instance;
	public UISprite TitleSprite;
	public UILabel DescriptionLabel;
	public UIGrid RewardGrid;
	public GameObject ItemIcon;
	public GameObject CloseButton, GoNowButton, GetRewardButton;
	public JSONClass Data;

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Must run before GoNow, which reads the Data assigned at the end here. A completed mission
	/// gets only the reward button; an unfinished one gets the close and go buttons, with the "new"
	/// title only on its first showing.
	/// </summary>
	public void Init (JSONClass data) {
		// 조건 완료 판단.
		if (data ["complete"].AsBool) {
			TitleSprite.spriteName = "mission_beginner_label_complete";
			TitleSprite.MakePixelPerfect ();
			Utils.Show (GetRewardButton);

			if (data ["codename"].AsString == "mission_beginner_1") {
				Utils.Show (GetRewardButton.transform.FindChild("Cursor").gameObject);
			}
		} else if (PlayerPrefs.GetInt(data["codename"].AsString, 0) == 0) { // NEW! 판단.
			TitleSprite.spriteName = "mission_beginner_label_new";
			TitleSprite.MakePixelPerfect ();
			Utils.Show( new GameObject[]{ CloseButton, GoNowButton});
			PlayerPrefs.SetInt(data["codename"].AsString, 1);

			// 첫메세지 보여줄 때 커서 표시
			switch(data["codename"].AsString) { 
			// Cursor hints appear only on the first showing, and only for missions 1 to 5.
			case "mission_beginner_1":
			case "mission_beginner_2":
			case "mission_beginner_3":
			case "mission_beginner_4":
			case "mission_beginner_5":
				Utils.Show (GoNowButton.transform.FindChild("Cursor").gameObject);
				break;
			}
		} else { // NEW! 보여줬던 판단.
			Utils.Hide (TitleSprite.gameObject);
			Utils.Show(new GameObject[]{ CloseButton, GoNowButton });
		}

		DescriptionLabel.text = Localization.Get (data ["codename"].AsString);
		StartCoroutine (RenderRewardIcon (data));

		Data = data;
	}

	/// <summary>
	/// Polls once per frame until IconManager reports ready, because every icon lookup below goes
	/// through it.
	/// </summary>
	IEnumerator RenderRewardIcon (JSONNode data) {
		while(!IconManager.instance.Ready) {
			yield return null;
		}

		foreach (JSONClass reward in data ["reward"].AsArray) {
			Transform itemIcon = (Instantiate (ItemIcon) as GameObject).transform;
			RewardGrid.AddChild (itemIcon);

			// Unit and item rewards turn their id into a codename through the data tables; any
			// other type uses its type string as the icon key.
			switch (reward ["type"].AsString) {
			case "unit":
				itemIcon.FindChild ("Image2DSprite").GetComponent<UI2DSprite> ().sprite2D = IconManager.instance.Get
				(GameManager.instance.UnitData.get (reward["id"].AsInt).CodeName, reward["type"].AsString);
				break;
			case "item":
				itemIcon.FindChild ("Image2DSprite").GetComponent<UI2DSprite> ().sprite2D = IconManager.instance.Get
				(GameManager.instance.ItemData.get (reward["id"].AsInt).Codename, reward["type"].AsString);
				break;
			default:
				itemIcon.FindChild ("Image2DSprite").GetComponent<UI2DSprite> ().sprite2D = IconManager.instance.Get(reward["type"].AsString);
				break;
			}
		}
		// Repositions the grid one frame after the last icon was added.
		yield return null;
		RewardGrid.Reposition ();
	}

	public void GoNow () {
		switch(Data["codename"].AsString) { 
		case "mission_beginner_1":
		case "mission_beginner_2":
		case "mission_beginner_3":
		case "mission_beginner_6":
		case "mission_beginner_9":
			// If the quest page is already open, the panel simply closes and no cursor is shown.
			if (Navigation.instance.Current == Navigation.GamePage.Quest) {
				Hide ();
				return;
			} 

			if (HomePanel.instance) {
				Utils.Show(HomePanel.instance.QuestCursor);
			} else {
				HeaderFooterPanel.instance.Show ();
				// Queued before LoadHomePanel so that it runs after the load, when
				// HomePanel.instance exists.
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(HomePanel.instance.QuestCursor);
				});
				GameManager.instance.LoadHomePanel ();
			}
			break;
		// This branch and the later menu-bar and vortex branches load home without first calling
		// HeaderFooterPanel.instance.Show.
		case "mission_beginner_4":
			if (! HomePanel.instance) {
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(MenuBarController.instance.TownCursor);
				});
				GameManager.instance.LoadHomePanel ();
			} else {
				Utils.Show(MenuBarController.instance.TownCursor);
			}
			break;
		case "mission_beginner_5":
		case "mission_beginner_8":
			if (HomePanel.instance) {
				Utils.Show(HomePanel.instance.CharacterCursor);
			} else {
				HeaderFooterPanel.instance.Show ();
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(HomePanel.instance.CharacterCursor);
				});
				GameManager.instance.LoadHomePanel ();
			}
			break;
		case "mission_beginner_7":
		case "mission_beginner_11":
			if (! HomePanel.instance) {
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(MenuBarController.instance.UnitCursor);
				});
				GameManager.instance.LoadHomePanel ();
			} else {
				Utils.Show(MenuBarController.instance.UnitCursor);
			}
			break;
		case "mission_beginner_10":
			if (! HomePanel.instance) {
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(MenuBarController.instance.SummonCursor);
				});
				GameManager.instance.LoadHomePanel ();
			} else {
				Utils.Show(MenuBarController.instance.SummonCursor);
			}
			break;
		case "mission_beginner_12":
		case "mission_beginner_13":
			if (HomePanel.instance) {
				Utils.Show(HomePanel.instance.VortexCursor);
			} else {
				GameManager.instance.AfterLoadHome.Add (delegate () {
					Utils.Show(HomePanel.instance.VortexCursor);
				});
				GameManager.instance.LoadHomePanel ();
			}
			break;
		// An unknown codename is only logged; the panel still closes below.
		default:
			Debug.LogError("Cannot find Beginner Mission codename: " + Data["codename"].AsString);
			break;
		}

		Hide ();
	}

	public void GetReward() {
		LoadingPanel.instance.ShowSmall ();
		// The mission key sent is the first key of the user's "beginner" mission object, not
		// Data's codename, and the callback ignores the response body.
		RequestHelper.sendRequest (ConfigUrl.GetMissionReward ("beginner", GameManager.instance.UserObj.Mission ["beginner"].AsObject.FirstKey), delegate(JSONNode obj) {
			if(HomePanel.instance) {
				HomePanel.instance.UpdateMission();
			}

			Hide ();
			LoadingPanel.instance.Hide ();
		});
	}

	public void Hide(){
		Destroy (gameObject);
	}

	/// <summary>
	/// Keeps the static reference from outliving the panel after any close path.
	/// </summary>
	void OnDestroy() {
		instance = null;
	}
}
