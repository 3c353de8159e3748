/*
 * When bots are switched on, this extends the base behaviour by starting trench scrolling at full
 * speed, hiding the space fog and starting mothership survival.
 */
using Photon.Pun;
using UnityEngine;

public class MothershipMoveIntoPosition : ShipMoveIntoPosition
{
    [Header("Child Ships")]
    public Vector3 childShipCustomMovePosition = Vector3.zero;
    [Tooltip("With the exception of the first, how long should the child ship wait before moving into position")]
    public float nextChildShipMoveDelay = 1f;

    private BossMothership mothership;

    private void OnEnable()
    {
        mothership = GetComponent<BossMothership>();
    }

    public override void ToggleBots(bool on)
    {
        base.ToggleBots(on);
        // Switching bots off only runs the base behaviour.
        if (!on) return;
        GetComponent<MothershipBackgroundScroller>().ToggleScrolling(true, false);
        
        GameController.I.variables.background.spaceFog.SetActive(false);
        mothership.StartSurvival();
    }
}
