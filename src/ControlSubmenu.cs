using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;

public class ControlSubmenu : MonoBehaviour
{
    [Tooltip("The lookup value to localize the text in the controller prompts dropdown")]
    [SerializeField] private string automaticControllerPromptsKey = "automatic";
    [SerializeField] private string keyboardControllerPromptsKey = "rewired_keyboard";

    public Button resetDefaultsButton;
    [SerializeField] Dropdown controllerPromptsDropdown;
    public GameObject controlMapper;

    Rewired.Data.UserDataStore_PlayerPrefs userData;

    private void OnEnable()
    {
        //Sets the display of the drop down to the currently selected one
        controllerPromptsDropdown.value = (int)SettingsController.I.forceSpecificControllerSprites;
        LocalizeControllerPromptDropdownValues();

        //The control mapper itself needs to be disabled on start so it wakes up again whenever this submenu is accessed. If it's not woken up, it will not
        //populate due to a bug in Rewired code.
        this.controlMapper.SetActive(true);
    }

    public void SaveControllerMaps()
    {
        if (userData == null)
        {
            // Looked up once and cached. Saving writes the current controller maps to PlayerPrefs.
            userData = FindObjectOfType<Rewired.Data.UserDataStore_PlayerPrefs>();
        }
        userData.Save();
    }

    //Edits the values in the dropdown to localize "Automtic" and "Keyboard" values
    private void LocalizeControllerPromptDropdownValues()
    {
        for (int i = 0; i < controllerPromptsDropdown.options.Count; i++)
        {
            // Matches the labels as they are written in the dropdown options and replaces them
            // with the current language's text.
            if (controllerPromptsDropdown.options[i].text == "Automatic")
            {
                controllerPromptsDropdown.options[i].text = LocalizationController.I.GetLocalizedValue(automaticControllerPromptsKey);
            }
            else if (controllerPromptsDropdown.options[i].text == "Keyboard")
            {
                controllerPromptsDropdown.options[i].text = LocalizationController.I.GetLocalizedValue(keyboardControllerPromptsKey);
            }
        }
    }

    //Sets the value of SettingsController to the right forceSpecificControllerPrompt based on the value of the
    //Dropdown menu
    public void UpdateControllerPromptSettings()
    {
        ButtonSpritesController.ControllerName newControllerSelection = ButtonSpritesController.ControllerName.none;

        switch (controllerPromptsDropdown.value)
        {
            case 1:
                newControllerSelection = ButtonSpritesController.ControllerName.xbox360;
                break;
            case 2:
                newControllerSelection = ButtonSpritesController.ControllerName.xboxOne;
                break;
            case 3:
                newControllerSelection = ButtonSpritesController.ControllerName.dualShock;
                break;
            case 4:
                newControllerSelection = ButtonSpritesController.ControllerName.steam;
                break;
            case 5:
                newControllerSelection = ButtonSpritesController.ControllerName.nintendoSwitch;
                break;
            case 6:
                newControllerSelection = ButtonSpritesController.ControllerName.keyboard;
                break;
            // Index 0 is the automatic option and leaves the selection at none.
            case 0:
                break;
            // Out-of-range values are logged and also fall back to none.
            default:
                Debug.LogError("Controller prompt dropdown value out of range: " + controllerPromptsDropdown.value);
                break;
        }

        SettingsController.I.forceSpecificControllerSprites = newControllerSelection;
    }

    //Called when the Control settings is closed - needs to close the control mapper too if it was open
    private void OnDisable()
    {
        this.controlMapper.SetActive(false);
    }


}
