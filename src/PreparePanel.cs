/*
 * Runs a pre-battle preparation screen in stages. Enter stores the dungeon type, AP and optional
 * restriction JSON, then opens partner selection. A click on a friend, guest or NPC bar stores the
 * partner's type, ID and level text (plus avatar for friends and guests) and moves to the Prepare
 * stage. SetPartnerSkill, SetPartnerLogo and BattleMode read these fields back. Show reveals the
 * view for a stage and records CurrentState, which NavBackButton uses to step back; Hide destroys
 * the panel, and OnDestroy then clears the static instance.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class PreparePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no panel exists; SetPartnerSkill
    /// reads PartnerID through it.
    /// </summary>
    public static PreparePanel instance;

    public PartnerSelectController Partner;
    public QuestPrepareController Prepare;

    [HideInInspector]
    public int AP;
    [HideInInspector]
    public JSONClass Restrict;
    [HideInInspector]
    public PrepareState CurrentState;
    [HideInInspector]
    public DungeonType EnterType;
    [HideInInspector]
    public PartnerType partnerType;
    [HideInInspector]
    public Friend.Avatar PartnerAvatar;
    [HideInInspector]
    public long PartnerID;
    [HideInInspector]
    public string PartnerLevel;

    public enum DungeonType
    {
        QUEST,
        EVENT,
        UNIT_QUEST,
        EVENT_SP,
        DAMAGE_CONTEST
    }

    public enum PrepareState
    {
        PartnerSelect,
        Prepare,
        ManageBag,
        ManageTeam
    }

    public enum PartnerType
    {
        Friend,
        Guest,
        NPC
    }

    void Awake()
    {
        instance = this;
        // The panel starts fully hidden and shows nothing until Enter or Show runs.
        Utils.HideAllChild(transform);
    }

    public void Enter(DungeonType type, int ap)
    {
        Enter(type, ap, null);
    }

    public void Enter(DungeonType type, int ap, JSONClass restrict)
    {
        EnterType = type;
        AP = ap;
        Restrict = restrict;

        Show(PrepareState.PartnerSelect);
    }

    public void Show(PrepareState state)
    {
        Show(state, true);
    }

    public void Show(PrepareState state, bool hideOther)
    {
        // Passing false keeps the current views visible, as the ManageBag back transition does
        // when it returns to Prepare.
        if (hideOther) Utils.HideAllChild(transform);

        // The child named BG is shown for every state, so it must exist under this transform.
        Utils.Show(transform.FindChild("BG").gameObject);

        switch (state)
        {
            case PrepareState.PartnerSelect:
                Utils.Show(Partner.gameObject);
                // The quest map is hidden only when a quest panel is present.
                if (QuestPanel.instance != null) Utils.Hide(QuestPanel.instance.mapController.gameObject);
                Navigation.instance.setLabel(Localization.Get("select_partner"));
                break;

            case PrepareState.Prepare:
                Utils.Show(Prepare.gameObject);
                Navigation.instance.setLabel(Localization.Get("ready_to_go"));
                Prepare.Show();
                break;

            case PrepareState.ManageTeam:
                // Loads the team panel with an empty completion callback; CurrentState still
                // becomes ManageTeam, so back navigation can close it.
                Loader.teamPanel(gameObject, () =>
                {
                });
                break;
        }

        CurrentState = state;
    }

    public void ButtonEditRaceJob()
    {
        GameManager.instance.LoadEditRaceJob();
    }

    public void SetPartnerSkill(UILabel FriendSkill)
    {
        // The label is rebuilt on each call. NPC partners use the leader skill of the unit found
        // by PartnerID, friends use their avatar's job skill, and guests get a localized string.
        FriendSkill.text = "Friend Skill : ";
        switch (partnerType)
        {
            case PartnerType.NPC:
                FriendSkill.text += GameManager.instance.UnitData.get(instance.PartnerID).LeaderSkill.Description;
                break;

            case PartnerType.Friend:
                FriendSkill.text += PartnerAvatar.Job.LeaderSkill.Description;
                break;

            case PartnerType.Guest:
                FriendSkill.text += Localization.Get("friend_skill_guest");
                break;
        }
    }

    public void NPCBarClick(NPCBar bar)
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        partnerType = PartnerType.NPC;
        PartnerID = bar.ID;
        PartnerLevel = bar.Level.text;
        Show(PrepareState.Prepare);
    }

    public void FriendBarClick(FriendBar bar)
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        partnerType = PartnerType.Friend;
        PartnerAvatar = bar.Avatar;
        PartnerID = bar.ID;
        PartnerLevel = bar.CharacterLevel.text;

        Show(PrepareState.Prepare);
    }

    public void GuestBarClick(GuestBar bar)
    {
        SoundManager.SFX.Play(SoundManager.SFX.Menu);

        partnerType = PartnerType.Guest;
        PartnerAvatar = bar.Data.Avatar;
        Navigation.instance.GoTo();
        PartnerID = bar.ID;
        PartnerLevel = bar.CharacterLevel.text;

        Show(PrepareState.Prepare);
    }

    public void SetPartnerLogo(UISprite logo)
    {
        Utils.Show(logo.gameObject);

        // The sprite name comes from the lowercased enum name, so PartnerType.Guest gives
        // "label_unit_guest".
        logo.spriteName = "label_unit_" + partnerType.ToString().ToLower();
    }

    public string BattleMode
    {
        get
        {
            // For example, DAMAGE_CONTEST maps to "event_damage_contest"; a value outside these
            // five throws.
            switch (EnterType)
            {
                case DungeonType.EVENT: return "event";
                case DungeonType.EVENT_SP: return "event_sp";
                case DungeonType.QUEST: return "quest";
                case DungeonType.UNIT_QUEST: return "unit_quest";
                case DungeonType.DAMAGE_CONTEST: return "event_damage_contest";
                default: throw new UnityException("Unknown Battle mode");
            }
        }
    }

    public bool NavBackButton
    {
        get
        {
            // Reading this property performs the back step. From PartnerSelect it destroys the
            // panel and returns true. From Prepare it reopens partner selection. From ManageTeam
            // it returns to Prepare only if the team panel accepts its own back step. From
            // ManageBag it animates back to Prepare without hiding other children.
            switch (CurrentState)
            {
                case PrepareState.PartnerSelect: Hide(); return true;
                case PrepareState.Prepare: Show(PrepareState.PartnerSelect); break;
                case PrepareState.ManageTeam:
                    if (TeamPanel.instance.VortexNavBackButton)
                    {
                        TeamPanel.instance.Hide();
                        Show(PrepareState.Prepare);
                    }
                    break;

                case PrepareState.ManageBag:
                    PageController.instance.AnimateSubPageBackword(BagSelectItemContainer.instance.transform.GetChild(0).gameObject, Prepare.gameObject, delegate
                    {
                        Show(PrepareState.Prepare, false);
                    }, BagSelectItemContainer.instance.Hide); break;
            }
            return false;
        }
    }

    public void Hide()
    {
        if (TeamPanel.instance != null) TeamPanel.instance.Hide();
        // Restores the quest panel's container if one exists, otherwise the vortex panel's.
        if (QuestPanel.instance != null) Utils.Show(QuestPanel.instance.container);
        else if (VortexPanel.instance != null) Utils.Show(VortexPanel.instance.Container);
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        instance = null;
        // Frees assets that nothing references once this panel is gone.
        Resources.UnloadUnusedAssets();
    }
}
