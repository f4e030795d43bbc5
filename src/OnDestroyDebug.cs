/*
 * Logs an error-level message whenever this component is destroyed.
 */
using UnityEngine;

public class OnDestroyDebug : MonoBehaviour
{
    void OnDestroy()
    {
        Debug.LogError("OnDestroyDebug");
    }
}
