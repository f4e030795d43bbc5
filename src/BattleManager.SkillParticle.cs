/*
 * Plays one effect entry of a logged battle skill as a Unity coroutine. It reads the acting unit's
 * attack position, swing and hit sounds, particle name and effect list, either from the preceding
 * "pre_skill" log entry or from that side's army data. On the skill's first effect it may dash the
 * attacker toward its target. It then spawns the effect's particle and schedules delayed hit
 * animation, damage numbers, screen shake, sound and HP changes for each hit. skillParticle writes
 * CutScene.instance.delayBetweenHit and hitCount and the shared lastEnemyPosition, and it hands
 * particles to ParticleSet, whose coroutine returns each pooled particle once it stops playing or
 * isDestroyAllParticle is set.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

using SimpleJSON;

public partial class BattleManager : MonoBehaviour {

    /// <summary>
    /// action is a log entry carrying "player", "position" and an "aAction" list of target results;
    /// EffectKey picks the single ActiveSkill entry to play in this call, isFirstEffectOfSkill
    /// enables the dash and swing phase, and playCutscene adds the fixed pauses that pace the
    /// cutscene.
    /// </summary>
    IEnumerator skillParticle (JSONNode action, int EffectKey, bool isFirstEffectOfSkill, bool playCutscene) {
        // Record where a unit stood before a Melee or Mid dash, keyed by the attacker's slot; they
        // are filled only in those dash branches.
        Dictionary<int, Vector3> AllyOriginalPosition          = new Dictionary<int, Vector3>();
        Dictionary<int, Vector3> EnemyOriginalPosition         = new Dictionary<int, Vector3>();
        // Stays None unless the acting side's data is found; it then defaults to Range before any
        // override or army value is applied.
        GlobalEnum.AttackPosition CurrentAttackPosition        = GlobalEnum.AttackPosition.None;

        List<AudioClip> SwingClips = new List<AudioClip>();
        List<AudioClip> HitClips = new List<AudioClip>();

        string particleSide = string.Empty;
        bool haveAttackSkill = false;
        bool haveHealSkill = false;
        int buffCount = 0;
        JSONArray ActiveSkill = new JSONArray();
        string SkillParticle = null;
        // The cutscene gets the 0.2 s default at once, so it has a value even when no side data is
        // found or an override particle keeps the army delay from being read.
        float SkillDelayBetweenHit = 0.2f;
        CutScene.instance.delayBetweenHit = SkillDelayBetweenHit;
        // Starts as the number of target entries; each target branch below overwrites it with a
        // per-hit count before it is used.
        int SkillCount = action["aAction"].Count;
        int FamilyID = 0;
        string Attacker = string.Empty;
        string Defender = string.Empty;

        if (action["player"].AsString == "p1" || action["player"].AsString == "p2") {
            // The skill data comes from the previous log entry's aAction.active block when that
            // entry is a "pre_skill"; the currentLogIndex > 0 check keeps the lookup from reading
            // index -1 on the first entry.
            bool isOverride = currentLogIndex > 0 && log[currentLogIndex - 1]["type"].AsString == "pre_skill";
            JSONClass inputSideData = null;
            if (action["player"].AsString == "p1") {
                inputSideData = inputPlayerData;

            }
            if (action["player"].AsString == "p2")
            {
                inputSideData = inputEnemyData;
            }

            if (inputSideData != null) {
                // Range is the fallback when neither the override nor the army entry gives a
                // non-empty skill_position.
                CurrentAttackPosition = GlobalEnum.AttackPosition.Range;
                /*AttackPosition*/
                if (isOverride) {
                    CurrentAttackPosition = GlobalEnum.AttackPositionExtensions.Parse(log[currentLogIndex  - 1]["aAction"]["active"]["skill_position"].AsString);
                } else if (!Utils.empty(inputSideData["army"][action["position"].AsInt]["skill_position"].AsString)) {
                    CurrentAttackPosition = GlobalEnum.AttackPositionExtensions.Parse(inputSideData["army"][action["position"].AsInt]["skill_position"].AsString);
                }
                /*AttackPosition*/

                string[] sSwingClips = null;
                if (isOverride) {
                    if (!Utils.empty(log[currentLogIndex - 1]["aAction"]["active"]["skill_swing_clip"].AsString)) {
                        // The clip field is a comma-separated list, so "a, b" splits into two
                        // names that are trimmed and loaded as "Sound_effect/a" and
                        // "Sound_effect/b".
                        sSwingClips = log[currentLogIndex - 1]["aAction"]["active"]["skill_swing_clip"].AsString.Split(',');
                    }
                } else if (!Utils.empty(inputSideData["army"][action["position"].AsInt]["skill_swing_clip"].AsString)) {
                    sSwingClips = inputSideData["army"][action["position"].AsInt]["skill_swing_clip"].AsString.Split(',');
                }
                if (sSwingClips != null) {
                    foreach (string sSwingClip in sSwingClips) {
                        AudioClip SwingClip = Resources.Load<AudioClip>("Sound_effect/" + sSwingClip.Trim());
                        // A name that fails to load is logged and skipped, so SwingClips holds
                        // only the clips that loaded and may be empty.
                        if (SwingClip == null) {
                            // The message names the army unit at this slot even when the clip list
                            // came from the pre_skill override.
                            Debug.LogError("Cannot find skill_swing_clip of " + inputSideData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sSwingClip.Trim());
                        } else {
                            SwingClips.Add(SwingClip);
                        }
                    }
                }

                // Hit clips follow the same override-or-army choice and trimming as swing clips;
                // they are passed to every target's "hit" animation later.
                string[] sHitClips = null;
                if (isOverride) {
                    if (!Utils.empty(log[currentLogIndex - 1]["aAction"]["active"]["skill_hit_clip"].AsString)) {
                        sHitClips = log[currentLogIndex - 1]["aAction"]["active"]["skill_hit_clip"].AsString.Split(',');
                    }
                } else if (!Utils.empty(inputSideData["army"][action["position"].AsInt]["skill_hit_clip"].AsString)) {
                    sHitClips = inputSideData["army"][action["position"].AsInt]["skill_hit_clip"].AsString.Split(',');
                }
                if (sHitClips != null) {
                    foreach (string sHitClip in sHitClips) {
                        AudioClip HitClip = Resources.Load<AudioClip>("Sound_effect/" + sHitClip.Trim());
                        if (HitClip == null) {
                            Debug.LogError("Cannot find skill_hit_clip of " + inputSideData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sHitClip.Trim());
                        } else {
                            HitClips.Add(HitClip);
                        }
                    }
                }

                /*SkillParticle, ActorAction, SkillDelayBetweenHit*/
                if (isOverride) {
                    SkillParticle = log[currentLogIndex - 1]["aAction"]["active"]["particle"].AsString;
                    ActiveSkill = log[currentLogIndex - 1]["aAction"]["active"]["effect"].AsArray;
                    // With an override whose particle is empty, the particle name and hit delay
                    // fall back to the army entry, but ActiveSkill stays the override's effect
                    // list; with a non-empty override particle the delay stays at 0.2 s.
                    if (string.IsNullOrEmpty(SkillParticle)) {
                        SkillParticle = inputSideData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
                        SkillDelayBetweenHit = inputSideData["army"][action["position"].AsInt]["SkillDelayBetweenHit"].AsFloat;
                        CutScene.instance.delayBetweenHit = SkillDelayBetweenHit;
                    }
                } else {
                    SkillParticle = inputSideData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
                    SkillDelayBetweenHit = inputSideData["army"][action["position"].AsInt]["SkillDelayBetweenHit"].AsFloat;
                    CutScene.instance.delayBetweenHit = SkillDelayBetweenHit;
                    // Outside an override, the effect list comes from the army entry's
                    // active_skill.
                    ActiveSkill = inputSideData["army"][action["position"].AsInt]["active_skill"].AsArray;
                }
                /*SkillParticle, ActorAction, SkillDelayBetweenHit*/

                if ((string)inputSideData["army"][action["position"].AsInt]["unitType"] == "unit") {
                    FamilyID = inputSideData["army"][action["position"].AsInt]["family_id"].AsInt;
                }

                /*AttackPosition*/
                if (action["player"].AsString == "p1") {
                    Attacker = "p1";
                    Defender = "p2";
                }
                if (action["player"].AsString == "p2") {
                    Attacker = "p2";
                    Defender = "p1";
                }
                /*AttackPosition*/

            }
        } else {
            // An unknown player is reported to the server, and the rest of the method runs with
            // the defaults set above, including an empty ActiveSkill.
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
        }

        // Classifies the whole effect list before any effect plays. Ids 1, 5, 6 and 7 count as
        // attacks, 2 as a heal and 3 as a buff, and buffBeforeAttack is set when an attack id sits
        // after index 0. For example, ids [3, 1] give buffCount 1, haveAttackSkill true and
        // buffBeforeAttack true.
        bool buffBeforeAttack = false;
        for (int i = 0; i < ActiveSkill.Count; i++)
        {
            switch (ActiveSkill[i]["id"].AsInt)
            {
                case 1:
                case 5:
                case 6:
                case 7:
                    haveAttackSkill = true;
                    if (i > 0)
                    {
                        buffBeforeAttack = true;
                    }
                    break;
                case 2:
                    haveHealSkill = true;
                    break;
                case 3:
                    buffCount++;
                    break;
            }
        }


        // Picks the dash target: slot 0 for "all" or "random" targeting, lastEnemyPosition when
        // aAction is not an array, otherwise the first target's slot. The result is stored so a
        // later call without a target array reuses it.
        int EnemyPosition = 0;
        if (ActiveSkill[0]["target"].AsString == "all" || ActiveSkill[0]["target"].AsString == "random")
        {
            EnemyPosition = 0;
        }
        else if (action["aAction"].AsArray == null)
        {
            EnemyPosition = lastEnemyPosition;
        }
        else
        { 
            EnemyPosition = action["aAction"][0]["position"].AsInt;
        }
        lastEnemyPosition = EnemyPosition;

        // Only the first effect of a skill moves the attacker and plays swing sounds; later
        // effects go straight to their particles.
        if (isFirstEffectOfSkill)
        {
            if (haveAttackSkill)
            {
                if (buffBeforeAttack)
                {
                    // When an attack follows another effect, the current action's first target
                    // need not be the attack's target. The whole log is scanned for entries by the
                    // same player and slot, and the last match supplies the first target slot.
                    foreach (JSONNode _action in log.AsArray)
                    {
                        if (_action["player"].AsString == action["player"].AsString && _action["position"].AsInt == action["position"].AsInt)
                        {
                            EnemyPosition = _action["aAction"][0]["position"].AsInt;
                        }
                    }
                    lastEnemyPosition = EnemyPosition;
                }
                if (Attacker == "p1") {
                    // Melee dashes to the target's Front anchor, and Mid dashes to x = 0 at that
                    // anchor's height. Both hide the shadow, save the start position and raise
                    // sprite depth to 13. Any other position stays in place and waits 0.76 s in
                    // cutscene mode instead of the 0.7 s after a dash.
                    switch (CurrentAttackPosition) {
                        case GlobalEnum.AttackPosition.Melee:
                            Utils.Hide(AllyUnits[action["position"].AsInt].Shadow.gameObject);
                            AllyOriginalPosition[action["position"].AsInt] = AllyUnits[action["position"].AsInt].transform.position;
                            AllyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                            AllyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                            // The coroutine waits for the tween to finish before the attack
                            // animation starts.
                            yield return StartCoroutine(MyTween._iPosition(AllyUnits[action["position"].AsInt].gameObject, EnemyUnits[EnemyPosition].Front.position, true, 3));
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.7f);
                            }
                            break;

                        case GlobalEnum.AttackPosition.Mid:
                            Utils.Hide(AllyUnits[action["position"].AsInt].Shadow.gameObject);
                            AllyOriginalPosition[action["position"].AsInt] = AllyUnits[action["position"].AsInt].transform.position;
                            AllyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                            AllyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                            yield return StartCoroutine(MyTween._iPosition(AllyUnits[action["position"].AsInt].gameObject, new Vector3(0, EnemyUnits[EnemyPosition].Front.position.y), true, 3));
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.7f);
                            }
                            break;

                        default:
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.76f);
                            }
                            break;
                    }

                    AllyUnits[action["position"].AsInt].spriteHelper.setAction("attack");
                } else {

                    // Mirror of the p1 branch for any other attacker value, moving an EnemyUnits
                    // sprite toward AllyUnits[EnemyPosition].
                    switch (CurrentAttackPosition) {
                        case GlobalEnum.AttackPosition.Melee:
                            Utils.Hide(EnemyUnits[action["position"].AsInt].Shadow.gameObject);
                            EnemyOriginalPosition[action["position"].AsInt] = EnemyUnits[action["position"].AsInt].transform.position;
                            EnemyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                            EnemyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                            yield return StartCoroutine(MyTween._iPosition(EnemyUnits[action["position"].AsInt].gameObject, AllyUnits[EnemyPosition].Front.position, true, 3));
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.7f);
                            }
                            break;

                        case GlobalEnum.AttackPosition.Mid:
                            Utils.Hide(EnemyUnits[action["position"].AsInt].Shadow.gameObject);
                            EnemyOriginalPosition[action["position"].AsInt] = EnemyUnits[action["position"].AsInt].transform.position;
                            EnemyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                            EnemyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                            yield return StartCoroutine(MyTween._iPosition(EnemyUnits[action["position"].AsInt].gameObject, new Vector3(0, AllyUnits[EnemyPosition].Front.position.y), true, 3));
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.7f);
                            }
                            break;

                        default:
                            if (playCutscene) {
                                yield return new WaitForSeconds(0.76f);
                            }
                            break;
                    }
                    // The attack animation is set whatever the attack position, after any dash has
                    // finished.
                    EnemyUnits[action["position"].AsInt].spriteHelper.setAction("attack");
                }
                // Every loaded swing clip is passed in one call, followed by a fixed 0.28 s pause
                // before the effect particles begin.
                SoundManager.SFX.Play(SwingClips.ToArray());
                yield return new WaitForSeconds(0.28f); /*** Skill Animation Delay ***/
            } else {
                // A first effect with no attack id only pauses 0.85 s in cutscene mode, without
                // moving or animating the attacker.
                if (playCutscene) {
                    yield return new WaitForSeconds(0.85f);
                }
            }
        }



        // Only the entry whose index equals EffectKey does any work, so each call plays at most
        // one effect; an out-of-range EffectKey plays nothing but still reaches the background
        // check at the end.
        for (int c = 0; c < ActiveSkill.Count; c++) {

            if (c == EffectKey) {
                List<JSONNode> actionBuffer = new List<JSONNode>();
                // Ids 2, 3 and 9 put the particle on the attacker's side, and ids 1, 4, 5, 6, 7
                // and 8 on the defender's. Any other id leaves particleSide empty, because only
                // one iteration reaches this switch.
                switch (ActiveSkill[c]["id"].AsInt) {
                    case 1: particleSide = Defender; break;
                    case 2: particleSide = Attacker; break;
                    case 3: particleSide = Attacker; break;
                    case 4: particleSide = Defender; break;
                    case 5: particleSide = Defender; break;
                    case 6: particleSide = Defender; break;
                    case 7: particleSide = Defender; break;
                    case 8: particleSide = Defender; break;
                    case 9: particleSide = Attacker; break;
                    default: break;
                }
                // These skips also bypass the closing cutscene pause. Id 4 is dropped when the
                // skill has an attack, and ids 3 and 9 when it has a heal.
                if (haveAttackSkill)
                {
                    if (ActiveSkill[c]["id"].AsInt == 4)
                    {
                        continue;
                    }
                }
                if (haveHealSkill)
                {
                    if (ActiveSkill[c]["id"].AsInt == 3 || ActiveSkill[c]["id"].AsInt == 9)
                    {
                        continue;
                    }
                }
                // With several buffs, only a buff in the first entry plays its effect.
                if (buffCount > 1 && c > 0 && ActiveSkill[c]["id"].AsInt == 3)
                {
                    continue;
                }
                // isSpread marks the default particles chosen below; for "all" targeting they are
                // placed on every occupied unit instead of once at a side anchor.
                bool isSpread = false;



                // Ids 2, 8 and 9 use the default particle when the skill also attacks or has no
                // particle name. Id 3 also uses it for any entry after the first. In all other
                // cases ParticleObject stays null and the named particle is looked up below.
                GameObject ParticleObject = null; switch (ActiveSkill[c]["id"].AsInt) {
                    case 2:
                        if (haveAttackSkill || Utils.empty(SkillParticle))
                        {
                            ParticleObject = defaultParticles[ActiveSkill[c]["id"].AsInt];
                            isSpread = true;
                        }
                        break;
                    case 3:
                        if (haveAttackSkill || Utils.empty(SkillParticle) || c > 0)
                        {
                            ParticleObject = defaultParticles[ActiveSkill[c]["id"].AsInt];
                            isSpread = true;
                        }
                        break;
                    case 8:
                        if (haveAttackSkill || Utils.empty(SkillParticle))
                        {
                            ParticleObject = defaultParticles[ActiveSkill[c]["id"].AsInt];
                            isSpread = true;
                        }
                        break;
                    case 9:
                        if (haveAttackSkill || Utils.empty(SkillParticle))
                        {
                            ParticleObject = defaultParticles[ActiveSkill[c]["id"].AsInt];
                            isSpread = true;
                        }
                        break;


                    default: ParticleObject = null; break;
                }

                // Names in P1P2Particle have a version for each side, so a name "X" on side "p2"
                // becomes "X_p2". SkillParticle itself is changed, so every later lookup and delay
                // in this call uses the suffixed name.
                if (P1P2Particle.Contains(SkillParticle)) {
                    SkillParticle = SkillParticle + "_" + particleSide;
                }

                // Lookup order is the skillParticles cache, then preloadedParticle if its name
                // matches, then Resources.Load by getParticlePath. With particleQuality "off"
                // nothing is loaded, and the scene-level ParticleSet then returns without
                // spawning.
                if (ParticleObject == null && particleQuality != "off") {
                    if (skillParticles.ContainsKey(SkillParticle)) {
                        ParticleObject = skillParticles[SkillParticle];
                    } else if (preloadedParticle && preloadedParticle.name == SkillParticle) {
                        ParticleObject = preloadedParticle;
                    } else {
                        ParticleObject = Resources.Load<GameObject>(getParticlePath(SkillParticle));
                    }
                }

                // Counts damage numbers per target slot within this effect. Each DamageSet call
                // gets the post-incremented value, so three hits on slot 2 pass 0, 1 and 2,
                // letting stacked numbers be told apart.
                int[] positionDamageCount = new int[6];
                // Called here without using its result; each scheduled hit below calls it again to
                // get its own delay.
                delay(SkillParticle);

                if (ActiveSkill[c]["target"].AsString == "all" || ActiveSkill[c]["target"].AsString == "random")
                {
                    switch (ActiveSkill[c]["target"].AsString)
                    {
                        case "all":
                            {
                                try {
                                    // For "all" targeting the per-target hit count is taken from
                                    // the first target entry, at least 1; any exception while
                                    // reading it falls back to 1.
                                    SkillCount = Mathf.Max(1, action["aAction"][0]["hit"].AsInt);
                                } catch {
                                    SkillCount = 1;
                                }
                                CutScene.instance.hitCount = Mathf.Max(1, SkillCount);
                                
                                if (isSpread) {
                                    // Walks all six slots of the particle's side and places the
                                    // particle on each slot whose army object is present and
                                    // non-empty. p1 reads inputPlayerData and any other side reads
                                    // enemyData.
                                    for (int i = 0; i < 6; i++) {
                                        if (particleSide == "p1") {
                                            if (inputPlayerData["army"][i].AsObject != null && inputPlayerData["army"][i].AsObject.Count > 0) {
                                                if (GroundParticle.Contains(SkillParticle)) {
                                                    // Ground particles are shifted up by 20 minus the
                                                    // unit's height, so a unit of height 15 gets an
                                                    // offset of (0, 5).
                                                    AllyUnits[i].ParticleSet(ParticleObject, new Vector2(0, 20 - AllyUnits[i].Height));
                                                } else {
                                                    AllyUnits[i].ParticleSet(ParticleObject);
                                                }
                                            }
                                        } else {
                                            if (enemyData["army"][i].AsObject != null && enemyData["army"][i].AsObject.Count > 0) {
                                                if (GroundParticle.Contains(SkillParticle)) {
                                                    EnemyUnits[i].ParticleSet(ParticleObject, new Vector2(0, 20 - EnemyUnits[i].Height));
                                                } else {
                                                    EnemyUnits[i].ParticleSet(ParticleObject);
                                                }
                                            }
                                        }
                                    }
                                } else {
                                    // One particle is spawned at an anchor: the centre for
                                    // families in CenterSkillFamilyIDs, otherwise the side anchor.
                                    if (CenterSkillFamilyIDs.Contains(FamilyID)) {
                                        ParticleSet(ParticleObject, "center");
                                    } else {
                                        ParticleSet(ParticleObject, particleSide);
                                    }
                                }

                                // Damage is applied only when the particle lands on the opposite
                                // side; heals and buffs on the attacker's own side play their
                                // particle here without hit callbacks.
                                if (Attacker == "p1" && particleSide == "p2") {
                                    // Each hit after the first waits SkillDelayBetweenHit, and
                                    // every target with both criticalType and advantageType set is
                                    // queued and gets a callback after delay(SkillParticle). With
                                    // 2 hits on 3 targets, six entries are queued and six
                                    // callbacks run, each taking the front entry.
                                    for (int hit = 0; hit < SkillCount; hit++) {
                                        if (hit > 0) {
                                            yield return new WaitForSeconds(SkillDelayBetweenHit);
                                        }
                                        foreach (JSONNode _action in action["aAction"].AsArray) {
                                            if (!Utils.empty(_action["criticalType"].AsString) && !Utils.empty(_action["advantageType"].AsString)) {
                                                actionBuffer.Add(_action);
                                                // The callback reads actionBuffer[0] and removes it,
                                                // so it relies on callbacks running in the order
                                                // they were scheduled to match each one to its own
                                                // entry.
                                                Utils.DoNextSecs(delay(SkillParticle), () => {
                                                    Shake("p1", "skill"); /*** Shake ***/
                                                    EnemyUnits[actionBuffer[0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                                    // The boss flag is true only when the target slot is
                                                    // BossIndex and the current wave equals the last
                                                    // wave.
                                                    EnemyUnits[actionBuffer[0]["position"].AsInt].DamageSet(actionBuffer[0]["damage"].AsInt, actionBuffer[0]["advantageType"].AsString, actionBuffer[0]["criticalType"].AsString, positionDamageCount[actionBuffer[0]["position"].AsInt]++, actionBuffer[0]["position"].AsInt == BossIndex && wave["current"].AsInt == wave["max"].AsInt);
                                                    if (actionBuffer[0]["criticalType"].AsString == "critical") {
                                                        SoundManager.SFX.Play(DamageCriticalClip);
                                                    } else {
                                                        SoundManager.SFX.Play(DamageClip);
                                                    }
                                                    // Enemy health is lowered through UpdateEnemyHP with
                                                    // the negated damage; the ally branch below uses
                                                    // UpdateUnitBattlingResources on "hp" instead.
                                                    UpdateEnemyHP(actionBuffer[0]["position"].AsInt, -1 * actionBuffer[0]["damage"].AsFloat);
                                                    actionBuffer.RemoveAt(0);
                                                });
                                            }
                                        }
                                    }
                                } else if (Attacker == "p2" && particleSide == "p1") {
                                    for (int hit = 0; hit < SkillCount; hit++) {
                                        
                                        if (hit > 0) {
                                            yield return new WaitForSeconds(SkillDelayBetweenHit);
                                        }
                                        // A missing target array or a null entry skips that hit's
                                        // damage, but the wait between hits still runs.
                                        if (action["aAction"].AsArray == null)
                                        {
                                            continue;
                                        }
                                        foreach (JSONNode _action in action["aAction"].AsArray) {
                                            if (_action == null)
                                            {
                                                continue;
                                            }
                                            if (!Utils.empty(_action["criticalType"].AsString) && !Utils.empty(_action["advantageType"].AsString)) {
                                                actionBuffer.Add(_action);
                                                Utils.DoNextSecs(delay(SkillParticle), () => {
                                                    Shake("p2", "skill"); /*** Shake ***/
                                                    AllyUnits[actionBuffer[0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                                    AllyUnits[actionBuffer[0]["position"].AsInt].DamageSet(actionBuffer[0]["damage"].AsInt, actionBuffer[0]["advantageType"].AsString, actionBuffer[0]["criticalType"].AsString, positionDamageCount[actionBuffer[0]["position"].AsInt]++);
                                                    if (actionBuffer[0]["criticalType"].AsString == "critical") {
                                                        SoundManager.SFX.Play(DamageCriticalClip);
                                                    } else {
                                                        SoundManager.SFX.Play(DamageClip);
                                                    }
                                                    UpdateUnitBattlingResources(actionBuffer[0]["position"].AsInt, "hp", -1 * actionBuffer[0]["damage"].AsFloat);
                                                    actionBuffer.RemoveAt(0);
                                                });
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "random":
                            {
                                // hitCount is reported as the number of target entries plus one,
                                // whatever each entry's own hit count.
                                CutScene.instance.hitCount = action["aAction"].AsArray.Count + 1;
                                // Each target entry carries its own hit count, and there is a wait
                                // before every hit except the very first. Entries with hits 2 and
                                // 1 give three hits separated by two waits.
                                for (int outerHit = 0; outerHit < action["aAction"].AsArray.Count; outerHit++)
                                {
                                    JSONNode _action = action["aAction"][outerHit];
                                    for (int innerHit = 0; innerHit < _action["hit"].AsInt; innerHit++)
                                    {
                                        if (outerHit > 0 || innerHit > 0)
                                        {
                                            yield return new WaitForSeconds(SkillDelayBetweenHit);
                                        }
                                        // Particles named in SingleTimeParticle spawn only on the
                                        // first hit of the whole sequence; others spawn on every
                                        // hit, always at an anchor rather than on units.
                                        if (!SingleTimeParticle.Contains(SkillParticle) || (innerHit == 0 && outerHit == 0))
                                        {
                                            if (CenterSkillFamilyIDs.Contains(FamilyID))
                                            {
                                                ParticleSet(ParticleObject, "center");
                                            }
                                            else
                                            {
                                                ParticleSet(ParticleObject, particleSide);
                                            }
                                        }
                                        if (!Utils.empty(_action["advantageType"].AsString) && !Utils.empty(_action["criticalType"].AsString))
                                        {
                                            actionBuffer.Add(_action);
                                            Utils.DoNextSecs(delay(SkillParticle), () => {
                                                // The callback chooses allies or enemies by
                                                // particleSide, so random targeting handles either
                                                // direction and also damages the attacker's own side
                                                // when particleSide is the attacker.
                                                if (particleSide == "p2")
                                                {
                                                    EnemyUnits[actionBuffer[0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                                    EnemyUnits[actionBuffer[0]["position"].AsInt].DamageSet(actionBuffer[0]["damage"].AsInt, actionBuffer[0]["advantageType"].AsString, actionBuffer[0]["criticalType"].AsString, positionDamageCount[actionBuffer[0]["position"].AsInt]++, actionBuffer[0]["position"].AsInt == BossIndex && wave["current"].AsInt == wave["max"].AsInt);
                                                }
                                                else
                                                {
                                                    AllyUnits[actionBuffer[0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                                    AllyUnits[actionBuffer[0]["position"].AsInt].DamageSet(actionBuffer[0]["damage"].AsInt, actionBuffer[0]["advantageType"].AsString, actionBuffer[0]["criticalType"].AsString, positionDamageCount[actionBuffer[0]["position"].AsInt]++);
                                                }
                                                Shake(particleSide, "skill"); /*** Shake ***/
                                                if (actionBuffer[0]["criticalType"].AsString == "critical")
                                                {
                                                    SoundManager.SFX.Play(DamageCriticalClip);
                                                }
                                                else
                                                {
                                                    SoundManager.SFX.Play(DamageClip);
                                                }
                                                if (particleSide == "p2")
                                                {
                                                    UpdateEnemyHP(actionBuffer[0]["position"].AsInt, -1 * actionBuffer[0]["damage"].AsFloat);
                                                }
                                                else
                                                {
                                                    UpdateUnitBattlingResources(actionBuffer[0]["position"].AsInt, "hp", -1 * actionBuffer[0]["damage"].AsFloat);
                                                }
                                                // Removing the front entry keeps the queue aligned
                                                // with the remaining scheduled callbacks.
                                                actionBuffer.RemoveAt(0);
                                            });
                                        }
                                    }
                                }
                                break;
                            }
                    }
                } else {
                    // Single-target effects use only the first target entry, with at least one
                    // hit. p1 hits AllyUnits, and any other side, including an empty one, hits
                    // EnemyUnits.
                    SkillCount = Mathf.Max(1, action["aAction"][0]["hit"].AsInt);
                    if (particleSide == "p1") {
                        CutScene.instance.hitCount = SkillCount;
                        for (int hit = 0; hit < SkillCount; hit++) {
                            // A negative slot skips every hit, so no particle or damage plays,
                            // although hitCount has already been reported.
                            if (action["aAction"][0]["position"].AsInt < 0)
                            {
                                continue;
                            }
                            if (hit > 0) {
                                yield return new WaitForSeconds(SkillDelayBetweenHit);
                            }
                            // The particle goes on the target unit itself, either with the ground
                            // offset or with the ParticleOffset entry for the name, or (0, 0) when
                            // the name has none.
                            if (!SingleTimeParticle.Contains(SkillParticle) || hit == 0) {
                                if (GroundParticle.Contains(SkillParticle)) {
                                    AllyUnits[action["aAction"][0]["position"].AsInt].ParticleSet(ParticleObject, new Vector2(0, 20 - AllyUnits[action["aAction"][0]["position"].AsInt].Height));
                                } else {
                                    Vector2 offset;
                                    if (!ParticleOffset.TryGetValue(SkillParticle, out offset)) {
                                        offset = Vector2.zero;
                                    }
                                    AllyUnits[action["aAction"][0]["position"].AsInt].ParticleSet(ParticleObject, offset);
                                }
                            }
                            if (!Utils.empty(action["aAction"][0]["criticalType"].AsString) && !Utils.empty(action["aAction"][0]["advantageType"].AsString)) {
                                // With a single target no queue is needed; each callback reads the
                                // first target entry directly, and the shared counter still
                                // numbers repeated hits.
                                Utils.DoNextSecs(delay(SkillParticle), () => {
                                    AllyUnits[action["aAction"][0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                    AllyUnits[action["aAction"][0]["position"].AsInt].DamageSet(action["aAction"][0]["damage"].AsInt, action["aAction"][0]["advantageType"].AsString, action["aAction"][0]["criticalType"].AsString, positionDamageCount[action["aAction"][0]["position"].AsInt]++);
                                    Shake(particleSide, "skill"); /*** Shake ***/
                                    if (action["aAction"][0]["criticalType"].AsString == "critical") {
                                        SoundManager.SFX.Play(DamageCriticalClip);
                                    } else {
                                        SoundManager.SFX.Play(DamageClip);
                                    }
                                    UpdateUnitBattlingResources(action["aAction"][0]["position"].AsInt, "hp", -1 * action["aAction"][0]["damage"].AsFloat);
                                });
                            }
                        }
                    } else {
                        CutScene.instance.hitCount = SkillCount;
                        for (int hit = 0; hit < SkillCount; hit++) {
                            if (action["aAction"][0]["position"].AsInt < 0)
                            {
                                continue;
                            }
                            if(hit > 0) {
                                yield return new WaitForSeconds(SkillDelayBetweenHit);
                            }
                            if (!SingleTimeParticle.Contains(SkillParticle) || hit == 0) {
                                if (GroundParticle.Contains(SkillParticle)) {
                                    EnemyUnits[action["aAction"][0]["position"].AsInt].ParticleSet(ParticleObject, new Vector2(0, 20 - EnemyUnits[action["aAction"][0]["position"].AsInt].Height));
                                } else {
                                    Vector2 offset;
                                    if (!ParticleOffset.TryGetValue(SkillParticle, out offset)) {
                                        offset = Vector2.zero;
                                    }
                                    EnemyUnits[action["aAction"][0]["position"].AsInt].ParticleSet(ParticleObject, offset);
                                }
                            }
                            if (!Utils.empty(action["aAction"][0]["advantageType"].AsString) && !Utils.empty(action["aAction"][0]["criticalType"].AsString)) {
                                Utils.DoNextSecs(delay(SkillParticle), () => {
                                    EnemyUnits[action["aAction"][0]["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                                    // Same boss check as the "all" branch: the target slot must be
                                    // BossIndex during the last wave.
                                    EnemyUnits[action["aAction"][0]["position"].AsInt].DamageSet(action["aAction"][0]["damage"].AsInt, action["aAction"][0]["advantageType"].AsString, action["aAction"][0]["criticalType"].AsString, positionDamageCount[action["aAction"][0]["position"].AsInt]++, action["aAction"][0]["position"].AsInt == BossIndex && wave["current"].AsInt == wave["max"].AsInt);
                                    Shake(particleSide, "skill"); /*** Shake ***/
                                    if (action["aAction"][0]["criticalType"].AsString == "critical") {
                                        SoundManager.SFX.Play(DamageCriticalClip);
                                    } else {
                                        SoundManager.SFX.Play(DamageClip);
                                    }
                                    UpdateEnemyHP(action["aAction"][0]["position"].AsInt, -1 * action["aAction"][0]["damage"].AsFloat);
                                });
                            }
                        }
                    }
                }

                // A fixed 0.75 s pause after the effect keeps cutscene pacing; it is skipped for
                // effects dropped by the checks above.
                if (playCutscene) {
                    yield return new WaitForSeconds(0.75f);
                }
            }
        }

        // The background tweens back to white over 0.5 s after a 1 s pause, once this player's
        // SkillRanCount has reached its SkillUsedCount; this method does not change either
        // counter.
        if (SkillRanCount[action["player"].AsString] >= SkillUsedCount[action["player"].AsString]) {
            yield return new WaitForSeconds(1f);
            TweenColor.Begin(BackgroundNormal.gameObject, 0.5f, Color.white);
        }
    }
    
    /// <summary>
    /// Returns at once; the particle's lifetime is managed by the coroutine it starts, so callers
    /// are not held up by it.
    /// </summary>
    void ParticleSet (GameObject PrototypeParticle, string side) {
        StartCoroutine(_particleSet(PrototypeParticle, side));
    }

    IEnumerator _particleSet(GameObject PrototypeParticle, string side) {
        // A null or destroyed prototype, such as when particleQuality is "off", ends the coroutine
        // without spawning.
        if (!PrototypeParticle)
        {
            yield break;
        }
        Vector2 offset;
        // Offsets are keyed by the prototype's name, with (0, 0) when it has no entry.
        if (!ParticleOffset.TryGetValue(PrototypeParticle.name, out offset)) {
            offset = Vector2.zero;
        }
        GameObject Particle = null;
        // "p1" or "right" spawn at the Right anchor, "p2" or "left" at Left, and "all" or "center"
        // at Center.
        switch (side) {
            case "p1":
            case "right": Particle = MyObjectPool.instance.Spawn(PrototypeParticle, Right, offset); break;
            case "p2":
            case "left": Particle = MyObjectPool.instance.Spawn(PrototypeParticle, Left, offset); break;
            case "all":
            case "center": Particle = MyObjectPool.instance.Spawn(PrototypeParticle, Center, offset); break;
        }

        // Some prefabs keep their ParticleSystem on the first child instead of the root, so that
        // child is checked next.
        ParticleSystem _Particle = Particle.GetComponent<ParticleSystem>();
        if(_Particle == null) {
            _Particle = Particle.transform.GetChild(0).GetComponent<ParticleSystem>();
        }
        // The flag is cleared at spawn, so only a later set of isDestroyAllParticle ends the wait
        // early. The loop checks once per frame until the system stops playing, then returns the
        // object to the pool.
        isDestroyAllParticle = false;
        while (_Particle.isPlaying && !isDestroyAllParticle) {
            yield return null;
        }
        MyObjectPool.instance.Recycle(Particle);
    }
    
}
