using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The arena's home page: the orbs that pay for arena battles with the time to the next one, and
/// the time left in the tournament and until the battle count resets.
/// </summary>
public class ArenaHomeContainer : MonoBehaviour
{
	public UILabel OrbLabel;
	public UILabel OrbTimeLabel;
	public UIProgressBar OrbProgressBar;
	public UILabel TournamentTimeLabel;
	public UILabel BattleCountResetTimeLabel;

	void OnEnable() {
		UpdateArenaOrb();
	}

	public void Render(DateTime tournamentEndTime, DateTime battleCountResetTime) {
		TournamentTimeLabel.text = Utils.timeToLongString((tournamentEndTime - Utils.DateTimeNow()).TotalSeconds);
		BattleCountResetTimeLabel.text = Utils.timeToLongString((battleCountResetTime - Utils.DateTimeNow()).TotalSeconds);
		StopAllCoroutines();
		UpdateArenaOrb();
	}

	/// <summary>
	/// Below the maximum a countdown to the next orb runs; at the maximum it is stopped and blanked.
	/// </summary>
	public void UpdateArenaOrb() {
		RefillPoint orb = GameManager.instance.UserObj.ArenaOrb;
		orb.Set(OrbProgressBar);
		OrbLabel.text = orb.Current + "/" + orb.Max;
		if (orb.Current < orb.Max) {
			StartCoroutine(OrbTimeTick());
		} else {
			StopAllCoroutines();
			OrbTimeLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// An arena fight for an orb; without one the warning panel offers to refill them.
	/// </summary>
	public void Fight() {
		SoundManager.SFX.Play(SoundManager.SFX.OK);
		if (GameManager.instance.UserObj.ArenaOrb.Current > 0) {
			LoadingPanel.instance.ShowSmall();
			GameManager.instance.BattleMode = "arena";
			GameManager.instance.LoadBattle();
			GoogleAnalyticsV4.instance.LogEvent("Arena", "Battle", "ArenaBattle", 1);
		} else {
			GameManager.instance.LoadArenaWarningPanel(ArenaPanel.instance.gameObject);
		}
	}

	IEnumerator OrbTimeTick() {
		while (true) {
			RefillPoint orb = GameManager.instance.UserObj.ArenaOrb;
			double nextRefillTime = orb.LastRefillTime + GameManager.instance.GameData.Refill.ArenaOrb;
			OrbTimeLabel.text = Utils.timeToString(Math.Max(0, nextRefillTime - Utils.Timestamp()));
			if (nextRefillTime <= Utils.Timestamp()) {
				orb.LastRefillTime = Utils.Timestamp();
				orb.Current++;
				break;
			}
			yield return new WaitForSeconds(1f);
		}
		UpdateArenaOrb();
	}
}
