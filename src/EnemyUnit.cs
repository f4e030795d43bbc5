/*
 * Drives the on-screen side of one battle unit: the target marker, a status icon that cycles
 * through active statuses, shadow sizing, floating damage, poison and heal numbers, particle
 * effects, and the tap on a treasure box. SetHeight must run before any label or particle is
 * shown, because Height places the icons, labels and particles. Label and particle animations are
 * coroutines started on GameManager.instance, not on this component, so they keep running if this
 * unit's GameObject is disabled. Labels and particles are taken from MyObjectPool and handed back
 * to it. StatusAdd and StatusRemove edit aStatus, and FixedUpdate rotates the icon through that
 * list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyUnit : MonoBehaviour
{
	[HideInInspector]
	public int MyPosition;
	public Transform Front;
	public SpriteHelper spriteHelper;
	public UISprite StatusIcon;
	public GameObject TargetIcon;
	public GameObject DamageLabel;
	public Transform LabelParent;
	public UISprite Shadow;
	[HideInInspector]
	public bool isSelect,isTreasure;
	
	[HideInInspector]
	public int Height;

	/// <summary>
	/// Active status sprite names with no duplicates; FixedUpdate shows them one at a time.
	/// </summary>
	[HideInInspector] public System.Collections.Generic.List<string> aStatus = new System.Collections.Generic.List<string>();
	private float lastChange;
	/// <summary>
	/// Index of the status now shown; -1 means nothing has been shown yet, so the first tick shows
	/// index 0.
	/// </summary>
	private int currentIndex = -1;
	/// <summary>
	/// Scale factor from SetHeight, reused to scale the horizontal particle offset.
	/// </summary>
	private float MultipleSize = 1;

	[HideInInspector]
	public bool isParticlePlaying;
	
	void Start() 
	{
		isTreasure = false;
		Select(false);
		Reset();
	}

	public void SetHeight(int height, int imageHeight) {
		SetHeight(height, imageHeight, 1);
	}
	
	/// <summary>
	/// The first 6.5% of the image height is a fixed base, and the other 93.5% is split into nine
	/// steps chosen by height, then scaled and halved. For example, imageHeight 200, height 3 and
	/// multipleSize 1 give (13 + 187 / 9 * 3) / 2 ≈ 37.67, which rounds to 38, so the icons sit at
	/// y = 76.
	/// </summary>
	public void SetHeight(int height, int imageHeight, float multipleSize) {
		MultipleSize = multipleSize;
		Height = Mathf.RoundToInt( ( (imageHeight * 0.065f) + ( (imageHeight * 0.935f) / 9f * height ) ) * multipleSize  / 2);
		StatusIcon.transform.localPosition = new Vector3(StatusIcon.transform.localPosition.x, Height * 2);
		TargetIcon.transform.localPosition = new Vector3(TargetIcon.transform.localPosition.x, Height * 2);
	}

	public void SetShadow(string size) {
		SetShadow(size, 1);
	}

	/// <summary>
	/// The anchor shift grows with the logarithm of the scale: a multipleSize of 1 gives 0, 2 gives
	/// -22 (73 * 0.301 rounded), and 10 gives -73.
	/// </summary>
	public void SetShadow(string size, float multipleSize) {
		Shadow.spriteName = "shadow_"+size;
		Shadow.MakePixelPerfect();
		Shadow.transform.localScale = Vector3.one * multipleSize;
		if (spriteHelper) {
			spriteHelper.GetComponent<UI2DSprite>().bottomAnchor.absolute = -Mathf.RoundToInt(73f * Mathf.Log10(multipleSize));
		}
	}
	
	/// <summary>
	/// Moves to the next status only when more than one second has passed since the last change,
	/// wrapping to the start of the list at its end.
	/// </summary>
	void FixedUpdate()
	{
		if (aStatus.Count > 0) {
			if (Time.time - lastChange > 1) {
				lastChange = Time.time;
				if ((currentIndex += 1) >= aStatus.Count) {
					currentIndex = 0;
				}
				StatusIcon.spriteName = aStatus[currentIndex];
			}
		}
	}

	/// <summary>
	/// Clears statuses, the selection, and both sprite names; Start calls this after Select(false).
	/// </summary>
	public void Reset()
	{
		aStatus.Clear();
		Select(false);
		StatusIcon.spriteName = null;
		Shadow.spriteName = null;
	}
	
	public void Select(bool _isSelect) 
	{
		isSelect = _isSelect;
		TargetIcon.SetActive(isSelect);
	}
	
	/// <summary>
	/// A treasure tap disables the collider so it cannot fire twice, swaps the sprite to the opened
	/// box, and tells BattleManager a quarter second later. Any other tap toggles this unit as the
	/// target, but only during the attack turn and in the listed battle modes.
	/// </summary>
	public void OnClick() 
	{
		if (isTreasure) {
			GetComponent<BoxCollider>().enabled = false;
			Utils.Hide( transform.FindChild("TapHere").gameObject );
			spriteHelper.GetComponent<UI2DSprite>().sprite2D = BattleManager.instance.TreasureBox2;
			isTreasure = false;

			Utils.DoNextSecs(0.25f, () => {
				BattleManager.instance.TreasureOpen();
			});
		}
		else if (BattleManager.instance.CurrentTurnState == BattleManager.TurnState.atk) {
			switch (GameManager.instance.BattleMode) {
				case "quest":
				case "event":
				case "event_damage_contest":
				case "event_sp":
				case "unit_quest":
				if (BattleManager.instance.CurrentTurnState == BattleManager.TurnState.atk) {
					this.Select(!isSelect);
					
					if (isSelect) BattleManager.instance.TargetSet(MyPosition);
					else BattleManager.instance.TargetUnset();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Starts at once and may add the damage to the boss total; the overload below takes a delay
	/// but never adds to the boss total.
	/// </summary>
	public void DamageSet(int count, string advantageType, string criticalType, int hitCount, bool isDmgBoss)
	{
		GameManager.instance.StartCoroutine( _damageSet(count, advantageType, criticalType, hitCount, 0, isDmgBoss) );
	}

	public void DamageSet(int count, string advantageType, string criticalType, int hitCount, float delay)
	{
		GameManager.instance.StartCoroutine( _damageSet(count, advantageType, criticalType, hitCount, delay, false) );
	}
	
	/// <summary>
	/// The boss total is updated before the theme check, so damage is still counted when no label
	/// theme exists for the key "damage_&lt;advantage&gt;_&lt;critical&gt;".
	/// </summary>
	IEnumerator _damageSet(int count, string advantageType, string criticalType, int hitCount, float delay, bool isDmgBoss)
	{
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		
		if (isDmgBoss) {
			BattleManager.instance.DamageToBossCollect(count, hitCount+1);
		}

		if (BattleManager.instance.LabelThemes.ContainsKey("damage_" + advantageType + "_" + criticalType)) {

			GameObject Label;
			// Critical hits stack upward by 30 units per hitCount and shrink from 4.3x to 1x in
			// three steps of about one twenty-fourth of a second each.
			if (criticalType == "critical") {
				int offset = hitCount * 30;
				Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height*2+offset));
				var LabelTrans = Label.transform;

				var _label = Label.GetComponent<UILabel>();
				_label.applyGradient = true;
				_label.gradientTop = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].TopColor;
				_label.gradientBottom = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BottomColor;
				_label.effectColor = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BorderColor;
				_label.fontSize = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].FontSize;
				_label.text = count.ToString();
				
				LabelTrans.localScale = Vector3.one * 4.3f;
				yield return new WaitForSeconds(0.041666668f);
				LabelTrans.localScale = Vector3.one * 3.2f;
				yield return new WaitForSeconds(0.041666668f);
				LabelTrans.localScale = Vector3.one * 2.1f;                           
				yield return new WaitForSeconds(0.041666668f);
				LabelTrans.localScale = Vector3.one;			
				
				// A second object is spawned from the live label and parented to it; it grows to
				// 1.33x while fading to 0.25 alpha, then is recycled. The main label then holds
				// for 0.46 s.
				GameObject Label2 = MyObjectPool.instance.Spawn(Label, LabelTrans);
				var Label2Trans = Label2.transform;
				var _label2 = Label2.GetComponent<UILabel>();
				yield return new WaitForSeconds(0.041666668f);
				Label2Trans.localScale = Vector3.one * 1.11f;
				_label2.alpha = 0.75f;
				yield return new WaitForSeconds(0.041666668f);
				Label2Trans.localScale = Vector3.one * 1.22f;
				_label2.alpha = 0.5f;
				yield return new WaitForSeconds(0.041666668f);
				Label2Trans.localScale = Vector3.one * 1.33f;
				_label2.alpha = 0.25f;
				yield return new WaitForSeconds(0.041666668f);
				
				MyObjectPool.instance.Recycle(Label2);
				
				yield return new WaitForSeconds(0.46f);
			}
			else {
				// The horizontal offset starts at 30 while the sprite's white-fade coroutine runs,
				// otherwise 0, and is lowered by 30 for even hitCount. For example, hitCount 2
				// with no fade gives -30, and hitCount 1 with a fade gives 30, so alternating hits
				// don't overlap.
				int offset;
				if (spriteHelper.WhiteFadeCoroutine == null) offset = 0;
				else offset = 30;
				
				if (hitCount%2 == 0) offset = offset - 30;
				
				Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(offset, Height*2));
				var _label = Label.GetComponent<UILabel>();
				_label.alpha = 0;
				_label.applyGradient = true;
				_label.gradientTop = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].TopColor;
				_label.gradientBottom = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BottomColor;
				_label.effectColor = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].BorderColor;
				_label.fontSize = BattleManager.instance.LabelThemes["damage_" + advantageType + "_" + criticalType].FontSize;
				_label.text = count.ToString();
				// Fades in while rising 20 units over 0.25 s, then fades out while rising to 70
				// over 0.5 s, then returns to the pool.
				TweenAlpha.Begin(Label, 0.25f, 1);
				TweenPosition.Begin(Label, 0.25f, new Vector3(offset, Height*2+20));

				yield return new WaitForSeconds(0.25f);
				TweenAlpha.Begin(Label, 0.5f, 0);
				TweenPosition.Begin(Label, 0.5f, new Vector3(offset, Height*2+70));
				yield return new WaitForSeconds(0.5f);
			}

			MyObjectPool.instance.Recycle(Label);
		}
	}
	
	public void PoisonDamageSet(int count)
	{
		GameManager.instance.StartCoroutine( _poisonDamageSet(count) );
	}
	
	/// <summary>
	/// Same rise-and-fade as a normal hit, centred and using the "poison" theme, with no delay.
	/// </summary>
	IEnumerator _poisonDamageSet(int count)
	{
		GameObject Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height*2));
		var _label = Label.GetComponent<UILabel>();
		_label.alpha = 0;
		_label.applyGradient = true;
		_label.gradientTop = BattleManager.instance.LabelThemes["poison"].TopColor;
		_label.gradientBottom = BattleManager.instance.LabelThemes["poison"].BottomColor;
		_label.effectColor = BattleManager.instance.LabelThemes["poison"].BorderColor;
		_label.fontSize = BattleManager.instance.LabelThemes["poison"].FontSize;
		_label.text = count.ToString();
		TweenAlpha.Begin(Label, 0.25f, 1);
		TweenPosition.Begin(Label, 0.25f, new Vector3(0, Height*2+20));
		
		yield return new WaitForSeconds(0.25f);
		TweenAlpha.Begin(Label, 0.5f, 0);
		TweenPosition.Begin(Label, 0.5f, new Vector3(0, Height*2+70));
		yield return new WaitForSeconds(0.5f);
		
		MyObjectPool.instance.Recycle(Label);
	}

	public void HealSet(int count) {
		HealSet(count, "hp");
	}

	public void HealSet(int count, string type)
	{
		GameManager.instance.StartCoroutine( _healSet(count, type, 0) );
	}

	public void HealSet(int count, string type, float delay)
	{
		GameManager.instance.StartCoroutine( _healSet(count, type, delay) );
	}

	/// <summary>
	/// The theme key ends in "+" only for positive counts, so a count of 0 uses the "-" theme. MP
	/// text shows an explicit sign, so 5 gives "+5 MP", -3 gives "-3 MP" and 0 gives "0 MP"; other
	/// types show the bare number.
	/// </summary>
	IEnumerator _healSet(int count, string type, float delay)
	{
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		GameObject Label = MyObjectPool.instance.Spawn(DamageLabel, LabelParent, new Vector3(0, Height*2));
		var _label = Label.GetComponent<UILabel>();
		_label.alpha = 0;
		_label.applyGradient = true;
		_label.gradientTop = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].TopColor;
		_label.gradientBottom = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].BottomColor;
		_label.effectColor = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].BorderColor;
		_label.fontSize = BattleManager.instance.LabelThemes["heal_" + type + (count > 0 ? "+" : "-")].FontSize;
		if (type == "mp") _label.text = (count > 0 ? "+" : "") + count.ToString() + " MP";
		else _label.text = count.ToString();
		TweenAlpha.Begin(Label, 0.25f, 1);
		TweenPosition.Begin(Label, 0.25f, new Vector3(0, Height*2+20));
		yield return new WaitForSeconds(0.25f);
		TweenAlpha.Begin(Label, 0.5f, 0);
		TweenPosition.Begin(Label, 0.5f, new Vector3(0, Height*2+70));
		yield return new WaitForSeconds(0.5f);
		MyObjectPool.instance.Recycle(Label);
	}
	
	/// <summary>
	/// These overloads default to a zero offset, a callback that does nothing, and keepPlaying
	/// true.
	/// </summary>
	public void ParticleSet(GameObject PrototypeParticle) {
		GameManager.instance.StartCoroutine( _particleSet(PrototypeParticle, Vector2.zero, obj => {}, true) );
	}

	public void ParticleSet(GameObject PrototypeParticle, System.Action<GameObject> cb) {
		GameManager.instance.StartCoroutine( _particleSet(PrototypeParticle, Vector2.zero, cb, true) );
	}

	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset) {
		GameManager.instance.StartCoroutine( _particleSet(PrototypeParticle, offset, obj => {}, true) );
	}

	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb) {
		GameManager.instance.StartCoroutine( _particleSet(PrototypeParticle, offset, cb, true) );
	}
	
	//keepPlaying : false is for charge particle
	public void ParticleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb, bool keepPlaying) {
		GameManager.instance.StartCoroutine( _particleSet(PrototypeParticle, offset, cb, keepPlaying) );
	}
	
	/// <summary>
	/// A missing prefab reports null to the callback and returns before isParticlePlaying is
	/// touched.
	/// </summary>
	IEnumerator _particleSet(GameObject PrototypeParticle, Vector2 offset, System.Action<GameObject> cb, bool keepPlaying) {
		if (!PrototypeParticle) {
			cb(null);
			yield break;
		}
		
		isParticlePlaying = true;
		
		// Every name not listed is shifted 40 units left, scaled by MultipleSize; for example,
		// MultipleSize 1.5 puts it at x = offset.x - 60. The y position is never below 17.
		float plus = 0;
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
				plus = 0;
				break;
			default:
				plus = -40;
				break;
		}
		GameObject Particle = MyObjectPool.instance.Spawn(PrototypeParticle, transform, new Vector3(offset.x + plus * MultipleSize, Mathf.Max(17, Height + offset.y)));
		// After one frame the particle is moved into the battle container, chosen from BattleTest,
		// then the tutorial, then BattleManager. Assigning Transform.parent keeps its world
		// position, so it stays where it spawned but no longer follows this unit.
		yield return null;
		if (BattleTest.instance) {
			Particle.transform.parent = BattleTest.instance.Center;
		}
		else if (TutorialController.instance) {
			Particle.transform.parent = TutorialController.instance.Battle1Controller.Container.transform.FindChild("UnitContainer");
		}
		else {
			Particle.transform.parent = BattleManager.instance.UnitContainer.transform;
		}
		
		// If the root has no ParticleSystem, the error is logged and the first child's system is
		// used instead.
		var _Particle = Particle.GetComponent<ParticleSystem>();
		if (_Particle == null) {
			Debug.LogError("Particle: " + Particle.name);
			_Particle = Particle.transform.GetChild(0).GetComponent<ParticleSystem>();
		}
		
		// The callback gets the object before any waiting, so the caller can keep a handle to it.
		cb(Particle);

		// With keepPlaying false, the particle is neither waited on nor recycled here; the caller
		// owns it, as Charge does.
		if (keepPlaying == true) {
			if (_Particle.loop == false) {
				
				while (_Particle != null && _Particle.isPlaying) {
					yield return null;
				}
				
				if (_Particle != null) {
					MyObjectPool.instance.Recycle(Particle);
				}
			}
			else {
				
				// Looping particles wait for RecycleParticle. The flag is reset here, so an
				// earlier call is ignored, and one flag serves every looping particle of this
				// unit, so a single call releases all that are waiting.
				CanRecycle = false;
				while (CanRecycle == false) {
					yield return null;
				}
				
				MyObjectPool.instance.Recycle(Particle);
			}
		}
		
		isParticlePlaying = false;
	}

	private bool CanRecycle = false;
	public void RecycleParticle() {
		CanRecycle = true;
	}

	/// <summary>
	/// Duplicates are ignored; the sprite itself is set later by FixedUpdate.
	/// </summary>
	public void StatusAdd(string status) {
		if (!aStatus.Contains(status)) {
			aStatus.Add(status);
			Utils.Show(StatusIcon.gameObject);
		}
	}

	/// <summary>
	/// Empties the list and blanks the sprite without hiding the icon object.
	/// </summary>
	public void StatusRemove() {
		aStatus.Clear();
		StatusIcon.spriteName = null;
	}

	/// <summary>
	/// If the removed status is on screen, the next one is shown right away and the timer restarts
	/// so it gets a full second. For example, with [a,b,c] showing b (index 1), removing b shows c,
	/// and the list becomes [a,c] with index 1 still on c. The catch absorbs an out-of-range index,
	/// such as -1 before the first tick.
	/// </summary>
	public void StatusRemove(string status) {
		if (aStatus.Contains(status)) {
			try {
				if (aStatus[currentIndex] == status) {
					if (aStatus.Count <= 1) {
						StatusIcon.spriteName = null;
						Utils.Hide(StatusIcon.gameObject);
					}
					else {
						lastChange = Time.time;
						if (currentIndex == aStatus.Count-1) { StatusIcon.spriteName = aStatus[0]; currentIndex = 0; }
						else StatusIcon.spriteName = aStatus[currentIndex+1];
					}
				}
			} catch {}

			aStatus.Remove(status);
			if (aStatus.Count == 0) {
				StatusIcon.spriteName = null;
				Utils.Hide(StatusIcon.gameObject);
			}
		}
	}

	/// <summary>
	/// Set through the callback a frame after Charge, since _particleSet waits a frame before
	/// calling back.
	/// </summary>
	GameObject ChargeParticleObject = null;
	/// <summary>
	/// Runs only while no charge effect is held. The y offset 20 - Height cancels Height, so the
	/// effect always sits at y = 20. keepPlaying false leaves it alive until Uncharge.
	/// </summary>
	public void Charge(string element) {
		if (ChargeParticleObject == null) {
			GameObject ChargePrefab = Resources.Load<GameObject>("Battle/Particles/2D_charge_" + element);
			ParticleSet(ChargePrefab, new Vector2(0, 20-Height), chargeParicleObj => {
				this.UpdateChargeParticle(chargeParicleObj);
			}, false);
		}
	}

	private void UpdateChargeParticle(GameObject chargeParicleObj) {
		this.ChargeParticleObject = chargeParicleObj;
	}

	/// <summary>
	/// The charge effect is destroyed, not returned to the pool.
	/// </summary>
	public void Uncharge() {
		if (ChargeParticleObject != null) {
			Destroy(ChargeParticleObject);
			ChargeParticleObject = null;
		}
	}
}
