/*
 * Shows the defeat screen: it counts the units collected by rarity, plus items, money and
 * stardust, hides the battle UI, sends a lose request, and plays game-over music. The content area
 * appears only when the lose callback arrives, and that callback stores the lose ID that a revive
 * needs. Yes checks the gem count, sends a revive request, then reloads each occupied ally slot
 * and returns to battle. No records a loss and loads the Main scene. isShowing keeps a repeated
 * Show from sending another request, and makes Hide do nothing when the panel isn't shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GameOverPanel : MonoBehaviour
{
	public static GameOverPanel instance;
	public GameObject container, Overlay, Content;
	public UILabel Star1UnitLabel, Star2UnitLabel, Star3UnitLabel, Star4UnitLabel, Star5UnitLabel, Star6UnitLabel, ItemLabel, ZenyLabel, StardustLabel;
	public GameObject ReviveContainer, ReviveProhibitedContainer;
	[HideInInspector]
	public bool isShowing = false;
	/// <summary>
	/// Filled from the lose response under the key passed in; SendReviveRequest sends it back.
	/// </summary>
	private string DungeonLoseID;
	
	void Awake() {
		instance = this;
		isShowing = false;
	}
	
	/// <summary>
	/// Rarity r adds to units[r - 1], so two rarity-3 units show as "x02" on Star3UnitLabel. D5
	/// pads money and stardust, so 1234 shows as "x01234".
	/// </summary>
	public void Show()
	{
		int[] units = new int[6];
		foreach (var unit in BattleManager.instance.CurrentUnits.List) {
			units[GameManager.instance.UnitData.get(unit.ID).Rarity-1] += unit.Count;
		}
		
		Star1UnitLabel.text = "x" + units[0].ToString("D2");
		Star2UnitLabel.text = "x" + units[1].ToString("D2");
		Star3UnitLabel.text = "x" + units[2].ToString("D2");
		Star4UnitLabel.text = "x" + units[3].ToString("D2");
		Star5UnitLabel.text = "x" + units[4].ToString("D2");
		Star6UnitLabel.text = "x" + units[5].ToString("D2");
		ItemLabel.text = "x" + BattleManager.instance.CurrentItems.sum.ToString("D2");
		ZenyLabel.text = "x" + BattleManager.instance.CurrentMoney.ToString("D5");
		StardustLabel.text = "x" + BattleManager.instance.CurrentStarDust.ToString("D5");
		
		// Content stays hidden until SendRequestLoseCompleted, so the buttons can't act before a
		// lose ID exists.
		Utils.Hide(Content);
		Utils.Show(Overlay);
		Utils.Show(container);

		if (!isShowing) {
			BattleManager.instance.HideChildsByName("ActionButtonContainer", "DragableUnitContainer",
				"UnitContainer", "DamageContainer", "SpeedLine", "CutSceneContainer", "ItemContainer");

			if (BattleManager.instance.isReviveProhibited) {
				Utils.Show(ReviveProhibitedContainer);
				Utils.Hide(ReviveContainer);
			}
			else {
				Utils.Show(ReviveContainer);
				Utils.Hide(ReviveProhibitedContainer);
			}
			
			BattleManager.instance.IOProxy.SendLoseRequest(SendRequestLoseCompleted);
			
			SoundManager.BGM.Play(SoundManager.BGM.GameOver, true, true, false);
		}
		
		isShowing = true;
		Messenger.Broadcast("GameOverShowed", false);
	}
	
	private void SendRequestLoseCompleted(JSONNode data, string lose_key) {
		if (data != null) DungeonLoseID = data[lose_key].AsString;
		
		Utils.Show(Content);
	}
	
	public void Hide()
	{
		// Restores the battle containers, including EnemyHpContainer and BossHP, and the music
		// clip from before.
		if (!isShowing) return;

		BattleManager.instance.ShowChildsByName("EnemyHpContainer", "BossHP", "ActionButtonContainer", "DragableUnitContainer",
			"UnitContainer", "DamageContainer", "SpeedLine", "CutSceneContainer", "ItemContainer");
		Utils.Hide(container);
		SoundManager.BGM.RestoreClip();
		isShowing = false;
	}

	public void No()
	{
		GameManager.instance.LastBattleResult = "lose";
		SceneController.instance.LoadLevel("Main", BattleManager.instance.battleMode);
	}
	
	/// <summary>
	/// At least 10 gems are needed; otherwise only an error message is shown and no request is
	/// sent.
	/// </summary>
	public void Yes()
	{
		if (GameManager.instance.UserObj.Money.Gem < 10) MessageBoxPanel.instance.Show(Localization.Get("error_not_enough_gem"));
		else {
			LoadingPanel.instance.ShowSmall();
			BattleManager.instance.IOProxy.SendReviveRequest(DungeonLoseID, SendRequestReviveComplete);
		}
	}

	private void SendRequestReviveComplete() {
		StartCoroutine( _yes() );
	}
	
	/// <summary>
	/// Resets playerData to the first-time snapshot and refills MP to max for each occupied slot.
	/// Slots whose JSON prints as "[  ]" or "{  }" are treated as empty and skipped.
	/// </summary>
	IEnumerator _yes()
	{
		BattleManager.instance.playerData = BattleManager.instance.playerDataFirstTime;
		
		for (var i = 0; i < 6; i++) {
			if (BattleManager.instance.playerData["army"][i].ToString() != "[  ]" &&
			    BattleManager.instance.playerData["army"][i].ToString() != "{  }") {
				BattleManager.instance.playerData["army"][i]["mp"]["current"].AsInt = BattleManager.instance.playerData["army"][i]["mp"]["max"].AsInt;
				// At high particle quality, names in the P1/P2 list load both "_p1" and "_p2"
				// skill variants, and the attack particle uses the "_p1" name.
				if (ConfigGame.instance.ParticleQuality == "high") {
				    string particleName = string.Empty;
                    if (!Utils.empty(BattleManager.instance.playerData["army"][i]["SkillParticleName"].AsString)) {
                        particleName = BattleManager.instance.playerData["army"][i]["SkillParticleName"].AsString;
                        if (BattleManager.instance.getP1P2Particle().Contains(particleName)) {
                            StartCoroutine(BattleManager.instance.loadParticleAndAddToSkillParticles(particleName + "_p1", () => {}));
                            StartCoroutine(BattleManager.instance.loadParticleAndAddToSkillParticles(particleName + "_p2", () => {}));
                        }
                        else {
                            StartCoroutine(BattleManager.instance.loadParticleAndAddToSkillParticles(particleName, () => {}));
                        }
                    }
					if (!Utils.empty(BattleManager.instance.playerData["army"][i]["ParticleName"].AsString)) {
                        particleName = BattleManager.instance.playerData["army"][i]["ParticleName"].AsString;
                        if (BattleManager.instance.getP1P2Particle().Contains(particleName)) {
                            particleName += "_p1";
                        }
						StartCoroutine(BattleManager.instance.loadAttackParticleToUnit("p1", particleName, i, () => {}));
					}
				}
				
				// Large bosses (size above 1) load "unit_big/<codename>_big.unity3d", smaller
				// bosses load "unit/<codename>.unity3d", and other units load
				// "<unitType>/<codename>.unity3d".
				string bundleUrl;
				switch (BattleManager.instance.playerData["army"][i]["unitType"].AsString) {
					case "boss":
						if (BattleManager.instance.playerData["army"][i]["size"].AsFloat <= 1) {
							bundleUrl = "unit/" + (string)BattleManager.instance.playerData["army"][i]["codename"] + ".unity3d";
						}
						else {
							bundleUrl = "unit_big/" + (string)BattleManager.instance.playerData["army"][i]["codename"] + "_big.unity3d";
						}
						break;
					default:
						bundleUrl = (string)BattleManager.instance.playerData["army"][i]["unitType"] + "/" + (string)BattleManager.instance.playerData["army"][i]["codename"] + ".unity3d";
						break;
				}
				// Downloads run one slot at a time, and each WWW is cleaned before the next slot.
				yield return StartCoroutine(BattleManager.instance.AllyUnits[i].spriteHelper.DownloadAndCache(bundleUrl,
					BattleManager.instance.SpriteSheetGet(BattleManager.instance.playerData["army"][i]), true, i==6,
					Resources.Load<AudioClip>("Sound_effect/Unit/" + (string) BattleManager.instance.playerData["army"][i]["damage_clip"]),
					Resources.Load<AudioClip>("Sound_effect/Unit/" + (string) BattleManager.instance.playerData["army"][i]["dead_clip"]),
					() => {}));
				yield return Utils.WWWClean(BattleManager.instance.AllyUnits[i].spriteHelper.loadedWWW);
			}
		}
		
		BattleManager.instance.UpdatePlayerImage();
		BattleManager.instance.UpdatePlayerResources(true, false, false);
		LoadingPanel.instance.Hide();
		Hide();
		// Waits one frame after hiding the panel, then turns auto mode off if it was on.
		yield return null;
		
		if (BattleManager.instance.isInAutoMode) BattleManager.instance.AutoButtonToggle();
		BattleManager.instance.AttackButton.FadeIn();
		
		// Revived allies go back to idle, become tappable again, and fade back to full alpha over
		// one second.
		for (var i = 0; i < 6; i++) {
			if (BattleManager.instance.playerData["army"][i].ToString() != "[  ]" &&
			    BattleManager.instance.playerData["army"][i].ToString() != "{  }") {
				BattleManager.instance.AllyUnits[i].spriteHelper.setAction("idle");
				BattleManager.instance.AllyUnits[i].GetComponent<BoxCollider>().enabled = true;
				TweenAlpha.Begin(BattleManager.instance.AllyUnits[i].spriteHelper.gameObject, 1, 1f);
				TweenAlpha.Begin(BattleManager.instance.AllyUnits[i].StatusIcon.gameObject, 1, 1f);
				TweenAlpha.Begin(BattleManager.instance.AllyUnits[i].Shadow.gameObject, 1, 1f);
			}
		}
	}
	
	void OnDestroy() {
		instance = null;
	}
}
