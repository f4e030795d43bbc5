/*
 * Plays back battle-log entries for charge, regeneration, revival, reserve arrival and death. Each
 * handler picks the ally arrays (player "p1") or the enemy arrays ("p2") by the entry's player,
 * and works on the unit at the entry's position. When it is done, every handler increments
 * currentLogIndex and calls logRun, so the next entry runs only after the current handler finishes
 * or its coroutine reaches that call. Revive and reserve hand their last steps to callbacks
 * (AfterRevive, LoadSpriteCompletedReserve) that run after a timer or a download. Enemy deaths
 * also record drops in DropOutput and the money, stardust, item and unit counters; MoneyAdd
 * spreads an amount over floating icons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using CielaSpike;

public partial class BattleManager : MonoBehaviour
{
	/// <summary>
	/// Handles a charge entry. For an ally it also puts the matching drag-control unit in the
	/// CHARGE state and hides the target marker. For an enemy it passes that unit's element from
	/// enemyData to Charge. Both the current and the default sprite action are set to charge.
	/// </summary>
	private void charge(JSONNode action)
	{
		if(action["player"].AsString == "p1")
		{
			DragableUnits[action["position"].AsInt].SetState(GlobalEnum.BattleState.CHARGE);
			AllyUnits[action["position"].AsInt].spriteHelper.setAction("charge");
			AllyUnits[action["position"].AsInt].spriteHelper.DefaultUnitAction = "charge";
			AllyUnits[action["position"].AsInt].TargetHide();
		}
		else if(action["player"].AsString == "p2")
		{
			EnemyUnits[action["position"].AsInt].spriteHelper.setAction("charge");
			EnemyUnits[action["position"].AsInt].spriteHelper.DefaultUnitAction = "charge";
			EnemyUnits[action["position"].AsInt].Charge(enemyData["army"][action["position"].AsInt]["element"].AsString);
		}
		else
		{
	        Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
		}

		// After an unknown player has been reported, the log still advances, so one bad entry does
		// not halt playback.
		logRun(++currentLogIndex);
	}

	/// <summary>
	/// Applies each stat change in aAction for one side, showing damage or heal popups for hp
	/// changes. It may wait briefly when the next entry regenerates the same unit, and then
	/// advances the log.
	/// </summary>
	private IEnumerator regenerate(JSONNode action)
	{
		// Popup counter per position, so positions must be 0 to 5. Each hp change at a position
		// gets the next index and 0.2 s more delay. Example: two hp entries for position 2 show
		// with index 0 at 0 s and with index 1 at 0.2 s.
		int[] counts = new int[6];
		if(action["aAction"].AsArray != null)
		{
			if(action["player"].AsString == "p1")
			{
				for(int i = 0; i < action["aAction"].AsArray.Count; i++)
				{
					if(action["aAction"][i]["stat"].AsString == "hp")
					{
						// A negative count is damage, and DamageSet gets its size, so a count of
						// -30 shows 30 damage. Zero and positive counts go to HealSet.
						if(action["aAction"][i]["count"].AsInt < 0)
						{
							AllyUnits[action["aAction"][i]["position"].AsInt].DamageSet(-action["aAction"][i]["count"].AsInt, "normal", "normal", counts[action["aAction"][i]["position"].AsInt], counts[action["aAction"][i]["position"].AsInt] * 0.2f);
						}
						else
						{
							AllyUnits[action["aAction"][i]["position"].AsInt].HealSet(action["aAction"][i]["count"].AsInt, "hp", counts[action["aAction"][i]["position"].AsInt] * 0.2f);
						}

						counts[action["aAction"][i]["position"].AsInt]++;
					}

					// On the ally side every stat, not only hp, is written to the unit's battling
					// resources as the signed count.
					UpdateUnitBattlingResources(action["aAction"][i]["position"].AsInt, action["aAction"][i]["stat"].AsString, action["aAction"][i]["count"].AsFloat);
				}
			}
			else if(action["player"].AsString == "p2")
			{
				for(int i = 0; i < action["aAction"].AsArray.Count; i++)
				{
					if(action["aAction"][i]["stat"].AsString == "hp")
					{
						if(action["aAction"][i]["count"].AsInt < 0)
						{
							EnemyUnits[action["aAction"][i]["position"].AsInt].DamageSet(-action["aAction"][i]["count"].AsInt, "normal", "normal", counts[action["aAction"][i]["position"].AsInt], counts[action["aAction"][i]["position"].AsInt] * 0.2f);
						}
						else
						{
							EnemyUnits[action["aAction"][i]["position"].AsInt].HealSet(action["aAction"][i]["count"].AsInt, "hp", counts[action["aAction"][i]["position"].AsInt] * 0.2f);
						}

						counts[action["aAction"][i]["position"].AsInt]++;
						// On the enemy side only hp entries are applied; other stats in the list
						// have no effect here.
						UpdateEnemyHP(action["aAction"][i]["position"].AsInt, action["aAction"][i]["count"].AsFloat);
					}
				}
			}
		}

		// Looks ahead one entry. If it is another regenerate or drain_regenerate for the same
		// player and position, this waits 0.5 s before advancing, so the second batch of popups
		// starts later.
		int nextLogIndex = currentLogIndex + 1;
		if(log[nextLogIndex] != null && log[nextLogIndex].AsObject != null)
		{
			if(log[nextLogIndex]["type"] != null && log[nextLogIndex]["type"].AsString == "regenerate" || log[nextLogIndex]["type"].AsString == "drain_regenerate")
			{
				if(log[nextLogIndex]["player"].AsString == log[currentLogIndex]["player"].AsString && log[nextLogIndex]["position"].AsInt == log[currentLogIndex]["position"].AsInt)
				{
					yield return new WaitForSeconds(0.5f);
				}
			}
		}

		logRun(++currentLogIndex);
	}

	/// <summary>
	/// True only when no ally sprite and no enemy sprite has a positive attackCount. revive polls
	/// it so it starts only after every running attack has ended.
	/// </summary>
	private bool allFinishAttack
	{
		get
		{
			foreach(AllyUnit a in AllyUnits)
			{
				if(a.spriteHelper.attackCount > 0)
					return false;
			}
			foreach(EnemyUnit a in EnemyUnits)
			{
				if(a.spriteHelper.attackCount > 0)
					return false;
			}
			return true;
		}
	}

	private IEnumerator revive(JSONNode action)
	{
		// Polls once per frame until all attacks have finished, then waits a further 0.5 s.
		while (!allFinishAttack)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		GameObject Particle = null;
		// With particles off the revive lasts 1 s. Otherwise the powerUpF particle is loaded and
		// the revive lasts 3 s, which also delays AfterRevive.
		float reviveAnimationTime = 1f;
		if(particleQuality != "off")
		{
			Particle = Resources.Load<GameObject>(getParticlePath("powerUpF"));
			reviveAnimationTime = 3f;
		}

		if(action["player"].AsString == "p1")
		{
			for(int i = 0; i < action["aAction"].AsArray.Count; i++)
			{
				AllyUnits[action["aAction"][i]["position"].AsInt].StatusRemove();
				AllyUnits[action["aAction"][i]["position"].AsInt].spriteHelper.setAction("lose");
				if(Particle != null)
				{
					// The particle's y offset is 390 minus the unit height. A height of 150 gives
					// 240, so a taller unit gets a lower offset.
					AllyUnits[action["aAction"][i]["position"].AsInt].ParticleSet(Particle, new Vector2(0, 20 - AllyUnits[action["aAction"][i]["position"].AsInt].Height + 370));
				}
			}

			// AfterRevive is passed to DoNextSecs with the animation time. This coroutine still
			// advances the log 0.5 s after the loop and does not wait for it.
			Utils.DoNextSecs(reviveAnimationTime, () => AfterRevive(action, "p1"));
		}
		else if(action["player"].AsString == "p2")
		{
			for(int i = 0; i < action["aAction"].AsArray.Count; i++)
			{
				// Reviving the unit at BossIndex removes kill_boss_with_skill from aCondition if
				// it is there.
				if(action["aAction"][i]["position"].AsInt == BossIndex)
				{
					if(aCondition.Contain("kill_boss_with_skill"))
					{
						aCondition.Remove("kill_boss_with_skill");
					}
				}

				EnemyUnits[action["aAction"][i]["position"].AsInt].StatusRemove();
				EnemyUnits[action["aAction"][i]["position"].AsInt].spriteHelper.setAction("lose");
				
				if(Particle != null)
				{
					EnemyUnits[action["aAction"][i]["position"].AsInt].ParticleSet(Particle, new Vector2(0, 20 - EnemyUnits[action["aAction"][i]["position"].AsInt].Height + 370));
				}

				// At high particle quality the enemy's skill particle is loaded: both _p1 and _p2
				// variants when P1P2Particle lists it, otherwise the plain name. Its attack
				// particle is loaded too.
				if(particleQuality == "high")
				{
					string particleName = string.Empty;

					if(!Utils.empty(enemyData["army"][action["aAction"][i]["position"].AsInt]["SkillParticleName"].AsString))
	                {
						particleName = enemyData["army"][action["aAction"][i]["position"].AsInt]["SkillParticleName"].AsString;
						if(P1P2Particle.Contains(particleName))
						{
							StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p1", () => {}));
							StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", () => {}));
						}
						else
						{
							StartCoroutine(loadParticleAndAddToSkillParticles(particleName, () => {}));
						}
					}

					if(!Utils.empty(enemyData["army"][action["aAction"][i]["position"].AsInt]["ParticleName"].AsString))
	                {
						particleName = enemyData["army"][action["aAction"][i]["position"].AsInt]["ParticleName"].AsString;
						if(P1P2Particle.Contains(particleName)) 
						{
							particleName += "_p1";
						}

						StartCoroutine(loadAttackParticleToUnit("p1", particleName, action["aAction"][i]["position"].AsInt, () => {}));
					}
				}
			}

			Utils.DoNextSecs(reviveAnimationTime, () => AfterRevive(action, "p2"));
		}

		yield return new WaitForSeconds(0.5f);

		logRun(++currentLogIndex);
	}

	/// <summary>
	/// Passes control to the finish step for that side; any other side string does nothing.
	/// </summary>
	private void AfterRevive(JSONNode action, string side)
	{
		switch (side) {
		case "p1":
			AfterReviveP1(action);
			break;
		case "p2":
			AfterReviveP2(action);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Returns each revived ally to idle and sets its hp resource to the entry's hp value.
	/// </summary>
	private void AfterReviveP1(JSONNode action)
	{
		for(int i = 0; i < action["aAction"].AsArray.Count; i++)
		{
			AllyUnits[action["aAction"][i]["position"].AsInt].spriteHelper.setAction("idle");
			UpdateUnitBattlingResources(action["aAction"][i]["position"].AsInt, "hp", action["aAction"][i]["hp"].AsFloat);
		}
	}

	private void AfterReviveP2(JSONNode action)
	{
		for(int i = 0; i < action["aAction"].AsArray.Count; i++)
		{
			// Rebuilds totalDamaged for the position as max minus current hp from enemyData, and
			// resets the hp bar to current divided by max. With max 1000 and current 400,
			// totalDamaged becomes 600 and the ratio is 0.4.
			totalDamaged[action["aAction"][i]["position"].AsInt] = enemyData["army"][action["aAction"][i]["position"].AsInt]["hp"]["max"].AsInt - enemyData["army"][action["aAction"][i]["position"].AsInt]["hp"]["current"].AsInt;
			EnemyUnits[action["aAction"][i]["position"].AsInt].spriteHelper.setAction("idle");
			ResetEnemyHP(action["aAction"][i]["position"].AsInt, (float)enemyData["army"][action["aAction"][i]["position"].AsInt]["hp"]["current"].AsFloat / (float)enemyData["army"][action["aAction"][i]["position"].AsInt]["hp"]["max"].AsFloat);
		}
	}

	/// <summary>
	/// Brings a reserve unit into a battle slot. The reserve index comes from the first aAction
	/// entry only. The unit data is read from that side's reserve list, the bundle path is built,
	/// the slot is sized, and the sprite sheet is downloaded; the coroutine waits for the download
	/// before it advances the log.
	/// </summary>
	private IEnumerator reserve(JSONNode action)
	{
		// waitReserve is set to true here; this method never clears it.
		waitReserve = true;
		int reservePosition = action["aAction"][0]["reservePosition"].AsInt;

		string bundleUrl = "";
		
		if(action["player"].AsString == "p1")
		{
			// Bundle path: a boss with size up to 1 uses unit/<codename>.unity3d, a larger boss
			// uses unit_big/<codename>_big.unity3d, and every other unit type uses
			// <unitType>/<codename>.unity3d.
			switch((string)inputPlayerData["reserve"][reservePosition]["unitType"])
			{
			case "boss":
				if(inputPlayerData["reserve"][reservePosition]["size"].AsFloat <= 1)
					bundleUrl = "unit/" + (string)inputPlayerData["reserve"][reservePosition]["codename"] + ".unity3d";
				else
					bundleUrl = "unit_big/" + (string)inputPlayerData["reserve"][reservePosition]["codename"] + "_big.unity3d";
				
				break;
			default:
				bundleUrl = (string)inputPlayerData["reserve"][reservePosition]["unitType"] + "/" + (string)inputPlayerData["reserve"][reservePosition]["codename"] + ".unity3d";
				break;
			}

			AllyUnits[action["position"].AsInt].SetHeight(inputPlayerData["reserve"][reservePosition]["height"].AsInt, inputPlayerData["reserve"][reservePosition]["image_size"].AsInt);
			AllyUnits[action["position"].AsInt].SetShadow(inputPlayerData["reserve"][reservePosition]["shadow"].AsString);
			// p1dead and p2dead turn off the slot's collider; this turns it back on for the
			// incoming unit.
			AllyUnits[action["position"].AsInt].GetComponent<BoxCollider>().enabled = true;
			// DownloadAndCache runs to completion here, and LoadSpriteCompletedReserve is passed
			// to it as the completion callback.
			yield return StartCoroutine(AllyUnits[action["position"].AsInt].spriteHelper.DownloadAndCache(bundleUrl, SpriteSheetGet(inputPlayerData["reserve"][reservePosition]), true, false, 
				Resources.Load<AudioClip>("Sound_effect/Unit/" + inputPlayerData["reserve"][reservePosition]["damage_clip"]),
				Resources.Load<AudioClip>("Sound_effect/Unit/" + inputPlayerData["reserve"][reservePosition]["dead_clip"]),
				() => LoadSpriteCompletedReserve(action, "p1")));
		}
		else if(action["player"].AsString == "p2")
		{
			switch((string)inputEnemyData["reserve"][reservePosition]["unitType"])
			{
			case "boss":
				if(inputEnemyData["reserve"][reservePosition]["size"].AsFloat <= 1)
					bundleUrl = "unit/" + (string)inputEnemyData["reserve"][reservePosition]["codename"] + ".unity3d";
				else
					bundleUrl = "unit_big/" + (string)inputEnemyData["reserve"][reservePosition]["codename"] + "_big.unity3d";
				
				break;
			default:
				bundleUrl = (string)inputEnemyData["reserve"][reservePosition]["unitType"] + "/" + (string)inputEnemyData["reserve"][reservePosition]["codename"] + ".unity3d";
				break;
			}
			
			// Enemy bosses scale height and shadow by their size; other enemies use 1. The ally
			// calls pass no scale at all.
			EnemyUnits[action["position"].AsInt].SetHeight(inputEnemyData["reserve"][reservePosition]["height"].AsInt, inputEnemyData["reserve"][reservePosition]["image_size"].AsInt, ((string)inputEnemyData["reserve"][reservePosition]["unitType"] == "boss" ? inputEnemyData["reserve"][reservePosition]["size"].AsFloat : 1));
			EnemyUnits[action["position"].AsInt].SetShadow(inputEnemyData["reserve"][reservePosition]["shadow"].AsString, ((string)inputEnemyData["reserve"][reservePosition]["unitType"] == "boss" ? inputEnemyData["reserve"][reservePosition]["size"].AsFloat : 1));
			EnemyUnits[action["position"].AsInt].GetComponent<BoxCollider>().enabled = true;
			yield return StartCoroutine(EnemyUnits[action["position"].AsInt].spriteHelper.DownloadAndCache(bundleUrl, SpriteSheetGet(inputEnemyData["reserve"][reservePosition]), false, false,
				Resources.Load<AudioClip>("Sound_effect/Unit/" + inputEnemyData["reserve"][reservePosition]["damage_clip"]),
				Resources.Load<AudioClip>("Sound_effect/Unit/" + inputEnemyData["reserve"][reservePosition]["dead_clip"]),
				() => LoadSpriteCompletedReserve(action, "p2")));
		}
		else
		{
	        Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
		}

		// After one frame, UnloadWWW is handed to DoNextSecs with 0.25 s, and the coroutine waits
		// the same 0.25 s before advancing. This also happens when the player is unknown.
		yield return null;
		Utils.DoNextSecs(0.25f, UnloadWWW);
		yield return new WaitForSeconds(0.25f);
		logRun(++currentLogIndex);
	}

	private void LoadSpriteCompletedReserve(JSONNode action, string side)
	{
		switch (side) {
		case "p1":
			LoadSpriteCompletedReserveP1(action);
			break;
		case "p2":
			LoadSpriteCompletedReserveP2(action);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Adds the loaded WWW to wwws and dashes the unit in. Only when the dash ends does the army
	/// slot take the reserve data; then the element is updated, the drag state is reset, particles
	/// are loaded and P1ReserveJoined is broadcast with the reserve index.
	/// </summary>
	private void LoadSpriteCompletedReserveP1(JSONNode action)
	{
		int reservePosition = action["aAction"][0]["reservePosition"].AsInt;
		wwws.Add(AllyUnits[action["position"].AsInt].spriteHelper.loadedWWW);
		dashIn(AllyUnits[action["position"].AsInt].spriteHelper.gameObject, AllyUnits[action["position"].AsInt].Shadow.gameObject, AllyUnits[action["position"].AsInt].StatusIcon.gameObject, () => {
			if(isVersusPlayer)
			{
				// In versus play the incoming ally's guard quota at this position is set to 1.
				GuardQuota[action["position"].AsInt] = 1;
			}

			playerData["army"][action["position"].AsInt] = inputPlayerData["reserve"][reservePosition];
			UpdatePlayerElement();
			DragableUnits[action["position"].AsInt].ResetState(true);
			
			if(particleQuality == "high")
			{
				string particleName = string.Empty;
				if(!Utils.empty(playerData["army"][action["position"].AsInt]["SkillParticleName"].AsString))
				{
					particleName = playerData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
					if(P1P2Particle.Contains(particleName))
					{
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p1", () => {}));
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", () => {}));
					}
					else
					{
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName, () => {}));
					}
				}
				
				if(!Utils.empty(playerData["army"][action["position"].AsInt]["ParticleName"].AsString))
				{
					particleName = playerData["army"][action["position"].AsInt]["ParticleName"].AsString;
					if(P1P2Particle.Contains(particleName)) 
					{
						particleName += "_p1";
					}

					StartCoroutine(loadAttackParticleToUnit("p1", particleName, action["position"].AsInt, () => {}));
				}
			}

			Messenger.Broadcast<int>("P1ReserveJoined", reservePosition);
		});
	}

	/// <summary>
	/// Enemy counterpart: after the dash, it replaces the army entry, resets the hp bar and enemy
	/// image, and loads particles. No join event is broadcast.
	/// </summary>
	private void LoadSpriteCompletedReserveP2(JSONNode action)
	{
		int reservePosition = action["aAction"][0]["reservePosition"].AsInt;
		wwws.Add(EnemyUnits[action["position"].AsInt].spriteHelper.loadedWWW);
		dashIn(EnemyUnits[action["position"].AsInt].spriteHelper.gameObject, EnemyUnits[action["position"].AsInt].Shadow.gameObject, EnemyUnits[action["position"].AsInt].StatusIcon.gameObject, () => {
			enemyData["army"][action["position"].AsInt] = inputEnemyData["reserve"][reservePosition];
			// The whole army entry is replaced by the reserve data; then SlotIndex is copied from
			// the original inputEnemyData army entry at this position.
			enemyData["army"][action["position"].AsInt]["SlotIndex"] = inputEnemyData["army"][action["position"].AsInt]["SlotIndex"];
			ResetEnemyHP(action["position"].AsInt);
			UpdateEnemyImage();
			
			if(particleQuality == "high")
			{
				string particleName = string.Empty;
				if(!Utils.empty(enemyData["army"][action["position"].AsInt]["SkillParticleName"].AsString))
				{
					particleName = enemyData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
					if(P1P2Particle.Contains(particleName))
					{
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p1", () => {}));
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName + "_p2", () => {}));
					}
					else
					{
						StartCoroutine(loadParticleAndAddToSkillParticles(particleName, () => {}));
					}
				}
				
				if(!Utils.empty(enemyData["army"][action["position"].AsInt]["ParticleName"].AsString))
				{
					particleName = enemyData["army"][action["position"].AsInt]["ParticleName"].AsString;
					if(P1P2Particle.Contains(particleName)) 
					{
						// Enemy attack particles use the _p2 variant, where ally ones use _p1.
						particleName += "_p2";
					}
					
					StartCoroutine(loadAttackParticleToUnit("p2", particleName, action["position"].AsInt, () => {}));
				}
			}
		});
	}

	private void dashIn(GameObject _gameObject1, GameObject _gameObject2, GameObject _gameObject3, Action cb)
        {
            // Starts the dash as a coroutine; the caller returns at once, and cb runs when the
            // dash ends.
            StartCoroutine(_dashIn(_gameObject1, _gameObject2, _gameObject3, cb));

	}

	/// <summary>
	/// Snaps the sprite 200 units right of its place and fades sprite, shadow and status icon to
	/// full alpha within 0.01 s. It then hops to +100 x, +25 y and back in two 0.125 s tweens,
	/// about 0.26 s in all, before idling and calling cb. oldPosition is read first so the unit
	/// lands back where it started.
	/// </summary>
	private IEnumerator _dashIn(GameObject _gameObject1, GameObject _gameObject2, GameObject _gameObject3, Action cb)
	{
		Vector3 oldPosition = _gameObject1.transform.localPosition;

		TweenPosition.Begin(_gameObject1, 0.01f, new Vector3(oldPosition.x + 200, oldPosition.y, oldPosition.z));
		TweenAlpha.Begin(_gameObject1, 0.01f, 1);
		TweenAlpha.Begin(_gameObject2, 0.01f, 1);
		TweenAlpha.Begin(_gameObject3, 0.01f, 1);
		_gameObject1.GetComponent<SpriteHelper>().setAction("dash");

		yield return new WaitForSeconds(0.01f);
		
		TweenPosition.Begin(_gameObject1, 0.125f, new Vector3(oldPosition.x + 100, oldPosition.y + 25, oldPosition.z));
		yield return new WaitForSeconds(0.125f);
		TweenPosition.Begin(_gameObject1, 0.125f, oldPosition);
		yield return new WaitForSeconds(0.125f);
		
		_gameObject1.GetComponent<SpriteHelper>().setAction("idle");
		
		cb();
	}

	/// <summary>
	/// Waits while a cut scene shows and until 0.5 s after lastHitTime. It then starts one death
	/// coroutine per listed position, 0.3 s apart, without waiting for them to end. After one more
	/// second it runs a garbage collection and advances the log.
	/// </summary>
	private IEnumerator dead(JSONNode action)
	{
		while (CutScene.instance.isShowing)
		{
			yield return null;
		}

		while (Time.time < lastHitTime + 0.50f)
		{
			yield return null;
		}

		if(action["player"].AsString == "p1")
		{
			// Set whenever an ally death entry is processed, before any ally animation starts.
			isMemberKO = true;
			for(int i=0; i<action["aAction"].AsArray.Count; i++)
			{
				StartCoroutine(p1dead(action["aAction"][i]["position"].AsInt));
				yield return new WaitForSeconds(0.3f);
			}
		}
		else if(action["player"].AsString == "p2")
		{
			for(int i=0; i<action["aAction"].AsArray.Count; i++)
			{
				StartCoroutine(p2dead(action["aAction"][i]["position"].AsInt));
				yield return new WaitForSeconds(0.3f);
			}
		}
		else
		{
	        Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
		}
		yield return StartCoroutine(WaitForRealSeconds(1f));

		Task task;
		// GC is run through CielaSpike's StartCoroutineAsync, and task.Wait is awaited, so the log
		// advances only after the collection finishes.
		this.StartCoroutineAsync(GC(), out task);
		yield return StartCoroutine(task.Wait());

		logRun(++currentLogIndex);
	}

	private IEnumerator GC()
	{
		System.GC.Collect();
		yield break;
	}

	/// <summary>
	/// Clears the ally's drag state, target and statuses and turns off its collider so it can no
	/// longer be hit. It flashes the sprite out, plays the death sound and pooled dust, marks the
	/// slot KO, resets the unit and broadcasts P1Dead 0.5 s later.
	/// </summary>
	private IEnumerator p1dead(int position)
	{
		DragableUnits[position].ResetState(true);
		AllyUnits[position].TargetUnset();
		AllyUnits[position].StatusRemove();
		AllyUnits[position].spriteHelper.setAction("lose");
		AllyUnits[position].GetComponent<BoxCollider>().enabled = false;
		
		// The fade time of 0.29166666 s is 7/24 s, the length of the seven-step flash below.
		TweenAlpha.Begin(AllyUnits[position].StatusIcon.gameObject, 0.29166666f, 0);
		TweenAlpha.Begin(AllyUnits[position].Shadow.gameObject, 0.29166666f, 0);

		UI2DSprite sprite = AllyUnits[position].spriteHelper.GetComponent<UI2DSprite>();
        // Seven steps of 1/24 s raise _FlashAmount from 0 to 6/7, hiding and showing the sprite on
        // each step. Afterwards the alpha is 0 and the flash is set back to 0.
        for (int i = 0; i < 7; i++)
        {
            sprite.material.SetFloat("_FlashAmount", i * 1.0f / 7);
            Utils.Hide(sprite.gameObject);
            Utils.Show(sprite.gameObject);
            yield return new WaitForSeconds(1.0f/24);
        }
        sprite.alpha = 0;
        sprite.material.SetFloat("_FlashAmount", 0);

		SoundManager.SFX.Play(DeathClip);
		GameObject dieDust = MyObjectPool.instance.Spawn(DieDust, AllyUnits[position].transform, Vector3.zero, Vector3.one);
		UISpriteAnimation dieDustAnimation =  dieDust.GetComponent<UISpriteAnimation>();
		// The pooled dust is rewound before Play so a reused instance starts at its first frame.
		// It is recycled after 0.58333333 s, which is 14/24 s.
		dieDustAnimation.ResetToBeginning();
		dieDustAnimation.Play();

		yield return new WaitForSeconds(0.58333333f);
		
		MyObjectPool.instance.Recycle(dieDust);

		DragableUnits[position].SetState(GlobalEnum.BattleState.KO);
		AllyUnits[position].Reset();

		yield return new WaitForSeconds(0.5f);

		Messenger.Broadcast<int>("P1Dead", position);
	}

	private IEnumerator p2dead(int position)
	{
		// Clears the player's target and any ally target that points at the dying enemy, so none
		// stays on an empty slot.
		if(CurrentTargetPosition == position)
		{
			TargetUnset();
		}

		foreach(AllyUnit ally in AllyUnits)
		{
			if(ally.CurrentTargetPosition == position)
			{
				ally.TargetUnset();
			}
		}

		EnemyUnits[position].Uncharge();
		EnemyUnits[position].Select(false);
		EnemyUnits[position].StatusRemove();
		EnemyUnits[position].spriteHelper.setAction("lose");
		EnemyUnits[position].GetComponent<BoxCollider>().enabled = false;
		
		TweenAlpha.Begin(EnemyUnits[position].StatusIcon.gameObject, 0.29166666f, 0);
		TweenAlpha.Begin(EnemyUnits[position].Shadow.gameObject, 0.29166666f, 0);

		UI2DSprite sprite = EnemyUnits[position].spriteHelper.GetComponent<UI2DSprite>();
        for (int i = 0; i < 7; i++)
        {
            sprite.material.SetFloat("_FlashAmount", i * 1.0f / 7);
            Utils.Hide(sprite.gameObject);
            Utils.Show(sprite.gameObject);
            yield return new WaitForSeconds(1.0f/24);
        }
        sprite.alpha = 0;
        sprite.material.SetFloat("_FlashAmount", 0);

		SoundManager.SFX.Play(DeathClip);
		GameObject dieDust = MyObjectPool.instance.Spawn(DieDust, EnemyUnits[position].transform, Vector3.zero, Vector3.one);
		UISpriteAnimation dieDustAnimation =  dieDust.GetComponent<UISpriteAnimation>();
		dieDustAnimation.ResetToBeginning();
		dieDustAnimation.Play();

		yield return new WaitForSeconds(0.58333333f);
		
		MyObjectPool.instance.Recycle(dieDust);

		string dieType = DieType(position);
		// The drop is recorded under the wave key CurrentWave - 1. A unit whose name contains
		// "mimic" in any case uses CurrentWave - 0.5 instead: at wave 3 normal enemies go under
		// "2" and a mimic under "2.5". Each key maps positions to their dieType.
		string dropOutputKey = (CurrentWave-1).ToString();
		
		if (inputEnemyData["army"][position]["name"].AsString.ToLower().Contains("mimic"))
		{
			dropOutputKey = (CurrentWave - 0.5f).ToString();
		}
		
		DropOutput.AddIfNotExists(dropOutputKey, new JSONClass());
		DropOutput[dropOutputKey].Add(position.ToString(), dieType);
		
		// The drop list comes from inputEnemyData for this dieType; a missing array means no
		// drops.
		JSONArray aDrop = inputEnemyData["army"][position]["drop"][dieType].AsArray;
		if(aDrop != null)
		{
			for(int i=0; i<aDrop.Count; i++)
			{
				switch(aDrop[i]["type"].AsString)
				{
				case "money":
					// Coins fly as icons only when showDropItem is on and MoneyDrop has a positive
					// min and max, which MoneyAdd uses for its icon count. Otherwise the amount
					// goes straight into CurrentMoney and shows as five digits, so 42 reads
					// x00042. Stardust follows the same rule.
					if (showDropItem && (MoneyDrop["max"].AsInt > 0) && (MoneyDrop["min"].AsInt > 0))
					{
						StartCoroutine(MoneyAdd(EnemyUnits[position].transform, aDrop[i]["count"].AsInt));
					}
					else
					{
						CurrentMoney += aDrop[i]["count"].AsInt;
						MoneyLabel.text = "x" + CurrentMoney.ToString("D5");
					}
					
					break;
				case "star_dust":
					if (showDropItem && (StardustDrop["max"].AsInt > 0) && (StardustDrop["min"].AsInt > 0))
					{
						StartCoroutine(StardustAdd(EnemyUnits[position].transform, aDrop[i]["count"].AsInt));
					}
					else
					{
						CurrentStarDust += aDrop[i]["count"].AsInt;
						StarDustLabel.text = "x" + CurrentStarDust.ToString("D5");
					}
					
					break;
				case "item":
					if (showDropItem)
					{
						// Shown items go through ItemAdd. Otherwise the id and count go into
						// CurrentItems, and the label shows the two-digit sum.
						StartCoroutine(ItemAdd(EnemyUnits[position].transform, new Item(0, aDrop[i]["id"].AsInt, aDrop[i]["count"].AsInt)));
					}
					else
					{
						CurrentItems.Add(aDrop[i]["id"].AsInt, aDrop[i]["count"].AsInt);
						ItemDropLabel.text = "x" + CurrentItems.sum.ToString("D2");
					}
					
					break;
				case "unit":
					// Unit drops with an id of 0 or less are skipped; each unit drop adds one
					// unit.
					if (aDrop[i]["id"].AsInt > 0)
					{
						if (showDropItem)
						{
							StartCoroutine(UnitAdd(EnemyUnits[position].transform, GameManager.instance.UnitData.get(aDrop[i]["id"].AsInt)));
						}
						else
						{
							CurrentUnits.Add(aDrop[i]["id"].AsInt, 1);
							UnitDropLabel.text = "x" + CurrentUnits.sum.ToString("D2");
						}
					}
					
					break;
				}
			}
		}

		EnemyUnits[position].Reset();

		Messenger.Broadcast<int>("P2Dead", position);
	}
	
	/// <summary>
	/// Plain money drop: no forced icon count, no finish callback, money and not stardust.
	/// </summary>
	private IEnumerator MoneyAdd(Transform Parent, int Count)
	{
		yield return StartCoroutine(MoneyAdd(Parent, Count, null, null));
	}
		
	/// <summary>
	/// Spreads Count over floating icons in three groups and passes each icon its group and a
	/// running order. forceDropCount replaces the computed icon count, and stardust picks
	/// StardustDrop's range and stardust icons.
	/// </summary>
	private IEnumerator MoneyAdd(Transform Parent, int Count, int? forceDropCount, Action OnFinish, bool stardust = false)
	{
		int IconCreateCount = 0;
		if (forceDropCount != null)
		{
			IconCreateCount = forceDropCount.Value;
		}
		else
		{
			// Icon count is 3 plus one per fifth of the min..max drop range above min, capped at
			// 7. For example, with min 100 and max 600 the step is 100, so a drop of 350 gives 3 +
			// ceil(2) = 5 icons. The step is whole and at least 1, so a range under 5 takes a step
			// of 1.
			JSONClass Drop = stardust ? StardustDrop : MoneyDrop;
			// A count below min can give fewer than three icons: 0 with min 100 and step 100 gives
			// 3 - 1 = 2.
			IconCreateCount = Mathf.Min(7, 3 + Mathf.CeilToInt((float)((Count - Drop["min"].AsInt)/Mathf.Max(1, (Drop["max"].AsInt - Drop["min"].AsInt)/5))));
		}
		
		// Groups 1 and 2 each get a third of the icons, rounded down; group 3 gets the rest,
		// including the final icon. Five icons give groups of 1, 1 and 3, and the last of the
		// three is created separately.
		int group1Count = Mathf.FloorToInt(IconCreateCount/3f);
		int group2Count = group1Count;
		int group3Count = IconCreateCount - group1Count - group2Count - 1;
		// Each icon carries the floored share, and the last one takes the remainder, so the icons
		// add up to Count. For example, 352 over 5 icons gives four icons of 70 and a last one of
		// 72.
		int perIconCount = Mathf.FloorToInt((float)Count / (float)IconCreateCount);
		int lastIconCount = Count - (IconCreateCount - 1) * perIconCount;
		
		int order = 0;
		for(int i=0; i<group1Count; i++)
		{
			StartCoroutine(MoneyIconCreate(Parent, 1, perIconCount, order++, stardust));
		}
		
		for(int i=0; i<group2Count; i++)
		{
			StartCoroutine(MoneyIconCreate(Parent, 2, perIconCount, order++, stardust));
		}
		
		for(int i=0; i<group3Count; i++)
		{
			StartCoroutine(MoneyIconCreate(Parent, 3, perIconCount, order++, stardust));
		}
		
		StartCoroutine(MoneyIconCreate(Parent, 3, lastIconCount, order++, stardust));
		
		// OnFinish runs 1.75 s after the icons start; the icon coroutines themselves are not
		// awaited.
		yield return new WaitForSeconds(0.5f*3 + 0.25f);
		if (OnFinish != null)
			OnFinish();
	}
}
