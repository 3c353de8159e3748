/*
 * Copies the player ship's position and rotation onto this object after each frame's Update. The
 * ship is read from the game controller once, in Start.
 */
using UnityEngine;
using TarodevController;
using Photon.Pun;

public class LockPosToPlayerShip : MonoBehaviourPun
{
    Ship playerShip;

    void Start()
    {
        playerShip = GameController.I.variables.playerShip;
    }

    void LateUpdate()
    {
        if (playerShip != null)
        {
            transform.position = playerShip.transform.position;
            transform.rotation = playerShip.transform.rotation;
        }
    }
}
