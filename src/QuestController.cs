/*
 * Builds the quest list for one dungeon group and switches it between normal and hard mode. Render
 * loads the group background and the bar prefabs, then picks the mode. Hard mode is used only when
 * the group has hard data and the user has unlocked the group. It then adds one QuestBarGlobal per
 * unlocked dungeon and an empty bar at the end. The panel stays transparent until two frames
 * later, when it has been anchored and repositioned. ModeSelect re-runs Render with the stored
 * group data whenever the chosen mode changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class QuestController : MonoBehaviour
{
	public UIScrollView QuestScrollView;
	public UITable QuestTable;
	public UI2DSprite QuestBackground;
	public GameObject BgContainer;
	public UIWidget TopContainer;
	public UIButton BtnNormalMode;
	public UIButton BtnHardMode;
	
	// 暫存
	public GlobalEnum.QuestMode CurrentMode;
	private DungeonGroupData CurrentModeDungeonData;

	private string CurrentBG = null;

	private void Awake() {
		// The top and bottom anchors both target the same tagged container, so the top widget
		// follows that area.
		TopContainer.topAnchor.target = GameObject.FindGameObjectWithTag("ContainerExcludeMenuAndNavigate").transform;		
		TopContainer.bottomAnchor.target = GameObject.FindGameObjectWithTag("ContainerExcludeMenuAndNavigate").transform;
	}
	/// <summary>
	/// This overload uses the mode stored in GameManager.instance.QuestMode.
	/// </summary>
	public IEnumerator Render (DungeonGroupData data, Action cb) {
		yield return GameManager.instance.StartCoroutine(Render(data, GameManager.instance.QuestMode, cb));
	}
	
	public IEnumerator Render(DungeonGroupData data, GlobalEnum.QuestMode questMode, Action cb)
	{	
		CurrentModeDungeonData = data;
		yield return GameManager.instance.StartCoroutine(LoadBackground(data.Background));
		
		// Both prefab loads start before either is awaited, so they can run at the same time.
		ResourceRequest requestQuestBar = Resources.LoadAsync<GameObject>("Quest/QuestBarGlobal");
		ResourceRequest requestQuestBarEmpty = Resources.LoadAsync<GameObject>("Quest/EmptyQuestBar");
	
		yield return requestQuestBar;
		yield return requestQuestBarEmpty;
		
		var SvPanel = QuestScrollView.GetComponent<UIPanel>();

		// Only show hard mode button if there is hardmode data
		if (data.HardModeData.Count == 0)
		{			
			Utils.Hide(TopContainer.gameObject);
			questMode = GlobalEnum.QuestMode.NORMAL;
		}			
		else
		{
			Utils.Show(TopContainer.gameObject);

			var isHardLock = true;
			// When hard mode is locked, or there is no hard-mode user data, the requested mode
			// falls back to normal and the hard button is drawn locked.
			if (GameManager.instance.UserObj.Dungeon.HardMode != null) {
				if (GameManager.instance.UserObj.Dungeon.HardMode.GroupUnlocked.Contains(data.GroupID)) {
					isHardLock = false;
				} else {
					questMode = GlobalEnum.QuestMode.NORMAL;
				}
			} else {
				questMode = GlobalEnum.QuestMode.NORMAL;
			}

			LockButton(BtnHardMode, isHardLock);
		}
			
		QuestScrollView.ResetPosition();
		
		// The chosen mode is written back to GameManager, so the next call without a mode argument
		// reuses it.
		GameManager.instance.QuestMode = questMode;
		UpdateQuestMode(questMode);
		
		Utils.ClearTable(QuestTable);
        // The list is kept transparent until the next-frame callbacks have repositioned it.
        QuestScrollView.gameObject.GetComponent<UIPanel>().alpha = 0f;
		QuestTable.sorting = UITable.Sorting.None;
		
		List<string> ListDungeonData = new List<string>();

		Dictionary<string,JSONClass> CurrentModeData;
		string SpecialBg = string.Empty;
		
		switch(questMode)
		{
			case GlobalEnum.QuestMode.HARD:
				CurrentModeData = data.HardModeData;
				SpecialBg = "quest_select_bg_sp_top";
				break;
			case GlobalEnum.QuestMode.NORMAL:
			default:
				CurrentModeData = data.DungeonData;
				SpecialBg = string.Empty;
				break;
		}	
		
		foreach (string each in CurrentModeData.Keys)
		{			
			ListDungeonData.Add(each);
		}
		
		// Reversing the list puts the last dungeon key at the top of the table.
		ListDungeonData.Reverse();
		
		for(int i=0;i<ListDungeonData.Count;i++)
		{
			var DungeonID = ListDungeonData[i];
			// Dungeons that the user has not unlocked get no bar at all.
			if(GameManager.instance.UserObj.Dungeon.get().isUnlock(int.Parse(DungeonID)))
			{
				GameObject Current = GameObject.Instantiate(requestQuestBar.asset as GameObject) as GameObject;
				Current.transform.name = DungeonID;				
				QuestBarGlobal bar = Current.GetComponent<QuestBarGlobal>();
				bar.RenderByDungeonID(int.Parse(DungeonID),CurrentModeData[DungeonID]);
				
				QuestTable.AddChild(Current.transform);
				
				UnitData BossData = GameManager.instance.UnitData.get(CurrentModeData[DungeonID]["boss_ref_id"].AsInt);
				bar.SetBossImage(IconManager.instance.Get(BossData.CodeName,"unit"));
				bar.SetDropCheckImage();
				bar.SetSpecialBarBackground(SpecialBg);
			}
		}
		
		GameObject Empty = GameObject.Instantiate(requestQuestBarEmpty.asset as GameObject) as GameObject;
		QuestTable.AddChild(Empty.transform);
		// Anchoring waits one frame and repositioning waits a second frame. The callback is
		// invoked straight after these are scheduled, so it runs before the list is laid out.
		Utils.DoNextFrame(()=>{
			if(TopContainer.gameObject.activeSelf){
				SvPanel.topAnchor.target = TopContainer.transform;
				SvPanel.topAnchor.relative = 0f;
			}else{
				SvPanel.topAnchor.target = gameObject.transform;
				SvPanel.topAnchor.relative = 1f;
			}
			
			Utils.DoNextFrame(()=>{
				QuestScrollView.ResetPosition();
				QuestTable.Reposition();
				QuestScrollView.ResetPosition();
                QuestScrollView.gameObject.GetComponent<UIPanel>().alpha = 1f;
			});
		});
	    cb.Invoke();
    }
	
	public IEnumerator LoadBackground(string name)
	{
		// Asking again for the background already loaded does nothing. CurrentBG is updated only
		// after the download coroutine finishes.
		if(name == CurrentBG)
		{
			yield break;
		}
		yield return GameManager.instance.StartCoroutine(QuestBackground.GetComponent<ImageHelper>().DownloadAndCache("background/"+name+".unity3d", "blur_quest"));
		
		CurrentBG = name;
		
		UI2DSprite sprite = QuestBackground.GetComponent<UI2DSprite>();
		sprite.SetAnchor(BgContainer, -138, 0, 138, 100);
		sprite.width = 917;
		sprite.height = 960;
		
	}
	
	public void UpdateQuestMode(GlobalEnum.QuestMode questMode)
	{
		CurrentMode = questMode;
		UpdateQuestMode();
	}
	
	public void UpdateQuestMode()
	{
		// The button for the mode now in use is disabled, so only the other mode can be clicked.
		switch(CurrentMode) {
			case GlobalEnum.QuestMode.HARD:
				BtnHardMode.isEnabled = false;
				BtnNormalMode.isEnabled = true;
				break;
			case GlobalEnum.QuestMode.NORMAL:	
			default:
				BtnHardMode.isEnabled = true;
				BtnNormalMode.isEnabled = false;
				break;
		}
	}

	private void LockButton (UIButton button, bool isLock) {
		var vParent = button.transform;
		// Locking moves the label right to make room for the lock icon and turns off the collider
		// and the button component. Unlocking reverses this and also sets isEnabled.
		if (isLock) {
			vParent.FindChild("Label").GetComponent<UILabel>().leftAnchor.absolute = 45;
			Utils.Show (vParent.FindChild("LockButton").gameObject);
			vParent.GetComponent<BoxCollider>().enabled = false;
			button.enabled = false;
		} else {
			vParent.FindChild("Label").GetComponent<UILabel>().leftAnchor.absolute = 7;
			Utils.Hide (vParent.FindChild("LockButton").gameObject);
			button.isEnabled = true;
			button.enabled = true;
			vParent.GetComponent<BoxCollider>().enabled = true;
		}
	}
	
	public void ModeSelect (GameObject obj)
	{
		// The mode is parsed from the object's name after Btn is removed, so the buttons must be
		// named Btn followed by a mode name.
		var Mode = GlobalEnum.QuestModeExtensions.Parse(obj.name.Replace("Btn", string.Empty));
		if(Mode != CurrentMode) {
			// The list is rebuilt from the group data stored by the last Render, with a callback
			// that does nothing.
			StartCoroutine (Render (CurrentModeDungeonData, Mode, () => { }));
		}
	}
}
