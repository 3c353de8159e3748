/*
 * Triggering the mod arms auto-extinguish on the player ship's extinguish controller, which
 * spreads the setting to every client.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Extinguish Mod")]
public class ExtinguishMod : Mod
{
    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I.variables && GameController.I.variables.playerShip)
        {
            GameController.I.variables.playerShip.extinguishController.ToggleAutoExtinguish(true);
        }
    }
}
