/*
 * A clickable tutorial pointer: Show places and reveals it, and a click hides it and then runs the
 * callback stored by SetOnClick.
 */
using UnityEngine;
using System;

public class TutorialCursor : MonoBehaviour {

	EventDelegate OnClickCallback;
	bool ClearCb;

	void OnClick ()
	{
		Hide ();
		EventDelegate callback = OnClickCallback;
		if (callback != null) {
			callback.Execute ();
			// With clearCb true, the default of the one-argument overload, the delegate is cleared
			// after it runs.
			if (ClearCb) {
				callback.Clear ();
			}
		}
	}

	public void SetOnClick(Action cb) {
		SetOnClick (cb, true);
	}

	public void SetOnClick(Action cb, bool clearCb) {
		OnClickCallback = new EventDelegate (cb.Invoke);
		OnClickCallback.oneShot = true;
		ClearCb = clearCb;
	}

	public void Show (Vector3 position)
	{
		Show (position, new Quaternion());
	}

	public void Show (Vector3 position, Quaternion rotation)
	{
		Utils.Show (gameObject);
		transform.position = position;
		transform.localRotation = rotation;
	}

	public void Hide ()
	{
		Utils.Hide (gameObject);
	}

}
