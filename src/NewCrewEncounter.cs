/*
 * Spawns a crew member on the player ship when the encounter starts. It uses the prefab and stats
 * chosen in the dialogue panel, or calls SpawnCrewMember(null, false) when none was chosen. The
 * choice is then cleared so it is not used again. Half a second later it shows a delegation tip
 * next to the matching crew panel, based on how many bots the ship now has.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewCrewEncounter : MonoBehaviour
{
    [Tooltip("The tip about delegation that shows up when you hire your first crew member")]
    [SerializeField] private RectTransform newCrewTooltip;

    [Tooltip("The tip about switching delegation that shows up when you hire your second crew member")]
    [SerializeField] private RectTransform multipleCrewTooltip;

    private void Start()
    {
        ShipCrewController shipCrew = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();

        if (GameController.I.variables.hud.dialoguePanel.chosenNewCrewMemberPrefab)
        {
            shipCrew.SpawnCrewMember(GameController.I.variables.hud.dialoguePanel.chosenNewCrewMemberPrefab, true, GameController.I.variables.hud.dialoguePanel.chosenNewCrewMemberStats);
        }
        else
        {
            shipCrew.SpawnCrewMember(null, false);
        }

        // Cleared after spawning so a later encounter does not spawn the same chosen member again.
        GameController.I.variables.hud.dialoguePanel.chosenNewCrewMemberPrefab = null;
        StartCoroutine(Tooltip());
    }

    private IEnumerator Tooltip()
    {
        yield return new WaitForSeconds(.5f);
        // One bot or fewer shows the first-crew tip at crew panel 0, and exactly two shows the
        // switching tip at panel 1. Three or more show no tip.
        if (GameController.I.variables.playerShip.botController.bots.Count <= 1)
        {
            newCrewTooltip.transform.position = GameController.I.variables.hud.crewPanels[0].transform.position;
            newCrewTooltip.gameObject.SetActive(true);
        }    
        else if (GameController.I.variables.playerShip.botController.bots.Count == 2)
        {
            multipleCrewTooltip.transform.position = GameController.I.variables.hud.crewPanels[1].transform.position;
            multipleCrewTooltip.gameObject.SetActive(true);
        }

        yield return null;
    }
}
