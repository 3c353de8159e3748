/*
 * Each time the object is enabled, selects its own Selectable and, when an InputField is present,
 * activates it so typing goes there at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSelectOnEnable : MonoBehaviour
{
    Selectable selectable;
    InputField input;

    void OnEnable()
    {
        if (selectable == null)
        {
            selectable = GetComponent<Selectable>();
        }
        if (selectable)
        {
            selectable.Select();
        }

        if (input == null)
        {
            input = GetComponent<InputField>();
        }
        if (input)
        {
            input.ActivateInputField();
        }
    }
}
