using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public partial class TutorialPlotPanel
{
	public static TutorialPlotPanel instance;

	public GameObject Container;
	// The speaker's name and line; hidden while a command points at the screen behind the panel.
	public GameObject Dialog;
	public UILabel SpeakerName;
	public UILabel Message;
	public UI2DSprite Background;
	public UI2DSprite CG;
	public Transform Left, Center, Right;
	public GameObject SkilButton;
	public GameObject Bound;
	public TutorialCursor Cursor;

	JSONArray cutsceneData;
	Dictionary<string, GameObject> actorPrefab = new Dictionary<string, GameObject>();
	ImageHelper imageHelper;
	int currentID;
	int currentSubID;
	int currentIndex;
	bool canClick;

	UnitData honorSummonUnit;
	UnitData rareSummonUnit;
	Sprite honorSummonSprite;
	Sprite rareSummonSprite;

	void Awake()
	{
		instance = this;
		imageHelper = GetComponent<ImageHelper>();
	}

	public void Init(int id)
	{
		StartCoroutine(init(id));
	}

	/// <summary>
	/// Clears the last step's lines and portraits. The skip button and bound come back; the steps
	/// played over the game's own screens hide them again.
	/// </summary>
	void Reset()
	{
		canClick = false;
		cutsceneData = null;
		currentIndex = 0;
		SpeakerName.text = string.Empty;
		Message.text = string.Empty;
		ClearActors();
		Utils.Hide(Cursor.gameObject);
		Utils.Show(Dialog, SkilButton, Bound);
	}

	void Show()
	{
		Utils.Show(gameObject, Container);
	}

	void Hide()
	{
		Utils.Hide(Container);
	}

	void OnClick()
	{
		if (!canClick) {
			return;
		}
		Next();
	}

	public void ButtonSkip()
	{
		if (!canClick) {
			return;
		}
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		currentIndex = cutsceneData.Count;
		Render();
	}

	void Next()
	{
		currentIndex++;
		Render();
	}

	/// <summary>
	/// Shows line currentIndex of the step. A chat line waits for a touch; a command line runs
	/// its effect, or points at the screen behind the panel and waits for that touch. Past the
	/// last line the step is complete.
	/// </summary>
	void Render()
	{
		if (cutsceneData == null || currentIndex >= cutsceneData.Count) {
			Complete();
			return;
		}
		JSONNode line = cutsceneData[currentIndex];
		PlayBGM(line["BGM"].AsString);
		SetBackground(Background, BgType.BG, line["BG"]);
		SetBackground(CG, BgType.CG, line["CG"]);

		switch (line["Type"].AsString) {
		case "chat":
			RenderChat(line);
			break;
		case "sc":
			RunCommand(line["command"].AsString);
			break;
		default:
			Next();
			break;
		}
	}

	void RenderChat(JSONNode line)
	{
		Utils.Hide(Cursor.gameObject);
		Utils.Show(Dialog);
		JSONNode speaker = line["speaker"][0];
		SpeakerName.text = Utils.empty(speaker["name"]) ? string.Empty : speaker["name"].AsString;
		Message.text = line["text"].AsString;

		ClearActors();
		string[] positions = { "left", "center", "right" };
		Transform[] slots = { Left, Center, Right };
		for (int i = 0; i < positions.Length; i++) {
			JSONNode unit = line["unit"][positions[i]];
			if (Utils.empty(unit)) {
				continue;
			}
			// The speaker's portrait wears the line's emotion; the others their default face.
			bool isSpeaker = speaker["position"].AsString == positions[i];
			string emotion = isSpeaker && !Utils.empty(speaker["emotion"]) ? speaker["emotion"].AsString : "default";
			string key = unit.AsString.ToLower() + "-" + emotion;
			if (!actorPrefab.ContainsKey(key) || actorPrefab[key] == null) {
				key = unit.AsString.ToLower() + "-default";
			}
			if (!actorPrefab.ContainsKey(key) || actorPrefab[key] == null) {
				continue;
			}
			GameObject actor = NGUITools.AddChild(slots[i].gameObject, actorPrefab[key]);
			Actor script = actor.GetComponent<Actor>();
			script.CurrentEmotion = emotion;
			script.Focus(isSpeaker, false);
		}
	}

	void RunCommand(string command)
	{
		if (command.StartsWith("shake screen")) {
			canClick = false;
			StartCoroutine(shakeScreen());
		} else if (command.StartsWith("sound") || command.StartsWith("move scene")) {
			Next();
		} else if (command.StartsWith("You get")) {
			// A reward notice reads as a line of its own.
			Utils.Hide(Cursor.gameObject);
			Utils.Show(Dialog);
			ClearActors();
			SpeakerName.text = string.Empty;
			Message.text = command;
		} else {
			// The arrow points at a button of the screen behind the panel; the step goes on when
			// it is touched, with that button's work. The last one of the unit step (its begin
			// button) plays the fuse.
			canClick = false;
			Utils.Hide(Dialog);
			ClearActors();
			Transform target = CommandTarget(command);
			Cursor.Show(target.position, Cursor.transform.localRotation);
			Cursor.SetOnClick(() => RunCommandTouched(command, target));
		}
	}

	/// <summary>The button that a command's arrow points at, on the screen that the step shows.</summary>
	Transform CommandTarget(string command)
	{
		UnitPanel unitPanel = UnitPanel.instance;
		switch (command) {
		case "ลูกศรชี้ที่ปุ่มupgrade1":
			return unitPanel.transform.Find("UpgradeButton");
		case "ลูกศรชี้ที่character":
			return unitPanel.UnitController.UnitGrid.GetChild(0);
		case "ลูกศรชี้ที่Unitกาก1":
		case "ลูกศรชี้ที่Unit 1":
			return unitPanel.UnitController.UnitGrid.GetChild(1);
		case "ลูกศรชี้ที่Unitกาก2":
		case "ลูกศรชี้ที่Unit 2":
			return unitPanel.UnitController.UnitGrid.GetChild(2);
		case "ลูกศรชี้ที่ปุ่มupgrade2":
			return unitPanel.UnitUpgrade.ButtonUpgrade.transform;
		case "ลูกศรชี้ที่ปุ่มbegin":
			return unitPanel.UnitFuse.ButtonContainer.transform.Find("Begin");
		case "ลูกศรชี้ที่ปุ่ม manage team":
			return unitPanel.transform.Find("TeamManage");
		case "ลูกศรชี้ที่ช่อง Unit เปล่า1":
		case "ลูกศรชี้ที่ช่อง Unit เปล่า2":
			return unitPanel.TeamController.TeamGrid.transform.GetChild(0).GetChild(EmptyTeamSlot());
		case "ลูกศรชี้ที่ปุ่ม Honor Summon x1":
			return SummonPanel.instance.ButtonHonorX1.transform;
		case "ลูกศรชี้ที่ปุ่ม ลูกศรไปหน้า Rare Summon":
			return SummonPanel.instance.ButtonRight.transform;
		case "ลูกศรชี้ที่ปุ่ม Rare Summon x1":
			return SummonPanel.instance.ButtonRareX1.transform;
		case "ลูกศรชี้ที่เมนูSummon":
			return HeaderFooterPanel.instance.MenuBar.transform.Find("Container/Summon");
		case "ลูกศรชี้ที่เมนูUnit":
			return HeaderFooterPanel.instance.MenuBar.transform.Find("Container/Unit");
		default:
			return Cursor.transform;
		}
	}

	/// <summary>
	/// The touched button's work: the upgrade picks the hero as its base and the two units as its
	/// materials, then begins; a summon reveals its unit; the team step puts the two summoned units
	/// in the team's empty slots and saves the team. The menu and page buttons only go on, as the
	/// next part of the step opens their screen.
	/// </summary>
	void RunCommandTouched(string command, Transform target)
	{
		UnitPanel unitPanel = UnitPanel.instance;
		switch (command) {
		case "ลูกศรชี้ที่ปุ่มupgrade1":
			Utils.Show(unitPanel.UnitUpgrade.gameObject);
			unitPanel.UnitUpgrade.CharacterBase();
			break;
		case "ลูกศรชี้ที่character":
			unitPanel.UnitFuse.TargetImage.GetComponent<UI2DSprite>().sprite2D = target.GetComponent<UnitIcon>().Image.sprite2D;
			break;
		case "ลูกศรชี้ที่Unitกาก1":
		case "ลูกศรชี้ที่Unitกาก2":
			NGUITools.AddChild(unitPanel.UnitFuse.MaterialGrid.gameObject, target.gameObject);
			unitPanel.UnitFuse.MaterialGrid.Reposition();
			break;
		case "ลูกศรชี้ที่ปุ่มupgrade2":
			Utils.Hide(unitPanel.UnitController.gameObject, unitPanel.UnitUpgrade.gameObject);
			Utils.Show(unitPanel.UnitFuse.gameObject);
			break;
		case "ลูกศรชี้ที่ปุ่มbegin":
			currentIndex++;
			StartCoroutine(animateTutorialFuse());
			return;
		case "ลูกศรชี้ที่ปุ่ม manage team":
			Utils.Show(unitPanel.TeamController.gameObject);
			break;
		case "ลูกศรชี้ที่ช่อง Unit เปล่า1":
		case "ลูกศรชี้ที่ช่อง Unit เปล่า2":
			unitPanel.UnitSelecting = EmptyTeamSlot();
			break;
		case "ลูกศรชี้ที่Unit 1":
		case "ลูกศรชี้ที่Unit 2":
			UnitData unit = command.EndsWith("1") ? honorSummonUnit : rareSummonUnit;
			GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID[unitPanel.UnitSelecting] = NewestStorageID(unit.ID);
			if (command.EndsWith("2")) {
				GameManager.instance.PostUnitUpdate();
			}
			break;
		case "ลูกศรชี้ที่ปุ่ม Honor Summon x1":
			StartCoroutine(summon(SummonPanel.instance.SummonHonor1));
			return;
		case "ลูกศรชี้ที่ปุ่ม Rare Summon x1":
			StartCoroutine(summon(SummonPanel.instance.SummonRare1));
			return;
		}
		canClick = true;
		Next();
	}

	/// <summary>The summon's request, then the story goes on once the new unit panel has shown its unit and closed.</summary>
	IEnumerator summon(System.Action request)
	{
		request();
		while (!NewUnitPanel.instance || !NewUnitPanel.instance.isShowing) {
			yield return null;
		}
		while (NewUnitPanel.instance.isShowing) {
			yield return null;
		}
		// The tutorial keeps the closed panel; the next summon reveals in a panel of its own.
		Destroy(NewUnitPanel.instance.gameObject);
		canClick = true;
		Next();
	}

	/// <summary>The current team's first slot that holds neither the hero nor a unit.</summary>
	int EmptyTeamSlot()
	{
		Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		for (int i = 0; i < team.TeamUnitStorageID.Count; i++) {
			if (i != team.CharacterPosition && !team.TeamUnitStorageID[i].HasValue) {
				return i;
			}
		}
		return team.TeamUnitStorageID.Count - 1;
	}

	/// <summary>The storage id of the player's newest unit of this unit id (the one just summoned).</summary>
	int? NewestStorageID(int unitID)
	{
		int? storageID = null;
		foreach (Unit unit in GameManager.instance.UserObj.OUnit.Units.Values) {
			if (unit.ID == unitID && (storageID == null || unit.StorageID > storageID)) {
				storageID = unit.StorageID;
			}
		}
		return storageID;
	}

	IEnumerator shakeScreen()
	{
		Vector3 origin = Container.transform.localPosition;
		for (int i = 0; i < 6; i++) {
			Container.transform.localPosition = origin + new Vector3(i % 2 == 0 ? 10f : -10f, 0f, 0f);
			yield return new WaitForSeconds(0.05f);
		}
		Container.transform.localPosition = origin;
		canClick = true;
		Next();
	}

	void ClearActors()
	{
		foreach (Transform slot in new Transform[] { Left, Center, Right }) {
			for (int i = slot.childCount - 1; i >= 0; i--) {
				Destroy(slot.GetChild(i).gameObject);
			}
		}
	}

	void SetBackground(UI2DSprite target, BgType type, JSONNode name)
	{
		if (Utils.empty(name)) {
			target.sprite2D = null;
			Utils.Hide(target.gameObject);
			return;
		}
		target.sprite2D = Resources.Load<Sprite>("Tutorial/CutScene/" + type.ToString() + "/" + name.AsString);
		Utils.Show(target.gameObject);
	}

	void PlayBGM(string name)
	{
		AudioClip clip = null;
		switch (name) {
		case "fast":
			clip = SoundManager.BGM.StoryFast;
			break;
		case "funny":
			clip = SoundManager.BGM.StoryFunny;
			break;
		case "normal":
			clip = SoundManager.BGM.StoryChill;
			break;
		case "sad":
			clip = SoundManager.BGM.Sad;
			break;
		}
		if (clip != null) {
			SoundManager.BGM.Play(clip);
		}
	}

	/// <summary>
	/// Marks the step done, on the device and (once the whole step is done) on the server, then
	/// starts the next one in TutorialController's order. Step 148's parts run one after another.
	/// </summary>
	void Complete()
	{
		canClick = false;
		Utils.Hide(Cursor.gameObject);
		if (currentID == 148) {
			PlayerPrefs.SetInt("complete_cutscene_148-" + currentSubID, 1);
			if (currentSubID < 4) {
				Init(148);
				return;
			}
		}
		PlayerPrefs.SetInt("complete_cutscene_" + currentID, 1);
		LoadingPanel.instance.ShowSmall();
		int id = currentID;
		RequestHelper.sendRequest(ConfigUrl.CompleteCutscene(id), (JSONNode data) => {
			switch (id) {
			case 1:
				Hide();
				TutorialController.instance.InitBattle1();
				break;
			case 2:
				Init(3);
				break;
			case 3:
				Hide();
				TutorialController.instance.InitBattle2();
				break;
			case 4:
				if (GameManager.instance.UserObj.tutorialType == GlobalEnum.TutorialType.New) {
					CompleteTutorial();
				} else {
					Init(6);
				}
				break;
			case 6:
				Init(148);
				break;
			default:
				CompleteTutorial();
				break;
			}
		});
	}

	void CompleteTutorial()
	{
		Hide();
		LoadingPanel.instance.ShowBlackBlock();
		LoadingPanel.instance.ShowSmall();
		RequestHelper.sendRequest(ConfigUrl.TutorialCompleted, (JSONNode data) => {
			SceneController.instance.LoadLevel("Main");
		});
	}

	void OnDestroy()
	{
		instance = null;
	}
}
