/*
 * Debug overlay showing the current mission, ship level, progress level and world index, plus a
 * rolling list of recent notes. Stats refresh on six mission events and whenever a note is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressDebugCanvas : MonoBehaviour
{
    [SerializeField]
    private Text currentMissionText;
    [SerializeField]
    private Text playerLevelText;
    [SerializeField]
    private Text difficultyLevelText;
    [SerializeField]
    private Text worldIndexText;

    [Header("Notes")]
    [SerializeField]
    private Text notesText;
    [SerializeField]
    private int maxLinesOfNotes = 6;
    [SerializeField]
    private List<string> noteStrings = new List<string>();
    [SerializeField]
    private int currentNoteIndex;

    /// <summary>
    /// Requires GameController and its mission controller to be ready at Start; the direct call
    /// fills the texts before any event fires.
    /// </summary>
    private void Start()
    {
        GameController.I.missionC.openMap.AddListener(UpdateStats);
        GameController.I.missionC.completeMissionEvent.AddListener(UpdateStats);
        GameController.I.missionC.startCombatMission.AddListener(UpdateStats);
        GameController.I.missionC.startBossMission.AddListener(UpdateStats);
        GameController.I.missionC.startNonCombatMission.AddListener(UpdateStats);
        GameController.I.missionC.startMinigameMission.AddListener(UpdateStats);

        UpdateStats();
    }

    void UpdateStats() {
        if (GameController.I.missionC.currentMission) {
            currentMissionText.text = GameController.I.missionC.currentMission.name;
        } else {
            currentMissionText.text = "None";
        }

        // The player level field shows the player ship's level.
        playerLevelText.text = GameController.I.variables.playerShip.shipLevel.ToString();
        difficultyLevelText.text = GameController.I.progressC.currentProgressLevel.ToString();
        worldIndexText.text = WorldController.I.currentWorldIndex.ToString();
    }

    /// <summary>
    /// The counter grows until it reaches maxLinesOfNotes, after which each new note drops the
    /// oldest; with 6 lines, the seventh note removes the first and six remain.
    /// </summary>
    public void UpdateNotesAndStats(string stringToAdd) {
        noteStrings.Add(stringToAdd);
        if(currentNoteIndex >= maxLinesOfNotes) {
            noteStrings.RemoveAt(0);
        } else {
            currentNoteIndex++;
        }
        // All notes are rebuilt into one string, each ending with a newline.
        string newString = "";
        for(int i = 0;i<noteStrings.Count;i++) {
            newString += noteStrings[i] + "\n";
        }

        notesText.text = newString;

        UpdateStats();
    }
}
