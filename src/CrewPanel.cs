/*
 * Drives one crew-member card in the HUD. It shows or hides the card with that member's portrait,
 * toggles the two delegation button prompts, and shows a level-up panel with the sprite of the
 * skill that rose. currentCharacterName records which member the card shows and falls back to
 * shipAI while the card is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrewPanel : MonoBehaviour
{
    [Header("Debug")]
    public CharacterSelectController.CharacterName currentCharacterName = CharacterSelectController.CharacterName.shipAI;

    [SerializeField] private Image portrait = null;
    [Tooltip("The button prompt that is visible when this crewmember is the active delegation target")]
    [SerializeField] private GameObject activeCrewMemberPanel = null;
    [Tooltip("The button prompt that is visible when this crewmember is the next in line if the player switches active delegation targets")]
    [SerializeField] private GameObject nextCrewMemberPanel = null;

    [Header("Level Up")]
    [SerializeField] private GameObject levelUpPanel = null;
    [SerializeField] private Image levelUpStatImage = null;


    public void ToggleCrewPanel(bool on, CharacterSelectController.CharacterName crewMemberName)
    {
        if (on)
        {
            currentCharacterName = crewMemberName;
            portrait.sprite = CharacterSelectController.I.GetCharacterPortrait(crewMemberName);
        }
        else
        {
            // shipAI serves as the empty value while the card is hidden, matching the field's
            // default.
            currentCharacterName = CharacterSelectController.CharacterName.shipAI;
        }

        // Activation comes last, so the portrait sprite is already set when the card appears.
        gameObject.SetActive(on);
    }

    public void ToggleActiveCrewMember(bool on)
    {
        activeCrewMemberPanel.SetActive(on);
    }

    public void ToggleNextCrewMember(bool on)
    {
        nextCrewMemberPanel.SetActive(on);
    }

    public void ToggleLevelUpPanel(bool on, ExperienceController.SkillType skill)
    {
        switch (skill)
        {
            case ExperienceController.SkillType.gun:
                levelUpStatImage.sprite = GameController.I.experienceC.gunSkillSprite;
                break;
            case ExperienceController.SkillType.repair:
                levelUpStatImage.sprite = GameController.I.experienceC.repairSkillSprite;
                break;
            case ExperienceController.SkillType.move:
                levelUpStatImage.sprite = GameController.I.experienceC.moveSkillSprite;
                break;
            // An unknown skill only logs an error, so the previous sprite stays, and the panel
            // below is still toggled.
            default:
                Debug.LogError("Skill type not recognized: " + skill);
                break;
        }

        levelUpPanel.SetActive(on);
    }
}
