/*
 * Scripts a tutorial battle step by step. Init restores the opening state, and Show(step) hides
 * every tutorial panel, then reveals the overlay and the one panel for that step. The Attack and
 * UseItem methods advance the steps. Each chains the inherited attack helper with Utils.DoNextSecs
 * timers, and its completion callback sets fixed HP and skill bar values before calling Show with
 * the next step. ChargeNovice stores the charge particle that Attack4 destroys, so it has to run
 * first. Attack4 ends the battle by saving a completion flag and spawning a win animation over
 * Container.
 */
using UnityEngine;

public class TutorialBattle1Controller : TutorialBattleController {
	
	public GameObject Novice;
	public DragableUnit NoviceDragableUnit;
	public Sprite NoviceSkill1, NoviceSkill2;
	
	public GameObject 
		NoviceAttackParticle, 
		NoviceSkillParticle, 
		ChargeParticle; 
	
	public AudioClip NoviceSwingClip, NoviceHitClip, NoviceDamagedClip;
	
	public GameObject Rollo1;
	public UIProgressBar Rollo1HpBar;

	public GameObject Rollo2;
	public UIProgressBar Rollo2HpBar;

	public GameObject RolloAttackParticle;
	
	public AudioClip RolloSwingClip;
	public AudioClip RolloHitClip;
	public AudioClip RolloDamagedClip;
	public AudioClip RolloDeadClip;

	public CutScene CutSceneController;	
	
	public GameObject 
		WinAnimation,
		HealParticle;

	public UIPanel OverlayPanel;

	public GameObject Tutorial1;
	public GameObject Tutorial2;
	public GameObject Tutorial3;
	public GameObject Tutorial4;
	public GameObject Tutorial5;
	public GameObject Tutorial6;
	public GameObject Tutorial7;
	public GameObject Tutorial8;
	public GameObject Tutorial9;
	public GameObject Tutorial10;
	public GameObject Tutorial11;

	/// <summary>
	/// Step most recently passed to Show. It stays public for other scripts but is kept out of the
	/// Inspector.
	/// </summary>
	[HideInInspector]public int CurrentStep;
	
	/// <summary>
	/// Charge particle instance handed back by ParticleSet in ChargeNovice. Attack4 destroys it, so
	/// it is only removed if ChargeNovice ran before.
	/// </summary>
	GameObject ChargeParicleObj;

	/// <summary>
	/// Returns the battle to its opening state: battle-stage music, flash reset on all three units,
	/// the Novice drag unit reset with its skill bar at 0, and mid shadows on every unit.
	/// </summary>
	public void Init(){		

		SoundManager.BGM.Play(SoundManager.BGM.BattleStage);		
		
		resetFlash(Novice);		
		resetFlash(Rollo1);		
		resetFlash(Rollo2);		

		NoviceDragableUnit.ResetState(true);
		NoviceDragableUnit.SkillProgressBar.value = 0;
		
		Novice.GetComponent<AllyUnit>().SetShadow("mid");
		Rollo1.GetComponent<EnemyUnit>().SetShadow("mid");
		Rollo2.GetComponent<EnemyUnit>().SetShadow("mid");

		
	}

	/// <summary>
	/// Shows Container and clears every panel through HideAll, then re-shows the overlay and only
	/// the panel for Step. A step outside 1 to 11 hides Container instead, though CurrentStep still
	/// records it.
	/// </summary>
	public void Show(int Step) {					
		
		Utils.Show (Container);

		HideAll ();
		Utils.Show (OverlayPanel.gameObject);
		CurrentStep = Step;
		switch (Step) {
			case 1:Utils.Show(Tutorial1);break;
			case 2:
				Utils.Show(Tutorial2);
				// The analytics screen is logged only when the stored NewUserFirstTime value is 1
				// or 2. The default 0 or any other value logs nothing.
				if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 1) {
					GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewSecondCursorNewUser1");
				} else if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 2) {
					GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewSecondCursorNewUser2");
				}
				break;
			case 3:Utils.Show(Tutorial3);break;
			case 4:
				// Even steps from 4 to 10 put the overlay at depth 3, and odd steps from 5 to 11
				// put it at depth 15. Steps 1 to 3 keep whichever depth was last set.
				OverlayPanel.depth = 3;
				Utils.Show(Tutorial4);break;
			case 5:
				OverlayPanel.depth = 15;
				Utils.Show(Tutorial5);break;
			case 6:
				OverlayPanel.depth = 3;
				Utils.Show(Tutorial6);

