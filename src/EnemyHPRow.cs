/*
 * Re-lays out the attached UIGrid each time the object is enabled.
 */
using UnityEngine;

public class EnemyHPRow : MonoBehaviour {

    void OnEnable()
    {
        GetComponent<UIGrid>().Reposition();
    }
}
