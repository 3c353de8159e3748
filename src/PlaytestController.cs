/*
 * Holds inspector switches for playtesting as a single object kept across scene loads, and applies
 * them to the game when StartPlaytestController is called. Awake keeps only the first instance and
 * can show the debug canvas, while the startup overrides run only in debug mode.
 */
using UnityEngine;

public class PlaytestController : MonoBehaviour
{
    public static PlaytestController I;

    public bool debugModeEnabled;
    public bool startOnline;
    public bool debugCanvasEnabled;

    [Header("Progress")]
    [Range(1f, 200f)]
    public float startingProgressLevel = 1;

    [Header("Testing Specific Missions")]
    public bool loadSpecificMissionOnStart;
    public Mission specificMissionToLoad;
    public bool skipIntro;
    public Scenario specificScenarioToLoad;
    [Range(0, 5)]
    public int startingWorldIndex;
    public WorldController.WorldType startingWorldType;

    [Header("Player Wallets")]
    [SerializeField]
    public int startingPlayerBalance;

    [Header("Character Selection")]
    public bool enableJeevesForSinglePlayer = true;

    [Header("Player Experience")]
    [Range(1, 5)]
    [SerializeField]
    private int startingPlayerLevel = 1;

    [Header("Achievements & Rewards")]
    [SerializeField]
    private bool allAchievementsComplete;

    [Header("Scene References")]
    public ProgressDebugCanvas debugCanvas;

    [Header("Debug")]
    [Tooltip("Whether the playtest controller has set up a scene already (and therefore shouldn't for subsequent scenes)")]
    public bool hasSetUpFirstScene;

    void Awake() {
        // A second copy loaded with a later scene destroys itself so the first instance and its
        // settings stay in use.
        if (I != this && I != null) {
            Destroy(gameObject);
        } else {
            I = this;
            DontDestroyOnLoad(gameObject);
        }

        // The debug canvas is shown by its own flag, even when debug mode is off.
        if (debugCanvasEnabled) {
            debugCanvas.gameObject.SetActive(true);
        }

        if (!debugModeEnabled) {
            return;
        }
        Debug.Log("Debug mode enabled");
    }

    /// <summary>
    /// Needs NetworkingController, GameController and AchievementController to exist when called,
    /// since each override reaches them directly.
    /// </summary>
    public void StartPlaytestController() {
        if (!debugModeEnabled) {
            return;
        }
        //TESTING THINGS ON STARTUP
        if (startOnline) {
            NetworkingController.I.ConnectToPhoton();
        }

        //Adjust progress 
        if (startingProgressLevel > 1) {
            GameController.I.progressC.currentProgressLevel = startingProgressLevel;
        }

        //Adjust every player's starting level (players spawned after this get the level-up panel)
        if (startingPlayerLevel > 1) {
            // Every existing player experience entry gets the same level, from 2 to 5 as set by
            // the range.
            foreach (PlayerExperience playerExperience in GameController.I.experienceC.playerExperienceStats) {
                playerExperience.playerLevel = startingPlayerLevel;
            }
        }

        //Set all achievements to complete for testing
        if (allAchievementsComplete) {
            AchievementController.I.CompleteAllAchievements();
        }
    }
}
