/*
 * A reward that unlocks a character. It takes its portrait from CharacterSelectController and uses
 * the enum name as its key, so pants gives "pants".
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Character Reward")]
public class CharacterReward : Reward
{
    public CharacterSelectController.CharacterName characterName;

    public override Sprite GetSprite()
    {
        return CharacterSelectController.I.GetCharacterPortrait(characterName);
    }

    public override string GetDescriptionKey()
    {
        return characterName.ToString();
    }
}
