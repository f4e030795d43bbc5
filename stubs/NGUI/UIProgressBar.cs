// Stand-in for NGUI (a Unity UI plug-in): UIProgressBar, a bar filled to a value from 0 to 1.
// Written from the game's calls; not NGUI's code. It keeps its value and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	// With two steps or more the value snaps to the nearest step.
	public int numberOfSteps = 0;

	float mValue = 1f;
	float mAlpha = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before != this.value)
			{
				EventDelegate.Execute(onChange);
			}
		}
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}
