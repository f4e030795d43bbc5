using System;
using UnityEngine;

/// <summary>
/// Root panel of the arena. GameManager fills the tournament and battle count reset times from the
/// arena enter answer before ShowHome.
/// </summary>
public class ArenaPanel : MonoBehaviour
{
	public static ArenaPanel instance;
	public GameObject Container;
	public ArenaHomeContainer homeContainer;
	[HideInInspector]
	public DateTime TournamentEndTime;
	[HideInInspector]
	public DateTime BattleCountResetTime;

	void Awake() {
		instance = this;
		SoundManager.BGM.Play(SoundManager.BGM.Menu);
	}

	public void ShowHome() {
		Utils.Show(Container);
		Utils.Show(homeContainer.gameObject);
		Navigation.instance.Show();
		Navigation.instance.setLabel();
		homeContainer.Render(TournamentEndTime, BattleCountResetTime);
	}

	public void Hide() { Hide(true); }
	public void Hide(bool isDestroy) {
		Utils.Hide(Container);
		if (isDestroy) {
			Destroy(gameObject);
		}
	}

	void OnDestroy() {
		instance = null;
	}
}
