/*
 * Each time it is enabled, it fetches the player's records, loads the row prefab and rebuilds the
 * grid with one RecordBar per array entry (badge, codename, point). The analytics screen is logged
 * in the request callback, independently of the prefab load.
 */
using UnityEngine;
using SimpleJSON;

public class RecordContainer : MonoBehaviour
{
    public UIGrid Grid;

    void OnEnable()
    {
        LoadingPanel.instance.ShowSmall();

        RequestHelper.sendRequest(ConfigUrl.UserRecord, (data) =>
        {
            Utils.LoadAsync("Main/Record", Record =>
            {
                Utils.ClearGrid(this.Grid);

                foreach (JSONNode json in data.AsArray)
                {
                    GameObject item = (GameObject)Instantiate(Record);
                    this.Grid.AddChild(item.transform);
                    item.GetComponent<RecordBar>().SetInfo(json["badge"].AsString, json["db"]["codename"].AsString, json["point"].AsInt);
                }

                // Repositioning waits one frame so the newly added rows are laid out together.
                Utils.DoNextFrame(() =>
                {
                    this.Grid.Reposition();
                });
                LoadingPanel.instance.Hide();
            });

            if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0) {
                GoogleAnalyticsV4.instance.LogScreen("Record");
            }
        });
    }
}
