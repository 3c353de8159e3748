/*
 * Asset describing one mission: its type, world, enemies, scene, rewards, objectives and
 * briefings. Reward values are stored in anti-cheat obscured integers behind plain int properties.
 * XP is scaled by the current scenario. Briefings are chosen by translator mod count, by the
 * scenario intro or at random, and objective targets are scaled by the difficulty's minigame
 * modifier.
 */
using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

[CreateAssetMenu]
[System.Serializable]
public class Mission : ScriptableObject
{
    [Header("Remember to add to mission array in MissionController")]
    public Type type;
    public enum Type { combat, tutorial, shop, boss, custom, combat_challenging, minigame, survival, worldExit, epilogue, encounter, random }
    [Tooltip("Which world type this mission is specific to (standard = can be in any world)")]
    public WorldController.WorldType worldType;
    [Tooltip("If enemy ship(s) are to be spawned, which ships?")]
    public GameObject[] enemiesToSpawn;
    [Tooltip("If a specific enemy faction is to be spawned, which faction?")]
    public ShipFaction.Faction specificEnemyFaction;
    [Tooltip("If a scene is to be loaded additively, which scene should load")]
    public string sceneToLoad = "";
    [Tooltip("If a controller specific to this mission is to be spawned on mission start, set it here")]
    public GameObject missionManagerToSpawn;
    [Tooltip("Where the player's ship should be positioned on the screen")]
    public CameraController.ShipPosition playerShipPosition;
    [Tooltip("Length of the mission if it has a fixed duration (e.g. survival, minigames)")]
    public float duration;
    [Tooltip("Whether this mission has objectives within it")]
    public bool hasObjectives;
    [Tooltip("Should players collect/reach unlimited targets for this mission")]
    public bool unlimitedTargetCount = false;

    [Header("Briefing")]
    [Tooltip("The dialogue and dialogue options that will appear as the mission is triggered")]
    [SerializeField] private DialogueObject[] missionBriefings;
    public enum BriefingType { none, custom, combat_setByShip }
    /// <summary>
    /// When set, this takes precedence over both the scenario-intro and the random choice in
    /// GetBriefing.
    /// </summary>
    [SerializeField] private bool pickBriefingFromTranslatorCount;

    [Tooltip("Can only trigger if no tags required, or player has been tagged with ANY of the below (only one required, not all)")]
    [Header("Tags")]
    public List<DialogueTagRequirement> tagsRequired = new List<DialogueTagRequirement>();

    [Header("Player Rewards")]
    [Tooltip("How much money will be distributed across players")]
    [SerializeField] private ObscuredInt _missionCompleteReward = 0;
    public int missionCompleteReward { get { return _missionCompleteReward; } set { _missionCompleteReward = value; } }
    [Tooltip("If mission reward is split evenly by player, irrespective of performance")]
    public bool splitMissionRewardEvenly = true;
    [Tooltip("How much experience should each player get after completing the mission")]
    [SerializeField] private ObscuredInt _xpReward = 0;
    /// <summary>
    /// The stored value is multiplied by the current scenario's playerXP and rounded, so 100 stored
    /// with a playerXP of 1.5 returns 150. The setter writes the unscaled value.
    /// </summary>
    public int xpReward { get { return Mathf.RoundToInt(_xpReward * ScenarioController.I.currentScenario.playerXP); } set { _xpReward = value; } }

    [Header("Mission Objectives")]
    [Tooltip("Localization key used to generate heading on HUD")]
    public string headingKey = "";
    [Tooltip("Localization key used to generate description on HUD")]
    public string descriptionKey = "";
    [Tooltip("Whether the mission ends if the duration is reached (if time-based mission)")]
    public bool endMissionAfterDuration = true;
    [Tooltip("How many objectives (e.g. collect things, race to waypoints) need to be completed to receive bonus reward")]
    [SerializeField] private int[] targetObjectiveCountByPlayerCount = new int[5];
    [Tooltip("If mission is objective based (e.g. collec things, race to waypoints), how much should be given each time a player reaches an objective (depending on how many total players)")]
    public int[] objectiveCompleteRewardByPlayerCount = new int[] { 0, 10, 5, 3, 2 };

    [Header("Mods")]
    [Tooltip("Do mods charge while player is in this mission?")]
    public bool modsChargeDuringMission = false;

    public DialogueObject GetBriefing()
    {
        // Returns null when no briefings are set, whatever the other options are.
        if (missionBriefings != null && missionBriefings.Length > 0)
        {
            if (pickBriefingFromTranslatorCount)
            {
                int modCount = GameController.I.modC.GetCountOfMod(GameController.I.modC.translatorMod);
                // The translator count is clamped into range: with three briefings, 0 translators
                // picks the first and 5 picks the third.
                return missionBriefings[Mathf.Clamp(modCount, 0, missionBriefings.Length - 1)];
            }
            else
            {
                // The scenario intro ignores its own briefing list and uses the current scenario's
                // dialogue, but only when that list is non-empty.
                if (this == GameController.I.missionC.scenarioIntro)
                {
                    return ScenarioController.I.currentScenario.dialogueObject;
                }
                else
                {
                    // Integer Random.Range excludes the upper bound, so every index can be picked
                    // and none falls outside the array.
                    int randomBriefing = Random.Range(0, missionBriefings.Length);
                    return missionBriefings[randomBriefing];
                }
            }
        }

        return null;
    }

    public int GetTargetObjectiveCount(int playerCount)
    {
        // The base target is multiplied by the difficulty modifier and rounded; a target of 6 with
        // a modifier of 1.5 gives 9.
        return Mathf.RoundToInt(targetObjectiveCountByPlayerCount[playerCount] * GameController.I.difficultyC.minigameObjectiveModifier);
    }
}
