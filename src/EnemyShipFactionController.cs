using UnityEngine;

public class EnemyShipFactionController : MonoBehaviour
{
    [Header("Debug")] // -----------------------------------------
    [Tooltip("Debug tool to override any procedural faction selection with a specific one set here")]
    [SerializeField] private ShipFaction.Faction overrideFaction;

    public ShipFaction.Faction GetEnemyFaction()
	{
        // none means no override; the procedural result is always the same faction.
        if (overrideFaction != ShipFaction.Faction.none)
		{
            return overrideFaction;
		}

        return ShipFaction.Faction.norg;
	}
}
