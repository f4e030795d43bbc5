/*
 * Drives one team or reserve slot: it paints a unit's border, level label and enhance tag, or
 * clears the slot, and routes clicks and long presses. On the unit page a click steps UnitPanel
 * through its team stages, manage to select and position to destination, with CheckChangePosition
 * deciding whether the chosen source slot may swap with this one. Off the unit page, clicks go to
 * TeamPanel. A press held about two seconds opens unit info unless a panel is in a state where
 * presses are ignored. StorageID -1 marks an empty slot and blocks that long-press action.
 */
using UnityEngine;
using System.Collections;

public class UnitReserve : MonoBehaviour {

	public UILabel Label;
	public UISprite Border;
	public ImageHelper Image;
	public UISprite Star;
	public GameObject SelectingBorder;
	public GameObject BondActivate;
	public UILabel EnhanceLabel;
	
	/// <summary>
	/// Index of this slot in the current team; used as the key into TeamUnitStorageID and compared
	/// with the character's position.
	/// </summary>
	[HideInInspector]
	public int Position;
	/// <summary>
	/// Storage id of the shown unit; setUnitInfo sets it and setEmpty resets it to -1.
	/// </summary>
	[HideInInspector]
	public int StorageID;

	public void OnClick() {
		if(Navigation.instance.Current == Navigation.GamePage.Unit) {
			OnClickUnitPanel();
		} else {
			TeamPanel.instance.UnitReservClick(this);
		}
    }

	/// <summary>
	/// Read from the user's unit storage by StorageID on each get.
	/// </summary>
	public UnitData Data {
		get {
			return GameManager.instance.UserObj.OUnit.Unit(StorageID).Data;
		}
	}
	
	private void OnClickUnitPanel() {
		Navigation.instance.GoTo(Navigation.GamePage.Unit);

		switch (UnitPanel.instance.currentState) {
		case UnitPanel.UnitStage.TEAM_MANAGE:
			if (UnitPanel.instance.TeamController.CanChange) {
				SoundManager.SFX.Play (SoundManager.SFX.OK);
				// Stores this slot's position in UnitPanel before switching to TEAM_SELECT.
				UnitPanel.instance.UnitSelecting = Position;
				UnitPanel.instance.Show (UnitPanel.UnitStage.TEAM_SELECT);
			}
			break;
		case UnitPanel.UnitStage.TEAM_SELECT:
			SoundManager.SFX.Play (SoundManager.SFX.OK);
			UnitPanel.instance.Show (UnitPanel.UnitStage.TEAM_MANAGE);
			// The clicked unit's StorageID is passed as the selection after the panel returns to
			// TEAM_MANAGE.
			UnitPanel.instance.TeamSelectController.TeamUpdate ((int?)this.StorageID);
			break;
		case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
			Utils.Show (SelectingBorder);
			SoundManager.SFX.Play (SoundManager.SFX.Select);
			UnitPanel.instance.UnitSelecting = Position;
			UnitPanel.instance.Show (UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION);
			break;
		case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
			// The source of the swap is read from GameManager.SwitchUnitSelecting inside
			// CheckChangePosition, while this slot is the destination.
			if(CheckChangePosition) {
				SoundManager.SFX.Play (SoundManager.SFX.Select);
				UnitPanel.instance.TeamController.ChangeUnitPosition (Position);
				UnitPanel.instance.Show (UnitPanel.UnitStage.TEAM_MANAGE_POSITION);
			}
			break;
		}
	}

