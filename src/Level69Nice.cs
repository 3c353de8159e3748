/*
 * Shows the assigned text object only when the ship level is exactly 69 and hides it otherwise.
 */
using UnityEngine;

public class Level69Nice : MonoBehaviour
{
    [SerializeField]
    private GameObject text;

    public void ToggleIfApplicable(int shipLevel)
    {
        if (shipLevel == 69)
        {
            text.SetActive(true);
        }
        else
        {
            text.SetActive(false);
        }
    }
}
