/*
 * Shows or hides a Norg dialogue panel whose message depends on how many translator mod pieces are
 * held. It also lets other code ask whether a dialogue object is one of the Norg ones.
 */
using UnityEngine;
using Photon.Pun;

public class NorgDialogueController : MonoBehaviour
{
    [Header("Localized Keys")]
    [Tooltip("Norg message keys that are triggered based on how many translator pieces the player holds")]
    [SerializeField] string[] messageKeyByTranslatorPieces;

    public DialogueMessagePanel norgMessage;
    [SerializeField] DialogueObject[] norgDialogueObjects;

    /// <summary>
    /// Compares references against the serialized array and returns false when there is no match.
    /// </summary>
    public bool IsNorgMessage(DialogueObject dialogueObject)
    {
        for (int i = 0; i < norgDialogueObjects.Length; i++)
        {
            if (dialogueObject == norgDialogueObjects[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turning on fills the panel before activating it. Turning off only deactivates it, leaving
    /// the last message in place.
    /// </summary>
    public void ToggleNorgMessage(bool on)
    {
        if (on)
        {
            int translatorPieces = GameController.I.modC.GetCountOfMod(GameController.I.modC.translatorMod);
            string messageKey;

            // Counts past the end of the key array reuse the last key, so with 3 keys and 5 pieces
            // the key at index 2 is shown. The array must hold at least one key.
            if (translatorPieces < messageKeyByTranslatorPieces.Length)
            {
                messageKey = messageKeyByTranslatorPieces[translatorPieces];
            }
            else
            {
                messageKey = messageKeyByTranslatorPieces[messageKeyByTranslatorPieces.Length - 1];
            }
            CharacterSelectController.CharacterName character = CharacterSelectController.CharacterName.ken;

            // The speaker is ken or kay, with roughly even odds each time the panel is shown.
            if(UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                character = CharacterSelectController.CharacterName.kay;
            }

            norgMessage.UpdateMessage(messageKey, character, "", "");
        }
        norgMessage.gameObject.SetActive(on);
    }
}
