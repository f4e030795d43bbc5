// Stand-in for NGUI (a Unity UI plug-in): UITexture, a widget that shows a whole texture.
// Written from the game's calls; not NGUI's code. It keeps its texture and draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
	Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
	}

	// Takes the texture's size in pixels, where the texture has one.
	public override void MakePixelPerfect()
	{
		if (mTexture == null) return;
		if (mTexture.width > 0 && mTexture.height > 0) SetDimensions(mTexture.width, mTexture.height);
	}
}
