// Stand-in for NGUI (a Unity UI plug-in): UISpriteAnimation, which plays the frames of an atlas on a
// UISprite. Written from the game's calls; not NGUI's code. With no atlas here it has no frames: it keeps
// whether it plays.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	bool mActive = true;

	public void Play()
	{
		mActive = true;
		enabled = true;
	}

	public void ResetToBeginning()
	{
		mActive = true;
	}
}
