using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Rewired;

/// <summary>
/// Sets an Image to the icon for an action, as bound on the player's controller or on the mouse or
/// keyboard.
/// </summary>
public class CustomButtonSprite : MonoBehaviour {
    [Tooltip("The ID of the player controller that button will get sprite from")]
    public int playerID;
    public enum Button { interact, back, move, inspect, marker, sprint, pause, dialogue1, dialogue2, dialogue3, skip, openChatPanel, sendChatMessage, feedback}
    [Tooltip("What action the button symbolizes")]
    public Button buttonType;

    // The game defaults to displaying mouse keys instead of keyboard button if possible
    [Tooltip("Should the sprite try and show mouse buttons instead of keyboard if possible")]
    [SerializeField]
    private bool showMouseOverKeyboard = true;

    [Tooltip("Should the button get a sprite in the OnEnable method?")]
    [SerializeField]
    private bool getSpriteOnEnable = true;
    [Tooltip("Should the button get a sprite in the Start method?")]
    [SerializeField]
    private bool getSpriteOnStart;

    // Force an image to always display the keyboard instead of any controllers that might be used instead
    [Tooltip("Should the sprite displayed always be keyboard button, even if the player has a controller assigned")]
    public bool forceKeyboardSprite;

    // Used to show the key code that is in the customKeycode variable instead of looking it up
    [Header("Debug")]
    [SerializeField]
    private bool showSpriteForCustomKey;
    [SerializeField]
    private string customKeycode = "";

    private Image image;

    private void OnEnable() {
        // The Image is cached here, so GetSpriteOnStart relies on OnEnable having run first.
        image = GetComponent<Image>();
        if (getSpriteOnEnable) {
            image.sprite = GetSprite();
        }
    }

    private void Start() {
        if (getSpriteOnStart) {
            image.sprite = GetSprite();
        }
    }


    // Convert a button type to its corresponding button string
    public string GetButtonDescription(Button buttonTypeToConvert) {
        // These strings must match the Rewired action names exactly, or no binding is found.
        switch (buttonTypeToConvert) {
            case Button.interact:
                return "Interact";
            case Button.back:
                return "Cancel";
            case Button.move:
                return "Move Horizontal";
            case Button.inspect:
                return "Ability";
            case Button.marker:
                return "Set Marker";
            case Button.sprint:
                return "Sprint";
            case Button.pause:
                return "Pause";
            case Button.dialogue1:
                return "Dialogue1";
            case Button.dialogue2:
                return "Dialogue2";
            case Button.dialogue3:
                return "Dialogue3";
            case Button.skip:
                return "Skip";
            case Button.openChatPanel:
                return "Chat";
            case Button.sendChatMessage:
                return "Send Message";
            case Button.feedback:
                return "Feedback";            
            default:
                Debug.LogError("Button type not recognized");
                return "";
        }
    }

    // Return the sprite for this button's action using the player's controller, falling back to mouse/keyboard
    private Sprite GetSprite() {
        // Returning the missing-sprite icon tells the caller that no lookup succeeded.
        Sprite s = ButtonSpritesController.I.spriteNotFound;
        string keycodeString = "";

        ControllerButtonSprites llc = ButtonSpritesController.I.GetControllerSprites(playerID);

        // Skip to end if using custom
        if (showSpriteForCustomKey) {
            s = llc.GetSprite(customKeycode);
            if (s != ButtonSpritesController.I.spriteNotFound) {
                return s;
            }
        } else {
            keycodeString = GetButtonDescription(buttonType);
            // This uses the same player fallback as ButtonSpritesController, so the chosen player
            // matches the sprite set chosen there.
            Rewired.Player player = CharacterSelectController.I.rewiredPlayers[playerID];
            if (player == null && ReInput.players.playerCount > 0) {
                player = ReInput.players.GetPlayer(0);
                if (player.controllers.joystickCount <= 0 && ReInput.players.playerCount > 1) {
                    player = ReInput.players.GetPlayer(1);
                }
            }
            Controller activeController = player.controllers.GetLastActiveController();
            // Checking for the gamepad template also matches controllers that emulate a gamepad,
            // not only known hardware.
            if (activeController != null && activeController.ImplementsTemplate<IGamepadTemplate>() &&
                 !forceKeyboardSprite) {
                // Check if gamepad controller (using controller templates allows for emulated)
                IList<ControllerTemplateElementTarget> results = new List<ControllerTemplateElementTarget>();
                activeController.GetTemplate<IGamepadTemplate>().GetElementTargets(player.controllers.maps.GetFirstElementMapWithAction(keycodeString, true), results);

                // Use the first result
                if (results.Count > 0) {
                    s = llc.GetSprite(results[0].descriptiveName);
                }
                if (s != ButtonSpritesController.I.spriteNotFound) {
                    // If sprite is found, return
                    return s;
                }
            } 
        }

        // If player doesn't have a controller, or no button is found, or custommap is in use
        // Check if there is a mouse mapping
        string elementString = "";
        // Mouse bindings come only from the player named "Keyboard Player" and take priority over
        // keys on that player.
        if (showMouseOverKeyboard && ReInput.players.GetPlayer("Keyboard Player") != null) {
            foreach (ActionElementMap aem in ReInput.players.GetPlayer("Keyboard Player").controllers.maps.ButtonMapsWithAction(ControllerType.Mouse, keycodeString, true)) {
                // Mouse bindings are found by element name, while keys use the KeyCode name,
                // because the keyboard sprite keys follow both naming schemes.
                elementString = aem.elementIdentifierName;
                break;
            }
        }

        // If not, check the keyboard
        if (elementString == "" && ReInput.players.GetPlayer("Keyboard Player") != null) {
            foreach (ActionElementMap aem in ReInput.players.GetPlayer("Keyboard Player").controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, keycodeString, true)) {
                elementString = aem.keyCode.ToString();
                break;
            }
        }


