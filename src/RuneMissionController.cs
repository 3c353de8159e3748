/*
 * Runs a rune delivery mission over a set of RuneWaypoints. The master client picks a random
 * inactive waypoint and sends its index to all clients through SetActiveWaypointSynced, which
 * activates that one and deactivates the rest. Index -1 deactivates every waypoint when the
 * mission completes. A deposit sends DepositRuneSynced, which finds the player by PhotonView ID,
 * credits one item through the ItemCollectionManager on this GameObject and plays the waypoint's
 * deposit particles on every client.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;

public class RuneMissionController : MonoBehaviourPun
{
    [SerializeField]
    private RuneWaypoint[] runeWaypoints;

    ItemCollectionManager itemCollectionManager;

    private void Start()
    {
        itemCollectionManager = GetComponent<ItemCollectionManager>();

        GameController.I.missionC.completeMissionEvent.AddListener(EndMission);

        ChangeActiveWaypoint();
    }

    public void ChangeActiveWaypoint()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        //Get list of inactive waypoints
        List<int> inactiveWaypointIndexes = new List<int>();
        for (int i = 0; i < runeWaypoints.Length; i++)
        {
            // The currently active waypoint is left out, so the next pick is always a different
            // one when another exists.
            if (!runeWaypoints[i].isActivated)
            {
                inactiveWaypointIndexes.Add(i);
            }
        }

        //If all waypoints are active, something bad happened
        int nextWaypointIndex = 0;
        // When no waypoint is inactive, index 0 is sent anyway after the error is logged.
        if(inactiveWaypointIndexes.Count > 0)
        {
            int random = Random.Range(0, inactiveWaypointIndexes.Count);
            nextWaypointIndex = inactiveWaypointIndexes[random];
        }
        else
        {
            Debug.LogError("Trying to change active rune waypoint but no inactive waypoints found");
        }

        photonView.RPC("SetActiveWaypointSynced", RpcTarget.All, nextWaypointIndex);
    }

    private void DisableAllWaypoints()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        // -1 matches no index, so every waypoint is turned off.
        photonView.RPC("SetActiveWaypointSynced", RpcTarget.All, -1);
    }

    [PunRPC]
    private void SetActiveWaypointSynced(int waypointIndex)
    {
        for(int i = 0; i < runeWaypoints.Length; i++)
        {
            if(i == waypointIndex)
            {
                runeWaypoints[i].ToggleWaypointActivation(true);
            }
            else
            {
                runeWaypoints[i].ToggleWaypointActivation(false);
            }
        }
    }

    public void DepositRune(RuneWaypoint waypoint, PlayerController player)
    {
        // -1 tells the RPC handler to credit no one.
        int playerPhotonID = -1;

        //PROVISIONAL: I noticed that sometimes there is no player controller on this client when this is called
        if(player != null)
        {
            playerPhotonID = player.photonView.ViewID;
        }
       
        int waypointIndex = System.Array.IndexOf(runeWaypoints, waypoint);
        // A waypoint not found in the array gives -1, which becomes 255 as a byte. The handler's
        // bounds check then skips the particles.
        photonView.RPC("DepositRuneSynced", RpcTarget.All, (byte)waypointIndex, playerPhotonID);

        //Destroy package for player who was carrying it
        player.packageBeingCarried.DropAndDestroy();
    }

    [PunRPC]
    private void DepositRuneSynced(byte waypointID, int playerPhotonID)
    {
        PlayerController playerWhoDeposited = null;
        if (playerPhotonID >= 0)
        {
            PhotonView view = PhotonView.Find(playerPhotonID);
            if (view != null)
            {
                playerWhoDeposited = view.GetComponent<PlayerController>();
            }
        }

        if (playerWhoDeposited)
        {
            // Each deposit adds one item for the depositing player on every client.
            itemCollectionManager.UpdateItemCounts(1, playerWhoDeposited);
        }
        
        if (waypointID < runeWaypoints.Length)
        {
            runeWaypoints[waypointID].depositParticles.Play();
        }
    }

    private void EndMission()
    {
        DisableAllWaypoints();
    }

    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(EndMission);
    }
}
