/*
 * Defines a mod asset whose effect makes the ship's first toolbox dispenser offer
 * specialToolboxPrefab as a special package and highlights it. It runs on every client, and only
 * the dispenser at index 0 is used.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = ("Mods/Toolbox Mod"))]
public class ToolboxMod : Mod
{
    [Header("Toolbox Mod")]
    [SerializeField] GameObject specialToolboxPrefab;

    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (GameController.I && GameController.I.variables.playerShip)
        {
            if (GameController.I.variables.playerShip.toolboxDispensers[0])
            {
                Dispenser toolboxDispenser = GameController.I.variables.playerShip.toolboxDispensers[0] as Dispenser;
                toolboxDispenser.ToggleSpecialPackage(true, specialToolboxPrefab);

                HighlightInteractable(toolboxDispenser);
            }
        }
    }
}
