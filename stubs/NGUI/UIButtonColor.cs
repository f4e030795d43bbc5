// Stand-in for NGUI (a Unity UI plug-in): UIButtonColor, the base of buttons: their visual state.
// Written from the game's calls; not NGUI's code. It keeps the state it is set to.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Disabled,
	}

	GameObject mTweenTarget;
	protected State mState = State.Normal;

	// The object whose colour the button changes; its own object unless set.
	public GameObject tweenTarget
	{
		get { return mTweenTarget != null ? mTweenTarget : gameObject; }
		set { mTweenTarget = value; }
	}

	public virtual void SetState(State state, bool immediate)
	{
		mState = state;
	}
}
