/*
 * Drives the character screen's race and job picker from the user's character data. Show loads the
 * remembered per-race job choices from PlayerPrefs and starts RaceRender, which builds one
 * RaceIcon per owned race, marks the current one, requests race images and then starts JobRender.
 * JobRender builds a JobIcon for each listed job of the current race and calls updateJobData. That
 * method settles on a valid current job, optionally saves it, and fills the detail labels. Awake
 * sets the static instance and OnDestroy clears it, so JobIcon reaches this object through it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;
using GlobalEnum;

public class JobRaceSelectController : MonoBehaviour 
{
	public static JobRaceSelectController instance;

	#region race select
	public UIScrollView RaceScrollView;
	public UIGrid RaceGrid;
	public UILabel SelectRaceLabel;
	public UILabel RaceLabel;
	public UILabel ElementTagLabel;
	public UILabel ElementNameLabel;
	public UISprite ElementIcon;
	public UIGrid RaceNameGrid;

	/// <summary>
	/// Keyed by race ID as a string; holds the icons of the last render.
	/// </summary>
	private Dictionary<string, RaceIcon> RaceDict = new Dictionary<string, RaceIcon>();
	#endregion

	#region job select
	public UIScrollView JobScrollView;
	public UIGrid JobGrid;
	public UILabel SelectJobLabel;
	public UILabel JobTagLabel;
	public UILabel EnhanceLabel;
	public UILabel JobNameLabel;
	public GameObject MasterTag;
	public UITable JobNameTable;
	public UILabel LabelHP;
	public UILabel LabelATK;
	public UILabel LabelDEF;
	public UILabel LabelREC;
	
	private Dictionary<string, JobIcon> JobDict = new Dictionary<string, JobIcon>();
	
	public GameObject[] JobSelectCursor;
	/// <summary>
	/// Set by Show; when false, JobRender lists only jobs whose status is the enum's default value.
	/// </summary>
	private bool IsShowUnlockJob;

	/// <summary>
	/// A JSON object mapping a race key to the last chosen job ID, mirrored in PlayerPrefs under
	/// the same name. Races 1 to 7 share the key "1".
	/// </summary>
	[HideInInspector]public JSONClass currentJobOfRaceConfig;
	#endregion

	#region base

	/// <summary>
	/// Looked up with GetComponent on every access, not cached.
	/// </summary>
	[HideInInspector] public UIWidget widget
	{
		get
		{
			return GetComponent<UIWidget>();
		}
	}
	void Awake()
	{
		instance = this;
	}
	
	void OnEnable()
	{
		SelectRaceLabel.text = Localization.Get("select_race") + ":";
		ElementTagLabel.text = Localization.Get("element") + ": ";
		SelectJobLabel.text = Localization.Get("select_job") + ":";
		JobTagLabel.text = Localization.Get("job") + ": ";
	}
	
	public void Show()
	{
		Show(true);
	}

	public void Show(bool canUnlockJob)
	{
		IsShowUnlockJob = canUnlockJob;
		// A missing pref parses from "{}" into an empty object.
		currentJobOfRaceConfig = JSONNode.Parse(PlayerPrefs.GetString("currentJobOfRaceConfig", "{}")).AsObject;
		RefreshRaceAndJob();
	}

	public void RefreshRaceAndJob()
	{
		StartCoroutine(RaceRender());
	}

	public void RefreshJob()
	{
		StartCoroutine(JobRender());
	}

	#region race render
	private IEnumerator RaceRender()
	{
		// The prefab loads asynchronously; the coroutine resumes once the load completes.
		ResourceRequest request = Resources.LoadAsync<GameObject>("RaceIcon");
		yield return request;
		GameObject raceIconObj = request.asset as GameObject;

		List<string> ImageList = new List<string>();
		// Both the dictionary and the grid are emptied first. Otherwise a repeat render would keep
		// old tiles, and RaceDict.Add would throw on a repeated key.
		RaceDict.Clear();
		Utils.ClearGrid(RaceGrid);

		int i = 0;
		int len = GameManager.instance.UserObj.Character.Races.Length;
		while(i < len)
		{
			RaceData raceData = GameManager.instance.RaceData.get(GameManager.instance.UserObj.Character.Races[i]);

			GameObject currentRaceIcon = Instantiate(raceIconObj) as GameObject;
			RaceIcon raceIcon = currentRaceIcon.GetComponent<RaceIcon>();
			raceIcon.SetInfo(raceData);
			RaceDict.Add(raceData.ID.ToString(), raceIcon);

			updateRaceDetail(raceIcon);

			RaceGrid.AddChild(currentRaceIcon.transform);
			ImageList.Add(raceData.Codename);
			// Naming the object by codename lets SetRaceImage find it with FindChild using the
			// bundle's asset key.
			currentRaceIcon.name = raceData.Codename;
			i++;
		}

		// The overlay stays up until SetRaceImage applies the sprites.
		LoadingPanel.instance.ShowSmall();
		new ImageHelper().Load("general/races_icon.unity3d", ImageList, null, SetRaceImage);

		// One frame passes before Reposition so the grid sees its new children. A second frame
		// passes before the job list is built.
		yield return null;
		RaceGrid.Reposition();
		RaceScrollView.ResetPosition();
		yield return null;
		RefreshJob();
	}

	/// <summary>
	/// Re-marks the current race and refreshes its labels, then rebuilds the job list for that
	/// race.
	/// </summary>
	public void refreshCurrentRaceData()
	{
		foreach (RaceIcon v in RaceDict.Values)
		{
			updateRaceDetail(v);
		}
		RefreshJob();
	}

	private void updateRaceDetail(RaceIcon raceIcon)
	{
		if(raceIcon.ID == GameManager.instance.UserObj.Character.CurrentRaceID)
		{
			raceIcon.ShowCurrent(true);

			RaceData raceData = raceIcon.CurrentRaceData;
			// A name containing " (" keeps only the text before its first space; for example, "Elf
			// (Water)" becomes "Elf".
			RaceLabel.text = Localization.Get("race") + ": " + 
				(raceData.Name.IndexOf(" (") < 0? raceData.Name : raceData.Name.Split(' ')[0]);
			ElementIcon.spriteName = raceData.Element.Icon();
			ElementNameLabel.text = raceData.Element.Label();

			// Deferred one frame so the grid measures the changed label widths.
			Utils.DoNextFrame(RaceNameGrid.Reposition);
		}
		else
		{
			raceIcon.ShowCurrent(false);
		}
	}
	
	/// <summary>
	/// Callback from ImageHelper; each key is a race codename matching an icon's object name.
	/// </summary>
	private void SetRaceImage(Dictionary<string, Sprite> dic)
	{
		Transform RaceGridTransform = RaceGrid.transform;
		foreach (string key in dic.Keys) 
		{
			RaceGridTransform.FindChild(key).GetComponent<RaceIcon>().SetImage(dic[key]);
		}

		LoadingPanel.instance.Hide();
	}
	#endregion

	#region job render
	private IEnumerator JobRender()
	{
		// Input is blocked while the list is rebuilt and released at the end of the coroutine.
		LoadingPanel.instance.Block(true);
		ResourceRequest request = Resources.LoadAsync<GameObject>("JobIcon");
		yield return request;
		GameObject jobRow = request.asset as GameObject;

		JobDict.Clear();
		Utils.ClearGrid(JobGrid);

		int i = 0;
		int len = GameManager.instance.UserObj.Character.CurrentRace.Jobs.Length;
		while(i < len)
		{
			// Only jobs of the race that exist in the character's Jobs dictionary get a tile.
			if (GameManager.instance.UserObj.Character.Jobs.ContainsKey(GameManager.instance.UserObj.Character.CurrentRace.Jobs[i]))
			{
				if(IsShowUnlockJob || GameManager.instance.UserObj.Character.Jobs[GameManager.instance.UserObj.Character.CurrentRace.Jobs[i]].Status == default(GlobalEnum.JobStatus))
				{
					GameObject currentJobRow = Instantiate(jobRow) as GameObject;
					Job currentJob = GameManager.instance.UserObj.Character.Jobs[GameManager.instance.UserObj.Character.CurrentRace.Jobs[i]];
					JobIcon jobIcon = currentJobRow.GetComponent<JobIcon>();
					jobIcon.Render(currentJob);
					// The picture comes from IconManager, using the job's sprite name for the
					// character's gender.
					jobIcon.setImage(IconManager.instance.Get(currentJob.Data.GetSpriteName(GameManager.instance.UserObj.Character.Gender), "job"));
					JobDict.Add(currentJob.ID.ToString(), jobIcon);
					JobGrid.AddChild(currentJobRow.transform);
				}
			}
			i++;
		}

		// Runs after all tiles exist, so the marker and detail labels apply to the new tiles.
		updateJobData();

		JobGrid.Reposition();
		JobScrollView.ResetPosition();
		LoadingPanel.instance.Block(false);
	}

	private void updateJobData()
	{
		updateJobData(false);
	}
	
	/// <summary>
	/// If CurrentJobID is not one of the current race's jobs, a remembered choice or the race's
	/// first job replaces it. isSelectNewJob, which JobIcon passes as true, also saves the choice.
	/// </summary>
	public void updateJobData(bool isSelectNewJob)
	{
		// check job is available
		bool isAvailable = false;
		int i = 0;
		int len = GameManager.instance.UserObj.Character.CurrentRace.Jobs.Length;
		while(i < len)
		{
			if(GameManager.instance.UserObj.Character.CurrentRace.Jobs[i] == GameManager.instance.UserObj.Character.CurrentJobID)
			{
				isAvailable = true;
			}
			i++;
		}

		// default select job
		if(!isAvailable)
		{
			// Races with ID 7 or lower share the key "1", and higher races use their own ID. For
			// example, race 9 reads key "9". A stored value of 0 falls back to Jobs[0].
			if(GameManager.instance.UserObj.Character.CurrentRaceID <= 7)
			{
				if(currentJobOfRaceConfig.AsObject != null && currentJobOfRaceConfig["1"].AsInt != 0)
				{
					GameManager.instance.UserObj.Character.CurrentJobID = currentJobOfRaceConfig["1"].AsInt;
				}
				else
				{
					GameManager.instance.UserObj.Character.CurrentJobID = GameManager.instance.UserObj.Character.CurrentRace.Jobs[0];
				}
			}
			else
			{
				if(currentJobOfRaceConfig.AsObject != null && 
					currentJobOfRaceConfig[GameManager.instance.UserObj.Character.CurrentRaceID.ToString()].AsInt != 0)
				{
					GameManager.instance.UserObj.Character.CurrentJobID = 
						currentJobOfRaceConfig[GameManager.instance.UserObj.Character.CurrentRaceID.ToString()].AsInt;
				}
				else
				{
					GameManager.instance.UserObj.Character.CurrentJobID = GameManager.instance.UserObj.Character.CurrentRace.Jobs[0];
				}
			}
		}

		if(isSelectNewJob)
		{
			// Reloaded from PlayerPrefs when Show has not set it yet.
			if(currentJobOfRaceConfig == null)
			{
				currentJobOfRaceConfig = JSONNode.Parse(PlayerPrefs.GetString("currentJobOfRaceConfig", "{}")).AsObject;
			}
			// Writes under the same key rule used for reading above.
			if(GameManager.instance.UserObj.Character.CurrentRaceID <= 7)
			{
				currentJobOfRaceConfig["1"] = GameManager.instance.UserObj.Character.CurrentJobID.ToString();
			}
			else
			{
				currentJobOfRaceConfig[GameManager.instance.UserObj.Character.CurrentRaceID.ToString()] = 
					GameManager.instance.UserObj.Character.CurrentJobID.ToString();
			}

			// The whole object is saved, so choices for other races are kept.
			PlayerPrefs.SetString("currentJobOfRaceConfig", currentJobOfRaceConfig.ToString());
		}

		// Only the tile whose ID matches CurrentJobID gets the marker and fills the detail labels;
		// every other tile's marker is cleared.
		foreach (JobIcon v in JobDict.Values)
		{
			if(v.ID == GameManager.instance.UserObj.Character.CurrentJobID)
			{
				v.ShowCurrent(true);
				Job currentJob = v.CurrentJobData;

				if(currentJob.EnhanceLevel > 0)
				{
					// The trailing space separates "+N" from the job name in JobNameTable.
					EnhanceLabel.text = "+" + currentJob.EnhanceLevel + " ";
				}
				else
				{
					EnhanceLabel.text = string.Empty;
				}

				if(GameManager.instance.UserObj.Character.Gender == GlobalEnum.Gender.MALE)
				{
					JobNameLabel.text = currentJob.Data.MName + " Lv. " + currentJob.Level + "/" + currentJob.Data.LevelMax;
				}
				else
				{
					JobNameLabel.text = currentJob.Data.FName + " Lv. " + currentJob.Level + "/" + currentJob.Data.LevelMax;
				}

				LabelHP.text = "HP: " + Utils.NumberFormat(currentJob.HP);
				LabelATK.text = "ATK: " + Utils.NumberFormat(currentJob.ATK.ToString());
				LabelDEF.text = "DEF: " + Utils.NumberFormat(currentJob.DEF.ToString());
				LabelREC.text = "REC: " + Utils.NumberFormat(currentJob.REC.ToString());
				// MasterTag shows once the job level reaches its LevelMax.
				MasterTag.SetActive(currentJob.Level >= currentJob.Data.LevelMax);

				// Re-laid out because the label widths may have changed.
				JobNameTable.Reposition();
			}
			else
			{
				v.ShowCurrent(false);
			}
		}
	}
	#endregion

	void OnDestroy()
	{
		instance = null;
	}
	#endregion
}
