/*
 * Asks after battle whether to befriend the guest: Show fills the name, invite text, job and guest
 * image, and SetStat fills stats from the "max" JSON values. Either button goes through Hide,
 * which loads the Main scene and opens the first result panel found among NewUnitPanel,
 * LevelUpPanel and UnitQuestClearPanel. Yes also sends a friend invite in arena mode, or an
 * add-guest request for the current dungeon otherwise, and logs the matching analytics event.
 */
using UnityEngine;
using SimpleJSON;

public class GuestAddController : MonoBehaviour
{
	public UILabel Name, JobLevel, HP, ATK, DEF, REC, Message;
	public UI2DSprite Guest;
	
	Friend.Guest FriendData;
	
	public void Show(Friend.Guest data)
	{
		FriendData = data;
		
		Name.text = data.NickName + ":";
		Message.text = Localization.Get("guest_add_invite_text", new System.Object[1]{GlobalEnum.GenderExtensions.BrotherSister(GameManager.instance.UserObj.Character.Gender)});
		JobLevel.text = Utils.UpperCaseFirst(GameManager.instance.JobData.get(data.Avatar.JobID).JobName(data.Avatar.Gender), ' ', false) + " Lv." + data.Avatar.JobLevel;
		Guest.sprite2D = BattleManager.instance.GuestImage;
		Guest.MakePixelPerfect();
		// The 1.4x scale is applied one frame later, after MakePixelPerfect.
		Utils.DoNextFrame(() => {
			Guest.transform.localScale = Vector3.one * 1.4f;
		});

		Guest.depth = 20;
	}
	
	void Hide()
	{
		Guest.sprite2D = null;
		Utils.Hide(gameObject);
		LoadingPanel.instance.Hide();
		SceneController.instance.LoadLevel("Main", GameManager.instance.BattleMode);

		if (NewUnitPanel.instance != null) {
			NewUnitPanel.instance.RenderFirst();
		}
		else if (LevelUpPanel.instance != null) {
			LevelUpPanel.instance.Show();
		}
		else if( UnitQuestClearPanel.instance != null ) {
			UnitQuestClearPanel.instance.Show();
		}
	}
	
	public void SetStat(JSONClass data)
	{
		HP.text = "HP : " + (string)data["hp"]["max"];
		ATK.text = "ATK : " + (string)data["atk"]["max"];
		DEF.text = "DEF : " + (string)data["def"]["max"];
		REC.text = "REC : " + (string)data["rec"]["max"];
	}
	
	/// <summary>
	/// Hide runs first; FriendData and the dungeon ID are still read afterwards to build the
	/// request.
	/// </summary>
	public void ButtonYes()
	{
		Hide();
		
		if (GameManager.instance.BattleMode == "arena") {
			RequestHelper.sendRequest(ConfigUrl.friend_invite(FriendData.ID));
			GoogleAnalyticsV4.instance.LogEvent("Friend", "Add", "FriendAddArena", 1);
		}
		else {
			RequestHelper.sendRequest(ConfigUrl.DungeonAddGuest(BattleManager.instance.DungeonEnterID, GameManager.instance.BattleMode));
			GoogleAnalyticsV4.instance.LogEvent("Friend", "Add", "FriendAddQuest", 1);
		}
	}
	
	public void ButtonNo()
	{
		Hide();
	}
}
