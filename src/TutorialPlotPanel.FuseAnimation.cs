/*
 * A coroutine that plays the tutorial's fuse effect on the unit panel. It loads a white-circle
 * overlay and flashes a growing effect over the target image. Each material slot then fades into
 * an overlay that slides to the target. The overlays are cleared, a shadow copy of the target
 * pulses, and finally the panel re-renders and clicks are re-enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class TutorialPlotPanel : MonoBehaviour {

	enum BgType { BG, CG}

	IEnumerator animateTutorialFuse ()
	{
		GameObject Effect = null;
		ResourceRequest requestOverlay = Resources.LoadAsync<GameObject> ("Main/Unit/UnitOverlayWhiteCircle");
		yield return requestOverlay;

		// This delegate runs 0.3 s after loading, alongside the material loop below; Effect is
		// only assigned here, so it stays null until then.
		Utils.DoNextSecs (0.3f, delegate {
			Effect = Instantiate (requestOverlay.asset) as GameObject;
			Effect.name = "Effect";
			Effect.GetComponent<UISprite> ().alpha = 0;
			Effect.transform.parent = UnitPanel.instance.UnitFuse.TargetImage.transform;
			Effect.transform.localScale = Vector3.zero;
			Effect.transform.localPosition = new Vector3 (0, 25);
			TweenScale.Begin (Effect, 0.8f, Vector3.one * 20).method = UITweener.Method.EaseOut;
			TweenAlpha.Begin (Effect, 0.4f, 1).method = UITweener.Method.EaseOut;
			SoundManager.SFX.Play (SoundManager.SFX.Warp);

			Utils.DoNextSecs (0.4f, delegate {
				TweenAlpha.Begin (UnitPanel.instance.UnitFuse.OverlayWhite.gameObject, 0.4f, 1);
			});
		});

		// Accumulates the waits so the delay before the shadow pulse is padded to 1.5 s; for
		// example, three materials give 3 × 0.2 + 0.4 = 1.0, so 0.5 s more is waited.
		float sumTime = 0;
		List<Transform> materials = UnitPanel.instance.UnitFuse.MaterialGrid.GetChildList ();
		foreach (Transform material in materials) {
			GameObject Overlay = Instantiate (requestOverlay.asset) as GameObject;
			Overlay.GetComponent<UISprite> ().alpha = 0;
			Overlay.transform.parent = UnitPanel.instance.UnitFuse.TargetImage.transform;
			Overlay.transform.localScale = Vector3.one * 2;
			Overlay.transform.position = material.position;
			yield return null;
			TweenAlpha.Begin (Overlay, 0.2f, 1);
			TweenAlpha.Begin (material.gameObject, 0.2f, 0);
			yield return new WaitForSeconds (0.2f);
			sumTime += 0.2f;
			TweenPosition.Begin (Overlay, 0.4f, new Vector3 (0, 25)).method = UITweener.Method.EaseOut;
		}

		yield return new WaitForSeconds (0.4f);
		sumTime += 0.4f;

		int ChildCount = UnitPanel.instance.UnitFuse.TargetImage.transform.childCount;
		// Destroys every child of the target image except those named Effect or Chain; Unity's
		// Destroy takes effect at frame end, so GetChild indices stay valid during the loop.
		for (int i = 0; i < ChildCount; i++) {
			GameObject Child = UnitPanel.instance.UnitFuse.TargetImage.transform.GetChild (i).gameObject;
			switch (Child.name) {
			case "Effect":
			case "Chain":
				continue;
			}
			Destroy (Child);
		}
		yield return new WaitForSeconds (1.5f - sumTime);
		Destroy (Effect);
		UnitPanel.instance.UnitFuse.OverlayWhite.alpha = 0;
		// The shadow copy starts at double scale and double local position, then shrinks back onto
		// the target while fading out.
		GameObject ShadowImage = Instantiate (UnitPanel.instance.UnitFuse.TargetImage.gameObject) as GameObject;
		ShadowImage.GetComponent<UI2DSprite> ().alpha = 0.5f;
		ShadowImage.transform.parent = UnitPanel.instance.UnitFuse.TargetImage.transform.parent;
		ShadowImage.transform.localScale = Vector3.one * 2;
		ShadowImage.transform.localPosition = UnitPanel.instance.UnitFuse.TargetImage.transform.localPosition * 2;
		yield return null;
		SoundManager.SFX.Play (SoundManager.SFX.Success);
		TweenAlpha.Begin (ShadowImage, 0.5f, 0).method = UITweener.Method.EaseInOut;
		TweenScale.Begin (ShadowImage, 0.5f, Vector3.one).method = UITweener.Method.EaseInOut;
		TweenPosition.Begin (ShadowImage, 0.5f, UnitPanel.instance.UnitFuse.TargetImage.transform.localPosition).method = UITweener.Method.EaseInOut;
		yield return new WaitForSeconds (0.25f);
		Destroy (ShadowImage);
		instance.Render ();
		instance.canClick = true;
	}
}
