using UnityEngine;

/// <summary>
/// Swaps between the masked and readable password objects; exactly one of them is active after each
/// call.
/// </summary>
public class PasswordVisibilityToggle : MonoBehaviour
{
    [SerializeField]
    GameObject asteriskGO;
    [SerializeField]
    GameObject readableGO;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    bool passwordIsReadable = false;

    /* Toggles visibility of depending on state (if it's currently readabe or not) */
    public void TogglePasswordVisibility()
	{
        // The flag flips first, so both objects follow its new value.
        passwordIsReadable = !passwordIsReadable;
        asteriskGO.SetActive(!passwordIsReadable);
        readableGO.SetActive(passwordIsReadable);
    }
}
