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

	IEnumerator OrbTimeTick() {
		while (true) {
			RefillPoint orb = GameManager.instance.UserObj.ArenaOrb;
			double nextRefillTime = orb.LastRefillTime + GameManager.instance.GameData.Refill.ArenaOrb;
			OrbTimeLabel.text = Utils.timeToString(Math.Max(0, nextRefillTime - Utils.Timestamp()));
			yield return new WaitForSeconds(1f);
		}
	}
}
