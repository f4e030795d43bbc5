// Stand-in for NGUI (a Unity UI plug-in): SpringPanel, which springs a scroll view's panel to a position.
// Written from the game's calls; not NGUI's code. On the next frame the panel is at the target, its clip
// offset moved to match, and onFinished is called.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		Vector3 before = transform.localPosition;
		transform.localPosition = target;
		UIPanel[] panels = GetComponents<UIPanel>();
		if (panels.Length > 0)
		{
			Vector3 moved = target - before;
			Vector2 offset = panels[0].clipOffset;
			panels[0].clipOffset = new Vector2(offset.x - moved.x, offset.y - moved.y);
		}
		enabled = false;
		if (onFinished != null) onFinished();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel[] found = go.GetComponents<SpringPanel>();
		SpringPanel sp = found.Length > 0 ? found[0] : go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
