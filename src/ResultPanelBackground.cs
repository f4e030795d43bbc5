/*
 * Handles a tap on the battle result background by offering to add a guest partner as a friend, or
 * else showing the first pending panel and loading the Main scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultPanelBackground : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static ResultPanelBackground instance;

	void Awake()
	{
		ResultPanelBackground.instance = this;
	}

	public void OnClick()
	{		
		// The offer needs a guest partner with an ID, a free friend slot and no earlier invite.
		if(GameManager.instance.PartnerIsGuest && GameManager.instance.PartnerID.HasValue && GameManager.instance.UserObj.OFriend.Friends.Count < GameManager.instance.UserObj.OFriend.SlotMax && !GameManager.instance.UserObj.OFriend.hasInvited(GameManager.instance.PartnerID.Value) )
		{
			switch(GameManager.instance.BattleMode)
			{
			case "event_sp":
				SpecialEventResultPanel.instance.ShowGuestAdd();
			break;
			default:
				ResultPanel.instance.ShowGuestAdd();
			break;
			}
		}
		else
		{
			// Only the first existing panel is shown, and the scene load below still runs right
			// after it.
			if(NewUnitPanel.instance != null)
			{
				NewUnitPanel.instance.RenderFirst();
			}
			else if(LevelUpPanel.instance != null)
			{
				LevelUpPanel.instance.Show();
			}
			else if(UnitQuestClearPanel.instance != null)
			{			
				UnitQuestClearPanel.instance.Show();
			}					

			SceneController.instance.LoadLevel("Main", GameManager.instance.BattleMode);
		}
	}

	void OnDestroy()
	{
		ResultPanelBackground.instance = null;
	}
}
