/*
 * ClosePanel is added to the Button's onClick on each enable and removed on disable, so the button
 * holds exactly one such listener at a time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach to buttons that close panels.
/// </summary>
public class MenuClosePanelWithButton : MonoBehaviour {

    [SerializeField] private GameObject panelToClose;

    private Button button;

    private void OnEnable() {
        if(!button) {
            button = GetComponent<Button>();
        }

        button.onClick.AddListener(ClosePanel);
    }

    private void ClosePanel() {
        // With no panel assigned, a click does nothing.
        if(panelToClose != null) {
            panelToClose.gameObject.SetActive(false);
        }
    }

    private void OnDisable() {
        button.onClick.RemoveListener(ClosePanel);
    }
}
