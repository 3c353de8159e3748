/*
 * Triggering the mod loads the special ammo prefab into the player ship's first ammo dispenser and
 * outlines that dispenser. Nothing happens without a game controller, a player ship or a first
 * dispenser.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Ammo Mod")]
public class AmmoMod : Mod
{
    [Header("Ammo Mod")]
    [SerializeField] private GameObject specialAmmoPrefab;

    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I && GameController.I.variables.playerShip && GameController.I.variables.playerShip.ammoDispensers[0])
        {
            Dispenser dispenser = GameController.I.variables.playerShip.ammoDispensers[0] as Dispenser;
            dispenser.ToggleSpecialPackage(true, specialAmmoPrefab);
            HighlightInteractable(dispenser);
        }
    }
}
