/*
 * Drives a scrolling strip of team cards and two reserve slots, using the user's team data held on
 * GameManager. Refresh restarts the RenderAll coroutine. On its first pass RenderAll builds one
 * card per team that has units, records each team number's child index in KeyMapper and centers on
 * the team to show; later passes only re-center. Centering events from UICenterOnChild set the
 * active team and repaint the labels and reserves, but only while Rendered is true. Position
 * changes edit the Team data first through SwapTeamData, then redraw only the slots involved.
 * Slots 0–4 are the card row and 5–6 the reserves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TeamController : MonoBehaviour
{
	public GameObject Container;
	public UILabel LabelTeam;
	public UILabel LabelCost;
	public UILabel LabelLeaderSkill;
	public UIButton ButtonLeft;
	public UIButton ButtonRight;
	public UIScrollView TeamScrollView;
	public UIScrollView LeaderSkillSV;
	public UIGrid TeamGrid;
	/// <summary>
	/// Two reserve widgets. Reserves[i] shows team slot i + 5, so slot 6 is Reserves[1].
	/// </summary>
	public UnitReserve[] Reserves;
	public GameObject ButtonChangePOS;
	public GameObject ButtonDone;
	[HideInInspector]
	public Dictionary<string, GameObject> Teams = new Dictionary<string, GameObject>();
	[HideInInspector]
	public Dictionary<string, Sprite> aUnitThumbnail = new Dictionary<string, Sprite>();
	[HideInInspector]
	public Dictionary<string, Sprite> aJobThumbnail = new Dictionary<string, Sprite>();
	[HideInInspector]
	public bool CanChange;
	[HideInInspector]
	public bool Rendered;
	private GameObject TeamSelect;
	/// <summary>
	/// Chooses between the full build and the re-center path in RenderAll. It is cleared at the end
	/// of the first pass.
	/// </summary>
	private bool isFirstTime = true;
	/// <summary>
	/// Kept so Refresh can stop a render still in progress before starting a new one.
	/// </summary>
	private Coroutine RenderCoroutine;
	private GameObject TeamPrototype;
	/// <summary>
	/// Team number to child index in TeamGrid. For teams "1", "3" and "4" it holds {1:0, 3:1, 4:2}.
	/// </summary>
	private Dictionary<int, int> KeyMapper = new Dictionary<int, int>();
	
	void Awake()
	{
		Rendered = false;
		// The grid's centering component becomes the scroll view's centering and gets the
		// selection callbacks. The grid's y offset is then scaled by GameManager's grid scale.
		UICenterOnChild EventHandle = TeamGrid.GetComponent<UICenterOnChild>();
		TeamScrollView.centerOnChild = EventHandle;
		EventHandle.onCenter = TeamSelected;
		EventHandle.onFinished = TeamSelectedOnFinish;
		TeamScrollView.onDragStarted = TeamDragStarted;
		TeamGrid.transform.localPosition = new Vector3(TeamGrid.transform.localPosition.x, 
		                                               TeamGrid.transform.localPosition.y * GameManager.instance.getGridScaleY,
		                                               TeamGrid.transform.localPosition.z);
	}
	
	/// <summary>
	/// Undoes what ButtonChangePosition turns off. The position button returns, Done is hidden, and
	/// scrolling and both arrows are enabled again.
	/// </summary>
	public void Show()
	{
		Utils.Show(Container);
		Utils.Show(ButtonChangePOS);
		Utils.Hide(ButtonDone);
		Paint();
		RenderReserve();
		TeamScrollView.enabled = true;
		ButtonLeft.isEnabled = true;
		ButtonRight.isEnabled = true;
		CanChange = true;
	}

	/// <summary>
	/// A team number missing from KeyMapper makes the Dictionary indexer throw
	/// KeyNotFoundException.
	/// </summary>
	public void CenterOn(int TeamID){
		TeamScrollView.centerOnChild.CenterOn(
			TeamGrid.transform.GetChild(KeyMapper[TeamID])
		);

	}
	
	public void Hide()
	{
		Utils.Hide(Container);
	}

	public void Paint()
	{
		LabelTeam.text = Localization.Get("team") + " " + GameManager.instance.UserObj.ActiveTeamID.ToString();
		LabelCost.text = Localization.Get("cost_bp") + " " + GameManager.instance.UserObj.OUnit.CurrentTeam.LabelCost;
		LabelCost.text += "/" + GameManager.instance.UserObj.LabelMaxCost;
		LabelLeaderSkill.text = GameManager.instance.UserObj.OUnit.CurrentTeam.LeaderSkill;
		// The cost label turns red only when the team's cost is strictly above MaxCost. A cost of
		// 30 against a maximum of 30 stays black.
		if(GameManager.instance.UserObj.OUnit.CostOfTeam(GameManager.instance.UserObj.ActiveTeamID)
		   > GameManager.instance.UserObj.MaxCost)
		{
			LabelCost.color = Color.red;
		}
		else
		{
			LabelCost.color = Color.black;
		}

		LeaderSkillSV.ResetPosition();
	}

	public void Refresh() {
		Refresh(()=>{});
	}

	/// <summary>
	/// Stopping the earlier coroutine means only one RenderAll runs at a time. The stopped run's
	/// callback never fires.
	/// </summary>
	public void Refresh(System.Action cb)
	{
		Utils.Show(Container);

		if (RenderCoroutine != null) {
			StopCoroutine (RenderCoroutine);
		}

		RenderCoroutine = StartCoroutine(RenderAll(cb));
	}
	
	private IEnumerator RenderAll(System.Action cb)
	{
		ImageHelper iHelper = new ImageHelper();


	// The prefab is loaded asynchronously once and kept. The loop polls it once per frame.
	if(TeamPrototype == null){

		ResourceRequest rr = Resources.LoadAsync("Prefab/TeamPrototype", typeof(GameObject));

		while(!rr.isDone){
			yield return null;
		}

		TeamPrototype = (GameObject)rr.asset;
	}

		JobData job = GameManager.instance.UserObj.Character.CurrentJob;
		
		// It can't use GameManager.instance.Image directly because some codename of 3 class job is "_start class"
		if(!aJobThumbnail.ContainsKey(GameManager.instance.UserObj.Character.CodeName))
		{
			// Waits for this download before going on, so the job thumbnail is cached before any
			// card is built.
			yield return StartCoroutine(iHelper.DownloadAndCache("character/" + GameManager.instance.UserObj.Character.CodeName + ".unity3d",
			                                                     new List<string>{ "thumbnail" }, TeamPrototype.transform.FindChild("Character/UnitIcon").gameObject,
			                                                     
			                                                     delegate(Dictionary<string, Sprite> Sprites)
			                                                     {
				LoadJobThumbnailCompleted(Sprites);
			}
			));
		}
		
		OUnit OUnitInfo = GameManager.instance.UserObj.OUnit;

		if(isFirstTime)
		{	
			// Despite the name, this keeps the teams' enumeration order and does no sorting. The
			// child index of each team follows that order.
			Dictionary<string, Team> sortedTeam = new Dictionary<string, Team>();
			// Teams without any unit are dropped afterwards. The removal loop walks a copied key
			// list, because removing from a Dictionary while enumerating it throws.
			foreach(string TeamID in GameManager.instance.UserObj.OUnit.Teams.Keys)
			{
				sortedTeam.Add(TeamID, GameManager.instance.UserObj.OUnit.Teams[TeamID]);
			}
			
			List<string> tempKeys = new List<string>();
			foreach(var ID in sortedTeam.Keys)
			{
				tempKeys.Add(ID);
			} 
			
			foreach(string teamID in tempKeys)
			{
				Team team = sortedTeam[teamID];
				
				if(!team.AnyUnit())
				{
					sortedTeam.Remove(teamID);
				}
			}
			
			// TeamNumber counts only teams that have units.
			GameManager.instance.TeamNumber = sortedTeam.Count;
			
			//Creating
			string TeamID2 = null;
			Team TeamInfo2 = null;
			int Count = 0;
			int NumberDisplay = -1;	
			// Team ids are in use when the active team id names a team.
			if(GameManager.instance.PreviousPage == Navigation.GamePage.Quest &&
			   GameManager.instance.UserObj.OUnit.Teams.ContainsKey(GameManager.instance.UserObj.ActiveTeamID.ToString()) &&
			   NavigationHelper.GetCurrentPageState(Navigation.GamePage.Unit) == UnitPanel.UnitStage.TEAM_MANAGE_QUEST){
				NumberDisplay = QuestPanel.LoadedTeamIndex;
			} else {
				NumberDisplay = GameManager.instance.UserObj.ActiveTeamID;
			}

			// With a single team its child index is 0. KeyMapper stores that under NumberDisplay,
			// whatever the team's own key is.
			if(sortedTeam.Keys.Count == 1)
			{
				foreach(var item in sortedTeam)
				{
					TeamID2 = item.Key;
					TeamInfo2 = item.Value;
				}
				KeyMapper.Add(NumberDisplay, 0);
			}
			else
			{
				List<string> tempList = new List<string>();
				foreach(var item in sortedTeam)
				{
					tempList.Add(item.Key);
				}
				// Every team key must parse as an integer, or the build throws. Count gives each
				// team its position in sortedTeam's order.
				foreach(string item in tempList)
				{
					int teamNumber = 0;
					if(int.TryParse(item, out teamNumber)) {
						KeyMapper.Add(teamNumber, Count);
					} else {
						throw new UnityException("Convert to team number failed. key:" + item);
					}

					Count++;
				}
				// The displayed team is found by its number through KeyMapper, so a number that no
				// listed team has throws.
				TeamID2 = tempList[KeyMapper[NumberDisplay]];
				TeamInfo2 = sortedTeam[TeamID2];
			}
			GameObject obj;
			// This first object is the shown team's, the only one given scroll hookup here. The loops
			// below add the other teams and put it in its place among them.
			obj = Instantiate(TeamPrototype, Vector3.zero, Quaternion.identity) as GameObject;
			Utils.AddChild(TeamGrid.gameObject, obj);
			// Every card is scaled to 90% on x and y.
			obj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			obj.name = TeamID2;
			obj.GetComponent<TeamInfo>().TeamID = TeamInfo2.TeamID;
			
			// Starts a thumbnail download for each filled slot among the five row slots.
			for(int i = 0; i < 5; i++)
			{
				if(TeamInfo2.TeamUnitStorageID[i].HasValue)
				{
					ImageHelper iHelper2 = obj.transform.GetChild(i).gameObject.GetComponent<ImageHelper>();
					string codeName = OUnitInfo.Unit(TeamInfo2.TeamUnitStorageID[i].Value).Data.CodeName;
					
					// These downloads are not waited on. Each callback caches under the code name
					// read when its download started.
					StartCoroutine(iHelper2.DownloadAndCache("unit/" + codeName + ".unity3d",
					                          new List<string>{ "thumbnail" }, obj.transform.GetChild(i).gameObject,
					                          
					                          delegate(Dictionary<string, Sprite> Sprites)
					                          {
						LoadUnitThumbnailCompleted(Sprites, codeName);
					}));
				}
			}
			
			// Render Character
			ImageHelper ih2 = obj.transform.GetChild(TeamInfo2.CharacterPosition).gameObject.GetComponent<ImageHelper>();
			
			// The character slot is shown, and the character's thumbnail is downloaded into it.
			Utils.Show(ih2.gameObject);
			
			StartCoroutine(ih2.DownloadAndCache("character/" + GameManager.instance.UserObj.Character.CodeName + ".unity3d",
			                     new List<string>{ "thumbnail" }, obj.transform.GetChild(TeamInfo2.CharacterPosition).gameObject,
			                     
			                     delegate(Dictionary<string, Sprite> Sprites)
			                     {
				LoadUnitThumbnailCompleted(Sprites, GameManager.instance.UserObj.Character.CodeName);
			}));
			
			obj.GetComponent<TeamInfo>().SetInfo(TeamInfo2);
			
			SetTeamScrollView(obj);
			
			Teams.Add(TeamID2, obj);
			// It can't use GameManager.UserObj.Character.element directly
			obj.transform.GetChild(GameManager.instance.UserObj.OUnit.CurrentTeam.CharacterPosition).GetComponentInChildren<UnitIcon>().setElement(GameManager.instance.UserObj.Character.element);
			
			// With TutorialStep at 0, centering is off while the other cards are added. After that
			// only slot 0 of obj is rendered, which is the last card made (or the shown card if
			// none were added), and the strip centers on child 0.
			if(PlayerPrefs.GetInt("TutorialStep", 0) == 0) {
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = false;
				// Example: with teams 1, 2, 3 and team 2 shown, card 2 already exists. The loop
				// adds 1, moves 2 to the end and adds 3, giving the order 1, 2, 3 to match
				// KeyMapper.
				foreach(var item in sortedTeam)
				{
					// The shown team, built first, takes its place in the order.
					if (Teams.ContainsKey(item.Key)) {
						Teams[item.Key].transform.SetAsLastSibling();
						continue;
					}
					TeamID2 = item.Key;
					TeamInfo2 = item.Value;
					obj = Instantiate(TeamPrototype, Vector3.zero, Quaternion.identity) as GameObject;
					Utils.AddChild(TeamGrid.gameObject, obj);
					obj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
					obj.name = TeamID2;
					obj.GetComponent<TeamInfo>().SetInfo(TeamInfo2);
					Teams.Add(TeamID2, obj);
				}
				RenderTeam(obj, 0);
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = true;
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).CenterOn(TeamGrid.transform.GetChild(0));
			} else {
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = false;
				// Same ordering as the tutorial branch. What is rendered and centered then depends
				// on the Unit page stage.
				int nextPos = 0;
				foreach(var item in sortedTeam)
				{
					// The shown team, built first, takes its place in the order.
					if (Teams.ContainsKey(item.Key)) {
						Teams[item.Key].transform.SetAsLastSibling();
						continue;
					}
					TeamID2 = item.Key;
					TeamInfo2 = item.Value;
					obj = Instantiate(TeamPrototype, Vector3.zero, Quaternion.identity) as GameObject;
					Utils.AddChild(TeamGrid.gameObject, obj);
					obj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
					obj.name = TeamID2;
					obj.GetComponent<TeamInfo>().SetInfo(TeamInfo2);
					Teams.Add(TeamID2, obj);
				}
				// Teams are rendered and centered only for the listed stages. Any other stage
				// leaves them unrendered and centering off.
				switch (NavigationHelper.GetCurrentPageState(Navigation.GamePage.Unit)) {
				case (UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION):
				case (UnitPanel.UnitStage.COMPOSE_SELECT_MATERIAL):
				case (UnitPanel.UnitStage.LIST_CHANGE):
				case (UnitPanel.UnitStage.ENHANCE_SELECT_MATERIAL):
				case (UnitPanel.UnitStage.GROWTH_SELECT_MATERIAL):
					foreach (var item in sortedTeam) {
						// Renders all five row slots of every card.
						for (nextPos = 0; nextPos < 5; nextPos++)
							RenderTeam(Teams[item.Key], nextPos);
					}
					((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = true;
					// Whether the strip can still be dragged follows
					// GameManager.AllowTeamMoveNextTime.
					if (!GameManager.instance.AllowTeamMoveNextTime) {
						((UIScrollView)TeamScrollView.GetComponent<UIScrollView>()).enabled = false;
					} else {
						((UIScrollView)TeamScrollView.GetComponent<UIScrollView>()).enabled = true;
					}
					((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).CenterOn(TeamGrid.transform.GetChild(KeyMapper[NumberDisplay]));
					// The displayed team becomes the active team, so Paint and RenderReserve read
					// that team.
					GameManager.instance.UserObj.ActiveTeamID = NumberDisplay;
					isFirstTime = false;
					break;
				// Same as above, except that dragging is always disabled.
				case (UnitPanel.UnitStage.QUEST_LIST):
					foreach (var item in sortedTeam) {
						for (nextPos = 0; nextPos < 5; nextPos++)
							RenderTeam(Teams[item.Key], nextPos);
					}
					((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = true;
					((UIScrollView)TeamScrollView.GetComponent<UIScrollView>()).enabled = false;
					((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).CenterOn(TeamGrid.transform.GetChild(KeyMapper[NumberDisplay]));
					GameManager.instance.UserObj.ActiveTeamID = NumberDisplay;
					isFirstTime = false;
					break;
				default:
					break;
				}
			}

			// On the first pass cb runs whether or not any stage case matched; later passes only
			// centre.
			isFirstTime = false;
			// Runs on the first pass whichever branch was taken.
			cb();
		}
		else
		{
			((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).enabled = true;

			// When returning from a quest that uses team ids, the strip centers on the loaded team
			// and the later loop is skipped.
			// Team ids are in use when the active team id names a team.
			if (GameManager.instance.PreviousPage == Navigation.GamePage.Quest && GameManager.instance.UserObj.OUnit.Teams.ContainsKey(GameManager.instance.UserObj.ActiveTeamID.ToString())) {
				Debug.Log("Load Team Num is " + QuestPanel.LoadedTeamIndex);
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).CenterOn(TeamGrid.transform.GetChild(KeyMapper[QuestPanel.LoadedTeamIndex]));
				Navigation.instance.setLabel(Localization.Get("manage_team"));
				cb();
				yield break;
			}

			// Centers on the first key in KeyMapper's enumeration. The break stops after one.
			foreach (int team in KeyMapper.Keys)
			{
				((UICenterOnChild)TeamGrid.GetComponent("UICenterOnChild")).CenterOn(TeamGrid.transform.GetChild(KeyMapper[team]));
				Navigation.instance.setLabel(Localization.Get("manage_team"));
				break;
			}
		}
	}
	
	/// <summary>
	/// Dictionary.Add throws on a duplicate key. The ContainsKey check in RenderAll guards the
	/// download that leads here.
	/// </summary>
	private void LoadJobThumbnailCompleted(Dictionary<string, Sprite> Sprites)
	{
		aJobThumbnail.Add(GameManager.instance.UserObj.Character.CodeName, Sprites["thumbnail"]);
	}
	
	/// <summary>
	/// Removing first lets a newer sprite replace a cached one without the duplicate-key throw.
	/// </summary>
	private void LoadUnitThumbnailCompleted(Dictionary<string, Sprite> Sprites, string codename)
	{
		if (aUnitThumbnail.ContainsKey(codename)) {
			aUnitThumbnail.Remove(codename);
		}
		aUnitThumbnail.Add(codename, Sprites["thumbnail"]);
	}
	
	/// <summary>
	/// Links the card's drag component and the first one under each child to TeamScrollView, so
	/// dragging anywhere on the card scrolls the strip.
	/// </summary>
	private void SetTeamScrollView(GameObject obj)
	{
		obj.GetComponent<UIDragScrollView>().scrollView = TeamScrollView;
		foreach(Transform child in obj.transform)
		{
			child.GetComponentInChildren<UIDragScrollView>().scrollView = TeamScrollView;
		}
	}
	
	/// <summary>
	/// Draws team slots 5 and 6 of the current team. The selecting border is hidden unless
	/// UnitPanel exists and is in TEAM_MANAGE_DESTINATION.
	/// </summary>
	void RenderReserve()
	{
		Team Team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		List<int> FamilyID = Team.ListFamilyID;
		for(int i = 0; i < 2; ++i)
		{
			int Index = i + 5;
			if(!(UnitPanel.instance &&
			   UnitPanel.instance.currentState == UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION)){
				Utils.Hide(Reserves[i].SelectingBorder);
			}
			Reserves[i].Position = Index;
			if(Team.TeamUnitStorageID[Index].HasValue)
			{
				Reserves[i].setUnitInfo(GameManager.instance.UserObj.OUnit.Unit(Team.TeamUnitStorageID[Index].Value));
				Reserves[i].setImage(IconManager.instance.Get(Reserves[i].Data.CodeName, "unit"));

				Reserves[i].HideBondActive();
			}
			else
			{
				Reserves[i].setEmpty();
			}
		}
	}
	
	/// <summary>
	/// Records the tapped slot in UnitPanel. The character's slot opens character info, and any
	/// other slot opens unit selection. The screen is logged only while the NewUserFirstTime pref
	/// is 0.
	/// </summary>
	public void TeamManageClick(int Position)
	{
		if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
			GoogleAnalyticsV4.instance.LogScreen ("UnitTeamManage");
		}
	
		UnitPanel.instance.UnitSelecting = Position;
		
		if(GameManager.instance.UserObj.OUnit.CurrentTeam.CharacterPosition == Position)
		{
			GameManager.instance.LoadCharacterInfo();
		}
		else
		{
			UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_SELECT);
		}
	}
	
	/// <summary>
	/// Does nothing when the active team has no card. The data is swapped before the checks, so
	/// SwapTeam and SwapReserve see the new layout. Otherwise each side is redrawn by its own kind,
	/// and bond markers are refreshed last.
	/// </summary>
	public void ChangeUnitPosition(int Position)
	{
		GameObject obj;
		if(Teams.TryGetValue(GameManager.instance.UserObj.ActiveTeamID.ToString(), out obj))
		{
			SwapTeamData(GameManager.instance.UserObj.OUnit.CurrentTeam, 
			             GameManager.instance.SwitchUnitSelecting, Position);
			
			if(SwapTeam(GameManager.instance.SwitchUnitSelecting, Position))
			{
				UpdateTeam(obj, GameManager.instance.SwitchUnitSelecting, Position);
			}
			else if(SwapReserve(GameManager.instance.SwitchUnitSelecting, Position))
			{
				RenderReserve();
			}
			else
			{
				//One of GameObject is Team
				if(GameManager.instance.SwitchUnitSelecting < 5)
				{
					RenderTeam(obj, GameManager.instance.SwitchUnitSelecting);
				}
				else
				{
					UpdateReserve(obj, GameManager.instance.SwitchUnitSelecting);
				}
				
				if(Position < 5)
				{
					RenderTeam(obj, Position);
				}
				else
				{
					UpdateReserve(obj, Position);
				}
			}
			
			obj.GetComponent<TeamInfo>().SetBond(GameManager.instance.UserObj.OUnit.CurrentTeam);
		}
	}
	
	/// <summary>
	/// True only when both slots are in the row (0–4) and both hold a unit after the swap.
	/// </summary>
	private bool SwapTeam(int Selecting, int Position)
	{
		Team Team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		if(Selecting < 5 && Position < 5 && Team.TeamUnitStorageID[Position].HasValue && Team.TeamUnitStorageID[Selecting].HasValue)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Redraws row slots a and b from the current team's data, then swaps the two icons' sprites.
	/// </summary>
	void UpdateTeam(GameObject obj, int a, int b)
	{
		Team Team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		Utils.ShowAllChild(obj.transform.GetChild(a));
		UnitIcon unitImage1 = obj.transform.GetChild(a).gameObject.GetComponentInChildren<UnitIcon>();
		List<int> FamilyID = Team.ListFamilyID;
		if(Team.TeamUnitStorageID[a].HasValue)
		{
			Utils.Hide(new GameObject[] {unitImage1.Star.gameObject, unitImage1.SelectingBorder});
			unitImage1.setTeamUnitInfo(GameManager.instance.UserObj.OUnit.Unit(Team.TeamUnitStorageID[a].Value), false);
		}
		else
		{
			unitImage1.setEmpty();
		}
		
		UnitIcon unitImage2 = obj.transform.GetChild(b).gameObject.GetComponentInChildren<UnitIcon>();
		if(Team.TeamUnitStorageID[a].HasValue)
		{
			Utils.Hide(new GameObject[] { unitImage2.Star.gameObject, unitImage2.SelectingBorder });
			unitImage2.setTeamUnitInfo(GameManager.instance.UserObj.OUnit.Unit(Team.TeamUnitStorageID[b].Value), false);
		}
		else
		{
			unitImage2.setEmpty();
		}
		
		// Rearrange unit
		SwapSprite(unitImage1.GetComponentInChildren<UI2DSprite>(), unitImage2.GetComponentInChildren<UI2DSprite>());
	}
	
	void SwapSprite(UI2DSprite a, UI2DSprite b)
	{
		// A temporary UI2DSprite holds a's sprite during the exchange and is destroyed afterwards.
		UI2DSprite temp = gameObject.AddComponent<UI2DSprite>();
		temp.sprite2D = a.sprite2D;
		a.sprite2D = b.sprite2D;
		b.sprite2D = temp.sprite2D;
		
		Destroy(temp);
	}
	
	/// <summary>
	/// True only when both slots are reserves (5 or 6) and both hold a unit.
	/// </summary>
	private bool SwapReserve(int Selecting, int Position)
	{
		Team Team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		if(Selecting > 4 && Position > 4 && Team.TeamUnitStorageID[Position].HasValue && Team.TeamUnitStorageID[Selecting].HasValue)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	void UpdateReserve(GameObject obj, int Position)
	{
		Team Team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		List<int> FamilyID = Team.ListFamilyID;
		// Position 5 or 6 maps to Reserves[0] or Reserves[1]. Any other value is out of the
		// array's range.
		UnitReserve UnitIcons = Reserves[Position - 5];
		Utils.Show(UnitIcons.gameObject);
		if(Team.TeamUnitStorageID[Position].HasValue)
		{
			Utils.Hide(UnitIcons.SelectingBorder);
			/*Render UNIT AVATAR*/
			UnitIcons.setUnitInfo(GameManager.instance.UserObj.OUnit.Unit(Team.TeamUnitStorageID[Position].Value));
			UnitIcons.HideBondActive();
			UnitIcons.setImage();
		}
		else
		{
			UnitIcons.setEmpty();
		}
	}
	
	/// <summary>
	/// Reads the team named by the card's TeamID, not the current team. The character check comes
	/// first, so the character's slot always shows the character.
	/// </summary>
	void RenderTeam(GameObject obj, int Position)
	{
		Team Team = GameManager.instance.UserObj.OUnit.Team(obj.GetComponent<TeamInfo>().TeamID);
		Utils.ShowAllChild(obj.transform.GetChild(Position));
		UnitIcon unitIcon = obj.transform.GetChild(Position).gameObject.GetComponentInChildren<UnitIcon>();
		
		if(Team.CharacterPosition == Position)
		{
			Utils.Hide(new GameObject[] { unitIcon.Star.gameObject, unitIcon.SelectingBorder });
			unitIcon.setCharacter();
			unitIcon.setElement(GameManager.instance.UserObj.Character.element);
			unitIcon.HideBondActivate();
			unitIcon.CanClick = true;
		}
		else if(Team.TeamUnitStorageID[Position].HasValue)
		{
			Utils.Hide(new GameObject[] { unitIcon.Star.gameObject, unitIcon.SelectingBorder });
			unitIcon.setTeamUnitInfo(GameManager.instance.UserObj.OUnit.Unit(Team.TeamUnitStorageID[Position].Value));
			unitIcon.HideBondActivate();
		}
		else
		{
			unitIcon.setEmpty();
		}
	}
	
	/// <summary>
	/// Moving the character's slot carries any unit in the target slot back to the character's old
	/// slot. For example, with the character at 2 and unit 17 at 4, selecting 2 and then 4 puts 17
	/// in slot 2, empties slot 4 and sets CharacterPosition to 4. Other pairs swap plainly, empty
	/// values included.
	/// </summary>
	private void SwapTeamData(Team data, int UnitSelecting, int Position)
	{
		// CharacterPosition is UnitSelecting
		if(data.CharacterPosition == UnitSelecting)
		{
			if(data.TeamUnitStorageID[Position].HasValue)
			{
				data.TeamUnitStorageID[UnitSelecting] = data.TeamUnitStorageID[Position].Value;
				data.TeamUnitStorageID[Position] = null;
			}
			
			data.CharacterPosition = Position;
		}
		// CharacterPosition is Position
		else if(data.CharacterPosition == Position)
		{
			if(data.TeamUnitStorageID[UnitSelecting].HasValue)
			{
				data.TeamUnitStorageID[Position] = data.TeamUnitStorageID[UnitSelecting].Value;
				data.TeamUnitStorageID[UnitSelecting] = null;
			}
			
			data.CharacterPosition = UnitSelecting;
		}
		else
		{
			int? temp = null;
			
			if(data.TeamUnitStorageID[UnitSelecting].HasValue)
			{
				temp = data.TeamUnitStorageID[UnitSelecting].Value;
			}
			
			if(data.TeamUnitStorageID[Position].HasValue)
			{
				data.TeamUnitStorageID[UnitSelecting] = data.TeamUnitStorageID[Position].Value;
			}
			else
			{
				data.TeamUnitStorageID[UnitSelecting] = null;
			}
			
			if(temp.HasValue)
			{
				data.TeamUnitStorageID[Position] = temp.Value;
			}
			else
			{
				data.TeamUnitStorageID[Position] = null;
			}
		}
	}
	
	/// <summary>
	/// Enters position mode. The arrows are found by name under TeamEditorContainer and disabled,
	/// dragging stops, and Done replaces the position button.
	/// </summary>
	public void ButtonChangePosition()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		
		if(Navigation.instance.Current == Navigation.GamePage.Unit)
		{
			UnitPanel.instance.currentState = UnitPanel.UnitStage.TEAM_MANAGE_POSITION;
		}
		else
		{
			TeamPanel.instance.currentState = TeamPanel.TeamState.TeamPosition;
		}
		
		// Do not move team anymore
		Transform teamContainer = transform.FindChild("TeamEditorContainer");
		teamContainer.FindChild("ButtonLeft").GetComponent<UIButton>().isEnabled = false;
		teamContainer.FindChild("ButtonRight").GetComponent<UIButton>().isEnabled = false;
		Navigation.instance.setLabel( Localization.Get("select_unit") );
		Utils.Show(ButtonDone);
		Utils.Hide(ButtonChangePOS);
		TeamScrollView.enabled = false;
	}
	
	/// <summary>
	/// Leaves position mode. The selected slot, from UnitPanel or TeamPanel depending on the page,
	/// has its border cleared before the arrows, label and dragging come back.
	/// </summary>
	public void ButtonChangePositionDone()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		
		if(Navigation.instance.Current == Navigation.GamePage.Unit)
		{
			UnitPanel.instance.currentState = UnitPanel.UnitStage.TEAM_MANAGE;
			UnSelect(UnitPanel.instance.UnitSelecting);
		}
		else
		{
			TeamPanel.instance.currentState = TeamPanel.TeamState.TeamManage;
			UnSelect(TeamPanel.instance.UnitSelecting);
		}
		
		// Let user move team
		Transform teamContainer = transform.FindChild("TeamEditorContainer");
		teamContainer.FindChild("ButtonLeft").GetComponent<UIButton>().isEnabled = true;
		teamContainer.FindChild("ButtonRight").GetComponent<UIButton>().isEnabled = true;
		
		LabelLeaderSkill.text = GameManager.instance.UserObj.OUnit.CurrentTeam.LeaderSkill;
		LeaderSkillSV.ResetPosition();
		Navigation.instance.setLabel( Localization.Get("manage_team") );
		Utils.Hide(ButtonDone);
		Utils.Show(ButtonChangePOS);
		TeamScrollView.enabled = true;
	}

	/// <summary>
	/// Reserves are refilled only once Rendered is set. They were emptied when the drag began.
	/// </summary>
	void TeamSelectedOnFinish()
	{
		CanChange = true;
		
		if(Rendered)
		{
			RenderReserve();
		}
	}
	
	/// <summary>
	/// The centered card's TeamID becomes the active team before the reserves and labels are
	/// redrawn.
	/// </summary>
	void TeamSelected(GameObject go)
	{
		if(Rendered)
		{
			TeamSelect = go;
			GameManager.instance.UserObj.ActiveTeamID = TeamSelect.GetComponent<TeamInfo>().TeamID;
			RenderReserve();
			Paint();
		}
	}

	/// <summary>
	/// Slots 0–4 clear the border on the active team's card, and 5–6 clear a reserve's border. Any
	/// other value, including -1, throws.
	/// </summary>
	public void UnSelect(int UnitSelecting)
	{
		if(UnitSelecting > -1 && UnitSelecting < 5)
		{
			Utils.Hide(Teams[GameManager.instance.UserObj.ActiveTeamID.ToString()].transform.GetChild(UnitSelecting).FindChild("SelectingBorder").gameObject);
		}
		else if(UnitSelecting == 5 || UnitSelecting == 6)
		{
			Utils.Hide(Reserves[UnitSelecting - 5].SelectingBorder);
		}
		else
		{
			throw new UnityException("UnitSelecting Over range:" + UnitSelecting.ToString());
		}
	}
	
	/// <summary>
	/// Empties both reserves while dragging, because they belong to the team that was centered.
	/// </summary>
	void TeamDragStarted()
	{
		Reserves[0].setEmpty();
		Reserves[1].setEmpty();
	}
	
	void OnDestroy()
	{
		TeamPrototype = null;
	}
}
