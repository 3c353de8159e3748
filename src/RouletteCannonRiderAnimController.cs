/*
 * Puts the rider's Animator into the Sitting state when it is enabled.
 */
using UnityEngine;

public class RouletteCannonRiderAnimController : MonoBehaviour {
    private Animator anim;

    private void OnEnable() {
        anim = GetComponent<Animator>();
        anim.SetBool("Sitting", true);
    }
}
