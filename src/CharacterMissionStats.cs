/*
 * Per-character mission counters, zeroed whenever the mission controller fires its start-mission
 * event.
 */
using UnityEngine;
using TMPro;

public class CharacterMissionStats : MonoBehaviour
{
    [Header("Debug")]
    [ReadOnly]
    public float damageDealt;
    [ReadOnly]
    public int disabledInteractables;
    [ReadOnly]
    public int reloadedInteractables;
    [ReadOnly]
    public int repairedInteractables;
    [ReadOnly]
    public float recoveredHullDamage;
    [ReadOnly]
    public int statusRemovedInteractables;

    void Start()
    {
        // The counters are cleared only when that event fires, not by Start itself.
        GameController.I.missionC.startMissionEvent.AddListener(ResetStats);
    }

    public void ResetStats()
    {
        damageDealt = 0f;
        disabledInteractables = 0;
        reloadedInteractables = 0;
        repairedInteractables = 0;
        recoveredHullDamage = 0f;
        statusRemovedInteractables = 0;
    }
}
