/*
 * Prepares the end-of-mission earnings table each time it is shown. OnEnable hides player columns
 * for empty player slots and crew columns beyond the ship's bot count, and resets and collects the
 * rest. It then finds the highest value of each stat across the collected columns before switching
 * them on. The public highest fields are recomputed from zero on each showing.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class MissionCompleteScreen : MonoBehaviour
{
    public MissionCompletePlayerEarnings[] playerEarningsTable;
    public MissionCompletePlayerEarnings[] crewEarningsTable;
    /// <summary>
    /// Rebuilt on every enable; holds only the columns that belong to a present player or an
    /// existing bot.
    /// </summary>
    List<MissionCompletePlayerEarnings> earningsColumnToActivate = new List<MissionCompletePlayerEarnings>();

    [Header("Debug")]
    public int highestMoney;
    public int highestDamage;
    public int highestDisabled;
    public int highestReloaded;
    public int highestRepaired;
    public int highestRecovered;
    public int highestStatuses;

    private void OnEnable()
    {
        earningsColumnToActivate.Clear();

        for (int i = 0; i < playerEarningsTable.Length; i++)
        {
            // Players are read by the table's index, so the players list needs at least as many
            // entries as the table.
            if (GameController.I.variables.players[i] != null)
            {
                playerEarningsTable[i].ResetNumbers();
                earningsColumnToActivate.Add(playerEarningsTable[i]);
            }
            else
            {
                playerEarningsTable[i].gameObject.SetActive(false);
            }
        }

        // Crew columns beyond the current bot count are switched off, so a crew column left active
        // by an earlier mission is hidden.
        for (int i = 0; i < crewEarningsTable.Length; i++)
        {
            if (GameController.I.variables.playerShip.botController.bots.Count > i)
            {
                crewEarningsTable[i].ResetNumbers();
                earningsColumnToActivate.Add(crewEarningsTable[i]);
            }
            else
            {
                crewEarningsTable[i].gameObject.SetActive(false);
            }
        }

        // Runs after both column lists are gathered, since only those columns are scanned, and
        // before the columns are activated.
        CalculateHighestValues();

        if (earningsColumnToActivate.Count > 0)
        {
            // Only switches columns on; columns that are already active stay active.
            for (int i = 0; i < earningsColumnToActivate.Count; i++)
            {
                earningsColumnToActivate[i].gameObject.SetActive(true);
            }
        }
    }

    private void CalculateHighestValues()
    {
        // Every high starts at 0, so each stays 0 when no column is shown.
        highestMoney = 0;
        highestDamage = 0;
        highestDisabled = 0;
        highestReloaded = 0;
        highestRepaired = 0;
        highestRecovered = 0;
        highestStatuses = 0;

        if (earningsColumnToActivate.Count > 0)
        {
            // Money comes from every mission reward in the wallet rather than from the columns;
            // the loop runs only when at least one column is shown.
            foreach (int reward in GameController.I.walletC.rewardsDuringMission)
            {
                if (reward > highestMoney) { highestMoney = reward; }
            }

            foreach (MissionCompletePlayerEarnings column in earningsColumnToActivate)
            {
                // Columns whose character has no mission stats are skipped.
                if (column.character.missionStats) 
                {
                    // The float stat is compared before rounding: stats of 10.6 and then 10.7 give
                    // 11, because 10.7 is not above 11.
                    if (column.character.missionStats.damageDealt > highestDamage)
                    {
                        highestDamage = Mathf.RoundToInt(column.character.missionStats.damageDealt);
                    }

                    if (column.character.missionStats.disabledInteractables > highestDisabled)
                    {
                        highestDisabled = Mathf.RoundToInt(column.character.missionStats.disabledInteractables);
                    }

                    if (column.character.missionStats.reloadedInteractables > highestReloaded)
                    {
                        highestReloaded = Mathf.RoundToInt(column.character.missionStats.reloadedInteractables);
                    }

                    if (column.character.missionStats.repairedInteractables > highestRepaired)
                    {
                        highestRepaired = Mathf.RoundToInt(column.character.missionStats.repairedInteractables);
                    }

                    if (column.character.missionStats.recoveredHullDamage > highestRecovered)
                    {
                        highestRecovered = Mathf.RoundToInt(column.character.missionStats.recoveredHullDamage);
                    }

                    if (column.character.missionStats.statusRemovedInteractables > highestStatuses)
                    {
                        highestStatuses = Mathf.RoundToInt(column.character.missionStats.statusRemovedInteractables);
                    }
                }
            }
        }
    }
}
