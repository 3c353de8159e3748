/*
 * Triggering the mod switches on bomb bouncing through the player ship's bomb bounce controller,
 * if a player ship exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Bomb Mod")]
public class BombMod : Mod
{
    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I.variables && GameController.I.variables.playerShip)
        {
            GameController.I.variables.playerShip.bombBounceController.ToggleBombBounce(true);
        }
    }
}
