/*
 * Swaps which assigned objects are shown: ChangeJumpToIdle turns off the Animator and trades Jump
 * for Idle, and HitBlowAway trades Idle for Hit and its particle object.
 */
using UnityEngine;

public class RolloAnimation : MonoBehaviour {

    public GameObject Jump, Idle, Hit, HitParticle;

    public void ChangeJumpToIdle() {
        
        // GetComponent returns null when no Animator is attached, and the next line then throws
        // before any object is swapped.
        Animator anim = GetComponent<Animator>();
        anim.enabled = false;

        Jump.SetActive(false);
        Idle.SetActive(true);
    }

    public void HitBlowAway() {
        Idle.SetActive(false);
        Hit.SetActive(true);
        HitParticle.SetActive(true);
    }
}
