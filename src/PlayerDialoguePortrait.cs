/*
 * On each enable, tints a dialogue portrait's background with its player slot's color and, when
 * that player exists, shows their character's portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDialoguePortrait : MonoBehaviour
{
    [SerializeField] int playerId;

    [Header("UI Elements")]
    [SerializeField] Image background;
    [SerializeField] Image portraitImage;

    void OnEnable()
    {
        background.color = CharacterSelectController.I.playerColors[playerId];

        // For a missing or null slot the background is still tinted, but the sprite keeps whatever
        // it held before.
        if(GameController.I.variables.players.Length > playerId && GameController.I.variables.players[playerId] != null)
        {
            portraitImage.sprite = CharacterSelectController.I.GetCharacterPortrait(GameController.I.variables.players[playerId].model.characterName);
        }
    }
}
