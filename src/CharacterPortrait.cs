/*
 * Fills a portrait slot with a character's picture and an upper-cased display name, optionally
 * tinted with that character's player colour. Nothing changes when the character, its model or its
 * game object is missing or inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPortrait : MonoBehaviour
{
    [SerializeField] private Image profilePicture = null;
    [SerializeField] private Text playerName = null;
    [SerializeField] private bool changeNameColor = true;

    public void UpdatePortrait(Character character, string playerOrCharacterName)
    {
        if (character && character.model && character.gameObject.activeSelf)
        {
            CharacterSelectController.CharacterName characterName = character.model.characterName;

            //Image
            if (character.model)
            {
                profilePicture.sprite = CharacterSelectController.I.GetCharacterPortrait(characterName);
            }

            //Name
            playerName.text = playerOrCharacterName.ToUpper();
            if (changeNameColor)
            {
                playerName.color = character.model.playerColor;
            }
        }
    }
}
