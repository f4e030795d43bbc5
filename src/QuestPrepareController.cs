/*
 * Drives the quest preparation screen, where two centering scroll views let the player pick the
 * active team and the active bag. Each pick is written straight into GameManager.instance.UserObj
 * and then shown in labels, page markers, reserve slots and restriction warnings. Show starts the
 * team Render coroutine and rebuilds the bag grid, which starts at the active bag and wraps
 * around. UpdateRestrict checks the team, the player character and the partner against the stage
 * rules and turns BeginButton on or off. Begin may first post unit changes, then runs
 * BeginCallback, which either loads the battle or calls BeginCancel to restore the button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GlobalEnum;

public partial class QuestPrepareController : MonoBehaviour
{
    public UILabel LabelTeam;
    public UILabel LabelBag;
    public UILabel LeaderSkill;
    public UILabel FriendSkill;
    public UIButton TeamButtonLeft;
    public UIButton TeamButtonRight;
    public UIScrollView TeamScrollView;
    public UIButton BagButtonLeft;
    public UIButton BagButtonRight;
    public UIScrollView BagScrollView;
    public UIGrid TeamGrid;
    public UIGrid BagGrid;
    public Transform UnitPage;
    public Transform ItemPage;
    public UISprite PartnerLogo;


    /// <summary>
    /// Sprite caches keyed by string, hidden from the Inspector; OnDestroy empties them and sets
    /// both to null.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, Sprite> aJobThumbnail = new Dictionary<string, Sprite>();

    [HideInInspector]
    public Dictionary<string, Sprite> aUnitThumbnail = new Dictionary<string, Sprite>();

    public Dictionary<string, GameObject> Teams;

    /// <summary>
    /// Two reserve widgets filled by RenderReserve: index 0 shows the unit at team storage index 5
    /// and index 1 the unit at index 6.
    /// </summary>
    public UnitReserve[] Reserves;
    public UIButton TeamManageButton;
    public UIButton RaceJobButton;
    public UIButton BagManageButton;
    public UIButton BeginButton;

    /// <summary>
    /// Shown, with ConditionLabel holding the message for the first broken rule, while
    /// UpdateRestrict finds the team breaks a stage restriction.
    /// </summary>
    public GameObject ConditionContainer;
    public UILabel ConditionLabel;

    private bool repositionGrid = true;
    /// <summary>
    /// Maps a team ID to the child index of that team's entry in TeamGrid; the team arrow buttons
    /// index it directly, so each ID from 1 to 10 must be a key before they are pressed.
    /// </summary>
    private Dictionary<int, int> teamKeyMapper = new Dictionary<int, int> ();
    
    /// <summary>
    /// Set by ButtonTeamManage after the player opens team management; while true, Begin calls
    /// PostUnitUpdate first and only reaches BeginCallback from its callback, then clears the flag.
    /// </summary>
    bool UpdateUnitInfo;

    // Use this for initialization
    void Awake()
    {
        // Wired in Awake so the centering and drag callbacks are in place before any scroll view
        // can fire them.
        SetOnCenter();
    }
    

    public void Show()
    {
        // The partner logo is set through PreparePanel before the team render starts.
        PreparePanel.instance.SetPartnerLogo(PartnerLogo);
        // Any Render still running is stopped first so at most one runs at a time; the handle is
        // kept so Begin and OnDestroy can stop it too.
        if (RenderCoroutine != null)
            StopCoroutine(RenderCoroutine);
        RenderCoroutine = StartCoroutine(Render(() => { }));
        RenderBag();
    }

    public void RenderBag()
    {
        // Runs on GameManager's MonoBehaviour, not on this component, so StopCoroutine calls on
        // this controller and disabling this object do not halt it.
        GameManager.instance.StartCoroutine(renderBag());
    }

    IEnumerator renderBag()
    {
        // Label and page marker are updated before the prefab loads, so they change at once while
        // the grid is rebuilt a frame or more later.
        LabelBag.text = Localization.Get("bag") + " " + GameManager.instance.UserObj.ActiveBagID;
        SetPage(ItemPage.GetChild(0), GameManager.instance.UserObj.ActiveBagID);

        // The bag prefab is loaded asynchronously and the coroutine waits for it, so the grid
        // below is only touched once the asset exists.
        ResourceRequest requestBagPrototype = Resources.LoadAsync<GameObject>("Main/Bag");
        yield return requestBagPrototype;

        // The grid is cleared first so each call builds a fresh set of bag entries instead of
        // adding to the old ones.
        Utils.ClearGrid(BagGrid);
        // Builds bags from the active one up to bag 10, then the loop below adds bags 1 up to the
        // one before it. With ActiveBagID 4 the grid order is Bag 4 to Bag 10, then Bag 1 to Bag
        // 3, so the active bag comes first.
        for (int i = GameManager.instance.UserObj.ActiveBagID - 1; i < 10; i++)
        {
            Transform BagTransform = (Instantiate(requestBagPrototype.asset as GameObject) as GameObject).transform;
            BagGrid.AddChild(BagTransform);
            string key = (i + 1).ToString();
            BagTransform.name = "Bag " + key;
            // Each bag prefab has five slot children named Slot1 to Slot5; slots beyond the bag's
            // stored slot count are blanked instead of filled.
            for (int j = 0; j < 5; j++)
            {
                Transform SlotTransform = BagTransform.FindChild("Slot" + (j + 1));
                // With a bag holding two stored slots, Slot1 and Slot2 get an icon, name and
                // count, and Slot3 to Slot5 take the else branch.
                if (j < GameManager.instance.UserObj.OItem.Sets[key].Slot.Count)
                {
                    UsableSlot Slot = GameManager.instance.UserObj.OItem.Sets[key].Slot[j];
                    // A one-count Item is built from the stored ItemID only to read its Codename
                    // for the icon lookup and its Name for the label; the real count comes from
                    // the slot.
                    Item Item = new Item(0, Slot.ItemID, 1);
                    SlotTransform.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(Item.Codename, "item");
                    SlotTransform.FindChild("ItemNameLabel").GetComponent<UILabel>().text = Item.Name;
                    SlotTransform.FindChild("ItemCountLabel").GetComponent<UILabel>().text = "x" + Slot.Count;
                }
                else
                {
                    // The sprite and both labels are emptied, so an empty slot shows nothing at
                    // all.
                    SlotTransform.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = null;
                    SlotTransform.FindChild("ItemNameLabel").GetComponent<UILabel>().text = string.Empty;
                    SlotTransform.FindChild("ItemCountLabel").GetComponent<UILabel>().text = string.Empty;
                }
            }
        }
        // Second half of the wrap-around order: bags 1 up to ActiveBagID - 1, each named "Bag n"
        // so the arrow buttons and BagOnCenter can find and parse them.
        for (int i = 0; i < GameManager.instance.UserObj.ActiveBagID - 1; i++)
        {
            Transform BagTransform = (Instantiate(requestBagPrototype.asset as GameObject) as GameObject).transform;
            BagGrid.AddChild(BagTransform);
            string key = (i + 1).ToString();
            BagTransform.name = "Bag " + key;
            for (int j = 0; j < 5; j++)
            {
                Transform SlotTransform = BagTransform.FindChild("Slot" + (j + 1));
                if (j < GameManager.instance.UserObj.OItem.Sets[key].Slot.Count)
                {
                    UsableSlot Slot = GameManager.instance.UserObj.OItem.Sets[key].Slot[j];
                    Item Item = new Item(0, Slot.ItemID, 1);
                    Utils.Show(SlotTransform.gameObject);
                    SlotTransform.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = IconManager.instance.Get(Item.Codename, "item");
                    SlotTransform.FindChild("ItemNameLabel").GetComponent<UILabel>().text = Item.Name;
                    SlotTransform.FindChild("ItemCountLabel").GetComponent<UILabel>().text = "x" + Slot.Count;
                }
                else
                {
                    SlotTransform.FindChild("Image").GetComponent<UI2DSprite>().sprite2D = null;
                    SlotTransform.FindChild("ItemNameLabel").GetComponent<UILabel>().text = string.Empty;
                    SlotTransform.FindChild("ItemCountLabel").GetComponent<UILabel>().text = string.Empty;
                }
            }
        }
        // Called once all bags are added so the wrap layout is worked out over the full set of
        // children.
        BagGrid.gameObject.GetComponent<UIWrapContent>().ReRender();
    }

    public void Begin()
    {
        // The button is disabled at once so repeated taps cannot start two launches; BeginCancel
        // is the path that turns it back on.
        BeginButton.isEnabled = false;
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        LoadingPanel.instance.ShowSmall();
        if (UpdateUnitInfo)
        {
            UpdateUnitInfo = false;

            // The unit update is posted first and the checks run only from its callback, so they
            // see the team as changed in team management.
            GameManager.instance.PostUnitUpdate(da =>
            {
                Utils.DoNextFrame(BeginCallback);
            });
        }
        else
        {
            // Deferred a frame on both paths, so BeginCallback never runs inside the tap handler
            // itself.
            Utils.DoNextFrame(BeginCallback);
        }
    }

    private void BeginCallback()
    {
        // Checks run in a fixed order: unit cap, item cap, team cost, then page-specific checks.
        // The first failure shows its panel, calls BeginCancel and returns, so only one message is
        // shown.
        if (GameManager.instance.UserObj.OUnit.OverCap)
        {
            OverCapPanel.instance.Show(OverCapPanel.Type.UNIT);
            BeginCancel();
            return;
        }
        if (GameManager.instance.UserObj.OItem.OverCap)
        {
            OverCapPanel.instance.Show(OverCapPanel.Type.ITEM);
            BeginCancel();
            return;
        }
        // The active team's total cost must not exceed the player's MaxCost; a cost equal to
        // MaxCost passes.
        if (GameManager.instance.UserObj.OUnit.Team(GameManager.instance.UserObj.ActiveTeamID).Cost > GameManager.instance.UserObj.MaxCost)
        {
            MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_team_cost"));
            BeginCancel();
            return;
        }
        // Bag data is posted after the cap and cost checks pass but before the AP, event-day and
        // cutscene checks, so it is sent even when a later check cancels the launch.
        GameManager.instance.PostBagData();
        if (Navigation.instance)
        {
            switch (Navigation.instance.Current)
            {
                case Navigation.GamePage.Quest:
                    // Quest mode compares current AP with the AP of the current dungeon as looked
                    // up in DungeonData; too little AP opens the AP warning panel over the team
                    // scroll view.
                    if (GameManager.instance.UserObj.Ap.Current < GameManager.instance.DungeonData.get(GameManager.instance.UserObj.CurrentDungeonID).AP)
                    {
                        //Replace panel.
                        GameManager.instance.LoadApWarningPanel(TeamScrollView.gameObject);

                        BeginCancel();
                        return;
                    }
                    GameManager.instance.BattleMode = "quest";

                    // A dungeon with a pre-cutscene ID above zero that is not yet in
                    // CompleteCutscene plays the plot first instead of the battle; a zero ID skips
                    // the check.
                    if (GameManager.instance.UserObj.CurrentDungeon.PreCutsceneID > 0)
                    {
                        if (!GameManager.instance.UserObj.CompleteCutscene.Contains(GameManager.instance.UserObj.CurrentDungeon.PreCutsceneID))
                        {
                            //Cutscene
                            Loader.plotPanel(HeaderFooterPanel.instance.gameObject, () =>
                            {
                                // Runs once the plot panel is loaded: the prepare panel is hidden
                                // and the plot starts with the dungeon's pre-cutscene.
                                PreparePanel.instance.Hide();
                                PlotPanel.instance.Init(GameManager.instance.UserObj.CurrentDungeon.PreCutsceneID);
                            });

                            // The launch is cancelled right after the plot panel is requested, so
                            // the button comes back and the battle is not loaded here.
                            BeginCancel();
                            return;
                        }
                    }

					// Music is paused and the team render stopped just before the battle scene is
					// loaded.
					SoundManager.BGM.Pause();
					if (RenderCoroutine != null)
						StopCoroutine(RenderCoroutine);
                    GameManager.instance.LoadBattle();
                    break;
                case Navigation.GamePage.Vortex:

                    // Event battles are gated by lastEventKey: daily keys need the matching
                    // weekday, moon keys need today's date in the event group's date list.
                    if (PreparePanel.instance.BattleMode == "event")
                    {
						// DayOfWeek.ToString gives the English enum name, so lower-casing it
						// yields "monday" to "sunday", the values compared below.
						string today = Utils.DateTimeNow().DayOfWeek.ToString().ToLower();
	                    switch (GameManager.instance.lastEventKey)
						{
                            case "daily_mon_1":
                            case "daily_mon_2":
                            if (today != "monday")
							{
								// The message names the event group read from the vortex
								// container's daily_dungeon_group_id field, so that field must be
								// set for daily events.
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            case "daily_tue_1":
                            case "daily_tue_2":
                            if (today != "tuesday")
							{
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            case "daily_wed_1":
                            if (today != "wednesday")
							{
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            case "daily_thu_1":
                            if (today != "thursday")
							{
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            case "daily_fri_1":
                            if (today != "friday")
							{
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            // The weekend key passes on Saturday or Sunday and fails on any
                            // weekday.
                            case "daily_weekend_1":
							if (today != "saturday" && today != "sunday")
							{
								MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_" + VortexPanel.instance.vortexContainer.Data["daily_dungeon_group_id"].AsInt)));
								BeginCancel();
								return;
							}
							break;
                            case "fullmoon":
							// Today is formatted as four-digit year, abbreviated month name and
							// two-digit day, and must match an entry in the FullMoon list exactly;
							// the month name follows the current culture.
							if (!GameManager.instance.EventGroupData.FullMoon.Contains(Utils.DateTimeNow().ToString("yyyy-MMM-dd")))
							{
                                MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_7")));
								BeginCancel();
								return;
							}
							break;
                            case "newmoon":
							if (!GameManager.instance.EventGroupData.NewMoon.Contains(Utils.DateTimeNow().ToString("yyyy-MMM-dd")))
							{
                                MessageBoxPanel.instance.Show(Localization.Get("cannot_begin"), Localization.Get("invalid_day_for_event", Localization.Get("data_event_group_name_8")));
								BeginCancel();
								return;
							}
							break;
						}
                    }

                    // A requirement above the player's maximum AP can never be met, so a plain
                    // message is shown instead of the AP warning panel, which is used only when
                    // current AP is short.
                    if (GameManager.instance.UserObj.Ap.Max < PreparePanel.instance.AP)
                    {
                        MessageBoxPanel.instance.Show(Localization.Get("need_x_ap", PreparePanel.instance.AP));
                        // The message box panel depth is set to one above the team scroll view's
                        // panel so it draws in front of it.
                        MessageBoxPanel.instance.GetComponent<UIPanel>().depth = TeamScrollView.GetComponent<UIPanel>().depth + 1;

                        BeginCancel();
                        return;
                    }
                    else if (GameManager.instance.UserObj.Ap.Current < PreparePanel.instance.AP)
                    {
                        //Replace panel.
                        GameManager.instance.LoadApWarningPanel(TeamScrollView.gameObject);

                        BeginCancel();
                        return;
                    }
                    // The battle mode chosen on the prepare panel is copied to GameManager only
                    // after every check has passed.
                    GameManager.instance.BattleMode = PreparePanel.instance.BattleMode;

                    if (RenderCoroutine != null)
                        StopCoroutine(RenderCoroutine);

                    if (PreparePanel.instance.BattleMode == "event_sp")
                    {
                        // For special events the cutscene check runs last; when it returns true
                        // the launch is cancelled and no battle is loaded here.
                        if (VortexPanel.instance.vortexQuestContainer.SpecialEvent.Cutscene())
                        {
                            BeginCancel();
                            return;
                        }
                    }

                    GameManager.instance.LoadBattle();
                    break;
                default:
                    // Begin is only expected from the Quest or Vortex page; any other page throws.
                    throw new UnityException("Unknown navigation case for button begin");
            }
            
            
        }
    }

    /// <summary>
    /// Undoes Begin's lock: the small loading panel is hidden right away and the button re-enabled
    /// a quarter second later.
    /// </summary>
    void BeginCancel()
    {
        LoadingPanel.instance.Hide();
        Utils.DoNextSecs(0.25f, () =>
        {
            // The button is checked first because the delayed callback may run after the panel has
            // been destroyed.
            if (BeginButton)
                BeginButton.isEnabled = true;
        });
    }

    /// <summary>
    /// Handle of the running Render coroutine, or null; Show replaces it, while Begin and OnDestroy
    /// stop it.
    /// </summary>
    public Coroutine RenderCoroutine;

    public void SetOnCenter()
    {
        // Team grid centering drives team selection: onCenter sets the team and repaints,
        // onFinished re-enables buttons, and drag start disables them.
        TeamGrid.GetComponent<UICenterOnChild>().onCenter = TeamSelectedOnCenter;
        TeamGrid.GetComponent<UICenterOnChild>().onFinished = TeamSelectedOnFinish;
        TeamScrollView.onDragStarted = TeamOnDragStarted;

        // The bag grid gets the same pattern, with centering setting ActiveBagID.
        BagGrid.GetComponent<UICenterOnChild>().onCenter = BagOnCenter;
        BagGrid.GetComponent<UICenterOnChild>().onFinished = BagOnFinish;
        BagScrollView.onDragStarted = BagOnDragStarted;        
    }
    
    /// <summary>
    /// Points every child's UIDragScrollView at TeamScrollView so dragging any team entry scrolls
    /// the team list.
    /// </summary>
    void SetTeamScrollView(GameObject obj)
    {
        foreach (Transform child in obj.transform)
            child.GetComponentInChildren<UIDragScrollView>().scrollView = TeamScrollView;
    }
    
    /// <summary>
    /// Team ID as of the last finished centering, so TeamSelectedOnFinish repaints and logs only
    /// when the team changed.
    /// </summary>
    int ActiveTeamIDBefore;
    
    /// <summary>
    /// Fills the two reserve widgets from storage indices 5 and 6 of the current team; a null ID
    /// there means an empty reserve slot.
    /// </summary>
    void RenderReserve()
    {
        var team = GameManager.instance.UserObj.OUnit.CurrentTeam;
        var familyID = team.ListFamilyID;
        if (team.TeamUnitStorageID[5] != null) {
            // The nullable storage ID is cast to int and resolved through OUnit.Unit both for the
            // unit info and for the icon lookup by CodeName.
            Reserves[0].setUnitInfo(GameManager.instance.UserObj.OUnit.Unit((int)team.TeamUnitStorageID[5]));
            Reserves[0].setImage(IconManager.instance.Get(GameManager.instance.UserObj.OUnit.Unit((int)team.TeamUnitStorageID[5]).Data.CodeName, "unit"));
        }
        else {
            Reserves[0].setEmpty();
        }
        if (team.TeamUnitStorageID[6] != null) {
            Reserves[1].setUnitInfo(GameManager.instance.UserObj.OUnit.Unit((int)team.TeamUnitStorageID[6]));
            Reserves[1].setImage(IconManager.instance.Get(GameManager.instance.UserObj.OUnit.Unit((int)team.TeamUnitStorageID[6]).Data.CodeName, "unit"));
        }
        else {
            Reserves[1].setEmpty();
        }
    }
    
    /// <summary>
    /// Fired when centering ends; the buttons disabled at drag start come back here whether or not
    /// the team changed.
    /// </summary>
    void TeamSelectedOnFinish()
    {
        TeamManageButton.isEnabled = true;
        RaceJobButton.isEnabled = true;
        if (ActiveTeamIDBefore != GameManager.instance.UserObj.ActiveTeamID)
        {
            Paint();
   	        RenderReserve();
            ActiveTeamIDBefore = GameManager.instance.UserObj.ActiveTeamID;

            GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "QuestChangeTeam", 1);
        }
    }

    /// <summary>
    /// While dragging, the manage buttons are off and both reserves blanked, since the centered
    /// team is not yet known.
    /// </summary>
    void TeamOnDragStarted()
    {
        TeamManageButton.isEnabled = false;
        RaceJobButton.isEnabled = false;
        Reserves[0].setEmpty();
        Reserves[1].setEmpty();
    }
    
    //centering team
    void TeamSelectedOnCenter(GameObject TeamSelect)
    {
        // The centered entry's TeamInfo decides the active team, so arrow-button clicks also end
        // here once the grid centers.
        GameManager.instance.UserObj.ActiveTeamID = TeamSelect.GetComponent<TeamInfo>().TeamID;
        Paint();
        RenderReserve();
    }

    void Paint()
    {
        // Refreshes the team label, page marker, leader skill, partner skill and restriction state
        // for the active team; called on each centering.
        LabelTeam.text = Localization.Get("team") + " " + GameManager.instance.UserObj.ActiveTeamID;
        SetPage(UnitPage.GetChild(0), GameManager.instance.UserObj.ActiveTeamID);
        LeaderSkill.text = "Leader Skill : " + GameManager.instance.UserObj.OUnit.CurrentTeam.LeaderSkill;
        PreparePanel.instance.SetPartnerSkill(FriendSkill);
        UpdateRestrict();
    }

    /// <summary>
    /// Gathers the distinct elements, rarities and genders of the team units, the player character
    /// and the partner, then tests them against each rule in the restrict object. The first failed
    /// rule's message is shown and Begin blocked; with no restrict object, or with every rule met,
    /// the warning is hidden and Begin enabled.
    /// </summary>
    public void UpdateRestrict()
    {
        if (Utils.IsSetJSONObject(PreparePanel.instance.Restrict))
        {
            List<string> failed = new List<string>();
            List<string> element = new List<string>();
            List<int> rarity = new List<int>();
            List<string> sex = new List<string>();
            List<int?> cost = new List<int?>();
            cost.Add(GameManager.instance.UserObj.OUnit.Team(GameManager.instance.UserObj.ActiveTeamID).Cost);
            // Null entries in TeamUnitStorageID are skipped, so empty team slots add no element,
            // rarity or gender.
            for (int i = 0; i < GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID.Count; i++)
            {
                if (GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID[i] != null)
                {
                    UnitData unit = GameManager.instance.UserObj.OUnit.Unit((int)GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID[i]).Data;
                    element.AddIfNotExist(unit.Element.AsString());
                    rarity.AddIfNotExist(unit.Rarity);
                    sex.AddIfNotExist(unit.Gender.AsString());
                }
            }
            
            // The player character always counts, using its element, its current job's rarity and
            // its gender.
            element.AddIfNotExist(GameManager.instance.UserObj.Character.element.AsString());
            rarity.AddIfNotExist(GameManager.instance.UserObj.Character.CurrentJob.Data.Rarity);
            sex.AddIfNotExist(GameManager.instance.UserObj.Character.Gender.AsString());

            // An NPC partner is read from UnitData by PartnerID; any other partner type is read
            // from PartnerAvatar's race, job and gender.
            if (PreparePanel.instance.partnerType == PreparePanel.PartnerType.NPC)
            {
                UnitData partner = GameManager.instance.UnitData.get(PreparePanel.instance.PartnerID);
                element.AddIfNotExist(partner.Element.AsString());
                rarity.AddIfNotExist(partner.Rarity);
                sex.AddIfNotExist(partner.Gender.AsString());
            }
            else
            {
                element.AddIfNotExist(PreparePanel.instance.PartnerAvatar.Race.Element.AsString());
                rarity.AddIfNotExist(PreparePanel.instance.PartnerAvatar.Job.Rarity);
                sex.AddIfNotExist(PreparePanel.instance.PartnerAvatar.Gender.AsString());
            }
            
            // Rules are tested in the order of the keys in the rule object; failed keeps each key
            // once and in that order.
            foreach (var key in PreparePanel.instance.Restrict["rule"].AsObject.Keys)
            {
                switch (key)
                {
                    case RestrictType.limit_element:
                        // Fails if any collected element is missing from the allowed array; a rule
                        // whose value is not a set array never fails.
                        foreach(string item in element)
                        {
                            if (Utils.IsSetJSONArray(PreparePanel.instance.Restrict["rule"][RestrictType.limit_element]) && !PreparePanel.instance.Restrict["rule"][RestrictType.limit_element].AsArray.Contain(item))
                            {
                                failed.AddIfNotExist(key);
                            }
                        }
                        break;
                    case RestrictType.limit_job:
                         // Only the player character's current job ID is checked, as a string,
                         // against the allowed list.
                         if (Utils.IsSetJSONArray(PreparePanel.instance.Restrict["rule"][RestrictType.limit_job]) && !PreparePanel.instance.Restrict["rule"][RestrictType.limit_job].AsArray.Contain(GameManager.instance.UserObj.Character.CurrentJobID.ToString()))
                        {
                            failed.AddIfNotExist(key);
                        }
                        break;
                    case RestrictType.limit_rarity:
                        // The rule value is a maximum rarity: with a limit of 4 and collected
                        // rarities 3 and 5, rarity 5 is over the limit and the rule fails.
                        foreach(int item in rarity)
                        {
                            if (PreparePanel.instance.Restrict["rule"][RestrictType.limit_rarity] != null && PreparePanel.instance.Restrict["rule"][RestrictType.limit_rarity].AsInt < item)
                            {
                                failed.AddIfNotExist(key);
                            }
                        }
                        break;
                    case RestrictType.limit_sex:
                        foreach (string item in sex)
                        {
                            if (Utils.IsSetJSONArray(PreparePanel.instance.Restrict["rule"][RestrictType.limit_sex]) && !PreparePanel.instance.Restrict["rule"][RestrictType.limit_sex].AsArray.Contain(item))
                            {
                                failed.AddIfNotExist(key);
                            }
                        }
                        break;
                    case RestrictType.limit_cost:
						// Fails when the active team's total cost is above the limit; a cost equal
						// to the limit passes.
						if(PreparePanel.instance.Restrict["rule"][RestrictType.limit_cost] != null && PreparePanel.instance.Restrict["rule"][RestrictType.limit_cost].AsInt < GameManager.instance.UserObj.OUnit.Team(GameManager.instance.UserObj.ActiveTeamID).Cost)
                        {
                            failed.AddIfNotExist(key);
                        }
                        break;
                    default:
                        // Unknown rule keys are logged and otherwise ignored, so they never block
                        // Begin.
                        Debug.LogError("Unknown Restrict type:" + key);
                        break;
                }
            }

            if (failed.Count > 0)
            {
                // The message key is "prepare_" plus the first failed rule name, so each rule name
                // needs a matching localization entry.
                ConditionLabel.text = Localization.Get("prepare_" + failed[0]); // first element only
                Utils.Show(ConditionContainer);

                BeginButton.isEnabled = false;
            }
            else
            {
                Utils.Hide(ConditionContainer);

                BeginButton.isEnabled = true;
            }
            
        }
        else
        {
            Utils.Hide(ConditionContainer);

            BeginButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Shows the Selected child of the one marker whose object name parses to Target and hides it
    /// on the rest; every child must be named with a plain integer, since int.Parse throws
    /// otherwise.
    /// </summary>
    void SetPage(Transform obj, int Target)
    {
        for (int i = 0; i < obj.childCount; i++)
        {
            Transform child = obj.GetChild(i);
            if (int.Parse(child.gameObject.name) == Target)
                Utils.Show(child.FindChild("Selected").gameObject);
            else
                Utils.Hide(child.FindChild("Selected").gameObject);
        }
    }
    
    void BagOnDragStarted()
    {
        BagManageButton.isEnabled = false;
    }

    /// <summary>
    /// Bag entries are named "Bag n": the label swaps "Bag" for the localized word, and n, once the
    /// prefix is stripped, becomes ActiveBagID.
    /// </summary>
    void BagOnCenter(GameObject go)
    {
        LabelBag.text = go.name.Replace("Bag", Localization.Get("bag"));
        GameManager.instance.UserObj.ActiveBagID = int.Parse(go.name.Replace("Bag ", ""));
        SetPage(ItemPage.GetChild(0), GameManager.instance.UserObj.ActiveBagID);
    }

    void BagOnFinish()
    {
        BagManageButton.isEnabled = true;
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "QuestChangeBag", 1);
    }
    /// <summary>
    /// Refills the active bag's stored set, then rebuilds the whole bag grid so the new counts
    /// show.
    /// </summary>
    public void FillUpBag()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // The set is looked up by the active bag ID as a string, the same keys renderBag reads.
        GameManager.instance.UserObj.OItem.Sets[GameManager.instance.UserObj.ActiveBagID.ToString()].Refill();
        RenderBag();
    }
    /// <summary>
    /// Opens the bag item editor as a child of this controller's parent, then on load sets
    /// navigation and prepare state, anchors and animates the panel, and sets RenderBag as the
    /// editor's done callback.
    /// </summary>
    public void ManageBag()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
		Utils.InstantiateEasy(transform.parent.gameObject, "Main/BagSelectItemContainer", (Panel) =>
        {
            // GoTo runs before Current is read, so the prepare state is set from the page as it
            // stands after GoTo; pages other than Quest and Vortex leave the state unchanged.
            Navigation.instance.GoTo();
            switch (Navigation.instance.Current)
            {
                case Navigation.GamePage.Quest:
                case Navigation.GamePage.Vortex:
                    PreparePanel.instance.CurrentState = PreparePanel.PrepareState.ManageBag;
                    break;
            }
            Navigation.instance.setLabel();
            UIPanel panel = Panel.GetComponent<UIPanel>();
            Navigation.instance.BringToFront(panel);
            // Zero offsets anchor the new panel to fill this controller's parent, with anchors
            // updated on start and reset at once.
            panel.SetAnchor(transform.parent.gameObject, 0, 0,0, 0);
            panel.updateAnchors = UIRect.AnchorUpdate.OnStart;
            panel.ResetAndUpdateAnchors();
            UIWidget container = panel.transform.GetChild(0).GetComponent<UIWidget>();
            PageController.instance.AnimateSubPageForword(gameObject, container.gameObject, BagSelectItemContainer.instance.Render, () => {});
            // The bag grid is rebuilt after editing so it shows the changed contents.
            BagSelectItemContainer.instance.OnDone = RenderBag;
        });
    }

    public void ButtonTeamManage()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // Marks units as possibly changed so the next Begin posts them before its checks.
        UpdateUnitInfo = true;
        PreparePanel.instance.Show(PreparePanel.PrepareState.ManageTeam);

        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "TeamManage", 1);
    }

	public void ButtonEditRaceJob() {
		PreparePanel.instance.ButtonEditRaceJob ();

		GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "EditRaceJob", 1);
	}

    void ButtonPartner()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        Navigation.instance.GoTo();
        PreparePanel.instance.Show(PreparePanel.PrepareState.PartnerSelect);
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "SelectNewFriend", 1);
    }

    //TeamScrolling
    public void TeamButtonLeftClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // Team IDs wrap within 1 to 10: Left from team 1 goes to 10, from 5 to 4; Right from 10
        // goes to 1.
        if (GameManager.instance.UserObj.ActiveTeamID == 1)
        {
            GameManager.instance.UserObj.ActiveTeamID = 10;
        }
        else
        {
            GameManager.instance.UserObj.ActiveTeamID--;
        }
        // Centering the grid child found through teamKeyMapper fires TeamSelectedOnCenter, which
        // repaints for the new team.
        TeamScrollView.centerOnChild.CenterOn(TeamGrid.transform.GetChild(teamKeyMapper[GameManager.instance.UserObj.ActiveTeamID]));
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "TeamLeftButton", 1);
    }

    public void TeamButtonRightClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        if (GameManager.instance.UserObj.ActiveTeamID == 10)
        {
            GameManager.instance.UserObj.ActiveTeamID = 1;
        }
        else
        {
            GameManager.instance.UserObj.ActiveTeamID++;
        }
        TeamScrollView.centerOnChild.CenterOn(TeamGrid.transform.GetChild(teamKeyMapper[GameManager.instance.UserObj.ActiveTeamID]));
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "TeamRightButton", 1);
    }

    //BagScrolling
    public void BagButtonLeftClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        // Bag IDs wrap within 1 to 10 the same way as teams; Left from bag 1 goes to bag 10.
        if (GameManager.instance.UserObj.ActiveBagID == 1)
        {
            GameManager.instance.UserObj.ActiveBagID = 10;
        }
        else
        {
            GameManager.instance.UserObj.ActiveBagID--;
        }
        // The entry is found by its "Bag n" name, not by index, because renderBag orders the grid
        // starting from the active bag.
        BagScrollView.centerOnChild.CenterOn(BagGrid.transform.FindChild("Bag " + GameManager.instance.UserObj.ActiveBagID));
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "BagLeftButton", 1);
    }

    public void BagButtonRightClick()
    {
        SoundManager.SFX.Play(SoundManager.SFX.OK);
        if (GameManager.instance.UserObj.ActiveBagID == 10)
        {
            GameManager.instance.UserObj.ActiveBagID = 1;
        }
        else
        {
            GameManager.instance.UserObj.ActiveBagID++;
        }
        BagScrollView.centerOnChild.CenterOn(BagGrid.transform.FindChild("Bag " + GameManager.instance.UserObj.ActiveBagID));
        GoogleAnalyticsV4.instance.LogEvent("Quest", "Prepare", "BagRightButton", 1);
    }

    /// <summary>
    /// Empties and drops both thumbnail caches and stops any running Render; renderBag, started on
    /// GameManager, is not stopped here.
    /// </summary>
    private void OnDestroy()
    {
        aJobThumbnail.Clear();
        aJobThumbnail = null;
        aUnitThumbnail.Clear();
        aUnitThumbnail = null;
        if (RenderCoroutine != null)
            StopCoroutine(RenderCoroutine);
    }
}
