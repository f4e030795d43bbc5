// Stand-in for NGUI (a Unity UI plug-in): UIEventListener, which hands NGUI's messages to delegates.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener[] found = go.GetComponents<UIEventListener>();
		return found.Length > 0 ? found[0] : go.AddComponent<UIEventListener>();
	}
}
