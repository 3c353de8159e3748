/*
 * Holds the catalogue of playable characters and the per-player colors, materials and layers used
 * on the character select screen, as one instance kept across scene loads. CharacterModelAttribute
 * pairs each enum name with its model, images, player prefab, obscured starting stats and the
 * rewards that unlock the character and its ability. The getters search characterModels linearly
 * by name. The rewiredPlayers property refreshes an inspector-visible array of Rewired ids each
 * time it is read.
 */
using Rewired;
using UnityEngine;

[System.Serializable]
public class CharacterModelAttribute
{
    public CharacterSelectController.CharacterName name;
    public GameObject model;
    public Sprite portrait;
    public Sprite fullBodyImage;

    [SerializeField] private Reward rewardRequiredToUnlock;
    [SerializeField] private Reward rewardRequiredToUnlockAbility;

    [Header("Stats")]
    [SerializeField] CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _startingGunPoints = 0;
    [SerializeField] CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _startingRepairPoints = 0;
    [SerializeField] CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _startingMovePoints = 0;

    public GameObject playerPrefab;

    public int startingGunPoints { get => (int)_startingGunPoints; set => _startingGunPoints = value; }
    public int startingRepairPoints { get => (int)_startingRepairPoints; set => _startingRepairPoints = value; }
    public int startingMovePoints { get => (int)_startingMovePoints; set => _startingMovePoints = value; }

    /// <summary>
    /// A character with no required reward is always available. Otherwise its reward must be both
    /// unlocked and active in AchievementController.
    /// </summary>
    public bool isUnlocked
    {
        get 
        {
            //no need to unlock the initial crew
            if (rewardRequiredToUnlock == null)
                return true;

            return AchievementController.I.CheckIfRewardUnlocked(rewardRequiredToUnlock) && AchievementController.I.CheckIfRewardIsActive(rewardRequiredToUnlock);
        }
    }

    /// <summary>
    /// Both the unlocked and active checks use the ability reward.
    /// </summary>
    public bool abilityIsUnlocked
    {
        get
        {
            //no need to unlock the initial crew
            if (rewardRequiredToUnlockAbility == null)
                return true;

            return AchievementController.I.CheckIfRewardUnlocked(rewardRequiredToUnlockAbility) && AchievementController.I.CheckIfRewardIsActive(rewardRequiredToUnlockAbility);
        }
    }
}

public class CharacterSelectController : MonoBehaviour
{
    /// <summary>
    /// The single live instance; Awake sets it and CharacterSelectMainMenuConfirmation destroys it
    /// when returning to the main menu.
    /// </summary>
    public static CharacterSelectController I;

    #region Variables
    #region Character Models
    /// <summary>
    /// Explicit values are part of the network format: panels send them as bytes over RPC and store
    /// them as ints in player properties.
    /// </summary>
    public enum CharacterName { bob = 0, pants = 1, nobNob = 2, ian = 3, shipAI = 4, pirateCollective = 5, merchant = 6, captainKrik = 7, beans = 8, xin = 9, cook = 10, kay = 11, ken = 12 }
    [Header("Character Models")]
    public CharacterModelAttribute[] characterModels;
    #endregion

    #region Player Attributes
    [Header("Player Attributes")]
    [Tooltip("The UI color assigned to each player (index 0 = player 1, etc)")]
    public Color[] playerColors;

    [Tooltip("The color-specific material applied to character models depending which player selected them (index 0 = player 1, etc)")]
    public Material[] playerMaterials;

    [Tooltip("The color-specific particle materials applied to character's interactableHighlight")]
    public Material[] playerHighlightMaterials;

    public string[] playerLayers;
    #endregion

    #region Bot Attributes
    [Header("Bot Attributes")]
    [Tooltip("The color-specific material applied to bot character models")]
    public Material[] botMaterials;
    public string botLayer = "Bot";
    #endregion

    #region Debug
    [Header("Debug")]
    [Tooltip("The character model index that each player has chosen")]
    public CharacterName[] characterChoices = new CharacterName[4] { CharacterName.bob, CharacterName.pants, CharacterName.nobNob, CharacterName.ian };

    [Tooltip("Visual representation of the rewired players assigned to each game player ID. -1 means no rewired player assigned")]
    [ReadOnly][SerializeField] int[] rewiredPlayerIDs = new int[4];

    [Tooltip("For each player, what rewired player profile matches the controller they're using (not visible in inspector)")]
    Player[] _rewiredPlayers = new Player[4];
    #endregion
    #endregion

    #region Awake
    /// <summary>
    /// A later duplicate destroys itself, so the first instance survives scene changes and keeps
    /// its assignments.
    /// </summary>
    void Awake()
    {
        if (I != this && I != null)
        {
            Destroy(gameObject);
            return;
        }

        I = this;

        DontDestroyOnLoad(gameObject);
    }
    #endregion

    #region Character Controller
    /// <summary>
    /// Reading the property each frame keeps rewiredPlayerIDs current in the inspector.
    /// </summary>
    private void Update()
    {
        Player[] _players = rewiredPlayers;
    }

    /// <summary>
    /// For each player, what rewired player profile matches the controller they're using (not visible in inspector)
    /// </summary>
    public Player[] rewiredPlayers
    {
        // Rewrites rewiredPlayerIDs with -1 for empty slots or the Rewired id, then returns the
        // live array itself, so callers can assign players into it.
        get
        {
            for (int i = 0; i < _rewiredPlayers.Length; i++)
            {
                if (_rewiredPlayers[i] == null)
                    rewiredPlayerIDs[i] = -1;
                else
                    rewiredPlayerIDs[i] = _rewiredPlayers[i].id;
            }

            return _rewiredPlayers;
        }
    }
    #endregion

    #region Character Getters & Setters
    /// <summary>
    /// Returns the first entry with a matching name, or null; callers such as UpdateInfoPanel check
    /// for null.
    /// </summary>
    public CharacterModelAttribute GetCharacterModel(CharacterName name)
    {
        for (int i = 0; i < characterModels.Length; i++)
        {
            if (characterModels[i].name == name)
                return characterModels[i];
        }

        return null;
    }
    public Sprite GetCharacterPortrait(CharacterName name)
    {
        Sprite s = null;
        for (int i = 0; i < characterModels.Length; i++)
        {
            if (characterModels[i].name == name)
            {
                s = characterModels[i].portrait;
                break;
            }
        }

        return s;
    }

    public Sprite GetCharacterFullBodyImage(CharacterName name)
    {
        Sprite s = null;
        for (int i = 0; i < characterModels.Length; i++)
        {
            if (characterModels[i].name == name)
            {
                s = characterModels[i].fullBodyImage;
                break;
            }
        }

        return s;
    }

    public GameObject GetCharacterPlayerPrefab(CharacterName name)
    {
        GameObject s = null;
        for (int i = 0; i < characterModels.Length; i++)
        {
            if (characterModels[i].name == name)
            {
                s = characterModels[i].playerPrefab;
                break;
            }
        }

        return s;
    }

    /// <summary>
    /// An unknown name logs an error and counts as locked, so the select screen shows it as locked.
    /// </summary>
    public bool CheckIfCharacterUnlocked(CharacterName characterName)
    {
        for (int i = 0; i < characterModels.Length; i++)
            if (characterModels[i].name == characterName)
                return characterModels[i].isUnlocked;

        Debug.LogError("Couldn't find character in character models list: " + characterName);
        return false;
    }
    #endregion
}
