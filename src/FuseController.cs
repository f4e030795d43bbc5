/*
 * Drives the fuse screen for units and the player character. A Prepare call records which
 * operation is on screen and builds a material list: the first entry is the target and the rest
 * are consumed materials. That list is rendered as icons that fly up into place. The commit button
 * hands the operation to the unit panel or sends a server request itself. A Result method then
 * plays a merge animation while a second coroutine waits for ResultData before showing the result
 * footer; WaitForResultData makes sure ResultData is cleared only after both coroutines have read
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;
using GlobalEnum;

public class FuseController : MonoBehaviour {

	/// <summary>
	/// Which fuse operation is on screen. The Prepare methods set it, and render, Hide and
	/// CommitButton read it to pick footers, the chain display and the commit path.
	/// </summary>
	private enum FusePage {
		UPGRADE, UPGRADE_CHARACTER, 
		EVOLVE, JOB_UNLOCK, 
		LEVELUP_SKILL_UNIT, LEVELUP_SKILL_CHARACTER,	
		FRAGMENT
	}

	//Panel
	public GameObject Prepare;
	public UIGrid MaterialGrid;
	public GameObject ButtonContainer;
	public ImageHelper TargetImage;
	public UISprite OverlayWhite;

	public GameObject Result;
	public FuseFooterUpgrade FooterUpgrade;
	public FuseFooterEvolve FooterEvolve;
	public FuseFooterLvUpSkill FooterLevelUpSkill;
	public FuseFooterUnlock FooterUnlock;
	public FuseFooterFragment FooterFragment;

	public UISprite ResultText;
	public UILabel Header;

	public GameObject Chain;

	private FusePage CurrentPage = FusePage.UPGRADE;

	/// <summary>
	/// Count of coroutines that still need ResultData. Each Result method sets it to 2: the commit
	/// animation and the result waiter. UnsetResultData clears ResultData when the count drops to
	/// 0.
	/// </summary>
	private int WaitForResultData = 0;
	/// <summary>
	/// Height value of the target, taken from its job or unit data. It places the merge point at
	/// (height - 9) * 37.5 on the target image.
	/// </summary>
	private int height;
	/// <summary>
	/// One-shot callback run after the material icons finish flying in. It is cleared after
	/// running, so it fires once per render.
	/// </summary>
	[HideInInspector]
	public System.Action AfterAnimateMaterial;

	/// <summary>
	/// Server response for the current commit. Null means it has not arrived yet, and every result
	/// coroutine polls it each frame until it is set.
	/// </summary>
	public SimpleJSON.JSONNode ResultData;
	/// <summary>
	/// One-shot callback run after the merge animation ends, just before the loading block is
	/// lifted.
	/// </summary>
	[HideInInspector]
	public System.Action AfterResult;

	//Upgrade
	private Character CharacterBefore;
	/// <summary>
	/// Handle to the running exp bar coroutine, kept so the Skip methods can stop it. The unit
	/// animation sets it back to null when it finishes.
	/// </summary>
	private Coroutine mAnimationExpBar = null;
	/// <summary>
	/// Job chosen in PrepareJobUnlock and sent to the server in CommitButton.
	/// </summary>
	private int UnlockingJobID;

	//-------------------------------------

	private Unit UnitBefore;

	/// <summary>
	/// Fragment item from PrepareFragment. Its first effect's unit_id names the unit shown as the
	/// target and in the result footer.
	/// </summary>
	private ItemData CurrentItem;
	
	/// <summary>
	/// Runs as a coroutine because the icon prefabs are loaded asynchronously.
	/// </summary>
	private void Render (MaterialData[] Materials) {
		StartCoroutine(render(Materials));
	}

	/// <summary>
	/// Materials[0] is the target drawn in TargetImage, and every later entry becomes one or more
	/// icons in MaterialGrid; an empty array fails at the first index. Navigation and the menu bar
	/// are hidden here, and only the FRAGMENT branch of Hide shows them again.
	/// </summary>
	private IEnumerator render (MaterialData[] Materials) {
		OverlayWhite.alpha = 0;
		Utils.Show (Prepare);
		Utils.Hide (Result);
		Navigation.instance.Hide();
		MenuBarController.instance.Hide();
		// The sprite stays disabled until the asset bundle load callback fires, so the previous
		// sprite is not shown while the new one loads.
		TargetImage.GetComponent<UI2DSprite>().enabled = false;
		switch (Materials[0].Type) {
		case GlobalEnum.MaterialType.CHARACTER:
				// Height comes from the player's current job, split by gender, even when
				// Materials[0] names a different job as in PrepareJobUnlock.
				if(GameManager.instance.UserObj.Character.Gender == GlobalEnum.Gender.MALE){
					height = GameManager.instance.UserObj.Character.CurrentJob.Data.MHeight;
				}
				else{
					height = GameManager.instance.UserObj.Character.CurrentJob.Data.FHeight;
				}
				TargetImage.Load("character/" + ((JobData)Materials[0].Data).GetSpriteName(GameManager.instance.UserObj.Character.Gender) + ".unity3d", "info", delegate (Dictionary<string, Sprite> Sprite) {
				TargetImage.GetComponent<UI2DSprite>().enabled = true;
			});
			break;
		case GlobalEnum.MaterialType.UNIT:
			height = ((UnitData)Materials[0].Data).Height;
			TargetImage.Load("unit/" + ((UnitData)Materials[0].Data).CodeName + ".unity3d", "info", delegate (Dictionary<string, Sprite> Sprite) {
				TargetImage.GetComponent<UI2DSprite>().enabled = true;
			});
			break;
		}

		// The chain is shown only on the fragment page; the fragment result hides it again.
		switch(CurrentPage){
		case FusePage.FRAGMENT:
			Utils.Show (Chain);
			break;
		default:
			Utils.Hide (Chain);
			break;
		}

		// index mirrors MaterialObjects.Count, so each new object is reached by index right after
		// it is added.
		Utils.ClearGrid (MaterialGrid);
		List<GameObject> MaterialObjects = new List<GameObject> ();
		int index = 0;
		// Icon prefabs are loaded at most once per render, on the first material that needs them.
		GameObject UnitIconPrototype = null;
		GameObject ItemIconPrototype = null;

		for (int i = 1; i < Materials.Length; i++) {
			switch (Materials[i].Type) {
			case GlobalEnum.MaterialType.UNIT:
				if(!UnitIconPrototype){
					ResourceRequest requestUnitIcon = Resources.LoadAsync<GameObject>("Unit");
					yield return requestUnitIcon;
					UnitIconPrototype = requestUnitIcon.asset as GameObject;
				}
				MaterialObjects.Add(Instantiate (UnitIconPrototype) as GameObject);
				MaterialGrid.AddChild (MaterialObjects[index].transform);
				UnitIcon unitIcon = MaterialObjects[index].GetComponent<UnitIcon>();
				unitIcon.CanClick = false;
				UnitData unit = (UnitData) Materials[i].Data;
				unitIcon.Border.spriteName = unit.Element.Border();
				unitIcon.Image.sprite2D = IconManager.instance.Get (unit.CodeName, "unit");
				unitIcon.Border.gameObject.SetActive (true);
				index ++;
				break;
			case GlobalEnum.MaterialType.ITEM:
				if(!ItemIconPrototype){
					ResourceRequest requestItemIcon = Resources.LoadAsync<GameObject>("Item");
					yield return requestItemIcon;
					ItemIconPrototype = requestItemIcon.asset as GameObject;
				}

				// An Item with id 0 is built only to get the codename for the icon lookup.
				Item item = new Item(0, Materials[i].ID, Materials[i].Count);
				// Items draw one icon per unit of Count, with the count label hidden, so a
				// material with Count 3 shows three icons.
				for(int j = 0; j < Materials[i].Count; j++){
					MaterialObjects.Add(Instantiate (ItemIconPrototype) as GameObject);
					MaterialGrid.AddChild (MaterialObjects[index].transform);
					ItemIcon itemIcon = MaterialObjects[index].GetComponent<ItemIcon>();
					itemIcon.Image.sprite2D = IconManager.instance.Get (item.Codename, "item");
					Utils.Hide(itemIcon.Count.gameObject);
					index ++;
				}
				break;
			}
		}

		MaterialGrid.Reposition ();

		// The buttons stay hidden until _animateMaterial finishes, so no commit can start while
		// the icons are moving.
		Utils.Hide (ButtonContainer);
		StartCoroutine (_animateMaterial(MaterialObjects));
	}

	/// <summary>
	/// Icon i starts its tween 0.08 s after the previous one and rises by 400 + 650 * (1 - grid
	/// scale Y): 400 at scale 1, 530 at scale 0.8. With five icons the last starts at 0.4 s and
	/// ends at 0.75 s, exactly when the 0.35 s wait below ends and the buttons appear.
	/// </summary>
	private IEnumerator _animateMaterial(List<GameObject> Materials){
		for (int i = 0; i < Materials.Count; i++) {
			yield return new WaitForSeconds(0.08f);
			Vector3 oldPosition = Materials[i].transform.localPosition;
			TweenPosition tween = TweenPosition.Begin(Materials[i], 0.35f, new Vector3(oldPosition.x, oldPosition.y + 400 + 650 * (1 - GameManager.instance.getGridScaleY), oldPosition.z));
			tween.method = UITweener.Method.EaseOut;
		}

		yield return new WaitForSeconds(0.35f);
		Utils.Show (ButtonContainer);
		
		if (AfterAnimateMaterial != null) {
			AfterAnimateMaterial ();
			AfterAnimateMaterial = null;
		}
	}
	
	/// <summary>
	/// Hides the footer of the current page. EVOLVE and FRAGMENT also re-render NewUnitPanel when
	/// it exists. FRAGMENT additionally restores the header, menu bar, navigation and inventory
	/// that render hid.
	/// </summary>
	public void Hide () {
		switch (CurrentPage) {
		case FusePage.EVOLVE:
			if(NewUnitPanel.instance != null){
				NewUnitPanel.instance.RenderFirst();
			}
			Utils.Hide (FooterEvolve.gameObject);
			break;
		case FusePage.LEVELUP_SKILL_UNIT:
		case FusePage.LEVELUP_SKILL_CHARACTER:
				Utils.Hide (FooterLevelUpSkill.gameObject);
			break;
		case FusePage.UPGRADE:	
		case FusePage.UPGRADE_CHARACTER:
			Utils.Hide (FooterUpgrade.gameObject);
			break;
		case FusePage.JOB_UNLOCK:
			Utils.Hide (FooterUnlock.gameObject);
			break;
		case FusePage.FRAGMENT:
			if(NewUnitPanel.instance != null){
				NewUnitPanel.instance.RenderFirst();
			}
			HeaderFooterPanel.instance.Show();
			MenuBarController.instance.Show();
			Navigation.instance.Show();
			Utils.Show (TownPanel.instance.home.InventoryContainer);
			Utils.Hide (FooterFragment.gameObject);
			break;
		}
		Utils.Hide (gameObject);
	}

	private void ShowResult (){
		Utils.Hide (Prepare);
		Utils.Show (Result);
	}

	/// <summary>
	/// Every Result method follows this pattern: two readers of ResultData, the merge animation now
	/// and the result waiter after 2.1 s. The delay holds the result panel back while the merge
	/// animation plays.
	/// </summary>
	public void UpSkillResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());
		
		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForUpSkillResult ());
		} );
	}

	private IEnumerator _waitForUpSkillResult () {
		while (ResultData == null) {
			yield return null;
		}
		ShowResult ();
		Utils.Show (FooterLevelUpSkill.gameObject);
		// Only "success" and "fail" are accepted, in any letter case; any other value throws a
		// UnityException and ends this coroutine.
		switch (ResultData ["result"].AsString.ToLower ()) {
		case "success":
			FooterLevelUpSkill.ResultSuccess (UnitPanel.instance.UnitUpSkill.BaseUnit);
			ResultText.spriteName = "unit_fuseresult_success";
			break;
		case "fail":
			FooterLevelUpSkill.ResultFail ();
			ResultText.spriteName = "unit_fuseresult_fail";
			break;
		default:
			throw new UnityException("unknown result data");
		}

		// The text starts 600 units to the right and, ten frames later, slides to x 0 over 0.3 s;
		// every result uses this same entrance.
		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});
		
		// One of the two reads counted by WaitForResultData; whichever of this call and the one in
		// _animationCommit runs second clears ResultData.
		UnsetResultData ();
	}

	public void UpSkillResultCharacter () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());
		
		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForUpSkillResultCharacter ());
		} );
	}
	
	private IEnumerator _waitForUpSkillResultCharacter () {
		while (ResultData == null) {
			yield return null;
		}
		ShowResult ();
		Utils.Show (FooterLevelUpSkill.gameObject);
		switch (ResultData ["result"].AsString.ToLower ()) {
		case "success":
			FooterLevelUpSkill.ResultSuccessCharacter (GameManager.instance.UserObj.Character);
			ResultText.spriteName = "unit_fuseresult_success";
			break;
		case "fail":
			FooterLevelUpSkill.ResultFailCharacter ();
			ResultText.spriteName = "unit_fuseresult_fail";
			break;
		default:
			throw new UnityException("unknown result data");
		}
		
		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});	
		UnsetResultData ();
	}

	public void CharacterUpgradeResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());
		
		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForCharacterUpgradeResult ());
		} );
	}

	/// <summary>
	/// Reads enhance_level and result from the response. Unlike the unit result, the Unlock block
	/// is always hidden here.
	/// </summary>
	private IEnumerator _waitForCharacterUpgradeResult () {
		while (ResultData == null) {
			yield return null;
		}
		
		FooterUpgrade.CharacterUpExp(CharacterBefore, ResultData["enhance_level"].AsInt);
		
		ShowResult ();
		Utils.Hide (FooterUpgrade.Unlock);
		Utils.Show (FooterUpgrade.gameObject);
		
		// Results other than normal, super or great leave the previous sprite name in place.
		switch (ResultData ["result"].AsString.ToLower ()) {
		case "normal":
			ResultText.spriteName = "unit_fuseresult_success";
			break;
		case "super":
			ResultText.spriteName = "unit_fuseresult_successsuper";
			break;
		case "great":
			ResultText.spriteName = "unit_fuseresult_successgreat";
			break;
		}
		
		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});	
		
		// The exp bar animation runs only when the snapshot was below the level cap. Its handle is
		// kept for SkipCharacterAnimationExpBar.
		if (!CharacterBefore.ReachLevelMax) {
			mAnimationExpBar = StartCoroutine(AnimationExpBarCharacter(ResultData));
		} 
		
		UnsetResultData ();
	}

	public void UpgradeResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());

		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForUpgradeResult ());
		} );
	}

	private IEnumerator _waitForUpgradeResult () {
		while (ResultData == null) {
			yield return null;
		}

		FooterUpgrade.UpExp(UnitBefore, ResultData["enhance_level"].AsInt);

		ShowResult ();
		Utils.Show (FooterUpgrade.gameObject);

		switch (ResultData ["result"].AsString.ToLower ()) {
		case "normal":
			ResultText.spriteName = "unit_fuseresult_success";
			break;
		case "super":
			ResultText.spriteName = "unit_fuseresult_successsuper";
			break;
		case "great":
			ResultText.spriteName = "unit_fuseresult_successgreat";
			break;
		}

		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});

		// The response's quest_unlock flag toggles the footer's Unlock block.
		if (ResultData ["quest_unlock"].AsBool) {
			Utils.Show (FooterUpgrade.Unlock);
		} else {
			Utils.Hide (FooterUpgrade.Unlock);
		}

		// Uses the level-cap flag of UnitBefore, the unit looked up from the player's units in
		// PrepareUpgradeUnit.
		if (!UnitBefore.LevelMax) {
			mAnimationExpBar = StartCoroutine(AnimationExpBar(ResultData));
		} 

		UnsetResultData ();
	}
	
	/// <summary>
	/// Stops the step animation and jumps straight to the final state, read from the live unit
	/// keyed by the first entry of UpgradeUnits. Example: Exp 250, LastExpMax 200 and ExpMax 350
	/// give a bar of 50 / 150 = 0.33.
	/// </summary>
	public void SkipAnimationExpBar(){
		if(mAnimationExpBar != null){
			StopCoroutine(mAnimationExpBar);
			mAnimationExpBar = null;
			Unit unit = GameManager.instance.UserObj.OUnit.Units[UnitPanel.instance.UnitUpgrade.UpgradeUnits[0].AsString];
			FooterUpgrade.UpLevel (unit.Level);
			FooterUpgrade.XPbar.value = (float)(unit.Exp - unit.LastExpMax)/(float)(unit.ExpMax - unit.LastExpMax);
		}
	}
	
	/// <summary>
	/// Animates an exp gain across level boundaries. a_exp_max lists the next thresholds in order,
	/// and the bar starts from UnitBefore's range. Each frame it adds one Step, computed once per
	/// level by Utils.CalStepProgressBar, until data["exp"] is used up. Example: in the range 100
	/// to 200 at 150 the bar shows 0.5; when CalCurrent passes 200 and the queue holds 350, the
	/// range becomes 200 to 350 and UpLevel is called.
	/// </summary>
	private IEnumerator AnimationExpBar(JSONNode data)
	{		
		Queue<int> queqe = new Queue<int>();
		for (int x = 0; x < data["a_exp_max"].Count; x ++) {
			queqe.Enqueue (data["a_exp_max"][x].AsInt);
		}
		
		float CalMax = UnitBefore.ExpMax;
		float CalMin = UnitBefore.LastExpMax;
		float CalCurrent = UnitBefore.Exp;
		float ExpAdd = data["exp"].AsFloat;
		float Step = 0;
		
		bool calNewStep = true;
		
		while(ExpAdd > 0)
		{
			float nowRatio = (CalCurrent - CalMin)/(CalMax - CalMin);
			FooterUpgrade.XPbar.value = nowRatio;
			// Yielding a value that is not a yield instruction just waits one frame, so the bar
			// moves once per frame.
			yield return (nowRatio);
			
			if(calNewStep){
				Step = Utils.CalStepProgressBar(CalMax, CalCurrent, FooterUpgrade.XPbar.value);
				calNewStep = false;
			}
			
			// The last step is clipped to the remaining exp, so exactly data["exp"] is added in
			// total.
			if(ExpAdd > Step) {
				CalCurrent += Step;
				ExpAdd -= Step;
			} else {
				CalCurrent += ExpAdd;
				ExpAdd = 0;
			}	
			
			// Any overshoot past CalMax stays in CalCurrent and shows as progress in the next
			// level's range. The loop stops when the queue is empty or UpLevel reports the cap.
			if(CalCurrent >= CalMax) {
				if(queqe.Count > 0) {
					calNewStep = true;
					CalMin = CalMax;
					CalMax = queqe.Dequeue();
					bool isLeveledMax = FooterUpgrade.UpLevel();
					if(isLeveledMax){
						FooterUpgrade.XPbar.value = 1.0f;
						break;
					}
				} else {
					break;
				}
			}
		}
		// Clearing the handle tells SkipAnimationExpBar there is nothing left to stop.
		mAnimationExpBar = null;
	}
	
	/// <summary>
	/// Same skip as for units, using the player's current job for the level and the bar.
	/// </summary>
	public void SkipCharacterAnimationExpBar(){
		if(mAnimationExpBar != null){
			StopCoroutine(mAnimationExpBar);
			mAnimationExpBar = null;
			Job job = GameManager.instance.UserObj.Character.CurrentJob;
			FooterUpgrade.CharacterUpLevel (job.Level);
			FooterUpgrade.XPbar.value = (float)(job.Exp - job.LastExpMax)/(float)(job.ExpMax - job.LastExpMax);
		}
	}
	
	/// <summary>
	/// Character version of AnimationExpBar. It starts from the range of CharacterBefore's current
	/// job and advances levels through CharacterUpLevel.
	/// </summary>
	private IEnumerator AnimationExpBarCharacter(JSONNode data)
	{		
		Queue<int> queqe = new Queue<int>();
		for (int x = 0; x < data["a_exp_max"].Count; x ++) {
			queqe.Enqueue (data["a_exp_max"][x].AsInt);
		}
		
		float CalMax = CharacterBefore.CurrentJob.ExpMax;
		float CalMin = CharacterBefore.CurrentJob.LastExpMax;
		float CalCurrent = CharacterBefore.CurrentJob.Exp;
		float ExpAdd = data["exp"].AsFloat;
		float Step = 0;
		
		bool calNewStep = true;
		
		while(ExpAdd > 0)
		{
			float nowRatio = (CalCurrent - CalMin)/(CalMax - CalMin);
			FooterUpgrade.XPbar.value = nowRatio;
			yield return (nowRatio);
			
			if(calNewStep){
				Step = Utils.CalStepProgressBar(CalMax, CalCurrent, FooterUpgrade.XPbar.value);
				calNewStep = false;
			}
			
			if(ExpAdd > Step) {
				CalCurrent += Step;
				ExpAdd -= Step;
			} else {
				CalCurrent += ExpAdd;
				ExpAdd = 0;
			}	
			
			if(CalCurrent >= CalMax) {
				if(queqe.Count > 0) {
					calNewStep = true;
					CalMin = CalMax;
					CalMax = queqe.Dequeue();
					bool isLeveledMax = FooterUpgrade.CharacterUpLevel();
					if(isLeveledMax){
						FooterUpgrade.XPbar.value = 1.0f;
						break;
					}
				} else {
					break;
				}
			}
		}
	}

	public void EvoResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());

		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForEvoResult ());
		} );
	}
	
	/// <summary>
	/// Evolve has a single outcome sprite; the response is only awaited here, not read.
	/// </summary>
	private IEnumerator _waitForEvoResult () {
		while (ResultData == null) {
			yield return null;
		}

		ShowResult ();
		Utils.Show (FooterEvolve.gameObject);
		FooterEvolve.Show ();

		ResultText.spriteName = "unit_fuseresult_success";

		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});
		
		UnsetResultData ();
	}
	
	public void UnlockResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());

		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForUnlockResult ());
		} );
	}

	/// <summary>
	/// The response id selects the job rendered by the unlock footer; the other footers are hidden
	/// first.
	/// </summary>
	private IEnumerator _waitForUnlockResult () {
		while (ResultData == null) {
			yield return null;
		}
		
		ShowResult ();
		
		Utils.Hide (FooterEvolve.gameObject);
		Utils.Hide (FooterLevelUpSkill.gameObject);
		Utils.Hide (FooterUpgrade.gameObject);
		Utils.Show (FooterUnlock.gameObject);
		FooterUnlock.Render (GameManager.instance.JobData.get(ResultData ["id"].AsInt));

		ResultText.spriteName = "unit_fuseresult_success";

		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});
		// Flags the unit panel's controller to render again.
		UnitPanel.instance.UnitController.MustRender = true;
		UnsetResultData ();
	}
	
	public void FragmentResult () {
		WaitForResultData = 2;
		StartCoroutine (_animationCommit ());

		Utils.DoNextSecs (2.1f, delegate {
			StartCoroutine (_waitForFragmentResult ());
		} );
	}
	
	private IEnumerator _waitForFragmentResult () {
		while (ResultData == null) {
			yield return null;
		}
		
		ShowResult ();
		
		Utils.Hide (FooterEvolve.gameObject);
		Utils.Hide (FooterLevelUpSkill.gameObject);
		Utils.Hide (FooterUpgrade.gameObject);
		Utils.Hide (FooterUnlock.gameObject);
		Utils.Hide (Chain);
		Utils.Show (FooterFragment.gameObject);
		// The footer shows the unit named by the fragment item's first effect, not anything taken
		// from the response.
		FooterFragment.Show (GameManager.instance.UnitData.get(CurrentItem.aEffect[0]["unit_id"].AsInt));

		ResultText.spriteName = "unit_fuseresult_success";
		
		ResultText.MakePixelPerfect ();
		ResultText.transform.localPosition = new Vector3 (600, 350, 0);
		Utils.DoNextFrame (10, delegate {
			TweenPosition tween = TweenPosition.Begin(ResultText.gameObject, 0.3f, new Vector3(0, 350, 0));
			tween.method = UITweener.Method.EaseOut;
		});
		UnsetResultData ();
	}

	void ResizeImage (Dictionary<string, Sprite> dic) {
		TargetImage.transform.localScale = new Vector3 (0.5f, 0.5f);
		TargetImage.transform.localPosition = new Vector3 (0, 190);
	}
	
	/// <summary>
	/// CharacterBefore is a new Character filled by CopyDataTo from the live one, and serves as the
	/// before state for CharacterUpExp and the exp bar. Units holds the ids of the consumed units;
	/// the character's current job is the target.
	/// </summary>
	public void PrepareUpgradeCharacter (JSONArray Units) {
		CurrentPage = FusePage.UPGRADE_CHARACTER;
		CharacterBefore = new Character(GameManager.instance.UserObj.Character.Gender, GameManager.instance.UserObj.Character.CurrentRaceID, GameManager.instance.UserObj.Character.CurrentJobID);
		GameManager.instance.UserObj.Character.CopyDataTo(CharacterBefore);
		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("character", GameManager.instance.UserObj.Character.CurrentJobID, 1));

		for (int i = 0; i < Units.Count; i++) {
			materials.Add (new MaterialData ("unit", GameManager.instance.UserObj.OUnit.Unit (Units[i].AsInt).ID, 1));
		}
		Render(materials.ToArray());
		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareUpgradeCharacter", 1);
	}
	
	/// <summary>
	/// The materials are the current job's UpSkill list, added as they are after the character
	/// target.
	/// </summary>
	public void PrepareLevelUpSkillCharacter () {
		CurrentPage = FusePage.LEVELUP_SKILL_CHARACTER;
		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("character", GameManager.instance.UserObj.Character.CurrentJobID, 1));
		for (int i = 0; i < GameManager.instance.UserObj.Character.CurrentJob.Data.UpSkill.Length; i++) {
			materials.Add(GameManager.instance.UserObj.Character.CurrentJob.Data.UpSkill[i]);
		}
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareLevelUpSkillCharacter", 1);
	}
	
	/// <summary>
	/// The target is the job being unlocked and the materials are that job's Unlock list. The id is
	/// kept for the request in CommitButton.
	/// </summary>
	public void PrepareJobUnlock (int jobID) {
		CurrentPage = FusePage.JOB_UNLOCK;
		UnlockingJobID = jobID;
		
		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("character", jobID, 1));

		foreach (MaterialData material in GameManager.instance.JobData.get(jobID).Unlock) {
			materials.Add (material);
		}
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareJobUnlock", 1);
	}
	
	/// <summary>
	/// Units[0] is both the target, as the first material, and UnitBefore; every other entry is a
	/// consumed unit.
	/// </summary>
	public void PrepareUpgradeUnit (JSONArray Units) {
		CurrentPage = FusePage.UPGRADE;
		UnitBefore = GameManager.instance.UserObj.OUnit.Unit ((string)Units [0]);
		List<MaterialData> materials = new List<MaterialData> ();
		for (int i = 0; i < Units.Count; i++) {
			materials.Add (new MaterialData ("unit", GameManager.instance.UserObj.OUnit.Unit (Units[i].AsInt).ID, 1));
		}
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareUpgradeUnit", 1);
	}

	/// <summary>
	/// Target and materials come from UnitPanel's evolve state, so that state must be set before
	/// this call.
	/// </summary>
	public void PrepareEvolve () {
		CurrentPage = FusePage.EVOLVE;
		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("unit", UnitPanel.instance.UnitEvolve.BaseUnit.ID, 1));

		for (int i = 0; i < UnitPanel.instance.UnitEvolve.NewUnit.EvolveMaterial.Length; i++) {
			materials.Add(UnitPanel.instance.UnitEvolve.NewUnit.EvolveMaterial[i]);
		}
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareEvolve", 1);
	}

	/// <summary>
	/// Target and materials come from UnitPanel's up-skill state for its base unit.
	/// </summary>
	public void PrepareLevelUpSkillUnit () {
		CurrentPage = FusePage.LEVELUP_SKILL_UNIT;
		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("unit", UnitPanel.instance.UnitUpSkill.BaseUnit.ID, 1));

		for (int i = 0; i < UnitPanel.instance.UnitUpSkill.BaseUnit.Data.UpskillMaterial.Length; i++) {
			materials.Add(UnitPanel.instance.UnitUpSkill.BaseUnit.Data.UpskillMaterial[i]);
		}
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "PrepareLevelUpSkillUnit", 1);
	}
	
	/// <summary>
	/// The target is the unit id in the item's first effect, and the only material is one of the
	/// item. CurrentItem is kept for the request and the result footer.
	/// </summary>
	public void PrepareFragment (ItemData item) {
		CurrentItem = item;
		CurrentPage = FusePage.FRAGMENT;

		List<MaterialData> materials = new List<MaterialData> ();
		materials.Add (new MaterialData ("unit", item.aEffect[0]["unit_id"].AsInt, 1));
		materials.Add (new MaterialData ("item", item.ID, 1));
		Render(materials.ToArray());

		GoogleAnalyticsV4.instance.LogEvent("Item", "Fuse", "PrepareFragment", 1);
	}
	
	/// <summary>
	/// Re-shows the info and unit panels when they exist. Hide then restores the page-specific UI,
	/// and the header is shown.
	/// </summary>
	public void BackButton () {
		SoundManager.SFX.Play (SoundManager.SFX.Cancel);
		if (UnitAndCharacterInfoPanel.instance) {
			Utils.Show (UnitAndCharacterInfoPanel.instance.Container.gameObject);
		}
		if (UnitPanel.instance) {
			UnitPanel.instance.Show(UnitPanel.UnitStage.NORMAL, true);
		}

		Hide ();
		HeaderFooterPanel.instance.Show();
	}
	
	/// <summary>
	/// Blocks input with the loading panel until _animationCommit lifts it. For the first five
	/// pages the unit panel's commit runs, and nothing here starts a result animation. JOB_UNLOCK
	/// and FRAGMENT send their request here and start their result flow at once; that flow waits
	/// for the callback to fill ResultData.
	/// </summary>
	public void CommitButton () {
		SoundManager.SFX.Play (SoundManager.SFX.Menu);
		LoadingPanel.instance.Block (true);
		switch (CurrentPage) {
		case FusePage.UPGRADE:
			UnitPanel.instance.UnitUpgrade.Commit ();
			UnitPanel.instance.TeamRefresh = true;
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "UnitUpgrade", 1);
			break;
		case FusePage.UPGRADE_CHARACTER:
			UnitPanel.instance.UnitUpgrade.CommitCharacter ();
			UnitPanel.instance.TeamRefresh = true;
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "CharacterUpgrade", 1);
			break;	
		case FusePage.EVOLVE:
			UnitPanel.instance.UnitEvolve.Commit ();
			UnitPanel.instance.TeamRefresh = true;
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "UnitEvolve", 1);
			break;
		case FusePage.LEVELUP_SKILL_UNIT:
			UnitPanel.instance.UnitUpSkill.Commit ();
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "LevelupSkillUnit", 1);
			break;
		case FusePage.LEVELUP_SKILL_CHARACTER:
			UnitPanel.instance.UnitUpSkill.CommitCharacter ();
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "LevelupSkillCharacter", 1);
			break;
		case FusePage.JOB_UNLOCK:
			RequestHelper.sendRequest(ConfigUrl.CharacterJobUnlock(UnlockingJobID), delegate(JSONNode data) {
				ResultData = data;
				// The screen is logged only while NewUserFirstTime is 0, which is also the value
				// when the key was never set.
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0){
					GoogleAnalyticsV4.instance.LogScreen("JobUnlock");
				}
			});
			UnlockResult();
			GoogleAnalyticsV4.instance.LogEvent("Unit", "Fuse", "JobUnlock", 1);
			break;
		case FusePage.FRAGMENT:
			RequestHelper.sendRequest(ConfigUrl.summon_fragment(CurrentItem.ID), delegate(JSONNode data) {
				ResultData = data;
				if(PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0){
					GoogleAnalyticsV4.instance.LogScreen("SummonFragment");
				}
			});
			GoogleAnalyticsV4.instance.LogEvent("Item", "Fuse", "SummonFragment", 1);
			FragmentResult ();
			break;
		default:
			// Any page not listed only lifts the block after 0.5 s.
			Utils.DoNextSecs(0.5f, delegate {
				LoadingPanel.instance.Block (false);
			});
			break;
		}
	}

	/// <summary>
	/// Merge animation shared by all Result methods. Each grid icon gets a white overlay that fades
	/// in over it, then flies to the merge point above the target while the icon fades out.
	/// Meanwhile a circle effect grows at the merge point and the screen whitens. When ResultData
	/// arrives, a half-transparent, double-size copy of the target shrinks back onto it, a sound
	/// matching the result plays, and AfterResult runs before input is unblocked.
	/// </summary>
	private IEnumerator _animationCommit () {
		List<Transform> Childs = MaterialGrid.GetChildList ();
		GameObject Effect = null;
		ResourceRequest requestOverlay = Resources.LoadAsync<GameObject>("Main/Unit/UnitOverlayWhiteCircle");
		yield return requestOverlay;
		Utils.DoNextSecs (0.3f, delegate {
			Effect = Instantiate (requestOverlay.asset as GameObject) as GameObject;
			Effect.name = "Effect";
			Effect.GetComponent<UISprite> ().alpha = 0;
			Effect.transform.parent = TargetImage.transform;
			Effect.transform.localScale = Vector3.zero;
			// Merge point height: with height 13 this is (13 - 9) * 37.5 = 150.
			Effect.transform.localPosition = new Vector3 (0, (height - 9) * 37.5f, 0);
			TweenScale tween1 = TweenScale.Begin(Effect, 0.8f, Vector3.one * 20);
			tween1.method = UITweener.Method.EaseOut;
			TweenAlpha tween2 = TweenAlpha.Begin(Effect, 0.4f, 1f);
			tween2.method = UITweener.Method.EaseOut;
			SoundManager.SFX.Play (SoundManager.SFX.Warp);
			Utils.DoNextSecs (0.4f, delegate {
				TweenAlpha.Begin(OverlayWhite.gameObject, 0.4f, 1f);
			});
		});

		float sumTime = 0.0f;
		// Each icon takes one frame plus 0.2 s, and the 0.2 s is counted in sumTime.
		foreach (Transform Child in Childs) {
			GameObject Overlay = Instantiate (requestOverlay.asset as GameObject) as GameObject;
			Overlay.GetComponent<UISprite> ().alpha = 0;
			Overlay.transform.parent = TargetImage.transform;
			Overlay.transform.localScale = Vector3.one * 2;
			Overlay.transform.position = Child.position;
			yield return null;
			TweenAlpha.Begin(Overlay, 0.2f, 1f);
			TweenAlpha.Begin(Child.gameObject, 0.2f, 0);
			yield return new WaitForSeconds (0.2f);
			sumTime += 0.2f;
			TweenPosition tween = TweenPosition.Begin(Overlay, 0.4f, new Vector3(0, (height - 9) * 37.5f, 0));
			tween.method = UITweener.Method.EaseOut;
		}

		yield return new WaitForSeconds(0.4f);
		sumTime += 0.4f;
		
		// Deletes the flown overlays and keeps children named Effect or Chain. Destroy takes
		// effect at the end of the frame, so the indices stay valid during the loop.
		int ChildCount = TargetImage.transform.childCount;
		for (int i = 0; i < ChildCount; i++) {
			GameObject Child = TargetImage.transform.GetChild(i).gameObject;
			switch(Child.name){
			case "Effect":
			case "Chain":
				break;
			default:
				Destroy(Child);
				break;
			}
		}

		// Pads the sequence to about 1.5 s. With two icons sumTime is 0.2 + 0.2 + 0.4 = 0.8, so
		// this waits 0.7 s; with six or more icons the value is zero or negative and no real wait
		// happens.
		yield return new WaitForSeconds(1.5f - sumTime);

		while (ResultData == null) {
			yield return null;
		}

		Destroy (Effect);
		OverlayWhite.alpha = 0;
		// The copy starts at twice the target's scale and local position and tweens back onto the
		// target over 0.5 s.
		GameObject ShadowImage = Instantiate(TargetImage.gameObject) as GameObject;
		ShadowImage.GetComponent<UI2DSprite>().alpha = 0.5f;
		ShadowImage.transform.parent = TargetImage.transform.parent;
		ShadowImage.transform.localScale = Vector3.one * 2;
		ShadowImage.transform.localPosition = TargetImage.transform.localPosition * 2;

		yield return null;
		// super and great share one sound, fail has its own, and anything else plays the plain
		// success sound.
		switch (ResultData["result"].AsString.ToLower()) {
		case "super":
		case "great":
			SoundManager.SFX.Play(SoundManager.SFX.SuccessSuper);
			break;
		case "fail":
			SoundManager.SFX.Play(SoundManager.SFX.Fail);
			break;
		default:
			SoundManager.SFX.Play(SoundManager.SFX.Success);
			break;
		}
		// One of the two counted reads; ResultData has already been read above, before this call
		// can clear it.
		UnsetResultData ();
		
		TweenAlpha tweenAlpha = TweenAlpha.Begin(ShadowImage, 0.5f, 0.0f);
		tweenAlpha.method = UITweener.Method.EaseInOut;
		TweenScale tweenScale = TweenScale.Begin(ShadowImage, 0.5f, Vector3.one);
		tweenScale.method = UITweener.Method.EaseInOut;
		TweenPosition tweenPosition = TweenPosition.Begin(ShadowImage, 0.5f, TargetImage.transform.localPosition);
		tweenPosition.method = UITweener.Method.EaseInOut;
		
		// AfterResult is cleared after running, so it fires once per commit; the loading block set
		// in CommitButton is lifted here.
		Utils.DoNextSecs (0.5f, delegate {
			Destroy(ShadowImage);
			if (AfterResult != null) {
				AfterResult ();
				AfterResult = null;
			}
			LoadingPanel.instance.Block(false);
		});
	}
	
	void OnClick () {
		UnitPanel.instance.Clean ();
		Utils.Hide (Result);
	}

	/// <summary>
	/// Drops the target sprite reference before UnloadUnusedAssets, so the sprite can be released.
	/// </summary>
	public void Clean () {
		TargetImage.GetComponent<UI2DSprite> ().sprite2D = null;
		Resources.UnloadUnusedAssets ();
	}
	
	/// <summary>
	/// Each reader calls this once. With the counter at 2, the first call leaves ResultData in
	/// place and the second sets it to null; values below 0 also clear it.
	/// </summary>
	public void UnsetResultData () {
		if (--WaitForResultData <= 0) {
			ResultData = null;
		}
	}
}
