/*
 * Runs the in-battle pause menu as a static instance. Show hides the battle UI through
 * BattleManager.HideChildsByName, and HideOther restores it with ShowChildsByName using the same
 * name list, so the two lists must stay identical. Menu buttons open matching submenus or, for
 * GiveUp, a confirmation that leads to QuitBattle, which reports the loss where needed and returns
 * to the Main scene.
 */
using UnityEngine;
using SimpleJSON;

public class BattleMenuPanel : MonoBehaviour
{
    public static BattleMenuPanel instance;
    public GameObject Container;
    public GameObject NavigationBarContainer;
    
    public GameObject MenuContainer;

    [HideInInspector]
    public bool isShowing = false;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Hides each Container child except Overlay so that only the navigation bar and menu show.
    /// </summary>
    public void Show()
    {
        isShowing = true;

        Transform t = Container.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (child.name != "Overlay")
                Utils.Hide(child.gameObject);
        }

        Utils.Show(NavigationBarContainer, MenuContainer, Container);
        BattleManager.instance.HideChildsByName(new string[] { "EnemyHpContainer", "BossHPContainer", "ActionButtonContainer", "DragableUnitContainer", "DragableUnitBackground",
            "UnitContainer", "DamageContainer", "SpeedLine", "CutSceneContainer", "ItemContainer"
        });
    }

    public void Hide()
    {
        HideOther();
    }

    /// <summary>
    /// HideChildsByName recorded only children that were active, so battle UI that was already
    /// hidden stays hidden.
    /// </summary>
    public void HideOther(bool PlayCancleSFX)
    {
        if (PlayCancleSFX)
            SoundManager.SFX.Play(SoundManager.SFX.Cancel, false);
        isShowing = false;
        Utils.Hide(Container);
        BattleManager.instance.ShowChildsByName(new string[] { "EnemyHpContainer", "BossHPContainer", "ActionButtonContainer", "DragableUnitContainer", "DragableUnitBackground",
            "UnitContainer", "DamageContainer", "SpeedLine", "CutSceneContainer", "ItemContainer"
        });
    }

	public void HideOther()
	{
		HideOther (true);
	}



	public void HideSelf(GameObject _self)
	{
		SoundManager.SFX.Play(SoundManager.SFX.Cancel);
		Utils.Show(NavigationBarContainer, MenuContainer);
		Utils.Hide(_self);
	}

    /// <summary>
    /// Any button other than GiveUp needs a Container child named after it plus Container; if none
    /// exists, FindChild returns null and the next access throws.
    /// </summary>
    public void OnMenuClick(GameObject Menu)
    {
        switch (Menu.name)
        {
            case "GiveUp":
                SoundManager.SFX.Play(SoundManager.SFX.Cancel);
                MessageBoxPanel.instance.Show("是否投降？", Localization.Get("are_you_sure"), MessageBoxPanel.Type.YesNo, delegate
                {
                    QuitBattle();
                });
                break;
            default:
                SoundManager.SFX.Play(SoundManager.SFX.OK);
                Utils.Hide(NavigationBarContainer, MenuContainer);
                Utils.Show(Container.transform.FindChild(Menu.name + "Container").gameObject);
                break;
        }
    }

    /// <summary>
    /// Arena battles report a loss, friend battles load Main with no request, and other modes send
    /// a give-up request keyed by enterKey. SendRequestComplete is called without the response
    /// data.
    /// </summary>
    private void QuitBattle()
    {
        if (GameManager.instance.BattleMode == "arena")
        {
            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.ArenaResult, data => SendRequestComplete(), new JSONClass()
            {
                {"json", new JSONClass(){
                    {"enter_id", BattleManager.instance.DungeonEnterID},
                    {"result", "lose"},
                    {"log", string.Empty},
                    {"lua_version", BattleManager.instance.IOProxy.LuaVersion.ToString()}
                }.ToString()}
            });
        }
        else if (GameManager.instance.BattleMode == "friend")
        {
            SceneController.instance.LoadLevel("Main", GameManager.instance.BattleMode);
        }
        else
        {
            JSONArray jsonArray = new JSONArray();
            jsonArray.Add(new JSONClass() { {"asdf","asdf"} });
            JSONArray jsonArray2 = new JSONArray();
            jsonArray2.Add(new JSONClass() { {"asdf","asdf"} });
            JSONClass jsonClass = new JSONClass() {
                {enterKey, BattleManager.instance.DungeonEnterID},
                {"a_bag", BattleManager.instance.Inventory},
                {"wave_id", BattleManager.instance.CurrentWave.ToString()},
                {"a_wave", jsonArray},
                {"a_pattern", jsonArray2},
                {"lua_version", BattleManager.instance.IOProxy.LuaVersion.ToString()}
            };
            LoadingPanel.instance.ShowSmall();
            RequestHelper.sendRequest(ConfigUrl.GiveUP, data => SendRequestComplete(), new JSONClass()
            {
                {"json", jsonClass.ToString()}
            });
        }
    }

    /// <summary>
    /// Hides the small loading indicator opened before each request, then returns to Main.
    /// </summary>
    private void SendRequestComplete()
    {
        LoadingPanel.instance.Hide();
        SceneController.instance.LoadLevel("Main", GameManager.instance.BattleMode);
    }

    /// <summary>
    /// Maps the battle mode to its enter-id field name. Arena and friend have no key and would
    /// throw, but QuitBattle handles those modes before reaching it.
    /// </summary>
    private string enterKey
    {
        get {
            switch (GameManager.instance.BattleMode)
            {
                case "quest":
                    return "dungeon_enter_id";
                case "event":
                case "event_damage_contest":
                    return "event_enter_id";
                case "event_sp":
                    return "sp_enter_id";
                case "unit_quest":
                    return "tier_enter_id";
                default:
                    throw new UnityException("Undefined EnterKey for Battlemode:" + GameManager.instance.BattleMode);
            }
            
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
