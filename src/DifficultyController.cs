/*
 * Turns the chosen difficulty (easy, normal or hard) and an integer nightmare level into the
 * multipliers and starting values that other systems read for progression, health, respawn timing,
 * enemy behaviour, minigames and XP. Every getter reads currentDifficulty or
 * currentNightmareLevel. Those two lazily pull both values from the Photon room's custom
 * properties until a sync finds a room, so a read before Start still sees the networked setting.
 * Each tuned value picks one serialized field per difficulty tier. The nightmare-aware ones then
 * add or subtract a per-level step, and some clamp the result.
 */
using UnityEngine;
using Photon.Pun;

public class DifficultyController : MonoBehaviour
{
    /// <summary>
    /// These values travel over the network as a byte and are cast straight back, so reordering the
    /// entries changes what a synced byte means.
    /// </summary>
    public enum Difficulty
    {
        easy,
        normal,
        hard
    }

    [Header("Current Difficulty")]
    [SerializeField] Difficulty _currentDifficulty = Difficulty.normal;
    /// <summary>
    /// While difficultySynced is false, each read attempts a sync. Outside a Photon room the
    /// attempt leaves the flag unset, so every read retries and returns the serialized value in the
    /// meantime.
    /// </summary>
    public Difficulty currentDifficulty
    {
        get
        {
            if (!difficultySynced)
            {
                SyncDifficulty();
            }
            return _currentDifficulty;
        }
    }

    /// <summary>
    /// Zero means no nightmare bonus; every nightmare-aware getter skips its per-level step unless
    /// this is above zero.
    /// </summary>
    [SerializeField] int _currentNightmareLevel = 0; 
    /// <summary>
    /// Uses the same lazy sync as currentDifficulty; one SyncDifficulty call fills both values.
    /// </summary>
    public int currentNightmareLevel
    {
        get
        {
            if (!difficultySynced)
            {
                SyncDifficulty();
            }

            return _currentNightmareLevel;
        }
    }

    [Header("Progression")]

    [ReadOnly]
    [SerializeField] float easyStartingProgressLevel = 1;
    [SerializeField] float normalStartingProgressLevel = 1;
    [SerializeField] float hardStartingProgressLevel = 10;

