/*
 * A bot placed under the player ship's bot parent on Awake; its Tick does nothing.
 */
using UnityEngine;

public class IntroBot : Bot
{
    private void Awake()
    {
        transform.parent = GameController.I.variables.playerShip.botController.botParent;
    }

    public override void Tick()
    {
        
    }
}
