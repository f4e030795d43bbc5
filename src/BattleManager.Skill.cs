/*
 * Replays one "skill" entry of the battle log as a coroutine. It waits on any cutscene still
 * running, shows a max-chain banner when the chain is complete, and then plays the cutscene and
 * particles for the acting player or enemy unit. After that it absorbs the regenerate and
 * drain_regenerate entries that directly follow, applying their heals and resource updates. State
 * carried between calls includes lastUnitSkill, lastPlayCutscene, the per-position cutscene
 * counters, SkillRanCount and currentLogIndex. A "pre_skill" entry just before this one decides
 * whether the cutscene plays and which effect key is used.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SimpleJSON;

using SkillEffectAction = System.Collections.Generic.KeyValuePair<SimpleJSON.JSONClass, SimpleJSON.JSONArray>;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Expects an action with "player" ("p1" or "p2"), "position" and usually an "aAction" array
    /// whose first element carries the chain fields.
    /// </summary>
    IEnumerator skill(JSONNode action)
    {
        // Only applies when an earlier skill has already recorded its unit key.
        if (!String.IsNullOrEmpty(lastUnitSkill))
        {
            // Keys look like "p2-3". A different unit waits until the current cutscene stops
            // showing. The same unit only waits for the cutscene to become ready, and only if its
            // last skill played one.
            if (lastUnitSkill != action["player"].AsString + "-" + action["position"].AsInt.ToString())
            {
                // 他のユニットだったら、既存の処理が終わるまで待つ
                while (CutScene.instance.isShowing) yield return null;
            } else
            {
                // カットシーン始またかチェック
                // 始まらないと1Pの必殺が動かない対策
                if (lastPlayCutscene)
                {
                    while (!CutScene.instance.isReady) yield return null;
                }
            }
        }
        // Recorded before any yield below, so the next skill call compares itself against this
        // unit.
        lastUnitSkill = action["player"].AsString + "-" + action["position"].AsInt.ToString();

        // Stays 0 when there is neither a pre_skill entry nor a counter for this position.
        int effectKey = 0; // chain用

        // 初めてのスキルのエフェクトでない場合 
        bool isFirstEffectOfSkill = true;

        // The currentLogIndex > 0 guard keeps the first log entry from reading log[-1].
        bool havePreSkill = currentLogIndex > 0 && log[currentLogIndex - 1]["type"].AsString == "pre_skill" ? true : false;

        if (action["player"].AsString == "p1")
        {
            // An existing counter for this position means a cutscene was already counted for it,
            // so this entry is handled as a follow-up effect and skips the first-effect visuals.
            if (PlayerCutScenePlayList.ContainsKey(action["position"].AsInt)) isFirstEffectOfSkill = false;
        } else
        {
            // preskill でない場合のみ解除する
            if (!havePreSkill)
            {
                // Without a pre_skill entry, the enemy's charge state is released here.
                EnemyUnits[action["position"].AsInt].Uncharge();
            }
            if (EnemyCutScenePlayList.ContainsKey(action["position"].AsInt)) isFirstEffectOfSkill = false;
        }

        // チェインが最終だったらエフェクトを出す
        if (action["aAction"].AsArray != null && action["aAction"][0]["isFullChain"].AsBool && action["aAction"][0]["chainCount"].AsInt == 0 && isFirstEffectOfSkill)
        {
            // The banner appears only for a full chain whose chainCount is 0, and only on the
            // first effect of the skill.
            GameObject g_maxChain;
            // The banner is taken from the pool under UnitContainer, rewound, shown for 0.75
            // seconds and then returned to the pool.
            g_maxChain = MyObjectPool.instance.Spawn(MaxChain, UnitContainer.transform, new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
            g_maxChain.GetComponent<UI2DSpriteAnimation>().ResetToBeginning();
            yield return new WaitForSeconds(0.75f);
            MyObjectPool.instance.Recycle(g_maxChain);
        }

        // Defaults to true; only the pre_skill entry's "active.cutscene" flag can turn it off.
        bool playCutscene = true;
        if (action["player"].AsString == "p1")
        {
            // The player's charge-ready state is cleared for every skill entry, first or
            // follow-up.
            DragableUnits[action["position"].AsInt].UnsetChargeReadyToUseSkill();
            if (isFirstEffectOfSkill)
            {
                AllyUnits[action["position"].AsInt].TargetHide();
                // The charge particle is destroyed and the field set to null, so later checks see
                // that no particle is left.
                if (AllyUnits[action["position"].AsInt].ChargeParticleObject != null)
                {
                    AllyUnits[action["position"].AsInt].spriteHelper.setAction("idle");
                    Destroy(AllyUnits[action["position"].AsInt].ChargeParticleObject);
                    AllyUnits[action["position"].AsInt].ChargeParticleObject = null;
                }

                // With a pre_skill entry, that entry decides the cutscene; otherwise the drag
                // unit's state and progress bar are reset here instead.
                if (havePreSkill)
                {
                    // notifyからアクションを取得
                    playCutscene = log[currentLogIndex - 1]["aAction"]["active"]["cutscene"].AsBool;
                }
                else
                {
                    // preskillが見つからないことがあるのでここで一応チャージ状態を開放しておく
                    DragableUnits[action["position"].AsInt].ResetState();
                    // Empties the skill progress bar so it reads as uncharged after the skill.
                    DragableUnits[action["position"].AsInt].SkillProgressBar.value = 0f;
                }

                if (playCutscene)
                {
                    // パーティクル追加              

                    DestroyAllParticle();

                    // パーティクルを取得
                    string particleName = playerData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
                    // Particles not already in P1P2Particle are loaded on demand before the effect
                    // runs.
                    if (!P1P2Particle.Contains(particleName))
                    {
                        loadPreloadedParticle(particleName);
                    }

                    // Makes sure the position has a counter starting at 0, so the first cutscene
                    // for it brings the counter to 1.
                    Utils.AddIfNotExist(PlayerCutScenePlayList, action["position"].AsInt, 0);
                    PlayerCutScenePlayList[action["position"].AsInt]++;

                    // カットシーン表示
                    CutScene.instance.Show(AllyUnits[action["position"].AsInt].spriteHelper.Textures["skill_1"], AllyUnits[action["position"].AsInt].spriteHelper.Textures["skill_2"], action["aAction"][0]["chainCount"].AsInt + 1, action["aAction"][0]["chainBonus"].AsInt);
                    // Fades the normal background to black over 0.1 seconds behind the cutscene.
                    TweenColor.Begin(BackgroundNormal.gameObject, 0.1f, Color.black);
                    // スキルがカットインで使われた数をカウントする


                    SkillRanCount[action["player"].AsString]++;

                    // カットシーン出さない場合はチャージのアイドルを入れた後にデフォルトモーションに戻る
                    if (!havePreSkill)
                    {
                        // Both the current and the default sprite action are set to idle, so the
                        // unit goes back to idle after its charge pose.
                        AllyUnits[action["position"].AsInt].spriteHelper.setAction("idle");
                        AllyUnits[action["position"].AsInt].spriteHelper.DefaultUnitAction = "idle";
                    }

                }

            }
            else
            {
                // A follow-up effect only raises the counter; without a pre_skill entry this value
                // becomes the effect key below.
                PlayerCutScenePlayList[action["position"].AsInt]++;
            }

            // Read by the next skill call to decide whether it must wait for CutScene.isReady.
            lastPlayCutscene = playCutscene;

            // エフェクトの最後に配置してあるChainEffectのエフェクトキーを取得
            // ChainEffectは、同キーで複数のプレハブが登録されることがあるので
            // エフェクトキー -1 で取得する
            if (havePreSkill)
            {
                // For example, an effect_key of 3 gives an effectKey of 2.
                effectKey = log[currentLogIndex - 1]["aAction"]["effect_key"].AsInt - 1;
            }
            else if (PlayerCutScenePlayList.ContainsKey(action["position"].AsInt))
            {
                // For example, a third entry for this position leaves the counter at 3, giving an
                // effectKey of 2.
                effectKey = PlayerCutScenePlayList[action["position"].AsInt] - 1;
            }
            // The player's particle coroutine is not awaited, so the regenerate scan below runs
            // alongside it.
            StartCoroutine(skillParticle(action, effectKey, isFirstEffectOfSkill, playCutscene));
        }
        else if (action["player"].AsString == "p2")
        {
            // The enemy branch follows the player branch, but it keeps no charge-particle handling
            // and does not reset a drag unit.
            if (isFirstEffectOfSkill)
            {
                if (havePreSkill)
                {
                    // notifyからアクションを取得
                    playCutscene = log[currentLogIndex - 1]["aAction"]["active"]["cutscene"].AsBool;
                }

                if (playCutscene)
                {
                    // パーティクル追加
                    DestroyAllParticle();
                    // パーティクルを取得
                    string particleName = enemyData["army"][action["position"].AsInt]["SkillParticleName"].AsString;
                    if (!P1P2Particle.Contains(particleName))
                    {
                        loadPreloadedParticle(particleName);
                    }

                    Utils.AddIfNotExist(EnemyCutScenePlayList, action["position"].AsInt, 0);
                    EnemyCutScenePlayList[action["position"].AsInt]++;

                    // カットシーン表示
                    int chainCount = 0;
                    int chainBonus = 0;
                    // When aAction has no first element, chainCount and chainBonus stay 0, so Show
                    // receives a chain count of 1.
                    if (action["aAction"][0] != null)
                    {
                        chainCount = action["aAction"][0]["chainCount"].AsInt;
                        chainBonus = action["aAction"][0]["chainBonus"].AsInt;
                    }

                    // Same call as for the player except for the trailing true argument.
                    CutScene.instance.Show(EnemyUnits[action["position"].AsInt].spriteHelper.Textures["skill_1"], EnemyUnits[action["position"].AsInt].spriteHelper.Textures["skill_2"], chainCount + 1, chainBonus, true);

                    TweenColor.Begin(BackgroundNormal.gameObject, 0.1f, Color.black);
                    SkillRanCount[action["player"].AsString]++;

                    // カットシーン出さない場合はチャージのアイドルを入れた後にデフォルトモーションに戻る
                    if (!havePreSkill)
                    {
                        EnemyUnits[action["position"].AsInt].spriteHelper.setAction("idle");
                        EnemyUnits[action["position"].AsInt].spriteHelper.DefaultUnitAction = "idle";
                    }

                }

            }
            else
            {
                EnemyCutScenePlayList[action["position"].AsInt]++;
            }

            // エフェクトの最後に配置してあるChainEffectのエフェクトキーを取得
            // ChainEffectは、同キーで複数のプレハブが登録されることがあるので
            // エフェクトキー -1 で取得する
            if (havePreSkill)
            {
                effectKey = log[currentLogIndex - 1]["aAction"]["effect_key"].AsInt - 1;
            }
            else if (EnemyCutScenePlayList.ContainsKey(action["position"].AsInt))
            {
                effectKey = EnemyCutScenePlayList[action["position"].AsInt] - 1;
            }

            // Records the cutscene choice for the next skill call, as in the player branch.
            lastPlayCutscene = playCutscene;

            // With a cutscene, the enemy particles run concurrently, as the player's do.
            if (playCutscene)
            {
                StartCoroutine(skillParticle(action, effectKey, isFirstEffectOfSkill, playCutscene));
            }
            else
            {
                // Without a cutscene, the enemy skill waits for its particle coroutine to finish
                // before the regenerate scan starts.
                yield return StartCoroutine(skillParticle(action, effectKey, isFirstEffectOfSkill, playCutscene));
            }
        }
        else
        {
            // An unknown player is reported to the server, but execution still goes on to the scan
            // and the index advance.
            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString(), null, null, String.Empty, null, String.Empty);
        }

        // Scans the entries directly after this skill and consumes consecutive regenerate entries.
        bool stop = false;
        bool isFirstRegenerate = true;
        for (int i = currentLogIndex + 1; i < log.Count; i++)
        {
            if (stop) break;

            // A null or non-object entry ends the scan.
            if (log[i] == null) break;
            if (log[i].AsObject == null) break;

            switch (log[i]["type"].AsString)
            {
                // A statusAdd entry ends the scan without being consumed.
                case "statusAdd":
                // statusAdd が来たら終わり
                    stop = true;
                break;
                case "regenerate":
                case "drain_regenerate":
                // 回復が来たら回復させて次
                    currentLogIndex++;
                    action = log[i];

                    if(action["aAction"].AsArray != null)
                    {
                        if (action["player"].AsString == "p1")
                        {
                            foreach (JSONNode _action in action["aAction"].AsArray)
                            {
                                // HPまたはATK回復だったらカットシーン流す
                                if (log[i]["type"].AsString != "regenerate" || _action["stat"].AsString != "mp")
                                {
                                    if (_action["count"].AsInt != 0)
                                    {
                                        // isFirstRegenerate is shared across the whole scan, so
                                        // the 2.0-second pause happens at most once before the
                                        // first nonzero heal.
                                        if (isFirstRegenerate)
                                        {
                                            isFirstRegenerate = false;
                                            yield return new WaitForSeconds(2.0f);
                                        }
                                        AllyUnits[_action["position"].AsInt].HealSet(_action["count"].AsInt, _action["stat"].AsString);
                                    }

                                }
                            // Player resources are updated for every element, including mp and
                            // zero counts.
                            UpdateUnitBattlingResources(_action["position"].AsInt, _action["stat"].AsString, _action["count"].AsFloat);
                            }
                        }
                        else if (action["player"].AsString == "p2")
                        {
                            if(action["aAction"].AsArray != null)
                            {
                                foreach (JSONNode _action in action["aAction"].AsArray)
                                {
                                    // HPまたはATK回復だったらカットシーン流す
                                    if (log[i]["type"].AsString != "regenerate" || _action["stat"].AsString != "mp")
                                    {
                                        if (_action["count"].AsInt != 0)
                                        {
                                            if (isFirstRegenerate)
                                            {
                                                isFirstRegenerate = false;
                                                yield return new WaitForSeconds(2.0f);
                                            }
                                            EnemyUnits[_action["position"].AsInt].HealSet(_action["count"].AsInt, _action["stat"].AsString);
                                        }
                                    }

                                    // For the enemy, only hp changes are passed on, through
                                    // UpdateEnemyHP.
                                    if (_action["stat"].AsString == "hp")
                                    {
                                        UpdateEnemyHP(_action["position"].AsInt, _action["count"].AsFloat);
                                    }

                                }
                            }
                            
                        }
                        else
                        {
                            Utils.SendErrorToServer("Cannot find player: " + action["player"].AsString + ",  action: " + action.ToString(), null, null, String.Empty, null, String.Empty);
                        }

                        // 回復エフェクトが走っていたら止まる
                        if(isFirstRegenerate)
                        {
                            isFirstRegenerate = false;
                            yield return new WaitForSeconds(2.5f);
                        }
                    }

                break;
                // Any other entry type ends the scan and is left for logRun.
                default:
                    stop = true;
                break;
            }

        }

        // Moves past the skill entry, which sits behind any consumed regenerate entries, and hands
        // the next index to logRun.
        currentLogIndex++;
        logRun(currentLogIndex);
    }
}
