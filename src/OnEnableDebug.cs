/*
 * Logs the object's name at error level each time it is enabled.
 */
using UnityEngine;

public class OnEnableDebug : MonoBehaviour {
    void OnEnable()
    {
        Debug.LogError("OnEnable " + gameObject.name);
    }
}
