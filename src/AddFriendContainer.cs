/*
 * Drives the add-friend screen, which has two tabs: one looks up a player by base-36 ID and the
 * other lists Facebook friends who are not yet friends. Each tab's render method disables its own
 * tab button, enables the other and swaps which container is visible, and OnEnable always opens
 * the ID tab. Server calls go through RequestHelper.sendRequest behind a small loading panel.
 * Their handlers fill either the single friendInviteRow or rows instantiated into Grid.
 * SearchFacebookFriend only filters rows already in Grid, so it has effect only after the Facebook
 * list has loaded.
 */
using UnityEngine;
using SimpleJSON;

public class AddFriendContainer : MonoBehaviour {
	
	/// <summary>
	/// Reset to empty whenever the Facebook tab opens, and copied into SearchLabel.
	/// </summary>
	[HideInInspector] public string SearchString = string.Empty;

	#region UnityEditor assign variable
	public UIButton AddByIDButton;
	public UILabel AddByIDButtonLabel;
	public UIButton AddFacebookFriendButton;
	public UILabel AddFacebookFriendButtonLabel;
	
	public GameObject AddByIDContainer;
	public UILabel PlayerIDLabel;
	public UIInput SearchInput;
	public FriendInviteRow friendInviteRow;

	public GameObject AddFacebookFriendContainer;
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public UIInput SearchLabel;
	#endregion
	
	void OnEnable() {
		AddByIDRender();
	}
	
	public void AddByIDRender()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		
		AddByIDButton.isEnabled = false;
		AddFacebookFriendButton.isEnabled = true;
		
