// Stand-in for NGUI (a Unity UI plug-in): TweenAlpha, which fades the widget or panel of its object.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	// The alpha kept where the object has no widget or panel to fade.
	float mAlpha = 1f;

	public float value
	{
		get
		{
			UIRect rect = Rect();
			return rect != null ? rect.alpha : mAlpha;
		}
		set
		{
			mAlpha = value;
			UIRect rect = Rect();
			if (rect != null) rect.alpha = value;
		}
	}

	UIRect Rect()
	{
		UIRect[] found = GetComponents<UIRect>();
		return found.Length > 0 ? found[0] : null;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
