/*
 * Shows a mission list with daily, weekly and monthly tabs built from the matching sections of
 * UserObj.Mission. Each tab click records its name in current, disables its own button, rebuilds
 * the grid with one MissionItem per mission key, and repositions the grid and scroll view a frame
 * later. Refresh re-inits the rows already in the grid for current, so a tab must be built first;
 * Show does this by opening the daily tab. UpdateNotification sets each tab's dot from the same
 * data.
 */
using UnityEngine;
using SimpleJSON;

public class MissionContainer : MonoBehaviour {
	public GameObject Container;
    public UILabel Title;
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public UIButton DailyButton;
	public GameObject DailyNotification;
	public UIButton WeeklyButton;
	public GameObject WeeklyNotification;
	public UIButton MonthlyButton;
	public GameObject MonthlyNotification;

    public GameObject MissionItemPrototype;

	/// <summary>
	/// The tab shown now, "daily", "weekly" or "monthly". The tab clicks set it and Refresh reads
	/// it.
	/// </summary>
	private string current;

	public void Show() {
		Utils.Show(Container);

        // Anchors the container between the top (relative 1) and bottom (relative 0) edges of the
        // object tagged ContainerExcludeMenu, with no pixel offset. That tagged object must exist
        // in the scene.
        Transform containerExclideMenu = GameObject.FindGameObjectWithTag("ContainerExcludeMenu").transform;
        Container.GetComponent<UIWidget>().topAnchor.Set(containerExclideMenu, 1f, 0);
        Container.GetComponent<UIWidget>().bottomAnchor.Set(containerExclideMenu, 0f, 0);

		// Opens on the daily tab, which also sets current before any Refresh.
		DailyButtonClick();

        UpdateNotification();
	}

    /// <summary>
    /// A tab's dot is on when at least one of its missions is complete but not yet received. Each
    /// loop stops at the first match.
    /// </summary>
    public void UpdateNotification() {
        bool hasNotification = false;
        foreach (JSONClass child in GameManager.instance.UserObj.Mission["daily"].Children) {
            if (!child["recieve"].AsBool && child["complete"].AsBool) {
                hasNotification = true;
                break;
            }
        }
        DailyNotification.SetActive(hasNotification);

        hasNotification = false;
        foreach (JSONClass child in GameManager.instance.UserObj.Mission["weekly"].Children) {
            if (!child["recieve"].AsBool && child["complete"].AsBool) {
                hasNotification = true;
                break;
            }
        }
        WeeklyNotification.SetActive(hasNotification);

        hasNotification = false;
        foreach (JSONClass child in GameManager.instance.UserObj.Mission["monthly"].Children) {
            if (!child["recieve"].AsBool && child["complete"].AsBool) {
                hasNotification = true;
                break;
            }
        }
        MonthlyNotification.SetActive(hasNotification);
    }

	public void Hide() {
		Utils.Hide(Container);
	}

    public void DailyButtonClick() {
        current = "daily";
        Title.text = Localization.Get("daily_mission_title");
		// The active tab's button is disabled so it cannot be clicked again, and the other two are
		// enabled.
		DailyButton.isEnabled = false;
		WeeklyButton.isEnabled = true;
		MonthlyButton.isEnabled = true;

		// Old rows are cleared, then one MissionItem is created per mission key, in the order the
		// JSON object yields its keys.
		Utils.ClearGrid(Grid);
        foreach (var key in GameManager.instance.UserObj.Mission["daily"].AsObject.Keys) {
            JSONClass item = GameManager.instance.UserObj.Mission["daily"][key].AsObject;
			GameObject newMission = Instantiate(MissionItemPrototype) as GameObject;
			Grid.AddChild(newMission.transform);
            newMission.GetComponent<MissionItem>().Init("daily", key);
		}
		// The grid layout and scroll reset run one frame after the rows are added.
		Utils.DoNextFrame(() => {
			Grid.Reposition ();
			ScrollView.ResetPosition();
		});
    }

    public void WeeklyButtonClick() {
        current = "weekly";
        Title.text = Localization.Get("weekly_mission_title");
		DailyButton.isEnabled = true;
		WeeklyButton.isEnabled = false;
		MonthlyButton.isEnabled = true;

		Utils.ClearGrid(Grid);
        foreach (var key in GameManager.instance.UserObj.Mission["weekly"].AsObject.Keys) {
            JSONClass item = GameManager.instance.UserObj.Mission["weekly"][key].AsObject;
			GameObject newMission = Instantiate(MissionItemPrototype) as GameObject;
			Grid.AddChild(newMission.transform);
            newMission.GetComponent<MissionItem>().Init("weekly", key);
		}
		Utils.DoNextFrame(() => {
			Grid.Reposition ();
			ScrollView.ResetPosition();
		});
	}

	public void MonthlyButtonClick() {
        current = "monthly";
        Title.text = Localization.Get("monthly_mission_title");
        DailyButton.isEnabled = true;
		WeeklyButton.isEnabled = true;
		MonthlyButton.isEnabled = false;

        Utils.ClearGrid(Grid);
        foreach (var key in GameManager.instance.UserObj.Mission["monthly"].AsObject.Keys) {
            JSONClass item = GameManager.instance.UserObj.Mission["monthly"][key].AsObject;
            GameObject newMission = Instantiate(MissionItemPrototype) as GameObject;
			Grid.AddChild(newMission.transform);
            newMission.GetComponent<MissionItem>().Init("monthly", key);
        }
        Utils.DoNextFrame(() => {
			Grid.Reposition ();
			ScrollView.ResetPosition();
		});
    }

    /// <summary>
    /// Re-inits the existing rows in place instead of rebuilding them: the i-th grid child gets the
    /// i-th key of current. The grid must therefore still hold at least as many rows, in the same
    /// order, as the last tab build made.
    /// </summary>
    public void Refresh() {
        int i = 0;
        foreach (var key in GameManager.instance.UserObj.Mission[current].AsObject.Keys) {
            JSONClass item = GameManager.instance.UserObj.Mission[current][key].AsObject;
            Grid.GetChild(i++).GetComponent<MissionItem>().Init(current, key);
        }
	}
}
