/*
 * Keeps this canvas at the spot and rotation it had relative to its parent Character when Start
 * ran, and shows or hides a status slider. Start stores the offset and rotation, and LateUpdate
 * reapplies them every frame, so the canvas follows the character's movement but not its turning.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterCanvas : MonoBehaviour
{
    [Header("Canvas Elements")]
    [Tooltip("The slider that displays time remaining on oxygen timeouts")]
    public Slider statusBar;
    [Tooltip("The background fill for the statusbar (so it can be changed based on what the statusbar is showing)")]
    public Image statusBarBackground;
    [Tooltip("The icon next to the statusbar (so it can be changed based on what the statusbar is showing)")]
    public Image statusBarIconSlot;

    [Header("Slider Sprites")]
    [Tooltip("The sprite used for the icon next to the statusbar when player is frozen")]
    public Sprite frozenStatusIcon;

    Vector3 startingOffset;
    Quaternion startingRotation;
    Character character;

    void Start()
    {
        character = GetComponentInParent<Character>();

        // Store offset between player and the canvas in startingOffset
        startingOffset = transform.position - character.transform.position;
        // Saved as a world rotation so LateUpdate can undo any rotation the canvas picks up from
        // its parent.
        startingRotation = transform.rotation;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the character's position read here already includes
    /// this frame's movement.
    /// </summary>
    void LateUpdate()
    {
        // Keep our position above the player
        transform.position = character.transform.position + startingOffset;

        // Keep our rotation the same
        transform.rotation = startingRotation;
    }

    public void ToggleStatusBar(bool on)
    {
        if (on)
        {
            statusBarIconSlot.sprite = frozenStatusIcon;
            statusBar.gameObject.SetActive(true);
        }
        // Off
        else
        {
            // Hiding leaves the icon sprite as it is; only showing sets it.
            statusBar.gameObject.SetActive(false);
        }
    }
}
