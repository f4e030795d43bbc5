// Stand-in for NGUI (a Unity UI plug-in): UIWrapContent, which reuses a few children for a long scroll
// view. Written from the game's calls; not NGUI's code. It lays the children out in a row, itemSize apart.
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;
	public bool cullContent = true;

	void Start()
	{
		ReRender();
	}

	// Lays out the children that exist now, in their order.
	public void ReRender()
	{
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			child.localPosition = new Vector3(i * itemSize, 0f, child.localPosition.z);
		}
	}
}
