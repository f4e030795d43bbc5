using UnityEngine;
using System.Collections;

/// <summary>
/// Slides the attack button's container off to the right and back, fades the button's alpha, and
/// blocks or unblocks the unit cards to match.
/// </summary>
public class AttackButton : MonoBehaviour
{
	public GameObject Container;				// container gameobject
	[HideInInspector]
	public bool isShowing = false;
	private Vector3 OriginalPosition;			// its origial position
	private Vector3 HidePosition;				// hide position off the canvas

	private float FadeTime = 0.25f;				// fadein, fadeout time

	private UIButton Button;					// attack button

	private bool isShownArinPanel;				// thought once for dungeon 3;

	/// <summary>
	/// Initializes the attack button
	/// </summary>
	void Start ()
	{	
		Button = gameObject.GetComponent<UIButton>();
	}

	/// <summary>
	/// Sets the animation positoions
	/// </summary>
	public void KeepVariableValue ()
	{
		// This unblocks unit cards, so BattleManager.DragableUnits must already hold at least six
		// units.
		isShowingSet(true);
		OriginalPosition = Container.transform.localPosition;
		// The hide point is 1.5 container widths to the right of the current spot. For example, x
		// 100 and width 200 give a hide x of 400.
		HidePosition = new Vector3 (Container.transform.localPosition.x + Container.GetComponent<UIWidget> ().width * 1.5f, Container.transform.localPosition.y, Container.transform.localPosition.z);
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show ()
	{
		Utils.Show (Container);
	}

	/// <summary>
	/// hide this instance.
	/// </summary>
	public void Hide ()
	{
		Utils.Hide (Container);
		isShowingSet (false);
	}

	/// <summary>
	/// Fadeout with callback
	/// </summary>
	/// <param name="cb">Callback 1</param>
	public void FadeOut (System.Action cb)
	{
		// All cards are blocked before the slide-out, so no unit can be dragged while the attack
		// starts.
		foreach (DragableUnit _unit in BattleManager.instance.DragableUnits) {
			// cant touch unit cards
			_unit.Block.SetActive (true);
		}
		// play sound
		SoundManager.SFX.Play (SoundManager.SFX.Select);

		// cant touch menu button for saveing time
		BattleManager.instance.HideMenuButton ();

		// cant touch attack button for saveing time
		Button.isEnabled = false;

		// say goodbye
		TweenAlpha fadeOut_alpha = TweenAlpha.Begin (gameObject, FadeTime / 2, 0f);
		fadeOut_alpha.method = UITweener.Method.EaseOut;


		TweenPosition late_pos = TweenPosition.Begin(Container, FadeTime, HidePosition);
		late_pos.method = UITweener.Method.EaseIn;
		// The finish hook sits on the slide because it outlasts the alpha fade, so both tweens are
		// done when they are destroyed.
		late_pos.SetOnFinished (() => FadeOutCompleted (cb, fadeOut_alpha, late_pos));
	}

	/// <summary>
	/// Fadeouts the completed.
	/// </summary>
	/// <param name="cb">Callback 2</param>
	/// <param name="_tweenAlpha">Fade out alpha</param>
	/// <param name="_tweenPosition">Fade out position</param>
	void FadeOutCompleted (System.Action cb, TweenAlpha _tweenAlpha, TweenPosition _tweenPosition)
	{
		// destroy all tween components for saving memory leak
		Destroy (_tweenAlpha);
		Destroy (_tweenPosition);

		// The callback runs only after both tween components are destroyed.
		cb ();
	}

	/// <summary>
	/// Fades in this instance.
	/// </summary>
	public void FadeIn ()
	{
		// Running on GameManager keeps the wait loop alive even when this object is inactive.
		GameManager.instance.StartCoroutine (fadeIn ());
	}

	/// <summary>
	/// Fadein coroutine.
	/// </summary>
	IEnumerator fadeIn ()
	{
		// The Arin panel appears at most once per instance, and only in dungeon 3 while that
		// dungeon is not complete.
		if (GameManager.instance.UserObj.CurrentDungeonID == 3 && !this.isShownArinPanel && !GameManager.instance.UserObj.Dungeon.isComplete (3)) {
			this.isShownArinPanel = true;
			
			// In battle arin panel appear
			Utils.Show(BattleManager.instance.BattleArinPanel);
		}


		// Waits frame by frame, with no time limit, until the battle bundle is loaded.
		while(!BattleManager.instance.isBundleLoaded)
		{
			yield return null;
		}

		// Leaving auto mode shows the button at once with no slide, and clears the flag so later
		// fade-ins animate.
		if (BattleManager.instance.isOuttingAutoMode) {
			Show ();
			BattleManager.instance.ShowMenuButton();
				
			BattleManager.instance.isOuttingAutoMode = false;
				
			Button.isEnabled = true;
			this.isShowingSet(true);
		} 
		else if (!(BattleManager.instance.isInAutoMode)) {
			TweenPosition _tweenPosition = TweenPosition.Begin(Container, FadeTime, OriginalPosition);
			_tweenPosition.method = UITweener.Method.EaseOut;
			
			_tweenPosition.SetOnFinished(() => OnFinishedTweenPos(_tweenPosition));
				
			// Fadein alpha
			Utils.DoNextSecs (this.FadeTime / 2, new System.Action (() => this.OnFinishedFade ()));
		}
			
		// This is reached on every branch, including auto mode, where nothing is shown.
		BattleManager.instance.CurrentTurnState = BattleManager.TurnState.READY;
	}

	/// <summary>
	/// Raises the finished tween position event.
	/// </summary>
	/// <param name="_tweenPosition">Tween position.</param>
	void OnFinishedTweenPos (TweenPosition _tweenPosition)
	{
		// destroy all tween components for saving memory leak
		Destroy (_tweenPosition);
	}

	/// <summary>
	/// Raises the finished fade event.
	/// </summary>
	void OnFinishedFade ()
	{
		TweenAlpha _tweenAlpha = TweenAlpha.Begin(gameObject, FadeTime / 2, 1f);
		_tweenAlpha.method = UITweener.Method.EaseOut;
		_tweenAlpha.SetOnFinished(() => OnFinishedTweenAlpha(_tweenAlpha));
	}

	/// <summary>
	/// Raises the finished tween alpha event.
	/// </summary>
	/// <param name="_tweenAlpha">Tween alpha.</param>
	void OnFinishedTweenAlpha (TweenAlpha _tweenAlpha)
	{
		// attack button is able to touch
		Button.isEnabled = true;
		// menu button is able to touch
		BattleManager.instance.ShowMenuButton ();

		// destroy all tween components for saving memory leak
		Destroy (_tweenAlpha);

		// isShowing becomes true 0.1s after the buttons are re-enabled, together with the
		// broadcast.
		Utils.DoNextSecs (0.1f, () => {
			Messenger.Broadcast("AttackButtonFadeIn", false);
			isShowingSet(true);
		});
	}

	/// <summary>
	/// Attack this instance.
	/// </summary>
	public void Attack ()
	{
		if (BattleManager.instance.BattleTutorial.CurrentStep == 1 ||
		    BattleManager.instance.BattleTutorial.CurrentStep == 7 ||
		    BattleManager.instance.BattleTutorial.CurrentStep == 9 ||
		    BattleManager.instance.BattleTutorial.CurrentStep == 11) {

			BattleManager.instance.BattleTutorial.Hide ();
		}
		// This goes through BattleManager's AttackButton, not this instance; OnCommence runs once
		// the slide-out ends.
		BattleManager.instance.AttackButton.FadeOut (new System.Action(BattleManager.instance.OnCommence));
	}

	/// <summary>
	/// Sets the isShowing.
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	void isShowingSet (bool active)
	{
		isShowing = active;
		// The loop uses a fixed count of six unit slots.
		for (int i = 0; i < 6; i++) {
			if (active) {
				// Showing unblocks only cards that are neither paralyzed nor KO; hiding blocks all
				// six.
				if (BattleManager.instance.DragableUnits [i].battleControllState != GlobalEnum.BattleControllState.PARALYZE &&
				    BattleManager.instance.DragableUnits [i].battleState != GlobalEnum.BattleState.KO) {
					BattleManager.instance.DragableUnits [i].Block.SetActive (false);
				}
			} else {
				BattleManager.instance.DragableUnits [i].Block.SetActive (true);
			}
		}
	}
}
