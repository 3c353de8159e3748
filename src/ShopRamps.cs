/*
 * Gives animation events three methods that play the ramp's fall, extend and lock sound events at
 * the ramp's transform, each passed Ship.Type.none, in whatever order the animation fires them.
 */
using UnityEngine;
using FMODUnity;

public class ShopRamps : MonoBehaviour
{
    [Tooltip("The sound played as the ramp rotates into position"), EventRef] public string rampFallSound = "";
    [Tooltip("The sound played as the ramp extends towards the players' ship"), EventRef] public string rampExtendSound = "";
    [Tooltip("The sound played as the ramp locks into its final position"), EventRef] public string rampLockSound = "";

    // Called in animation events
    public void PlayRampFallSound(){
        AudioController.I.PlayOneShot(rampFallSound, this.transform, Ship.Type.none);
    }

    public void PlayRampExtendSound(){
        AudioController.I.PlayOneShot(rampExtendSound, this.transform, Ship.Type.none);
    }

    public void PlayRampLockSound(){
        AudioController.I.PlayOneShot(rampLockSound, this.transform, Ship.Type.none);
    }
}
