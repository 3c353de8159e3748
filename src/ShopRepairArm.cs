/*
 * Spreads a repair of the player's ship over a fixed number of arm touches and plays random arm
 * sounds. TouchPoint handles one touch and works out the per-touch share on its first call. The
 * share is then cached, so the health missing at the first touch sets the amount for every later
 * touch.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopRepairArm : MonoBehaviour
{
    [Header("Repairing")]
    [SerializeField][Tooltip("How many times the repair arm touches the player's ship")] int numberOfTouchPoints = 5;
    [SerializeField] bool repairGreyHealth;

    [Header("SFX")]
    [EventRef] public string[] armMoveSounds;
    [EventRef] public string[] armRepairSounds;

    [Header("Debug")]
    [ReadOnly][SerializeField] float repairAmountPerTouch;

    private void Start()
    {
        
    }

    /// <summary>
    /// Grey mode repairs the whole gap up to max, while the other mode leaves grey damage out. With
    /// max 100, current 40, grey 20 and 5 touches, grey mode gives 60/5 = 12 per touch and the
    /// other mode gives 40/5 = 8.
    /// </summary>
    private void CalculateRepairAmountPerTouch()
    {
        float repairAmount = 0;

        if (repairGreyHealth)
        {
            repairAmount = GameController.I.variables.playerShip.health.maxHullHealth - GameController.I.variables.playerShip.health.currentHullHealth;
        }
        else
        {
            repairAmount = GameController.I.variables.playerShip.health.maxHullHealth - GameController.I.variables.playerShip.health.currentGreyDamage - GameController.I.variables.playerShip.health.currentHullHealth;
        }

        repairAmountPerTouch = repairAmount / numberOfTouchPoints;
    }

    public void TouchPoint()
    {
        if (repairAmountPerTouch == 0) CalculateRepairAmountPerTouch();

        PlayArmRepairSound();

        if (repairGreyHealth)
        {
            GameController.I.variables.playerShip.health.currentGreyDamage = 0;
        }

        GameController.I.variables.playerShip.health.RepairDamage(repairAmountPerTouch, true, true);
    }

    public void PlayArmMoveSound()
    {
        if (armMoveSounds.Length == 0) return;

        int random = Random.Range(0, armMoveSounds.Length);

        AudioController.I.PlayOneShot(armMoveSounds[random], transform, Ship.Type.none);
    }

    public void PlayArmRepairSound()
    {
        if (armRepairSounds.Length == 0) return;

        int random = Random.Range(0, armRepairSounds.Length);

        AudioController.I.PlayOneShot(armRepairSounds[random], transform, Ship.Type.none);
    }
}
