/*
 * Restores controller navigation. When nothing active is selected and any Rewired player moves the
 * UI axes, it selects specificButtonToResetTo or, failing that, defaultButtonToResetTo. The
 * selection is made one frame later in a coroutine. pauseMenu turns shouldResetButton on or off
 * together with its buttons and calls SetSelectionToButton to reselect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

/* Class ensures that selected button is automatically controlled by controller, 
 * even if mouse has been used. Refreshes highlight if mouse-over. */
public class MenuSelectedButtonReset : MonoBehaviour
{
    [Tooltip("The button that will be selected if another specific button isn't provided")]
    [SerializeField]
    GameObject defaultButtonToResetTo;
    [Header("Debug")]
    [Tooltip("Should the resetting function run every frame?")]
    public bool shouldResetButton = true;
    [Tooltip("If different from defaultButtonToReset to, can provide another button (e.g. last one used by controller)")]
    public GameObject specificButtonToResetTo;
    [SerializeField]
    bool resetToButtonOnEnable = true;

    EventSystem eventSystem;

    void OnEnable()
    {
        if (eventSystem == null)
        {
            // The event system is captured once, from EventSystem.current on the first enable.
            eventSystem = EventSystem.current;
        }

        if (resetToButtonOnEnable)
        {
            SetSelectionToButton();
        }
    }

    void Update()
    {
        if (!shouldResetButton)
        {
            return;
        }

		// A live selection is left alone, so the reset only happens after the selection was
		// cleared or its object deactivated.
		if (eventSystem.currentSelectedGameObject != null && eventSystem.currentSelectedGameObject.activeInHierarchy)
		{
			return;
		}

		foreach (Player player in ReInput.players.AllPlayers)
		{
			// Any non-zero axis value counts, so holding a direction can start the reset on every
			// frame until a button is selected.
			if (player.GetAxis ("UIHorizontal") != 0f || player.GetAxis ("UIVertical") != 0f)
			{
				SetSelectionToButton ();
			}
		}
	}

	public void SetSelectionToButton()
    {
        GameObject targetButton = specificButtonToResetTo;
        if (targetButton == null)
        {
            targetButton = defaultButtonToResetTo;
        }

        StartCoroutine(SetSelectedButton(targetButton));
    }

    IEnumerator SetSelectedButton(GameObject targetButton)
    {
        // Wait to allow other stuff to execute first
        yield return null;

        // The button is checked after the wait, so a button hidden during that frame is not
        // selected.
        if (targetButton != null && targetButton.gameObject.activeInHierarchy)
        {
            Selectable selectable = targetButton.GetComponent<Selectable>();
            if (selectable && selectable.interactable)
            {
                // Slightly unusual work-around to allow highlight to be highlighted in proper colour
                eventSystem.SetSelectedGameObject(null);
                selectable.Select();
            }
        }

        yield return null;
    }
}
