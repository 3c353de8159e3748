/*
 * Dims a text label to textFadedAlpha while the Toggle on the same GameObject is off, and restores
 * full opacity while it is on. The update runs on enable and on every ToggleClicked call.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoToggleDescriptionText : MonoBehaviour
{
    [SerializeField] private Text textToUpdate = default;
    [SerializeField] private float textFadedAlpha = 0.05f;

	private Toggle _toggle;
	/// <summary>
	/// Lazily fetches the Toggle on the same GameObject and caches it after the first access.
	/// </summary>
	private Toggle toggle
	{
		get
		{
			if (_toggle == null)
			{
				_toggle = GetComponent<Toggle>();
			}
			return _toggle;
		}
	}

    private void OnEnable()
    {
        ToggleClicked();
    }

    public void ToggleClicked()
    {
        // Only the alpha changes; the label's RGB colour is kept.
        Color startingColor = textToUpdate.color;

        if (toggle.isOn == false)
        {
            startingColor.a = textFadedAlpha;
        }
        else
        {
            startingColor.a = 1f;
        }

        textToUpdate.color = startingColor;
    }
}
