/*
 * Logs a message and pauses the editor each time Unity validates this component.
 */
using UnityEngine;

public class TestValidate : MonoBehaviour
{

    void OnValidate()
    {
        Debug.Log("Validated");
        Debug.Break();
    }

}
