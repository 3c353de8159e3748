/*
 * Sets up a non-helper bot when Photon creates it over the network: reads its ship's view ID and
 * an optional speed multiplier from the instantiation data, attaches it to that ship's bot list
 * and pathfinding graph, and scales its walking speed. OnDestroy undoes the registration so the
 * ship's list keeps no destroyed bots.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Pathfinding.Examples;

public class BotInstantiationModule : MonoBehaviour, IPunInstantiateMagicCallback
{
    private Bot _botComponent;
    private Bot botComponent
    {
        get
        {
            if (_botComponent == null)
            {
                _botComponent = GetComponent<Bot>();
            }

            return _botComponent;
        }
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (botComponent is HelperBot)
            return;

        object[] instantiationData = info.photonView.InstantiationData;

        if (instantiationData == null)
            return;

        // Element 0 must be the int view ID of a ship object; element 1, if present, must be a
        // boxed float, or the casts throw.
        var botShipPhotonViewID = (int)instantiationData[0];
        float botMoveSpeedMultiplier = 1;

        if (instantiationData.Length > 1)
        {
            botMoveSpeedMultiplier = (float)instantiationData[1];
        }

        //Set personal ship
        Ship botShip = PhotonView.Find(botShipPhotonViewID).GetComponent<Ship>();
        botComponent.ship = botShip;

        //Move the bot right underneath the bot parent and register to the ship
        transform.parent = botShip.botController.botParent;
        botShip.botController.bots.Add(botComponent);

        //Set bot movement
        LocalSpaceRichAI botAI = GetComponent<LocalSpaceRichAI>();
        botAI.graph = botShip.GetComponent<LocalSpaceGraph>();
        botAI.maxSpeed *= botMoveSpeedMultiplier;

        // Example: base speed 3 with multiplier 1.2 gives 3.6, and on any non-player ship it is
        // further scaled by the difficulty and scenario factors.
        if (botShip.shipType != Ship.Type.playerShip)
        {
            botAI.maxSpeed *= GameController.I.difficultyC.enemyBotWalkSpeedModifier;
            botAI.maxSpeed *= ScenarioController.I.currentScenario.enemyMoveSpeed;
        }

        //Stop the bot from moving
        if (botShip.botController.freezeBotsOnStart)
        {
            botComponent.tickEnabled = false;
            botComponent.TogglePathfinding(false);
        }
    }

    void OnDestroy()
    {
        //Unregister from sub-controllers
        if (botComponent.ship && botComponent.ship.botController && botComponent.ship.botController.bots.Contains(botComponent))
        {
            botComponent.ship.botController.bots.Remove(botComponent);
        }
    }
}
