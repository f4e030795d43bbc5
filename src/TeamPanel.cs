using UnityEngine;

/// <summary>
/// Team editing opened over another page (quest prepare): the team strip of TeamManage and its
/// position swapping, without the unit list of the unit page.
/// </summary>
public class TeamPanel : MonoBehaviour {
	public static TeamPanel instance;

	public TeamController TeamManage;

	public enum TeamState {
		NORMAL,
		TeamManage,
		TeamPosition,
		TeamDestination
	}

	[HideInInspector]
	public TeamState currentState;

	[HideInInspector]
	public int UnitSelecting; // the slot picked first when two positions are swapped.

	[HideInInspector]
	public bool TeamRefresh;

	void Awake() {
		instance = this;
		TeamRefresh = true;
	}

	public void Show() {
		Utils.Show(gameObject);
		currentState = TeamState.NORMAL;
		Navigation.instance.setLabel(Localization.Get("manage_team"));
		TeamManage.Show();
		// Drawn once; later visits reuse the strip unless a refresh was asked for.
		if (TeamRefresh || !TeamManage.Rendered) {
			LoadingPanel.instance.ShowSmall();
			TeamRefresh = false;
			TeamManage.Refresh(() => {
				TeamManage.Rendered = true;
				LoadingPanel.instance.Hide();
			});
		}
	}

	/// <summary>
	/// The team changes are posted to the server when the panel closes.
	/// </summary>
	public void Hide() {
		GameManager.instance.PostUnitUpdate();
		Destroy(gameObject);
	}

	/// <summary>
	/// Getter with side effects, read by the back button: while a position swap is under way it
	/// ends the swap and returns false; otherwise the team panel has nothing left to step back
	/// through and it returns true.
	/// </summary>
	public bool VortexNavBackButton {
		get {
			switch (currentState) {
				case TeamState.TeamPosition:
				case TeamState.TeamDestination:
					TeamManage.ButtonChangePositionDone();
					return false;
			}
			return true;
		}
	}

	public void UnitIconClick(UnitIcon icon) {
		switch (currentState) {
			case TeamState.TeamPosition:
				PickPosition(icon.Position, icon.SelectingBorder);
				break;
			case TeamState.TeamDestination:
				if (icon.CheckChangePosition) {
					ChangePosition(icon.Position);
				}
				break;
			default:
				if (TeamManage.CanChange) {
					ShowInfo(icon.Position);
				}
				break;
		}
	}

	public void UnitReservClick(UnitReserve reserve) {
		switch (currentState) {
			case TeamState.TeamPosition:
				PickPosition(reserve.Position, reserve.SelectingBorder);
				break;
			case TeamState.TeamDestination:
				if (reserve.CheckChangePosition) {
					ChangePosition(reserve.Position);
				}
				break;
			default:
				if (TeamManage.CanChange && reserve.StorageID > -1) {
					ShowInfo(reserve.Position);
				}
				break;
		}
	}

	public void OnPressUnit(UnitIcon icon) {
		ShowInfo(icon.Position);
	}

	public void OnPressUnitReserve(UnitReserve reserve) {
		ShowInfo(reserve.Position);
	}

	void PickPosition(int position, GameObject selectingBorder) {
		Utils.Show(selectingBorder);
		SoundManager.SFX.Play(SoundManager.SFX.Select);
		UnitSelecting = position;
		currentState = TeamState.TeamDestination;
		Navigation.instance.setLabel(Localization.Get("select_new_position"));
	}

	void ChangePosition(int position) {
		SoundManager.SFX.Play(SoundManager.SFX.Select);
		TeamManage.ChangeUnitPosition(position);
		TeamManage.UnSelect(UnitSelecting);
		currentState = TeamState.TeamPosition;
		Navigation.instance.setLabel(Localization.Get("select_unit"));
	}

	/// <summary>
	/// The hero's slot opens the character info, a filled slot the info of its unit; an empty slot
	/// does nothing.
	/// </summary>
	void ShowInfo(int position) {
		Team team = GameManager.instance.UserObj.OUnit.CurrentTeam;
		if (team.CharacterPosition == position) {
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			GameManager.instance.LoadCharacterInfo();
		} else if (team.TeamUnitStorageID[position].HasValue) {
			SoundManager.SFX.Play(SoundManager.SFX.OK);
			GameManager.instance.LoadUnitInfo(team.TeamUnitStorageID[position].Value, "storage", false);
		}
	}

	void OnDestroy() {
		instance = null;
	}
}
