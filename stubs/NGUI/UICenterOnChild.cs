// Stand-in for NGUI (a Unity UI plug-in): UICenterOnChild, which brings a child of a scroll view's grid
// to the middle. Written from the game's calls; not NGUI's code. Centering moves nothing here: it records
// the child and tells onCenter, then onFinished, as the finished spring would. It registers itself as its
// scroll view's centerOnChild and, when it starts, centres on the active child nearest the view's middle.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;

	// The child last centred on.
	public GameObject centeredObject { get { return mCenteredObject; } }

	void Start()
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (scrollView != null) scrollView.centerOnChild = this;
		Vector3 middle = scrollView != null ? scrollView.transform.position : transform.position;
		Transform nearest = null;
		float best = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			float distance = (child.position - middle).sqrMagnitude;
			if (distance < best) { best = distance; nearest = child; }
		}
		CenterOn(nearest);
	}

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		mCenteredObject = target.gameObject;
		if (onCenter != null) onCenter(mCenteredObject);
		if (onFinished != null) onFinished();
	}
}
