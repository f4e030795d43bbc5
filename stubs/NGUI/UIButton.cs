// Stand-in for NGUI (a Unity UI plug-in): UIButton, which runs its onClick list when clicked.
// Written from the game's calls; not NGUI's code. A click is NGUI's OnClick message sent to the object.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	string mNormalSprite = "";
	string mPressedSprite = "";
	bool mCanClick = true;

	// A disabled component or a turned-off collider takes no clicks.
	public bool isEnabled
	{
		get { return enabled && mCanClick; }
		set
		{
			mCanClick = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value ?? "";
			// The sprite shows the normal image while the button is in its normal state.
			if (mState == State.Normal)
			{
				UISprite sp = Own<UISprite>(tweenTarget);
				if (sp != null) sp.spriteName = mNormalSprite;
			}
		}
	}

	public string pressedSprite
	{
		get { return mPressedSprite; }
		set { mPressedSprite = value ?? ""; }
	}

	void OnClick()
	{
		if (!isEnabled) return;
		EventDelegate.Execute(onClick);
	}

	static T Own<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		T[] found = go.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}
}
