// Stand-in for NGUI (a Unity UI plug-in): UISprite, a widget that shows one sprite of an atlas.
// Written from the game's calls; not NGUI's code. It keeps its atlas and sprite name and draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	string mSpriteName = "";

	public UIAtlas atlas;

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value ?? ""; MarkAsChanged(); } }
	}
}
