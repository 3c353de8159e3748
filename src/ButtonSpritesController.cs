/*
 * Chooses which controller's button sprites to show, then looks up one sprite by input element
 * name. A singleton holds a keyboard set, a fallback set for unrecognized joysticks and an array
 * of per-joystick sets. A settings override can force one set before any hardware is checked;
 * otherwise the set is chosen by matching a joystick's Rewired hardware type GUID against each
 * set's guids. Callers then ask the returned set for a sprite, which falls back to the shared
 * missing-sprite icon.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Rewired;

public class ButtonSpritesController : MonoBehaviour {
    public enum ControllerName { none, xbox360, xboxOne, dualShock, steam, nintendoSwitch, keyboard}
    public static ButtonSpritesController I;

    [Header("Missing Sprite")]
    public Sprite spriteNotFound;

    [Header("Controllers")]
    // References to the various sprites for each type of controller
    public ControllerButtonSprites keyboardButtonSprites;
    public ControllerButtonSprites unknownJoystickButtonSprites;
    public ControllerButtonSprites[] joystickButtonSprites;

    private void Awake() {
        // A second instance destroys its own GameObject and returns before claiming I, so the
        // first one to wake stays the singleton.
        if (I != this && I != null) {
            Destroy(gameObject);
            return;
        }
        I = this;
    }

    // Return the reference for the appropriate button sprites by the player ID given
    public ControllerButtonSprites GetControllerSprites(int playerID) {
        if (SettingsController.I != null && SettingsController.I.forceSpecificControllerSprites != ControllerName.none) {
            if (SettingsController.I.forceSpecificControllerSprites == ControllerName.keyboard) {
                return keyboardButtonSprites;
            } else {
                // If the forced name matches no array entry, this loop falls through to normal
                // hardware detection below instead of returning.
                for (int i = 0; i < joystickButtonSprites.Length; i++) {
                    if (joystickButtonSprites[i].controllerName == SettingsController.I.forceSpecificControllerSprites) {
                        return joystickButtonSprites[i];
                    }
                }
            }
        }
        // When the slot for playerID is null, Rewired player 0 is used, or player 1 when player 0
        // has no joystick and a second player exists.
        Rewired.Player player = CharacterSelectController.I.rewiredPlayers[playerID];
        if (player == null && ReInput.players.playerCount > 0) {
            player = ReInput.players.GetPlayer(0);
            if (player.controllers.joystickCount <= 0 && ReInput.players.playerCount > 1) {
                player = ReInput.players.GetPlayer(1);
            }
        }

        if (player != null && player.controllers.joystickCount > 0) {
            // Only the player's first joystick is checked, and a joystick whose GUID is in no set
            // gets the unknown-joystick sprites rather than keyboard ones.
            Joystick joystick = player.controllers.Joysticks[0];
            if(joystick != null) {
                foreach (ControllerButtonSprites joystickSprites in joystickButtonSprites) {
                    if (joystickSprites.guids.Length > 0) {
                        for (int i = 0; i < joystickSprites.guids.Length; i++) {
                            if (joystick.hardwareTypeGuid.ToString() == joystickSprites.guids[i]) {
                                return joystickSprites;
                            }
                        }
                    }
                }
                return unknownJoystickButtonSprites;
            }
        }

        // If we can't find a joystick for some reason, return keyboard buttons
        return keyboardButtonSprites;
    }

    // Return the reference for the appropriate button sprites by the controller given
    public ControllerButtonSprites GetControllerSprites(Controller controller) {
        if (SettingsController.I != null && SettingsController.I.forceSpecificControllerSprites != ControllerName.none) {
            if (SettingsController.I.forceSpecificControllerSprites == ControllerName.keyboard) {
                return keyboardButtonSprites;
            } else {
                for (int i = 0; i < joystickButtonSprites.Length; i++) {
                    if (joystickButtonSprites[i].controllerName == SettingsController.I.forceSpecificControllerSprites) {
                        return joystickButtonSprites[i];
                    }
                }
            }
        }


        // Unlike the player-ID overload, an unmatched joystick falls through to return null here,
        // so callers must handle null.
        if (controller.type == ControllerType.Joystick) {
            foreach (ControllerButtonSprites joystickSprites in joystickButtonSprites) {
                if (joystickSprites.guids.Length > 0) {
                    for (int i = 0; i < joystickSprites.guids.Length; i++) {
                        if (controller.hardwareTypeGuid.ToString() == joystickSprites.guids[i]) {
                            return joystickSprites;
                        }
                    }
                }
            }
        }
        else if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse) {
            return keyboardButtonSprites;
        } else {
            // Any other controller type is logged and also yields null.
            Debug.LogError("Controller type not recognized: " + controller);
        }
        // Return null if we can't find a controller to get sprites for
        return null;
    }
}

/// <summary>
/// One controller family's sprite table; guids ties it to hardware and controllerName ties it to
/// the settings override.
/// </summary>
[System.Serializable]
public class ControllerButtonSprites {
    [Header("Attributes")]
    public string name;
    public ButtonSpritesController.ControllerName controllerName;
    [Tooltip("Unique identifier code for this controller (from Rewired)")]
    public string[] guids;
    [Header("Button Sprites")]
    // Sprites that are assigned to corresponding KeyCode names
    public List<ButtonSprite> keySprites = new List<ButtonSprite>();    

    /// <summary>
    /// Any element name containing "Left Stick" or "Right Stick", such as a stick direction,
    /// collapses to the single stick key.
    /// </summary>
    public Sprite GetSprite(string elementName) {
        // If using a stick, only include the stick part of the name
        if (elementName.Contains("Left Stick")) {
            elementName = "Left Stick";
        } else if (elementName.Contains("Right Stick")) {
            elementName = "Right Stick";
        }

        // Default return value is the sprite missing icon
        Sprite s = null;
        // With no live ButtonSpritesController the fallback is null, so a missed key then returns
        // null instead of the missing-sprite icon.
        if (ButtonSpritesController.I != null) {
            s = ButtonSpritesController.I.spriteNotFound;
        }

        if (keySprites.Count > 0) {
            for (int i = 0; i < keySprites.Count; i++) {
                // Keys are compared exactly and case-sensitively, and the first entry wins if a
                // key is listed twice.
                if (keySprites[i].key == elementName) {       
                    s = keySprites[i].sprite;
                    break;
                }
            }
        }
        return s;
    }
}

/// <summary>
/// Pairs one element name or key code string with the sprite drawn for it.
/// </summary>
[System.Serializable]
public class ButtonSprite {
    public Sprite sprite;
    public string key = "";
}
