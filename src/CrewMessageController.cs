/*
 * Fills the stat pips for two crew members and sets the second member's portrait and name. Each
 * stat shows earned points as opaque pips, points still reachable up to that bot's maximum as
 * faint pips, and hides the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CrewMessageController : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Alpha value applied to pips that are not yet active but bot could activate in the future")]
    [SerializeField] private float futurePipsAlpha = 0.1f;

    [Header("Crew member 1")]
    [SerializeField] private Image[] crew1GunPips = default;
    [SerializeField] private Image[] crew1RepairPips = default;
    [SerializeField] private Image[] crew1MovePips = default;

    [Header("Crew member 2")]
    [SerializeField] private Image crew2ProfileImage = default;
    [SerializeField] private LocalizedText crew2NameText = default;
    [SerializeField] private Image[] crew2GunPips = default;
    [SerializeField] private Image[] crew2RepairPips = default;
    [SerializeField] private Image[] crew2MovePips = default;

    /// <summary>
    /// Each stats array is read as index 0 gun, 1 repair and 2 move, so it needs at least three
    /// entries; the maximums come from each prefab's BotExperience.
    /// </summary>
    public void UpdateStats (GameObject crewMemberPrefab1, byte[] crew1Stats, GameObject crewMemberPrefab2, byte[] crew2Stats)
    {
        BotExperience crew1Experience = crewMemberPrefab1.GetComponent<BotExperience>();
        BotExperience crew2Experience = crewMemberPrefab2.GetComponent<BotExperience>();

        //Crew 1
        SetPips(crew1GunPips, crew1Stats[0], crew1Experience.gunMaxPoints);
        SetPips(crew1RepairPips, crew1Stats[1], crew1Experience.repairMaxPoints);
        SetPips(crew1MovePips, crew1Stats[2], crew1Experience.moveMaxPoints);

        //Crew 2
        SetPips(crew2GunPips, crew2Stats[0], crew2Experience.gunMaxPoints);
        SetPips(crew2RepairPips, crew2Stats[1], crew2Experience.repairMaxPoints);
        SetPips(crew2MovePips, crew2Stats[2], crew2Experience.moveMaxPoints);
    }

    public void UpdateCrew2Profile (CharacterSelectController.CharacterName character)
    {
        crew2ProfileImage.sprite = CharacterSelectController.I.GetCharacterPortrait(character);
        // The localization key is the enum name of the character.
        crew2NameText.key = character.ToString();
    }

    /// <summary>
    /// Per pip index i: below activePips it is opaque, below futurePips it gets futurePipsAlpha,
    /// otherwise hidden. Example with 5 pips, activePips 2, futurePips 4: pips 0-1 opaque, 2-3
    /// faint, 4 hidden.
    /// </summary>
    void SetPips(Image[] pips, byte activePips, int futurePips)
    {
        for (int i = 0; i < pips.Length; i++)
        {
            // Color is a struct, so the copy is edited and written back below.
            Color pipColor = pips[i].color;

            if(activePips > i)
                pipColor.a = 1f;
            else if (futurePips > i)
                pipColor.a = futurePipsAlpha;
            else
            {
                // Hidden pips skip the colour write and keep their old alpha.
                pips[i].gameObject.SetActive(false);
                continue;
            }

            pips[i].color = pipColor;
            pips[i].gameObject.SetActive(true);
        }
    }
}
