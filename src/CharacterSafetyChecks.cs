using UnityEngine;
using Photon.Pun;

// This exists for safety checks on the biggest points of failure for a character
public class CharacterSafetyChecks : MonoBehaviourPun
{
    Character character;
    
    private void OnEnable()
    {
        character = GetComponent<Character>();
    }

    void Update()
    {
        // Only the owner corrects its character, and the changes are not synced (localPlayerOnly: true).
        if (photonView.IsMine && character != null)
        {
            // If you're using an interactable, but there is no interactableBeingUsed, you get set to idle
            if (character.characterState == Character.State.usingInteractable || 
                character.characterState == Character.State.repairing)
            {
                if (character.interactableBeingUsed == null)
                {
                    Debug.LogError("SAFETY: Character using null interactable, setting to idle: " + gameObject);
                    character.ChangeCharacterState(Character.State.idle, localPlayerOnly: true);
                    // Return so that the medbed check doesn't run on a state we just replaced.
                    return;
                }
            }

            // If character state is inMedbed but medbed is not flagged as occupied, leave the bed
            if (character.characterState == Character.State.inMedbed &&
                character.ship &&
                character.ship.medbed)
            {
                // The exit runs if either the count says empty or there is no recorded first
                // occupant.
                if (character.ship.medbed.charactersInMedbed <= 0 ||
                    character.ship.medbed.firstCharacterInMedbed == null)
                {
                    Debug.LogError("SAFETY: Character state in medbed but medbed empty, exiting medbed: " + gameObject);
                    // The teleport happens before the state change, so the character is out of the
                    // bed when it becomes idle.
                    character.ship.medbed.TeleportCharacter(character, character.ship.medbed.characterExitPosition);
                    character.ChangeCharacterState(Character.State.idle, localPlayerOnly: true);
                }
            }
        }
    }
}
