// Stand-in for NGUI (a Unity UI plug-in): UI2DSpriteAnimation, which shows its sprites one after the
// other on the UI2DSprite of its object. Written from the game's calls; not NGUI's code. Frames advance on
// the engine's virtual clock; a run that doesn't loop stops after its last frame and calls
// OnAnimationComplete.
using System;
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
	public int framerate = 20;
	public bool ignoreTimeScale = true;
	public bool loop = true;
	public Sprite[] frames = new Sprite[0];

	public Action OnAnimationComplete;

	int mIndex = 0;
	float mUpdate = 0f;
	bool mActive = true;

	void Update()
	{
		if (!mActive || framerate == 0) return;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (mUpdate > time) return;
		mUpdate = time + Mathf.Abs(1f / framerate);

		if (frames == null || mIndex >= frames.Length - 1)
		{
			if (!loop)
			{
				mActive = false;
				if (OnAnimationComplete != null) OnAnimationComplete();
				return;
			}
			mIndex = 0;
		}
		else mIndex++;
		UpdateSprite();
	}

	void UpdateSprite()
	{
		if (frames == null || mIndex >= frames.Length) return;
		UI2DSprite[] found = GetComponents<UI2DSprite>();
		if (found.Length > 0) found[0].sprite2D = frames[mIndex];
	}

	public void Play()
	{
		mActive = true;
		enabled = true;
	}

	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mUpdate = (ignoreTimeScale ? Time.unscaledTime : Time.time) + Mathf.Abs(1f / framerate);
		UpdateSprite();
	}
}
