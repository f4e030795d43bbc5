/*
 * Plays the battle screen's visual and sound side of combat: opening a wave's treasure and
 * replaying one logged attack at a time. TreasureOpen reads the current wave's treasure entry. A
 * unit reward goes straight to initNextWave; money and karma rewards run a counting coroutine
 * first; every other case fades the treasure unit in enemy slot 5, then increments the wave
 * counter and starts dash. The attack coroutine moves a melee or mid attacker, plays its swing
 * sounds, then runs each hit either directly on the target or as a projectile whose impact is
 * handled later by the ProjectTile methods. On the first hit of each attack, whichever path runs
 * schedules logRun with currentLogIndex increased by one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;

public partial class BattleManager : MonoBehaviour {
    public void TreasureOpen(){
        // The second opening clip is queued 0.15 s after the first, so the two sounds overlap into
        // one opening effect.
        SoundManager.SFX.Play(OpenTreasureClip1);
        Utils.DoNextSecs(0.15f, ()=>{
            SoundManager.SFX.Play(OpenTreasureClip2);    
        });
        // CurrentWave is one-based, so wave 1 reads aWaveData[0]; AsObject yields null when the
        // entry is not an object, which the null check below covers.
        JSONClass Treasure = aWaveData[CurrentWave - 1]["treasure"].AsObject;
        if(Treasure != null && Treasure.Count > 0){
            // A unit reward fades slot 5 itself and calls initNextWave(true) after 0.3 s, without
            // going through AfterTreasureOpenAndGetItemOrEmpty, so wave["current"] is not
            // incremented on this path.
            if(Treasure["unit_id"] != null){
                TweenAlpha.Begin(EnemyUnits[5].spriteHelper.gameObject, 0.25f, 0);
                TweenAlpha.Begin(EnemyUnits[5].StatusIcon.gameObject, 0.25f, 0);
                TweenAlpha.Begin(EnemyUnits[5].Shadow.gameObject, 0.25f, 0);
                Utils.DoNextSecs(0.3f, ()=>{
                    StartCoroutine(initNextWave(true));                    
                });
            }else if(Treasure["type"].AsString == "money"){
                // Money and karma rewards both pass the treasure unit's transform and the amount
                // from "data" to their coroutine, and continue to the shared fade-and-advance step
                // only through the completion callback.
                StartCoroutine(MoneyAdd(EnemyUnits[5].transform, Treasure["data"].AsInt, 15, ()=>{
                    AfterTreasureOpenAndGetItemOrEmpty();
                }));
            }else if(Treasure["type"].AsString == "karma"){
				StartCoroutine(StardustAdd(EnemyUnits[5].transform, Treasure["data"].AsInt, 15, ()=>{
                    AfterTreasureOpenAndGetItemOrEmpty();
                }));
            }else{
                // An unknown treasure type is reported to the server, and the flow still continues
                // to the next wave so the battle moves on.
                Utils.SendErrorToServer("Cannot find TreasureType: " + Treasure["type"]);
                AfterTreasureOpenAndGetItemOrEmpty();
            }
        }else{
            // A missing or empty treasure entry goes through the same fade-and-advance step as a
            // collected reward.
            AfterTreasureOpenAndGetItemOrEmpty();
        }
    }
    /// <summary>
    /// Fades the treasure unit's sprite, status icon and shadow over 0.25 s, and waits those same
    /// 0.25 s before advancing, so the fade finishes before the wave changes.
    /// </summary>
    void AfterTreasureOpenAndGetItemOrEmpty(){
        TweenAlpha.Begin(EnemyUnits[5].spriteHelper.gameObject, 0.25f, 0);
        TweenAlpha.Begin(EnemyUnits[5].StatusIcon.gameObject, 0.25f, 0);
        TweenAlpha.Begin(EnemyUnits[5].Shadow.gameObject, 0.25f, 0);
        Utils.DoNextSecs(0.25f, ()=>{
            IncreaseWaveAndDashAfterTreasureOpen();
        });
    }
    void IncreaseWaveAndDashAfterTreasureOpen(){
        // Incrementing wave["current"] here is what the boss check in attack compares against
        // wave["max"], so the order of treasure opening and later attacks matters.
        wave["current"].AsInt++;
        StartCoroutine(dash());      
    }

    #region Attack
    /// <summary>
    /// Replays one action record: "player" picks the side, "position" the attacker's slot, and
    /// aAction[0] gives the single target with its hit count, damage, advantageType and
    /// criticalType.
    /// </summary>
    IEnumerator attack(JSONNode action) {
        // Waits one frame at a time until any cut scene is closed, so the attack never plays
        // underneath it.
        while (CutScene.instance.isShowing) {
            yield return null;
        }

        // These maps are keyed by unit slot and record positions before units are moved or hit;
        // entries are only added when the key is missing, so the first recorded value is the one
        // kept.
        Dictionary<int, Vector3> AllyOriginalPosition = new Dictionary<int, Vector3>();
        Dictionary<int, Vector3> EnemyOriginalPosition = new Dictionary<int, Vector3>();
        GlobalEnum.AttackPosition CurrentAttackPosition = GlobalEnum.AttackPosition.None;
        // "p1" is the player's side: the attacker's stats come from inputPlayerData["army"] and
        // its view from AllyUnits, and it attacks EnemyUnits.
        if( action["player"].AsString == "p1" ){
            CurrentAttackPosition = GlobalEnum.AttackPositionExtensions.Parse(inputPlayerData["army"][action["position"].AsInt]["atk_position"].AsString);
            switch (CurrentAttackPosition)
            {
                case GlobalEnum.AttackPosition.Melee:
                    Utils.Hide(AllyUnits[action["position"].AsInt].Shadow.gameObject);
                    AllyOriginalPosition[action["position"].AsInt] = AllyUnits[action["position"].AsInt].transform.position;
                    // The sprite depth is raised to 13 while the unit dashes toward the enemy
                    // line.
                    AllyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                    AllyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                    // A melee attacker dashes to the Front transform of the aAction[0] target, and
                    // the yield holds the attack animation until this tween coroutine has
                    // finished.
                    yield return StartCoroutine(MyTween._iPosition(AllyUnits[action["position"].AsInt].gameObject, EnemyUnits[action["aAction"][0]["position"].AsInt].Front.position, true, 3));
		            break;
                case GlobalEnum.AttackPosition.Mid:
                    Utils.Hide(AllyUnits[action["position"].AsInt].Shadow.gameObject);
                    AllyOriginalPosition[action["position"].AsInt] = AllyUnits[action["position"].AsInt].transform.position;
                    AllyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                    AllyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                    // A mid attacker moves only to world x of 0, at the height of the target's
                    // Front, so it stops partway instead of reaching the target.
                    yield return StartCoroutine(MyTween._iPosition(AllyUnits[action["position"].AsInt].gameObject 
                                                                   , new Vector3(0, EnemyUnits[action["aAction"][0]["position"].AsInt].Front.position.y, 0)
                                                                   , true, 3));
                    break;
                // Ranged attackers stay in place; their reach comes from the particle path further
                // down.
                case GlobalEnum.AttackPosition.Range:
                    break;
                default:
                    break;
            }

            if(!Utils.empty(inputPlayerData["army"][action["position"].AsInt]["atk_swing_clip"].AsString)){
                // atk_swing_clip may list several comma-separated names; each is trimmed and
                // loaded from Resources under "Sound_effect/", and all clips that load are played
                // at once, while missing ones are only logged.
                string[] sSwingClips = inputPlayerData["army"][action["position"].AsInt]["atk_swing_clip"].AsString.Split(','); 
                foreach(var sSwingClip in sSwingClips){
                    AudioClip SwingClip = Resources.Load<AudioClip>("Sound_effect/" + sSwingClip.Trim());
                    if(SwingClip == null){
                        Debug.LogError("Cannot find atk_swing_clip of " +  inputPlayerData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sSwingClip.Trim());
                    }else{
                        SoundManager.SFX.Play(SwingClip);
                    }
                }
            }

            // Hit clips are only collected here; they are passed to the target's "hit" animation
            // when damage lands, possibly much later for projectiles.
            List<AudioClip> HitClips = new List<AudioClip>();
            if(!Utils.empty(inputPlayerData["army"][action["position"].AsInt]["atk_hit_clip"].AsString)){
                string[] sHitClips = inputPlayerData["army"][action["position"].AsInt]["atk_hit_clip"].AsString.Split(','); 
                foreach(var sHitClip in sHitClips){
                    AudioClip HitClip = Resources.Load<AudioClip>("Sound_effect/" + sHitClip.Trim());
                    if(HitClip == null){
                        Debug.LogError("Cannot find atk_hit_clip of " +  inputPlayerData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sHitClip.Trim());
                    }else{
                        HitClips.Add(HitClip);
                    }
                }
            }
            AllyUnits[action["position"].AsInt].spriteHelper.setAction("attack");
            AllyUnits[action["position"].AsInt].TargetHide();
            // A 0.28 s wind-up lets the attack animation start before the first hit.
            yield return new WaitForSeconds(0.28f);
            int hit = 0;
            // The hit count comes from aAction[0]; a count of zero or a missing count runs no
            // hits, so no damage is shown and logRun is not scheduled for this attack.
            while (hit < action["aAction"][0]["hit"].AsInt) {
                JSONNode _action = action["aAction"][0];
                // _hit copies the loop counter because the delayed lambdas capture variables;
                // without the copy every callback would see the final value of hit.
                int _hit = hit;
                if(hit > 0){
                    // Hits after the first are 0.2 s apart, so three hits start at 0.28, 0.48 and
                    // 0.68 s after the attack animation begins.
                    yield return new WaitForSeconds(0.2f);
                }
                GameObject Particle = null;
                string particleName = inputPlayerData["army"][action["position"].AsInt]["ParticleName"].AsString;
                // Particles listed in P1P2Particle have a version for each side, chosen by the
                // "_p1" suffix; all later set lookups use the suffixed name.
                if(P1P2Particle.Contains(particleName)){
                    particleName += "_p1";
                }
                // With quality "off" Particle stays null; "high" uses the prefab held on the
                // attacker's sprite helper; any other quality loads the prefab from Resources by
                // name.
                if(particleQuality != "off") {
                    if(particleQuality == "high"){
                        Particle = AllyUnits[action["position"].AsInt].spriteHelper.AttackParticle;
                    }else{
                        Particle = Resources.Load<GameObject>(getParticlePath(particleName));
                    }
                }
                if(ProjectTileParticles.Contains(particleName)){
                    if(!EnemyOriginalPosition.ContainsKey(action["position"].AsInt)){
                        EnemyOriginalPosition[action["position"].AsInt] = EnemyUnits[action["position"].AsInt].transform.localPosition;
                    }
                    if(Particle){
                        // The projectile starts slightly left of and above the ally attacker (x
                        // -0.2, y +0.15); the enemy side uses +0.2 on x.
                        Particle.transform.position = AllyUnits[action["position"].AsInt].transform.position + new Vector3(-0.2f, 0.15f, 0);
                    }
                    // The callback receives a GameObject and hands it to ProjectTileParticleMove;
                    // damage, HP change and the log step for projectile hits all happen in the
                    // impact methods.
                    AllyUnits[action["position"].AsInt].ParticleSet(Particle, new Vector2(-50, 0), 
                                                                    (GameObject ParticleObject)=>{
                                                                        ProjectTileParticleMove(Particle, ParticleObject, action, _hit, "p1", EnemyOriginalPosition[action["position"].AsInt], HitClips.ToArray());
                                                                    });
                }else{
                    if(hit == 0){
                        // Only the first hit schedules logRun, 0.2 s after the particle's own
                        // delay.
                        Utils.DoNextSecs(0.2f + delay(particleName), ()=>{
                            logRun(currentLogIndex+=1);
                        });}
                    // The hit animation, damage numbers, shake and sound appear only when both
                    // advantageType and criticalType are set, after the particle's delay, so they
                    // line up with the effect.
                    if(!Utils.empty(_action["advantageType"].AsString) && !Utils.empty(_action["criticalType"].AsString)){
                        Utils.DoNextSecs(delay(particleName), ()=>{
                            EnemyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                            EnemyUnits[_action["position"].AsInt].DamageSet(
                                _action["damage"].AsInt,
                                _action["advantageType"].AsString,
                                _action["criticalType"].AsString, _hit,
                                _action["position"].AsInt == BossIndex && wave["current"].AsInt == wave["max"].AsInt);
                            if(_action["criticalType"].AsString == "critical"){
                                Shake("p1", "critical"); 
                                SoundManager.SFX.Play(DamageCriticalClip);
                            }else{
                                Shake("p1", "attack");       
                                SoundManager.SFX.Play(DamageClip);
                            }
                        });
                    }
                    // The HP change is applied at once and whatever the advantage and critical
                    // fields hold, so HP can drop before the damage number appears.
                    UpdateEnemyHP(_action["position"].AsInt, -1 * _action["damage"].AsFloat);
                    // Particles in SingleTimeParticle appear only on the first hit; all others
                    // repeat on every hit.
                    if( !SingleTimeParticle.Contains(particleName) || hit == 0){
                        Vector2 offset = Vector2.zero;
                        // TryGetValue resets offset to zero when the particle has no entry, so
                        // unlisted particles sit at the unit's origin.
                        ParticleOffset.TryGetValue(particleName, out offset);
                        // Self particles play on the attacker, ground particles at the target's
                        // feet, and the rest on the target.
                        if(SelfParticle.Contains(particleName)){
                            AllyUnits[action["position"].AsInt].ParticleSet(Particle, offset);
                        }else if(GroundParticle.Contains(particleName)){
                            // Ground particles are lowered by the target's height; for a Height of
                            // 100 the offset is (0, 20 - 100) = (0, -80).
                            EnemyUnits[_action["position"].AsInt].ParticleSet(Particle, new Vector2(0, 20 - EnemyUnits[_action["position"].AsInt].Height) );
                        }else{
                            EnemyUnits[_action["position"].AsInt].ParticleSet(Particle, offset);
                        }
                    }
                    if(!EnemyOriginalPosition.ContainsKey(_action["position"].AsInt)){
                        EnemyOriginalPosition[_action["position"].AsInt] = EnemyUnits[_action["position"].AsInt].transform.localPosition;
                    }
                }
                hit++;
            }
        }else if(action["player"].AsString == "p2"){
            // "p2" mirrors the p1 branch: the attacker comes from enemyData and EnemyUnits and
            // hits AllyUnits.
            CurrentAttackPosition = GlobalEnum.AttackPositionExtensions.Parse(enemyData["army"][action["position"].AsInt]["atk_position"].AsString);
            switch (CurrentAttackPosition)
            {
                case GlobalEnum.AttackPosition.Melee:
                    Utils.Hide(EnemyUnits[action["position"].AsInt].Shadow.gameObject);
                    EnemyOriginalPosition[action["position"].AsInt] = EnemyUnits[action["position"].AsInt].transform.position;
                    EnemyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                    EnemyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                    yield return StartCoroutine(MyTween._iPosition(EnemyUnits[action["position"].AsInt].gameObject, 
                                                       AllyUnits[action["aAction"][0]["position"].AsInt].Front.position, true, 3));
                    break;
                case GlobalEnum.AttackPosition.Mid:
                    Utils.Hide(EnemyUnits[action["position"].AsInt].Shadow.gameObject);
                    EnemyOriginalPosition[action["position"].AsInt] = EnemyUnits[action["position"].AsInt].transform.position;
                    EnemyUnits[action["position"].AsInt].spriteHelper.GetComponent<UI2DSprite>().depth = 13;
                    EnemyUnits[action["position"].AsInt].spriteHelper.setAction("dash");
                    yield return StartCoroutine(MyTween._iPosition(EnemyUnits[action["position"].AsInt].gameObject
                                                                   , new Vector3(0, AllyUnits[action["aAction"][0]["position"].AsInt].Front.position.y, 0)
                                                                   , true, 3));
                    break;
                case GlobalEnum.AttackPosition.Range:
                    break;
                default:
                    break;
            }

            if(!Utils.empty(enemyData["army"][action["position"].AsInt]["atk_swing_clip"].AsString)){
                string[] sSwingClips = enemyData["army"][action["position"].AsInt]["atk_swing_clip"].AsString.Split(','); 
                foreach(var sSwingClip in sSwingClips){
                    AudioClip SwingClip = Resources.Load<AudioClip>("Sound_effect/" + sSwingClip.Trim());
                    if(SwingClip == null){
                        Debug.LogError("Cannot find atk_swing_clip of " +  enemyData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sSwingClip.Trim());
                    }else{
                        SoundManager.SFX.Play(SwingClip);
                    }
                }
            }

            List<AudioClip> HitClips = new List<AudioClip>();
            if(!Utils.empty(enemyData["army"][action["position"].AsInt]["atk_hit_clip"].AsString)){
                string[] sHitClips = enemyData["army"][action["position"].AsInt]["atk_hit_clip"].AsString.Split(','); 
                foreach(var sHitClip in sHitClips){
                    AudioClip HitClip = Resources.Load<AudioClip>("Sound_effect/" + sHitClip.Trim());
                    if(HitClip == null){
                        Debug.LogError("Cannot find atk_hit_clip of " +  enemyData["army"][action["position"].AsInt]["name"].AsString + " clip: " + sHitClip.Trim());
                    }else{
                        HitClips.Add(HitClip);
                    }
                }
            }
            EnemyUnits[action["position"].AsInt].spriteHelper.setAction("attack");
            // The enemy attacker is deselected, where the ally attacker above calls TargetHide
            // instead.
            EnemyUnits[action["position"].AsInt].Select(false);
            yield return new WaitForSeconds(0.28f);
            int hit = 0;
            while (hit < action["aAction"][0]["hit"].AsInt) {
                JSONNode _action = action["aAction"][0];
                int _hit = hit;
                if(hit > 0){
                    yield return new WaitForSeconds(0.2f);
                }
                GameObject Particle = null;
                string particleName = enemyData["army"][action["position"].AsInt]["ParticleName"].AsString;
                if( P1P2Particle.Contains(particleName) ){
                    particleName += "_p2";
                }
                if(particleQuality != "off") {
                    if(particleQuality == "high"){
                        Particle = EnemyUnits[action["position"].AsInt].spriteHelper.AttackParticle;
                    }else{
                        Particle = Resources.Load<GameObject>(getParticlePath( particleName ));
                    }
                }
                if(ProjectTileParticles.Contains(particleName)){
                    if(!AllyOriginalPosition.ContainsKey(action["position"].AsInt)){
                        AllyOriginalPosition[action["position"].AsInt] = AllyUnits[action["position"].AsInt].transform.localPosition;
                    }
                    if(Particle){
                        // Enemy projectiles start to the right of the attacker (+0.2 x), the
                        // mirror of the ally offset.
                        Particle.transform.position = EnemyUnits[action["position"].AsInt].transform.position + new Vector3(0.2f, 0.15f, 0);
                    }
                    EnemyUnits[action["position"].AsInt].ParticleSet(Particle, new Vector2(-50, 0), 
                                                          (GameObject ParticleObject)=>{
                                                              ProjectTileParticleMove(Particle, ParticleObject, action, _hit, "p2", 
                                                                                      AllyOriginalPosition[action["position"].AsInt], HitClips.ToArray());
                                                          });
                }else{
                    if(hit == 0){
                        Utils.DoNextSecs(0.2f + delay(particleName), ()=>{
                            logRun(currentLogIndex+=1);
                        });}
                    if(!Utils.empty(_action["advantageType"].AsString) && !Utils.empty(_action["criticalType"].AsString)){
                        Utils.DoNextSecs(delay(particleName), ()=>{
                            AllyUnits[_action["position"].AsInt].DamageSet(
                                _action["damage"].AsInt,
                                _action["advantageType"].AsString,
                                _action["criticalType"].AsString, _hit);
                            // Guarding is read from the defending ally's own chosen action in
                            // inputPlayerData["action"]; a "defend" choice gives the guard shake
                            // and sound, and the hit animation without hit clips.
                            if(inputPlayerData["action"][_action["position"].AsInt]["action"].AsString == "defend"){
                                Shake("p2", "guard");
                                SoundManager.SFX.Play(DamageGuardClip);
                                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit");
                            }else if(_action["criticalType"].AsString == "critical"){
                                Shake("p2", "critical");
                                SoundManager.SFX.Play(DamageCriticalClip);
                                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                            }else{
                                Shake("p2", "attack");
                                SoundManager.SFX.Play(DamageClip);
                                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips.ToArray());
                            }    
                        });
                    }
                    // Ally HP goes through UpdateUnitBattlingResources under the "hp" key rather
                    // than UpdateEnemyHP, again applied before the delayed visuals.
                    UpdateUnitBattlingResources(_action["position"].AsInt,"hp",-1 * _action["damage"].AsFloat);
                    if( !SingleTimeParticle.Contains(particleName) || hit == 0){
                        Vector2 offset = Vector2.zero;
                        ParticleOffset.TryGetValue(particleName, out offset);
                        if(SelfParticle.Contains(particleName)){
                            EnemyUnits[action["position"].AsInt].ParticleSet(Particle, offset);
                        }else if(GroundParticle.Contains(particleName)){
                            AllyUnits[_action["position"].AsInt].ParticleSet(Particle, new Vector2(0, 20 - AllyUnits[_action["position"].AsInt].Height) );
                        }else{
                            AllyUnits[_action["position"].AsInt].ParticleSet(Particle, offset);
                        }
                    }
                    if(!AllyOriginalPosition.ContainsKey(_action["position"].AsInt)){
                        AllyOriginalPosition[_action["position"].AsInt] = AllyUnits[_action["position"].AsInt].transform.localPosition;
                    }
                }
                hit++;
            }
        }else {
            // Any other player value is reported to the server and the coroutine ends without
            // scheduling logRun.
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString());
        }
    }

    /// <summary>
    /// Routes a launched projectile by side; an unknown side is only logged, so its impact, damage
    /// and log step never happen.
    /// </summary>
    void ProjectTileParticleMove(GameObject Particle, GameObject ParticleObject, JSONNode action, int hit, string side, Vector3 originalPosition, AudioClip[] HitClips){
        switch (side){
            case "p1":
                ProjectTileParticleMoveP1(Particle, ParticleObject, action, hit, originalPosition, HitClips);
                break;
            case "p2":
                ProjectTileParticleMoveP2(Particle, ParticleObject, action, hit, originalPosition, HitClips);
                break;
            default:
                Debug.LogError("Cannot find side: " + side);
                break;
        }
    }
    /// <summary>
    /// Reparents the projectile under the enemy target and tweens it to (0, Height/2 + 20) in the
    /// target's local space at 1000 units per second; from (300, 40) to (0, 60) the distance is
    /// about 300.7, so the flight lasts about 0.30 s.
    /// </summary>
    void ProjectTileParticleMoveP1(GameObject Particle, GameObject ParticleObject, JSONNode action, int hit, Vector3 originalPosition, AudioClip[] HitClips){
        float timeToMove = 0;
        if(Particle && ParticleObject){
            JSONNode _action = action["aAction"][0];
            ParticleObject.transform.parent = EnemyUnits[_action["position"].AsInt].transform;
            Vector2 currPosition = ParticleObject.transform.localPosition;
            Vector2 newPosition = new Vector2(0, EnemyUnits[_action["position"].AsInt].Height / 2 + 20);
            float distance = Mathf.Sqrt(Mathf.Pow(currPosition.x - newPosition.x, 2) + Mathf.Pow(currPosition.y - newPosition.y, 2));
            timeToMove = distance / 1000;
            TweenPosition.Begin(ParticleObject, timeToMove, newPosition);
        }
        // If either object is missing, timeToMove stays 0 and the impact is scheduled with no
        // flight, so damage is still applied.
        Utils.DoNextSecs(timeToMove, ()=>{
            ProjectTileImpactP1(Particle, ParticleObject, action, hit, originalPosition, HitClips);
        });
    }

    /// <summary>
    /// The first hit's impact moves the log on, as the non-projectile path does on its first hit.
    /// </summary>
    void ProjectTileImpactP1(GameObject Particle, GameObject ParticleObject, JSONNode action, int hit, Vector3 originalPosition, AudioClip[] HitClips){
        if(hit == 0){
            Utils.DoNextSecs(0.2f, ()=>{
                logRun(currentLogIndex+=1);
            });}
        // The flying projectile is destroyed before the impact effect is placed.
        GameObject.DestroyImmediate(ParticleObject);
        JSONNode _action = action["aAction"][0];
        GameObject ImpactParticle = null;
        if (particleQuality != "off") {
            // The impact prefab path is the projectile's path with "Impact" appended; when none
            // loads, only the damage display and HP change run.
            ImpactParticle = Resources.Load<GameObject>(getParticlePath(Particle.name) + "Impact");
        }
        if (ImpactParticle != null) {
            // The impact effect sits at half the target's height below the 20-unit base; for a
            // Height of 100 the offset is (0, -30).
            EnemyUnits[_action["position"].AsInt].ParticleSet(ImpactParticle, new Vector2(0, 20 - EnemyUnits[_action["position"].AsInt].Height / 2) );
        }
        
        if(!Utils.empty(_action["advantageType"].AsString) && !Utils.empty(_action["criticalType"].AsString)){
            EnemyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips);
            EnemyUnits[_action["position"].AsInt].DamageSet(
                _action["damage"].AsInt,
                _action["advantageType"].AsString,
                _action["criticalType"].AsString, hit,
                _action["position"].AsInt == BossIndex && wave["current"].AsInt == wave["max"].AsInt);
            if(_action["criticalType"].AsString == "critical"){
                Shake("p1", "critical"); 
                SoundManager.SFX.Play(DamageCriticalClip);
            }else{
                Shake("p1", "attack");       
                SoundManager.SFX.Play(DamageClip);
            }
        }
        UpdateEnemyHP(_action["position"].AsInt, -1 * _action["damage"].AsFloat);
        // Recycles the particle on the attacker once its projectile has landed.
        AllyUnits[action["position"].AsInt].RecycleParticle();
    }

    /// <summary>
    /// Mirrors ProjectTileParticleMoveP1 for enemy projectiles: the projectile is reparented under
    /// the ally target and uses the same 1000-units-per-second timing.
    /// </summary>
    void ProjectTileParticleMoveP2(GameObject Particle, GameObject ParticleObject, JSONNode action, int hit, Vector3 originalPosition, AudioClip[] HitClips){
        float timeToMove = 0;
        if(Particle && ParticleObject){
            JSONNode _action = action["aAction"][0];
            ParticleObject.transform.parent = AllyUnits[_action["position"].AsInt].transform;
            Vector2 currPosition = ParticleObject.transform.localPosition;
            Vector2 newPosition = new Vector2(0, AllyUnits[_action["position"].AsInt].Height / 2 + 20);
            float distance = Mathf.Sqrt(Mathf.Pow(currPosition.x - newPosition.x, 2) + Mathf.Pow(currPosition.y - newPosition.y, 2));
            timeToMove = distance / 1000;
            TweenPosition.Begin(ParticleObject, timeToMove, newPosition);
        }
        Utils.DoNextSecs(timeToMove, ()=>{
            ProjectTileImpactP2(Particle, ParticleObject, action, hit, originalPosition, HitClips);
        });
    }
    /// <summary>
    /// Ally-side impact: on the first hit it schedules logRun, then destroys the projectile, places
    /// the impact effect, shows damage (with the guard case when the ally chose "defend"), lowers
    /// ally HP, and recycles the enemy attacker's particle.
    /// </summary>
    void ProjectTileImpactP2(GameObject Particle, GameObject ParticleObject, JSONNode action, int hit, Vector3 originalPosition, AudioClip[] HitClips){
        if(hit == 0){
            Utils.DoNextSecs(0.2f, ()=>{
                logRun(currentLogIndex+=1);
            });}
        GameObject.DestroyImmediate(ParticleObject);
        JSONNode _action = action["aAction"][0];
        GameObject ImpactParticle = null;
        if (particleQuality != "off") {
            ImpactParticle = Resources.Load<GameObject>(getParticlePath(Particle.name) + "Impact");
        }
        if (ImpactParticle) {
            AllyUnits[_action["position"].AsInt].ParticleSet(ImpactParticle, new Vector2(0, 20 - AllyUnits[_action["position"].AsInt].Height / 2 ));
        }
        
        if(!Utils.empty(_action["advantageType"].AsString) && !Utils.empty(_action["criticalType"].AsString)){
            AllyUnits[_action["position"].AsInt].DamageSet(
                _action["damage"].AsInt,
                _action["advantageType"].AsString,
                _action["criticalType"].AsString, hit);
            if(inputPlayerData["action"][_action["position"].AsInt]["action"].AsString == "defend"){
                Shake("p2", "guard");
                SoundManager.SFX.Play(DamageGuardClip);
                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit");
            }else if(_action["criticalType"].AsString == "critical"){
                Shake("p2", "critical");
                SoundManager.SFX.Play(DamageCriticalClip);
                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips);
            }else{
                Shake("p2", "attack");
                SoundManager.SFX.Play(DamageClip);
                AllyUnits[_action["position"].AsInt].spriteHelper.setAction("hit", HitClips);
            }  
        }
        UpdateUnitBattlingResources(_action["position"].AsInt,"hp",-1 * _action["damage"].AsFloat);
        EnemyUnits[action["position"].AsInt].RecycleParticle();
    }
    #endregion
}