    public float startingProgressionLevel
    {
        get
        {

            // A demo run in challenge mode bypasses the difficulty table. Because this returns
            // before reading currentDifficulty, it does not trigger a sync.
            if(DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge)
            {
                return DemoController.I.demoChallengeStartingProgressLevel;
            }

            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    return easyStartingProgressLevel;
                case Difficulty.normal:
                    return normalStartingProgressLevel;
                case Difficulty.hard:
                    return hardStartingProgressLevel;
                // Only reachable when a synced byte cast to Difficulty is not one of the three
                // named values; the level then falls back to 0.
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    return 0;
            }
        }
    }

    [Tooltip("Multiplier applied to progression level increase between battles")]
    [Range(0, 2)]
    [SerializeField] float easyProgressionModifier = 0.8f;
    [ReadOnly]
    [SerializeField] float normalProgressionModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardProgressionModifier = 1.3f;
    /// <summary>
    /// Depends on difficulty only; the nightmare level does not change this multiplier.
    /// </summary>
    public float progressionModifier
    {
        get
        {
            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    return easyProgressionModifier;
                case Difficulty.normal:
                    return normalProgressionModifier;
                case Difficulty.hard:
                    return hardProgressionModifier;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    return 0;
            }
        }
    }

    [Header("Ship Health")]
    [Tooltip("Multiplier applied to the % grey health you take when you are damaged")]
    [Range(0,2)]
    [SerializeField] float easyGreyHealthModifier = 0.8f; 
    [ReadOnly]
    [SerializeField] float normalGreyHealthModifier = 1f;
    [Range(0,2)]
    [SerializeField] float hardGreyHealthModifier = 1.3f;
    public float greyHealthModifier
    {
        get
        {
            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    return easyGreyHealthModifier;
                case Difficulty.normal:
                    return normalGreyHealthModifier;
                case Difficulty.hard:
                    return hardGreyHealthModifier;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    return 0;
            }
        }
    }

    [Tooltip("Multiplier applied to the enemy health values (excluding bosses)")]
    [Range(0, 2)]
    [SerializeField] float easyEnemyHealthModifier = 0.9f;
    [ReadOnly]
    [SerializeField] float normalEnemyHealthModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardEnemyHealthModifier = 1.2f;
    [Range(0, 1f)]
    [SerializeField] float nightmareEnemyHealthModifierPerLevel = 0.20f;
    /// <summary>
    /// Nightmare levels add linearly on top of the tier value with no upper clamp. With the
    /// defaults, hard at nightmare 2 gives 1.2 + 0.20 × 2 = 1.6.
    /// </summary>
    public float enemyHealthModifier
    {
        get
        {
            float modifier;
            if(currentDifficulty == Difficulty.easy)
            {
                modifier = easyEnemyHealthModifier;
            }
            else if(currentDifficulty == Difficulty.normal)
            {
                modifier = normalEnemyHealthModifier;
            }
            else if(currentDifficulty == Difficulty.hard)
            {
                modifier = hardEnemyHealthModifier;
            }
            else
            {
                Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                // The unknown-difficulty fallback here is 1 rather than 0, so health stays
                // unscaled instead of being zeroed.
                modifier = 1;
            }

            if(currentNightmareLevel > 0)
            {
                float healthModifier = nightmareEnemyHealthModifierPerLevel * currentNightmareLevel;
                modifier += healthModifier;
            }

            return modifier;
        }
    }

    #region Interactables
    [Header("Interactables")]
    [Header("Ammo")]
    [Tooltip("Multiplier applied to enemy ammo respawn duration (higher = slower)")]
    [Range(0, 2f)]
    [SerializeField] float easyAmmoRespawnModifier = 1.4f; 
    [ReadOnly]
    [SerializeField] float normalAmmoRespawnModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardAmmoRespawnModifier = 0.8f;
    [Range(0,1f)]
    [SerializeField] float nightmareAmmoRespawnModifierPerLevel = 0.10f;
    /// <summary>
    /// Returns 1 unless the interactable is a Dispenser attached to a ship. A player-ship ammo
    /// dispenser takes the current scenario's ammoRespawn factor and ignores difficulty, and a
    /// player toolbox dispenser stays at 1. On any other ship, ammo and toolbox dispensers take the
    /// difficulty-based enemy modifiers below, and other package types stay at 1.
    /// </summary>
    public float GetCooldownModifier(Interactable interactable)
    {
        float modifier = 1f;
        if (interactable != null)
        {
            // The as-cast yields null for a non-dispenser, so the pattern fails and the modifier
            // stays 1.
            if (interactable as Dispenser is Dispenser dispenser)
            {
                if(dispenser.ship)
                {
                    if(dispenser.ship.shipType == Ship.Type.playerShip)
                    {
                        if(dispenser.packageType == Package.Type.ammo)
                        {
                            // Multiplied onto the starting 1, so the result is the scenario value
                            // itself.
                            modifier *= ScenarioController.I.currentScenario.ammoRespawn;
                        }
                    }
                    else
                    {
                        if(dispenser.packageType == Package.Type.ammo)
                        {
                            modifier = enemyAmmoRespawnModifier;
                        }
                        if(dispenser.packageType == Package.Type.toolbox)
                        {
                            modifier = enemyToolboxRespawnModifier;
                        }
                    }
                }

            }
        }

        return modifier;
    }

    /// <summary>
    /// The tooltip says higher means a slower respawn, so nightmare levels subtract to make enemies
    /// restock faster. Hard at nightmare 3 gives 0.8 − 0.10 × 3 = 0.5.
    /// </summary>
    private float enemyAmmoRespawnModifier
    {
        get
        {

            float modifier;

            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    modifier = easyAmmoRespawnModifier;
                    break;
                case Difficulty.normal:
                    modifier = normalAmmoRespawnModifier;
                    break;
                case Difficulty.hard:
                    modifier = hardAmmoRespawnModifier;
                    break;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    modifier = 1;
                    break;
            }

            if(currentNightmareLevel > 0)
            {
                float ammoModifier = nightmareAmmoRespawnModifierPerLevel * currentNightmareLevel;
                modifier -= ammoModifier;
            }

            // The 0.01 floor keeps the multiplier positive once nightmare steps exceed the tier
            // value. For example, hard at nightmare 8 gives 0.8 − 0.8 = 0, which is clamped to
            // 0.01. There is no upper bound.
            modifier = Mathf.Clamp(modifier, 0.01f, float.PositiveInfinity);

            return modifier;
        }
    }

    [Header("Toolbox")]
    [Tooltip("Multiplier applied to enemy toolbox respawn duration (higher = slower)")]
    [Range(0, 2f)]
    [SerializeField] float easyToolboxRespawnModifier = 1.4f; 
    [ReadOnly]
    [SerializeField] float normalToolboxRespawnModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardToolboxRespawnModifier = 0.8f;
    [Range(0,1f)]
    [SerializeField] float nightmareToolboxRespawnModifierPerLevel = 0.10f;

    /// <summary>
    /// Same shape as enemyAmmoRespawnModifier, using the toolbox fields. Easy at nightmare 2 gives
    /// 1.4 − 0.10 × 2 = 1.2, floored at 0.01.
    /// </summary>
    private float enemyToolboxRespawnModifier
    {
        get
        {

            float modifier;

            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    modifier = easyToolboxRespawnModifier;
                    break;
                case Difficulty.normal:
                    modifier = normalToolboxRespawnModifier;
                    break;
                case Difficulty.hard:
                    modifier = hardToolboxRespawnModifier;
                    break;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    modifier = 1;
                    break;
            }

            if (currentNightmareLevel > 0)
            {
                float ammoModifier = nightmareToolboxRespawnModifierPerLevel * currentNightmareLevel;
                modifier -= ammoModifier;
            }

            modifier = Mathf.Clamp(modifier, 0.01f, float.PositiveInfinity);

            return modifier;
        }
    }
    #endregion

    #region Enemy Bot behavior
    [Header("Gun Rarity")]
    [Tooltip("Multiplier applied to progress level when calculating enemy gun rarity ranges")]
    [Range(0, 2f)]
    [SerializeField] float easyGunRarityModifier = 0.9f; 
    [ReadOnly]
    [SerializeField] float normalGunRarityModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardGunRarityModifier = 1.1f;
    [Range(0, 1f)]
    [SerializeField] float nightmareGunRarityModifierPerLevel = 0.20f;
    /// <summary>
    /// Scales the progress level used to pick enemy gun rarity. Nightmare levels add with no clamp,
    /// so normal at nightmare 5 gives 1 + 0.20 × 5 = 2.
    /// </summary>
    public float gunRarityModifier
    {
        get
        {
            float modifier;
            if(currentDifficulty == Difficulty.easy)
            {
                modifier = easyGunRarityModifier;
            }
            else if(currentDifficulty == Difficulty.normal)
            {
                modifier = normalGunRarityModifier;
            }
            else if(currentDifficulty == Difficulty.hard)
            {
                modifier = hardGunRarityModifier;
            }
            else
            {
                Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                modifier = 1;
            }

            if(currentNightmareLevel > 0)
            {
                float rarityModifier = nightmareGunRarityModifierPerLevel * currentNightmareLevel;
                modifier += rarityModifier;
            }

            return modifier;
        } 
    }

    [Header("Bots")]
    [Tooltip("Multiplier applied to enemy bot walk speed (lower = slower)")]
    [Range(0,2f)]
    [SerializeField] float easyBotWalkSpeedModifier = 0.9f; 
    [ReadOnly]
    [SerializeField] float normalBotWalkSpeedModifier = 1f;
    [Range(0,2f)]
    [SerializeField] float hardBotWalkSpeedModifier = 1.1f;
    [Range(0,1f)]
    [SerializeField] float nightmareBotWalkSpeedModifierPerLevel = 0.10f;

    [Tooltip("Max possible modifier applied to bot walk speed")]
    [SerializeField] float maxBotWalkSpeedModifier = 3f;

    /// <summary>
    /// Nightmare levels add to the tier value before clamping.
    /// </summary>
    public float enemyBotWalkSpeedModifier
    {
        get
        {

            float modifier;

            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    modifier = easyBotWalkSpeedModifier;
                    break;
                case Difficulty.normal:
                    modifier = normalBotWalkSpeedModifier;
                    break;
                case Difficulty.hard:
                    modifier = hardBotWalkSpeedModifier;
                    break;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    modifier = 1;
                    break;
            }

            if (currentNightmareLevel > 0)
            {
                float walkSpeedModifier = nightmareBotWalkSpeedModifierPerLevel * currentNightmareLevel;
                modifier += walkSpeedModifier;
            }

            // The range is 0.01 to maxBotWalkSpeedModifier. With the defaults, normal at nightmare
            // 5 gives 1.5, while hard at nightmare 25 gives 1.1 + 2.5 = 3.6, which is capped at 3.
            modifier = Mathf.Clamp(modifier, 0.01f, maxBotWalkSpeedModifier);


            return modifier;
        }
    }
    #endregion

    #region Minigames
    [Header("Minigames")]
    [Tooltip("Multiplier applied to minigame objective targets (lower = easier)")]
    [Range(0, 2)]
    [SerializeField] float easyMinigameObjectiveModifier = 0.9f; 
    [ReadOnly]
    [SerializeField] float normalMinigameObjectiveModifier = 1f;
    [Range(0, 2)]
    [SerializeField] float hardMinigameObjectiveModifier = 1.1f;
    /// <summary>
    /// Depends on difficulty only, like progressionModifier; the unknown-difficulty fallback
    /// returns 0.
    /// </summary>
    public float minigameObjectiveModifier
    {
        get
        {
            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    return easyMinigameObjectiveModifier;
                case Difficulty.normal:
                    return normalMinigameObjectiveModifier;
                case Difficulty.hard:
                    return hardMinigameObjectiveModifier;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    return 0;
            }
        }
    }
    #endregion

    #region XP Gain
    [Header("XP Reward")]
    [Tooltip("Multiplier applied to amount fo XP gained by the player at the end of a run")]
    [Range(0, 2)]
    [ReadOnly]
    [SerializeField] float easyXPModifier = 1f;
    [Range(0, 2f)]
    [SerializeField] float normalXPModifier = 1.2f; 
    [Range(0, 2)]
    [SerializeField] float hardXPModifier = 1.4f;
    /// <summary>
    /// Easy is the 1x baseline here, and normal and hard pay more XP by default.
    /// </summary>
    public float xpModifier
    {
        get
        {
            switch (currentDifficulty)
            {
                case Difficulty.easy:
                    return easyXPModifier;
                case Difficulty.normal:
                    return normalXPModifier;
                case Difficulty.hard:
                    return hardXPModifier;
                default:
                    Debug.LogError("Difficulty not recognized: " + currentDifficulty);
                    return 0;
            }
        }
    }
    #endregion

    [Header("Sprites")]
    [SerializeField] Sprite easyDifficultySprite;
    [SerializeField] Sprite normalDifficultySprite;
    [SerializeField] Sprite hardDifficultySprite;

    /// <summary>
    /// Set only after a sync attempt that found a room, and never reset in this class. Once it is
    /// true, later changes to the room properties are not read again.
    /// </summary>
    bool difficultySynced;
    /// <summary>
    /// Copies the room's "dif" and "nig" custom properties into the backing fields; a missing key
    /// keeps the serialized value. Both are unboxed as byte, so they must be stored as boxed bytes,
    /// because unboxing any other type throws InvalidCastException. This also limits the networked
    /// nightmare level to 0–255.
    /// </summary>
    void SyncDifficulty()
    {
        if (PhotonNetwork.CurrentRoom == null)
        {
            // Leaving difficultySynced false here lets the next getter call try again once a room
            // exists.
            return;
        }

        ExitGames.Client.Photon.Hashtable roomProperites = PhotonNetwork.CurrentRoom.CustomProperties;

        if (roomProperites != null)
        {
            object networkDifficulty = null;
            object networkNightmareLevel = null;

            roomProperites.TryGetValue("dif", out networkDifficulty);
            roomProperites.TryGetValue("nig", out networkNightmareLevel);

            if (networkDifficulty != null)
            {
                byte syncedDifficulty = (byte)networkDifficulty;
                // No range check: a byte outside 0–2 becomes an unnamed enum value, which the
                // getters' default branches log.
                _currentDifficulty = (DifficultyController.Difficulty)syncedDifficulty;
            }

            if (networkNightmareLevel != null)
            {
                byte syncedNightmareLevel = (byte)networkNightmareLevel;
                _currentNightmareLevel = syncedNightmareLevel;
            }

        } 
        difficultySynced = true;
    }

    DifficultySafetyNet safetyNet;

    private void Awake()
    {
        // GetComponent returns null when no DifficultySafetyNet is on the same GameObject.
        safetyNet = GetComponent<DifficultySafetyNet>();
    }

    void Start()
    {
        // Eager sync at startup. The lazy getters still cover reads that happen earlier and a room
        // that is joined later.
        SyncDifficulty();
    }

    /// <summary>
    /// Logs and returns null for an unrecognized difficulty value.
    /// </summary>
    public Sprite GetCurrentDifficultySprite()
    {
        if(currentDifficulty == Difficulty.easy)
        {
            return easyDifficultySprite;
        }
        else if(currentDifficulty == Difficulty.normal)
        {
            return normalDifficultySprite;
        }
        else if(currentDifficulty == Difficulty.hard)
        {
            return hardDifficultySprite;
        }
        else
        {
            Debug.LogError("Difficulty not recognized: " + currentDifficulty);
            return null;
        }
    }

}
