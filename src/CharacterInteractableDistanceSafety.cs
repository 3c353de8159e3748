using UnityEngine;

// Players can sometimes freeze at an interactable with no ability to undo the interaction
// Give any character that gets too far away from their interactable an EJECT command
public class CharacterInteractableDistanceSafety : MonoBehaviour
{
    bool hasBeenKicked;

    Character _character;
    /// <summary>
    /// Lazily fetched, so this works even if accessed before Start.
    /// </summary>
    Character character
    {
        get
        {
            if (_character == null)
            {
                _character = GetComponent<Character>();
            }

            return _character;
        }
    }

    [Tooltip("If a character gets further than this distance from the interactable they're using, they will auto-eject")]
    [SerializeField]
    private float safetyDistance = 5f;
}
