/*
 * Drives the create-game menu. TogglePanel fills the fields from saved settings, the current
 * scenario and the unlocked nightmare levels. CreateGame reads them back through the Get* helpers,
 * saves the settings, and opens a Photon room that carries every option as a custom room property.
 * Most getters try sources in order: first the visible UI control, then the autosave data when the
 * panel or field is inactive (a saved game is being resumed), and last a logged error with a
 * default value. Demo mode overrides difficulty, seed, privacy and mode. A listener added in
 * OnEnable and removed in OnDisable disables the back button when a scene transition starts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using static Ship;
using static Scenario;
using static DifficultyController;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Rewired;

public class CreateGamePanel : MonoBehaviourPunCallbacks
{
    [Header("Debug")]
    [SerializeField] private int maximumPlayers = 4;

    [Header("Ship")]
    [SerializeField] private InputField shipNameField = default;
    [SerializeField] private ShipSkinDropdown shipSkinDropdown = default;

    [Header("Seed")]
    [SerializeField] private InputField seedField = default;
    [SerializeField] private Button editSeedButton = default;

    [Header("Scenario")]
    [SerializeField] private ScenarioPanel scenarioPanel = default;
    [SerializeField] private LocalizedText scenarioButtonText = default;

    [Header("Difficulty")]
    [SerializeField] private Toggle easyDifficultyToggle = default;
    [SerializeField] private Toggle normalDifficultyToggle = default;
    [SerializeField] private Toggle hardDifficultyToggle = default;

    [Header("Nightmare")]
    [SerializeField] private Reward nightmareReward = default;
    [SerializeField] private Toggle nightmareDifficultyToggle = default;
    [SerializeField] private GameObject nightmareDifficultyField = default;
    [SerializeField] private Dropdown nightmareDifficultyDropdown = default;
    [SerializeField] private string standardDifficultyKey = "standard";
    /// <summary>
    /// Localization key whose value prefixes each nightmare dropdown entry, followed by a space and
    /// the level number.
    /// </summary>
    [SerializeField] private string nightmareDifficultyKey = "nightmare";

    [Header("Max Players")]
    [SerializeField] private GameObject maxPlayersPanel = default;
    [SerializeField] private Toggle oneMaxPlayerToggle = default;
    [SerializeField] private Toggle twoMaxPlayersToggle = default;
    [SerializeField] private Toggle threeMaxPlayersToggle = default;
    [SerializeField] private Toggle fourMaxPlayersToggle = default;

    [Header("Privacy")]
    [SerializeField] private GameObject privacyPanel = default;
    [SerializeField] private Toggle publicGameToggle = default;
    [SerializeField] private Toggle privateGameToggle = default;

    [Header("Buttons")]
    [SerializeField] private Button backButton = default;
    [SerializeField] private Button createButton = default;

    [Header("Demo Mode")]
    [SerializeField] private Toggle demoPrologueMode = default;
    [SerializeField] private Toggle demoChallengeMode = default;
    [SerializeField] private GameObject demoChallengeModeLockedPanel = default;
    [SerializeField] private GameObject demoChallengeModeDescriptionPanel = default;

    [Header("Other")]
    [SerializeField] private MainMenu mainMenu = default;
    [SerializeField] private LobbyPanel lobbyPanel = default;

    public override void OnEnable()
    {
        base.OnEnable();

        // Paired with the RemoveListener in OnDisable, so each enable registers DisableBackButton
        // only once.
        NetworkingController.I.sceneController.startTransitionEvent.AddListener(DisableBackButton);
    }

    /// <summary>
    /// on shows or hides the panel. maxPlayersToSet is stored in maximumPlayers even when hiding;
    /// Back passes 0.
    /// </summary>
    public void TogglePanel(bool on, int maxPlayersToSet)
    {
        if (on)
        {
            // The scenario label and ship skin are refreshed only when opening; the fields below
            // are reset on every call.
            scenarioButtonText.key = ScenarioController.I.currentScenario.nameKey;
            scenarioButtonText.UpdateLocalizedText();
            shipSkinDropdown.SetDropdownToSkin(ScenarioController.I.currentScenario.skin);
        }

        if (SaveController.I.savedSettings != null)
        {
            shipNameField.text = SaveController.I.savedSettings.shipName;

            // The easy and hard branches switch normal off before switching their own toggle on.
            // The normal branch only switches normal on.
            if (SaveController.I.savedSettings.defaultDifficulty == DifficultyController.Difficulty.easy)
            {
                normalDifficultyToggle.isOn = false;
                easyDifficultyToggle.isOn = true;
            }
            else if (SaveController.I.savedSettings.defaultDifficulty == DifficultyController.Difficulty.normal)
            {
                normalDifficultyToggle.isOn = true;
            }
            else if (SaveController.I.savedSettings.defaultDifficulty == DifficultyController.Difficulty.hard)
            {
                normalDifficultyToggle.isOn = false;
                hardDifficultyToggle.isOn = true;
            }
            else
            {
                Debug.LogError("Difficulty not recognized");
            }
        }

        // A fresh seed is rolled on every call, so reopening the panel discards any seed the
        // player typed.
        seedField.text = GenerateRandomSeed();

        // The challenge mode stays locked until the demo prologue achievement is complete; once it
        // is unlocked, it is also preselected.
        if (DemoController.I.demoModeEnabled && AchievementController.I.CheckIfAchievementComplete(AchievementController.I.list.demoPrologueComplete))
        {
            demoChallengeModeLockedPanel.SetActive(false);
            demoChallengeModeDescriptionPanel.SetActive(true);
            demoChallengeMode.interactable = true;

            demoChallengeMode.isOn = true;
        }

        maximumPlayers = maxPlayersToSet;

        // Rebuilt on each call because PopulateNightmareFields clears the dropdown options first.
        PopulateNightmareFields();

        // This also re-enables the create button, which CreateGame disables after a click.
        createButton.interactable = on;
        backButton.interactable = on;

        if (on == true)
        {
            // Opening the panel clears any earlier request to cancel the connection.
            NetworkingController.I.attemptingToCancelConnection = false;
        }

        gameObject.SetActive(on);
    }

    public void ToggleEditSeed()
    {
        seedField.interactable = !seedField.interactable;
    }

    private string GenerateRandomSeed()
    {
        // Random.Range with ints excludes the maximum, giving 0 to 99999998. The "00000000" format
        // left-pads, so 4321 becomes "00004321".
        int integerSeed = Random.Range(0, 99999999);
        string stringSeed = integerSeed.ToString("00000000");

        return stringSeed;
    }

    private string GetShipName()
    {
        // The visible field wins; otherwise the autosaved name is used when resuming.
        if (shipNameField.gameObject.activeInHierarchy)
        {
            return shipNameField.text;
        }
        else if (SaveController.I.CheckIfHasAutosaveData())
        {
            return SaveController.I.autosaveController.currentData.shipName;
        }

        Debug.LogError("Trying to get ship name but field not active and no autosave data found");
        return shipNameField.text;
    }

    private string GetSkinName()
    {
        // Returns an empty string when no skin is selected.
        string skinName = "";
        if (shipSkinDropdown.currentlySelectedSkin != null)
        {
            skinName = shipSkinDropdown.currentlySelectedSkin.name;
        }

        return skinName;
    }

    private DifficultyController.Difficulty GetDifficulty()
    {
        // Demo mode takes precedence: the prologue is always easy, and the challenge uses
        // DemoController's fixed difficulty.
        if (DemoController.I.demoModeEnabled)
        {
            if (DemoController.I.gameMode == DemoController.Mode.prologue)
            {
                return DifficultyController.Difficulty.easy;
            }
            else if (DemoController.I.gameMode == DemoController.Mode.challenge)
            {
                return DemoController.I.demoChallengeDifficulty;
            }
            else
            {
                Debug.LogError("Demo game mode not recognized");
                return DifficultyController.Difficulty.normal;
            }
        }

        // Toggles are checked easy then normal. If neither is on, hard is returned without
        // checking its toggle.
        if (this.gameObject.activeInHierarchy)
        {
            if (easyDifficultyToggle.isOn)
            {
                return DifficultyController.Difficulty.easy;
            }
            else if (normalDifficultyToggle.isOn)
            {
                return DifficultyController.Difficulty.normal;
            }
            else
            {
                return DifficultyController.Difficulty.hard;
            }
        }
        else if(SaveController.I.CheckIfHasAutosaveData())
        {
            return SaveController.I.autosaveController.currentData.difficulty;
        }

        Debug.LogError("Trying to get difficulty but create game panel inactive and no autosave data");
        return DifficultyController.Difficulty.normal;
    }

    private int GetMaxPlayers()
    {
        // The first toggle that is on wins, in order one to four; 0 is returned if none is on.
        if (maxPlayersPanel.gameObject.activeInHierarchy)
        {
            if (oneMaxPlayerToggle.isOn)
            {
                return 1;
            }
            else if (twoMaxPlayersToggle.isOn)
            {
                return 2;
            }
            else if (threeMaxPlayersToggle.isOn)
            {
                return 3;
            }
            else if (fourMaxPlayersToggle.isOn)
            {
                return 4;
            }
            Debug.LogError("No max player toggle enabled");
            return 0;
        }
        // when the panel is loading an autosave in online multiplayer, we need to set max players
        // to the amount of non-AI characters loaded (so other people won't join the game over the empty
        // player placeholders), we need to set this based on the autosaved data and not based
        // on the default values
        else if(this.gameObject.activeInHierarchy)
        {
            return maximumPlayers;
        }
        else if(SaveController.I.CheckIfHasAutosaveData())
        {
            // Counts only non-AI characters. For example, players {A, shipAI, B} gives 2, so
            // nobody can join into the AI slots.
            int maxPlayers = 0;
            CharacterSelectController.CharacterName[] loadedChars = SaveController.I.autosaveController.currentData.players;
            if (loadedChars != null && loadedChars.Length > 0)
            {
                for (int i = 0; i < loadedChars.Length; i++)
                {
                    if (loadedChars[i] != CharacterSelectController.CharacterName.shipAI)
                    {
                        maxPlayers++;
                    }
                }
            }

            return maxPlayers;
        }

        Debug.LogError("Couldn't get max player count when creating game");
        return 0;
    }

    private bool GetIsPublic()
    {
        // Demo games are always private.
        if (DemoController.I.demoModeEnabled)
        {
            return false;
        }

        if (this.gameObject.activeInHierarchy)
        {
            if (publicGameToggle.isOn)
            {
                return true;
            }
            else if (privateGameToggle.isOn)
            {
                return false;
            }
            Debug.LogError("Privacy toggles not detected");
            return true;
        }
        else if(SaveController.I.CheckIfHasAutosaveData())
        {
            // we only save information for private games, so if we are creating a public
            // game from the save, that info will be set when we join the room
            return false;
        }

        Debug.LogError("Trying to get isPublic but create panel inactive and no autosave data");
        return false;
    }

    private DemoController.Mode GetDemoMode()
    {
        // Outside demo mode, prologue is still returned, because CreateGame writes this value into
        // DemoController.gameMode unconditionally.
        if (DemoController.I.demoModeEnabled == false)
        {
            return DemoController.Mode.prologue;
        }

        if (demoPrologueMode.isOn)
        {
            return DemoController.Mode.prologue;
        }
        else if (demoChallengeMode.isOn)
        {
            return DemoController.Mode.challenge;
        }

        Debug.LogError("No demo mode toggle enabled");
        return DemoController.Mode.prologue;
    }

    private string GetSeed()
    {
        // Demo seeds come from DemoController. An unrecognized mode only logs and then falls
        // through to the normal seed sources below.
        if (DemoController.I.demoModeEnabled)
        {
            if (DemoController.I.gameMode == DemoController.Mode.prologue)
            {
                return DemoController.I.prologueSeed.ToString("00000000");
            }
            else if (DemoController.I.gameMode == DemoController.Mode.challenge)
            {
                return DemoController.I.challengeSeed.ToString("00000000");
            }
            else
            {
                Debug.LogError("Demo game mode not recognized: " + DemoController.I.gameMode);
            }
        }

        string seedString = "";
        if (seedField.gameObject.activeInHierarchy)
        {
            seedString = seedField.text;
        }
        // if we're creating a game from loading an autosave where the seed field is inactive, populate with
        // that seed:
        else if(SaveController.I.CheckIfHasAutosaveData())
        {
            seedString = SaveController.I.autosaveController.currentData.gameSeed;
        }
        else
        {
            Debug.LogError("Trying to get seed but field not active and no autosave data");
            seedString = seedField.text;
        }

        // pad the seed until it is 8 digits long:
        if (seedString.Length < 8)
        {
            char[] zeroChar = "0".ToCharArray();
            // For example, "123" becomes "00000123". Strings of 8 or more characters are returned
            // unchanged.
            seedString = seedString.PadLeft(8, zeroChar[0]);
        }

        return seedString;

    }

    #region Create Game

    /// <summary>
    /// Reads the panel (or the autosave), persists settings, packs the room properties and requests
    /// the room. The demo mode must be written first, because GetSeed and GetDifficulty read
    /// DemoController.gameMode.
    /// </summary>
    public void CreateGame()
    {
        DemoController.I.gameMode = GetDemoMode();

        // ship name and difficulty to save to file:
        string shipName = GetShipName();
        string skin = GetSkinName();
        // which seed to use if we are creating the game
        string seed = GetSeed();

        // The ship name, difficulty and language are saved as the new defaults before the room is
        // requested.
        SettingsPersistentData settings = SaveController.I.LoadSettings();
        settings.shipName = shipName;
        settings.defaultDifficulty = GetDifficulty();
        settings.language = LocalizationController.I.currentLanguage;
        SaveController.I.SaveSettings(settings);

        bool isPublic = GetIsPublic();


        // populate all the room's custom values
        string captainName = PhotonNetwork.LocalPlayer.NickName;
        byte typeShip = (byte)Type.playerShip;
        byte difficulty = (byte)GetDifficulty();
        string scenarioName = ScenarioController.I.currentScenario.abbreviationKey;
        object[] customScenario = null;
        if(ScenarioController.I.currentScenario.isCustomScenario)
        {
            customScenario = ScenarioController.I.currentScenario.ConvertCustomScenarioToObjectArray();
        }
        bool demo = DemoController.I.demoModeEnabled;
        byte demoMode = (byte)DemoController.I.gameMode;

        byte nightmareLevel = GetNightmareLevel();
        // At creation, the creator is the only player in the room.
        byte playersInRoom = 1;
        byte maxPlayers = (byte)GetMaxPlayers();

        byte language = (byte)LocalizationController.I.currentLanguage;
        bool isLoadingFromSave = SaveController.I.autosaveController.currentlyLoadingFromSave;
        byte[] loadedPlayerCharacters = null;

        // When resuming a save, the saved scenario replaces the current one. The saved characters
        // are copied into a fixed 4-byte array, and unused slots stay 0.
        if (SaveController.I.autosaveController.currentlyLoadingFromSave && SaveController.I.CheckIfHasAutosaveData())
        {
            int charactersInSave = SaveController.I.autosaveController.currentData.players != null ? SaveController.I.autosaveController.currentData.players.Length : 0;
            loadedPlayerCharacters = new byte[4];
            
            if (SaveController.I.autosaveController.currentData.players != null && charactersInSave > 0)
            {

                for (int i = 0; i < charactersInSave; i++)
                {
                    loadedPlayerCharacters[i] = (byte)SaveController.I.autosaveController.currentData.players[i];
                }
            }

            Scenario scenario = SaveController.I.autosaveController.currentData.scenario;

            scenarioName = scenario.abbreviationKey;
            customScenario = scenario.ConvertCustomScenarioToObjectArray();
        }

        // create a room with unique ID
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = maxPlayers;
        // Mirrored into NetworkingController so the value is available outside this panel.
        NetworkingController.I.currentRoomMaxPlayers = maxPlayers;

        // All options travel as room properties under these short keys. Only the subset listed in
        // CustomRoomPropertiesForLobby below can be seen before joining.
        roomOptions.CustomRoomProperties = new Hashtable()
        {
            { "skin", skin },
            { "seed", seed },
            { "cap", captainName },
            { "shi", shipName },
            { "typ", typeShip },
            { "dif", difficulty },
            { "nig", nightmareLevel },
            { "sce", scenarioName },
            { "customScenario", customScenario },
            { "dem", demo },
            { "demoMode", demoMode },
            { "pCo", playersInRoom },
            { "lan", language },
            { "pub", isPublic },
            { "load", isLoadingFromSave },
            { "loadedChars", loadedPlayerCharacters }
        };

        // these variables are the ones that are sent to the lobby before we get in and used to filter rooms (like
        // in the Join Game panel with quick join)
        roomOptions.CustomRoomPropertiesForLobby = new string[]
        {
            "cap",
            "typ",
            "dif",
            "nig",
            "sce",
            "pCo",
            "lan",
            "pub",
        };

        // disable button preventing spamming
        createButton.interactable = false;

        UISound uiSound = createButton.GetComponent<UISound>();
        AudioController.I.PlayOneShot(uiSound.clickedSound, this.transform, Ship.Type.none);

        // if we're creating an offline game, join a room (which the photon network mock will do, without needing to join a "real" lobby):
        if (PhotonNetwork.OfflineMode == true)
        {
            // Offline, JoinOrCreateRoom is called with a null room name; no unique ID is
            // generated.
            PhotonNetwork.JoinOrCreateRoom(null, roomOptions, TypedLobby.Default);
        }
        else
        {
            // Online, the room name is an 8-digit ID not already present in
            // lobbyPanel.allRoomNames.
            PhotonNetwork.CreateRoom(CreateUniqueRoomID(), roomOptions, TypedLobby.Default);
        }

        // The panel hides immediately. The connecting panel is shown only online, where joining
        // takes time.
        gameObject.SetActive(false);

        if(PhotonNetwork.OfflineMode == false)
        {
            mainMenu.connectingPanel.gameObject.SetActive(true);
        }
    }

    public override void OnCreatedRoom()
    {
        // goes into room via lobby instead (since PhotonNetwork.AutoJoinLobby is on)
    }

    /// <summary>
    /// Only logs the failure; the panel is not reopened here.
    /// </summary>
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
		Debug.LogError("Failed to create room: " + message);
    }

    /// <summary>
    /// Tries up to 999 random IDs in 1 to 99999999, formatted to 8 digits, and returns the first
    /// one not in the lobby's room list. If every try collides, it returns an empty string.
    /// </summary>
    private string CreateUniqueRoomID()
    {
        int attempts;
        for(attempts = 0; attempts < 999; attempts++)
        {
            int roomID = Random.Range(1, 100000000);
            string roomIDString = roomID.ToString("00000000");

            if (lobbyPanel.allRoomNames.Contains(roomIDString) == false)
            {
                return roomIDString;
            }
        }

        if(attempts >= 1000)
        {
            Debug.LogError("Couldn't find unique room ID");
        }

        return "";
    }
    #endregion

    private void PopulateNightmareFields()
    {
        // This only ever enables the toggle; it is never made non-interactable here.
        if(AchievementController.I.CheckIfRewardUnlocked(nightmareReward))
        {
            nightmareDifficultyToggle.interactable = true;
        }

        nightmareDifficultyDropdown.options.Clear();

        // Demo and full games track separate nightmare levels.
        int nightmareLevel = 0;
        if (DemoController.I.demoModeEnabled)
        {
            nightmareLevel = AchievementController.I.playerLevel.demoNightmareLevel;

        }
        else
        {
            nightmareLevel = AchievementController.I.playerLevel.nightmareLevel;
        }

        if (nightmareLevel > 0)
        {
            string nightmareDifficultyString = LocalizationController.I.GetLocalizedValue(nightmareDifficultyKey);

            // For example, a nightmareLevel of 3 adds three entries suffixed " 1", " 2" and " 3",
            // and the value set below selects the last one.
            for (int i = 0; i < nightmareLevel; i++)
            {
                Dropdown.OptionData data = new Dropdown.OptionData
                {
                    text = nightmareDifficultyString + " " + (i + 1).ToString()
                };

                nightmareDifficultyDropdown.options.Add(data);
            }

            // right side of box, clamping so if there's no extra nightmare levels, 
            // we pick the standard difficulty version
            nightmareDifficultyDropdown.value = Mathf.Clamp(nightmareDifficultyDropdown.options.Count - 1, 0, int.MaxValue);

            // turn on the dropdown:
            nightmareDifficultyField.SetActive(true);

            // Navigation is a struct, so each toggle's copy is edited and assigned back. Pressing
            // down from any difficulty toggle then reaches the dropdown.
            Navigation labels = easyDifficultyToggle.navigation;
            labels.selectOnDown = nightmareDifficultyDropdown;
            easyDifficultyToggle.navigation = labels;

            labels = normalDifficultyToggle.navigation;
            labels.selectOnDown = nightmareDifficultyDropdown;
            normalDifficultyToggle.navigation = labels;

            labels = hardDifficultyToggle.navigation;
            labels.selectOnDown = nightmareDifficultyDropdown;
            hardDifficultyToggle.navigation = labels;

            // Unity's boolean check skips demo toggles that are not assigned.
            if (demoPrologueMode)
            {
                labels = demoPrologueMode.navigation;
                labels.selectOnDown = nightmareDifficultyDropdown;
                demoPrologueMode.navigation = labels;
            }

            if (demoChallengeMode)
            {
                labels = demoChallengeMode.navigation;
                labels.selectOnDown = nightmareDifficultyDropdown;
                demoChallengeMode.navigation = labels;
            }
        }
        else
        {
            // if nightmare level is 0, hide the dropdown, since we won't be using it
            nightmareDifficultyField.SetActive(false);
        }
    }

    // we get this when creating a game
    private byte GetNightmareLevel()
    {
        // if we are currently on the panel / it is active
        if (this.gameObject.activeInHierarchy)
        {
            // if the dropdown isn't active it means it was disabled for some reason,
            // so it does not have a custom value - use the nightmare level of 0
            if (nightmareDifficultyToggle.isOn && nightmareDifficultyField.activeInHierarchy)
            {
                // The dropdown index is zero-based, so index 0 maps to level 1; level 0 is kept
                // for "off".
                return (byte)(nightmareDifficultyDropdown.value + 1);
            }
        }
        // if we are loading an interrupted game from the autosave, use the nightmare level there:
        else if(SaveController.I.CheckIfHasAutosaveData())
        {
            // Resuming a save reuses its nightmare level regardless of the toggles.
            return (byte)SaveController.I.autosaveController.currentData.nightmareLevel;
        }

        // nightmare level of 0 means not enabled
        return (byte)0;
    }

    public void ToggleNightmareDropdown(bool toggleIsOn)
    {
        // The dropdown is usable only while the nightmare toggle is on.
        nightmareDifficultyDropdown.interactable = (toggleIsOn);
    }

    public void OpenScenarioPanel()
    {
        scenarioPanel.gameObject.SetActive(true);
    }

    // use this to simulate backing out when joining root, since joining at that point is sending 
    // us through an inverse join game process
    private void DisableBackButton()
    {
        // Registered as a transition-start listener in OnEnable.
        backButton.interactable = false;
    }

    public void Back()
    {
        // ignore back button if the scenario panel is currently open
        // - this avoids bug where you can click back button above panel and back out a second time
        if(scenarioPanel.gameObject.activeInHierarchy)
        {
            return;
        }

        // Hides the panel and resets maximumPlayers to 0.
        TogglePanel(false, 0);

        if (lobbyPanel == false)
        {
            mainMenu.ToggleMainMenuButtons(true);
        }
    }

    /// <summary>
    /// The disconnect cause is handed to the connecting panel, which is shown in place of this one.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        if (mainMenu && mainMenu.connectingPanel)
        {
            mainMenu.connectingPanel.gameObject.SetActive(true);
            mainMenu.connectingPanel.OnDisconnected(cause);
        }

        this.gameObject.SetActive(false);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Unity's boolean checks skip removal when either controller no longer exists, for example
        // during teardown.
        if (NetworkingController.I && NetworkingController.I.sceneController)
        {
            NetworkingController.I.sceneController.startTransitionEvent.RemoveListener(DisableBackButton);
        }
    }
}
