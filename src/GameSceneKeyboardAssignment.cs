using UnityEngine;
using Rewired;
using Rewired.ControllerExtensions;

// Assigns the keyboard and mouse to the first player when in debug mode
public class GameSceneKeyboardAssignment : MonoBehaviour
{
    void Start()
    {
        // Only in debug mode
        if ((PlaytestController.I && PlaytestController.I.debugModeEnabled)) {
            // Reads slot 0 directly, so rewiredPlayers must have at least one entry.
            if (CharacterSelectController.I.rewiredPlayers[0] != null) {
                Rewired.Player player0 = CharacterSelectController.I.rewiredPlayers[0];
                // Gives player 0 keyboard and mouse on top of any controller it already has.
                player0.controllers.hasKeyboard = true;
                player0.controllers.hasMouse = true;
            }
        }
    }
}
