// Stand-in for NGUI (a Unity UI plug-in): UICamera, which turns touches and the mouse into NGUI's
// messages (OnClick and the rest). Written from the game's calls; not NGUI's code. Here the host sends
// those messages itself, so the camera only keeps its settings.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public bool useMouse = true;
}
