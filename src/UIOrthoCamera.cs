using UnityEngine;

/// <summary>
/// This script makes it convenient to work with an orthographic camera by making it's rectangle's height be "1".
/// This means that if you decide to make your sprites pixel-sized, all you have to do is make their scale be "1",
/// and you're all set.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Orthographic Camera")]
[ExecuteInEditMode]
public class UIOrthoCamera : MonoBehaviour
{
	Camera mCam;
	Transform mTrans;

	/// <summary>
	/// Cache the camera.
	/// </summary>

	void Start ()
	{
		mCam = GetComponent<Camera>();
		mTrans = transform;
		// The size set in Update only has an effect on an orthographic camera.
		mCam.orthographic = true;
	}

	/// <summary>
	/// Update the size every frame.
	/// </summary>

	void Update ()
	{
		// Half the viewport height in pixels, times scale; a full-height rect on 768 pixels at
		// scale 1 gives 384.
		float orthoSize = ((mCam.rect.yMax * Screen.height) - (mCam.rect.yMin * Screen.height)) * 0.5f * mTrans.lossyScale.y;
		// The size is only assigned when it has actually changed.
		if (!Mathf.Approximately(mCam.orthographicSize, orthoSize)) mCam.orthographicSize = orthoSize;
	}
}
