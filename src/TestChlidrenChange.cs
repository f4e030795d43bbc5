/*
 * Logs and pauses the editor whenever this transform's children change.
 */
using UnityEngine;

public class TestChlidrenChange : MonoBehaviour {
	void OnTransformChildrenChanged () {
    Debug.Log("ChildrenChanged");
    Debug.Break();
	}
}
