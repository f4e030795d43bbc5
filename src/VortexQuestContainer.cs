/*
 * Fills one NGUI table with quest bars for four kinds of list: an event group, unit duels, a
 * damage contest and a special event. Each public Show method reveals the container and asks
 * PageController to slide to it from vortexContainer. The completion step sets the scroll anchor
 * and padding, then starts a coroutine. The coroutine updates VortexPanel.currentState and the
 * navigation bar, loads the bar prefabs, clears and refills QuestTable, and repositions it a frame
 * later. CurrentGroupID and CurrentKey record which event list is built, so Show(ID) can skip
 * rebuilding.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class VortexQuestContainer : MonoBehaviour
{
	public UIScrollView QuestScrollView;
	public UITable QuestTable;
	public SpecialEventController SpecialEvent;
	public DamageContestController DamageContest;
	[HideInInspector]
	public int CurrentGroupID = 0;
	[HideInInspector]
	public string CurrentKey;
	
	public void Show(int ID)
	{
		Utils.Hide(SpecialEvent.gameObject);
		Utils.Hide(DamageContest.gameObject);
		Utils.Show(gameObject);
		// Clears any background left by the contest or special views, which load one through
		// ImageHelper.
		transform.FindChild("Background").GetComponent<UI2DSprite>().sprite2D = null;

		PageController.instance.AnimateSubPageForword(
			VortexPanel.instance.vortexContainer.gameObject, 
			gameObject,
			() => { AnimateEventVortexCompleted(ID); },
			LoadingPanel.instance.Hide);
	}

	void AnimateEventVortexCompleted(int ID)
	{
		QuestScrollView.GetComponent<UIPanel>().topAnchor.Set(1f, 0f);
		// Horizontal padding is half the table width; for example, a width of 800 gives an x
		// padding of 400.
		QuestTable.padding.x = QuestTable.GetComponent<UIWidget>().width / 2;
		StartCoroutine(animateEventVortexCompleted(ID));
	}

	IEnumerator animateEventVortexCompleted(int ID) {
		VortexPanel.instance.currentState = VortexPanel.VortexState.VortexQuest;
		Navigation.instance.GoTo();
		Navigation.instance.Show();
		Navigation.instance.setLabel();

		// Rebuilds only when the group or event key changed. Otherwise the existing bars stay, and
		// only the state and navigation above are refreshed.
		if (CurrentGroupID != ID || CurrentKey != GameManager.instance.lastEventKey) {
			// Both loads start before either is awaited, so they run side by side.
			ResourceRequest requestVortexQuestItem = Resources.LoadAsync<GameObject>("Quest/QuestBarGlobal");
			ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
			yield return requestVortexQuestItem;
			yield return requestEmptyQuestBar;

			Utils.ClearTable(QuestTable);

			CurrentGroupID = ID;
			CurrentKey = GameManager.instance.lastEventKey;

			EventGroupData eventGroupData = GameManager.instance.EventGroupData.get(ID);
			List<string> ListEventGroupData = new List<string>();
			// Bar ids are collected in the key's enumeration order, then reversed so the last one
			// appears at the top.
			foreach (string EventBarID in eventGroupData.Data[GameManager.instance.lastEventKey].Keys) ListEventGroupData.Add(EventBarID);
			ListEventGroupData.Reverse();
			foreach (string eventBarID in ListEventGroupData) {
				// Only unlocked bars get a row; locked ids are skipped.
				if (GameManager.instance.UserObj.Event.Unlock.Contain(eventBarID)) {
					GameObject Item = Instantiate(requestVortexQuestItem.asset as GameObject) as GameObject;
					QuestTable.AddChild(Item.transform);
					QuestBarGlobal vortexQuestItem = Item.GetComponent<QuestBarGlobal>();
					// int.Parse throws on a non-numeric bar id, which ends the coroutine with the
					// table only partly built.
					vortexQuestItem.RenderByEventID(int.Parse(eventBarID), eventGroupData.Data[GameManager.instance.lastEventKey][eventBarID]);
					vortexQuestItem.SetAPColor(eventGroupData.Data[GameManager.instance.lastEventKey][eventBarID].AP);
					vortexQuestItem.SetBossImage(IconManager.instance.Get(
						GameManager.instance.UnitData.get(eventGroupData.Data[GameManager.instance.lastEventKey][eventBarID].BossRefID).CodeName, 
						"unit"));
				}
			}

			// A blank bar is always appended after the real ones, even when no bar is unlocked.
			GameObject Empty = Instantiate(requestEmptyQuestBar.asset as GameObject) as GameObject;
			QuestTable.AddChild(Empty.transform);

			// Reposition and the scroll reset run one frame later, after all the instantiated bars
			// have been added.
			Utils.DoNextFrame(() => {
				QuestTable.Reposition();
				QuestScrollView.ResetPosition();
			});
		}
	}

	/// <summary>
	/// Partner list for the bar last entered. The id comes from the PlayerPrefs key event_enter_id,
	/// which VortexQuestItem.OnClick writes.
	/// </summary>
	public DungeonData.NPCPartner[] NPC {
		get {
			return GameManager.instance.EventGroupData.getNPC(CurrentGroupID, CurrentKey, PlayerPrefs.GetString("event_enter_id"));
		}
	}

	public void ShowUnitQuest(JSONClass UnitDuel)
	{
		// -1 marks that the event list is no longer in the table, so a later Show(ID) rebuilds it.
		CurrentGroupID = -1 ;
		Utils.Hide(SpecialEvent.gameObject);
		Utils.Hide(DamageContest.gameObject);
		Utils.Show(gameObject);
		transform.FindChild("Background").GetComponent<UI2DSprite>().sprite2D = null;

		PageController.instance.AnimateSubPageForword(
			VortexPanel.instance.vortexContainer.gameObject, 
			gameObject,
			() => { AnimateUnitQuestComplete(UnitDuel); },
			() => { if (UnitAndCharacterInfoPanel.instance) { GameManager.instance.HideAllMainPanel("vortex"); MenuBarController.instance.Hide(); } });
	}

	void AnimateUnitQuestComplete(JSONClass UnitDuel)
	{
		QuestScrollView.GetComponent<UIPanel>().topAnchor.Set(1f, 0f);
		QuestTable.padding.x = QuestTable.GetComponent<UIWidget>().width / 2;
		StartCoroutine(animateUnitQuestComplete(UnitDuel));
	}

	IEnumerator animateUnitQuestComplete(JSONClass UnitDuel) {
		VortexPanel.instance.currentState = VortexPanel.VortexState.VortexQuest;
		Navigation.instance.GoTo();
		Navigation.instance.Show();
		Navigation.instance.setLabel();
		ResourceRequest requestUnitQuestBar = Resources.LoadAsync<GameObject>("Quest/QuestBarGlobal");
		ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
		yield return requestUnitQuestBar;
		yield return requestEmptyQuestBar;

		Utils.ClearTable(QuestTable);

		// Creates one bar per key of UnitDuel. The key is also the unit id for the boss icon, and
		// its value is read as a bool.
		foreach (string ID in UnitDuel.Keys) {
			GameObject Bar = Instantiate(requestUnitQuestBar.asset as GameObject) as GameObject;
			QuestTable.AddChild(Bar.transform);
			QuestBarGlobal unitQuestBar = Bar.GetComponent<QuestBarGlobal>();
			unitQuestBar.RenderByUnitID(ID, UnitDuel[ID].AsBool);
			unitQuestBar.SetBossImage(IconManager.instance.Get(GameManager.instance.UnitData.get(ID).CodeName, "unit"));
		}

		GameObject Empty = Instantiate(requestEmptyQuestBar.asset as GameObject) as GameObject;
		QuestTable.AddChild(Empty.transform);

		Utils.DoNextFrame(() => {
			QuestTable.Reposition();
			QuestScrollView.ResetPosition();
		});
	}

	public void ShowDamageContest(JSONNode data) { ShowDamageContest(data, false); }
	/// <summary>
	/// Reverse selects the backward slide; VortexPanel.NavBackButton passes true when returning
	/// from a contest detail, reward or ranking view.
	/// </summary>
	public void ShowDamageContest(JSONNode data, bool Reverse) {
		CurrentGroupID = -1;
		Utils.Show(DamageContest.gameObject);
		Utils.Show(gameObject);
		if (Reverse) {
			PageController.instance.AnimateSubPageBackword(
				VortexPanel.instance.vortexContainer.gameObject, 
				gameObject,
				() => { AnimateDamageContestComplete(data); },
				LoadingPanel.instance.Hide);
		} else {
			PageController.instance.AnimateSubPageForword(
				VortexPanel.instance.vortexContainer.gameObject, 
				gameObject,
				() => { AnimateDamageContestComplete(data); },
				LoadingPanel.instance.Hide);
		}
	}

	public void ShowSpecialEvent(JSONNode data) { ShowSpecialEvent(data, false); }
	public void ShowSpecialEvent(JSONNode data, bool Reverse) {
		CurrentGroupID = -1;
		Utils.Show(SpecialEvent.gameObject);
		Utils.Show(gameObject);
		if (Reverse) {
			PageController.instance.AnimateSubPageBackword(
				VortexPanel.instance.vortexContainer.gameObject, 
				gameObject,
				() => { AnimateSpecialEventComplete(data); },
				LoadingPanel.instance.Hide);
		} else {
			PageController.instance.AnimateSubPageForword(
				VortexPanel.instance.vortexContainer.gameObject, 
				gameObject,
				() => { AnimateSpecialEventComplete(data); },
				LoadingPanel.instance.Hide);
		}
	}

	void AnimateDamageContestComplete(JSONNode data)
	{
		// The contest and special lists use this top anchor, while the event and unit lists use 1.
		QuestScrollView.GetComponent<UIPanel>().topAnchor.Set(0.906791f, 0f);
		QuestTable.padding.x = QuestTable.GetComponent<UIWidget>().width / 2;
		StartCoroutine(animateDamageContestComplete(data));
	}

	IEnumerator animateDamageContestComplete(JSONNode data)
	{
		// DamageContestHome and VortexQuest both lead NavBackButton back to the vortex list.
		VortexPanel.instance.currentState = VortexPanel.VortexState.DamageContestHome;
		Navigation.instance.GoTo();
		Navigation.instance.Show();
		Navigation.instance.setLabel(data["name"].AsString);
		// Each call adds a new ImageHelper to Background, which loads the bundle
		// background/<bg>.unity3d under the name blur_quest.
		ImageHelper imageHelper = transform.FindChild("Background").gameObject.AddComponent<ImageHelper>();
		imageHelper.MakePixelPerfect = false;
		imageHelper.Load("background/"+data["bg"].AsString+".unity3d", "blur_quest");
		ResourceRequest requestVortexQuestItemPrototype = Resources.LoadAsync<GameObject>("Quest/QuestBarGlobal");
		ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
		yield return requestVortexQuestItemPrototype;
		yield return requestEmptyQuestBar;

		DamageContest.RenderHome(data);
		Utils.ClearTable(QuestTable);

		// Comma-separated ids. Empty entries are dropped, so an empty string gives no ids.
		List<string> Unlock = new List<string>(data["user_data"]["dungeon"]["unlock"].AsString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		// Complete keeps empty entries, but Unlock never contains one, so they never match a row.
		List<string> Complete = new List<string>(data["user_data"]["dungeon"]["complete"].AsString.Split(','));
		// Sorting strings and then reversing gives descending text order, not numeric order:
		// 3,12,7 sorts to 12,3,7 and is shown as 7,3,12.
		Unlock.Sort();
		Unlock.Reverse();
		Unlock.ForEach(x => {
			GameObject Item = Instantiate(requestVortexQuestItemPrototype.asset as GameObject) as GameObject;
			// The bar parses its id back from this name, so the name must be set before
			// RenderDamageContest runs.
			Item.name = x;
			QuestBarGlobal itemData = Item.GetComponent<QuestBarGlobal>();
			itemData.RenderDamageContest(data["dungeon"]["data"][x], Complete.Contains(x));
			// The player's score node for this dungeon, looked up by the same id.
			itemData.SetDamageContestScore(data["user_data"]["dungeon"]["data"][x]);
			QuestTable.AddChild(Item.transform);
		});

		GameObject Empty = Instantiate(requestEmptyQuestBar.asset as GameObject) as GameObject;
		QuestTable.AddChild(Empty.transform);

		Utils.DoNextFrame(() => {
			QuestTable.Reposition();
			QuestScrollView.ResetPosition();
		});
	}



	void AnimateSpecialEventComplete(JSONNode data)
	{
		QuestScrollView.GetComponent<UIPanel>().topAnchor.Set(0.906791f, 0f);
		QuestTable.padding.x = QuestTable.GetComponent<UIWidget>().width / 2;
		StartCoroutine(animateSpecialEventComplete(data));
	}

	IEnumerator animateSpecialEventComplete(JSONNode data)
	{
		VortexPanel.instance.currentState = VortexPanel.VortexState.VortexQuest;
		Navigation.instance.GoTo();
		Navigation.instance.Show();
		Navigation.instance.setLabel(data["name"].AsString);
		ImageHelper imageHelper = transform.FindChild("Background").gameObject.AddComponent<ImageHelper>();
		imageHelper.MakePixelPerfect = false;
		imageHelper.Load("background/"+data["bg"].AsString+".unity3d", "blur_quest");
		ResourceRequest requestVortexQuestItemPrototype = Resources.LoadAsync<GameObject>("Quest/QuestBarGlobal");
		ResourceRequest requestEmptyQuestBar = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
		yield return requestVortexQuestItemPrototype;
		yield return requestEmptyQuestBar;

		SpecialEvent.RenderHome(data);
		Utils.ClearTable(QuestTable);

		// Same unlock and complete handling as the damage contest, but read directly under
		// user_data and with no score line per bar.
		List<string> Unlock = new List<string>(data["user_data"]["unlock"].AsString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		List<string> Complete = new List<string>(data["user_data"]["complete"].AsString.Split(','));
		Unlock.Sort();
		Unlock.Reverse();
		Unlock.ForEach(x => {
			GameObject eventItem = Instantiate(requestVortexQuestItemPrototype.asset as GameObject) as GameObject;
			eventItem.name = x;
			QuestBarGlobal vortexQuestItem = eventItem.GetComponent<QuestBarGlobal>();
			vortexQuestItem.RenderEventSP(data["dungeon"]["data"][x], Complete.Contains(x));
			QuestTable.AddChild(eventItem.transform);
		});

		GameObject Empty = Instantiate(requestEmptyQuestBar.asset as GameObject) as GameObject;
		QuestTable.AddChild(Empty.transform);

		Utils.DoNextFrame(() => {
			QuestTable.Reposition();
			QuestScrollView.ResetPosition();
		});
	}
}
