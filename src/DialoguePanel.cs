/*
 * Runs a networked, timed conversation panel in which every player votes on a dialogue choice and
 * the master client settles the result. The master picks the conversation and any mission rewards
 * (crew candidates, sector mods, trade or training items, a swap target) in PopulateDialoguePanel,
 * applies them locally and raises an event so other clients build the same panel through
 * PopulateDialoguePanelFromEvent. ShowMessagesCo types out the messages and reveals the choices
 * once every player's "dialogueChoicesReady" property is true. Votes travel through
 * ChooseDialogueOption to all clients. When the synced timer empties, the master calls
 * ConfirmFinalDialogueSelection, and its event makes every client run ConfirmChoice to show the
 * response and start the chosen mission.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Rewired;
using FMODUnity;

public class DialoguePanel : MonoBehaviour, IPunObservable
{
    #region Cached References
    /// <summary>
    /// One UI slot per dialogue choice. A choice's index in DialogueObject.dialogueChoices is also
    /// its slot index here and the index sent over the network, so a conversation can offer no more
    /// choices than there are slots.
    /// </summary>
    [SerializeField]
    DialogueChoicePanel[] dialogueChoiceUIElements = new DialogueChoicePanel[3];
    #endregion

    [Header("UI Elements")]
    [SerializeField]
    DialogueMessagePanel[] introMessagePanels;
    [SerializeField]
    DialogueMessagePanel crewProfileMessagePanel;
    [SerializeField]
    DialogueMessagePanel sectorChoiceMessagePanel;
    /// <summary>
    /// Public so other code can reach the trade panel. ConfirmChoice instead looks up a
    /// TradeDialogueMessagePanel among the children to price the chosen item.
    /// </summary>
    public DialogueMessagePanel tradeMessagePanel;
    [SerializeField]
    DialogueMessagePanel swapMessagePanel;
    [SerializeField]
    GameObject outgoingMessagePanel;
    [SerializeField]
    GameObject waitingForPlayersPanel;
    [SerializeField]
    GameObject choicesPanel;
    [SerializeField]
    Slider timerSlider;
    /// <summary>
    /// Filled by ConfirmChoice with the text of the winning choice, spoken by a player picked in
    /// GetPlayerSpeaker.
    /// </summary>
    public DialogueMessagePanel playerResponsePanel;
    [SerializeField]
    DialogueMessagePanel outcomeMessagePanel;
    /// <summary>
    /// Shown again in OnEnable and hidden by ShowMessagesCo once the choices appear. Update only
    /// accepts the Skip button while this is active.
    /// </summary>
    [SerializeField]
    GameObject skipPanel;

    [Header("Timers")]
    [SerializeField]
    float delayBeforeFirstMessage = 1f;
    [SerializeField]
    float delayBetweenMessages = 1f;
    [Tooltip("How long the timer takes to deplete without player intervention")]
    [SerializeField]
    float defaultTimerDuration = 10f;
    [Tooltip("How long the timer takes to depletee once players have chose their dialogue")]
    [SerializeField]
    float playersConfirmedTimerDuration = 1.5f;
    [Tooltip("How long the confirmed choice is highlighted before showing the players' text response")]
    [SerializeField]
    float confirmedHighlightDuration = 1f;
    [Tooltip("How long the animation takes transitioning between dialogue choice confirmation and showing the players' response text")]
    [SerializeField]
    float dialogueChosenAnimationDuration = 0.5f;
    [Tooltip("If dialogue is displayed in response to players' choice, how long is it displayed for")]
    [SerializeField]
    float endOfConversationTimerDuration = 5f;

    [Header("Dialogue-Only Characters")]
    public CharacterModelAttribute[] dialogueOnlyCharacters;
    /// <summary>
    /// pirateVariantIndex and merchantVariantIndex are rolled into these arrays each time a panel
    /// is populated.
    /// </summary>
    public Sprite[] merchantPortraitVariants;
    public Sprite[] piratePortraitVariants;

    [Header("SFX")]
    [EventRef]
    public string choiceConfirmedSound;

    [Header("Debug")]
    [ReadOnly][SerializeField]
    DialogueObject currentDialogueObject;
    [ReadOnly][SerializeField]
    bool allPlayersConfirmed;
    [Tooltip("The dialogue options each player has chosen")]
    [ReadOnly][SerializeField]
    DialogueChoice[] playerChosenDialogues = new DialogueChoice[4];
    [Tooltip("The dialogue option that will be used when the panel closes")]
    [ReadOnly][SerializeField]
    int finalDialogueChoiceIndex;
    [Tooltip("If the dialogue options have been chosen, timer has expired, and choices are locked")]
    [ReadOnly][SerializeField]
    bool dialogueChosen;

    [Tooltip("If the dialogue relates to a potential crew member, store the prefab of that crew member")]
    [ReadOnly]
    public GameObject possibleNewCrewMemberPrefab1;
    /// <summary>
    /// The stats bytes travel with the crew name index in the populate event, so every client keeps
    /// the values the master generated.
    /// </summary>
    byte[] possibleNewCrewMemberStats1;
    [Tooltip("If the dialogue relates to a potential crew member, store the prefab of that crew member")]
    [ReadOnly]
    public GameObject possibleNewCrewMemberPrefab2;
    byte[] possibleNewCrewMemberStats2;
    [Tooltip("If players opt to hire a new crew member, store the prefab of that character")]
    [ReadOnly]
    public GameObject chosenNewCrewMemberPrefab;
    [ReadOnly]
    public byte[] chosenNewCrewMemberStats;
    [ReadOnly]
    public SectorMod possibleSectorChoice1;
    [ReadOnly]
    public SectorMod possibleSectorChoice2;
    [ReadOnly]
    public ShopItem possibleTradeItem1;
    [ReadOnly]
    public ShopItem possibleTradeItem2;
    [Tooltip("If players try to buy a shop item in trade mission, store a reference to that item")]
    [ReadOnly]
    public ShopItem chosenTradeItem;
    /// <summary>
    /// Derived in ConfirmChoice from the same world index that was used to pick the matching trade
    /// item.
    /// </summary>
    [ReadOnly]
    public Upgrade.Rarity chosenTradeItemRarity;
    [ReadOnly]
    public Interactable possibleSwapFromInteractable;
    [ReadOnly]
    public ShopItem possibleSwapToItem;

    [Tooltip("Has the local player seen all of the messages prior to choosing an option yet?")]
    [ReadOnly][SerializeField]
    bool readyToChoose;

    [Tooltip("Has this player pressed skip for the currently active message")]
    [ReadOnly]
    [SerializeField] bool shouldSkip = false;

    [HideInInspector]
    public int pirateVariantIndex;
    [HideInInspector]
    public int merchantVariantIndex;

    /// <summary>
    /// Reused for every SetCustomProperties call. Only the "dialogueChoicesReady" key is written
    /// here.
    /// </summary>
    ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    RectTransform _rect;
    [SerializeField] VerticalLayoutGroup verticalLayoutGroup;

    /// <summary>
    /// Looked up lazily on the same GameObject by the property below, which caches the component on
    /// first use.
    /// </summary>
    NorgDialogueController _norgDialogueController;
    public NorgDialogueController norgDialogueController
    {
        get
        {
            if (_norgDialogueController == null)
            {
                _norgDialogueController = GetComponent<NorgDialogueController>();
            }
            return _norgDialogueController;
        }
    }

    void OnEnable()
    {
        // Subscribed while the panel is enabled and removed in OnDisable, so a disabled panel
        // ignores dialogue events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
        skipPanel.SetActive(true);
        // Clears any skip request left over from the previous conversation before new messages
        // start typing.
        shouldSkip = false;
    }

    void Update()
    {
        // Detect player input
        if (dialogueChosen == false && GameController.I.isPaused == false)
        {
            // For each present player, checks the Rewired button of each visible choice slot. A
            // press becomes a vote for that slot's index.
            for (int i = 0; i < GameController.I.variables.players.Length; i++)
            {
                if (GameController.I.variables.players[i])
                {
                    Player rePlayer = CharacterSelectController.I.rewiredPlayers[GameController.I.variables.players[i].playerId];
                    if (rePlayer != null)
                    {
                        for (int j = 0; j < dialogueChoiceUIElements.Length; j++)
                        {
                            if (dialogueChoiceUIElements[j].gameObject.activeInHierarchy)
                            {
                                // The check on the level-up skill panel stops a player who is
                                // choosing a skill from also voting.
                                if (rePlayer.GetButtonDown(dialogueChoiceUIElements[j].buttonName) && GameController.I.variables.players[i].playerLevelUpPanel.skillSelectionPanel.gameObject.activeInHierarchy == false)
                                {
                                    // Set when this player is currently recorded as upgrading an
                                    // interactable on the ship. In that case the button press is
                                    // not treated as a vote.
                                    bool canDialoguePanelConfirm = false;
                                    if (GameController.I.variables.playerShip && GameController.I.variables.playerShip.interactables.Count > 0)
                                    {
                                        for (int k = 0; k < GameController.I.variables.playerShip.interactables.Count; k++)
                                        {
                                            if (GameController.I.variables.playerShip.interactables[k].interactableUpgrade != null && GameController.I.variables.playerShip.interactables[k].interactableUpgrade.playerUpgradingInteractable == GameController.I.variables.players[i])
                                            {
                                                canDialoguePanelConfirm = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (canDialoguePanelConfirm == false)
                                    {
                                        ChooseDialogueOption(GameController.I.variables.players[i], j);
                                    }
                                }
                            }
                        }

                        // Skip panel check
                        if (skipPanel.activeInHierarchy && rePlayer.GetButtonDown("Skip"))
                        {
                            SkipToNextMessage();
                        }
                    }
                }
            }
        }

        // Timer
        if (allPlayersConfirmed)
        {
            // Once every player has voted, the slider drains over playersConfirmedTimerDuration.
            // After the choice is locked it drains over endOfConversationTimerDuration. Otherwise
            // it drains over defaultTimerDuration, but only while the slider is visible.
            if (dialogueChosen == false)
            {
                timerSlider.value = Mathf.Clamp(timerSlider.value - Time.deltaTime / playersConfirmedTimerDuration, 0.0f, 1.0f);
            }
            else
            {
                timerSlider.value = Mathf.Clamp(timerSlider.value - Time.deltaTime / endOfConversationTimerDuration, 0.0f, 1.0f);
            }
        }
        else
        {
            if (timerSlider.gameObject.activeInHierarchy)
            {
                timerSlider.value = Mathf.Clamp(timerSlider.value - Time.deltaTime / defaultTimerDuration, 0.0f, 1.0f);
            }
        }
        // Only the master ends the vote. Other clients receive its slider value through
        // OnPhotonSerializeView and learn the result from the confirm event.
        if (PhotonNetwork.IsMasterClient)
        {
            if (timerSlider.value <= 0)
            {
                if (dialogueChosen == false)
                {
                    ConfirmFinalDialogueSelection();
                }
            }
        }
    }

    #region UI & Animation
    public void PopulateDialoguePanel(DialogueObject dialogueObject)
    {
        // Only the master rolls the random content. Other clients receive the results through the
        // event below instead of rolling their own.
        if (PhotonNetwork.IsMasterClient)
        {
            string dialogueObjectPath = dialogueObject.name;
            // Sentinels for "not part of this mission": -1 for the crew indices and swap view ID,
            // null for the stats, and an empty string for the mod and item names.
            // PopulateDialoguePanelFromEvent tests for exactly these values.
            int crewNameIndex1 = -1;
            byte[] crew1Stats = null;
            int crewNameIndex2 = -1;
            byte[] crew2Stats = null;
            string sectorChoice1ModName = "";
            string sectorChoice2ModName = "";
            string tradeItem1 = "";
            string tradeItem2 = "";
            int swapFromViewId = -1;
            string swapToItem = "";

            // Populate the scriptable objects and mod references based on mission type
            if (GameController.I.missionC.currentMission)
            {
                // New crew member mission
                if (GameController.I.missionC.currentMission == GameController.I.missionC.newCrewMission)
                {
                    ShipCrewController shipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
                    // Picks the first candidate. The second call below is given a list holding
                    // this name, and each candidate's stats are generated for the current world.
                    CharacterSelectController.CharacterName characterName = shipCrewController.SelectCrewMember().GetComponentInChildren<CharacterModel>().characterName;
                    crewNameIndex1 = (int)characterName;
                    crew1Stats = shipCrewController.GenerateCrewMemberStats(characterName, WorldController.I.currentWorldIndex);
                    List<CharacterSelectController.CharacterName> names = new List<CharacterSelectController.CharacterName>();
                    names.Add(characterName);
                    CharacterSelectController.CharacterName characterName2 = shipCrewController.SelectCrewMember(names).GetComponentInChildren<CharacterModel>().characterName;
                    crewNameIndex2 = (int)characterName2;
                    crew2Stats = shipCrewController.GenerateCrewMemberStats(characterName2, WorldController.I.currentWorldIndex);
                }

                // Leaving sector mission
                else if (GameController.I.missionC.currentMission == GameController.I.missionC.worldExit)
                {
                    // Either entry of the returned array may be null, in which case its name stays
                    // empty and that sector choice is left unset on every client.
                    SectorMod[] sectorMods = GameController.I.sectorC.GetRandomSectorMods(GameController.I.sectorC.ShouldModsBeBonus());
                    if (sectorMods[0] != null)
                    {
                        sectorChoice1ModName = sectorMods[0].name;
                    }
                    if (sectorMods[1] != null)
                    {
                        sectorChoice2ModName = sectorMods[1].name;
                    }
                }

                // Trade mission
                else if (GameController.I.missionC.currentMission == GameController.I.missionC.tradeMission)
                {
                    // Item 1 comes from the previous world and item 2 from the current one. With
                    // currentWorldIndex 3 that is worlds 2 and 3; with 0 the clamp makes both
                    // world 0. ConfirmChoice repeats this clamp to get the matching rarity.
                    int worldIndex = Mathf.Clamp(WorldController.I.currentWorldIndex - 1, 0, WorldController.I.totalNumberOfWorlds);
                    tradeItem1 = GameController.I.shopC.GetRandomItemByWorldIndex(worldIndex).name;
                    tradeItem2 = GameController.I.shopC.GetRandomItemByWorldIndex(WorldController.I.currentWorldIndex).name;
                }

                // Training mission
                else if (GameController.I.missionC.currentMission == GameController.I.missionC.trainingMission)
                {
                    tradeItem1 = GameController.I.shopC.GetRandomSkillItem().name;
                    // The second skill item is requested with the first item passed in. Both are
                    // sent as trade items, so training reuses the trade panel and trade logic.
                    tradeItem2 = GameController.I.shopC.GetRandomSkillItem(GameController.I.shopC.GetShopItemFromName(tradeItem1)).name;
                }

                // Swap mission
                else if (GameController.I.missionC.currentMission == GameController.I.missionC.swapMission)
                {
                    Interactable interactable = GameController.I.shopC.GetRandomSwappableFromID();
                    // The interactable is sent as its PhotonView ID, and receivers resolve it with
                    // PhotonView.Find.
                    swapFromViewId = interactable.photonView.ViewID;
                    InteractableSlot.Type slotType = interactable.interactableSlot.type;
                    swapToItem = GameController.I.shopC.GetRandomSwappableToItem(WorldController.I.currentWorldIndex, slotType).name;
                }
            }

            // Applied locally first because RaiseEventOptions.Default delivers the event to the
            // other clients only.
            PopulateDialoguePanelFromEvent(dialogueObjectPath,
                                           crewNameIndex1, crew1Stats,
                                           crewNameIndex2, crew2Stats,
                                           sectorChoice1ModName, sectorChoice2ModName,
                                           tradeItem1, tradeItem2,
                                           swapFromViewId, swapToItem);
            // The element order here must match the indices parsed in
            // NetworkingClient_EventReceived.
            object[] data = new object[] { dialogueObjectPath, crewNameIndex1, crew1Stats, crewNameIndex2, crew2Stats, sectorChoice1ModName, sectorChoice2ModName, tradeItem1, tradeItem2, swapFromViewId, swapToItem };
            PhotonNetwork.RaiseEvent(NetworkingController.I.populateDialoguePanel, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
        }
    }

    private void PopulateDialoguePanelFromEvent(string dialogueObjectPath,
                                                int crewMemberNameIndex1, byte[] crew1Stats,
                                                int crewMemberNameIndex2, byte[] crew2Stats,
                                                string sectorChoice1, string sectorChoice2,
                                                string tradeItem1, string tradeItem2,
                                                int swapFromID, string swapToItem)
    {
        // The sender passes the asset's name, so it is loaded as a path relative to a Resources
        // folder.
        DialogueObject dialogueObject = (DialogueObject)Resources.Load(dialogueObjectPath);

        // Clean up any established potential mission rewards
        possibleNewCrewMemberPrefab1 = null;
        // Every reward field is cleared first, because the display code and
        // ConfirmFinalDialogueSelection/ConfirmChoice choose the mission type by which of these
        // fields are non-null.
        possibleNewCrewMemberStats1 = null;
        possibleNewCrewMemberPrefab2 = null;
        possibleNewCrewMemberStats2 = null;
        chosenNewCrewMemberPrefab = null;
        chosenNewCrewMemberStats = null;
        possibleSectorChoice1 = null;
        possibleSectorChoice2 = null;
        possibleTradeItem1 = null;
        possibleTradeItem2 = null;
        chosenTradeItem = null;
        chosenTradeItemRarity = Upgrade.Rarity.common;
        possibleSwapFromInteractable = null;
        possibleSwapToItem = null;

        // Update new crew member prefab select method if crew member choice or pirate chest choice
        if (crewMemberNameIndex1 >= 0)
        {
            CharacterSelectController.CharacterName characterName = (CharacterSelectController.CharacterName)crewMemberNameIndex1;
            ShipCrewController shipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
            possibleNewCrewMemberPrefab1 = shipCrewController.GetCrewMemberPrefabFromName(characterName);
            possibleNewCrewMemberStats1 = crew1Stats;
        }
        if (crewMemberNameIndex2 >= 0)
        {
            CharacterSelectController.CharacterName characterName = (CharacterSelectController.CharacterName)crewMemberNameIndex2;
            ShipCrewController shipCrewController = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
            possibleNewCrewMemberPrefab2 = shipCrewController.GetCrewMemberPrefabFromName(characterName);
            possibleNewCrewMemberStats2 = crew2Stats;
        }

        // Update active sector mod choice values if exit mission
        if (sectorChoice1 != "")
        {
            possibleSectorChoice1 = GameController.I.sectorC.GetSectorModByName(sectorChoice1);
        }
        if (sectorChoice2 != "")
        {
            possibleSectorChoice2 = GameController.I.sectorC.GetSectorModByName(sectorChoice2);
        }

        // Update trade items
        if (tradeItem1 != "")
        {
            possibleTradeItem1 = GameController.I.shopC.GetShopItemFromName(tradeItem1);
        }
        if (tradeItem2 != "")
        {
            possibleTradeItem2 = GameController.I.shopC.GetShopItemFromName(tradeItem2);
        }

        // Update swap items
        if (swapFromID >= 0)
        {
            // If the view cannot be found on this client, possibleSwapFromInteractable stays null,
            // and neither the swap panel nor its delay is shown.
            PhotonView photonView = PhotonView.Find(swapFromID);
            if (photonView != null)
            {
                possibleSwapFromInteractable = photonView.GetComponent<Interactable>();
            }
        }
        if (swapToItem != "")
        {
            possibleSwapToItem = GameController.I.shopC.GetShopItemFromName(swapToItem);
        }

        // Turn off all messages & panels
        for (int i = 0; i < introMessagePanels.Length; i++)
        {
            // Everything starts hidden. ShowMessagesCo reveals the panels one by one, and only the
            // timer slider is visible from the start.
            introMessagePanels[i].gameObject.SetActive(false);
        }
        crewProfileMessagePanel.gameObject.SetActive(false);
        sectorChoiceMessagePanel.gameObject.SetActive(false);
        tradeMessagePanel.gameObject.SetActive(false);
        swapMessagePanel.gameObject.SetActive(false);
        norgDialogueController.ToggleNorgMessage(false);
        outgoingMessagePanel.SetActive(false);
        choicesPanel.SetActive(false);
        outcomeMessagePanel.gameObject.SetActive(false);
        timerSlider.gameObject.SetActive(true);

        // Clean up any established dialogue states
        currentDialogueObject = dialogueObject;
        finalDialogueChoiceIndex = 0;
        dialogueChosen = false;
        allPlayersConfirmed = false;
        // The timer starts full at 1, and the cleared vote array below means every player starts
        // with no vote.
        timerSlider.value = 1;
        for (int i = 0; i < playerChosenDialogues.Length; i++)
        {
            playerChosenDialogues[i] = null;
        }
        merchantVariantIndex = Random.Range(0, merchantPortraitVariants.Length);
        pirateVariantIndex = Random.Range(0, piratePortraitVariants.Length);

        // Update all message panel contents
        for (int i = 0; i < dialogueObject.introMessages.Length; i++)
        {
            // In a crew mission every intro line is attributed to the first crew candidate instead
            // of the speaker stored on the message.
            if (possibleNewCrewMemberPrefab1 == null)
            {
                introMessagePanels[i].UpdateMessage(dialogueObject.introMessages[i].textKey, dialogueObject.introMessages[i].speaker);
            }
            else
            {
                introMessagePanels[i].UpdateMessage(dialogueObject.introMessages[i].textKey, possibleNewCrewMemberPrefab1.GetComponentInChildren<CharacterModel>().characterName);
            }
        }
        if (possibleNewCrewMemberPrefab1 != null)
        {
            // The crew profile panel gets both candidates with their stats. Choice 0 hires the
            // first and choice 1 the second.
            crewProfileMessagePanel.UpdateMessage("", possibleNewCrewMemberPrefab1.GetComponentInChildren<CharacterModel>().characterName);
            crewProfileMessagePanel.UpdateCrewMemberProfiles(possibleNewCrewMemberPrefab1, crew1Stats, possibleNewCrewMemberPrefab2, crew2Stats);
        }
        if (possibleSectorChoice1 != null)
        {
            sectorChoiceMessagePanel.UpdateSectorChoices(possibleSectorChoice1, possibleSectorChoice2);
        }
        if (possibleTradeItem1 != null)
        {
            tradeMessagePanel.UpdateTradeChoices(possibleTradeItem1, possibleTradeItem2);
        }
        if (possibleSwapFromInteractable != null)
        {
            swapMessagePanel.UpdateSwapChoices(possibleSwapFromInteractable, possibleSwapToItem);
        }

        // Update dialogue choice content
        for (int i = 0; i < dialogueChoiceUIElements.Length; i++)
        {
            dialogueChoiceUIElements[i].gameObject.SetActive(false);
        }
        int dialogueChoiceUiIndex = 0;
        // Choice i always fills slot i, since dialogueChoiceUiIndex is incremented once per
        // choice.
        for (int i = 0; i < dialogueObject.dialogueChoices.Length; i++)
        {
            // If this is a mission designed around potential new crew member or sector mod, prevent buttons from being used
            if (possibleSectorChoice1 != null && i < 2)
            {
                dialogueChoiceUIElements[dialogueChoiceUiIndex].localizedText.key = "";
            }
            else if (possibleTradeItem1 != null && i < 2)
            {
                dialogueChoiceUIElements[dialogueChoiceUiIndex].localizedText.key = "";
            }
            else if (possibleNewCrewMemberPrefab1 != null && i < 2)
            {
                dialogueChoiceUIElements[dialogueChoiceUiIndex].localizedText.key = "";
            }
            else
            {
                dialogueChoiceUIElements[dialogueChoiceUiIndex].localizedText.key = dialogueObject.dialogueChoices[i].textKey;
            }

            // Turn off all player choice portraits
            for (int j = 0; j < dialogueChoiceUIElements[dialogueChoiceUiIndex].playerPortraits.Length; j++)
            {
                // Clears every player's vote marker on this slot. ChooseDialogueOptionFromEvent
                // and the majority check read these marker objects to count votes.
                dialogueChoiceUIElements[dialogueChoiceUiIndex].TogglePlayerChoice(j, false);
            }
            dialogueChoiceUIElements[dialogueChoiceUiIndex].ToggleHighlight(false);

            dialogueChoiceUiIndex++;
        }

        // Call coroutine to animate through new dialogue
        StartCoroutine(ShowMessagesCo(currentDialogueObject));
    }
    #endregion

    #region Timer & Dialogue Selection
    /// <summary>
    /// Animate through all dialogue components and show the choice panel when done
    /// </summary>
    IEnumerator ShowMessagesCo(DialogueObject dialogueObject)
    {
        // Pause conversation for a moment
        yield return new WaitForSeconds(delayBeforeFirstMessage);

        // Shared by all the inter-message waits below. Each wait counts from 0 to 1 over
        // delayBetweenMessages seconds.
        float delayBetweenMessagesTimer;

        // Display each intro message conversation panel with a delay between each
        if (dialogueObject.introMessages.Length > 0)
        {
            for (int i = 0; i < dialogueObject.introMessages.Length; i++)
            {
                // Cleared per message, so a skip affects only the message being typed or the pause
                // right after it.
                shouldSkip = false;

                // The typing time is characters divided by characters per second, plus one typing
                // pause for each pause marker. For example, 60 characters at 30 per second with 2
                // markers of 0.5 seconds gives 2 + 1 = 3 seconds. Splitting on the marker gives
                // one more piece than there are markers, hence the - 1.
                float messageDuration = introMessagePanels[i].messageText.textToType.Length / introMessagePanels[i].messageText.charactersPerSecond;
                float numInsertTimes = (float)(introMessagePanels[i].messageText.textToType.Split(new string[] { LocalizationController.I.insertPause }, System.StringSplitOptions.None).Length - 1);
                float duration = messageDuration + (numInsertTimes * introMessagePanels[i].messageText.typingPauseDuration);
                
                // When the Norg controller claims this conversation, the second intro slot is
                // replaced by the Norg message. Its timing uses the Norg text and pause length but
                // this intro panel's typing speed, and intro panel 1 itself stays hidden.
                if (i == 1 && norgDialogueController.IsNorgMessage(dialogueObject))
                {
                    norgDialogueController.ToggleNorgMessage(true);
                    messageDuration = norgDialogueController.norgMessage.messageText.textToType.Length / introMessagePanels[i].messageText.charactersPerSecond;
                    numInsertTimes = (float)(norgDialogueController.norgMessage.messageText.textToType.Split(new string[] { LocalizationController.I.insertPause }, System.StringSplitOptions.None).Length - 1);
                    duration = messageDuration + (numInsertTimes * norgDialogueController.norgMessage.messageText.typingPauseDuration);
                }
                else
                {
                    introMessagePanels[i].gameObject.SetActive(true);
                }

                float typingTimer = 0.0f;
                // The timer is normalised so it reaches 1 after duration seconds. Breaking on
                // shouldSkip ends the wait early without marking the message as finished.
                while (typingTimer < 1)
                {
                    typingTimer += Time.deltaTime / duration;
                    if(shouldSkip)
                        break;
                    yield return null;
                }
                delayBetweenMessagesTimer = 0.0f;
                while (delayBetweenMessagesTimer < 1)
                {
                    delayBetweenMessagesTimer += Time.deltaTime / delayBetweenMessages;
                    if(shouldSkip)
                        break;
                    yield return null;
                }
            }
        }

        // Show any other message components
        if (possibleNewCrewMemberPrefab1 != null)
        {
            delayBetweenMessagesTimer = 0.0f;
            while (delayBetweenMessagesTimer < 1)
            {
                delayBetweenMessagesTimer += Time.deltaTime / delayBetweenMessages;
                if(shouldSkip)
                    break;
                yield return null;
            }
            shouldSkip = false;
            crewProfileMessagePanel.gameObject.SetActive(true);
        }
        if (possibleSectorChoice1 != null)
        {
            delayBetweenMessagesTimer = 0.0f;
            while (delayBetweenMessagesTimer < 1)
            {
                delayBetweenMessagesTimer += Time.deltaTime / delayBetweenMessages;
                if(shouldSkip)
                    break;
                yield return null;
            }
            shouldSkip = false;
            sectorChoiceMessagePanel.gameObject.SetActive(true);
        }
        if (possibleTradeItem1 != null)
        {
            delayBetweenMessagesTimer = 0.0f;
            while (delayBetweenMessagesTimer < 1)
            {
                delayBetweenMessagesTimer += Time.deltaTime / delayBetweenMessages;
                if(shouldSkip)
                    break;
                yield return null;
            }
            shouldSkip = false;
            tradeMessagePanel.gameObject.SetActive(true);
        }
        if (possibleSwapFromInteractable != null)
        {
            delayBetweenMessagesTimer = 0.0f;
            while (delayBetweenMessagesTimer < 1)
            {
                delayBetweenMessagesTimer += Time.deltaTime / delayBetweenMessages;
                if(shouldSkip)
                    break;
                yield return null;
            }
            shouldSkip = false;
            swapMessagePanel.gameObject.SetActive(true);
        }

        // Show player choices
        float delayTimer = 0.0f;
        while (delayTimer < 1)
        {
            delayTimer += Time.deltaTime / delayBetweenMessages;
            if(shouldSkip)
                break;
            yield return null;
        }
        // Update all message panel contents
        int dialogueChoiceUiIndex = 0;
        for (int i = 0; i < dialogueObject.dialogueChoices.Length; i++)
        {
            shouldSkip = false;
            // Slot i is shown for each choice, so only as many slots as dialogueChoices appear.
            // Update only reads buttons for slots that are active in the hierarchy.
            dialogueChoiceUIElements[dialogueChoiceUiIndex].gameObject.SetActive(true);
            dialogueChoiceUiIndex++;
        }

        // Delay before showing the outgoing message panel
        readyToChoose = true;
        // Announces through the player's custom properties that this client has finished the
        // message sequence. Every client waits below until all players have done so.
        customProperties["dialogueChoicesReady"] = true;
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
        // The layout is rebuilt one frame after the choice slots are activated.
        yield return null;

        // Recalculate vertical layout group and set active player object vertical layout group, fixes weird visual bug
        verticalLayoutGroup.CalculateLayoutInputVertical();
        verticalLayoutGroup.SetLayoutVertical();

        // Pause conversation for a moment
        yield return null;

        // Active outgoing message panel (player responding to NPC)
        outgoingMessagePanel.SetActive(true);

        // Show waiting for other players panel until all players
        while (NetworkingController.I.CheckBoolIsTrueForAllPlayers("dialogueChoicesReady") == false)
        {
            waitingForPlayersPanel.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }
        waitingForPlayersPanel.SetActive(false);

        // Show the choices panel
        choicesPanel.SetActive(true);
        // Disable Skip prompt during choice panel
        skipPanel.SetActive(false);
        shouldSkip = false;
        yield return null;
    }

    public void SkipToNextMessage()
    {
        shouldSkip = true;
        // Falls back to the first intro panel when none is active.
        DialogueMessagePanel activeMessagePanel = introMessagePanels[0];
        int index = 0;

        // Searching from the end finds the latest intro panel that is shown, which is the one
        // still typing.
        for (int i = introMessagePanels.Length - 1; i >=0; i--)
        {
            if (introMessagePanels[i].gameObject.activeInHierarchy)
            {
                activeMessagePanel = introMessagePanels[i];
                index = i;
                break;
            }
        }

        // The Norg message takes the place of intro panel 1 without activating it, so the latest
        // active intro panel is then index 0 and the skip goes to the Norg message instead.
        if (norgDialogueController.norgMessage.gameObject.activeInHierarchy && index < 1)
        {
            activeMessagePanel = norgDialogueController.norgMessage;
        }
        activeMessagePanel.SkipToEndOfMessage();
    }

    public void ChooseDialogueOption(PlayerController player, int choiceIndex)
    {
        // Both values go over the network as bytes, so IDs and indices are limited to 0–255.
        // ChooseDialogueOptionFromEvent then checks them against the array sizes.
        byte playerId = (byte)player.playerId;
        byte choice = (byte)choiceIndex;

        // Applied locally and sent to the other clients, so every client keeps the same vote
        // markers and tallies.
        ChooseDialogueOptionFromEvent(playerId, choice);
        object[] data = new object[] { playerId, choice };
        PhotonNetwork.RaiseEvent(NetworkingController.I.chooseDialogueOption, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    public void ChooseDialogueOptionWithClick(int choiceIndex)
    {
        // Find the player with mouse control
        PlayerController mousePlayer = null;
        // Mouse clicks count as a vote from the first player, in array order, whose Rewired player
        // has a mouse assigned.
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            PlayerController player = GameController.I.variables.players[i];
            if (player == null)
                continue;
            if (player.input && player.input.rewiredPlayer != null &&
                player.input.rewiredPlayer.controllers.hasMouse)
            {
                mousePlayer = player;
                break;
            }
        }
        // If somehow no player has mouse control, return
        if (mousePlayer == null)
            return;
        // Choose dialogue option with mouse player
        ChooseDialogueOption(mousePlayer, choiceIndex);
    }

    void ChooseDialogueOptionFromEvent(byte playerId, byte choiceIndex)
    {
        // Votes that arrive before a conversation is loaded, or that name a choice or player
        // outside the arrays, are dropped.
        if (currentDialogueObject == null ||
            choiceIndex >= currentDialogueObject.dialogueChoices.Length ||
            choiceIndex >= dialogueChoiceUIElements.Length ||
            playerId >= playerChosenDialogues.Length ||
            playerId >= dialogueChoiceUIElements[choiceIndex].playerPortraits.Length)
        {
            return;
        }

        // Reset all choice states for this player only
        for (int i = 0; i < dialogueChoiceUIElements.Length; i++)
        {
            dialogueChoiceUIElements[i].TogglePlayerChoice(playerId, false);
        }

        // Store the player's chosen dialogue in an array
        playerChosenDialogues[playerId] = currentDialogueObject.dialogueChoices[choiceIndex];

        // Activate the choice after updating the UI
        dialogueChoiceUIElements[choiceIndex].playerPortraits[playerId].SetActive(true);

        // Check if all players have chosen
        int confirmedPlayers = CountHowManyPlayersHaveConfirmed();
        // Compared against activePlayerCount, so once enough players have voted the timer switches
        // to the short playersConfirmedTimerDuration.
        if (confirmedPlayers >= GameController.I.variables.activePlayerCount)
        {
            allPlayersConfirmed = true;
        }

        // If any choice has majority support, use that choice
        bool hasMajorityVote = false;
        // The first slot whose markers exceed half the votes wins. For example, with 3 votes at
        // least 2 are needed, and a 1–1 split of 2 votes has no majority.
        for (int i = 0; i < dialogueChoiceUIElements.Length; i++)
        {
            if (CheckIfChoiceHasMajority(confirmedPlayers, dialogueChoiceUIElements[i]))
            {
                finalDialogueChoiceIndex = i;
                hasMajorityVote = true;
                break;
            }
        }
        // If no majority, select a random valid choice option
        if (hasMajorityVote == false)
        {
            // Find all valid choices
            List<int> validChoiceIndex = new List<int>();
            for (int j = 0; j < dialogueChoiceUIElements.Length; j++)
            {
                for (int k = 0; k < dialogueChoiceUIElements[j].playerPortraits.Length; k++)
                {
                    if (dialogueChoiceUIElements[j].playerPortraits[k].activeSelf)
                    {
                        validChoiceIndex.Add(j);
                        break;
                    }
                }
            }

            // Select random valid choice
            if (validChoiceIndex.Count > 0)
            {
                int randomValidChoice = Random.Range(0, validChoiceIndex.Count);
                int validChoice = validChoiceIndex[randomValidChoice];
                finalDialogueChoiceIndex = validChoice;
            }
            else
            {
                Debug.LogError("Trying to pick random dialogue choice but no choices made");
            }
        }
    }

    int CountHowManyPlayersHaveConfirmed()
    {
        int confirmedPlayers = 0;
        // Counts the non-null entries of playerChosenDialogues, which is one per player who has
        // voted.
        for (int i = 0; i < playerChosenDialogues.Length; i++)
        {
            if (playerChosenDialogues[i] != null)
            {
                confirmedPlayers++;
            }
        }
        return confirmedPlayers;
    }

    /// <summary>
    /// Counts the markers shown on one choice slot and reports whether they are more than half of
    /// confirmedPlayers.
    /// </summary>
    bool CheckIfChoiceHasMajority(int confirmedPlayers, DialogueChoicePanel dialogueChoicePanel)
    {
        int playersSelectedChoice = 0;
        for (int j = 0; j < dialogueChoicePanel.playerPortraits.Length; j++)
        {
            if (dialogueChoicePanel.playerPortraits[j].activeInHierarchy)
            {
                playersSelectedChoice++;
            }
        }
        // Half the votes as a float, so an odd count needs the next whole number: with 5 votes the
        // threshold is 2.5 and 3 markers are required.
        float majority = (float)confirmedPlayers / 2;

        // If more than half the players selected this choice, it has a majority vote
        if (playersSelectedChoice > majority)
        {
            return true;
        }
        return false;
    }

    void ConfirmFinalDialogueSelection()
    {
        // Only the master resolves rewards and broadcasts the result. The local call and the event
        // below make every client run the same ConfirmFinalDialogueSelectionFromEvent.
        if (PhotonNetwork.IsMasterClient)
        {
            // 2 possible options are picking a new crew member or a sector mod
            int chosenNewCrewMemberPrefabIndex = -1;
            // Check if this was a new crew member mission
            if (possibleNewCrewMemberPrefab1 != null)
            {
                // Choice 0 hires the first candidate and choice 1 the second. Any other choice
                // leaves chosenNewCrewMemberPrefab null, so the index sent stays -1 and
                // ConfirmChoice treats the result as a normal response.
                if (finalDialogueChoiceIndex == 0)
                {
                    chosenNewCrewMemberPrefab = possibleNewCrewMemberPrefab1;
                    chosenNewCrewMemberStats = possibleNewCrewMemberStats1;
                }
                else if (finalDialogueChoiceIndex == 1)
                {
                    chosenNewCrewMemberPrefab = possibleNewCrewMemberPrefab2;
                    chosenNewCrewMemberStats = possibleNewCrewMemberStats2;
                }
                if (chosenNewCrewMemberPrefab)
                {
                    chosenNewCrewMemberPrefabIndex = (int)chosenNewCrewMemberPrefab.GetComponentInChildren<CharacterModel>().characterName;
                }
            }
            // Else if this was a sector choice mission, apply selected mod
            else if (possibleSectorChoice1 != null)
            {
                if (finalDialogueChoiceIndex == 0)
                {
                    // The sector mod is activated here, on the master only. Other clients just
                    // receive the choice index.
                    GameController.I.sectorC.ActivateSectorMod(possibleSectorChoice1);
                }
                else if (finalDialogueChoiceIndex == 1)
                {
                    GameController.I.sectorC.ActivateSectorMod(possibleSectorChoice2);
                }
                else
                {
                    Debug.LogError("Dialogue sector choice not null but no sector selected: " + finalDialogueChoiceIndex);
                }
            }

            byte finalDialogueChoiceIndexByte = (byte)finalDialogueChoiceIndex;
            // The outcome index is taken from the winning choice's selectedMissionIndex and is
            // used by ConfirmChoice to pick from that choice's outcomes.
            byte selectedMissionIndex = (byte)currentDialogueObject.dialogueChoices[finalDialogueChoiceIndexByte].selectedMissionIndex;
            ConfirmFinalDialogueSelectionFromEvent(finalDialogueChoiceIndexByte, selectedMissionIndex, chosenNewCrewMemberPrefabIndex);
            object[] data = new object[] { finalDialogueChoiceIndexByte, selectedMissionIndex, chosenNewCrewMemberPrefabIndex };
            PhotonNetwork.RaiseEvent(NetworkingController.I.confirmDialogueChoice, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
        }
    }

    void ConfirmFinalDialogueSelectionFromEvent(byte confirmedChoiceIndex, byte dialogueOutcomeIndex, int crewChoiceIndex)
    {
        // Rejects confirms that arrive with no conversation loaded or that name a choice or
        // outcome outside the current DialogueObject.
        if (currentDialogueObject == null ||
            confirmedChoiceIndex >= currentDialogueObject.dialogueChoices.Length ||
            confirmedChoiceIndex >= dialogueChoiceUIElements.Length ||
            dialogueOutcomeIndex >= System.Linq.Enumerable.Count(currentDialogueObject.dialogueChoices[confirmedChoiceIndex].outcomes))
        {
            return;
        }

        // dialogueChosen makes this idempotent: the first confirm starts ConfirmChoice, and later
        // ones only keep the flag set.
        if (dialogueChosen == false)
        {
            StartCoroutine(ConfirmChoice(confirmedChoiceIndex, dialogueOutcomeIndex, crewChoiceIndex));
        }
        dialogueChosen = true;
    }

    IEnumerator ConfirmChoice(int confirmedChoiceIndex, int dialogueOutcomeIndex, int crewChoiceIndex)
    {
        // Adopts the master's choice, so GetPlayerSpeaker and the UI work from the same choice on
        // every client.
        finalDialogueChoiceIndex = confirmedChoiceIndex;
        timerSlider.gameObject.SetActive(false);
        // Clears the ready flag, so the next conversation's ShowMessagesCo waits again for every
        // player.
        customProperties["dialogueChoicesReady"] = false;
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);

        // Find a player who made the final choice
        PlayerController playerSpeaker = GetPlayerSpeaker();

        // If chose a trade option, store that item and its rarity
        if (possibleTradeItem1 != null)
        {
            // The rarity uses the same world index as the pick in PopulateDialoguePanel: the
            // previous world for item 0 and the current world for item 1.
            if (confirmedChoiceIndex == 0)
            {
                chosenTradeItem = possibleTradeItem1;
                int worldIndex = Mathf.Clamp(WorldController.I.currentWorldIndex - 1, 0, WorldController.I.totalNumberOfWorlds);
                chosenTradeItemRarity = possibleTradeItem1.GetRarityByWorldIndex(worldIndex);
            }
            else if (confirmedChoiceIndex == 1)
            {
                chosenTradeItem = possibleTradeItem2;
                chosenTradeItemRarity = possibleTradeItem2.GetRarityByWorldIndex(WorldController.I.currentWorldIndex);
            }
        }

        // Update response panel text based on choice, crew member selection is a special case
        if (crewChoiceIndex >= 0)
        {
            string buttonText = LocalizationController.I.GetLocalizedValue(dialogueChoiceUIElements[0].hireLocalizedTextKey);
            CharacterSelectController.CharacterName characterName = (CharacterSelectController.CharacterName)crewChoiceIndex;
            string crewText = LocalizationController.I.GetLocalizedValue(characterName.ToString());
            string combinedResponse = buttonText + " " + crewText;
            playerResponsePanel.UpdateMessage("", playerSpeaker.model.characterName, combinedResponse, playerSpeaker.playerName);
        }
        else if (possibleSectorChoice1 != null && possibleSectorChoice2 != null)
        {
            // Choice 0 shows the first sector mod's name. Any higher index shows the second.
            if (confirmedChoiceIndex <= 0)
            {
                playerResponsePanel.UpdateMessage(possibleSectorChoice1.nameKey, playerSpeaker.model.characterName, "", playerSpeaker.playerName);
            }
            else
            {
                playerResponsePanel.UpdateMessage(possibleSectorChoice2.nameKey, playerSpeaker.model.characterName, "", playerSpeaker.playerName);
            }
        }
        else if (chosenTradeItem != null)
        {
            playerResponsePanel.UpdateMessage(chosenTradeItem.itemNameKey, playerSpeaker.model.characterName, "", playerSpeaker.playerName);
        }
        else
        {
            playerResponsePanel.UpdateMessage(dialogueChoiceUIElements[confirmedChoiceIndex].localizedText.key, playerSpeaker.model.characterName, "", playerSpeaker.playerName);
        }

        // Store the dialogue outcome and apply tags
        DialogueOutcome selectedMission = currentDialogueObject.dialogueChoices[confirmedChoiceIndex].outcomes[dialogueOutcomeIndex];
        if (selectedMission.tagsAppliedOnOutcome.Count > 0)
        {
            for (int i = 0; i < selectedMission.tagsAppliedOnOutcome.Count; i++)
            {
                GameController.I.dialogueC.AddTag(selectedMission.tagsAppliedOnOutcome[i]);
            }
        }

        // Play chosen sound
        AudioController.I.PlayOneShot(choiceConfirmedSound, transform, Ship.Type.none);

        // Highlight the selected choice, pause a moment and then show response text
        dialogueChoiceUIElements[confirmedChoiceIndex].ToggleHighlight(true);
        // Sequence: highlight for confirmedHighlightDuration, play the outgoing panel animation,
        // then wait the response's typing time.
        yield return new WaitForSeconds(confirmedHighlightDuration);
        outgoingMessagePanel.GetComponent<Animator>().SetBool("dialogueChosen", true);
        yield return new WaitForSeconds(dialogueChosenAnimationDuration);

        // Calculate conversation display duration for message and delay the outcome by an interval
        float playerResponseDuration = playerResponsePanel.messageText.textToType.Length * (1 / playerResponsePanel.messageText.charactersPerSecond);
        yield return new WaitForSeconds(playerResponseDuration);

        // Display an outcome message before running the player's chosen mission
        if (selectedMission.responseTextKey != "")
        {
            yield return new WaitForSeconds(delayBetweenMessages);
            if (crewChoiceIndex >= 0)
            {
                CharacterSelectController.CharacterName characterName = (CharacterSelectController.CharacterName)crewChoiceIndex;
                outcomeMessagePanel.UpdateMessage(selectedMission.responseTextKey, characterName);
            }
            else if (chosenTradeItem != null)
            {
                TradeDialogueMessagePanel tradeDialogueMessagePanel = GetComponentInChildren<TradeDialogueMessagePanel>();
                string tradeResponseKey = tradeDialogueMessagePanel.tradeCompleteKey;
                int cost = tradeDialogueMessagePanel.GetPriceForTradeItem(chosenTradeItem, chosenTradeItemRarity);
                // A trade fails when the combined balance of all players is below the price for
                // the item at its chosen rarity.
                if (GameController.I.walletC.GetTotalBalanceForAllPlayers() < cost)
                {
                    tradeResponseKey = tradeDialogueMessagePanel.tradeFailedKey;
                }
                outcomeMessagePanel.UpdateMessage(tradeResponseKey, selectedMission.speaker);
            }
            else
            {
                outcomeMessagePanel.UpdateMessage(selectedMission.responseTextKey, selectedMission.speaker);
            }

            outcomeMessagePanel.gameObject.SetActive(true);
            float outcomeDuration = outcomeMessagePanel.messageText.textToType.Length / outcomeMessagePanel.messageText.charactersPerSecond;
            yield return new WaitForSeconds(outcomeDuration);
        }
        // After any outcome message the conversation stays on screen for
        // endOfConversationTimerDuration before the mission starts.
        yield return new WaitForSeconds(endOfConversationTimerDuration);

        // Run the selected mission if one exists
        if (selectedMission.mission)
        {
            // The outcome's mission starts through the mission controller on each client, passing
            // its forceMissionBriefing flag.
            GameController.I.missionC.StartMission(selectedMission.mission, selectedMission.forceMissionBriefing);
        }
        // Activate no mission outcome if no valid mission
        else
        {
            // Add this trigger position to a list of completed triggers
            GameController.I.variables.completedMissionTriggerPositions.Add(GameController.I.variables.inProgressMissionTriggerPosition);
            SaveController.I.autosaveController.Save();
            GameController.I.variables.captainsChair.ChangeMode(CaptainsChair.Mode.navigatingMap);
            if (GameController.I.variables.introCam.gameObject.activeInHierarchy)
            {
                GameController.I.variables.introCam.GetComponent<SkipIntroController>().SkipIntro();
            }
        }
        yield return null;
    }

    PlayerController GetPlayerSpeaker()
    {
        // Select a random player who chose this choice as to who should be speaking in the next player response panel
        List<int> validPlayerIndex = new List<int>();
        // Collects the player IDs whose stored choice is the same DialogueChoice object as the
        // winning one.
        for (int i = 0; i < playerChosenDialogues.Length; i++)
        {
            if (playerChosenDialogues[i] == currentDialogueObject.dialogueChoices[finalDialogueChoiceIndex])
            {
                validPlayerIndex.Add(i);
            }
        }

        // Pick a random player that chose the final mission option as the speaker
        if (validPlayerIndex.Count > 0)
        {
            int randomValidPlayer = Random.Range(0, validPlayerIndex.Count);
            int validPlayer = validPlayerIndex[randomValidPlayer];
            // Maps the chosen ID back to a PlayerController by playerId, because the players array
            // is not indexed by ID.
            for (int i = 0; i < GameController.I.variables.players.Length; i++)
            {
                if (GameController.I.variables.players[i] != null && GameController.I.variables.players[i].playerId == validPlayer)
                {
                    return GameController.I.variables.players[i];
                }
            }
        }
        // If nobody voted for the final choice, for example when the timer ran out with no votes,
        // the first entry of the players array speaks.
        return GameController.I.variables.players[0];
    }
    #endregion

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The writing side streams its timer value, and readers overwrite their own slider with
        // it, so the countdown stays in step across clients.
        if (stream.IsWriting)
        {
            stream.SendNext(timerSlider.value);
        }
        else if (stream.IsReading)
        {
            timerSlider.value = (float)stream.ReceiveNext();
        }
    }

    #region Networking
    private void NetworkingClient_EventReceived(ExitGames.Client.Photon.EventData obj)
    {
        if (obj.Code == NetworkingController.I.populateDialoguePanel)
        {
            // Parse the event data
            object[] data = (object[])obj.CustomData;
            string dialogueObjectPath = (string)data[0];
            int crewNameIndex1 = (int)data[1];
            byte[] crew1Stats = (byte[])data[2];
            int crewNameIndex2 = (int)data[3];
            byte[] crew2Stats = (byte[])data[4];
            string sectorChoice1ModName = (string)data[5];
            string sectorChoice2ModName = (string)data[6];
            string tradeItem1 = (string)data[7];
            string tradeItem2 = (string)data[8];
            int swapFromViewId = (int)data[9];
            string swapToItem = (string)data[10];

            PopulateDialoguePanelFromEvent(dialogueObjectPath, crewNameIndex1, crew1Stats, crewNameIndex2, crew2Stats, sectorChoice1ModName, sectorChoice2ModName, tradeItem1, tradeItem2, swapFromViewId, swapToItem);
        }
        else if (obj.Code == NetworkingController.I.chooseDialogueOption)
        {
            // Parse the event data
            object[] data = (object[])obj.CustomData;
            // The vote and confirm payloads were sent as bytes by ChooseDialogueOption and
            // ConfirmFinalDialogueSelection. The crew choice index was sent as an int.
            byte playerId = (byte)data[0];
            byte choiceIndex = (byte)data[1];

            ChooseDialogueOptionFromEvent(playerId, choiceIndex);
        }
        else if (obj.Code == NetworkingController.I.confirmDialogueChoice)
        {
            // Parse the event data
            object[] data = (object[])obj.CustomData;
            byte finalDialogueChoiceIndex = (byte)data[0];
            byte selectedMissionIndex = (byte)data[1];
            int crewChoiceIndex = (int)data[2];

            ConfirmFinalDialogueSelectionFromEvent(finalDialogueChoiceIndex, selectedMissionIndex, crewChoiceIndex);
        }
    }
    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
    #endregion
}
