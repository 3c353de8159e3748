/*
 * Shows the decoration set that matches a ship's faction. EnableDecorations hides every set, then
 * activates the one for the given faction if it is assigned.
 */
using UnityEngine;

public class HullBreachDecorations : MonoBehaviour
{
    [SerializeField] GameObject norgDecorations;
    [SerializeField] GameObject pirateDecorations;
    [SerializeField] GameObject merchantDecorations;

    public void EnableDecorations(ShipFaction.Faction toFaction)
    {
        norgDecorations.SetActive(false);
        pirateDecorations.SetActive(false);
        if (merchantDecorations != null)
            merchantDecorations.SetActive(false);

        if (toFaction == ShipFaction.Faction.norg && norgDecorations != null)
            norgDecorations.SetActive(true);
        else if (toFaction == ShipFaction.Faction.pirate && pirateDecorations != null)
            pirateDecorations.SetActive(true);
        else if (toFaction == ShipFaction.Faction.merchant && merchantDecorations != null)
            merchantDecorations.SetActive(true);
    }
}
