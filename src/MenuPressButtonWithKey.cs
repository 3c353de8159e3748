/*
 * Lets a Rewired input action press a UI Button. Each frame, while the button is interactable and
 * enabled, it checks every Rewired player for a press of the action mapped from controllerKey.
 * Once the delay since enable has passed, the first press found invokes the button's onClick. A
 * press is ignored while an InputField or Dropdown holds the EventSystem selection, unless an
 * override flag exempts it.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class MenuPressButtonWithKey : MonoBehaviour {

    [SerializeField] private CustomButtonSprite.Button controllerKey = CustomButtonSprite.Button.back;

    [Tooltip("Is there a slight delay after the button is enabled before it can be triggered")]
    [SerializeField] private float minTimeBeforeButtonEnabled = 0.3f;

    [Tooltip("Should this button still work, even if an input field or dropdown is currently selected")]
    [SerializeField] private bool overrideEventSystemCurrentSelection;
    [SerializeField] private bool overrideEventSystemCurrentSelectionGamepadOnly;

    private Button button;
    private UnityEngine.EventSystems.EventSystem eventSystem;
    private float timer;

    private void OnEnable() {
        if(!button) {
            button = GetComponent<Button>();
        }
        if(!eventSystem) {
            // The EventSystem is cached from EventSystem.current on the first enable and is not
            // refreshed later.
            eventSystem = UnityEngine.EventSystems.EventSystem.current;
        }
        // Resetting here means the button cannot fire until minTimeBeforeButtonEnabled seconds
        // after each enable, 0.3 s by default.
        timer = 0f;
    }

    private void Update() {
        if(button.interactable && button.enabled) {
            // Timer is clamped at 100 so it cannot grow without limit; it is reset when the
            // component is re-enabled.
            timer = Mathf.Clamp(timer += Time.unscaledDeltaTime, 0, 100f);
            foreach(Player player in ReInput.players.AllPlayers) {
                // Both checks must hold in the same frame; the default key, back, looks up the
                // Rewired action named Cancel.
                if((timer >= minTimeBeforeButtonEnabled) && player.GetAnyButtonDown() && player.GetButtonDown(GetButtonDescription(controllerKey))) {
                    if(!overrideEventSystemCurrentSelection && (eventSystem != null) && (eventSystem.currentSelectedGameObject != null) &&
                        !overrideEventSystemCurrentSelection) {
                        // With the gamepad-only flag set, a player whose last active controller is
                        // a joystick skips the selection check, while keyboard, mouse or no
                        // controller still apply it.
                        if(!overrideEventSystemCurrentSelectionGamepadOnly || (player.controllers.GetLastActiveController() == null) ||
                            (player.controllers.GetLastActiveController().type != ControllerType.Joystick)) {
                            InputField inputField = eventSystem.currentSelectedGameObject.GetComponent<InputField>();
                            Dropdown dropdown = eventSystem.currentSelectedGameObject.GetComponent<Dropdown>();
                            if((inputField != null) || (dropdown != null)) {
                                // This return ends the whole Update, so no later player is checked
                                // this frame.
                                return;
                            }
                        }
                    }

                    // Only the first matching player triggers the click; the return prevents a
                    // second onClick in the same frame.
                    button.onClick.Invoke();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Maps the button enum to the Rewired action name passed to GetButtonDown; these strings must
    /// match the action names set up in Rewired. An unrecognised value logs an error.
    /// </summary>
    private string GetButtonDescription(CustomButtonSprite.Button buttonTypeToConvert) {
        switch(buttonTypeToConvert) {
            case CustomButtonSprite.Button.interact:
                return "Interact";
            case CustomButtonSprite.Button.back:
                return "Cancel";
            case CustomButtonSprite.Button.move:
                return "Move Horizontal";
            case CustomButtonSprite.Button.inspect:
                return "Ability";
            case CustomButtonSprite.Button.marker:
                return "Set Marker";
            case CustomButtonSprite.Button.sprint:
                return "Sprint";
            case CustomButtonSprite.Button.pause:
                return "Pause";
            case CustomButtonSprite.Button.dialogue1:
                return "Dialogue1";
            case CustomButtonSprite.Button.dialogue2:
                return "Dialogue2";
            case CustomButtonSprite.Button.dialogue3:
                return "Dialogue3";
            case CustomButtonSprite.Button.skip:
                return "Skip";
            case CustomButtonSprite.Button.openChatPanel:
                return "Chat";
            case CustomButtonSprite.Button.sendChatMessage:
                return "Send Message";
            case CustomButtonSprite.Button.feedback:
                return "Feedback";
            default:
                Debug.LogError("Button type not recognized");
                return "";
        }
    }
}
