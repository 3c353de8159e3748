/*
 * Gameplay debug overlay: shows the current seed and a menu of cheats whose dropdowns are filled
 * from the game's mission, item, mod, loadout, sector mod, achievement and character lists. Most
 * actions read the selected option's text and turn it back into an object or enum by name, so
 * option text must match those names. Actions that change the run are sent by Photon RPC to the
 * master client. Progress and crew levelling go to all clients, while loadout, achievements and
 * localization act only locally. The menu can only be opened while map controls are enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using BansheeGz.BGDatabase;

public class DebugCanvasGameplay : MonoBehaviourPun
{
    [Header("Seed")]
    [SerializeField] private Text seedText = default;

    [Header("Debug Menu")]
    [SerializeField] private Button openDebugMenuButton = default;
    [SerializeField] private GameObject debugMenuPanel = default;
    [SerializeField] private Dropdown missionDropdown = default;
    [SerializeField] private Dropdown worldDropdown = default;
    [SerializeField] private InputField progressInput = default;
    [SerializeField] private Dropdown shopItemDropdown = default;
    [SerializeField] private Dropdown shopItemRarityDropdown = default;
    [SerializeField] private Dropdown upgradeDropdown = default;
    [SerializeField] private Dropdown modDropdown = default;
    [SerializeField] private Dropdown loadoutDropdown = default;
    [SerializeField] private Dropdown sectorModDropdown = default;
    [SerializeField] private Dropdown hireCrewDropdown = default;
    [SerializeField] private Toggle crewAIToggle = default;
    [SerializeField] private Dropdown achievementDropdown = default;

    [Header("Cayote Time")]
    public GameObject coyoteTimeIcon = default;

    void Start()
    {
        // Keeps the seed label current whenever the seed changes; the listener is removed in
        // OnDisable.
        GameController.I.seedC.gameSeedUpdated.AddListener(UpdateSeedText);
        UpdateSeedText();

        PopulateDropdowns();
    }

    private void Update()
    {
        // Losing map controls also closes an open menu, since ToggleDebugMenu flips the panel off.
        if (GameController.I.variables.hud.mapControlsEnabled)
            openDebugMenuButton.interactable = true;
        else
        {
            openDebugMenuButton.interactable = false;

            if (debugMenuPanel.activeInHierarchy)
                ToggleDebugMenu();
        }
    }

    private void UpdateSeedText()
    {
        seedText.text = GameController.I.seedC.gameSeed;
    }

    private void PopulateDropdowns()
    {
        // Options are appended to whatever the dropdowns already hold in the scene.
        for (int i = 0; i < GameController.I.missionC.allMissions.Count; i++)
        {
            Dropdown.OptionData optionData = new Dropdown.OptionData(GameController.I.missionC.allMissions[i].name);
            missionDropdown.options.Add(optionData);
        }

        for (int i = 0; i < GameController.I.shopC.allItems.Length; i++)
        {
            // Null entries and items that never appear in the shop are skipped.
            if(GameController.I.shopC.allItems[i] && GameController.I.shopC.allItems[i].appearsInShop)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(GameController.I.shopC.allItems[i].name);
                shopItemDropdown.options.Add(optionData);
            }
        }

        for (int i = 0; i < GameController.I.modC.allMods.Count; i++)
        {
            Dropdown.OptionData optionData = new Dropdown.OptionData(GameController.I.modC.allMods[i].name);
            modDropdown.options.Add(optionData);
        }

        // Loadouts are listed by casting 0 to count-1, which names each enum value only while the
        // values run contiguously from zero.
        int count = System.Enum.GetValues(typeof(ShipCustomLoadout.Loadout)).Length;
        for (int i = 0; i < count; i++)
        {
            ShipCustomLoadout.Loadout loadout = (ShipCustomLoadout.Loadout)i;
            Dropdown.OptionData optionData = new Dropdown.OptionData(loadout.ToString());
            loadoutDropdown.options.Add(optionData);
        }

        for (int i = 0; i < GameController.I.sectorC.list.allSectorMods.Count; i++)
        {
            Dropdown.OptionData optionData = new Dropdown.OptionData(GameController.I.sectorC.list.allSectorMods[i].name);
            sectorModDropdown.options.Add(optionData);
        }

        for (int i = 0; i < AchievementController.I.list.allAchievements.Count; i++)
        {
            // Achievements are listed by their requirement text key, which CompleteAchievement
            // later uses for the lookup.
            Dropdown.OptionData optionData = new Dropdown.OptionData(AchievementController.I.list.allAchievements[i].requirementTextKey);
            achievementDropdown.options.Add(optionData);
        }

        for (int i = 0; i < CharacterSelectController.I.characterModels.Length; i++)
        {
            // Character names must parse back into CharacterName in HireCrew.
            Dropdown.OptionData optionData = new Dropdown.OptionData(CharacterSelectController.I.characterModels[i].name.ToString());
            hireCrewDropdown.options.Add(optionData);
        }
    }

    public void ToggleDebugMenu()
    {
        debugMenuPanel.SetActive(!debugMenuPanel.activeInHierarchy);
    }

    public void JumpToMission()
    {
        string missionName = missionDropdown.options[missionDropdown.value].text;
        // Only the master client starts the mission; a name that finds no mission does nothing
        // there.
        photonView.RPC("JumpToMissionSynced", RpcTarget.MasterClient, missionName);
        ToggleDebugMenu();
    }

    [PunRPC]
    void JumpToMissionSynced(string missionName)
    {
        Mission nextMission = GameController.I.missionC.GetMissionFromName(missionName);
        if (nextMission)
            GameController.I.missionC.StartMission(nextMission, true);
    }

    public void JumpToWorld()
    {
        // The world dropdown's option text must be an integer, or int.Parse throws before any RPC
        // is sent.
        int worldIndex = int.Parse(worldDropdown.options[worldDropdown.value].text);
        photonView.RPC("JumpToWorldSynced", RpcTarget.MasterClient, worldIndex);
        ToggleDebugMenu();
    }

    [PunRPC]
    void JumpToWorldSynced(int oldWorldIndex)
    {
        // The chosen number is shifted down by two and clamped to 0-5, e.g. "3" gives index 1 and
        // "1" gives 0, before the world exit mission is started.
        WorldController.I.currentWorldIndex = Mathf.Clamp(oldWorldIndex - 2, 0, 5);
        GameController.I.missionC.StartMission(GameController.I.missionC.worldExit, false);
    }

    public void SetProgressLevel()
    {
        int progressToSetTo = int.Parse(progressInput.text);
        // Typed values are clamped to 1-200, e.g. 500 becomes 200; text that is not an integer
        // throws in int.Parse.
        progressToSetTo = Mathf.Clamp(progressToSetTo, 1, 200);
        // Sent to all clients so every copy stores the same progress level.
        photonView.RPC("SetProgressLevel", RpcTarget.All, progressToSetTo);
    }

    [PunRPC]
    void SetProgressLevel(int progressLevel)
    {
        GameController.I.progressC.currentProgressLevel = progressLevel;
    }

    public void SpawnShopItem()
    {
        string itemName = shopItemDropdown.options[shopItemDropdown.value].text;
        string rarityName = shopItemRarityDropdown.options[shopItemRarityDropdown.value].text;

        // The rarity option text is parsed into Upgrade.Rarity and sent as its byte value.
        byte rarityByte = (byte)(Upgrade.Rarity)System.Enum.Parse(typeof(Upgrade.Rarity), rarityName);

        photonView.RPC("SpawnShopItemSynced", RpcTarget.MasterClient, itemName, rarityByte);
    }

    [PunRPC]
    void SpawnShopItemSynced(string shopItemName, byte rarity)
    {
        LootBoxController lootBoxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();
        string[] shopItemNames = new string[] { shopItemName };
        byte[] shopItemRarities = new byte[] { rarity };
        // Fills one loot box slot with a single named shop item; the null arguments leave the
        // other kinds of content empty.
        lootBoxController.SpawnOrFillLootBox(null, null, null, null, shopItemNames, shopItemRarities);
    }

    public void SpawnUpgrade()
    {
        string rarityName = upgradeDropdown.options[upgradeDropdown.value].text;

        byte rarityByte = (byte)(Upgrade.Rarity)System.Enum.Parse(typeof(Upgrade.Rarity), rarityName);

        photonView.RPC("SpawnUpgradeSynced", RpcTarget.MasterClient, rarityByte);
    }

    [PunRPC]
    void SpawnUpgradeSynced(byte rarity)
    {
        LootBoxController lootBoxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

        // Type and stat are rolled on the master client, so all clients receive the same upgrade
        // through the loot box.
        Upgrade.Type type = GameController.I.upgradeC.CalculateUpgradeType((Upgrade.Rarity)rarity);
        float value = GameController.I.upgradeC.CalculateUpgradeStat(type, (Upgrade.Rarity)rarity);

        byte[] upgradeRarities = new byte[] { rarity };
        byte[] upgradeTypes = new byte[] { (byte)type };
        float[] upgradeValues = new float[] { value };

        lootBoxController.SpawnOrFillLootBox(upgradeRarities, upgradeTypes, upgradeValues, null, null, null, false);
    }

    public void SpawnMod()
    {
        string modName = modDropdown.options[modDropdown.value].text;

        photonView.RPC("SpawnModSynced", RpcTarget.MasterClient, modName);
    }

    [PunRPC]
    void SpawnModSynced(string modName)
    {
        LootBoxController lootBoxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();
        string[] modNames = new string[] { modName };
        lootBoxController.SpawnOrFillLootBox(null, null, null, modNames, null, null);
    }

    public void EquipLoadout()
    {
        // Applied on this client only, through the ShipCustomLoadout on the PlaytestController
        // object.
        ShipCustomLoadout loadout = PlaytestController.I.GetComponent<ShipCustomLoadout>();
        string loadoutName = loadoutDropdown.options[loadoutDropdown.value].text;
        ShipCustomLoadout.Loadout loadoutChoice = (ShipCustomLoadout.Loadout)System.Enum.Parse(typeof(ShipCustomLoadout.Loadout), loadoutName);
        loadout.SetCustomLoadout(loadoutChoice);
    }

    public void ActivateSectorMod()
    {
        string sectorModName = sectorModDropdown.options[sectorModDropdown.value].text;

        // The mod is applied locally first, then the name is sent by a reliable Photon event for
        // the other clients to apply.
        GameController.I.sectorC.ActivateSectorModFromEvent(sectorModName);
        object[] data = new object[] { sectorModName };
        PhotonNetwork.RaiseEvent(NetworkingController.I.activateSectorMod, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    public void HireCrew()
    {
        string characterName = hireCrewDropdown.options[hireCrewDropdown.value].text;
        CharacterSelectController.CharacterName character = (CharacterSelectController.CharacterName)System.Enum.Parse(typeof(CharacterSelectController.CharacterName), characterName);
        // The character enum goes as a byte and the master client spawns that crew member on the
        // player ship.
        photonView.RPC("HireCrewSynced", RpcTarget.MasterClient, (byte)character);
    }

    [PunRPC]
    void HireCrewSynced(byte characterNameByte)
    {
        ShipCrewController playerShipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
        CharacterSelectController.CharacterName characterName = (CharacterSelectController.CharacterName)characterNameByte;
        GameObject newCrewMemberPrefab = playerShipCrewController.GetCrewMemberPrefabFromName(characterName);
        playerShipCrewController.SpawnCrewMember(newCrewMemberPrefab, true);
    }

    public void LevelUpCrew()
    {
        // Every client levels up its own copy of the crew.
        photonView.RPC("LevelUpCrewSynced", RpcTarget.All);
    }

    [PunRPC]
    void LevelUpCrewSynced()
    {
        ShipCrewController playerShipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
        playerShipCrewController.LevelUpAllCrew();
    }

    public void ToggleCrewAIPanels()
    {
        // Needs a player ship with at least one bot; each bot's debug canvas, even an inactive
        // one, follows the toggle.
        if(GameController.I.variables.playerShip && GameController.I.variables.playerShip.botController.bots.Count > 0)
        {
            for (int i = 0; i < GameController.I.variables.playerShip.botController.bots.Count; i++)
            {
                BotDebugCanvas debugPanel = GameController.I.variables.playerShip.botController.bots[i].GetComponentInChildren<BotDebugCanvas>(true);

                if (debugPanel)
                    debugPanel.gameObject.SetActive(crewAIToggle.isOn);
            }
        }
    }

    public void CompleteAchievement()
    {
        string achievementKey = achievementDropdown.options[achievementDropdown.value].text;
        Achievement achievement = AchievementController.I.list.GetAchievementFromKey(achievementKey);
        // An unknown key finds no achievement and is ignored.
        if (achievement != null)
        {
            AchievementController.I.CompleteAchievement(achievement);
        }
    }

    public void ClearAchievements()
    {
        AchievementController.I.ClearAllAchievements();
    }

    public void RefreshLocalization()
    {
        // Reloads the database through its live-update addon, then reapplies the current language
        // so new text is shown.
        BGRepo.I.Addons.Get<BGAddonLiveUpdate>().Load(true);
        LocalizationController.I.ChangeLanguage(LocalizationController.I.currentLanguage, false); //This process doesn't appear to work in editor despite the BGRepo update working fine
        Debug.LogWarning("Localization change only supported in builds");
    }

    void OnDisable()
    {
        if (GameController.I)
        {
            GameController.I.seedC.gameSeedUpdated.RemoveListener(UpdateSeedText);
        }
    }
}
