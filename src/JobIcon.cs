/*
 * Draws one job tile in the job selector and reacts to taps on it. The selector calls Render with
 * a Job; Render stores the job, its ID and an unlocked flag, and shows either the real level and
 * stats or blanks and "????" for a locked job. setImage then supplies the picture, and ShowCurrent
 * toggles the marker for the active job. A tap on another job switches the character to it when it
 * is unlocked, or opens UnitPanel's unlock stage when it is locked.
 */
using UnityEngine;
using SimpleJSON;
using GlobalEnum;

public class JobIcon : MonoBehaviour 
{
	public UILabel Level;
	public UILabel JobName;
	public UILabel HP;
	public UILabel ATK;
	public UILabel DEF;
	public UILabel REC;
	public UISprite Border;
	public UISprite Star;
	public UILabel EnhanceLabel;
	
	public GameObject Current;
	public GameObject Locked;
	public GameObject LockedOverlay;
	
	[HideInInspector]public int ID;
	[HideInInspector]public bool UnLocked;
	public Job CurrentJobData;

	public UI2DSprite Image;
	
	void OnClick()
	{
		// Tapping the job already in use does nothing, not even the click sound.
		if(GameManager.instance.UserObj.Character.CurrentJobID == ID)
		{
			return;
		}
		
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		
		// If this tile still shows the current marker, the tap closes the info panel instead of
		// selecting.
		if (Current.activeSelf) 
		{
			UnitAndCharacterInfoPanel.instance.Back();
		}
		else
		{
			if (UnLocked) 
			{
				// Switching flags the panel and stores the new ID. Team views are then asked to
				// refresh. Last, updateJobData(true) saves the choice per race in PlayerPrefs and
				// moves the marker.
				UnitAndCharacterInfoPanel.instance.jobChanged = true;
				GameManager.instance.UserObj.Character.CurrentJobID = ID;
				GameManager.instance.TrySetTeamRefresh(true);
				GameManager.instance.TrySetSwitchTeamManageRendered(false);
				JobRaceSelectController.instance.updateJobData(true);
				
				// The race and job go to the server only while the beginner mission group has
				// exactly one entry and that entry's codename is mission_beginner_8. The small
				// loading overlay hides when the reply arrives.
				if(GameManager.instance.UserObj.Mission.HasKey("beginner") && GameManager.instance.UserObj.Mission["beginner"].Count == 1)
				{
					JSONClass data = GameManager.instance.UserObj.Mission["beginner"].AsObject.FirstValue.AsObject;
					if(data["codename"].AsString == "mission_beginner_8")
					{
						LoadingPanel.instance.ShowSmall();
						RequestHelper.sendRequest(ConfigUrl.CharacterRaceSelectAndJob(
							GameManager.instance.UserObj.Character.CurrentRaceID,
							GameManager.instance.UserObj.Character.CurrentJobID),
							(result) => {
								LoadingPanel.instance.Hide();
						});
					}
				}
			} 
			else 
			{
				// The ID is handed to UnitPanel before Show, so the CHARACTER_JOB_UNLOCK stage can
				// read which job to unlock.
				UnitPanel.instance.JobUnlockID = ID;
				Navigation.instance.GoTo(Navigation.GamePage.Unit);
				UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK);
				Utils.Hide(UnitAndCharacterInfoPanel.instance.Container.gameObject);
			}
			// Runs on both the switch path and the unlock path.
			Utils.Hide(JobRaceSelectController.instance.JobSelectCursor);
		}
	}

	public void Render(Job job)
	{
		CurrentJobData = job;
		
		if (job.Status == GlobalEnum.JobStatus.LOCKED) 
		{
			Utils.Show(Locked);
			// LockedOverlay is optional on the prefab, so it is only toggled when assigned.
			if(LockedOverlay)
			{
				Utils.Show(LockedOverlay);
			}

			UnLocked = false;
			UnSetLevel();
			// Stat labels are optional as well; they are filled only when all four are assigned.
			if (ATK != null && DEF != null && HP != null && REC != null)
			{
				UnSetStatus();
			}
		}
		else 
		{
			Utils.Hide(Locked);
			if(LockedOverlay)
			{
				Utils.Hide(LockedOverlay);
			}

			UnLocked = true;
			SetLevel(job);
			if (ATK != null && DEF != null && HP != null && REC != null)
			{
				SetStatus(job);
			}
		}
		
		ID = job.ID;
		// The border colour follows the current race's element, not the job.
		SetBorder(GameManager.instance.UserObj.Character.CurrentRace.Element);
		SetJobName(job);
		SetRarity(job);
		SetEnhance(job);
	}

	public void ShowCurrent(bool show)
	{
		Current.SetActive(show);
	}
	
	private void SetEnhance(Job job)
	{
		if(job.EnhanceLevel > 0)
		{
			EnhanceLabel.text = "+" + job.EnhanceLevel;
		}
		else
		{
			EnhanceLabel.text = string.Empty;
		}		
	}
	
	private void SetLevel(Job obj)
	{
		Level.text = "Lv. " + obj.Level + "/" + obj.Data.LevelMax;
	}

	private void UnSetLevel()
	{
		Level.text = string.Empty;
	}

	private void SetJobName(Job obj)
	{
		if (JobName == null)
		{
			return;
		}

		// Any gender other than MALE gets the female job name.
		if (GameManager.instance.UserObj.Character.Gender == GlobalEnum.Gender.MALE)
		{
			JobName.text = obj.Data.MName;
		}
		else
		{
			JobName.text = obj.Data.FName;
		}
	}

	private void SetStatus(Job obj)
	{
		HP.text = "HP " + obj.HP;
		ATK.text = "ATK " + obj.ATK;
		DEF.text = "DEF " + obj.DEF;
		REC.text = "REC " + obj.REC;
	}

	private void UnSetStatus()
	{
		HP.text = "HP ????";
		ATK.text = "ATK ????";
		DEF.text = "DEF ????";
		REC.text = "REC ????";
	}

	private void SetBorder(GlobalEnum.Element e)
	{
		Border.spriteName = e.Border();
	}

	private void SetRarity(Job obj)
	{
		// The sprite name is built from rarity; for example, rarity 3 gives "star_3".
		Star.spriteName = "star_" + obj.Data.Rarity;
	}

	public void setImage(Sprite sprite)
	{
		// Returns early when no Star sprite is assigned. Otherwise it activates Image, sets its
		// sprite and anchors it to Border with zero offsets, so the picture takes the border's
		// size.
		if (Star == null)
		{
			return;
		}
		
		Image.gameObject.SetActive(true);

		Image.sprite2D = sprite;
		Image.SetAnchor(Border.gameObject, 0, 0, 0, 0);
	}
}
