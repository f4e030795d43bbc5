// Stand-in for NGUI (a Unity UI plug-in): TweenColor, which tints the widget of its object.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	// The colour kept where the object has no widget to tint.
	Color mColor = Color.white;

	public Color value
	{
		get
		{
			UIWidget w = Widget();
			return w != null ? w.color : mColor;
		}
		set
		{
			mColor = value;
			UIWidget w = Widget();
			if (w != null) w.color = value;
		}
	}

	UIWidget Widget()
	{
		UIWidget[] found = GetComponents<UIWidget>();
		return found.Length > 0 ? found[0] : null;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
