// Stand-in for NGUI (a Unity UI plug-in): NGUIMath, its geometry helpers.
// Written from the game's calls; not NGUI's code.
using UnityEngine;

public static class NGUIMath
{
	// The box around the active widgets at and below the transform, in the transform's own space.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Vector2 pv = w.pivotOffset;
			float left = -pv.x * w.width;
			float bottom = -pv.y * w.height;
			Vector3[] corners =
			{
				new Vector3(left, bottom, 0f),
				new Vector3(left + w.width, bottom + w.height, 0f),
			};
			foreach (Vector3 c in corners)
			{
				Vector3 p = ToAncestor(w.transform, trans, c);
				if (!any)
				{
					min = p;
					max = p;
					any = true;
				}
				else
				{
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
			}
		}
		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}

	// A point in t's space, expressed in the space of its ancestor (scale and offset of each level between).
	static Vector3 ToAncestor(Transform t, Transform ancestor, Vector3 p)
	{
		for (; t != null && t != ancestor; t = t.parent)
		{
			p = t.localRotation * Vector3.Scale(p, t.localScale) + t.localPosition;
		}
		return p;
	}
}
