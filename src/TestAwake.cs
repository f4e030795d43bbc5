/*
 * Logs on Awake, optionally with the local position, then pauses the editor.
 */
using UnityEngine;

public class TestAwake : MonoBehaviour {
  public bool LogLocalPosition;

  void Awake() {
    if (LogLocalPosition) {
      Debug.Log(transform.localPosition.ToString());
    }
    Debug.Log("Awaked");
    Debug.Break();
  }
}
