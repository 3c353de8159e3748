/*
 * On the master client at start, replaces an installed interactable with a chosen shop item,
 * reading both from the HUD dialogue panel. The coroutine first deactivates the old item. It then
 * waits until no character uses it and the master client controls its photon view. Finally it
 * builds stats for the new prefab at the rarity for the current world and puts the new item into
 * the old item's slot. If either item is missing, the swap is logged and nothing happens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using FMODUnity;
using Photon.Pun;
using TMPro;
using MoreMountains.Tools;

public class SwapEncounterController : MonoBehaviour
{
    void Start()
    {
        if(!PhotonNetwork.IsMasterClient) return;

        ShopItem toItem = GameController.I.variables.hud.dialoguePanel.possibleSwapToItem;
        Interactable fromItem = GameController.I.variables.hud.dialoguePanel.possibleSwapFromInteractable;

        if(fromItem == null || toItem == null)
        {
            Debug.LogError("Starting swap encounter with no from/to item");
            return;
        }

        StartCoroutine(SwapCoroutine(fromItem, toItem));
    }

    IEnumerator SwapCoroutine(Interactable fromItem, ShopItem toItem)
    {
        // Deactivation happens before the wait below, which watches characterUsingObject become
        // null.
        fromItem.Deactivate();

        int safety = 0;

        // Waits until nobody uses the item and the master controls its view, giving up after 1000
        // frames.
        while((fromItem.characterUsingObject != null || fromItem.photonView.Controller != PhotonNetwork.MasterClient) && safety < 1000)
        {
            safety++;
            yield return null;
        }

        if(safety >= 999)
        {
            Debug.LogError("Triggered swap encounter safety trigger, giving up on swapping item");
        }
        else
        {
            InteractableSlot slotOfItemToSwap = fromItem.interactableSlot;
            
            // An item with no slot is not swapped, and no error is logged.
            if(slotOfItemToSwap)
            {
                //spawn a new item in the slot to swap to
                Upgrade.Rarity targetRarity = toItem.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, true);

                InteractableStats newStats = InteractableStats.CreateInteractableStatsInstance(toItem.interactablePrefab.name, targetRarity, true);

                // The new item goes into the same slot the old item occupied.
                slotOfItemToSwap.PutInteractableInSlot(GameController.I.variables.hud.dialoguePanel.possibleSwapToItem, newStats, true);
            }
        }
    }
}
