// Stand-in for NGUI (a Unity UI plug-in): UIDragScrollView, which passes drags on an item to its scroll
// view. Written from the game's calls; not NGUI's code. There is no dragging here: it keeps its scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
