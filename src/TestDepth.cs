/*
 * Logs the UIPanel depth on Awake and pauses the editor, then logs each depth change detected per
 * frame.
 */
using UnityEngine;

public class TestDepth : MonoBehaviour {
  int current;
  void Awake() {
    current = gameObject.GetComponent<UIPanel>().depth;
    Debug.Log(current);    
    Debug.Break();
  }
	void Update () {
    if (current != gameObject.GetComponent<UIPanel>().depth) {
      current = gameObject.GetComponent<UIPanel>().depth;
      Debug.Log(current);
    }
	}
}
