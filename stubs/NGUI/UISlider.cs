// Stand-in for NGUI (a Unity UI plug-in): UISlider, a progress bar that the player drags.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public class UISlider : UIProgressBar
{
	public delegate void OnDragFinished();

	// Called when the player lets go of the thumb.
	public OnDragFinished onDragFinished;
}