				// Loops the down arrow's first child between y 60 and y -60 once per second.
				// ignoreTimeScale keeps it moving even when time is scaled.
				TweenPosition tweenPosition6 = Tutorial6.transform.FindChild("ArrowDown").GetChild(0).gameObject.AddComponent<TweenPosition>();
				tweenPosition6.from = new Vector3(45, 60);
				tweenPosition6.to = new Vector3(45, -60);
				tweenPosition6.style = UITweener.Style.Loop;
				tweenPosition6.duration = 1;
				tweenPosition6.ignoreTimeScale = true;
				tweenPosition6.ResetToBeginning ();
				tweenPosition6.PlayForward ();

				break;
			case 7:
				OverlayPanel.depth = 15;
				Utils.Show(Tutorial7);break;
			case 8:
				OverlayPanel.depth = 3;
				Utils.Show(Tutorial8);

				// Mirror of step 6, with the up arrow moving from y -60 to y 60.
				TweenPosition tweenPosition8 = Tutorial8.transform.FindChild("ArrowUp").GetChild(0).gameObject.AddComponent<TweenPosition>();
				tweenPosition8.from = new Vector3(45, -60);
				tweenPosition8.to = new Vector3(45, 60);
				tweenPosition8.style = UITweener.Style.Loop;
				tweenPosition8.duration = 1;
				tweenPosition8.ignoreTimeScale = true;
				tweenPosition8.ResetToBeginning ();
				tweenPosition8.PlayForward ();

