// Stand-in for NGUI (a Unity UI plug-in): UIDragObject, which lets the player drag an object.
// Written from the game's calls; not NGUI's code. There is no dragging here; the game only turns it on and off.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
}
