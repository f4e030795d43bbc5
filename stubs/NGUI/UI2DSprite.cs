// Stand-in for NGUI (a Unity UI plug-in): UI2DSprite, a widget that shows a Unity Sprite.
// Written from the game's calls; not NGUI's code. It keeps its sprite and material and draws nothing.
using UnityEngine;

public class UI2DSprite : UIWidget
{
	Sprite mSprite;
	Material mMat;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { if (mSprite != value) { mSprite = value; MarkAsChanged(); } }
	}

	// The game sets shader values on it, so there is always one to set them on.
	public Material material
	{
		get { if (mMat == null) mMat = new Material(Shader.Find("Unlit/Transparent Colored")); return mMat; }
		set { mMat = value; MarkAsChanged(); }
	}

	// Takes the sprite's size in pixels, where the sprite has one.
	public override void MakePixelPerfect()
	{
		if (mSprite == null) return;
		Rect r = mSprite.rect;
		int w = Mathf.RoundToInt(r.width);
		int h = Mathf.RoundToInt(r.height);
		if (w > 0 && h > 0) SetDimensions(w, h);
	}

	// The game passes false where it wants the sprite's size only and places and scales the sprite
	// itself; the size is all that MakePixelPerfect sets here.
	public void MakePixelPerfect(bool adjustTransform)
	{
		MakePixelPerfect();
	}
}