				break;
			case 9:
				OverlayPanel.depth = 15;
				Utils.Show(Tutorial9);break;
			case 10:
				OverlayPanel.depth = 3;
				Utils.Show(Tutorial10);break;
			case 11:
				OverlayPanel.depth = 15;
				Utils.Show(Tutorial11);
				if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 1) {
					GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewLastCursorNewUser1");
				} else if (PlayerPrefs.GetInt("NewUserFirstTime",0) == 2) {
					GoogleAnalyticsV4.instance.LogScreen("BattleTutorialNewLastCursorNewUser2");
				}
				break;
			default:Hide();break;
		}
	}

	public void Hide() {
		Utils.Hide (Container);
	}

	/// <summary>
	/// Hides the overlay and all eleven tutorial panels in one call so that Show can then reveal
	/// exactly one.
	/// </summary>
	void HideAll(){
		Utils.Hide (new GameObject[] {
			OverlayPanel.gameObject,
			Tutorial1, Tutorial2, Tutorial3, 
			Tutorial4, Tutorial5, Tutorial6,
			Tutorial7, Tutorial8, Tutorial9, 
			Tutorial10, Tutorial11
		});	
	}
	
	/// <summary>
	/// Opening exchange. The Novice hits Rollo1, whose bar drops to 0.5. Then 0.25 s later Rollo1
	/// strikes back, and Rollo2 strikes 0.75 s after that. Only Rollo2's callback calls Show(2),
	/// leaving HP at 0.8 and skill at 0.4.
	/// </summary>
	public void Attack1(){
		HideAll ();

		attack(Novice, NoviceSwingClip, NoviceHitClip, null, Rollo1, RolloDamagedClip, RolloDeadClip, "p2", NoviceAttackParticle, 2, 0.2f, 50, false, false, false, () => {
			Rollo1HpBar.value = 0.5f;		
			Utils.DoNextSecs(0.25f, ()=>{
				
				attack(Rollo1, RolloSwingClip, RolloHitClip, null, Novice, NoviceDamagedClip, null, "p1", RolloAttackParticle, 1, 0.2f, 100, false, false, false, () => {
					NoviceDragableUnit.HPProgressBar.value = 0.9f;
					NoviceDragableUnit.SkillProgressBar.value = 0.2f;
				});
				
				// This timer starts alongside Rollo1's attack, not in its callback. So Rollo2
				// begins 0.75 s after Rollo1 begins, however long Rollo1's attack runs.
				Utils.DoNextSecs(0.75f, ()=>{
					
					attack(Rollo2, RolloSwingClip, RolloHitClip, null, Novice, NoviceDamagedClip, null, "p1", RolloAttackParticle, 1, 0.2f, 100, false, false, false, () => {
						NoviceDragableUnit.HPProgressBar.value = 0.8f;
						NoviceDragableUnit.SkillProgressBar.value = 0.4f;

						Show(2);

					});		
					
				});
				
			});

		});		
		
	}
	
	public void UseItem1() {
		Show(3);
	}

	public void UseItem2() {
		Show(4);

	}

	/// <summary>
	/// Fills the Novice's HP bar to 1, runs healSet and the heal particle on the unit, then
	/// advances to step 5.
	/// </summary>
	public void UseItem3() {
		
		NoviceDragableUnit.HPProgressBar.value = 1;		
		healSet(Novice, "p1", 1500);
		
		Novice.GetComponent<AllyUnit>().ParticleSet(HealParticle, Vector2.zero);

		Show(5);
	}

	public void UseItem4() {
		Show(6);
	}

	/// <summary>
	/// The second Rollo attack is scheduled 0.75 s after the first one starts, without waiting for
	/// it. Only Rollo2's callback advances to step 8, with HP at 0.9 and skill at 0.8.
	/// </summary>
	public void Attack2() {
		
		HideAll ();
		
		attack(Rollo1, RolloSwingClip, RolloHitClip, null, Novice, NoviceDamagedClip, null, "p1", RolloAttackParticle, 1, 0.2f, 50, false, true, false, 
		       ()=>
		       {
			NoviceDragableUnit.HPProgressBar.value = 0.95f;
			NoviceDragableUnit.SkillProgressBar.value = 0.6f;
		});	
		
		Utils.DoNextSecs(0.75f, ()=>{
			attack(Rollo2, RolloSwingClip, RolloHitClip, null, Novice, NoviceDamagedClip, null, "p1", RolloAttackParticle, 1, 0.2f, 50, false, true, false, () => {
				NoviceDragableUnit.HPProgressBar.value = 0.9f;
				NoviceDragableUnit.SkillProgressBar.value = 0.8f;
				Show(8);
			});
		});		
		
		
	}
	
	/// <summary>
	/// The Novice empties Rollo1's bar, and its callback starts Rollo2's counterattack. That
	/// counterattack fills the skill bar to 1 and shows step 10.
	/// </summary>
	public void Attack3() {
	
		HideAll ();
		
		attack(Novice, NoviceSwingClip, NoviceHitClip, null, Rollo1, RolloDamagedClip, RolloDeadClip, "p2", NoviceAttackParticle, 2, 0.2f, 50, true, false, false,
		       ()=>
		       {
			Rollo1HpBar.value = 0;
			attack(Rollo2, RolloSwingClip, RolloHitClip, null, Novice, NoviceDamagedClip, null, "p1", RolloAttackParticle, 1, 0.2f, 100, false, false, false, () =>{
				NoviceDragableUnit.HPProgressBar.value = 0.8f;
				NoviceDragableUnit.SkillProgressBar.value = 1;
				Show(10);
			});	
		});

	}
	
	/// <summary>
	/// Plays the charge animation and keeps the particle object returned by ParticleSet so that
	/// Attack4 can destroy it.
	/// </summary>
	public void ChargeNovice() {
		animate (Novice, "charge");

		Novice.GetComponent<AllyUnit>().ParticleSet(ChargeParticle, Vector2.zero, (GameObject chargeParicleObj) => {
			
			ChargeParicleObj = chargeParicleObj;
			
		}, false);		
		
	}

	/// <summary>
	/// Resets the drag unit, blocks its clicks, shows the skill cutscene and removes the charge
	/// particle. The skill attack on Rollo2 runs 0.55 s later.
	/// </summary>
	public void Attack4() {

		HideAll ();
		
		NoviceDragableUnit.ResetState (true);
		NoviceDragableUnit.CanClick = false;		
		
		CutSceneController.Show (NoviceSkill1, NoviceSkill2, 1, 0);
		
		Destroy (ChargeParicleObj);
		
		Utils.DoNextSecs(0.55f, ()=>{
			
			attack(Novice, NoviceSwingClip, NoviceHitClip, null, Rollo2, RolloDamagedClip, RolloDeadClip, "p2", NoviceSkillParticle, 3, 0.15f, 150, true, false, true,
			       ()=>{
				
				// The completion flag for this battle is saved as soon as the skill attack
				// finishes, before the bar empties and the victory sequence starts.
				PlayerPrefs.SetInt("complete_tutorial_battle_1", 1);

				Rollo2HpBar.value = 0;
				
				// One second after the final attack finishes, victory music plays and a pooled win
				// animation is spawned under Container.
				Utils.DoNextSecs(1f, ()=>{
					
					Transform parentTransform = Container.transform;
					
					SoundManager.BGM.Play (SoundManager.BGM.Victory);
					GameObject winAnimation = MyObjectPool.instance.Spawn(WinAnimation, parentTransform);				
					
					UIWidget lwinAnimationLayout = winAnimation.GetComponent<UIWidget> ();
					// Anchors all four edges at relative 0 or 1 with zero offset, so the win
					// widget stretches to fill Container.
					lwinAnimationLayout.leftAnchor.Set (parentTransform, 0f, 0f);
					lwinAnimationLayout.rightAnchor.Set (parentTransform, 1f, 0f);
					lwinAnimationLayout.bottomAnchor.Set (parentTransform, 0f, 0f);
					lwinAnimationLayout.topAnchor.Set (parentTransform, 1f, 0f);
					
				});

			});
			

			
		});	
		
		

	}

	/// <summary>
	/// Releases the two cutscene sprite references when the component is disabled.
	/// </summary>
	void OnDisable() {
		
		NoviceSkill1 = null;
		NoviceSkill2 = null;
		
	}
	
}
