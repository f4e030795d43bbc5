/*
 * Shows the player's invitable Facebook friends in a paged, searchable grid of two-column cells
 * and sends invites to the selected ones. OnEnable starts the Graph API fetch only for Facebook
 * logins. FirstFBCallback drops names the server reports as already invited, numbers the rest with
 * UpdateData, and renders page 1 once the row prefab loads. Selections are positions in friends,
 * so every removal must be followed by UpdateData before anything reads them again. Invite runs
 * Facebook init, a fresh login, the app request and a server report in turn, then refreshes the
 * list and the milestone display.
 */
using System.Collections;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using Facebook.Unity;

public class InviteFriendContainer : MonoBehaviour
{
    public UIInput SearchInput;

    public UIScrollView ScrollView;
    public UIGrid Grid;

    public GameObject InviteEventContainer;
    public UILabel TimeLeftLabel;
    public UILabel SelectedFriendLabel;
    public UIProgressBar InviteEventProgressBar;
    public UILabel InviteCountLabel;
    public GameObject InviteEventCheck1;
    public GameObject InviteEventCheck2;
    public GameObject InviteEventCheck3;

    public GameObject WarningContainer;
    public UILabel WarningLabel;

    public UIButton LeftButton;
    public UIButton RightButton;

    /// <summary>
    /// Counts invites the server lists as already sent plus those sent from this screen; it drives
    /// the 10/30/50 milestones.
    /// </summary>
    private int inviteCount;
    /// <summary>
    /// Set by Render(int) from the grid size, so it is zero until the first page has rendered.
    /// </summary>
    private int perPage;
    private int currentPage;

    private GameObject RowPrototype;
    private JSONArray friends;
    /// <summary>
    /// Positions in friends, equal to each entry's "key" value from UpdateData; Selected and
    /// jsonSelected index friends with them, so they are cleared whenever selected friends are
    /// removed.
    /// </summary>
    [HideInInspector]
    public List<int> selectedKeys;

    private void OnEnable()
    {
        selectedKeys = new List<int>();
        TimeLeftLabel.text = string.Empty;
        SearchInput.value = string.Empty;

        friends = new JSONArray();

        // Non-Facebook logins never fetch and only get the sync warning.
        if (PlayerPrefs.GetString("LoginType") == "facebook")
        {
            Utils.Hide(WarningContainer);
            LoadingPanel.instance.ShowSmall();

            StartCoroutine(GetFriendList());
        }
        else
        {
            Utils.Show(WarningContainer);
            WarningLabel.text = Localization.Get("you_did_not_sync_account");
        }
    }

