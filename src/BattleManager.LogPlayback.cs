/*
 * Plays back a battle log as animation and decides what happens when the log runs out.
 * _callLuaInit sets the wave label and waits for BattleRun("initWave"). It asks BattleRun for log
 * preparation on every call except the first, then refreshes resources and elements. logRunPrepare
 * resets the cut-scene lists and skill counters and sets currentLogIndex to 0. logRun then sends
 * each entry to a handler by its type. The pre_skill, unknown-type and waitForEndTurn paths move
 * on by incrementing currentLogIndex and calling logRun again. When no entry is left, logRun picks
 * the next turn, game over, a dash to the next wave, or the win flow. In the win flow, the IOProxy
 * callback and WaitForRequestSent share the RequestSent flag. AttachUnitData fills in unit JSON
 * with stat max/current pairs and presentation data.
 */
using UnityEngine;
using GlobalEnum;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;

using System;

public partial class BattleManager : MonoBehaviour {
	/// <summary>
	/// Lets callers that are not coroutines start wave initialisation.
	/// </summary>
	public void CallLuaInit(bool isFirst, bool isPassWave) {
		StartCoroutine(_callLuaInit(isFirst, isPassWave));
	}
	IEnumerator _callLuaInit(bool isFirst, bool isPassWave) {
		WaveLabel.text = wave["current"].AsInt + "/" + wave["max"].AsInt;

		bool shouldRunLogPrepare = false;
		if (!isFirst) {
			shouldRunLogPrepare = true;
		}

		// Resources and elements are updated only after the BattleRun coroutine has finished.
		yield return StartCoroutine(BattleRun("initWave", -1, shouldRunLogPrepare));

		UpdatePlayerResources(isFirst, isPassWave);
		UpdatePlayerElement();
	}
	/// <summary>
	/// Works on one stat column, UnitStat[StatIndex], for every unit in Team[ArmyGroup]. Ordinary
	/// columns are wrapped as {max, current} pairs. ParticleName and codename pull presentation
	/// data from JobData, found by job_id, or from UnitData, found by unit_id. Rarity and Element
	/// take the special branch but add nothing here.
	/// </summary>
	void AttachUnitData(int StatIndex, JSONClass Team, string ArmyGroup, bool PlayerData) {
		// Starts from an empty string through SimpleJSON's implicit conversion and is reused for
		// each unit.
		JSONNode T_json = string.Empty;

		string Column = UnitStat[StatIndex];
		for(int i=0; i<(Team[ArmyGroup].AsArray).Count; i++) {
			if (Column != "ParticleName" && Column != "codename" && Column != "Rarity" && Column != "Element") {
				// Skips entries that are not objects and any unit whose lowercased column value is
				// already an object.
				if ((JSONNode)Team[ArmyGroup][i].AsObject != null && (JSONNode)Team[ArmyGroup][i].AsArray == null && (JSONNode)Team[ArmyGroup][i][Column.ToLower()].AsObject == null) {
					if (Team[ArmyGroup][i][Column.ToLower()].AsString != string.Empty) {
						// MP starts empty, with current "0", while every other stat starts full.
						// For example, a value of "120" gives {max:"120", current:"120"}.
						if (Column == "MP_MAX") {
							T_json = new JSONClass()
							{
								{"max", Team[ArmyGroup][i][Column.ToLower()].AsString},
								{"current", "0"}
							};
						} else {
							T_json = new JSONClass()
							{
								{"max", Team[ArmyGroup][i][Column.ToLower()].AsString},
								{"current", Team[ArmyGroup][i][Column.ToLower()].AsString}
							};
						}

						if (Column == "MP_MAX") {
							Team[ArmyGroup][i].Add("mp", T_json);
						} else {
							// The key is the lowercased column name with every "json" substring
							// removed. MP_MAX instead goes under "mp".
							Team[ArmyGroup][i].Add(Column.ToLower().Replace("json", string.Empty), T_json);
						}
					} else {
						// An empty stat value is reported to the server, and that unit gets no
						// pair for this column.
						Utils.SendErrorToServer("01 Missing From Server | [" + ArmyGroup + "][" + i + "]." + Column + ":" + (string)Team[ArmyGroup][i][Column.ToLower()]);
					}
				}
			} else {
				// job_id is checked before unit_id, so an entry that has both is treated as a
				// character.
				if (!Utils.empty(Team[ArmyGroup][i]["job_id"])) {
					string job_id = Team[ArmyGroup][i]["job_id"].AsString;

					if (Column == "ParticleName") {
						Team[ArmyGroup][i].Add("ParticleHit", JobData.ByID[job_id].Particle.HitCount.ToString());
						Team[ArmyGroup][i].Add("ParticleName", JobData.ByID[job_id].Particle.HitParticle);

						Team[ArmyGroup][i].Add("SkillParticleHit", JobData.ByID[job_id].Particle.SkillCount.ToString());
						Team[ArmyGroup][i].Add("SkillParticleName", JobData.ByID[job_id].Particle.SkillParticle);
						Team[ArmyGroup][i].Add("SkillDelayBetweenHit", JobData.ByID[job_id].Particle.SkillDelayBetweenHit.ToString());

						Team[ArmyGroup][i].Add("atk_position", JobData.ByID[job_id].atkPosition.ToString());
						Team[ArmyGroup][i].Add("atk_swing_clip", JobData.ByID[job_id].atkSwingClip);
						Team[ArmyGroup][i].Add("atk_hit_clip", JobData.ByID[job_id].atkHitClip);
						Team[ArmyGroup][i].Add("skill_position", JobData.ByID[job_id].skillPosition.ToString());
						Team[ArmyGroup][i].Add("skill_swing_clip", JobData.ByID[job_id].skillSwingClip);
						Team[ArmyGroup][i].Add("skill_hit_clip", JobData.ByID[job_id].skillHitClip);
						// "male" selects the male clips; any other gender value, including a
						// missing one, selects the female clips.
						if (Team[ArmyGroup][i]["gender"].AsString == "male") {
							Team[ArmyGroup][i].Add("damage_clip", (JobData.ByID[job_id].maleDamageClip));
							Team[ArmyGroup][i].Add("dead_clip", (JobData.ByID[job_id].maleDeadClip));
						} else {
							Team[ArmyGroup][i].Add("damage_clip", (JobData.ByID[job_id].femaleDamageClip));
							Team[ArmyGroup][i].Add("dead_clip", (JobData.ByID[job_id].femaleDeadClip));
						}

						Team[ArmyGroup][i].Add("nickname", Team[ArmyGroup][i]["name"].AsString);
						// Characters use a fixed image size. Units below derive theirs from
						// SpriteSize.
						Team[ArmyGroup][i].Add("image_size", "245");
					} else if (Column == "codename") {
						T_json = JobData.ByID[job_id].GetSpriteName(GenderExtensions.Parse((string)Team[ArmyGroup][i]["gender"]));

						Team[ArmyGroup][i].Add(Column.ToLower(), T_json);
						Team[ArmyGroup][i].Add("unitType", "character");
					}
				} else if (!Utils.empty(Team[ArmyGroup][i]["unit_id"])) {
					string unit_id = Team[ArmyGroup][i]["unit_id"];

					if (Column == "ParticleName") {
						Team[ArmyGroup][i].Add("ParticleHit", UnitData.ByID[unit_id].Particle.HitCount.ToString());
						Team[ArmyGroup][i].Add("ParticleName", UnitData.ByID[unit_id].Particle.HitParticle);

						Team[ArmyGroup][i].Add("SkillParticleHit", UnitData.ByID[unit_id].Particle.SkillCount.ToString());
						Team[ArmyGroup][i].Add("SkillParticleName", UnitData.ByID[unit_id].Particle.SkillParticle);
						Team[ArmyGroup][i].Add("SkillDelayBetweenHit", UnitData.ByID[unit_id].Particle.SkillDelayBetweenHit.ToString());

						Team[ArmyGroup][i].Add("atk_position", UnitData.ByID[unit_id].atkPosition.ToString());
						Team[ArmyGroup][i].Add("atk_swing_clip", UnitData.ByID[unit_id].atkSwingClip);
						Team[ArmyGroup][i].Add("atk_hit_clip", UnitData.ByID[unit_id].atkHitClip);
						Team[ArmyGroup][i].Add("skill_position", UnitData.ByID[unit_id].skillPosition.ToString());
						Team[ArmyGroup][i].Add("skill_swing_clip", UnitData.ByID[unit_id].skillSwingClip);
						Team[ArmyGroup][i].Add("skill_hit_clip", UnitData.ByID[unit_id].skillHitClip);
						Team[ArmyGroup][i].Add("damage_clip", UnitData.ByID[unit_id].damageClip);
						Team[ArmyGroup][i].Add("dead_clip", UnitData.ByID[unit_id].deadClip);

						Team[ArmyGroup][i].Add("nickname", UnitData.ByID[unit_id].NickName);
						// image_size = round(1400 * SpriteSize / 100). For example, SpriteSize 50
						// gives "700".
						Team[ArmyGroup][i].Add("image_size", Mathf.RoundToInt(1400*UnitData.ByID[unit_id].SpriteSize/100).ToString());
					} else if (Column == "codename") {
						T_json = UnitData.ByID[unit_id].CodeName;

						Team[ArmyGroup][i].Add(Column.ToLower(), T_json);
						// Only the unit whose array index equals the team's boss_index is tagged
						// "boss".
						if (Team["boss_index"] != null && i == Team["boss_index"].AsInt) {
							Team[ArmyGroup][i].Add("unitType", "boss");
						} else {
							Team[ArmyGroup][i].Add("unitType", "unit");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Must run before logRun(0), because it sets currentLogIndex back to 0.
	/// </summary>
	public void logRunPrepare() {
		PlayerCutScenePlayList.Clear();
		EnemyCutScenePlayList.Clear();

		SkillUsedCount.Clear();
		SkillUsedCount.Add("p1", 0);
		SkillUsedCount.Add("p2", 0);

		SkillRanCount.Clear();
		SkillRanCount.Add("p1", 0);
		SkillRanCount.Add("p2", 0);

		foreach (JSONNode action in log) {
			if (action["type"].AsString == "skill" && (JSONNode)action["aAction"].AsArray != null) {
				foreach (JSONNode skill in action["aAction"].AsArray) {
					if (skill["chainCount"] != null) {
						// Keeps, for each player, the highest chainCount + 1 across skill actions.
						// For example, p1 chains 0 and 2 give SkillUsedCount["p1"] = 3. The
						// lookups expect player to be "p1" or "p2", the only keys added.
						SkillUsedCount[action["player"].AsString] = Mathf.Max(SkillUsedCount[(string)action["player"]], skill["chainCount"].AsInt + 1);
					}
				}
			}
		}

		currentLogIndex = 0;
	}
	/// <summary>
	/// Called once for each log entry, with the index taken from currentLogIndex.
	/// </summary>
	public void logRun(int index) {
		// Index 0 (or less) starts a fresh playback by clearing the ended flag. Otherwise, once
		// the log has ended, every further call returns at once.
		if (index <= 0) {
			lastUnitSkill = string.Empty;
			isLogEnded = false;
		}

		if (isLogEnded) {
			return;
		}

		bool shouldGoNext = true;
		// Playback ends when the log is null or empty, or when the current entry prints as an
		// empty string.
		if (log == null || log.Count <= 0) {
			shouldGoNext = false;
		} else {
			if (string.IsNullOrEmpty(log[index].ToString())) {
				shouldGoNext = false;
			}
		}

		if (shouldGoNext) {
			// Coroutine handlers run asynchronously. charge, statusAdd and statusRemove run
			// synchronously inside this call.
			switch ((string)log[index]["type"]) {
			// === LOG ACTION ===
			case "attack":
				StartCoroutine(attack(log[index]));
				break;
			case "pre_skill":
				// pre_skill has no playback of its own. The prefix += writes the next index back
				// to the field before recursing.
				logRun(currentLogIndex += 1);
				break;
			case "skill":
				StartCoroutine(skill(log[index]));
				break;
			case "charge":
				charge(log[index]);
				break;
			case "regenerate":
			case "drain_regenerate":
				StartCoroutine(regenerate(log[index]));
				break;
			case "reserve":
				StartCoroutine(reserve(log[index]));
				break;
			case "revive":
				StartCoroutine(revive(log[index]));
				break;
			case "dead":
				StartCoroutine(dead(log[index]));
				break;
			case "statusAdd":
				statusAdd(log[index]);
				break;
			case "statusRemove":
				statusRemove(log[index]);
				break;
			case "statusDamage":
				StartCoroutine(statusDamage(log[index]));
				break;
			case "endTurn":
				StartCoroutine(waitForEndTurn(log[index]));
				break;
			// === LOG ACTION ===
			default:
				Utils.SendErrorToServer("Cannot find Log Type: " + (string)log[index]["type"] + ",  log[" + index + "]: " + log[index].ToString() + ",  log: " + log.ToString());
				// Unknown types are reported and skipped so playback keeps going.
				logRun(currentLogIndex += 1);
				break;
			}
		} else {
			isLogEnded = true;

			// Battle speed is applied through Time.timeScale, so playback returns to normal speed
			// here.
			Time.timeScale = 1;

			UpdatePlayerResources();

			// A run called from "init" only refreshes the special message. With no winner, either
			// the game-over panel shows (a KO while KO is prohibited) or a new turn is readied.
			// With a winner, the end-of-battle flow for the battle mode runs.
			if (LuaResult["callFrom"] != null && LuaResult["callFrom"].AsString == "init") {
				CheckForSpecialMessage(true);
			} else if (LuaResult["winner"] == null) {
				if (isKOProhibited && isMemberKO == true) {
					GameOverPanel.instance.Show();
				} else {
					Reset();
					CurrentTurnState = TurnState.READY;
					
					AttackButton.FadeIn();

					CheckForSpecialMessage(false);
				}
			} else {
				Reset(true);
				
				if (battleMode == "darklord") {
					// darklord
					Loader.plotPanel(GameManager.instance.UIRoot.transform.FindChild("BoundPanel").gameObject, delegate () {
						PlotPanel.instance.Init(4);
					});
				} else if (isVersusPlayer) {
					// Versus Player
					if ( LuaResult["winner"].AsString == "p1" ) {
						for (int i = 0; i < AllyUnits.Count; i++) {
							// Only occupied slots, meaning non-empty army objects, play the win
							// action.
							if (playerData["army"][i].AsObject.Count > 0) {
								AllyUnits[i].spriteHelper.setAction("win");
							}
						}
						
						GameObject WinAnimationObj = MyObjectPool.instance.Spawn(Resources.Load<GameObject>("Battle/WinAnimation"), ScreenContainer.transform);

						UIWidget WinAnimation = WinAnimationObj.GetComponent<UIWidget>();
						WinAnimation.leftAnchor.Set(ScreenContainer.transform, 0f, 0f);
						WinAnimation.rightAnchor.Set(ScreenContainer.transform, 1f, 0f);
						WinAnimation.bottomAnchor.Set(ScreenContainer.transform, 0f, 0f);
						WinAnimation.topAnchor.Set(ScreenContainer.transform, 1f, 0f);

						if ( battleMode =="arena" ) {
							ArenaResultContainer.instance.Show("win");
						}
					} else {
						for (int i = 0; i < EnemyUnits.Count; i++) {
							if (enemyData["army"][i].AsObject.Count > 0) {
								EnemyUnits[i].spriteHelper.setAction("win");
							}
						}
						
						GameObject WinAnimationObj = MyObjectPool.instance.Spawn(Resources.Load<GameObject>("Battle/LoseAnimation"), ScreenContainer.transform);

						UIWidget WinAnimation = WinAnimationObj.GetComponent<UIWidget>();
						WinAnimation.leftAnchor.Set(ScreenContainer.transform, 0f, 0f);
						WinAnimation.rightAnchor.Set(ScreenContainer.transform, 1f, 0f);
						WinAnimation.bottomAnchor.Set(ScreenContainer.transform, 0f, 0f);
						WinAnimation.topAnchor.Set(ScreenContainer.transform, 1f, 0f);

						if ( battleMode =="arena" ) {
							ArenaResultContainer.instance.Show("lose");
						}
					}
				} else {
					// Player Win
					if (LuaResult["winner"].AsString == "p1") {
						Utils.Hide(EnemyHPContainer, BossHPContainer);

						// When waves remain and the current wave has a treasure, dash(true) shows
						// the chest without advancing the wave. Otherwise the counter advances,
						// for example 2/3 becomes 3/3, and dash() loads that wave.
						if ( wave["current"].AsInt < wave["max"].AsInt ) {
							if ((JSONNode)aWaveData[CurrentWave - 1]["treasure"].AsObject != null && aWaveData[CurrentWave - 1]["treasure"].AsObject.Count > 0) {
								StartCoroutine(dash(true));
							} else {
								wave["current"].AsInt++;
								StartCoroutine(dash());
							}
						} else {
							for (int i = 0; i < AllyUnits.Count; i++) {
								if (playerData["army"][i].AsObject.Count > 0) {
									AllyUnits[i].spriteHelper.setAction("win");
								}
							}
						
							// Kept in a field so WaitForRequestSent can recycle it after the
							// result panel.
							WinAnimationGameObject = MyObjectPool.instance.Spawn(Resources.Load<GameObject>("Battle/WinAnimation"), ScreenContainer.transform);
							Messenger.Broadcast("WinAnimationShowed", false);

							UIWidget WinAnimation = WinAnimationGameObject.GetComponent<UIWidget>();
							WinAnimation.leftAnchor.Set(ScreenContainer.transform, 0f, 0f);
							WinAnimation.rightAnchor.Set(ScreenContainer.transform, 1f, 0f);
							WinAnimation.bottomAnchor.Set(ScreenContainer.transform, 0f, 0f);
							WinAnimation.topAnchor.Set(ScreenContainer.transform, 1f, 0f);

							// The callback sets RequestSent through AfterSendWinRequest. The
							// WaitForRequestSent coroutine started below polls that flag.
							IOProxy.SendWinRequest(
								DungeonEnterID, DropOutput, Inventory, aBattle, playerData["army"],
								delegate (JSONNode data) {
									if (battleMode == "event_sp") {
										SpecialEventResultPanel.instance.RenderEventPoint(data);
									}

									AfterSendWinRequest();
								}
							);
							
							StartCoroutine(WaitForRequestSent());
						}
					} else {
						// Player Lose
						GameOverPanel.instance.Show();
					}
				}
			}

			if ( CurrentTurn > 0 ) {
				// The tutorial moves on only from steps 1, 7 and 9, and only after at least one
				// turn.
				switch (BattleTutorial.CurrentStep) {
					case 7:
					case 9:
					case 1:
						BattleTutorial.Show(BattleTutorial.CurrentStep + 1);

						break;
				}
			}
		}
	}
	void AfterSendWinRequest() {
		RequestSent = true;
	}
	/// <summary>
	/// Looks for a message whose wave equals CurrentWave and whose turn equals CurrentTurn + 1.
	/// When several match, the last one wins. When none match, the label is left unchanged.
	/// </summary>
	void CheckForSpecialMessage(bool isInit) {
		if ((JSONNode)aSpMessageData != null) {
			for (int i = 0; i < aSpMessageData.Count; i++) {
				if (aSpMessageData[i]["wave"].AsInt == CurrentWave && aSpMessageData[i]["turn"].AsInt == CurrentTurn + 1) {
					SpecialLabel.text = aSpMessageData[i]["message"].AsString;

					// An empty message hides the label rather than showing a blank one.
					if (SpecialLabel.text == string.Empty) {
						Utils.Hide(SpecialLabel.gameObject);
					} else {
						Utils.Show(SpecialLabel.gameObject);
					}
				}
			}
		}
	}

	IEnumerator waitForEndTurn(JSONNode action) {
		// Time.time is scaled by timeScale, so at timeScale 4 and BattleSpeed 4 the wait is 2
		// scaled seconds, which is about 0.5 real seconds.
		while (Time.time < lastHitTime + 0.5f * BattleSpeed) {
			yield return null;
		}

		// After the enemy's turn, it also waits until no particle plays in any of the six slots on
		// either side. The frame yield comes before the check, so this waits at least one frame.
		if (action["player"].AsString == "p2") {
			while (true) {
				bool allParticleDestroy = true;
				for (int i = 0; i < 6; i++) {
					allParticleDestroy &= !AllyUnits[i].isParticlePlaying;
					allParticleDestroy &= !EnemyUnits[i].isParticlePlaying;
				}

				yield return null;

				if (allParticleDestroy) {
					break;
				}
			}
		}

		HideAllEnemyHP();

		// Moves playback to the next entry once the turn has visibly finished.
		logRun(currentLogIndex += 1);
	}
	/// <summary>
	/// Polls RequestSent. If the request takes 3 seconds or more, the small loading panel appears.
	/// The coroutine also holds until at least 3 seconds have passed, so the win animation stays up
	/// that long.
	/// </summary>
	IEnumerator WaitForRequestSent() {
		float StartWaitTime = Time.time;

		while (RequestSent == false) {
			if ((Time.time - StartWaitTime) >= 3) {
				LoadingPanel.instance.ShowSmall();
			}

			yield return null;
		}

		while ((Time.time - StartWaitTime) < 3) {
			yield return null;
		}

		// The post-win routing runs only if the win animation object still exists.
		if (WinAnimationGameObject) {
			if ( battleMode == "quest" ) {
				// A quest with a post-cutscene the user has not completed plays that cutscene
				// first. The result panel opens when the plot panel is destroyed.
				if ( GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID > 0 ) {
					if (!GameManager.instance.UserObj.CompleteCutscene.Contains(GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID)) {
						MyObjectPool.instance.Recycle(WinAnimationGameObject);
						Clean();

						Loader.plotPanel(GameManager.instance.UIRoot.transform.FindChild("BoundPanel").gameObject, delegate () {
							PlotPanel.instance.OnDestroyCb = delegate () {
								ResultPanel.instance.Show(CurrentMoney, CurrentStarDust, ExpDrop, delegate() {});
							};

							PlotPanel.instance.Init(GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID);
						});

						// Ends here so the default result panel below does not open as well.
						yield break;
					}
				}
			}

			if ( battleMode == "event_sp" ) {
				// PlayerPrefs returns 0 when the key is missing, which means no event cutscene.
				int EventPostCutsceneID = PlayerPrefs.GetInt("event_post_cutscene_id");
				if ( EventPostCutsceneID > 0 ) {
					MyObjectPool.instance.Recycle(WinAnimationGameObject);
					Clean();

					Loader.plotPanel(GameManager.instance.UIRoot.transform.FindChild("BoundPanel").gameObject, delegate() {
						PlotPanel.instance.OnDestroyCb = delegate () {
							SpecialEventResultPanel.instance.Show(CurrentMoney, CurrentStarDust, ExpDrop, delegate () {});
						};

						PlotPanel.instance.InitEvent(EventPostCutsceneID);
					});

					yield break;
				}
			}

			// Whichever panel opens, closing it recycles the win animation and calls Clean.
			if ( battleMode == "event_sp" ) {
				SpecialEventResultPanel.instance.Show(CurrentMoney, CurrentStarDust, ExpDrop, delegate() {
					MyObjectPool.instance.Recycle(WinAnimationGameObject);

					Clean();
				});
			} else {
				ResultPanel.instance.Show(CurrentMoney, CurrentStarDust, ExpDrop, delegate() {
					Messenger.Broadcast("ResultPanelShowed", false);

					MyObjectPool.instance.Recycle(WinAnimationGameObject);

					Clean();
				});
			}
		}
	}

	public void AutoButtonToggle() {
		// Turning auto off only flags the exit. Turning it on is allowed only while waiting for
		// player input, and it starts the turn at once through OnCommence.
		if (isInAutoMode) {
			SoundManager.SFX.Play(SoundManager.SFX.OK);

			isInAutoMode = false;

			isOuttingAutoMode = true;

			AutoButton.spriteName = "battle_button_auto_off";
		} else {
			if (CurrentTurnState == TurnState.PLAYERINPUT && !isInAutoMode) {
				SoundManager.SFX.Play(SoundManager.SFX.OK);

				AttackButton.Hide();

				isInAutoMode = true;
				
				HideMenuButton();

				CurrentTurnState = TurnState.READY;

				AutoButton.spriteName = "battle_button_auto_on";
				OnCommence();
			}
		}
	}
	public void SpeedButtonToggle() {
		int MaxBattleSpeed = GameManager.instance.UserObj.MaxBattleSpeed;

		// Cycles 1 → 2 → 4 → 1, capped by MaxBattleSpeed. For example, with a max of 2 it goes 1 →
		// 2 → 1; with a max of 1 it stays at 1. Any other current value resets to 1.
		switch (BattleSpeed) {
		case 1:
			if (MaxBattleSpeed > 1) {
				BattleSpeed = 2;
			} else {
				BattleSpeed = 1;
			}
			break;
		case 2:
			if (MaxBattleSpeed > 2) {
				BattleSpeed = 4;
			} else {
				BattleSpeed = 1;
			}
			break;
		default:
			BattleSpeed = 1;
			break;
		}

		SpeedButton.spriteName = "battle_button_speed_"+ BattleSpeed.ToString() +"x";
		PlayerPrefs.SetInt("BattleSpeed", BattleSpeed);

		// The new speed is applied straight away only while waiting and not dashing.
		if (CurrentTurnState == TurnState.WAIT && !isDashing) {
			Time.timeScale = BattleSpeed;
		}
	}
	IEnumerator dash() {
		yield return StartCoroutine(dash(false));
	}
	/// <summary>
	/// isDashing stays true for the whole transition so speed toggles do not change timeScale
	/// mid-dash. A non-treasure dash sets up and initialises the next wave before animating.
	/// </summary>
	IEnumerator dash(bool Treasure) {
		isDashing = true;
		float DashTime = Time.time;

		if (!Treasure) {
			NextWaveSet();
			yield return StartCoroutine(initNextWave(false));
		}

		// Waits at least 0.5 seconds, and longer while any drop is still falling (DropingCount
		// above 0).
		while ( (Time.time - DashTime) < 0.5f || DropingCount > 0 ) {
			yield return null;
		}

		SpeedLine.transform.localPosition = new Vector3(-870, SpeedLine.transform.localPosition.y, 0);
		TweenPosition.Begin(SpeedLine, 0.5f, new Vector3(870, SpeedLine.transform.localPosition.y, 0));

		BackgroundNormal.alpha = 0;
		TweenPosition.Begin(BackgroundBlur.gameObject, 0.5f, new Vector3(340, BackgroundNormal.transform.localPosition.y, 0));

		SoundManager.SFX.Play(DashClip);

		for (int i = 0; i < AllyUnits.Count; i++) {
			if (playerData["army"][i].AsObject.Count > 0) {
				AllyUnits[i].spriteHelper.setAction("dash");			
			}
		}

		// Units bob up to y 125 and back to 112 over 0.5 seconds while the speed line and blurred
		// background slide across.
		TweenPosition.Begin(UnitContainer.gameObject, 0.25f, new Vector3(0, 125, 0));

		yield return new WaitForSeconds(0.25f);

		TweenPosition.Begin(UnitContainer.gameObject, 0.25f, new Vector3(0, 112, 0));		

		yield return new WaitForSeconds(0.25f);

		BackgroundNormal.alpha = 1;
		BackgroundBlur.transform.localPosition = new Vector3(-340, BackgroundBlur.transform.localPosition.y);

		for (int i = 0; i < AllyUnits.Count; i++) {
			if (playerData["army"][i].AsObject.Count > 0) {
				AllyUnits[i].spriteHelper.setAction("idle");
				AllyUnits[i].spriteHelper.DefaultUnitAction = "idle";
			}
		}

		// The treasure chest always uses enemy slot 5. It is tappable only outside auto mode; in
		// auto mode it is clicked automatically after 1 second.
		if (Treasure) {
			Utils.Show(EnemyUnits[5].transform.FindChild("TapHere").gameObject);

			EnemyUnits[5].spriteHelper.pauseAllAnimation();
			EnemyUnits[5].spriteHelper.GetComponent<UI2DSprite>().sprite2D = TreasureBox1;
			EnemyUnits[5].spriteHelper.GetComponent<UI2DSprite>().MakePixelPerfect();

			yield return null;

			TweenAlpha.Begin(EnemyUnits[5].gameObject, 1f, 1f);
			TweenAlpha.Begin(EnemyUnits[5].spriteHelper.gameObject, 1f, 1f);
			TweenAlpha.Begin(EnemyUnits[5].StatusIcon.gameObject, 1f, 1f);
			TweenAlpha.Begin(EnemyUnits[5].Shadow.gameObject, 1f, 1f);

			if (!isInAutoMode) {
				EnemyUnits[5].GetComponent<BoxCollider>().enabled = true;
			}

			EnemyUnits[5].isTreasure = true;

			if (isInAutoMode) {
				yield return new WaitForSeconds(1f);

				EnemyUnits[5].OnClick();
			}
		} else {
			// A boss wave needs a non-empty boss_index that is not -1. It switches music and shows
			// the warning for 3 seconds.
			if (!String.IsNullOrEmpty(aWaveData[CurrentWave - 1]["boss_index"])  && aWaveData[CurrentWave - 1]["boss_index"].AsInt != -1) {
				SoundManager.BGM.Play(SoundManager.BGM.BattleBoss);

				yield return new WaitForSeconds(0.5f);

				// Spawn Warning Boss
				GameObject WarningObj = MyObjectPool.instance.Spawn(Resources.Load<GameObject>("Battle/WarningBoss"), UnitContainer.transform, Vector3.zero);
				SoundManager.SFX.Play(SoundManager.SFX.Warning);
				Messenger.Broadcast("WarningBoss", false);

				yield return new WaitForSeconds(3f);

				MyObjectPool.instance.Recycle(WarningObj);
			} else {
				SoundManager.BGM.Play(SoundManager.BGM.BattleStage, true);
			}

			// Enemies are not revealed until their asset bundle has loaded.
			while (!isBundleLoaded) {
				yield return null;
			}

			for (int i = 0; i < 6; i++) {
				if ((JSONNode)enemyData["army"][i].AsObject != null && enemyData["army"][i].AsObject.Count > 0) {
					EnemyUnits[i].spriteHelper.transform.localScale = Vector3.one;

					TweenAlpha.Begin(EnemyUnits[i].gameObject, 1f, 1f);
					TweenAlpha.Begin(EnemyUnits[i].spriteHelper.gameObject, 1f, 1f);
					TweenAlpha.Begin(EnemyUnits[i].StatusIcon.gameObject, 1f, 1f);
					TweenAlpha.Begin(EnemyUnits[i].Shadow.gameObject, 1f, 1f);

					EnemyUnits[i].GetComponent<BoxCollider>().enabled = true;
					
					// The size factor applies only to bosses; every other unit uses 1.
					EnemyUnits[i].SetHeight(enemyData["army"][i]["height"].AsInt, enemyData["army"][i]["image_size"].AsInt, ((string)enemyData["army"][i]["unitType"] == "boss") ? enemyData["army"][i]["size"].AsFloat : 1);
					EnemyUnits[i].SetShadow(enemyData["army"][i]["shadow"].AsString, ((string)enemyData["army"][i]["unitType"] == "boss") ? enemyData["army"][i]["size"].AsFloat : 1);
				}
			}

			yield return new WaitForSeconds(1f);

			AttackButton.FadeIn();
		}

		// Clears charge-ready skill states on occupied ally slots before control returns.
		for (int i = 0; i < AllyUnits.Count; i++) {
			if (playerData["army"][i].AsObject.Count > 0) {
				DragableUnits[i].UnsetChargeReadyToUseSkill();
			}
		}

		isDashing = false;
	}
}
