// Stand-in for NGUI (a Unity UI plug-in): UIPanel, the clipped area that draws its widgets.
// Written from the game's calls; not NGUI's code. It keeps its alpha, depth, size and clip offset.
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	int mDepth = 0;
	Vector2 mClipOffset = Vector2.zero;
	Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	// Centre (x, y) and size (z, w) of the clipped area.
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public float width { get { return mClipRange.z; } }
	public float height { get { return mClipRange.w; } }
}
