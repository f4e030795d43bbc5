/*
 * Pauses the editor each time this component is enabled.
 */
using UnityEngine;

public class TestEnable : MonoBehaviour {
	void OnEnable () {
    Debug.Break();
	}
}
