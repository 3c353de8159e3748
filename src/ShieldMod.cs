/*
 * Defines a mod asset whose effect puts the player ship's mod shield bubble over a randomly chosen
 * interactable that has health, then shows it. The base effect runs on every client, and the rest
 * runs only on the master client. The first shield controller tagged ShieldModController is used,
 * and an error is logged if none is found.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;



[CreateAssetMenu(menuName = ("Mods/Shield Mod"))]
public class ShieldMod : Mod
{
    public override void TriggerModEffect()
    {
        base.TriggerModEffect();

        if (!PhotonNetwork.IsMasterClient) return;

        if (GameController.I && GameController.I.variables.playerShip)
        {
            if (GameController.I.variables.playerShip.shieldControllers.Count > 0 && GameController.I.variables.playerShip.shieldControllers.Count > 0)
            {
                // find shield mod shield controller
                ShieldController shieldModController = null;
                for (int i = 0; i < GameController.I.variables.playerShip.shieldControllers.Count; i++)
                {
                    if (GameController.I.variables.playerShip.shieldControllers[i] != null && GameController.I.variables.playerShip.shieldControllers[i].CompareTag("ShieldModController"))
                    {
                        shieldModController = GameController.I.variables.playerShip.shieldControllers[i];
                        break;
                    }
                }

                if (shieldModController == null)
                {
                    Debug.LogError("Trying to trigger shield mod but no shield controller detected");
                    return;
                }

                // build list of interactable healths
                List<InteractableHealth> interactableHealths = new List<InteractableHealth>();
                // Only interactables with an interactableHealth are candidates; with none, the
                // bubble stays hidden.
                for(int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
                {
                    if(GameController.I.variables.playerShip.interactables[i].interactableHealth != null)
                    {
                        interactableHealths.Add(GameController.I.variables.playerShip.interactables[i].interactableHealth);
                    }
                }

                // put bubble at position of random interactable health
                if (interactableHealths.Count > 0)
                {
                    // The integer Range excludes its maximum, so four candidates give an index
                    // from 0 to 3.
                    int startingIndex = Random.Range(0, interactableHealths.Count);
                    // The bubble sits at the chosen interactable's shieldPosition.
                    shieldModController.shieldBubble.transform.position = interactableHealths[startingIndex].shieldPosition.position;

                    // show the bubble
                    shieldModController.ToggleShieldBubble(true);
                }
            }
        }
    }
}