    private IEnumerator GetFriendList()
    {
        // One request with a 5000 limit; there is no paging through further Graph results.
        WWW www = new WWW("https://graph.facebook.com/me/invitable_friends?limit=5000&access_token=" + GameManager.instance.FBAccessToken);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            JSONNode result = JSONNode.Parse(www.text);
            // A transport success can still carry an "error" field, so both checks must pass;
            // otherwise control falls through to the warning below.
            if (string.IsNullOrEmpty((string)result["error"]))
            {
                FirstFBCallback(result);
                // Skips the warning; the loading panel is hidden later by Render once rows exist.
                yield break;
            }
        }
        LoadingPanel.instance.Hide();
        Utils.Show(WarningContainer);
        WarningLabel.text = Localization.Get("you_did_not_sync_account");
    }

    private void FirstFBCallback(JSONNode result)
    {
        if (result != null && result["data"].AsArray != null)
        {
            friends = result["data"].AsArray;
            // The response's "invited" array holds names of friends already invited.
            RequestHelper.sendRequest(ConfigUrl.InviteFacebookFriendData, delegate(JSONNode data)
            {
                // Every invited entry adds to the count, even if no friend with that name is in
                // the list.
                inviteCount = 0;
                for (int k = 0; k < data["invited"].AsArray.Count; k++)
                {
                    inviteCount += 1;
                    if (friends.AsArray != null)
                    {
                        // Backslashes are stripped before comparing with the Graph names.
                        string name = data["invited"][k].AsString.Replace("\\", string.Empty);

                        for (int i = 0; i < friends.AsArray.Count; i++)
                        {
                            if (friends[i]["name"].AsString == name)
                            {
                                // Only the first friend with a matching name is removed; breaking
                                // also avoids walking indexes that just shifted.
                                friends.Remove(i);
                                break;
                            }
                        }
                    }
                }
                // Renumbers keys after the removals so they match positions again.
                UpdateData();

                UpdateInviteEvent();

                Utils.LoadAsync("Main/Friend/FriendInviteMini", delegate(GameObject rowPrototype)
                {
                    RowPrototype = rowPrototype;
                    Render(1);

                    GoogleAnalyticsV4.instance.LogEvent("Friend", "FacebookInvite", "FacebookInviteList", 1);
                });
            });
        }
    }

    /// <summary>
    /// Page count for the full list, e.g. 23 friends with perPage 8 gives ceil(2.875) = 3.
    /// </summary>
    private int lastPage
    {
        get
        {
            int count = 0;
            if (friends.AsArray != null)
            {
                count = friends.AsArray.Count;
            }
            return Mathf.CeilToInt(count / (float)perPage);
        }
    }

    private void Render(int page)
    {
        currentPage = page;

        // Panel size is divided by the grid scale so cell sizes are in the grid's own units.
        float scrollViewWidth = ScrollView.panel.width / GameManager.instance.getGridScaleY;
        float scrollViewHeight = ScrollView.panel.height / GameManager.instance.getGridScaleY;

        // Cells are half the width; maxPerLine is how many 70-unit cells fit the height, and the
        // height is then shared evenly, e.g. height 300 gives 4, cellHeight 75 and perPage 8.
        Grid.cellWidth = scrollViewWidth / 2f;
        Grid.maxPerLine = Mathf.FloorToInt(scrollViewHeight / 70f);
        Grid.cellHeight = scrollViewHeight / Grid.maxPerLine;
        perPage = Grid.maxPerLine * 2;

        // Page 2 with perPage 8 covers indexes 8 to 15; toIndex is clamped to the list size, so
        // the last page may be shorter.
        int fromIndex = (page - 1) * perPage;
        int toIndex = Mathf.Min(friends.AsArray.Count, page * perPage);

        List<JSONClass> renderData = new List<JSONClass>();
        for (int i = fromIndex; i < toIndex; i++)
        {
            renderData.Add(friends[i].AsObject);
        }

        Render(renderData);

        // Paging buttons are disabled at either end, which keeps PrevPage and NextPage within 1 to
        // lastPage.
        if (page <= 1)
        {
            LeftButton.isEnabled = false;
        }
        else
        {
            LeftButton.isEnabled = true;
        }
        if (page >= lastPage)
        {
            RightButton.isEnabled = false;
        }
        else
        {
            RightButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Rebuilds the grid with one row per entry, passing each row its key so selections map back to
    /// friends. RowPrototype must already be loaded. It also hides the loading panel and refreshes
    /// the selection count and time-left label.
    /// </summary>
    private void Render(List<JSONClass> friendList)
    {
        int width = Mathf.RoundToInt(Grid.cellWidth);
        int height = Mathf.RoundToInt(Grid.cellHeight);

        Utils.ClearGrid(Grid);

        foreach (JSONClass data in friendList)
        {
            GameObject obj = (GameObject) Object.Instantiate(RowPrototype);
            FriendInviteMini script = obj.GetComponent<FriendInviteMini>();
            script.Render(data, data["key"].AsInt);
            obj.GetComponent<UIWidget>().SetDimensions(width, height);
            Grid.AddChild(obj.transform);
        }

        Grid.Reposition();

        LoadingPanel.instance.Hide();

        UpdateSelectedFriends();
        // Remaining time is the invite event expiry minus the current timestamp.
        TimeLeftLabel.text = Localization.Get("time_left") + ": " + Utils.timeToLongString(GameManager.instance.UserObj.FbInviteEventExpired - Utils.Timestamp(), true);
    }

    /// <summary>
    /// An empty search returns to page 1. Otherwise it does a case-insensitive substring match on
    /// names, capped at one page of results. Paging is disabled because search results are not
    /// paged.
    /// </summary>
    public void SearchButton()
    {
        if (string.IsNullOrEmpty(SearchInput.value))
        {
            Render(1);
        }
        else
        {
            List<JSONClass> searchResult = new List<JSONClass>();

            if (friends != null && friends.AsArray.Count > 0)
            {
                string lower = SearchInput.value.ToLower();

                foreach (JSONClass i in friends.AsArray)
                {
                    if (i["name"].AsString.ToLower().Contains(lower))
                    {
                        searchResult.Add(i);

                        // The cap uses perPage from the last Render(int) call.
                        if (searchResult.Count >= perPage)
                        {
                            break;
                        }
                    }
                }
            }
            Render(searchResult);

            GoogleAnalyticsV4.instance.LogEvent("Friend", "FacebookInvite", "FacebookInviteSearch", 1);

            LeftButton.isEnabled = false;
            RightButton.isEnabled = false;
        }
    }

    /// <summary>
    /// Needs at least one selection. Facebook is initialised first if needed, and the same
    /// InviteAfterFBInit runs either way.
    /// </summary>
    public void Invite()
    {
        if (selectedKeys.Count > 0)
        {
            if (FB.IsInitialized)
            {
                InviteAfterFBInit();
            }
            else 
            {
                FB.Init(InviteAfterFBInit);
            }
        }
        else
        {
            MessageBoxPanel.instance.Show("You didn't select any friend yet.");
        }
    }

    /// <summary>
    /// Logs in again and goes on only if the Facebook user matches the stored FBUID. It then
    /// refreshes the stored token, sends the app request to the selected Facebook ids, and reports
    /// the selected names to the server.
    /// </summary>
    private void InviteAfterFBInit()
    {
        FB.LogInWithReadPermissions(ConfigGame.FacebookScope, delegate(ILoginResult loginResult)
        {
            if (loginResult.Cancelled)
            {
                MessageBoxPanel.instance.Show("Login Cancelled");
            }
            else if (string.IsNullOrEmpty(loginResult.Error))
            {
                if (GameManager.instance.FBUID == loginResult.AccessToken.UserId)
                {
                    GameManager.instance.FBAccessToken = loginResult.AccessToken.TokenString;

                    FB.AppRequest("Message", Selected, null, null, null, "Data", "Title", delegate(IAppRequestResult requestResult)
                    {
                        if (requestResult.Cancelled)
                        {
                            MessageBoxPanel.instance.Show("Request Cancelled");
                        }
                        else if (string.IsNullOrEmpty(requestResult.Error))
                        {
                            LoadingPanel.instance.ShowSmall();
                            // The "a_id" payload is built from jsonSelected when this call is
                            // made, before the callback below clears selectedKeys.
                            RequestHelper.sendRequest(ConfigUrl.InviteFacebookFriend, delegate(JSONNode data)
                            {
                                inviteCount += selectedKeys.Count;

                                // Sorts positions in descending order so each removal leaves lower
                                // positions still valid, e.g. [2, 5] removes 5 and then 2.
                                selectedKeys.Sort(delegate(int a, int b)
                                {
                                    if (a > b)
                                    {
                                        return -1;
                                    }
                                    return 1;
                                });
                                foreach (int key in selectedKeys)
                                {
                                    friends.Remove(key);
                                }
                                selectedKeys.Clear();

                                // Renumbers keys after removal, then shows page 1 again.
                                UpdateData();
                                Render(1);
                                UpdateInviteEvent();
                                UpdateSelectedFriends();

                                if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
                                {
                                    GoogleAnalyticsV4.instance.LogScreen("FacebookInviteFriend");
                                }
                                GoogleAnalyticsV4.instance.LogEvent("Friend", "FacebookInvite", "FacebookInviteFriend", 1);
                            }, new JSONClass {
                                {"a_id", jsonSelected.ToString() }
                            });
                        }
                        else
                        {
                            MessageBoxPanel.instance.Show("Invite Error", requestResult.Error);
                        }
                    });
                }
                else
                {
                    MessageBoxPanel.instance.Show(Localization.Get("error_wrong_facebook"));
                }
            }
            else
            {
                MessageBoxPanel.instance.Show(Localization.Get("error_facebook_login_error_code_01"), loginResult.Error);
            }
        });
    }

    /// <summary>
    /// Toggles the event panel and raises the scroll view's bottom anchor by the panel's height
    /// while it is shown, or resets it to 0 when hidden.
    /// </summary>
    public void InviteEventButton()
    {
        InviteEventContainer.SetActive(!InviteEventContainer.activeInHierarchy);
        ScrollView.panel.bottomAnchor.absolute = (InviteEventContainer.activeInHierarchy) ? InviteEventContainer.GetComponent<UIWidget>().height : 0;

        GoogleAnalyticsV4.instance.LogEvent("Friend", "FacebookInvite", "FacebookInviteGemInfo", 1);
    }

    /// <summary>
    /// Names of the selected friends as a JSON array, read by position.
    /// </summary>
    public JSONArray jsonSelected
    {
        get
        {
            JSONArray idData = new JSONArray();
            foreach (int key in selectedKeys)
            {
                idData.Add(friends[key]["name"].AsString);
            }
            return idData;
        }
    }

    /// <summary>
    /// Facebook ids of the selected friends, used as the app request recipients.
    /// </summary>
    public List<string> Selected
    {
        get
        {
            List<string> selected = new List<string>();
            foreach (int key in selectedKeys)
            {
                selected.Add(friends[key]["id"].AsString);
            }
            return selected;
        }
    }

    public void UpdateSelectedFriends()
    {
        // Shows the selection count against a fixed 50.
        SelectedFriendLabel.text = selectedKeys.Count + " / 50";
    }

    /// <summary>
    /// Shows one check per milestone reached at 10, 30 and 50 invites, with the bar capped at 50,
    /// e.g. 35 invites shows two checks and a 0.7 bar.
    /// </summary>
    public void UpdateInviteEvent()
    {
        Utils.Hide(InviteEventCheck1, InviteEventCheck2, InviteEventCheck3);

        if (inviteCount >= 10)
        {
            Utils.Show(InviteEventCheck1);
        }
        if (inviteCount >= 30)
        {
            Utils.Show(InviteEventCheck2);
        }
        if (inviteCount >= 50)
        {
            Utils.Show(InviteEventCheck3);
        }

        InviteCountLabel.text = inviteCount.ToString() + " Invitations";
        InviteEventProgressBar.value = Mathf.Min(50, inviteCount) / 50f;
    }

    public void PrevPage()
    {
        Render(currentPage - 1);
    }

    public void NextPage()
    {
        Render(currentPage + 1);
    }

    /// <summary>
    /// Writes each friend's current position into its "key" field.
    /// </summary>
    private void UpdateData()
    {
        if (friends != null)
        {
            for (int i = 0; i < friends.AsArray.Count; i++)
            {
                friends[i]["key"].AsInt = i;
            }
        }
    }
}
