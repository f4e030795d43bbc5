/*
 * Deactivates its own object when Hide is called, leaving it in the scene rather than destroying
 * it.
 */
using UnityEngine;

public class RolloAnimationDestroy : MonoBehaviour {


    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
