// Stand-in for NGUI (a Unity UI plug-in): UITable, which stacks its children by their sizes.
// Written from the game's calls; not NGUI's code. Reposition places the active children in order, each
// below the one before, by the bounds of their widgets plus the padding around each.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Sorting sorting = Sorting.None;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// The active children, sorted as the table sorts them.
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf) list.Add(child);
		}
		if (sorting == Sorting.Alphabetic)
		{
			// Stable: children of the same name keep their order.
			List<Transform> sorted = new List<Transform>();
			foreach (Transform child in list)
			{
				int at = sorted.Count;
				while (at > 0 && string.CompareOrdinal(sorted[at - 1].name, child.name) > 0) at--;
				sorted.Insert(at, child);
			}
			list = sorted;
		}
		return list;
	}

	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		Reposition();
	}

	public void Reposition()
	{
		float y = 0f;
		foreach (Transform t in GetChildList())
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			t.localPosition = new Vector3(padding.x - b.min.x, -y - padding.y - b.max.y, t.localPosition.z);
			y += b.size.y + padding.y * 2f;
		}
	}
}