	/// <summary>
	/// Compares this slot, the destination, with GameManager.SwitchUnitSelecting, the source. It
	/// refuses a swap with itself, any move that would put an empty entry into slot 0 unless the
	/// character slot is involved, and any trade between the character's slot and a slot above 4.
	/// For example, with the character at 2, source 2 and destination 5 show a warning and return
	/// false. Reading the property can show a warning box as a side effect.
	/// </summary>
	public bool CheckChangePosition {
		get {
			Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
			if (Position == GameManager.instance.SwitchUnitSelecting) {
				return false;
			}
			// Moving into slot 0 from a non-character slot needs a unit at the source, otherwise
			// slot 0 would receive an empty entry.
			if (Position == 0 && GameManager.instance.SwitchUnitSelecting != team.CharacterPosition) {
				if (!team.TeamUnitStorageID [GameManager.instance.SwitchUnitSelecting].HasValue) {
					return false;
				}
			}
			// Mirror case: slot 0 cannot go to an empty non-character slot; the warning appears
			// only when slot 0 is also the character's position.
			if (GameManager.instance.SwitchUnitSelecting == 0 && Position != team.CharacterPosition) {
				if (!team.TeamUnitStorageID [Position].HasValue) {
					if (GameManager.instance.SwitchUnitSelecting == team.CharacterPosition) {
						MessageBoxPanel.instance.Show(Localization.Get("warning_cannot_change_position"));
					}
					return false;
				}
			}
			// The character's slot and slots above 4 cannot trade places in either direction.
			if (GameManager.instance.SwitchUnitSelecting == team.CharacterPosition && Position > 4) {
				MessageBoxPanel.instance.Show(Localization.Get("warning_cannot_change_position"));
				return false;
			}
			if (GameManager.instance.SwitchUnitSelecting > 4 && Position == team.CharacterPosition) {
				MessageBoxPanel.instance.Show(Localization.Get("warning_cannot_change_position"));
				return false;
			}
			return true;
		}
	}

	private void setLabel(string text) {
		Label.gameObject.SetActive(true);
		Label.text = text;
	}

	/// <summary>
	/// Elements with no case here keep the previous sprite name, but the border is still activated.
	/// </summary>
	private void setBorder(GlobalEnum.Element e) {
		Border.gameObject.SetActive(true);

		switch (e) {
			case GlobalEnum.Element.DARK:
				Border.spriteName = "unit_border_dark";
				break;
			case GlobalEnum.Element.FIRE:
				Border.spriteName = "unit_border_fire";
				break;
			case GlobalEnum.Element.LIGHT:
				Border.spriteName = "unit_border_light";
				break;
			case GlobalEnum.Element.NATURE:
				Border.spriteName = "unit_border_nature";
				break;
			case GlobalEnum.Element.NONE:
				Border.spriteName = "unit_border_none";
				break;
			case GlobalEnum.Element.THUNDER:
				Border.spriteName = "unit_border_thunder";
				break;
			case GlobalEnum.Element.WATER:
				Border.spriteName = "unit_border_water";
				break;
		}
	}

	/// <summary>
	/// Counts outside 1 to 6 keep the previous star sprite, but the star is still activated.
	/// </summary>
	private void setStar(int count) {
		Star.gameObject.SetActive(true);

		switch (count) {
			case 1:
				Star.spriteName = "star_1";
				break;
			case 2:
				Star.spriteName = "star_2";
				break;
			case 3:
				Star.spriteName = "star_3";
				break;
			case 4:
				Star.spriteName = "star_4";
				break;
			case 5:
				Star.spriteName = "star_5";
				break;
            case 6:
                Star.spriteName = "star_6";
                break;
		}
	}

	public void ShowBondActivate(Sprite img){
	}
	public void HideBondActive(){
		Utils.Hide (BondActivate);
	}

	/// <summary>
	/// Sets StorageID so that Data, setImage() and the long press refer to this unit; the icon
	/// sprite is assigned separately through a setImage overload.
	/// </summary>
	public void setUnitInfo(Unit unit) {
		Utils.Show (Image.gameObject);
		setBorder(unit.Element);
		setLabel (unit.LabelLevel);
		StorageID = unit.StorageID;
		setEnhance (unit);
	}

	private void setEnhance(Unit unit) {
		if (unit.EnhanceLevel > 0) {
			// Enhance level 3 shows "+3"; wide enhancement is tinted cyan, otherwise orange.
			EnhanceLabel.text = "+" + unit.EnhanceLevel.ToString();
			if(unit.WideEnhance) {
				EnhanceLabel.color = new Color(0,1f,1f,1f);
			} else {
				EnhanceLabel.color = new Color(1f,0.5f,0,1f);
			}
		} else {
			// A level of 0 or below clears the tag text.
			EnhanceLabel.text = string.Empty;
		}
	}

