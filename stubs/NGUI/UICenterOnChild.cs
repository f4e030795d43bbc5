// Stand-in for NGUI (a Unity UI plug-in): UICenterOnChild, which brings a child of a scroll view's grid
// to the middle. Written from the game's calls; not NGUI's code. Centering moves nothing here: it records
// the child and tells onCenter, then onFinished, as the finished spring would.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;

	// The child last centred on.
	public GameObject centeredObject { get { return mCenteredObject; } }

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		mCenteredObject = target.gameObject;
		if (onCenter != null) onCenter(mCenteredObject);
		if (onFinished != null) onFinished();
	}
}
