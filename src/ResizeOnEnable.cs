/*
 * Sets uniform scale to the game manager's vertical grid scale whenever enabled.
 */
using UnityEngine;

public class ResizeOnEnable : MonoBehaviour {
	void OnEnable () {
		transform.localScale = Vector3.one * GameManager.instance.getGridScaleY;
	}
}
