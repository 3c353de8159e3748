/*
 * Defines a mod asset whose effect, after the base effect, switches the player ship's medbed to
 * instant teleport when both exist.
 */
using UnityEngine;

[CreateAssetMenu(menuName = ("Mods/Respawn Mod"))]
public class RespawnMod : Mod
{
    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I && GameController.I.variables.playerShip && GameController.I.variables.playerShip.medbed)
            GameController.I.variables.playerShip.medbed.ToggleInstantTeleport(true);
    }
}
