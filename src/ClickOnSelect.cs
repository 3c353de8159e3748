/*
 * When this object's Button is selected, it clicks that Button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ClickOnSelect : MonoBehaviour, ISelectHandler
{
    private Button button;

    private void OnEnable()
    {
        if (!button)
        {
            button = GetComponent<Button>();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The click runs in a coroutine so that it fires on the frame after selection, not inside
        // the select callback.
        StartCoroutine(ClickButton());
    }

    private IEnumerator ClickButton()
    {
        yield return null;

        button.onClick.Invoke();

        yield return null;
    }
}
