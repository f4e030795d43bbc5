/*
 * Shows one ally unit's battle feedback: its rotating status icon, its target marker, floating
 * damage and heal numbers, particle effects and a guard flash. Most timed effects are coroutines
 * started on GameManager.instance, so they run under that object's lifetime and not this
 * component's. Height, set by SetHeight, is shared by every label and particle placement, so call
 * SetHeight before spawning any of them; until then Height is 0. aStatus and currentIndex are
 * shared by FixedUpdate, StatusAdd and StatusRemove. CanRecycle links RecycleParticle to the
 * coroutines holding looping particles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllyUnit : MonoBehaviour {
	public Transform Front;
	public SpriteHelper spriteHelper;

	public UISprite StatusIcon;
	public UI2DSprite TargetImage;
	public GameObject DamageLabel;
	public Transform LabelParent;

	public UISprite Shadow;
	public DragableUnit DragUnit;
	public UISprite GuardParry;
	public UIGrid StatusGrid;

	[HideInInspector]
	public int CurrentTargetPosition = -1;
	[HideInInspector]
	public int Height;
	[HideInInspector]
	public GameObject ChargeParticleObject;
	/// <summary>
	/// Scales particle offsets in _particleSet; only the three-argument SetHeight changes it.
	/// </summary>
	private float MultipleSize = 1;
	private float lastChange;
	/// <summary>
	/// Starts at -1 so the first rotation in FixedUpdate increments it to 0 and shows the first
	/// status.
	/// </summary>
	private int currentIndex = -1;
	[HideInInspector]
	public bool isParticlePlaying;
	/// <summary>
	/// A single flag for the whole unit: each looping particle clears it on start and waits for
	/// RecycleParticle to set it.
	/// </summary>
	private bool CanRecycle;
	[HideInInspector]
	public List<string> aStatus = new List<string>();

	private Coroutine GuardCoroutine;

	void Start() {
		Reset();
	}

	public void SetHeight(int height, int imageHeight) {
		SetHeight(height, imageHeight, 1);
	}

	public void SetHeight(int height, int imageHeight, float multipleSize) {
		MultipleSize = multipleSize;
		// height runs on a scale where 9 gives the full image height over a 6.5% base: imageHeight
		// 200, height 9, scale 1 gives (13 + 187) / 2 = 100; height 0 gives 13 / 2 = 6.5, which
		// Mathf.RoundToInt rounds to even, 6.
		Height = Mathf.RoundToInt((imageHeight * 0.065f + imageHeight * 0.935f / 9 * height) * multipleSize / 2);
		// Icon and target marker go to Height * 2, the top of the scaled sprite, keeping their x.
		this.StatusIcon.transform.localPosition = new Vector3(this.StatusIcon.transform.localPosition.x, Height * 2);
		this.TargetImage.transform.parent.localPosition = new Vector3(this.TargetImage.transform.parent.localPosition.x, Height * 2);
	}

	public void SetShadow(string size) {
		SetShadow(size, 1);
	}

	public void SetShadow(string size, float multipleSize) {
		Shadow.spriteName = "shadow_" + size;
		Shadow.MakePixelPerfect();
		this.Shadow.transform.localScale = Vector3.one * multipleSize;
		if (!spriteHelper) {
			return;
		}

		// Log10(1) is 0, so scale 1 leaves the anchor unchanged; scale 2 gives -round(73 * 0.301)
		// = -22, and scale 0.5 gives +22.
		spriteHelper.GetComponent<UI2DSprite>().bottomAnchor.absolute = -Mathf.RoundToInt(73 * Mathf.Log10(multipleSize));
	}

	void FixedUpdate() {
		// Every second one status sprite is shown in turn, wrapping to index 0 past the end.
		if (aStatus.Count > 0) {
			if (Time.time - lastChange > 1) {
				lastChange = Time.time;
				if (++currentIndex >= aStatus.Count) currentIndex = 0;
				if (StatusIcon != null) StatusIcon.spriteName = aStatus[currentIndex];
			}
		}
	}

	public void Reset() {
		aStatus.Clear();
		// Start calls this, so a fresh unit begins with no statuses, a hidden icon, no target and
		// no shadow sprite.
		StatusIcon.spriteName = null;
		Utils.Hide(StatusIcon.gameObject);

		TargetUnset();

		Shadow.spriteName = null;
	}

	void OnClick() {
		// Only acts while BattleManager has a selected target: clicking with the same target
		// already set clears it, otherwise it assigns that target.
		if (BattleManager.instance.CurrentTargetPosition != -1) {
			if (CurrentTargetPosition == BattleManager.instance.CurrentTargetPosition) {
				TargetUnset();
			}
			else TargetSet(BattleManager.instance.CurrentTargetPosition);
		}
	}

	public void TargetSet(int position) {
		CurrentTargetPosition = position;
		// position must be a valid EnemyUnits index and that enemy's Textures must hold an "icon"
		// entry.
		TargetImage.sprite2D = BattleManager.instance.EnemyUnits[position].spriteHelper.Textures["icon"];
		TargetImage.MakePixelPerfect();
		TargetImage.MarkAsChanged();
		TargetShow();
	}

	public void TargetUnset() {
		TargetHide();
		CurrentTargetPosition = -1;
		TargetImage.sprite2D = null;
	}

	public void TargetHide() {
		Utils.Hide(TargetImage.transform.parent.gameObject);
	}

	public void TargetShow() {
		// Does nothing while no target is set, so TargetShow after TargetUnset keeps the marker
		// hidden.
		if(CurrentTargetPosition != -1) Utils.Show(TargetImage.transform.parent.gameObject);
	}


	/// <summary>
	/// The shorter overloads pass hitCount 0 and delay 0.
	/// </summary>
	public void DamageSet(int count, string advantageType, string criticalType) {
		GameManager.instance.StartCoroutine(_damageSet(count, advantageType, criticalType, 0, 0));
	}
	public void DamageSet(int count, string advantageType, string criticalType, int hitCount) {
		GameManager.instance.StartCoroutine(_damageSet(count, advantageType, criticalType, hitCount, 0));
	}
	public void DamageSet(int count, string advantageType, string criticalType, int hitCount, float delay) {
		GameManager.instance.StartCoroutine(_damageSet(count, advantageType, criticalType, hitCount, delay));
	}
	IEnumerator _damageSet(int count, string advantageType, string criticalType, int hitCount, float delay) {
		if (delay > 0) yield return new WaitForSeconds(delay);

		// The theme key joins both strings, e.g. advantageType "a" and criticalType "critical"
		// give "damage_a_critical"; with no such theme no label appears at all.
		if (BattleManager.instance.LabelThemes.ContainsKey("damage_" + advantageType + "_" + criticalType)) {
			GameObject Label;
			if (criticalType == "critical") {
				// Critical labels stack upward by hit: hitCount 2 raises the label 60 units above
				// the top.
				int offset = hitCount * 30;

				Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height * 2 + offset));
				var LabelTrans = Label.transform;
				var _label = Label.GetComponent<UILabel>();
				_label.applyGradient = true;
				_label.gradientTop = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].TopColor;
				_label.gradientBottom = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BottomColor;
				_label.effectColor = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BorderColor;
				_label.fontSize = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].FontSize;
				_label.text = count.ToString();

				// Shrinks from 4.3 to 1 over three steps of 1/24 s for a slam-in effect.
				LabelTrans.localScale = Vector3.one * 4.3f;
				yield return new WaitForSeconds(1f / 24f);
				LabelTrans.localScale = Vector3.one * 3.2f;
				yield return new WaitForSeconds(1f / 24f);
				LabelTrans.localScale = Vector3.one * 2.1f;
				yield return new WaitForSeconds(1f / 24f);
				LabelTrans.localScale = Vector3.one;

				// Spawns a copy of the finished label as its child, then grows it to 1.33 while
				// fading alpha to 0.25 as an afterimage. The whole critical sequence lasts 7/24 s
				// plus 0.46 s, about 0.75 s, the same as a normal hit.
				GameObject Label2 = MyObjectPool.instance.Spawn(Label, LabelTrans);
				var Label2Trans = Label2.transform;
				var _label2 = Label2.GetComponent<UILabel>();

				yield return new WaitForSeconds(1f / 24f);
				Label2Trans.localScale = Vector3.one * 1.11f;
				_label2.alpha = 0.75f;
				yield return new WaitForSeconds(1f / 24f);
				Label2Trans.localScale = Vector3.one * 1.22f;
				_label2.alpha = 0.5f;
				yield return new WaitForSeconds(1f / 24f);
				Label2Trans.localScale = Vector3.one * 1.33f;
				_label2.alpha = 0.25f;
				yield return new WaitForSeconds(1f / 24f);

				MyObjectPool.instance.Recycle(Label2);

				yield return new WaitForSeconds(0.46f);
			} else {
				int offset = 0;
				// Odd hit counts shift 30 units left, so consecutive hits alternate between x 0
				// and x -30.
				if (hitCount % 2 != 0) {
					offset -= 30;
				}

				Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(offset, Height * 2));
				var _label = Label.GetComponent<UILabel>();
				_label.alpha = 0;
				_label.applyGradient = true;
				_label.gradientTop = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].TopColor;
				_label.gradientBottom = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BottomColor;
				_label.effectColor = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BorderColor;
				_label.fontSize = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].FontSize;
				_label.text = count.ToString();

				// Fades in while rising 20 units in 0.25 s, then fades out while rising to 70
				// units in 0.5 s.
				TweenAlpha.Begin(Label, 0.25f, 1f);
				TweenPosition.Begin(Label, 0.25f, new Vector3(offset, Height * 2 + 20));
				yield return new WaitForSeconds(0.25f);

				TweenAlpha.Begin(Label, 0.5f, 0f);
				TweenPosition.Begin(Label, 0.5f, new Vector3(offset, Height * 2 + 70));
				yield return new WaitForSeconds(0.5f);
			}
			// Reached by both branches, returning the label to the pool once its animation ends.
			MyObjectPool.instance.Recycle(Label);
		}
	}


	public void PoisonDamageSet(int count) {
		GameManager.instance.StartCoroutine(_poisonDamageSet(count));
	}
	IEnumerator _poisonDamageSet(int count) {
		// Same rise-and-fade as a normal hit, but with the fixed "poison" theme, no offset and no
		// delay; that theme key must exist.
		GameObject Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height * 2));
		var _label = Label.GetComponent<UILabel>();
		_label.alpha = 0;
		_label.applyGradient = true;
		_label.gradientTop = BattleManager.instance.LabelThemes["poison"].TopColor;
		_label.gradientBottom = BattleManager.instance.LabelThemes["poison"].BottomColor;
		_label.effectColor = BattleManager.instance.LabelThemes["poison"].BorderColor;
		_label.fontSize = BattleManager.instance.LabelThemes["poison"].FontSize;
		_label.text = count.ToString();

		TweenAlpha.Begin(Label, 0.25f, 1f);
		TweenPosition.Begin(Label, 0.25f, new Vector3(0, Height * 2 + 20));
		yield return new WaitForSeconds(0.25f);

		TweenAlpha.Begin(Label, 0.5f, 0f);
		TweenPosition.Begin(Label, 0.5f, new Vector3(0, Height * 2 + 70));
		yield return new WaitForSeconds(0.5f);
		MyObjectPool.instance.Recycle(Label);
	}

	public void HealSet(int count) {
		HealSet(count, "hp");
	}
	public void HealSet(int count, string type) {
		GameManager.instance.StartCoroutine(_healSet(count, type, 0));
	}
	public void HealSet(int count, string type, float delay) {
		GameManager.instance.StartCoroutine(_healSet(count, type, delay));
	}
	IEnumerator _healSet(int count, string type, float delay) {
		if (delay > 0) yield return new WaitForSeconds(delay);

		GameObject Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height * 2));
		var _label = Label.GetComponent<UILabel>();
		_label.alpha = 0;
		_label.applyGradient = true;
		// The sign picks the theme: count 5 with "hp" reads "heal_hp+", and zero or negative
		// counts use "-" as well.
		_label.gradientTop = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].TopColor;
		_label.gradientBottom = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].BottomColor;
		_label.effectColor = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].BorderColor;
		_label.fontSize = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].FontSize;
		// MP text carries an explicit sign and suffix: -5 shows "-5 MP", 0 shows "-0 MP"; HP text
		// is the plain number, whose own minus sign marks negatives.
		if (type == "mp") {
			_label.text = (count > 0 ? "+" : "-") + Mathf.Abs(count).ToString() + " MP";
		}else{
			_label.text = count.ToString();
		}

		TweenAlpha.Begin(Label, 0.25f, 1f);
		TweenPosition.Begin(Label, 0.25f, new Vector3(0, Height * 2 + 20));
		yield return new WaitForSeconds(0.25f);

		TweenAlpha.Begin(Label, 0.5f, 0f);
		TweenPosition.Begin(Label, 0.5f, new Vector3(0, Height * 2 + 70));
		yield return new WaitForSeconds(0.5f);
		MyObjectPool.instance.Recycle(Label);
	}


	public void ParticleSet(GameObject PrototypeParticle) {
		// Shorter overloads default to a zero offset, a no-op callback and keepPlaying true.
		GameManager.instance.StartCoroutine(_particleSet(PrototypeParticle, Vector2.zero, delegate(GameObject obj) { }, true));
	}
	public void ParticleSet(GameObject PrototypeParticle, System.Action<GameObject> cb) {
		GameManager.instance.StartCoroutine(_particleSet(PrototypeParticle, Vector2.zero, cb, true));
	}
	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset) {
		GameManager.instance.StartCoroutine(_particleSet(PrototypeParticle, offset, delegate(GameObject obj) { }, true));
	}
	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb) {
		GameManager.instance.StartCoroutine(_particleSet(PrototypeParticle, offset, cb, true));
	}
	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb, bool keepPlaying) {
		GameManager.instance.StartCoroutine(_particleSet(PrototypeParticle, offset, cb, keepPlaying));
	}
	IEnumerator _particleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb, bool keepPlaying) {
		// A missing prototype still answers the callback, with null, and leaves isParticlePlaying
		// untouched.
		if (!PrototypeParticle) {
			cb(null);
			yield break;
		}

		var plus = 0;
		// Prefabs not named in the list are shifted 40 units left unless the sprite's isDef is
		// set.
		if (spriteHelper.isDef) plus = 0;
		else {
			switch (PrototypeParticle.name) {
				case "powerUpA":
				case "powerUpF":
				case "heal_lv1":
				case "2D_charge_dark":
				case "2D_charge_fire":
				case "2D_charge_holy":
				case "2D_charge_light":
				case "2D_charge_nature":
				case "2D_charge_none":
				case "2D_charge_thunder":
				case "2D_charge_water":
				case "2D_Recovery_02":
				case "2D_Recovery_03":
				case "2D_Buff_01":
				case "2D_Buff_02":
				case "2D_Buff_04":
				case "2D_Firework_01":
				case "2D_Firework_01_triple":
					plus = 0; break;
				default:
					plus = -40; break;
			}
		}

		isParticlePlaying = true;

		// Only the offsets scale, not Height: offset (10, 20), plus -40 and MultipleSize 2 give x
		// = -60, y = Height + 40.
		GameObject Particle = MyObjectPool.instance.Spawn(PrototypeParticle
			, transform
			, new Vector3((offset.x + plus) * MultipleSize, Height + offset.y * MultipleSize, 0));
		// After one frame the particle moves under a shared container; setting Transform.parent
		// keeps its world position, so it stays where it spawned.
		yield return null;
		if (BattleTest.instance) Particle.transform.parent = BattleTest.instance.Center;
		else if (TutorialController.instance) Particle.transform.parent = TutorialController.instance.Battle1Controller.Container.transform.FindChild("UnitContainer");
		else Particle.transform.parent = BattleManager.instance.UnitContainer.transform;

		// loop 안된건 파티클 하나로 걸려있음.(powerUp 종류들)
		// loop 된건 Pivot ( particles ) 구조

		ParticleSystem _Particle = Particle.GetComponent<ParticleSystem>();
		if (_Particle == null) _Particle = Particle.transform.GetChild(0).GetComponent<ParticleSystem>();

		// The caller gets the spawned object before any waiting, so it can adjust or track it.
		cb(Particle);

		// With keepPlaying false the particle is never recycled here; whoever holds it via the
		// callback must handle it.
		if (keepPlaying) {
			if (!_Particle.loop) {
				// A non-looping effect returns to the pool once it stops; the null checks cover an
				// object destroyed while waiting.
				while (_Particle != null && _Particle.isPlaying) {
					yield return null;
				}
				if(_Particle != null) MyObjectPool.instance.Recycle(Particle);
			}
			else {
				// A looping effect stays until RecycleParticle is called; because the flag is
				// shared, one call can release several waiting particles.
				CanRecycle = false;
				while (!CanRecycle) {
					yield return null;
				}
				MyObjectPool.instance.Recycle(Particle);
			}
		}
		isParticlePlaying = false;
	}

	public void RecycleParticle() {
		CanRecycle = true;
	}


	/// <summary>
	/// Duplicates are ignored; StatusGrid must have a child named exactly as the status.
	/// </summary>
	public void StatusAdd(string status) {
		if (!aStatus.Contains(status)) {
			aStatus.Add(status);
			Utils.Show(StatusIcon.gameObject);
			Utils.Show(StatusGrid.transform.FindChild(status).gameObject);
			StatusGrid.Reposition();

			switch (status) {
				case "paralyze":
					// Paralysis forces the ATTACK state, turns on the block and drops "charge"
					// from this unit's army entry in the player data.
					DragUnit.battleControllState = GlobalEnum.BattleControllState.PARALYZE;
					DragUnit.SetState(GlobalEnum.BattleState.ATTACK, true);
					DragUnit.Block.SetActive(true);
					BattleManager.instance.playerData["army"][DragUnit.Position]["aStatus"].Remove("charge");
					break;
				case "curse":
					// Curse only replaces NORMAL, so an active paralysis keeps priority.
					if (DragUnit.battleControllState == GlobalEnum.BattleControllState.NORMAL) {
						DragUnit.battleControllState = GlobalEnum.BattleControllState.CURSE;
					}
					break;
			}
		}
	}

	/// <summary>
	/// Control state returns to NORMAL whatever statuses were present, and every grid child is
	/// hidden.
	/// </summary>
	public void StatusRemove() {
		aStatus.Clear();
		StatusIcon.spriteName = null;
		DragUnit.battleControllState = GlobalEnum.BattleControllState.NORMAL;

		List<Transform> a = StatusGrid.GetChildList();
		foreach (Transform t in a) {
			Utils.Hide(t.gameObject);
		}
	}

	public void StatusRemove(string status) {
		if (aStatus.Contains(status)) {
			// currentIndex can be -1 or past the end here; the swallowed exception lets the
			// removal below still run.
			try {
				// If the removed status is the one on screen, the next one shows at once and the
				// timer restarts. With [a, b, c] showing c at 2, a shows at index 0; showing a at
				// 0, b shows and index 0 still points at b once a is removed.
				if (aStatus[currentIndex] == status) {
					if (aStatus.Count <= 1) {
						StatusIcon.spriteName = null;
						Utils.Hide(StatusIcon.gameObject);
					} else {
						lastChange = Time.time;
						if (currentIndex == aStatus.Count - 1) {
							StatusIcon.spriteName = aStatus[0];
							currentIndex = 0;
						} else {
							StatusIcon.spriteName = aStatus[currentIndex + 1];
						}
					}
				}
			}
			catch {
			}
			Utils.Hide(StatusGrid.transform.FindChild(status).gameObject);
			StatusGrid.Reposition();
			aStatus.Remove(status);
			if (aStatus.Count == 0) {
				StatusIcon.spriteName = null;
				Utils.Hide(StatusIcon.gameObject);
			}

			// Lifting paralysis falls back to CURSE if still cursed; removing curse only clears a
			// CURSE state, so a paralysis stays in force.
			switch (status) {
				case "paralyze":
					if (aStatus.Contains("curse")) {
						DragUnit.battleControllState = GlobalEnum.BattleControllState.CURSE;
					}
					else {
						DragUnit.battleControllState = GlobalEnum.BattleControllState.NORMAL;
					}
					break;
				case "curse":
					if (DragUnit.battleControllState == GlobalEnum.BattleControllState.CURSE) {
						DragUnit.battleControllState = GlobalEnum.BattleControllState.NORMAL;
					}
					break;
			}
		}
	}

	public void ShowGuard() {
		// Stopping the previous flash keeps two fades from writing alpha at once.
		if (GuardCoroutine != null) {
			GameManager.instance.StopCoroutine(GuardCoroutine);
		}
		GuardCoroutine = GameManager.instance.StartCoroutine(_showGuard());
	}
	IEnumerator _showGuard() {
		// Fades from 1 to 0 in six steps of 1/24 s, 0.25 s in all.
		GuardParry.alpha = 1;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0.8333f;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0.6667f;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0.5f;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0.3333f;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0.1667f;
		yield return new WaitForSeconds(1f / 24f);
		GuardParry.alpha = 0;
		GuardCoroutine = null;
	}
}
