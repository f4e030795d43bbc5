/*
 * Shows a character either as three layered sprites (body, arm and face) or as one whole image,
 * and grays it out when it is not in focus.
 */
using UnityEngine;

public class Actor : MonoBehaviour {
	public UI2DSprite Body, Arm, Face;
	public string Name;
	[HideInInspector]
	public string CurrentEmotion = "default";
	
	public void SetPart (Sprite body, Sprite arm, Sprite face) {
		Body.sprite2D = body;
		Body.MakePixelPerfect(false);
		Arm.sprite2D = arm;
		Arm.MakePixelPerfect(false);
		Face.sprite2D = face;
		Face.MakePixelPerfect(false);
	}

	public void SetImage (Sprite img) {
		Body.sprite2D = img;
		Body.MakePixelPerfect();
		Arm.sprite2D = null;
		Face.sprite2D =  null;
	}

	/// <summary>
	/// Focused actors are white at depth 7 to 9 (10 for a single image). Unfocused ones are gray at
	/// 3 to 5 (or 6), so a focused actor draws above an unfocused one.
	/// </summary>
	public void Focus (bool isFocus, bool hasPart) {
		if (isFocus) {
			Body.color = Color.white;
			Arm.color = Color.white;
			Face.color = Color.white;

			if (hasPart) {
				Body.depth = 7;
				Arm.depth = 8;
				Face.depth = 9;
			} else {
				Body.depth = 10;
			}
		} else {
			Body.color = Color.gray;
			Arm.color = Color.gray;
			Face.color = Color.gray;

			if (hasPart) {
				Body.depth = 3;
				Arm.depth = 4;
				Face.depth = 5;
			} else {
				Body.depth = 6;
			}
		}
	}

	void OnDisable () {
	}
}
