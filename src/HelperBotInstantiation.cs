/*
 * On network creation, reads the ship and launcher view IDs from the instantiation data and
 * parents the bot under the launcher. It then adds the bot to the launcher's list and points its
 * pathfinding at the ship's local graph.
 */
using Photon.Pun;
using UnityEngine;

public class HelperBotInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = info.photonView.InstantiationData;
        if (instantiationData == null)
            return;

        HelperBot helperBot = GetComponent<HelperBot>();

        int shipID = (int)instantiationData[0];
        int launherID = (int)instantiationData[1];

        Ship ship = null;
        // A ship ID below zero means no ship, so the bot's ship and graph stay unset.
        if (shipID >= 0)
        {
            ship = PhotonView.Find(shipID).GetComponent<Ship>();
            helperBot.ship = ship;
        }

        helperBot.launcher = PhotonView.Find(launherID).GetComponent<HelperBotLauncher>();
        transform.parent = helperBot.launcher.botParent;

        transform.localScale = Vector3.one;

        helperBot.launcher.helperBots.Add(helperBot);

        if (ship != null)
            GetComponent<Pathfinding.Examples.LocalSpaceRichAI>().graph = ship.GetComponent<Pathfinding.LocalSpaceGraph>();
        
    }
}
