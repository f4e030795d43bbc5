// Stand-in for NGUI (a Unity UI plug-in): UIRoot, the top of the interface, which scales it to the screen.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280;
}
