/*
 * Prepares a scene for trailer footage. On enable it hides chat and, unless showPlayerPanels is
 * set, the player panels. Every LateUpdate it places name labels over players and the player
 * ship's bots in screen space. ChangeThemeAndItemsFromArray steps through up to four themes, each
 * setting the background nebula, a ship loadout and the faction of every active enemy ship.
 * ChangeTheme and ChangeEnemyFaction apply a single one of those parts.
 */
using UnityEngine;
using Photon.Pun;

public class TrailerController : MonoBehaviour
{
    [SerializeField] private bool showPlayerPanels = false;
    [Header("References")]
    [SerializeField] private backgroundParallax background = null;
    [SerializeField] private GameSceneVariables variables = null;
    [SerializeField] private Vector2 offset = Vector2.zero;
    [SerializeField] private ChatController chatController = null;
    [SerializeField] private GameObject playerPanels = null;

    [Header("Changing Theme")]
    [SerializeField] private WorldController.WorldType[] worldTypeArray = null;
    [SerializeField] private ShipFaction.Faction[] factionArray = null;
    [SerializeField] CustomLoadoutSlot[] loadout1 = null;
    [SerializeField] CustomLoadoutSlot[] loadout2 = null;
    [SerializeField] CustomLoadoutSlot[] loadout3 = null;
    [SerializeField] CustomLoadoutSlot[] loadout4 = null;
    /// <summary>
    /// Index of the next theme to apply; it wraps to 0 once it reaches the length of factionArray.
    /// </summary>
    int themeIndex = 0;

    [Header("Player Names Canvas")]
    [SerializeField] private Transform[] names = null;

    #region CANVAS STUFF

    /// <summary>
    /// Cached main camera, looked up again whenever it is missing.
    /// </summary>
    Camera cam;


    #endregion

    #region GENERAL

    private void OnEnable()
    {
        chatController.gameObject.SetActive(false);

        if (!showPlayerPanels)
        {
            playerPanels.SetActive(false);
        }
    }

    void LateUpdate()
    {
        if (!cam)
        {
            cam = Camera.main;
        }

        //Player & Bot canvas & dialogue box Code
        {
            // Label slot i follows players[i] while that entry exists; later slots fall back to
            // the player ship's bots, taken in order through botIndex.
            int activeCharacters = GameController.I.variables.activePlayerCount;
            int botIndex = 0;

            SettingsController.I.TogglePlayerNames(false);
            for (int i = 0; i < names.Length; i++)
            {
                if (GameController.I.variables.players[i] != null)
                {
                    // Labels sit 3 world units above their target, are converted to screen pixels
                    // and are then shifted by offset.
                    names[i].position = RectTransformUtility.WorldToScreenPoint(cam, GameController.I.variables.players[i].transform.position + Vector3.up * 3) + offset;
                    names[i].gameObject.SetActive(true);
                }
                else if (GameController.I.variables.playerShip != null && GameController.I.variables.playerShip.botController.bots.Count > (i - activeCharacters) && GameController.I.variables.playerShip.botController.bots[botIndex] != null)
                {
                    // The bot count is compared with i - activeCharacters, but the bot used is
                    // botIndex. For example, with 2 active players and i = 2, a ship with at least
                    // one bot gives label 2 to bot 0.
                    names[i].position = RectTransformUtility.WorldToScreenPoint(cam, GameController.I.variables.playerShip.botController.bots[botIndex].transform.position + Vector3.up * 3) + offset;
                    names[i].gameObject.SetActive(true);
                    botIndex++;
                }
                else
                {
                    // Slots with no player or bot are hidden, so stale labels do not stay on
                    // screen.
                    names[i].gameObject.SetActive(false);
                }
            }
        }
    }

    #endregion

    #region THEME

    public void ChangeThemeAndItemsFromArray()
    {
        //If the index is greater than the array size, we're on the last theme. Reset theme to first one
        if (themeIndex >= factionArray.Length) { themeIndex = 0; }

        //World Type
        background.SetNebula(worldTypeArray[themeIndex]);


        //Faction
        ShipFaction.Faction toFaction = factionArray[themeIndex];

            //Ship
        CustomLoadoutSlot[] customLoadout = loadout1;
        // The index wraps on factionArray's length, so worldTypeArray needs at least that many
        // entries. Indices above 3 log an error and reuse loadout1.
        switch (themeIndex)
        {
            case 0:
                //already set
                break;
            case 1:
                customLoadout = loadout2;
                break;
            case 2:
                customLoadout = loadout3;
                break;
            case 3:
                customLoadout = loadout4;

                break;
            default:
                Debug.LogError("Theme Index out of range");
                break;
        }

        for (int i = 0; i < customLoadout.Length; i++)
        {
            // An empty slot reference is filled with the interactable slot at the same index and
            // stored in the array, so later calls reuse it.
            if (customLoadout[i].slot == null) { customLoadout[i].slot = GameController.I.variables.interactableSlots[i]; }

            if (customLoadout[i].customInteractable != null)
            {
                // Each item gets new common-rarity stats built from its prefab name before it is
                // placed. Entries without a custom interactable leave their slot as it is.
                InteractableStats interactableStats = InteractableStats.CreateInteractableStatsInstance(customLoadout[i].customInteractable.interactablePrefab.name, Upgrade.Rarity.common, true);
                customLoadout[i].slot.PutInteractableInSlot(customLoadout[i].customInteractable, interactableStats, true);
            }
        }

            //Enemy
        if (variables.activeEnemyShips.Count > 0)
        {
            for (int i = 0; i < variables.activeEnemyShips.Count; i++)
            {
                // Every active enemy ship is switched to the theme's faction, as
                // ChangeEnemyFaction does.
                variables.activeEnemyShips[i].faction.SetShipFaction(toFaction);
            }
        }


        // The index advances after the theme is applied, so the first call applies theme 0.
        themeIndex++;
    }

    public void ChangeTheme(WorldController.WorldType worldType)
    {
        background.SetNebula(worldType);
    }

    public void ChangeEnemyFaction(ShipFaction.Faction faction)
    {
        if (variables.activeEnemyShips.Count > 0)
        {
            for (int i = 0; i < variables.activeEnemyShips.Count; i++)
            {
                variables.activeEnemyShips[i].faction.SetShipFaction(faction);
            }
        }
    }


    #endregion
}
