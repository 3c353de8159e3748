/*
 * Completes the mission once every child ship has begun dying. On enable it subscribes to each
 * child's death-start event. Each event checks isDead on all children, and only when none is alive
 * does it wait 2.5 seconds, destroy this object locally and complete the mission.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiShipParent : Ship
{
    [Header("Multi-Ship Parent")]
    public Ship[] childShips;

    [Header("Debug")]
    [ReadOnly] [Tooltip("Which sub-ship is currently visible to the player")] public int currentChildShipIndex;

    public override void OnEnable()
    {
        base.OnEnable();
        for (int i = 0; i < childShips.Length; i++)
            childShips[i].health.shipStartDeath.AddListener(new UnityEngine.Events.UnityAction(DieIfAllChildShipsAreDead));
    }

    private void DieIfAllChildShipsAreDead()
    {
        bool destroySelf = true;
        for (int i = 0; i < childShips.Length; i++)
        {
            // One living child is enough to stop the check.
            if (childShips[i].health.isDead == false)
            {
                destroySelf = false;
                break;
            }
        }

        if (destroySelf)
            StartCoroutine(Die());
    }

    private IEnumerator Die()
    {
        yield return new WaitForSeconds(2.5f);
        Destroy(gameObject);

        GameController.I.missionC.CompleteMission(true);

        yield return null;
    }

    [PunRPC]
    private void CheckInteractablePVIDsSynced(int[] pvIDs)
    {

    }
}
