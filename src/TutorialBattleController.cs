/*
 * Plays the scripted animation for a tutorial battle between a player side "p1" and an enemy side
 * "p2": dashing attacks, hit and guard flashes, damage and heal numbers, screen shake, deaths, and
 * money and stardust drops that fly into reward counters. Callers drive it mainly through attack,
 * animate and healSet. attack chains move, animate, damageSet, shake, guard and die, and each of
 * these starts as its own coroutine on this component, so the effects overlap rather than run one
 * after another. Most steps advance one frame at a time by waiting 1/24 s. The shake routines
 * share the cached container origin and a single shake handle, and the drop routines share the
 * running money and stardust totals shown in the labels.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialBattleController : MonoBehaviour {
	public GameObject Container;
	public Transform UnitContainer;

	public GameObject DieDust;

	public AudioClip DamageClip;
	public AudioClip GuardClip;
	public AudioClip DeathClip;

	public GameObject MoneyIcon;
	public GameObject StarDustIcon;
	public UI2DSprite MoneyRewardIcon;
	public UI2DSprite StardustRewardIcon;
	public UILabel MoneyLabel;
	public UILabel StarDustLabel;
	public AudioClip DropClip;
	public AudioClip PickUpClip;

	/// <summary>
	/// Resting local position of UnitContainer, captured on the first shake. Every shake frame is
	/// written relative to it, so offsets never pile up across shakes. Vector3.zero is treated as
	/// not yet captured.
	/// </summary>
	private Vector3 originalUnitContainerPosition = Vector3.zero;
	/// <summary>
	/// Handle to the running shake. Each shake routine clears it when it finishes, and shake stops
	/// it before starting another, so at most one shake moves the container at a time.
	/// </summary>
	private Coroutine ShakeCoroutine;

	/// <summary>
	/// Counts icons in flight: each icon routine increments it when it starts and decrements it
	/// after its pickup.
	/// </summary>
	private int DropingCount = 0;
	/// <summary>
	/// Running money total shown in MoneyLabel. It grows by each icon's share as that icon arrives,
	/// not when the drop starts.
	/// </summary>
	private int CurrentMoney = 0;

	/// <summary>
	/// Handle to the current money reward-icon blink, kept so a new pickup can stop and restart it.
	/// </summary>
	private Coroutine MoneyRewardIconCoroutine;
	private int CurrentStarDust = 0;
	private Coroutine StardustRewardIconCoroutine;

	/// <summary>
	/// Sets the flash on the unit's sprite (its first child) back to zero. The off/on toggle after
	/// the material change follows the pattern every flash step in this class uses.
	/// </summary>
	public void resetFlash (GameObject obj) {
		UI2DSprite sprite = obj.transform.GetChild (0).GetComponent<UI2DSprite> ();

		sprite.material.SetFloat("_FlashAmount", 0f);
		obj.SetActive(false);
		obj.SetActive(true);
	}

	/// <summary>
	/// Plays an action with an empty callback; of all the actions, only attack ever uses a
	/// callback.
	/// </summary>
	public Coroutine animate (GameObject obj, String action) {
		return StartCoroutine (_animate (obj, action, () => {}));
	}

	public Coroutine animate (GameObject obj, String action, Action cb) {
		return StartCoroutine (_animate (obj, action, cb));
	}

	/// <summary>
	/// Picks one UI2DSpriteAnimation on the unit's first child by position: idle 0, dash 1, attack
	/// 2, hit 3, lose 4, charge 5, so that child needs at least six of them in this order. All are
	/// disabled first so only the chosen clip runs. An unknown action logs an error and leaves them
	/// all disabled. Only attack installs cb, as the clip's completion handler. The coroutine ends
	/// at once except for hit, which runs about eight frames.
	/// </summary>
	IEnumerator _animate (GameObject obj, String action, Action cb) {
		Transform trans = obj.transform;

		UI2DSpriteAnimation[] animations = trans.GetChild (0).GetComponents<UI2DSpriteAnimation>();
		foreach (UI2DSpriteAnimation animation in animations) {
			animation.enabled = false;
		}

		switch (action) {
		case "idle":
			animations [0].enabled = true;
			animations [0].ResetToBeginning ();
			animations [0].Play ();
			break;
		case "dash":
			animations [1].enabled = true;
			animations [1].ResetToBeginning ();
			animations [1].Play ();
			break;
		case "attack":
			animations [2].enabled = true;
			animations [2].ResetToBeginning ();
			animations [2].Play ();
			animations [2].OnAnimationComplete = cb;
			break;
		case "hit":
			animations [3].enabled = true;
			animations [3].ResetToBeginning ();
			animations [3].Play ();

			UI2DSprite sprite = trans.GetChild (0).GetComponent<UI2DSprite> ();
			Vector3 originalLocalPosition = trans.localPosition;

			// The flash fades from full to none in seven frame-long steps: i from 6 down to 0
			// gives 1, 5/6, ... 0 over 7/24 s.
			for (int i = 6 ; i >= 0 ; i--) {
				sprite.material.SetFloat("_FlashAmount", i / 6f);
				obj.SetActive(false);
				obj.SetActive(true);
				yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
			}

			// After the flash, the unit jolts 20 units left for one frame and then moves the same
			// 20 units back.
			trans.localPosition -= new Vector3(20, 0); 
			yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
			trans.localPosition += new Vector3(20, 0);
			break;
		case "lose":
			animations [4].enabled = true;
			animations [4].ResetToBeginning ();
			animations [4].Play ();
			break;
		case "charge":
			animations [5].enabled = true;
			animations [5].ResetToBeginning ();
			animations [5].Play ();
			break;
		default:
			Debug.LogError("cannot find action: " + action);
			break;
		}
	}

	/// <summary>
	/// Shows a damage number over a unit. Side "p2" takes the label prefab and parent from
	/// EnemyUnit, and any other side takes them from AllyUnit. Even hit numbers shift 30 left, so
	/// hits 0, 1 and 2 of a combo sit at -30, 0 and -30 and alternate between two columns.
	/// </summary>
	Coroutine damageSet (GameObject unit, string side, int count, int hitNumber) {
		if (side == "p2") {
			EnemyUnit enemyUnit = unit.GetComponent<EnemyUnit>();
			return StartCoroutine(labelSet(enemyUnit.DamageLabel, enemyUnit.LabelParent, count, Color.white, Utils.color(189, 230, 214), Utils.color(77, 171, 141), hitNumber % 2 == 0 ? -30 : 0));
		} else {
			AllyUnit allyUnit = unit.GetComponent<AllyUnit>();
			return StartCoroutine(labelSet(allyUnit.DamageLabel, allyUnit.LabelParent, count, Color.white, Utils.color(189, 230, 214), Utils.color(77, 171, 141), hitNumber % 2 == 0 ? -30 : 0));
		}
	}

	/// <summary>
	/// Shows a healing number in a green palette at a fixed 30-unit left offset; otherwise it works
	/// like damageSet.
	/// </summary>
	public Coroutine healSet (GameObject unit, string side, int count) {
		if (side == "p2") {
			EnemyUnit enemyUnit = unit.GetComponent<EnemyUnit>();
			return StartCoroutine(labelSet(enemyUnit.DamageLabel, enemyUnit.LabelParent, count, Color.white, Utils.color(196, 255, 196), Utils.color(45, 195, 45), -30));
		} else {
			AllyUnit allyUnit = unit.GetComponent<AllyUnit>();
			return StartCoroutine(labelSet(allyUnit.DamageLabel, allyUnit.LabelParent, count, Color.white, Utils.color(196, 255, 196), Utils.color(45, 195, 45), -30));
		}
	}

	/// <summary>
	/// Spawns a pooled label at (offset, 100). Over 0.25 s it fades in while rising to y 120, then
	/// over 0.5 s it fades out while rising to y 170, and then it goes back to the pool. Every
	/// style field is set on each spawn because damage and heal share the same label prefab with
	/// different colours. Alpha starts at 0 so the label does not appear at full opacity before the
	/// tween begins.
	/// </summary>
	IEnumerator labelSet (GameObject damageLabel, Transform labelParent, int count, Color topColor, Color bottomColor, Color borderColor, int offset) {
		int Height = 50;

		GameObject Label = MyObjectPool.instance.Spawn (damageLabel, labelParent, new Vector3 (offset, Height * 2, 0));
		UILabel _label = Label.GetComponent<UILabel> ();

		_label.alpha = 0;
		_label.applyGradient = true;
		_label.gradientTop = topColor;
		_label.gradientBottom = bottomColor;
		_label.effectColor = borderColor;
		_label.fontSize = 35;
		_label.text = count.ToString ();

		TweenAlpha.Begin (Label, 0.25f, 1);
		TweenPosition.Begin (Label, 0.25f, new Vector3(offset, Height * 2 + 20));
		yield return new WaitForSeconds(0.25f);
		TweenAlpha.Begin (Label, 0.5f, 0);
		TweenPosition.Begin (Label, 0.5f, new Vector3(offset, Height * 2 + 70));
		yield return new WaitForSeconds(0.5f);
		MyObjectPool.instance.Recycle(Label);
	}

	/// <summary>
	/// With a GameObject target, the move goes to that object's child named Front, read in world
	/// space once when the move starts. The Vector2 overloads use the position as given, and the
	/// callbackless forms pass an empty action.
	/// </summary>
	Coroutine move (GameObject attacker, GameObject defender) {
		return move(attacker, defender, () => {});
	}

	Coroutine move (GameObject attaker, GameObject defender, Action cb) {
		return StartCoroutine (_move (attaker, defender.transform.FindChild("Front").position, cb));
	}

	Coroutine move (GameObject attacker, Vector2 position) {
		return move (attacker, position, () => {});
	}

	Coroutine move (GameObject attacker, Vector2 position, Action cb) {
		return StartCoroutine (_move (attacker, position, cb));
	}

	/// <summary>
	/// Yields until the MyTween position tween finishes and only then runs cb, so cb marks arrival.
	/// </summary>
	IEnumerator _move (GameObject attacker, Vector2 position, Action cb) {
		yield return MyTween.iPosition (attacker, position, true, 3);
		cb();
	}

	Coroutine guard (GameObject obj) {
		return StartCoroutine (_guard (obj));
	}

	/// <summary>
	/// Over seven frame-long steps the unit's flash and the alpha of its GuardParry child fall
	/// together from 1 to 0 in sixths. This is the same ramp as the hit flash, with the parry
	/// overlay fading alongside it.
	/// </summary>
	IEnumerator _guard (GameObject obj) {
		UI2DSprite sprite = obj.transform.GetChild (0).GetComponent<UI2DSprite> ();
		UISprite GuardParry = obj.transform.FindChild ("GuardParry").GetComponent<UISprite> ();

		GuardParry.alpha = 1;
		sprite.material.SetFloat ("_FlashAmount", 1);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0.8333f;
		sprite.material.SetFloat ("_FlashAmount", 0.83333333f);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0.6667f;
		sprite.material.SetFloat ("_FlashAmount", 0.66666666f);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0.5f;
		sprite.material.SetFloat ("_FlashAmount", 0.5f);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0.3333f;
		sprite.material.SetFloat ("_FlashAmount", 0.33333334f);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0.1667f;
		sprite.material.SetFloat ("_FlashAmount", 0.16666667f);
		obj.SetActive (false);
		obj.SetActive (true);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		GuardParry.alpha = 0f;
		sprite.material.SetFloat ("_FlashAmount", 0f);
		obj.SetActive (false);
		obj.SetActive (true);
	}

	Coroutine die (GameObject obj, bool isDrop) {
		return StartCoroutine (_die (obj, isDrop));
	}

	/// <summary>
	/// Fades the Shadow child over 3.5/12 s, about 0.29 s, while the lose clip plays and the flash
	/// rises through 0, 1/7 ... 6/7 over seven frames, the reverse of the hit ramp. The sprite is
	/// then hidden and its flash cleared. Next the death sound and a pooled dust effect parented to
	/// the unit play. After 0.583 s, rewards drop from the unit's position if isDrop is set, and
	/// the dust is recycled.
	/// </summary>
	IEnumerator _die (GameObject obj, bool isDrop) {
		UI2DSprite sprite = obj.transform.GetChild (0).GetComponent<UI2DSprite> ();

		TweenAlpha.Begin (obj.transform.FindChild ("Shadow").gameObject, 3.5f / 12, 0);
		animate (obj, "lose");
		for (int i = 0; i < 7; i++) {
			sprite.material.SetFloat ("_FlashAmount", i / 7f);
			Utils.Hide (obj);
			Utils.Show (obj);
			yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);
		}
		sprite.alpha = 0f;
		sprite.material.SetFloat ("_FlashAmount", 0);

		SoundManager.SFX.Play (DeathClip);

		GameObject dieDust = MyObjectPool.instance.Spawn(DieDust, obj.transform, Vector3.zero, Vector3.one);
		UISpriteAnimation dieDustAnimation = dieDust.GetComponent<UISpriteAnimation>();
		dieDustAnimation.ResetToBeginning();
		dieDustAnimation.Play();

		yield return new WaitForSeconds(0.583333333f);

		if (isDrop) {
			// Fixed rewards of 250 each. Across seven icons per drop this splits into six icons of
			// 35 and a last icon of 40.
			MoneyAdd(obj.transform, 250);
			StardustAdd(obj.transform, 250);
		}

		MyObjectPool.instance.Recycle(dieDust);
	}

	/// <summary>
	/// Starts a full attack and returns its coroutine. cb fires once the attacker has finished its
	/// attack clip and walked back to its start, and that moment does not depend on when the hit or
	/// death effects end.
	/// </summary>
	public Coroutine attack (
		GameObject attacker, AudioClip attackerSwingClip, AudioClip attackerHitClip1, AudioClip attackerHitClip2,
		GameObject defender, AudioClip defenderDamagedClip, AudioClip defenderDeadClip, 
		string defenderType, GameObject particle, int hit, float delay, int damagePerHit, bool isDefenderDie,
		bool isDefenderDefending, bool isSkill, Action cb
	) {
		return StartCoroutine (_attack (
			attacker, attackerSwingClip, attackerHitClip1, attackerHitClip2, 
			defender, defenderDamagedClip, defenderDeadClip, defenderType, particle, 
			hit, delay, damagePerHit, isDefenderDie, isDefenderDefending, isSkill, cb));
	}

	IEnumerator _attack (
		GameObject attacker, AudioClip attackerSwingClip, AudioClip attackerHitClip1, AudioClip attackerHitClip2, 
		GameObject defender, AudioClip defenderDamagedClip, AudioClip defenderDeadClip, 
		string defenderType, GameObject particle, int hit, float delay, int damagePerHit, bool isDefenderDie, 
		bool isDefenderDefending, bool isSkill, Action cb
	) {
		// Saved before the dash so the return trip goes to the starting spot even though the
		// attacker moves.
		Vector3 origPosition = attacker.transform.position;

		animate (attacker, "dash");
		yield return move (attacker, defender);
		// Not awaited: the return move is chained onto the attack clip's completion, while this
		// routine carries on with the hits during the clip.
		animate (attacker, "attack", () => {
			move (attacker, origPosition, () => {
				animate (attacker, "idle");
				cb();
			});
		});

		SoundManager.SFX.Play (attackerSwingClip);

		// Each hit waits delay first, so with hit 3 and delay 0.1 the hits land 0.1, 0.2 and 0.3 s
		// after the swing sound.
		for (int i = 0; i < hit; i++) {
			yield return new WaitForSeconds (delay);

			// A particle named crack_lv3 spawns only on the first hit. Any other particle spawns
			// on every hit, 100 units above the defender.
			if (i == 0 || particle.name != "crack_lv3") {
				if (defenderType == "p2") {
					defender.GetComponent<EnemyUnit> ().ParticleSet (particle, new Vector2 (0, 100));
				} else {
					defender.GetComponent<AllyUnit> ().ParticleSet (particle, new Vector2 (0, 100));
				}
			}

			damageSet (defender, defenderType, damagePerHit, i);
			SoundManager.SFX.Play (attackerHitClip1);
			SoundManager.SFX.Play (attackerHitClip2);
			// A defending target gets the guard sound, the small shake and the parry flash instead
			// of the damage sounds, shake and hit animation. The damage number shows either way.
			if (isDefenderDefending) {
				SoundManager.SFX.Play (GuardClip);
				shake (defenderType, "guard");
				guard (defender);
			} else {
				SoundManager.SFX.Play (DamageClip);
				SoundManager.SFX.Play (defenderDamagedClip);

				if (isSkill) {
					shake (defenderType, "skill");
				} else {
					shake (defenderType, "attack");
				}
				animate (defender, "hit");
			}
		}

		// 12/28.8 s (about 0.42 s) after the last hit, the defender either dies or returns to
		// idle. Only a dying "p2" defender drops rewards.
		yield return new WaitForSeconds(12f / 28.8f);

		if (isDefenderDie) {
			SoundManager.SFX.Play (defenderDeadClip);
			die (defender, defenderType == "p2");
		} else {
			animate (defender, "idle");
		}
	}

	/// <summary>
	/// The defender side sets the direction: "p2" pushes the container toward negative x first, and
	/// "p1" toward positive x. Any other side or type throws. A shake stopped part-way leaves no
	/// offset behind, because the next routine writes absolute positions from the cached origin and
	/// ends by restoring it.
	/// </summary>
	void shake (string defender, string type) {
		if (originalUnitContainerPosition == Vector3.zero) {
			originalUnitContainerPosition = UnitContainer.localPosition;
		}

		if (ShakeCoroutine != null) {
			StopCoroutine(ShakeCoroutine);
		}

		int dir = 1;
		switch (defender) {
		case "p2":
			dir = 1;
			break;
		case "p1":
			dir = -1;
			break;
		default:
			throw new Exception("Unknown attacker: " + defender);
		}

		switch (type) {
		case "attack":	ShakeCoroutine = StartCoroutine(ShakeAttack(dir));		break;
		case "guard":	ShakeCoroutine = StartCoroutine(ShakeGuard(dir));		break;
		case "critical":ShakeCoroutine = StartCoroutine(ShakeCritical(dir));	break;
		case "skill":	ShakeCoroutine = StartCoroutine(ShakeSkill(dir));		break;
		default:		throw new Exception("Unknown type: " + type);
		}
	}

	/// <summary>
	/// Recoils over two frames, then rests. With dir 1 the container sits at x-15, then x-7.5, then
	/// x.
	/// </summary>
	IEnumerator ShakeAttack (int dir) {
		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (15 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (7.5f * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = originalUnitContainerPosition;
		ShakeCoroutine = null;
	}

	/// <summary>
	/// Uses the same two-step recoil as ShakeAttack at a third of the strength: 5, then 2.5.
	/// </summary>
	IEnumerator ShakeGuard (int dir) {
		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (5 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (2.5f * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = originalUnitContainerPosition;
		ShakeCoroutine = null;
	}

	/// <summary>
	/// Six frames swinging across the origin with vertical jitter. With dir 1 the x offsets are
	/// -20, +10, -10, 0, +10, +5 before rest.
	/// </summary>
	IEnumerator ShakeCritical (int dir) {
		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (20 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-10 * dir), originalUnitContainerPosition.y - 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (10 * dir), originalUnitContainerPosition.y + 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x, originalUnitContainerPosition.y + 5);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-10 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-5 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = originalUnitContainerPosition;
		ShakeCoroutine = null;
	}

	/// <summary>
	/// Longest shake: ten frames of alternating offsets up to 20 in x and 10 in y, about 0.42 s,
	/// before the origin is restored.
	/// </summary>
	IEnumerator ShakeSkill (int dir) {
		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (20 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-10 * dir), originalUnitContainerPosition.y - 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (20 * dir), originalUnitContainerPosition.y + 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x, originalUnitContainerPosition.y + 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-20 * dir), originalUnitContainerPosition.y + 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-5 * dir), originalUnitContainerPosition.y);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (10 * dir), originalUnitContainerPosition.y - 10);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (2.5f * dir), originalUnitContainerPosition.y - 2.5f);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-5 * dir), originalUnitContainerPosition.y + 5);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = new Vector3(originalUnitContainerPosition.x - (-2.5f * dir), originalUnitContainerPosition.y + 2.5f);
		yield return new WaitForSeconds(0.041666666666666666666666666666666666666666f);

		UnitContainer.localPosition = originalUnitContainerPosition;
		ShakeCoroutine = null;
	}

	/// <summary>
	/// Pickup pop: the reward icon jumps to 40 px at half flash, then 35 px at quarter flash, and
	/// settles at 30 px with no flash over two frames.
	/// </summary>
	IEnumerator _rewardIconBlink (UI2DSprite rewardIcon) {
		rewardIcon.SetDimensions (40, 40);
		rewardIcon.material.SetFloat ("_FlashAmount", 0.5f);
		Utils.Hide (rewardIcon.gameObject);
		Utils.Show (rewardIcon.gameObject);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);

		rewardIcon.SetDimensions (35, 35);
		rewardIcon.material.SetFloat ("_FlashAmount", 0.25f);
		Utils.Hide (rewardIcon.gameObject);
		Utils.Show (rewardIcon.gameObject);
		yield return new WaitForSeconds(0.04166666666666666666666666666666666666666f);

		rewardIcon.SetDimensions (30, 30);
		rewardIcon.material.SetFloat ("_FlashAmount", 0);
		Utils.Hide (rewardIcon.gameObject);
		Utils.Show (rewardIcon.gameObject);
	}

	/// <summary>
	/// Starts a drop with no completion callback.
	/// </summary>
	Coroutine MoneyAdd (Transform Parent, int Count) {
		return StartCoroutine (MoneyAdd (Parent, Count, null));
	}

	/// <summary>
	/// Splits Count over seven icons and starts them all at once without waiting. Groups only set
	/// how long each icon pauses before flying home: 2 icons in group 1, 2 in group 2 and 3 in
	/// group 3, counting the last. Count 250 gives 35 per icon and 40 for the last, so the shares
	/// always add up to Count. A Count below 7 gives zero-value icons with the whole amount on the
	/// last. OnFinish runs after 1.75 s, longer than any icon's flight of about 1.36 to 1.56 s.
	/// </summary>
	IEnumerator MoneyAdd (Transform Parent, int Count, Action OnFinish) {
		int IconCreateCount = 7;

		int group1Count = Mathf.FloorToInt (IconCreateCount / 3f);
		int group2Count = group1Count;
		int group3Count = IconCreateCount - group1Count - group2Count - 1;

		int perIconCount = Mathf.FloorToInt ((float)Count / (float)IconCreateCount);
		int lastIconCount = Count - (IconCreateCount - 1) * perIconCount;

		int order = 0;
		for (int i = 0 ; i < group1Count ; i++) { StartCoroutine (MoneyIconCreate (Parent, 1, perIconCount, order++)); }
		for (int i = 0 ; i < group2Count ; i++) { StartCoroutine (MoneyIconCreate (Parent, 2, perIconCount, order++)); }
		for (int i = 0 ; i < group3Count ; i++) { StartCoroutine (MoneyIconCreate (Parent, 3, perIconCount, order++)); }
		StartCoroutine (MoneyIconCreate (Parent, 3, lastIconCount, order++));
		
		yield return new WaitForSeconds (1.75f);
		if (OnFinish != null) { OnFinish (); }
	}

	/// <summary>
	/// One icon's flight. It arcs from the drop point to a random landing spot and bounces. It then
	/// pauses, reparents to MoneyRewardIcon and flies home, adding its count only on arrival.
	/// </summary>
	IEnumerator MoneyIconCreate (Transform Parent, int group, int count, int order) {
		DropingCount++;

		// These are the integer Range overloads, so randX is -100..99 and randYMax is 150..299. A
		// randX of 0 counts as leftward for the bounce.
		float randX = UnityEngine.Random.Range (-100, 100);
		float randYMax = UnityEngine.Random.Range (150, 300);
		// Each later order gets a lower base, from 37.5 for order 0 down to 7.5 for order 6, and a
		// higher depth, 13 to 19, so later icons draw on top.
		float randYMin = 7.5f * 5 - (order * 5);
		int dir = randX > 0 ? 1 : -1;

		GameObject _Icon = MyObjectPool.instance.Spawn (MoneyIcon, Parent, new Vector3 (0f, randYMin));
		Transform _IconTrans = _Icon.transform;
		UISprite sprite = _Icon.GetComponent<UISprite> ();

		sprite.depth = 13 + order;

		// Ten frames along a fixed arc. x eases out toward randX while y climbs to randYMax above
		// the base at the fifth frame and falls back. Meanwhile the sprite name steps from the
		// alpha_90 variant down to alpha_0.
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.25f, randYMax * 0.5f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_90";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.33f, randYMax * 0.75f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_80";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.415f, randYMax * 0.825f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_70";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.47f, randYMax * 0.93f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_60";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.5f, randYMax + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_50";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.53f, randYMax * 0.93f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_40";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.585f, randYMax * 0.825f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_30";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.67f, randYMax * 0.75f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_20";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.75f, randYMax * 0.5f + randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_10";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX, randYMin);
		sprite.spriteName = "icon_zeny_white_alpha_0";

		// Landing sound, then a three-frame hop 30 units further in dir, rising 20 and then 40
		// before dropping back to the base with a second sound.
		SoundManager.SFX.Play(DropClip, false);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (10 * dir), randYMin + 20);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (20 * dir), randYMin + 40);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (30 * dir), randYMin);
		SoundManager.SFX.Play(DropClip, false);

		yield return new WaitForSeconds (0.3f);
		// Assigning Transform.parent keeps the world position, so from here on localPosition is
		// the offset from the reward icon, and the homing loop below heads for that icon.
		_IconTrans.parent = MoneyRewardIcon.transform;

		// Group 1 waits 0.1 s, group 2 waits 0.2 s and group 3 waits 0.3 s, which staggers the
		// arrivals.
		yield return new WaitForSeconds (0.1f * group);
		// A tenth of the starting offset is removed each frame, so after ten frames the icon sits
		// on the reward icon's origin. For example, an offset of (-200, -50) moves by (20, 5) per
		// frame. The sprite name steps back up from alpha_10 to alpha_100.
		float diffX = _IconTrans.localPosition.x / 10;
		float diffY = _IconTrans.localPosition.y / 10;
		for (int i = 1 ; i <= 10 ; i++) {
			yield return new WaitForSeconds (0.0416666666666f);
			_IconTrans.localPosition = new Vector2 (_IconTrans.localPosition.x - diffX, _IconTrans.localPosition.y - diffY);
			sprite.spriteName = "icon_zeny_white_alpha_" + (i * 10).ToString ();
		}

		// The total updates per icon, so the label counts up in shares. D5 pads to five digits, so
		// 250 shows as x00250. One MoneyDrop message goes out per icon, seven per drop.
		CurrentMoney += count;
		MoneyLabel.text = "x" + CurrentMoney.ToString ("D5");
		Messenger.Broadcast("MoneyDrop", false);

		SoundManager.SFX.Play(PickUpClip, false);

		MyObjectPool.instance.Recycle (_Icon);
		MoneyRewardIconBlink ();

		DropingCount--;
	}

	/// <summary>
	/// Restarts the pop on every pickup, so each rapid arrival resizes the icon from 40 px again.
	/// </summary>
	void MoneyRewardIconBlink () {
		if (MoneyRewardIconCoroutine != null) {
			StopCoroutine(MoneyRewardIconCoroutine);
		}
		MoneyRewardIconCoroutine = StartCoroutine (_rewardIconBlink (MoneyRewardIcon));
	}

	/// <summary>
	/// Stardust counterpart of MoneyAdd with the same split and timings, using the stardust prefab,
	/// sprites, label and StardustDrop message.
	/// </summary>
	Coroutine StardustAdd (Transform Parent, int Count) {
		return StartCoroutine (StardustAdd (Parent, Count, null));
	}

	IEnumerator StardustAdd (Transform Parent, int Count, Action OnFinish) {
		int IconCreateCount = 7;

		int group1Count = Mathf.FloorToInt (IconCreateCount / 3f);
		int group2Count = group1Count;
		int group3Count = IconCreateCount - group1Count - group2Count - 1;

		int perIconCount = Mathf.FloorToInt ((float)Count / (float)IconCreateCount);
		int lastIconCount = Count - (IconCreateCount - 1) * perIconCount;

		int order = 0;
		for (int i = 0 ; i < group1Count ; i++) { StartCoroutine (StardustIconCreate (Parent, 1, perIconCount, order++)); }
		for (int i = 0 ; i < group2Count ; i++) { StartCoroutine (StardustIconCreate (Parent, 2, perIconCount, order++)); }
		for (int i = 0 ; i < group3Count ; i++) { StartCoroutine (StardustIconCreate (Parent, 3, perIconCount, order++)); }
		StartCoroutine (StardustIconCreate (Parent, 3, lastIconCount, order++));
		
		yield return new WaitForSeconds (1.75f);
		if (OnFinish != null) { OnFinish (); }
	}

	/// <summary>
	/// Same flight as MoneyIconCreate apart from the stardust sprite names and homing to
	/// StardustRewardIcon. A change made to one path does not carry over to the other.
	/// </summary>
	IEnumerator StardustIconCreate (Transform Parent, int group, int count, int order) {
		DropingCount++;

		float randX = UnityEngine.Random.Range (-100, 100);
		float randYMax = UnityEngine.Random.Range (150, 300);
		float randYMin = 7.5f * 5 - (order * 5);
		int dir = randX > 0 ? 1 : -1;

		GameObject _Icon = MyObjectPool.instance.Spawn (StarDustIcon, Parent, new Vector3 (0f, randYMin));
		Transform _IconTrans = _Icon.transform;
		UISprite sprite = _Icon.GetComponent<UISprite> ();

		sprite.depth = 13 + order;

		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.25f, randYMax * 0.5f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_90";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.33f, randYMax * 0.75f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_80";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.415f, randYMax * 0.825f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_70";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.47f, randYMax * 0.93f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_60";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.5f, randYMax + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_50";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.53f, randYMax * 0.93f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_40";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.585f, randYMax * 0.825f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_30";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.67f, randYMax * 0.75f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_20";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX * 0.75f, randYMax * 0.5f + randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_10";
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX, randYMin);
		sprite.spriteName = "icon_stardust_white_alpha_0";

		SoundManager.SFX.Play(DropClip, false);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (10 * dir), randYMin + 20);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (20 * dir), randYMin + 40);
		yield return new WaitForSeconds (0.0416666666666f);
		_IconTrans.localPosition = new Vector2 (randX + (30 * dir), randYMin);
		SoundManager.SFX.Play(DropClip, false);

		yield return new WaitForSeconds (0.3f);
		_IconTrans.parent = StardustRewardIcon.transform;

		yield return new WaitForSeconds (0.1f * group);
		float diffX = _IconTrans.localPosition.x / 10;
		float diffY = _IconTrans.localPosition.y / 10;
		for (int i = 1 ; i <= 10 ; i++) {
			yield return new WaitForSeconds (0.0416666666666f);
			_IconTrans.localPosition = new Vector2 (_IconTrans.localPosition.x - diffX, _IconTrans.localPosition.y - diffY);
			sprite.spriteName = "icon_stardust_white_alpha_" + (i * 10).ToString ();
		}

		// CurrentStarDust grows by the icon's share on arrival, and the label shows it padded to
		// five digits.
		CurrentStarDust += count;
		StarDustLabel.text = "x" + CurrentStarDust.ToString ("D5");
		Messenger.Broadcast("StardustDrop", false);

		SoundManager.SFX.Play(PickUpClip, false);

		MyObjectPool.instance.Recycle (_Icon);
		StardustRewardIconBlink ();

		DropingCount--;
	}

	/// <summary>
	/// Restarts the stardust pop on each pickup, the same way MoneyRewardIconBlink does for money.
	/// </summary>
	void StardustRewardIconBlink () {
		if (StardustRewardIconCoroutine != null) {
			StopCoroutine(StardustRewardIconCoroutine);
		}
		StardustRewardIconCoroutine = StartCoroutine (_rewardIconBlink (StardustRewardIcon));
	}
}
