/*
 * Fills one mission row from the user's mission JSON and handles its two actions. Init stores the
 * mission type and id, then shows the first reward's icon and text, the localized description and
 * the state controls. GetReward and GoTo later reread the same entry through those stored keys.
 * Claiming a reward posts to the server and refreshes the home panel's mission views in the
 * callback.
 */
using UnityEngine;
using SimpleJSON;

public class MissionItem : MonoBehaviour 
{
    public UI2DSprite Image;
    public GameObject EnhanceLabel;
    public UILabel DescriptionLabel;
    public UILabel RewardLabel;
    public GameObject GetButton;
    public GameObject Check;
    public GameObject GoButton;
    public UILabel ProgressLabel;
    public GameObject IconNew;

    /// <summary>
    /// Kept from Init; GetReward and GoTo depend on them, so Init must run first.
    /// </summary>
    string Type;
    string ID;

    public void Init(string type, string id)
    {
        Type = type;
        ID = id;

        Utils.Hide(EnhanceLabel);

        var data = GameManager.instance.UserObj.Mission[type][id].AsObject;
        // Only the first reward in the list is displayed.
        var reward = data["reward"][0].AsObject;

        switch (reward["type"].AsString)
        {
            case "enhancer":
                {
                    // Enhancer rewards always show unit id 1 with a "+1" suffix, ignoring any id
                    // in the reward.
                    var m = GameManager.instance.UnitData.get(1);
                    Image.sprite2D = IconManager.instance.Get(m.CodeName, "unit");
                    Utils.Show(EnhanceLabel);
                    RewardLabel.text = m.Name + " +1";
                    break;
                }
            case "unit":
                {
                    var m = GameManager.instance.UnitData.get(reward["id"].AsInt);
                    Image.sprite2D = IconManager.instance.Get(m.CodeName, "unit");
                    // The count suffix appears only above one: count 3 gives "Name x3", count 1
                    // gives just "Name".
                    RewardLabel.text = m.Name + (reward["count"].AsInt > 1 ? " x" + reward["count"].AsInt : string.Empty);
                    break;
                }
            // These names are exactly the aliases IconManager.Get(type) and GetText accept, so one
            // string picks both the icon and the label.
            case "arena_coin":
            case "arena_gem":
            case "gem":
            case "point":
            case "honor_pts":
            case "honor_point":
            case "honor":
            case "pearl":
            case "stardust":
            case "karma":
            case "zeny":
            case "money":
                {
                    Image.sprite2D = IconManager.instance.Get(reward["type"].AsString);
                    RewardLabel.text = IconManager.instance.GetText(reward["type"].AsString, reward["count"].AsInt);
                    break;
                }
            case "item":
            case "inventory":
                {
                    var m = GameManager.instance.ItemData.get(reward["id"].AsInt);
                    Image.sprite2D = IconManager.instance.Get(m.Codename, "item");
                    // Unlike units, items always show the count, so a single item reads "Name x"
                    // followed by the formatted 1.
                    RewardLabel.text = m.Name + " x" + Utils.NumberFormat(reward["count"].AsInt);
                    break;
                }
            default:
                // An unknown type only logs; the image and reward label keep whatever they held
                // before.
                Debug.LogError("Cannot find reward type: " + data["reward"][0]["type"].AsString);
                break;
        }

        DescriptionLabel.text = Localization.Get(data["codename"].AsString);

        // State checks run in priority order: already received, then completed, then has a warp
        // target, otherwise progress only.
        if (data["recieve"].AsBool)
        {
            Utils.Show(Check);
            Utils.Hide(new GameObject[] { GetButton, GoButton });
        }
        else if (data["complete"].AsBool)
        {
            Utils.Show(GetButton);
            Utils.Hide(new GameObject[] { Check, GoButton });
        }
        else if (data.HasKey("warp_to"))
        {
            Utils.Show(GoButton);
            Utils.Hide(new GameObject[] { Check, GetButton });
            ProgressLabel.text = data["progess"].AsString;
        }
        else
        {
            // Without a warp target the buttons' visibility is left untouched and only the
            // progress text is set.
            ProgressLabel.text = data["progess"].AsString;
        }

        // Shows the new badge only the first time a beginner mission with this id is initialized,
        // because the PlayerPrefs flag is set to 1 right away.
        if (Type == "beginner"
            && PlayerPrefs.GetInt("mission_beginner_" + id, 0) == 0)
        {
            Utils.Show(IconNew);
            PlayerPrefs.SetInt("mission_beginner_" + id, 1);
        }
    }

    public void GetReward()
    {
        // The small loading indicator stays up until the server callback finishes refreshing the
        // mission lists.
        LoadingPanel.instance.ShowSmall();
        RequestHelper.sendRequest(ConfigUrl.GetMissionReward(Type, ID), a =>
        {
            // On Home
            if (HomePanel.instance)
            {
                HomePanel.instance.UpdateMission();
            }

            // On Mission
            if (Type == "beginner")
            {
                HomePanel.instance.BeginnerMission.Refresh(true);

                // Hides the beginner panel when the beginner list holds exactly one entry and the
                // panel is currently visible.
                if (GameManager.instance.UserObj.Mission["beginner"].Count == 1
                    && HomePanel.instance && HomePanel.instance.BeginnerMission.Container.activeInHierarchy)
                {
                    HomePanel.instance.BeginnerMission.Hide();
                }
            }
            else
            {
                HomePanel.instance.NormalMission.UpdateNotification();
                HomePanel.instance.NormalMission.Refresh();
            }

            LoadingPanel.instance.Hide();
        });
    }

    public void GoTo()
    {
        var data = GameManager.instance.UserObj.Mission[Type][ID].AsObject;
        // Lowercased, so the warp_to value matches regardless of case; unrecognized values do
        // nothing.
        switch (data["warp_to"].AsString.ToLower())
        {
            case "map":
                GameManager.instance.LoadQuestPanel();
                break;
            case "dimension gate":
                GameManager.instance.LoadVortextPanel();
                break;
            case "town":
                GameManager.instance.LoadTownPanel();
                break;
            case "unit":
                GameManager.instance.LoadUnitPanel();
                break;
            case "arena":
                GameManager.instance.LoadArenaPanel();
                break;
            case "friend":
                FriendPanel.instance.Show();
                break;
            case "summon honor":
                GameManager.instance.LoadSummonPanel();
                break;
            case "summon rare":
                // The hook must be set before loading so that Next runs once the summon panel is
                // ready.
                GameManager.instance.AfterLoadSummonPanel = () => SummonPanel.instance.Next();
                GameManager.instance.LoadSummonPanel();
                break;
            case "shop":
                ShopPanel.instance.Show();
                break;
        }
    }
}
