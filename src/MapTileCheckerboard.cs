/*
 * Shows a room's background only on alternating map tiles, forming a checkerboard.
 */
using UnityEngine;

public class MapTileCheckerboard : MonoBehaviour
{
    [Header("Background")]
    [Tooltip("Should the background be toggled based on room position to create a checkerboard pattern?")]
    [SerializeField]
    private bool checkerboardBackground = true;

    [SerializeField]
    private GameObject backgroundVisuals;

    void Start ()
    {
        if (backgroundVisuals && checkerboardBackground)
        {
            float x = Mathf.Abs(transform.localPosition.x);
            float z = Mathf.Abs(transform.localPosition.z);

            // Absolute x plus z must be a multiple of 100: (50, 0, 50) gives 100 and shows the
            // background; (50, 0, 0) gives 50 and leaves it as authored.
            if ((x + z) % 100 == 0)
            {
                backgroundVisuals.SetActive(true);
            }
        }
	}
}
