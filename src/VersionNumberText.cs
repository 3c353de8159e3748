/*
 * Shows the application version with a "v" prefix in the attached text.
 */
using TMPro;
using UnityEngine;

public class VersionNumberText : MonoBehaviour
{
    private void Start()
    {
        GetComponent<TMP_Text>().text = "v" + UnityEngine.Application.version;
    }
}
