/*
 * A clickable unit thumbnail whose reaction to a click or a long press depends on the active page,
 * panel and stage, with setters that switch its child widgets (border, labels, stars, badges,
 * overlays) on and off. OnClick routes by Navigation page: on the unit page OnClickUnitPanel
 * branches on UnitPanel's current stage, on the menu it loads unit info, and elsewhere it hands
 * the icon to TeamPanel; with no Navigation but a BattleManager, the click goes to the result
 * background. OnPress starts a two-second coroutine that ends in OnClick, except in stages that
 * opt out. Upgrade and sell badges share UnitPanel.Counter: setBase resets it, UpgradeAdd stamps
 * and advances it, and the remove methods parse the badge text back into an index.
 */
using UnityEngine;
using System;
using System.Collections;
using GlobalEnum;

public class UnitIcon : MonoBehaviour
{
	public UILabel Label, EnhanceLabel;
	public UISprite Border, Star, BaseLogo;
	public GameObject RedCircleNumber;
	public UISprite UnknownUnit;
	public UILabel WarningText;
	public GameObject Tick;
	public UI2DSprite Image;
	public UISprite ImageStar;
	public UISprite ImageUnitQuest;
	public GameObject NewIcon;
	public GameObject BondActivate;
	public GameObject SelectingBorder;
	public GameObject PartyMainIcon;
	public GameObject PartyOtherIcon;
	public GameObject FavoriteIcon;
	public GameObject FadeOverlay;
	public GameObject IconGem;
	
	/// <summary>
	/// Slot index within the current team; compared with CurrentTeam.CharacterPosition and used to
	/// index TeamUnitStorageID.
	/// </summary>
	[HideInInspector] public int Position;
	/// <summary>
	/// Key into the user's unit storage; Data falls back to it when UnitID is 0.
	/// </summary>
	[HideInInspector] public int StorageID;
	[HideInInspector] public int UnitID;
	[HideInInspector] public int Index;
	[HideInInspector] public bool CanClick = true;
	
	/// <summary>
	/// Looked up in user storage on every read, so StorageID must point at an owned unit.
	/// </summary>
	public int Level{
		get{
			return GameManager.instance.UserObj.OUnit.Unit(StorageID).Level;
		}
	}
	
	public void OnClick()
	{
		// CanClick is cleared by setCharacter and setWarning and restored by unsetWarning.
		if(CanClick)
		{
			if(Navigation.instance != null)
			{
				switch(Navigation.instance.Current)
				{
					case Navigation.GamePage.Unit:
					OnClickUnitPanel();
					break;
					case Navigation.GamePage.Menu:
					OnClickUnitCollection();
					break;
					default:
					TeamPanel.instance.UnitIconClick(this);
					break;
				}
			}
			else if(BattleManager.instance != null)
			{
				ResultPanelBackground.instance.OnClick();
			}
		}
	}
	
	void OnClickUnitPanel()
	{
		Navigation.instance.GoTo(Navigation.GamePage.Unit);
		switch(UnitPanel.instance.currentState)
		{
			case UnitPanel.UnitStage.NORMAL:
			ShowUnitInfo(true);
			GoogleAnalyticsV4.instance.LogEvent("Unit", "List", "UnitInfo", 1);
			break;

			case UnitPanel.UnitStage.TEAM_MANAGE:
			// Reorders only while the team controller reports CanChange; otherwise the click does
			// nothing.
			if(UnitPanel.instance.TeamController.CanChange)
			{
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				UnitPanel.instance.TeamController.TeamManageClick(Position);
			}
			break;
			
			case UnitPanel.UnitStage.TEAM_SELECT:
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_MANAGE);
			UnitPanel.instance.TeamSelectController.TeamUpdate(StorageID);

			GameObject team;
			// Teams is keyed by the team id as a string; bonds are refreshed only when the active
			// team has an entry.
			if (UnitPanel.instance.TeamController.Teams.TryGetValue(GameManager.instance.UserObj.ActiveTeamID.ToString(), out team))
			{
				team.GetComponent<TeamInfo>().SetBond(GameManager.instance.UserObj.OUnit.CurrentTeam);
			}

			UnitPanel.instance.TeamController.Paint();
			break;
			
			case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
			Utils.Show(SelectingBorder);
			SoundManager.SFX.Play(SoundManager.SFX.Select);
			UnitPanel.instance.UnitSelecting = Position;
			UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION);
			break;
			