    public void setImage(Sprite sprite) {
        UI2DSprite uiSprite = Image.GetComponent<UI2DSprite>();
        
        uiSprite.sprite2D = sprite;
        // Copies the ImageHelper's depth so the sprite draws at the same layer.
        uiSprite.depth = Image.depth;
    }
	
	public void setImage() {
        UI2DSprite sprite = Image.GetComponent<UI2DSprite>();
		// Looks up the icon by the stored unit's CodeName, so StorageID must already be set, for
		// example by setUnitInfo.
		sprite.sprite2D = IconManager.instance.Get (GameManager.instance.UserObj.OUnit.Unit(StorageID).Data.CodeName, "unit");
    }
	
	public void setEmpty() {
        Utils.Hide(new GameObject[] { SelectingBorder, Label.gameObject, Border.gameObject, Image.gameObject, BondActivate });
        
        EnhanceLabel.text = string.Empty;
		// -1 is the empty marker that WaitToShow checks before opening info.
		StorageID = -1;
    }

    /// <summary>
    /// A press starts the timer coroutine and a release stops it, so only a held press opens info.
    /// Starting and stopping it by name is what lets the release cancel the coroutine begun by the
    /// press. Presses are ignored in the UnitPanel and TeamPanel states listed below.
    /// </summary>
    private void OnPress(bool isPressed) {
        if(UnitPanel.instance != null) {
            switch(UnitPanel.instance.currentState){
                case UnitPanel.UnitStage.TEAM_MANAGE_POSITION:
                case UnitPanel.UnitStage.TEAM_MANAGE_DESTINATION:
                case UnitPanel.UnitStage.UNIT_UPGRADE:
                case UnitPanel.UnitStage.UNIT_UPGRADE_ADD:
                case UnitPanel.UnitStage.UNIT_EVOLVE:
                case UnitPanel.UnitStage.CHARACTER_UPGRADE:
                case UnitPanel.UnitStage.UNIT_SELL:
                    return;
            }
        }

        if(TeamPanel.instance != null) {
            switch(TeamPanel.instance.currentState){
                case TeamPanel.TeamState.TeamPosition:
                case TeamPanel.TeamState.TeamDestination:
                    return;
            }
        }

        if(isPressed) {
            StartCoroutine("WaitToShow");
        } else {
            StopCoroutine("WaitToShow");
        }
        
    }
    
    IEnumerator WaitToShow() {
        float timer = 2f;
        
        // Counts down by frame time, so the loop ends after at least two seconds of frames.
        while(timer >= 0) {
            yield return null;
            timer -= Time.deltaTime;
        }
        
        if(StorageID > -1 ) {
            SoundManager.SFX.Play(SoundManager.SFX.OK);
            
            if(Navigation.instance.Current == Navigation.GamePage.Unit) {
                // In TEAM_MANAGE the team entry at this Position picks the unit; otherwise this
                // slot's own StorageID does.
                if(UnitPanel.instance.currentState == UnitPanel.UnitStage.TEAM_MANAGE) {
                    ShowFromTeamManage();
                } else {
                    ShowUnitInfoUnit();
                }
                
                
            } else {
                TeamPanel.instance.OnPressUnitReserve(this);
            }
        }
    }
    
    private void ShowFromTeamManage() {
        // Does nothing when the team entry at Position is empty.
        if (GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID [Position].HasValue) {
            Navigation.instance.GoTo();
            UnitPanel.instance.UnitSelecting = GameManager.instance.UserObj.OUnit.CurrentTeam.TeamUnitStorageID [Position].Value;
            GameManager.instance.LoadUnitInfo ( UnitPanel.instance.UnitSelecting, "storage" );
        }
    }
    
    private void ShowUnitInfoUnit() {
        UnitPanel.instance.UnitSelecting = StorageID;
        
        GameManager.instance.LoadUnitInfo(UnitPanel.instance.UnitSelecting, "storage");
        Navigation.instance.GoTo();
    }
}