		// The player's own ID in base 36, which SearchByID compares against the input to block
		// adding yourself.
		PlayerIDLabel.text = Utils.Base10ToBase36(GameManager.instance.UserID);
		SearchInput.value = string.Empty;
		Utils.Hide(friendInviteRow.gameObject);
		Utils.Show(AddByIDContainer);
		Utils.Hide(AddFacebookFriendContainer);
		GoogleAnalyticsV4.instance.LogEvent ("Friend", "AddFriend", "AddFriendOpen", 1);
	}
	
	public void AddFacebookFriendRender()
	{
		SoundManager.SFX.Play(SoundManager.SFX.Menu);
		
		AddByIDButton.isEnabled = true;
		AddFacebookFriendButton.isEnabled = false;
		
		SearchString = string.Empty;
		SearchLabel.value = SearchString;

		// Only an account whose stored LoginType is "facebook" requests the list. Any other value
		// gets a message box whose OK callback leaves the friend panel for the menu's player info
		// page.
		if (PlayerPrefs.GetString ("LoginType") == "facebook") {
			LoadingPanel.instance.ShowSmall();
			RequestHelper.sendRequest(ConfigUrl.FacebookFriendListNotFriend(),delegate(JSONNode data) {
				SendRequestFbListNotFriend (data);
				GoogleAnalyticsV4.instance.LogEvent ("Friend", "AddFriend", "AddFriendByFacebookOpen", 1);
			});
		} else {
			MessageBoxPanel.instance.Show(string.Empty, Localization.Get("you_did_not_sync_account"), MessageBoxPanel.Type.OK, delegate() {
				Utils.Show (MenuPanel.instance.Container);
				MenuPanel.instance.HideAllController ();
				Utils.Show (MenuPanel.instance.PlayerInfoController.gameObject);
				MenuPanel.instance.CurrentPageGameObject = MenuPanel.instance.PlayerInfoController.gameObject;
				UIPanel    Menu_Panel = MenuPanel.instance.GetComponent<UIPanel> ();
				// The menu panel is placed one depth above the friend panel so it draws over it
				// before the friend panel is hidden.
				Menu_Panel.depth = FriendPanel.instance.GetComponent<UIPanel> ().depth + 1;
				Menu_Panel.alpha = 1.0f;
				MenuBarController.instance.Reset ();
				Navigation.instance.GoTo(Navigation.GamePage.Menu);
				MenuPanel.instance.CurrentState = MenuPanel.MenuState.PLAYER_INFO;
				Navigation.instance.ShowOver (Menu_Panel.depth);
				Navigation.instance.setLabel();
				FriendPanel.instance.Hide ();
			});
		}

		// These run in both branches, so the Facebook container is shown even when the account is
		// not synced.
		Utils.Hide(AddByIDContainer);
		Utils.Show(AddFacebookFriendContainer);
	}
	
	void SendRequestFbListNotFriend(JSONNode data) 
	{
		JSONArray Friends = data.AsArray;
		if(Friends != null){
			// The grid is cleared before rows are added, so opening this tab again shows the list
			// only once.
			Utils.LoadAsync("Main/Friend/FriendInviteRow", delegate(GameObject rowPrototype) {
				Utils.ClearGrid(Grid);
				for(int i = 0; i < Friends.Count; i++)
				{
					GameObject row = (GameObject)Instantiate(rowPrototype);
					FriendInviteRow FriendInviteRow = row.GetComponent<FriendInviteRow>();
					FriendInviteRow.SetInfo(Friends[i].AsObject);
					Grid.AddChild(row.transform);
				}
			});
		}
		// Runs as soon as the prefab load starts, not after rows are built, and also runs when the
		// response is not an array.
		LoadingPanel.instance.Hide();
	}
	
	public void SearchFacebookFriend()
	{
		Transform children = Grid.transform;
		int childCount = children.childCount;
		
		// Rows are matched by case-insensitive substring against nick, firstname and lastname. For
		// example, "ann" keeps a row whose firstname is "Joanna". An empty search keeps every row,
		// because Contains("") is true.
		string s = SearchLabel.value.ToLower();
		for(int i = 0; i < childCount; i++)
		{
			FriendInviteRow friend = children.GetChild(i).GetComponent<FriendInviteRow>();
			if(((string)friend.Data ["nick"]).ToLower().Contains(s) || ((string)friend.Data ["firstname"]).ToLower().Contains(s) || ((string)friend.Data ["lastname"]).ToLower().Contains(s))
			{
				Utils.Show(friend.gameObject);
			}
			else
			{
				Utils.Hide(friend.gameObject);
			}
		}
		Grid.Reposition();
		GoogleAnalyticsV4.instance.LogEvent ("Friend", "AddFriendByFacebook", "AddFriendByFacebookSearch", 1);
	}
	
	public void SearchByID()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		// Both sides are lowercased, so input "a1b" still matches a shown ID "A1B".
		if(SearchInput.value.ToLower() == PlayerIDLabel.text.ToLower())
		{
			MessageBoxPanel.instance.Show(Localization.Get("error_cannot_add_yourself"));
		}
		else
		{
			// Checks run in order: existing friend, sent invite, then received request. The first
			// match skips the rest, and the server is queried only when none matched.
			long tempID_SearchKey = Utils.Base36ToBase10(SearchInput.value);
			string error = string.Empty;
			
			// Friends is keyed by the decimal ID as a string, so the base-36 input is converted
			// before the lookup.
			if(GameManager.instance.UserObj.OFriend.Friends.ContainsKey(tempID_SearchKey.ToString()))
			{
				error = Localization.Get("error_already_friend");
			}
			
			if(string.IsNullOrEmpty(error))
			{
				foreach (Friend.Request invite in GameManager.instance.UserObj.OFriend.Invites)
				{
					if(invite.ID == tempID_SearchKey)
					{
						error = Localization.Get("error_already_invite");
						break;
					}
				}
			}
			
			if(string.IsNullOrEmpty(error))
			{
				foreach (Friend.Request request in GameManager.instance.UserObj.OFriend.Requests)
				{
					if(request.ID == tempID_SearchKey)
					{
						error = Localization.Get("error_already_request_this_friend_var", string.Empty);
						break;
					}
				}
			}
			
			if(string.IsNullOrEmpty(error))
			{
				LoadingPanel.instance.ShowSmall();
				RequestHelper.sendRequest(ConfigUrl.UserSearch(Utils.Base36ToBase10(SearchInput.value)),delegate(JSONNode data) {
					SendRequestUserSearchCompleted (data);
					GoogleAnalyticsV4.instance.LogEvent ("Friend", "AddFriend", "AddFriendSearch", 1);
				});
			}
			else
			{
				MessageBoxPanel.instance.Show(error);
			}
		}
	}
	
	void SendRequestUserSearchCompleted(JSONNode data) {
		// A response that is not a JSON object means no account was found. The result row is
		// hidden so an earlier result does not stay on screen.
		if(data.AsObject == null)
		{
			MessageBoxPanel.instance.Show(Localization.Get("error_cannot_find_account_data"));
			Utils.Hide(friendInviteRow.gameObject);
		}
		else
		{
			Utils.Show(friendInviteRow.gameObject);
			friendInviteRow.SetInfo(data.AsObject);
		}
		
		LoadingPanel.instance.Hide();
	}
}
