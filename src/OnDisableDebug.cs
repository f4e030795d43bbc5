/*
 * Logs the object's name at error level each time it is disabled.
 */
using UnityEngine;

public class OnDisableDebug : MonoBehaviour {

	void OnDisable ()
    {
        Debug.LogError("OnDisable " + gameObject.name);
	}	
}
