/*
 * Master-client service that keeps one chase bot at a time on the player ship. After a delay it
 * spawns a bot as a room object at a random interior floor point and listens for its pickup. Each
 * pickup schedules the next spawn and tells every client to count the collected item. When the
 * mission completes or the map opens, it removes the live bot, cancels any pending spawn and
 * unsubscribes.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChaseBotSpawner : MonoBehaviourPun
{
    [SerializeField]
    GameObject chaseBotPrefab;
    [SerializeField]
    ItemCollectionManager collectionManager;

    [SerializeField]
    float delayBetweenChaseBots = 1.5f;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    ChaseBotPackage currentlyActiveChaseBot;

    IEnumerator spawnCo;

    void Start()
    {
        // Non-master clients never spawn or subscribe; they only receive the
        // UpdateItemCountsSynced RPC.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        spawnCo = SpawnAfterDelay();
        StartCoroutine(spawnCo);

        GameController.I.missionC.completeMissionEvent.AddListener(EndMission);
        GameController.I.missionC.openMap.AddListener(EndMission);
    }

    IEnumerator SpawnAfterDelay()
	{
        if (delayBetweenChaseBots > 0f)
        {
            yield return new WaitForSeconds(delayBetweenChaseBots);
        }

        SpawnChaseBot();
        spawnCo = null;

        yield return null;
	}

    void SpawnChaseBot()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Find random location on ship
        int locationCount = GameController.I.variables.playerShip.interiorFloorPointsParent.childCount;
        // Random.Range with integers excludes the upper bound, so any child index from 0 to
        // childCount - 1 can be chosen.
        int locationIndex = Random.Range(0, locationCount);

        Vector3 location = GameController.I.variables.playerShip.interiorFloorPointsParent.GetChild(locationIndex).position;

        // Spawn bot there
        ChaseBotPackage package = PhotonNetwork.InstantiateRoomObject(chaseBotPrefab.name, location, Quaternion.identity).GetComponent<ChaseBotPackage>();
        package.pickupEvent.AddListener(BotWasCollected);
        currentlyActiveChaseBot = package;
    }

    public void BotWasCollected(Character character)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        spawnCo = SpawnAfterDelay();
        StartCoroutine(spawnCo);

        int playerPhotonID = -1;
        if (character != null)
        {
            playerPhotonID = character.photonView.ViewID;
        }
        // -1 tells receivers that no player is credited.
        photonView.RPC("UpdateItemCountsSynced", RpcTarget.All, playerPhotonID);
    }

    [PunRPC]
    void UpdateItemCountsSynced(int characterPhotonID)
    {
        PlayerController playerWhoPickedItUp = null;
        if (characterPhotonID >= 0)
        {
            playerWhoPickedItUp = PhotonView.Find(characterPhotonID).GetComponent<PlayerController>();
        }

        // Updates stats, missions, etc
        collectionManager.UpdateItemCounts(1, playerWhoPickedItUp, null);
    }

    void EndMission()
    {
        if (currentlyActiveChaseBot)
        {
            currentlyActiveChaseBot.DropAndDestroy();
        }

        if (spawnCo != null)
        {
            StopCoroutine(spawnCo);
        }

        GameController.I.missionC.completeMissionEvent.RemoveListener(EndMission);
        // Listeners are removed so a later event does not call EndMission again.
        GameController.I.missionC.openMap.RemoveListener(EndMission);
    }
}
