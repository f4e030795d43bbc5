// Stand-in for NGUI (a Unity UI plug-in): UIScrollView, a panel whose content the player drags.
// Written from the game's calls; not NGUI's code. There is no dragging here: it keeps its settings.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public UICenterOnChild centerOnChild;

	// Called when the player starts to drag the content.
	public OnDragNotification onDragStarted;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	// Puts the content back at its start: the panel shows it from its first row again.
	public void ResetPosition()
	{
		UIPanel[] found = GetComponents<UIPanel>();
		if (found.Length > 0) found[0].clipOffset = Vector2.zero;
	}
}
