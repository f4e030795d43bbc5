/*
 * Scripts a tutorial boss fight that ends in a loss. Init sets boss music and resets the flashes,
 * the drag unit, the skill bar and the shadows. Attack hides the button and runs one Novice hit.
 * Nested Utils.DoNextSecs timers then show the Darklord cutscene and its skill attack on the
 * Novice. Three seconds after that attack completes, the completion flag is saved, the drag unit
 * container is hidden and a lose animation is spawned over Container.
 */
using UnityEngine;

public class TutorialBattle2Controller : TutorialBattleController {

	public GameObject AttackButton;

	public GameObject Novice;
	public DragableUnit NoviceDragableUnit;
	
	public GameObject NoviceAttackParticle;
	
	public AudioClip NoviceSwingClip;
	public AudioClip NoviceHitClip;
	public AudioClip NoviceDamagedClip;
	public AudioClip NoviceDeadClip;
	
	public GameObject Darklord;
	public Sprite DarklordSkill1, DarklordSkill2;
	public UIProgressBar DarklordHpBar;
	public GameObject DarklordSkillParticle;
	
	public AudioClip DarklordSwingClip;
	public AudioClip DarklordHitClip1;
	public AudioClip DarklordHitClip2;	
	public AudioClip DarklordDamagedClip;

	public CutScene CutSceneController;	

	public GameObject LoseAnimation;
	
	public void Init(){		

		SoundManager.BGM.Play(SoundManager.BGM.BattleBoss);		

		resetFlash(Novice);		
		resetFlash(Darklord);		
		
		NoviceDragableUnit.ResetState(true);
		NoviceDragableUnit.SkillProgressBar.value = 0;
		
		Novice.GetComponent<AllyUnit>().SetShadow("mid");
		Darklord.GetComponent<EnemyUnit>().SetShadow("big");
		

	}
	
	public void Hide() {
		Utils.Hide (Container);
	}

	/// <summary>
	/// Each timer is set inside the previous callback. The bar drops to 0.99 after the hit, the
	/// cutscene follows 0.3 s later, and the boss attack starts 0.65 s after the cutscene.
	/// </summary>
	public void Attack() {
		
		Utils.Hide (AttackButton);
		
		attack(Novice, NoviceSwingClip, NoviceHitClip, null, Darklord, DarklordDamagedClip, null, "p2", NoviceAttackParticle, 2, 0.2f, 1, false, false, false,
			()=>{
			
				DarklordHpBar.value = 0.99f;

			Utils.DoNextSecs(0.3f, ()=>{
				
				CutSceneController.Show(DarklordSkill1, DarklordSkill2, 1, 0, true);
				
					Utils.DoNextSecs(0.65f, ()=>{
						
					    attack(Darklord, DarklordSwingClip, DarklordHitClip1, DarklordHitClip2, Novice, NoviceDamagedClip, NoviceDeadClip, "p1", DarklordSkillParticle, 18, 0.16f, 9999, true, false, true,
				           ()=>{
					
					           Utils.DoNextSecs(3f, ()=>{

						              PlayerPrefs.SetInt("complete_tutorial_battle_2", 1);
						
						           // A child named DragableUnitContainer must exist under
						           // Container. Otherwise FindChild returns null and this line
						           // throws.
						           Utils.Hide(Container.transform.FindChild("DragableUnitContainer").gameObject);					

						           Transform parentTransform = Container.transform;
						
						           SoundManager.BGM.Play(SoundManager.BGM.GameOver, true, false, false);
						           GameObject loseAnimation = MyObjectPool.instance.Spawn(LoseAnimation, parentTransform);				
						
						           UIWidget lloseAnimationLayout = loseAnimation.GetComponent<UIWidget> ();
						           // Same full-stretch anchoring as the win animation: edges at
						           // relative 0 and 1 with zero offset.
						           lloseAnimationLayout.leftAnchor.Set (parentTransform, 0f, 0f);
						           lloseAnimationLayout.rightAnchor.Set (parentTransform, 1f, 0f);
						           lloseAnimationLayout.bottomAnchor.Set (parentTransform, 0f, 0f);
						           lloseAnimationLayout.topAnchor.Set (parentTransform, 1f, 0f);
						
						
					});

				});

			});

			});
		});		
		
	}	
	
	
	/// <summary>
	/// Releases both cutscene sprite references when the component is disabled.
	/// </summary>
	void OnDisable() {
		
		DarklordSkill1 = null;
		DarklordSkill2 = null;
		
	}

}
