/*
 * Logs the local position on Awake, then logs it and pauses the editor on any frame where it
 * differs from the last value.
 */
using UnityEngine;

public class TestPositionChange : MonoBehaviour {
  private Vector3 Current;
  void Awake() {
		Current = transform.localPosition;
    Debug.Log(Current.ToString());
  }
	void Update () {
		if (transform.localPosition != Current) {
			Current = transform.localPosition;
			Debug.Log(Current.ToString());
      Debug.Break();
		}
	}
}