			case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
			// CheckChangePosition can show a warning box itself, so a rejected move needs no extra
			// feedback here.
			if(CheckChangePosition)
			{
				SoundManager.SFX.Play(SoundManager.SFX.Select);
				UnitPanel.instance.TeamController.ChangeUnitPosition(Position);
				UnitPanel.instance.Show(UnitPanel.UnitStage.TEAM_MANAGE_POSITION);
			}
			break;
			
			case UnitPanel.UnitStage.UNIT_UPGRADE:
			SoundManager.SFX.Play(SoundManager.SFX.Select);
			UnitPanel.instance.UnitUpgrade.UpgradeBase(StorageID);
			// setBase marks this icon as the base and resets Counter to 1, so the first material
			// picked afterwards gets badge 1.
			setBase();
			UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_UPGRADE_ADD);
			break;
			
			case UnitPanel.UnitStage.CHARACTER_UPGRADE:
			UnitPanel.instance.UnitUpgrade.CheckCharacter(this);
			break;

			case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
			UnitPanel.instance.UnitUpgrade.Check(this);
			break;
			
			case UnitPanel.UnitStage.UNIT_EVOLVE:
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			UnitPanel.instance.UnitSelecting = StorageID;
			UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_EVOLVE_BASE);
			UnitPanel.instance.UnitController.Render();
			break;

			case UnitPanel.UnitStage.UNIT_SELL:
			// Check decides the toggle: true adds the unit and shows a badge, false removes it and
			// hides the badge.
			if(UnitPanel.instance.UnitSell.Check(this))
			{
				SoundManager.SFX.Play(SoundManager.SFX.Select);
				SellAdd();
			}
			else
			{
				SoundManager.SFX.Play(SoundManager.SFX.Cancel);
				SellRemove();
			}
			break;
			
			case UnitPanel.UnitStage.UNIT_LEVELUP_SKILL:
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			UnitPanel.instance.UnitSelecting = StorageID;
			UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_LEVELUP_SKILL_BASE);
			break;

			case UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK_MATERIAL:
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			UnitPanel.instance.Show(UnitPanel.UnitStage.CHARACTER_JOB_UNLOCK);
			UnitPanel.instance.JobUnlock.ReRender();
			break;

			default:
			Debug.Log("Cannot find case " + UnitPanel.instance.currentState);
			break;
		}
	}
	
	void OnClickUnitCollection()
	{
		GameManager.instance.LoadUnitInfo(Data.ID , "id" , !FadeOverlay.activeSelf);
	}
	
	/// <summary>
	/// Long-press handler: the listed unit stages, the unit collection menu and team management in
	/// the prepare panel return early, so holding does nothing there.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if(UnitPanel.instance != null)
		{
			switch(UnitPanel.instance.currentState)
			{
				case UnitPanel.UnitStage.NORMAL:	
				case UnitPanel.UnitStage.CHARACTER_UPGRADE:
				case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
				case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
				case UnitPanel.UnitStage.TEAM_SELECT:
				case UnitPanel.UnitStage.UNIT_UPGRADE:
				case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
				case UnitPanel.UnitStage.UNIT_EVOLVE:
				case UnitPanel.UnitStage.UNIT_SELL:
				return;
			}
		}
		
		if(MenuPanel.instance != null)
		{
			switch(MenuPanel.instance.CurrentState)
			{
				case MenuPanel.MenuState.UNIT_COLLECTION:
				return;
			}
		}
		
		if(PreparePanel.instance != null)
		{
			switch(PreparePanel.instance.CurrentState)
			{
				case PreparePanel.PrepareState.ManageTeam:	
				return;
			}
		}
		
		if(isPressed)
		{
			// Started by name so that releasing can cancel it with StopCoroutine by the same name
			// before two seconds pass.
			StartCoroutine("WaitToShow");
		}
		else
		{
			StopCoroutine("WaitToShow");
		}
	}
	
	/// <summary>
	/// Position is the destination slot and SwitchUnitSelecting the source. Swaps into or out of
	/// slot 0 need the other slot filled unless it is the character's, and the character may not
	/// move past slot 4. Example: character at 1, source 1, destination 5 shows the warning and
	/// returns false.
	/// </summary>
	public bool CheckChangePosition{
		get{
			Team current = GameManager.instance.UserObj.OUnit.CurrentTeam;
			if(Position == GameManager.instance.SwitchUnitSelecting)
				return false;
			if(Position == 0 && GameManager.instance.SwitchUnitSelecting != current.CharacterPosition)
			{
				if(!current.TeamUnitStorageID[GameManager.instance.SwitchUnitSelecting].HasValue)
					return false;
			}
			if(GameManager.instance.SwitchUnitSelecting == 0 && Position != current.CharacterPosition)
			{
				if(!current.TeamUnitStorageID[Position].HasValue)
					return false;
			}
			
			if(GameManager.instance.SwitchUnitSelecting == current.CharacterPosition && Position > 4)
			{
				MessageBoxPanel.instance.Show(Localization.Get ("warning_cannot_change_position"));
				return false;
			}
			else if(Position == current.CharacterPosition && GameManager.instance.SwitchUnitSelecting > 4)
			{
				MessageBoxPanel.instance.Show(Localization.Get ("warning_cannot_change_position"));
				return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Rarity below 3 runs func at once; 3 or more asks a Yes/No question and passes func as the
	/// callback.
	/// </summary>
	void CheckRarity(int UnitID, Action func)
	{
		if(GameManager.instance.UnitData.get(UnitID).Rarity < 3)
		{
			func();
		}
		else
		{
			MessageBoxPanel.instance.Show(string.Empty, Localization.Get("unit_rarity_warning"), MessageBoxPanel.Type.YesNo, func);
		}
	}
	
	/// <summary>
	/// yield return 0 waits one frame, so the loop runs until about two seconds of frame time have
	/// elapsed, then fires the click.
	/// </summary>
	IEnumerator WaitToShow()
	{
		float timer = 2f;
		while(timer >= 0)
		{
			yield return 0;
			timer -= Time.deltaTime;
		}
		
		OnClick();
	}
	
	/// <summary>
	/// Unit and Menu pages show details directly; on other pages only non-character slots are
	/// forwarded, and only while TeamPanel is in NORMAL.
	/// </summary>
	public void ShowUnitInfo(bool showButtonDoQuest)
	{
		if(Navigation.instance != null && (Navigation.instance.Current == Navigation.GamePage.Unit || Navigation.instance.Current == Navigation.GamePage.Menu))
		{
			if(UnitPanel.instance.currentState == UnitPanel.UnitStage.TEAM_MANAGE)
			{
				ShowFromTeamManage();
			}
			else
			{
				Utils.Hide(UnitPanel.instance.UnitSell.gameObject);
				Utils.Hide(UnitPanel.instance.UnitUpgrade.gameObject);
				ShowUnitInfoUnit(showButtonDoQuest);
			}
		}
		else if(Position != GameManager.instance.UserObj.OUnit.CurrentTeam.CharacterPosition)
		{
			if(TeamPanel.instance != null && TeamPanel.instance.currentState == TeamPanel.TeamState.NORMAL)
			{
				SoundManager.SFX.Play(SoundManager.SFX.OK);
				TeamPanel.instance.OnPressUnit(this);
			}
		}
	}
	
	void ShowFromTeamManage()
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		if(Position == GameManager.instance.UserObj.OUnit.CurrentTeam.CharacterPosition)
		{
			GameManager.instance.LoadCharacterInfo();
		}
		else if(GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID[Position] != null)
		{
			GameManager.instance.LoadUnitInfo(StorageID, "storage", false);
		}
	}
	
	void ShowUnitInfoUnit(bool showButtonDoQuest)
	{
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		UnitPanel.instance.UnitSelecting = StorageID;
		// The last argument is the negation of showButtonDoQuest.
		GameManager.instance.LoadUnitInfo(StorageID, "storage", false, !showButtonDoQuest);
		Navigation.instance.GoTo();
	}
	
	/// <summary>
	/// A nonzero UnitID reads master data; otherwise the owned unit at StorageID is used, and a
	/// negative StorageID throws a UnityException.
	/// </summary>
	public UnitData Data{
		get{
			if(UnitID == 0)
			{
				if(StorageID > -1)
				{
					return GameManager.instance.UserObj.OUnit.Unit(StorageID).Data;
				}
				else
				{
					throw new UnityException("Cannot find UnitData");
				}
			}
			else
			{
				return GameManager.instance.UnitData.get(UnitID);
			}
		}
	}
	
	/// <summary>
	/// The badge shows the current Counter, which then advances: after setBase sets 1, successive
	/// materials show 1, 2, 3.
	/// </summary>
	public void UpgradeAdd()
	{
		switch(UnitPanel.instance.currentState)
		{
			case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
			UnitPanel.instance.UnitUpgrade.Add(this);
			break;
			
			case UnitPanel.UnitStage.CHARACTER_UPGRADE:
			UnitPanel.instance.UnitUpgrade.AddCharacter(this);
			break;
		}
		
		setNumber(UnitPanel.instance.Counter);
		UnitPanel.instance.Counter++;
	}
	
	/// <summary>
	/// Unlike UpgradeAdd, Counter is shown but not advanced here.
	/// </summary>
	public void SellAdd()
	{
		UnitPanel.instance.UnitSell.Add(this);
		setNumber(UnitPanel.instance.Counter);
	}
	
	/// <summary>
	/// The star is hidden first so it appears only for the default sort, where the rarity star
	/// replaces the stat label.
	/// </summary>
	public void setInfo(Unit current)
	{
		Star.gameObject.SetActive(false);
		switch(GameManager.instance.SortBy)
		{
			case UnitSort.ATK:
			setLabel(current.LabelATK);
			break;

			case UnitSort.COST:
			setLabel(current.LabelAP);
			break;

			case UnitSort.DEF:
			setLabel(current.LabelDEF);
			break;

			case UnitSort.HP:
			setLabel(current.LabelHP);
			break;

			case UnitSort.LEVEL:
			setLabel(current.LabelLevel);
			break;

			case UnitSort.REC:
			setLabel(current.LabelREC);
			break;
			
			default:
			setLabel(string.Empty);
			setStar(current.Rarity);
			break;
		}
	}
	
	public void ShowBondActivate(Sprite img)
	{
		Utils.Show(BondActivate);
		// Expects a child path BG/Image under BondActivate; the sprite is forced to 30 by 30.
		BondActivate.transform.Find("BG").Find("Image").GetComponent<UI2DSprite>().sprite2D = img;
		BondActivate.transform.Find("BG").Find("Image").GetComponent<UI2DSprite>().SetDimensions(30,30);
	}
	
	public void HideBondActivate()
	{
		Utils.Hide(BondActivate);
	}
	
	/// <summary>
	/// Null or empty text hides the label object, not just its text.
	/// </summary>
	public void setLabel(string text)
	{
		if(string.IsNullOrEmpty(text))
		{
			Label.text = string.Empty;
			Utils.Hide(Label.gameObject);
		}
		else
		{
			Utils.Show(Label.gameObject);
			Label.text = text;
		}
	}
	
	public void setImage(Sprite sprite)
	{
		Utils.Hide(ImageStar.gameObject);
		Utils.Show(Image.gameObject);
		Image.sprite2D = sprite;
		// Zero offsets anchor the image to the border's edges so it fills the frame.
		Image.SetAnchor(Border.gameObject, 0, 0, 0, 0);
	}
	
	public void setTick()
	{
		Utils.Show(Tick);
	}
	
	public void unsetTick()
	{
		Utils.Hide(Tick);
	}
	
	/// <summary>
	/// Element's border sprite is used everywhere except the unit page in TEAM_MANAGE, which uses
	/// the element icon sprite instead.
	/// </summary>
	public void setBorder(Element e)
	{
		Utils.Show(Border.gameObject);
		if(Navigation.instance == null)
		{
			Border.spriteName = e.Border();
		}
		else if(Navigation.instance.Current == Navigation.GamePage.Unit)
		{
			if(UnitPanel.instance.currentState == UnitPanel.UnitStage.TEAM_MANAGE)
			{
				Border.spriteName = e.Icon();
			}
			else
			{
				Border.spriteName = e.Border();
			}
		}
		else
		{
			Border.spriteName = e.Border();
		}
	}
	
	/// <summary>
	/// Rarities outside 1 to 6 leave the current border sprite unchanged.
	/// </summary>
	public void setBorderStar(int Rarity)
	{
		switch(Rarity)
		{
			case 1:
			case 2:
				Border.spriteName = "unit_border_star_1-2";
				break;
				
			case 3:
			case 4:
				Border.spriteName = "unit_border_star_3-4";
				break;
				
			case 5:
			case 6:
				Border.spriteName = "unit_border_star_5-6";
				break;
		}
	}
	
	/// <summary>
	/// Swaps the unit image for a star placeholder named by rarity.
	/// </summary>
	public void setImageStar(int Rarity)
	{
		Utils.Hide(Image.gameObject);
		Utils.Show(ImageStar.gameObject);
		
		ImageStar.spriteName = "unit_any_star_" + Rarity;
	}
	
	public void setQuestGem()
	{
		Utils.Show(ImageUnitQuest.gameObject);
		
		// Quests are keyed by UnitID as a string; the sprite name combines the quest's Max and
		// Current, and without a quest the sprite name is cleared.
		if(GameManager.instance.UserObj.OUnit.Quests.ContainsKey(UnitID.ToString()))
		{
			ImageUnitQuest.spriteName = "unitquestgem_" + GameManager.instance.UserObj.OUnit.Quests[UnitID.ToString()].Max + "_" + GameManager.instance.UserObj.OUnit.Quests[UnitID.ToString()].Current;
		}
		else
		{
			ImageUnitQuest.spriteName = null;
		}
	}
	
	public void setUnknowStar(int Rarity)
	{
		setBorderStar(Rarity);
		setImageStar(Rarity);
	}
	
	public void setQuestBorder()
	{
		Utils.Show(Border.gameObject);
		Border.spriteName = "quest_prepare_unitborde";
	}
	
	public void setElement(Element e)
	{
		Border.gameObject.SetActive(true);
		Border.spriteName = e.Icon();
	}
	
	public void setStar(int count)
	{
		Star.gameObject.SetActive(true);
		Star.spriteName = "star_" + count;
	}
	
	public void setBase()
	{
		BaseLogo.gameObject.SetActive(true);
		BaseLogo.spriteName = "label_unit_base";
		// Starting at 1 reserves no badge for the base; later materials count up from here.
		UnitPanel.instance.Counter = 1;
	}
	
	public void unsetBase()
	{
		Utils.Hide(BaseLogo.gameObject);
		// Null check lets this run outside the unit panel, where there is no counter to reset.
		if(UnitPanel.instance != null)
		{
			UnitPanel.instance.Counter = 0;
		}
	}
	
	public void setNumber(int number)
	{
		RedCircleNumber.SetActive(true);
		RedCircleNumber.GetComponentInChildren<UILabel>().text = number.ToString();
	}
	
	public void UpgradeRemove()
	{
		if(RedCircleNumber.activeSelf)
		{
			// The badge text, written by setNumber, is parsed back as the index to remove, so it
			// must stay a plain integer.
			int number = int.Parse(RedCircleNumber.GetComponentInChildren<UILabel>().text);
			RedCircleNumber.SetActive(false);
			UnitPanel.instance.UnitUpgrade.Remove(number);
		}
		else
		{
			// Clicking an icon without a badge returns the panel to base selection.
			UnitPanel.instance.Show(UnitPanel.UnitStage.UNIT_UPGRADE);
		}
	}

	public void SellRemove()
	{
		if(RedCircleNumber.activeSelf)
		{
			int number = int.Parse(RedCircleNumber.GetComponentInChildren<UILabel>().text);
			RedCircleNumber.SetActive(false);
			UnitPanel.instance.UnitSell.Remove(number);
		}
	}
	
	public void setUnitInfo(Unit data)
	{
		setBorder(data.Element);
		setLabel(data.LabelLevel);
		StorageID = data.StorageID;
	}
	
	public void setEnhance(Unit data)
	{
		setEnhance(data.EnhanceLevel, data.WideEnhance);
	}
	
	public void setEnhance(Job data)
	{
		setEnhance(data.EnhanceLevel, false);
	}
	
	/// <summary>
	/// A positive level shows "+N", cyan when wide and orange otherwise; zero or less clears it.
	/// Example: level 3, wide gives "+3" in cyan.
	/// </summary>
	public void setEnhance(int EnhanceLevel, bool isWide)
	{
		if(EnhanceLevel > 0)
		{
			EnhanceLabel.text = "+" + EnhanceLevel;

			if(isWide)
			{
				EnhanceLabel.color = new Color(0, 1, 1, 1);
			}
			else
			{
				EnhanceLabel.color = new Color(1, 0.5f, 0, 1);
			}
		}
		else
		{
			EnhanceLabel.text = string.Empty;
		}
	}
	
	/// <summary>
	/// Same as the two-argument overload with a thumbnail, then the rarity star is hidden.
	/// </summary>
	public void setTeamUnitInfo(Unit data)
	{
		setTeamUnitInfo(data, true);
		Utils.Hide(Star.gameObject);
	}
	
	public void setTeamUnitInfo(Unit data, bool getThumbnail)
	{
		StorageID = data.StorageID;
		setElement(data.Element);
		setLabel(data.LabelLevel);
		setEnhance(data);
		if(getThumbnail)
		{
			// Bundle path is built from the unit's CodeName and loaded with the "thumbnail" asset
			// name.
			gameObject.GetComponent<ImageHelper>().Load("unit/" + GameManager.instance.UserObj.OUnit.Unit(StorageID).Data.CodeName + ".unity3d", "thumbnail");
		}
	}
	
	public void setCharacter()
	{
		setCharacter(true);
	}
	
	/// <summary>
	/// The character's enhance label uses the same orange as a non-wide unit, and the icon stops
	/// responding to clicks.
	/// </summary>
	public void setCharacter(bool getThumbnail)
	{
		setBorder(GameManager.instance.UserObj.Character.element);
		setLabel(GameManager.instance.UserObj.Character.CurrentJob.LabelLevel);
		if(GameManager.instance.UserObj.Character.CurrentJob.EnhanceLevel > 0)
		{
			EnhanceLabel.text = "+" + GameManager.instance.UserObj.Character.CurrentJob.EnhanceLevel;
			EnhanceLabel.color = new Color(1, 0.5f, 0, 1);
		}
		else
		{
			EnhanceLabel.text = string.Empty;
		}
		CanClick = false;
		if(getThumbnail)
		{
			gameObject.GetComponent<ImageHelper>().Load("character/" + GameManager.instance.UserObj.Character.CodeName + ".unity3d", "thumbnail");
		}
	}
	
	public void setEmpty()
	{
		// Hides the visible parts of a slot; the image is cleared only when it exists and holds a
		// sprite.
		Utils.Hide(Border.gameObject, Label.gameObject, Star.gameObject, SelectingBorder, BondActivate);
		EnhanceLabel.text = string.Empty;
		if((Image != null) && (Image.sprite2D != null))
		{
			Image.sprite2D = null;
		}
	}
	 
	/// <summary>
	/// Shows the separate unknown placeholder and hides this icon; does nothing if no placeholder
	/// is assigned.
	/// </summary>
	public void setUnknown()
	{
		if(UnknownUnit != null)
		{
			Utils.Show(UnknownUnit.gameObject);
			Utils.Hide(gameObject);
		}
	}
	
	/// <summary>
	/// A warning also blocks clicks until unsetWarning runs.
	/// </summary>
	public void setWarning(string localizeKey)
	{
		WarningText.gameObject.SetActive(true);
		WarningText.text = Localization.Get(localizeKey);
		CanClick = false;
	}
	
	public void unsetWarning()
	{
		GameObject go = WarningText.gameObject;
		if(go.activeSelf)
		{
			go.SetActive(false);
		}
		CanClick = true;
	}
	
	public void SetNew()
	{
		Utils.Show(NewIcon);
	}
	
	/// <summary>
	/// Membership in the active team shows the main icon and stops the loop; membership in any
	/// other team shows the other icon, so both can appear if another team is visited first.
	/// </summary>
	public void SetInParty()
	{
		Utils.Hide(PartyMainIcon, PartyOtherIcon);
		foreach(string key in GameManager.instance.UserObj.OUnit.Teams.Keys)
		{
			if(GameManager.instance.UserObj.OUnit.Teams[key].isTeamMember(StorageID))
			{
				if(key == GameManager.instance.UserObj.ActiveTeamID.ToString())
				{
					Utils.Show(PartyMainIcon);
					break;
				}
				else
				{
					Utils.Show(PartyOtherIcon);
				}
			}
		}
	}
	
	public void SetFavorite()
	{
		Utils.Hide(FavoriteIcon);
		// Units is keyed by StorageID as a string; an unknown id leaves the favorite icon hidden.
		if(GameManager.instance.UserObj.OUnit.Units.ContainsKey(StorageID.ToString()))
		{
			if(GameManager.instance.UserObj.OUnit.Units[StorageID.ToString()].IsFavorite)
			{
				Utils.Show(FavoriteIcon);
			}
		}
	}
	
	public void SetFadeOverlay()
	{
		SetFadeOverlay(true);
	}
	
	public void SetFadeOverlay(bool isShow)
	{
		FadeOverlay.SetActive(isShow);
	}
	
	public void SetIconGem(bool isShow)
	{
		// Any exception from Utils.SetActive is swallowed, so this call never throws.
		try
		{
			Utils.SetActive(IconGem, isShow);
		}
		catch
		{
		}
	}
}
