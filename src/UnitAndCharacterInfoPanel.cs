/*
 * Runs one full-screen info panel with four sub-pages: unit info, character info, equipment
 * selection and job/race selection. It remembers one step of history in currentState and
 * prevState, so Back can return to the page it came from. The ShowUnitInfo and ShowCharacterInfo
 * entry points block input, set anchors and the title, and start a controller load. Their
 * callbacks either fade the container in or slide back from the previous sub-page, and unblock
 * input when the tween ends. Hide sends pending unit and job/race changes, refreshes the panel
 * underneath, then HideCallback fades out and destroys the panel.
 */
using GlobalEnum;
using SimpleJSON;
using System;
using UnityEngine;

public class UnitAndCharacterInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no panel exists.
    /// </summary>
    public static UnitAndCharacterInfoPanel instance;
    public UIWidget Container;
    public UIWidget NavigationContainer;
    public UILabel NavigationLabel;
    public UnitInfoController unitInfoController;
    public CharacterInfoController characterInfoController;
    public EquipmentController equipmentController;
    public JobRaceSelectController jobRaceSelectController;
    /// <summary>
    /// Either flag makes Hide send a CharacterRaceSelectAndJob request. jobChanged also makes
    /// OnDestroy redraw the home screen's character sprite and button icon.
    /// </summary>
    [HideInInspector]
    public bool jobChanged = false;
    [HideInInspector]
    public bool raceChanged = false;
    /// <summary>
    /// Only one step of history is kept: each Show* method copies currentState into prevState
    /// before overwriting it. currentState starts as Unit, the enum's first member.
    /// </summary>
    private State currentState;
    private State prevState;
    /// <summary>
    /// Set only by the "storage" path of ShowUnitInfo. Show(State.Unit) and the Unit branch of
    /// Equip read .Value, so those paths expect the panel to have been opened that way.
    /// </summary>
    private int? mStorageID;
    /// <summary>
    /// When null, ShowCharacterInfo shows the player's own character. Once set, it is reused when
    /// Back returns to the character page.
    /// </summary>
    private global::Friend.Avatar mCharacter = null;
    [HideInInspector]
    public Action AfterShowCharacterInfo = null;
    [HideInInspector]
    public bool mustUpdateUnit = false;
    [HideInInspector]
    public bool mustUpdateCharacter = false;
    /// <summary>
    /// True when opened through ShowJobRaceSelectFromPrepare. Back then hides the whole panel
    /// instead of returning to the character page, and Hide re-renders the prepare panel if job or
    /// race changed.
    /// </summary>
    private bool isFromEditRaceJob;
    /// <summary>
    /// Runs once after the fade-out destroys the panel, then is cleared. Back sets it to
    /// LoadingPanel.Hide to close the small loader it opens.
    /// </summary>
    private Action additionalHideCallback = null;
    /// <summary>
    /// Stops HideCallback from starting a second fade-out and a second Destroy.
    /// </summary>
    private bool hiding = false;
    private Action EmptyDeletegate = () => { };
    /// <summary>
    /// Passed as the finish callback of each show or back transition, so input stays blocked until
    /// the animation completes.
    /// </summary>
    private Action RemoveBlockDelegate = () => LoadingPanel.instance.Block(false);
    /// <summary>
    /// JobSelect and RaceSelect are only handled in Back, together with JobRaceSelect.
    /// </summary>
    private enum State
    {
        Unit,
        Character,
        Equipment,
        JobRaceSelect,
        JobSelect,
        RaceSelect
    }
    void Awake()
    {
        instance = this;
        // Anchors the panel's UIPanel to the reference object that GameManager supplies.
        this.GetComponent<UIPanel>().SetAnchor(GameManager.instance.GetReference());
    }
    /// <summary>
    /// Used by Back to re-enter a page. Equipment and the job/race states do nothing here.
    /// </summary>
    private void Show(State state)
    {
        switch (state)
        {
            case State.Unit:
                this.ShowUnitInfo(this.mStorageID.Value, "storage");
                break;
            case State.Character:
                this.ShowCharacterInfo();
                break;
            case State.Equipment:
                break;
        }
    }
    public void ShowUnitInfo(int ID, string type)
    {
        ShowUnitInfo(ID, type, false, false);
    }
    /// <summary>
    /// "storage" stores the ID and uses isDontShowDoQuest. "id" and "ID" use isCanSave. Any other
    /// type only logs an error and changes no state.
    /// </summary>
    public void ShowUnitInfo(int ID, string type, bool isCanSave, bool isDontShowDoQuest)
    {
        switch (type)
        {
            case "storage":
                this.mStorageID = ID;
                // The shared setup runs first, so loading, input block and the state change are in
                // place before the controller calls ShowUnitInfoCB.
                this.ShowUnitInfo();
                this.unitInfoController.SetInfoByStorageID(this.mStorageID.Value, isDontShowDoQuest, this.ShowUnitInfoCB);
                break;
            case "id":
            case "ID":
                this.ShowUnitInfo();
                this.unitInfoController.SetInfoByUnitID(ID, this.ShowUnitInfoCB, isCanSave);
                break;
            default:
                Debug.LogError("Unknown ShowUnitInfo type: " + type);
                break;
        }
    }
    public void ShowUnitInfo(JSONClass data)
    {
        this.ShowUnitInfo();
        this.unitInfoController.SetInfoByJSONClassData(data, this.ShowUnitInfoCB);
    }
    public void ShowUnitInfo(DungeonData.NPCPartner data)
    {
        this.ShowUnitInfo();
        this.unitInfoController.SetInfoByNPCData(data, this.ShowUnitInfoCB);
    }
    /// <summary>
    /// Shared setup for every unit entry point. The title reads "npc_info" when the navigation page
    /// is Quest and "unit_info" otherwise.
    /// </summary>
    private void ShowUnitInfo()
    {
        LoadingPanel.instance.ShowSmall();
        LoadingPanel.instance.Block(true);
        // prevState is what ShowUnitInfoCB and ShowCharacterInfoCB use to pick a transition. When
        // reached through Back from equipment it becomes Equipment.
        this.prevState = this.currentState;
        this.currentState = State.Unit;
        Transform statusBarBackground = GameObject.FindGameObjectWithTag("StatusBarBackground").transform;
        NavigationContainer.bottomAnchor.Set(statusBarBackground, 0, 0);
        NavigationContainer.topAnchor.Set(statusBarBackground, 0, 0);
        this.unitInfoController.gameObject.GetComponent<UIWidget>().bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1, 0);
        Navigation.GamePage page = Navigation.instance.Current;
        switch (page)
        {
            case Navigation.GamePage.Quest:
                NavigationLabel.text = Localization.Get("npc_info");
                break;
            default:
                NavigationLabel.text = Localization.Get("unit_info");
                break;
        }

        // The pref defaults to 0 when unset, so the screen is logged unless NewUserFirstTime was
        // stored as non-zero.
        if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
        {
            GoogleAnalyticsV4.instance.LogScreen("UnitInfo");
        }
    }
    private void ShowUnitInfoCB()
    {
        LoadingPanel.instance.Hide();
        Utils.Show(this.unitInfoController.gameObject);
        this.unitInfoController.Paint();

        // Alpha already at 1 means the panel is visible, so slide back from the equipment page.
        // Otherwise this is the first open and the container fades to full alpha in 0.2s. Both
        // paths unblock input at the end.
        if (this.Container.alpha >= 1)
#pragma warning disable CS0618 // Type or member is obsolete
            PageController.instance.AnimateSubPageBackword(this.equipmentController.gameObject, this.unitInfoController.gameObject, EmptyDeletegate, RemoveBlockDelegate);
#pragma warning restore CS0618 // Type or member is obsolete
        else
            TweenAlpha.Begin(this.Container.gameObject, 0.2f, 1).SetOnFinished(new EventDelegate.Callback(RemoveBlockDelegate)); ;
    }
    public void ShowCharacterInfo(Friend.Avatar character)
    {
        mCharacter = character;
        this.ShowCharacterInfo();
    }
    public void ShowCharacterInfo()
    {
        LoadingPanel.instance.ShowSmall();
        LoadingPanel.instance.Block(true);
        this.prevState = this.currentState;
        this.currentState = State.Character;
        Transform statusBarBackground = GameObject.FindGameObjectWithTag("StatusBarBackground").transform;
        NavigationContainer.bottomAnchor.Set(statusBarBackground, 0, 0);
        NavigationContainer.topAnchor.Set(statusBarBackground, 0, 0);
        this.characterInfoController.gameObject.GetComponent<UIWidget>().bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1, 0);
        this.NavigationLabel.text = Localization.Get("character_info");

        // Null means the player's own character; otherwise the avatar passed to
        // ShowCharacterInfo(Friend.Avatar).
        if (mCharacter == null)
            this.characterInfoController.SetInfo(this.ShowCharacterInfoCB);
        else
            this.characterInfoController.SetInfo(mCharacter, this.ShowCharacterInfoCB);

        if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
        {
            GoogleAnalyticsV4.instance.LogScreen("CharacterInfo");
        }
    }
    private void ShowCharacterInfoCB()
    {
        // The hook runs before the loader is hidden and is cleared so later returns to this page
        // skip it.
        if (AfterShowCharacterInfo != null)
        {
            AfterShowCharacterInfo();
            AfterShowCharacterInfo = null;
        }
        LoadingPanel.instance.Hide();
        Utils.Show(this.characterInfoController.gameObject);
        this.characterInfoController.DescriptionResetPosition();
        if (this.Container.alpha >= 1)
        {
            // Only Equipment and JobRaceSelect give a source page. For other previous states
            // prevPage stays null when passed to AnimateSubPageBackword.
            GameObject prevPage = null;

            switch (this.prevState)
            {
                case State.Equipment:
                    prevPage = this.equipmentController.gameObject;
                    break;
                case State.JobRaceSelect:
                    prevPage = this.jobRaceSelectController.gameObject;
                    break;
            }
#pragma warning disable CS0618 // Type or member is obsolete
            PageController.instance.AnimateSubPageBackword(prevPage, this.characterInfoController.gameObject, EmptyDeletegate, RemoveBlockDelegate);
#pragma warning restore CS0618 // Type or member is obsolete
        }
        else
            TweenAlpha.Begin(this.Container.gameObject, 0.2f, 1).SetOnFinished(new EventDelegate.Callback(RemoveBlockDelegate));
    }
    /// <summary>
    /// equipment.name is parsed as the item type to list. The call is ignored for another player's
    /// unit or an NPC, and on the character page while jobRaceSelectButton is inactive.
    /// </summary>
    public void ShowEquipment(GameObject equipment)
    {
        Utils.Hide(this.characterInfoController.CharacterWeaponCursor);

        switch (this.currentState)
        {
            case State.Unit:
                switch (this.unitInfoController.currentStage)
                {
                    case global::UnitInfoController.UnitInfoStage.OtherPlayerUnit:
                    case global::UnitInfoController.UnitInfoStage.NPC:
                        return;
                }
                break;
            case State.Character:
                Utils.Hide(this.characterInfoController.CharacterWeaponCursor);

                if (!this.characterInfoController.jobRaceSelectButton.activeSelf)
                    return;
                break;
        }

        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // Equip reads this prevState to decide whether the item goes on the unit or the character,
        // since currentState is then Equipment.
        this.prevState = currentState;
        this.currentState = State.Equipment;

        GameObject prevPage = null;

        switch (this.prevState)
        {
            case State.Unit:
                // The equipment widget is anchored over the page it slides in from, so both pages
                // share one frame.
                this.equipmentController.gameObject.GetComponent<UIWidget>().SetAnchor(this.unitInfoController.gameObject, 0, 0, 0, 0);
                prevPage = this.unitInfoController.gameObject;
                break;
            case State.Character:
                this.equipmentController.gameObject.GetComponent<UIWidget>().SetAnchor(this.characterInfoController.gameObject, 0, 0, 0, 0);
                prevPage = this.characterInfoController.gameObject;
                break;
        }

        this.NavigationLabel.text = Localization.Get("select_equipment");
        Utils.Show(this.equipmentController.gameObject);
#pragma warning disable CS0618 // Type or member is obsolete
        // From the character page mStorageID may still be null and is passed as a nullable.
        this.equipmentController.Show(GlobalEnum.ItemTypeExtensions.Parse(equipment.name), this.mStorageID);
        PageController.instance.AnimateSubPageForword(prevPage, this.equipmentController.gameObject);
#pragma warning restore CS0618 // Type or member is obsolete
    }
    public void ShowJobRaceSelect()
    {
        _showJobRaceSelect(false);
        Utils.Hide(characterInfoController.ChangeRaceButtonCursor);
        // The tutorial cursor logic applies only while exactly one beginner mission is open. The
        // job-select cursor shows only when that mission's codename is mission_beginner_8.
        if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
        {
            JSONClass data = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
            if (data["codename"].AsString == "mission_beginner_8")
                Utils.Show(jobRaceSelectController.JobSelectCursor);
            else
                Utils.Hide(jobRaceSelectController.JobSelectCursor);
        }
    }
    public void ShowJobRaceSelectFromPrepare()
    {
        _showJobRaceSelect(true);
    }
    /// <summary>
    /// From prepare there is no slide: the container fades in if not yet visible, and the
    /// controller is shown with false. Otherwise it slides in from the character page and refreshes
    /// race data once the animation finishes.
    /// </summary>
    private void _showJobRaceSelect(bool fromPrepare)
    {
        isFromEditRaceJob = fromPrepare;
        if (fromPrepare)
        {
            LoadingPanel.instance.Block(true);
            if (this.Container.alpha < 1)
                TweenAlpha.Begin(this.Container.gameObject, 0.2f, 1).SetOnFinished(new EventDelegate.Callback(RemoveBlockDelegate));
            Transform statusBarBackground = GameObject.FindGameObjectWithTag("StatusBarBackground").transform;
            NavigationContainer.bottomAnchor.Set(statusBarBackground, 0, 0);
            NavigationContainer.topAnchor.Set(statusBarBackground, 0, 0);
            Utils.Show(jobRaceSelectController.gameObject);
            jobRaceSelectController.Show(false);
        }
        else
        {
            Utils.Show(jobRaceSelectController.gameObject);
            jobRaceSelectController.Show();
#pragma warning disable CS0618 // Tipo o miembro es obsoleto
            PageController.instance.AnimateSubPageForword(characterInfoController.gameObject, jobRaceSelectController.gameObject, delegate { }, delegate
            {
                this.jobRaceSelectController.refreshCurrentRaceData();
            });
#pragma warning restore CS0618 // Tipo o miembro es obsoleto
        }
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        this.prevState = currentState;
        this.currentState = State.JobRaceSelect;
        this.NavigationLabel.text = Localization.Get("edit_race_or_job");
    }
    /// <summary>
    /// The storage ID is the item's ID. The item's Type picks the equipment slot on the unit or the
    /// character.
    /// </summary>
    public void Equip(int storageID)
    {
        global::Item item = GameManager.instance.UserObj.OItem.Item(storageID);

        switch (this.prevState)
        {
            case State.Unit:
                this.mustUpdateUnit = true;
                GameManager.instance.UserObj.OUnit.Unit(this.mStorageID.Value).Equip(item.Type, storageID);
                break;
            case State.Character:
                GameManager.instance.UserObj.Character.Equip(item.Type, storageID);
                // During beginner mission 5 the update is posted immediately behind the loader.
                // The break skips mustUpdateCharacter so Hide does not post it again.
                if (GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
                {
                    JSONClass data = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
                    if (data["codename"].AsString == "mission_beginner_5")
                    {
                        LoadingPanel.instance.ShowSmall();
                        GameManager.instance.PostUnitUpdate((p_data) => { LoadingPanel.instance.Hide(); });
                        break;
                    }
                }
                this.mustUpdateCharacter = true;
                break;
        }

        // Current state is Equipment here, so Back re-shows the page in prevState.
        Back();

        GoogleAnalyticsV4.instance.LogEvent("Unit", prevState.ToString() + "Info", "EquipItem", 1);
    }
    /// <summary>
    /// Unit, and Character when not opened from home, show the small loader and hide. The loader is
    /// closed by additionalHideCallback after the panel is destroyed.
    /// </summary>
    public void Back()
    {
        switch (this.currentState)
        {
            case State.Unit:
                additionalHideCallback = LoadingPanel.instance.Hide;
                LoadingPanel.instance.ShowSmall();
                Hide(false);
                break;
            case State.Character:
                if (UnitPanel.instance != null && UnitPanel.instance.isFromHome)
                    Close();
                else
                {
                    additionalHideCallback = LoadingPanel.instance.Hide;
                    LoadingPanel.instance.ShowSmall();
                    Hide(false);
                }
                break;
            case State.Equipment:
                this.Show(this.prevState);
                break;
            case State.JobRaceSelect:
            case State.JobSelect:
            case State.RaceSelect:
                // Opened from prepare: close everything. Otherwise return to the character page,
                // which still holds mCharacter.
                if (isFromEditRaceJob)
                    Hide(false);
                else
                    this.Show(State.Character);
                break;
        }

        SoundManager.SFX.Play(SoundManager.SFX.Cancel);
    }
    /// <summary>
    /// On the Unit page only Navigation.Close runs and this method returns without Hide. Arena and
    /// Quest close navigation and then hide. Without a Navigation instance it hides directly.
    /// </summary>
    public void Close()
    {
        if (Navigation.instance != null)
        {
            switch (Navigation.instance.Current)
            {
                case Navigation.GamePage.Unit:
#pragma warning disable CS0618 // Type or member is obsolete
                    Navigation.instance.Close(false);
#pragma warning restore CS0618 // Type or member is obsolete
                    return;
                case Navigation.GamePage.Arena:
                case Navigation.GamePage.Quest:
#pragma warning disable CS0618 // Type or member is obsolete
                    Navigation.instance.Close(false);
#pragma warning restore CS0618 // Type or member is obsolete
                    break;
            }
            this.Hide(true);
        }
        else
            this.Hide(true);
    }
    /// <summary>
    /// The order is: post pending updates, send any job/race change, then re-render the panel
    /// underneath with HideCallback as its completion. fromClose skips the re-render and fades out
    /// immediately.
    /// </summary>
    public void Hide(bool fromClose)
    {
        if (mustUpdateUnit || mustUpdateCharacter)
            GameManager.instance.PostUnitUpdate();

        if (jobChanged || raceChanged)
        {
            RequestHelper.sendRequest(ConfigUrl.CharacterRaceSelectAndJob(GameManager.instance.UserObj.Character.CurrentRaceID, GameManager.instance.UserObj.Character.CurrentJobID));
            GoogleAnalyticsV4.instance.LogEvent("Unit", "CharacterInfo", "ChangeJobRace", 1);
        }

        if (fromClose)
            HideCallback();
        else if (isFromEditRaceJob && (jobChanged || raceChanged))
            GameManager.instance.StartCoroutine(PreparePanel.instance.Prepare.Render(HideCallback));
        else if (UnitPanel.instance != null && UnitPanel.instance.currentState == UnitPanel.UnitStage.NORMAL)
            UnitPanel.instance.UnitController.Render(HideCallback);
        else
        {
            // Any exception while refreshing team switching still falls through to HideCallback,
            // so the panel is always faded out and destroyed.
            try
            {
                if (GameManager.instance.SwitchTeamRefresh)
                    GameManager.instance.SwitchTeamManage.Refresh(HideCallback);
                else
                    HideCallback();
            }
            catch
            {
                this.HideCallback();
            }
        }
    }
    /// <summary>
    /// Fades the container to 0 in 0.1s with input blocked, then unblocks, destroys the panel and
    /// runs additionalHideCallback once.
    /// </summary>
    public void HideCallback()
    {
        if (hiding)
            return;
        hiding = true;
        LoadingPanel.instance.Block(true);
        TweenAlpha.Begin(this.Container.gameObject, 0.1f, 0).SetOnFinished(new EventDelegate.Callback(() =>
        {
            LoadingPanel.instance.Block(false);
            GameObject.Destroy(this.gameObject);
            if (additionalHideCallback != null)
                additionalHideCallback();
            additionalHideCallback = null;
        }));
    }
    /// <summary>
    /// Clears the singleton and both controllers. When the job changed and the home panel exists,
    /// it redraws the active team's character slot and replaces the job icon at 60×60.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
        this.unitInfoController.Clean();
        this.characterInfoController.Clean();
        if ((HomePanel.instance != null) && this.jobChanged)
        {
            Team team = GameManager.instance.UserObj.OUnit.Team(GameManager.instance.UserObj.ActiveTeamID);
            GameManager.instance.UserObj.Character.SetShadow(HomePanel.instance.UnitContainer[team.CharacterPosition].transform.GetChild(0).GetComponent<UISprite>(), false);
            GameManager.instance.StartCoroutine(HomePanel.instance.UnitContainer[team.CharacterPosition].GetComponent<SpriteHelper>().LoadCharacterIdle(delegate { }));
            HomePanel.instance.CharacterButtonImage.sprite2D = IconManager.instance.Get(GameManager.instance.UserObj.Character.CodeName, "job");
            HomePanel.instance.CharacterButtonImage.SetDimensions(60, 60);
        }
    }
}