        // Return keyboard sprite or if no sprite---show unknown sprite
        if (elementString != "") {
            // Mouse and keyboard bindings always use keyboard sprites, whatever sprite set the
            // player's controller had.
            llc = ButtonSpritesController.I.keyboardButtonSprites;
            s = llc.GetSprite(elementString);
            if (s != ButtonSpritesController.I.spriteNotFound) {
                // If sprite is found, return
                return s;
            }
        } 

        // When a joystick button sprite isn't found and no keyboard/mouse buttons are mapped either
        Debug.LogWarning("Couldn't find controller/keyboard sprite");
        return s;
    }

    // Change this button sprite by finding a controller's last active joystick and checking the proper button sprite
    private Sprite GetSpriteForController(Controller controller) {
        // Like GetSprite, but the caller names the controller instead of a player ID.
        Sprite s = ButtonSpritesController.I.spriteNotFound;
        string keycodeString = "";

        // Get the right button sprites based on the player's controller guid
        ControllerButtonSprites llc = ButtonSpritesController.I.GetControllerSprites(controller);

        // If the joystick sprite dictionary can't be found for any reason, use the keyboard sprite dictionary instead
        if(controller == null) {
            Debug.LogError("Trying to find sprite for null controller");
            return ButtonSpritesController.I.spriteNotFound;
        }
        // A null from GetControllerSprites means an unrecognised controller or an unlisted
        // joystick GUID.
        if (llc == null) {
            Debug.LogError("Couldn't find sprites for controller: " + controller.name + ", reverting to keyboard");
            llc = ButtonSpritesController.I.GetControllerSprites(ReInput.controllers.Keyboard);
        }

        // Skip to end if using custom
        if (showSpriteForCustomKey) {
            s = llc.GetSprite(customKeycode);
            if (s != ButtonSpritesController.I.spriteNotFound) {
                return s;
            }
        } else {
            keycodeString = GetButtonDescription(buttonType);

            if (controller != null && controller.type == ControllerType.Joystick && !forceKeyboardSprite) {

                // Find the button on a rewired player + their activecontroller, that implements a gamepad
                IList<ControllerTemplateElementTarget> results = new List<ControllerTemplateElementTarget>();
                // Search every player for the one that owns this controller, because bindings come
                // from the owning player's maps.
                for (int i = 0; i < ReInput.players.playerCount; i++) {
                    if (controller.templateCount > 0) {
                        if (ReInput.players.GetPlayer(i) != null && ReInput.players.GetPlayer(i).controllers.ContainsController(controller)) {
                            IGamepadTemplate controllerTemplate = controller.GetTemplate<IGamepadTemplate>();
                            if (controllerTemplate != null) {
                                controllerTemplate.GetElementTargets(ReInput.players.GetPlayer(i).controllers.maps.GetFirstElementMapWithAction(keycodeString, true), results);
                            }
                        }
                        if (results.Count > 0) {
                            break;
                        }
                    }
                }

                // Use the first result
                if (results.Count > 0) {
                    s = llc.GetSprite(results[0].descriptiveName);
                }
                if (s != ButtonSpritesController.I.spriteNotFound) {
                    // If sprite is found, return
                    return s;
                }
            }
        }

        // If no button is found, or custommap is in use
        // Check if there is a mouse mapping
        string elementString = "";
        if (showMouseOverKeyboard && ReInput.players.GetPlayer("Keyboard Player") != null) {
            foreach (ActionElementMap aem in ReInput.players.GetPlayer("Keyboard Player").controllers.maps.ButtonMapsWithAction(ControllerType.Mouse, keycodeString, true)) {
                elementString = aem.elementIdentifierName;
                break;
            }
        }

        // If not, check the keyboard
        if (elementString == "" && ReInput.players.GetPlayer("Keyboard Player") != null) {
            foreach (ActionElementMap aem in ReInput.players.GetPlayer("Keyboard Player").controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, keycodeString, true)) {
                elementString = aem.keyCode.ToString();
                break;
            }
        }


        // Return keyboard sprite or if no sprite---show unknown sprite
        if (elementString != "") {
            llc = ButtonSpritesController.I.keyboardButtonSprites;
            s = llc.GetSprite(elementString);
            if (s != ButtonSpritesController.I.spriteNotFound) {
                // If sprite is found, return
                return s;
            }
        }

        if (s == ButtonSpritesController.I.spriteNotFound) {
            Debug.LogWarning("Button sprite not found");
        }
        return s;
    }


    // Change the button sprite
    public void ChangeSprite(int newPlayerID, Button newButtonType) {
        playerID = newPlayerID;
        buttonType = newButtonType;
        if (!image) {
            image = GetComponent<Image>();
        }
        image.sprite = GetSprite();
    }

    public void ChangeSprite(Controller controller, Button newButtonType) {
        // If no controller is passed in (but we want the sprite for a controller), use keyboard as the input device
        if (controller == null) {
            // A null controller means keyboard sprites.
            controller = ReInput.controllers.Keyboard;
        }
        buttonType = newButtonType;
        if (!image) {
            image = GetComponent<Image>();
        }
        image.sprite = GetSpriteForController(controller);
    }
}
