/*
 * When the mission completes, sends each active enemy ship that has movesIntoPosition set to a
 * point 100 units further along negative z. It also stops its bots' guns from searching for
 * targets, deactivates any interactable they were using and sets them idle. Two seconds later
 * DestroyShips network-destroys every non-null ship in the list, including ones that never moved,
 * and clears the list. The listener is added on enable and removed on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using MoreMountains.Tools;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SurvivalMissionController : MonoBehaviour
{
    private void OnEnable()
    {
        GameController.I.missionC.completeMissionEvent.AddListener(EndMission);
    }

    public void EndMission()
    {
        List<Ship> ships = GameController.I.variables.activeEnemyShips;

        for(int i = 0; i < ships.Count; i++)
        {
            if(ships[i] != null && ships[i].shipMoveIntoPosition.movesIntoPosition)
            {
                // The destination is the ship's current position shifted 100 units along negative
                // z.
                ships[i].shipMoveIntoPosition.MoveToPosition(0, true, ships[i].transform.position + new Vector3(0, 0, -100));

                //change bots to idle state
                if(ships[i].botController.bots.Count > 0)
                {
                    for(int j = 0; j < ships[i].botController.bots.Count; j++)
                    {
                        if(ships[i].botController.bots[j].gunModule) ships[i].botController.bots[j].gunModule.canSeachForTargetShips = false;
                        if(ships[i].botController.bots[j].interactableBeingUsed != null) ships[i].botController.bots[j].interactableBeingUsed.Deactivate();

                        ships[i].botController.bots[j].ChangeCharacterState(Character.State.idle, false);
                    }
                }
            }
        }

        // DestroyShips is called by name, so renaming that method without updating this string
        // stops the cleanup. The two seconds let the ships start moving before they are destroyed.
        Invoke("DestroyShips", 2f);
    }

    void DestroyShips()
    {
        List<Ship> ships = GameController.I.variables.activeEnemyShips;

        if(ships.Count > 0)
        {
            for(int i = 0; i < ships.Count; i++)
            {
                // Null entries are skipped. PhotonNetwork.Destroy removes each ship across the
                // network.
                if(ships[i] != null) PhotonNetwork.Destroy(ships[i].gameObject);
            }
        }

        // Cleared after the loop, so no destroyed ship stays referenced.
        GameController.I.variables.activeEnemyShips.Clear();
    }

    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(EndMission);
    }
}
