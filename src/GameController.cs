/*
 * Holds global run settings and the pause, game-over and completion flags, and persists as a
 * single instance across scene loads. In Awake it collects the sub-controllers among its children
 * so other code reaches them through this instance, while scene objects come lazily from
 * GameSceneVariables. Pausing disables player input and, offline only, stops time and the SFX bus.
 * Ending a run clears the autosave, then a coroutine hides the HUD, locks input and shows a
 * game-over panel. The restart methods reset run state and destroy persistent singletons, this one
 * included, after starting a scene transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Global instance set in Awake; other classes, such as the feedback pauser, read isPaused
    /// through it.
    /// </summary>
    public static GameController I;

    [Header("Tutorials")]
    [Tooltip("Whether or not tooltips are displayed when a player tries to do something they can't")]
    public bool tooltipsEnabled = true;

    [Header("Damage")]
    [Tooltip("Whether or not the damage is on")]
    public bool shipsTakeDamage = true;
    [Tooltip("Whether enemy ships also use the orange health system")]
    public bool enemyShipsHaveRepairableHealth = false;
    [Tooltip("What layers are impacted by gun/projectile targeting raycasts (colliders only)")]
    public LayerMask damageLayerMaskColliders = ~0;
    [Tooltip("What layers are impacted by gun/projectile targeting raycasts (triggers only)")]
    public LayerMask damageLayerMaskTriggers = ~0;

    [Header("Single Player")]
    [Tooltip("Should Jeevs be auto-enabled when only one player is enabled")]
    public bool enableJeevesForSinglePlayer = true;

    [Header("Controls")]
    [Tooltip("Whether or not the keyboard should be treated as controller 1")]
    public bool useKeyboardAsController1 = false;
    [Tooltip("Whether or not players have seen the image showing controls")]
    [ReadOnly]
    public bool isPaused = false;

    [Tooltip("Whether the player has died and the game has ended")]
    [ReadOnly]
    public bool gameHasEnded = false;
    [Tooltip("Whether the player has completed a run by reaching the end")]
    [ReadOnly]
    public bool gameComplete = false;
    [Tooltip("Has the player seen the grey damage tooltip already this run")]
    [ReadOnly]
    public bool greyDamageTooltipShown;

    [Header("Debug")]
    [Tooltip("Players that started the run (default to shipAI for no player)")]
    [ReadOnly]
    public CharacterSelectController.CharacterName[] startingPlayerCharacters = new CharacterSelectController.CharacterName[]{
        CharacterSelectController.CharacterName.shipAI,
        CharacterSelectController.CharacterName.shipAI,
        CharacterSelectController.CharacterName.shipAI,
        CharacterSelectController.CharacterName.shipAI
    };

    [HideInInspector]
    public GameSceneVariables _variables;
    [HideInInspector]
    public MissionController missionC;
    [HideInInspector]
    public ExperienceController experienceC;
    [HideInInspector]
    public PlayerShipController playerShipC;
    [HideInInspector]
    public WalletController walletC;
    [HideInInspector]
    public UpgradeController upgradeC;
    [HideInInspector]
    public ShopController shopC;
    [HideInInspector]
    public ProgressionController progressC;
    [HideInInspector]
    public DialogueController dialogueC;
    [HideInInspector]
    public ModController modC;
    [HideInInspector]
    public SectorController sectorC;
    [HideInInspector]
    public DifficultyController difficultyC;
    private SeedController _seedC;
    /// <summary>
    /// Looked up among the children on first access and cached afterwards.
    /// </summary>
    public SeedController seedC
    {
        get
        {
            if(_seedC==null)
            {
                _seedC = GetComponentInChildren<SeedController>();
            }
            return _seedC;
        }
    }
    [HideInInspector]
    public UnityEvent gameEnded;

    private bool inputEnabledOnPause = true;

    //Awake is always called before any Start functions
    void Awake()
    {
        //If another instance already exists, destroy this one
        if (I != this && I != null)
            Destroy(gameObject);

        //Otherwise this becomes the instance
        else
        {
            I = this;
            DontDestroyOnLoad(gameObject);
        }

        // Awake continues after Destroy on a duplicate, because Unity removes the object at the
        // end of the frame, so a duplicate still fills its own references.
        missionC = GetComponentInChildren<MissionController>();
        experienceC = GetComponentInChildren<ExperienceController>();
        playerShipC = GetComponentInChildren<PlayerShipController>();
        walletC = GetComponentInChildren<WalletController>();
        upgradeC = GetComponentInChildren<UpgradeController>();
        shopC = GetComponentInChildren<ShopController>();
        progressC = GetComponentInChildren<ProgressionController>();
        dialogueC = GetComponentInChildren<DialogueController>();
        modC = GetComponentInChildren<ModController>();
        sectorC = GetComponentInChildren<SectorController>();
        difficultyC = GetComponentInChildren<DifficultyController>();

        if(!shipsTakeDamage)
        {
            Debug.LogWarning("Player damage turned off");
        }
    }

    void Start()
    {
        // Starting always resumes the SFX bus and reports a run start to analytics.
        RuntimeManager.GetBus("Bus:/SFX").setPaused(false);
        AnalyticsController.I.RunStart();
    }

    public GameSceneVariables variables
    {
        get
        {
            // Unity's null check treats a destroyed object as null, so after a scene change the
            // next access finds the new scene's component.
            if(_variables==null)
            {
                _variables = FindObjectOfType<GameSceneVariables>();
            }
            return _variables;
        }
    }

    public void TogglePause(bool pause)
    {
        // Repeating the current pause state does nothing, which keeps the saved input state from
        // being overwritten.
        if(isPaused==pause) { return; }

        if(pause)
        {
            // Disable inputs on pause
            if (variables.players[0]!=null){
                // Only player 0's input state is saved, and it stands for every player: if it was
                // off when pausing, unpausing leaves all input off. When slot 0 is empty, the
                // previous value is kept.
                inputEnabledOnPause = variables.players[0].input.inputEnabled; 
            }
            foreach(PlayerController player in variables.players)
            {
                if(player!=null)
                {
                    player.input.inputEnabled = false;
                }
            }
        }
        else
        {
            // Reenable inputs based on inputEnabledOnPause
            if(inputEnabledOnPause)
            {
                foreach(PlayerController player in variables.players)
                {
                    if(player!=null)
                    {
                        player.input.inputEnabled = true;
                    }
                }
            }
            // The saved state is reset to true after each unpause.
            inputEnabledOnPause = true;
        }

        // Online, time and the SFX bus keep running, so pausing only blocks input and shows the
        // menu.
        if (!NetworkingController.I.isConnected)
        {
            if (pause)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
            
            RuntimeManager.GetBus("Bus:/SFX").setPaused(pause);
        }

        isPaused = pause;

        variables.pauseCanvas.gameObject.SetActive(pause);
    }

    public void RestartGameFromMainMenu()
    {
        ResetPersistentVariables();
        Destroy(ScenarioController.I.gameObject);
        NetworkingController.I.sceneController.StartSceneTransition(false, "MainMenu", false);
        Destroy(this.gameObject);
    }

    public void RestartGameFromCharSelect()
    {
        ResetPersistentVariables();
        if (!DemoController.I.demoModeEnabled)
        {
            // The new seed is written to the room's custom properties so every client in the room
            // reads the same value. Demo mode skips this and keeps the current seed.
            string seed = seedC.GenerateRandomSeedNumber();
            if (Photon.Pun.PhotonNetwork.CurrentRoom != null)
            {
                ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable { { "seed", seed } };
                Photon.Pun.PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);
            }
        }
        NetworkingController.I.sceneController.StartSceneTransition(false, "CharacterSelect", true);
        Destroy(this.gameObject);
    }

    public void ResetPersistentVariables()
    {
        // Reset timescale just in case game was ended during pause
        Time.timeScale = 1;

        // Reset all savedplayer properties
        if(Photon.Pun.PhotonNetwork.LocalPlayer != null && Photon.Pun.PhotonNetwork.LocalPlayer.CustomProperties != null)
        Photon.Pun.PhotonNetwork.LocalPlayer.CustomProperties.Clear();

        // These singletons are destroyed so the next run creates fresh ones.
        AchievementController.I.ResetRunBasedAchievements();
        Destroy(CharacterSelectController.I.gameObject);
        Destroy(PlaytestController.I.gameObject);
        Destroy(WorldController.I.gameObject);
    }

    public void EndGame(bool gameIsComplete)
    {
        gameHasEnded = true;
        gameComplete = gameIsComplete;
        AnalyticsController.I.GameOver();

        // Clear the autosave file after dying, absolutely critical.
        SaveController.I.autosaveController.ClearAutosaveFile();

        // The flags and the autosave are handled synchronously here, before the coroutine's first
        // frame.
        StartCoroutine(EndGameCoroutine(gameIsComplete));
    }

    IEnumerator EndGameCoroutine(bool gameIsComplete)
    {
        gameEnded.Invoke();
        // Damage stays off for this instance; a restart destroys it, and a new instance starts
        // from the field default.
        shipsTakeDamage = false;

        // Hide all the UI
        variables.hud.ChangeHUDMode(HUDController.HUDMode.none);

        // Disable controls
        for (int i = 0; i < variables.players.Length; i++)
        {
            if (variables.players[i] != null)
            {
                variables.players[i].GetComponent<PlayerInputController>().inputEnabled = false;
            }
        }

        // WaitForSeconds uses scaled time, so this waits two seconds of game time.
        yield return new WaitForSeconds(2f);

        if (DemoController.I.demoModeEnabled)
        {
            variables.demoGameOverPanel.SetActive(true);
        }
        else
        {
            variables.gameOverPanel.SetActive(true);
        }
        

        // Activate death visual effect if the ship actually died.
        if(gameIsComplete==false)
        {
            // The death effect starts only for a failed run, when a player ship exists and its
            // hull health is zero or more.
            if(variables.playerShip && variables.playerShip.health.currentHullHealth>=0)
            {
                variables.playerShip.health.StartDeath();
            }
        }

        yield return null;
    }
}
