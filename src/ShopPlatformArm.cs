/*
 * Plays the arm's move and lock sound events at the arm's transform when its animation events call
 * these two methods.
 */
using UnityEngine;
using FMODUnity;

public class ShopPlatformArm : MonoBehaviour
{
    [Tooltip("The sound played as the arm moves into position"), EventRef] public string armMoveSound = "";
    [Tooltip("The sound played as the arm locks into its final position"), EventRef] public string armLockSound = "";

    // Called in animation events
    public void PlayArmMoveSound(){
        AudioController.I.PlayOneShot(armMoveSound, this.transform, Ship.Type.none);
    }

    public void PlayArmLockSound(){
        AudioController.I.PlayOneShot(armLockSound, this.transform, Ship.Type.none);
    }
}
