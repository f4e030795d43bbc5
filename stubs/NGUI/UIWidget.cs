// Stand-in for NGUI (a Unity UI plug-in): UIWidget, the base of everything NGUI draws.
// Written from the game's calls; not NGUI's code. It keeps colour, alpha, depth, size and pivot and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	protected Color mColor = Color.white;
	protected Pivot mPivot = Pivot.Center;
	protected int mWidth = 100;
	protected int mHeight = 100;
	protected int mDepth = 0;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	float mAspectRatio = 1f;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, keepAspectRatio == AspectRatioSource.BasedOnWidth ? Mathf.RoundToInt(value / mAspectRatio) : mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(keepAspectRatio == AspectRatioSource.BasedOnHeight ? Mathf.RoundToInt(value * mAspectRatio) : mWidth, value); }
	}

	// Width over height. While one side leads (keepAspectRatio), the other follows it.
	public float aspectRatio
	{
		get { return mAspectRatio; }
		set
		{
			if (value <= 0f) return;
			mAspectRatio = value;
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * value), 2);
			else if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / value), 2);
			MarkAsChanged();
		}
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = Mathf.Max(w, 2);
		mHeight = Mathf.Max(h, 2);
		if (keepAspectRatio == AspectRatioSource.Free) mAspectRatio = (float)mWidth / mHeight;
		MarkAsChanged();
	}

	// Sizes the widget after its image; a widget with no image keeps its size.
	public virtual void MakePixelPerfect() { }

	// Asks for a redraw; nothing is drawn here.
	public virtual void MarkAsChanged() { }

	// The widget's corners relative to its own transform, after its pivot.
	internal Vector2 pivotOffset
	{
		get
		{
			float x = 0.5f, y = 0.5f;
			switch (mPivot)
			{
				case Pivot.TopLeft: x = 0f; y = 1f; break;
				case Pivot.Top: y = 1f; break;
				case Pivot.TopRight: x = 1f; y = 1f; break;
				case Pivot.Left: x = 0f; break;
				case Pivot.Right: x = 1f; break;
				case Pivot.BottomLeft: x = 0f; y = 0f; break;
				case Pivot.Bottom: y = 0f; break;
				case Pivot.BottomRight: x = 1f; y = 0f; break;
			}
			return new Vector2(x, y);
		}
	}
}
