/*
 * Plays the repair hammer sound when an animation event calls PlayHammerSound, and rumbles the
 * owning player's controller if that option is on; the Ship and PlayerController are looked up in
 * the parents once and then cached.
 */
using UnityEngine;

/// <summary>
/// Referenced as an animation event to play a sound
/// </summary>
public class CharacterAnimationSound : MonoBehaviour
{
    //sounds

    [FMODUnity.EventRef]
    public string repairHammerHit = "";

    #region main functions

    //repair hammer hit event
    public void PlayHammerSound()
    {
        //sfx
        AudioController.I.PlayOneShot(repairHammerHit, this.transform, ship.shipType);

        // With no PlayerController above this object, or with rumble turned off, only the sound
        // plays; while nothing is found, the parent lookup runs again on each call.
        if (player && player.input && player.input.rumbleOnRepairHit)
        {
            player.input.RumbleController(PlayerInputController.RumbleIntensity.low, PlayerInputController.RumbleDuration.low);
        }
    }
    #endregion // main functions

    #region get/set properties

    Ship _ship;
    private Ship ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponentInParent<Ship>();
            }

            return _ship;
        }
    }

    PlayerController _player;
    PlayerController player
    {
        get
        {
            if (_player == null)
            {
                _player = GetComponentInParent<PlayerController>();
            }

            return _player;
        }
    }

    #endregion // get/set properties
}
