/*
 * Runs each encounter controller on its own in a ship scene. Each test builds only the objects
 * that encounter reads, such as dialogue panel fields, shop items, wallets, a crew ship, a slot or
 * a crate. It then starts the encounter by adding its component or calling the panel, and steps
 * the engine loop a set number of frames. Finally it checks balances, experience stats, dialogue
 * tags, crew or slot contents. The game and vars fields and the GameScene helper are inherited, so
 * GameScene or TradeScene must run before Players, Trade or DialogueScene touch them.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// Encounter jobs: the dialogue tags, the trade with its price split across wallets, swap, new crew
/// and the loot-box encounter, each run from the call that starts it on the fewest objects.
/// </summary>
public class EncounterJobsTests : ShipSceneTest
{
    /// <summary>The players, with their balances.</summary>
    PlayerController[] Players(params int[] balances)
    {
        // Fills only the first balances.Length slots of vars.players, using the same index i for
        // the player slot and its wallet, so balances[i] lands in wallet i; later slots keep
        // whatever the scene put there.
        for (int i = 0; i < balances.Length; i++)
        {
            vars.players[i] = SleepingPlayer(i);
            game.walletC.SetPlayerBalance(i, balances[i]);
        }
        // Returns the scene's own array, so a caller sees the same entries the encounters read.
        return vars.players;
    }

    /// <summary>The trade's outcome: the dialogue panel holding the chosen item, then the encounter's manager.</summary>
    void Trade(ShopItem item)
    {
        // Kept inactive, so the DialoguePanel added to it runs no Awake, OnEnable or Update; it
        // only holds the chosen trade item and rarity for the encounter to read.
        GameObject panel = new GameObject("DialoguePanel");
        panel.SetActive(false);
        vars.hud.dialoguePanel = panel.AddComponent<DialoguePanel>();
        vars.hud.dialoguePanel.chosenTradeItem = item;
        // Common matches the single rarity entry SkillItem defines, so that entry's price is the
        // one in play.
        vars.hud.dialoguePanel.chosenTradeItemRarity = Upgrade.Rarity.common;
        vars.hud.dialoguePanel.tradeMessagePanel = Child<DialogueMessagePanel>(panel, "Trade");
        vars.hud.dialoguePanel.tradeMessagePanel.gameObject.AddComponent<TradeDialogueMessagePanel>();
        // Adding the encounter to an active object runs its Awake at once; the following frame
        // lets Start and a first Update run before the test checks wallets and stats.
        new GameObject("TradeEncounter").AddComponent<TradeEncounterController>();
        EngineLoop.Frame();
    }

    /// <summary>
    /// Builds a shop item with slot type none and a single common price; availabilityByRarity is
    /// written by name through Set.
    /// </summary>
    static ShopItem SkillItem(int price)
    {
        ShopItem item = ScriptableObject.CreateInstance<ShopItem>();
        item.type = InteractableSlot.Type.none;
        Set(item, "availabilityByRarity", new[] { new ShopItemRarity { rarity = Upgrade.Rarity.common, price = price } });
        return item;
    }

    /// <summary>
    /// Gives the game a fresh ShopController child with an empty item list; each trade test fills
    /// skillItems itself.
    /// </summary>
    void TradeScene()
    {
        GameScene();
        GameObject root = game.gameObject;
        ShopController shop = Child<ShopController>(root, "Shop");
        shop.allItems = new ShopItem[0];
        game.shopC = shop;
    }

    [Fact]
    public void TradeSplitsTheDiscountedPriceAcrossTheWalletsAndGivesTheSkill()
    {
        TradeScene();
        ShopItem item = SkillItem(125);
        // Two blank items come first and only the third entry is the traded one.
        game.shopC.skillItems = new[] { ScriptableObject.CreateInstance<ShopItem>(), ScriptableObject.CreateInstance<ShopItem>(), item };
        Players(100, 100, 10);

        // 125 less the 20% discount is 100, asked evenly; the poorer player pays the 10 they have
        // and the others 45 each.
        Trade(item);

        // The fourth wallet was never set and reads 0; 45 + 45 + 10 adds up to the discounted 100.
        Assert.Equal(new[] { 55, 55, 0, 0 }, game.walletC.GetAllPlayerBalances());
        Assert.Equal(1, game.experienceC.playerExperienceStats[2].repairPoints);
    }

    [Fact]
    public void TradeTakesExactlyThePriceWhenTheShareDoesNotDivideIt()
    {
        TradeScene();
        ShopItem item = SkillItem(125);
        // All three skill entries are the traded item.
        game.shopC.skillItems = new[] { item, item, item };
        Players(100, 100, 100);

        // 100 over three players is 34, 34 and what is left: 32.
        Trade(item);

        // 300 less 100 leaves 200; only the total is checked, so the test holds whichever player
        // pays the 32.
        Assert.Equal(200, game.walletC.GetTotalBalanceForAllPlayers());
    }

    [Fact]
    public void TradeBeyondTheWalletsChargesNothing()
    {
        TradeScene();
        ShopItem item = SkillItem(125);
        game.shopC.skillItems = new[] { item, item, item };
        // Two funded players hold 80 together, short of the discounted 100.
        Players(40, 40);

        Trade(item);

        // The total stays 80 and player 0 gained no gun point: neither the charge nor the reward
        // happened.
        Assert.Equal(80, game.walletC.GetTotalBalanceForAllPlayers());
        Assert.Equal(0, game.experienceC.playerExperienceStats[0].gunPoints);
    }

    // ---- dialogue tags ----

    [Fact]
    public void TagsReplaceTheirConflictAndTheFundsTagIsReadFromTheWallets()
    {
        GameScene();
        DialogueController dialogue = game.dialogueC;
        dialogue.AddTag(DialogueController.Tag.killedPirate);
        // Adding pirateAlly after killedPirate is expected to remove killedPirate, as the ally
        // requirement below needs it absent.
        dialogue.AddTag(DialogueController.Tag.pirateAlly);
        dialogue.AddTag(DialogueController.Tag.offensiveLootbox);

        // Each requirement pairs a tag with whether it must be present (true) or absent (false).
        var ally = new List<DialogueTagRequirement> { Req(DialogueController.Tag.pirateAlly, true), Req(DialogueController.Tag.killedPirate, false) };
        Assert.True(dialogue.CheckIfHasTag(ally));
        Assert.False(dialogue.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.killedPirate, true) }));

        // The funds tag needs more than 150 across all wallets.
        var funds = new List<DialogueTagRequirement> { Req(DialogueController.Tag.hasMinimumFunds, true) };
        game.walletC.SetPlayerBalance(0, 100);
        game.walletC.SetPlayerBalance(1, 50);
        // 100 + 50 is exactly 150 and fails; 100 + 51 is 151 and passes, so the bound is strict.
        Assert.False(dialogue.CheckIfHasTag(funds));
        game.walletC.SetPlayerBalance(1, 51);
        Assert.True(dialogue.CheckIfHasTag(funds));
    }

    /// <summary>
    /// Shorthand for one tag requirement.
    /// </summary>
    static DialogueTagRequirement Req(DialogueController.Tag tag, bool required)
    {
        return new DialogueTagRequirement { tag = tag, tagRequirement = required };
    }

    // ---- the dialogue: offer, votes, majority or timer, weighted outcome, tags ----

    DialoguePanel DialogueScene()
    {
        // Builds an inactive dialogue panel with two choice panels and every message panel the
        // DialoguePanel reads by field name, then activates it once all fields are set.
        GameScene();
        new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
        // Three voters with empty wallets.
        Players(0, 0, 0);
        GameObject go = new GameObject("DialoguePanel");
        go.SetActive(false);
        DialoguePanel panel = go.AddComponent<DialoguePanel>();
        vars.hud.dialoguePanel = panel;
        DialogueChoicePanel[] choices = new DialogueChoicePanel[2];
        for (int i = 0; i < choices.Length; i++)
        {
            choices[i] = Child<DialogueChoicePanel>(go, "Choice" + i);
            choices[i].localizedText = Child<LocalizedText>(choices[i].gameObject, "Text");
            choices[i].localizedText.enabled = false;
            Wire(choices[i]);
            // Four portrait objects per choice, each parented under that choice.
            choices[i].playerPortraits = new[] { new GameObject("P0"), new GameObject("P1"), new GameObject("P2"), new GameObject("P3") };
            foreach (GameObject portrait in choices[i].playerPortraits) { portrait.transform.SetParent(choices[i].transform); }
        }
        // Set writes by field name, so each string here must match a DialoguePanel field exactly.
        Set(panel, "dialogueChoiceUIElements", choices);
        Set(panel, "introMessagePanels", new DialogueMessagePanel[0]);
        // Each name is used both as the child GameObject's name and as the panel field that stores
        // its DialogueMessagePanel.
        foreach (string field in new[] { "crewProfileMessagePanel", "sectorChoiceMessagePanel", "tradeMessagePanel", "swapMessagePanel", "playerResponsePanel", "outcomeMessagePanel" })
        {
            DialogueMessagePanel message = Child<DialogueMessagePanel>(go, field);
            foreach (string text in new[] { "messageText", "choice2DescriptionText" })
            {
                LocalizedText localized = Child<LocalizedText>(message.gameObject, text);
                // The LocalizedText is disabled so it does not run; the TextMeshProUGUI added
                // beside it is the text component on that object.
                localized.enabled = false;
                localized.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                Set(message, text, localized);
            }
            Set(panel, field, message);
        }
        Wire(panel.tradeMessagePanel.gameObject.AddComponent<TradeDialogueMessagePanel>());
        // The Norg controller sits on the panel's own object with a separate message panel.
        go.AddComponent<NorgDialogueController>().norgMessage = Child<DialogueMessagePanel>(go, "Norg");
        panel.merchantPortraitVariants = new Sprite[0];
        panel.piratePortraitVariants = new Sprite[0];
        Wire(panel);
        // Activated last, so Awake and OnEnable of every component under it run with all fields
        // already assigned.
        go.SetActive(true);
        return panel;
    }

    /// <summary>
    /// A dialogue of two choices; the second has two outcomes: revenge (needs killedPirate, adds
    /// offensiveLootbox) and ally (adds pirateAlly).
    /// </summary>
    static DialogueObject Dialogue(float allyProbability = 1f)
    {
        DialogueObject dialogue = ScriptableObject.CreateInstance<DialogueObject>();
        dialogue.name = "pirateHail";
        dialogue.introMessages = new DialogueIntroMessage[0];
        DialogueOutcome revenge = new DialogueOutcome { tagsRequired = new List<DialogueTagRequirement> { Req(DialogueController.Tag.killedPirate, true) } };
        revenge.tagsAppliedOnOutcome.Add(DialogueController.Tag.offensiveLootbox);
        // allyProbability is the ally outcome's weight; the weighted test passes 0, so ally is
        // never drawn there while revenge also fits.
        DialogueOutcome ally = new DialogueOutcome { probability = allyProbability };
        ally.tagsAppliedOnOutcome.Add(DialogueController.Tag.pirateAlly);
        dialogue.dialogueChoices = new[]
        {
            new DialogueChoice { textKey = "fight", outcomes = new[] { new DialogueOutcome() } },
            new DialogueChoice { textKey = "talk", outcomes = new[] { revenge, ally } },
        };
        return dialogue;
    }

    [Fact]
    public void TheMajorityVoteTakesTheOutcomeWhoseTagsFitAndAddsItsTags()
    {
        DialoguePanel panel = DialogueScene();
        panel.PopulateDialoguePanel(Dialogue());
        // The choices show after the opening pause and one between messages.
        EngineLoop.Frames(12, 0.25f);

        panel.ChooseDialogueOption(vars.players[0], 1);
        panel.ChooseDialogueOption(vars.players[1], 1);
        // Two votes for choice 1 against one for choice 0.
        panel.ChooseDialogueOption(vars.players[2], 0);

        // Everyone has voted, so the timer runs out in 1.5 seconds and the choice is confirmed.
        EngineLoop.Frames(8, 0.25f);
        // Eight frames of 0.25 s make 2 s, past the 1.5 s timer.
        Assert.True(Get<bool>(panel, "dialogueChosen"));
        // Index 1 is talk; without killedPirate only the ally outcome fits, so pirateAlly is
        // added.
        Assert.Equal(1, Get<int>(panel, "finalDialogueChoiceIndex"));
        Assert.True(game.dialogueC.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.pirateAlly, true) }));
    }

    [Fact]
    public void WithoutVotesTheTimerConfirmsTheFirstChoiceAfterTenSeconds()
    {
        DialoguePanel panel = DialogueScene();
        panel.PopulateDialoguePanel(Dialogue());

        // 36 frames of 0.25 s is 9 s, still under the 10 s timer.
        EngineLoop.Frames(36, 0.25f);
        Assert.False(Get<bool>(panel, "dialogueChosen"));
        // Six more frames reach 10.5 s.
        EngineLoop.Frames(6, 0.25f);
        Assert.True(Get<bool>(panel, "dialogueChosen"));
        // With no votes the default index 0, fight, is confirmed, and its outcome adds no
        // pirateAlly.
        Assert.Equal(0, Get<int>(panel, "finalDialogueChoiceIndex"));
        Assert.False(game.dialogueC.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.pirateAlly, true) }));
    }

    [Fact]
    public void ALoneVoteIsAMajorityOfTheVotesCastWhenTheTimerRunsOut()
    {
        DialoguePanel panel = DialogueScene();
        panel.PopulateDialoguePanel(Dialogue());
        EngineLoop.Frames(12, 0.25f);

        // One of three players votes; the others stay silent, so the timer keeps its 10 seconds.
        panel.ChooseDialogueOption(vars.players[2], 1);
        // 12 + 24 makes 36 frames since populating, the same 9 s at which the no-vote test is
        // still open.
        EngineLoop.Frames(24, 0.25f);
        Assert.False(Get<bool>(panel, "dialogueChosen"));
        EngineLoop.Frames(6, 0.25f);
        // Six more frames reach 10.5 s; the single vote cast, for choice 1, wins.
        Assert.Equal(1, Get<int>(panel, "finalDialogueChoiceIndex"));
        Assert.True(game.dialogueC.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.pirateAlly, true) }));
    }

    [Fact]
    public void TheOutcomeIsDrawnByWeightAmongThoseWhoseTagsFit()
    {
        DialoguePanel panel = DialogueScene();
        // Set before populating, so revenge's killedPirate requirement holds.
        game.dialogueC.AddTag(DialogueController.Tag.killedPirate);
        panel.PopulateDialoguePanel(Dialogue(0f));
        EngineLoop.Frames(12, 0.25f);

        // Both outcomes fit the tags now; the ally outcome weighs nothing.
        foreach (PlayerController player in vars.players) { if (player) { panel.ChooseDialogueOption(player, 1); } }
        EngineLoop.Frames(8, 0.25f);
        // offensiveLootbox present and pirateAlly absent means revenge was drawn, as ally weighs
        // nothing.
        Assert.True(game.dialogueC.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.offensiveLootbox, true), Req(DialogueController.Tag.pirateAlly, false) }));
    }

    // ---- new crew ----

    [Fact]
    public void TheNewCrewEncounterSpawnsTheChosenMemberWithItsStats()
    {
        ShipCrewController crew = CrewShip();
        // Two players for the crew panels.
        Players(0, 0);

        // The prefab the dialogue chose, and the stats the master rolled for it.
        GameObject prefab = CrewBotPrefab(CharacterSelectController.CharacterName.kay, 4, 1);
        GameObject panel = new GameObject("DialoguePanel");
        panel.SetActive(false);
        vars.hud.dialoguePanel = panel.AddComponent<DialoguePanel>();
        vars.hud.dialoguePanel.chosenNewCrewMemberPrefab = prefab;
        // Three stat bytes, expected back unchanged from the spawned bot's BotExperience.
        vars.hud.dialoguePanel.chosenNewCrewMemberStats = new byte[] { 2, 1, 0 };
        // One frame passes before the check below, which expects the ship with no crew yet to
        // count as having an empty slot.
        EngineLoop.Frame();
        Assert.True(game.dialogueC.CheckIfHasTag(new List<DialogueTagRequirement> { Req(DialogueController.Tag.hasEmptyCrewSlot, true) }));

        new GameObject("NewCrewEncounter").AddComponent<NewCrewEncounter>();
        // Two frames for the encounter to start and spawn the bot.
        EngineLoop.Frames(2);

        // Exactly one crew member, and it is made the active one.
        Bot bot = Assert.Single(crew.crewMembers);
        Assert.Same(bot, crew.currentlyActiveCrewMember);
        Assert.Equal(new byte[] { 2, 1, 0 }, bot.GetComponent<BotExperience>().GetStats());
        Assert.Equal(CharacterSelectController.CharacterName.kay, vars.hud.crewPanels[0].currentCharacterName);
        Assert.Equal(1, vars.activeFriendlyBotCount);
        // The panel's chosen prefab is cleared once the member is spawned.
        Assert.Null(vars.hud.dialoguePanel.chosenNewCrewMemberPrefab);

        // A crew level-up goes where there is headroom: only gun has any.
        crew.LevelUpAllCrew();
        // Only the first stat rises, from 2 to 3; the other two stay as they were.
        Assert.Equal(new byte[] { 3, 1, 0 }, bot.GetComponent<BotExperience>().GetStats());
    }

    // ---- swap ----

    [Fact]
    public void TheSwapEncounterReplacesTheOfferedStationWithTheNewItem()
    {
        GameScene();
        new GameObject("WorldController").AddComponent<WorldController>();
        game.shopC = Child<ShopController>(game.gameObject, "Shop");
        Ship ship = PlayerShip();
        GameObject slotGo = new GameObject("Slot");
        slotGo.transform.SetParent(ship.transform);
        // The slot gets its own PhotonView with a set ViewID.
        slotGo.AddComponent<PhotonView>().ViewID = 20;
        InteractableSlot slot = slotGo.AddComponent<InteractableSlot>();
        Wire(slot);
        // The incinerator is placed under the slot; the assertion below expects the slot to pick
        // it up after a frame.
        Interactable old = Station<Incinerator>(0f, slotGo.transform);
        ship.gameObject.SetActive(true);

        // The item offered in exchange: a gun station prefab in the network pool.
        Gun prefab = Station<Gun>(0f);
        // Inactive and named Gun, so the pool entry under the key Gun is this prefab.
        prefab.gameObject.SetActive(false);
        prefab.name = "Gun";
        // An empty array leaves the upgrade's rarity indicators with nothing to light.
        Set(prefab.interactableUpgrade, "interactableRarityIndicators", new MeshRenderer[0]);
        ((Photon.Pun.DefaultPool)PhotonNetwork.PrefabPool).ResourceCache["Gun"] = prefab.gameObject;
        ShopItem item = SkillItem(200);
        // A gun-type item whose prefab is the pooled gun station.
        item.type = InteractableSlot.Type.gun;
        item.interactablePrefab = prefab.gameObject;
        EngineLoop.Frame();
        Assert.Same(old, slot.interactableInSlot);

        GameObject panel = new GameObject("DialoguePanel");
        panel.SetActive(false);
        vars.hud.dialoguePanel = panel.AddComponent<DialoguePanel>();
        // The swap pair: the station to remove and the item to put in its place.
        vars.hud.dialoguePanel.possibleSwapFromInteractable = old;
        vars.hud.dialoguePanel.possibleSwapToItem = item;
        new GameObject("SwapEncounter").AddComponent<SwapEncounterController>();
        // Sixty frames give the swap time to remove the old station and spawn the new one.
        EngineLoop.Frames(60);

        Assert.True(slot.interactableInSlot is Gun);
        // The new gun is also registered in the ship's interactables.
        Assert.Contains(slot.interactableInSlot, ship.interactables);
        // Unity's overloaded == reports a destroyed object as null, so this passes once the
        // incinerator is destroyed.
        Assert.True(old == null);
    }

    // ---- the loot-box encounter ----

    [Fact]
    public void TheLootBoxEncounterFillsACrateWithAnItemOfTheTaggedCategory()
    {
        GameScene();
        new GameObject("WorldController").AddComponent<WorldController>();
        game.shopC = Child<ShopController>(game.gameObject, "Shop");
        // Two items at price 100; the gun keeps its default category, while the shield is set to
        // defensive below.
        ShopItem gun = SkillItem(100), shield = SkillItem(100);
        gun.name = "OffenceGun";
        gun.type = InteractableSlot.Type.gun;
        shield.name = "DefenceShield";
        shield.category = ShopItem.Category.defensive;
        gun.interactablePrefab = new GameObject("Gun");
        shield.interactablePrefab = new GameObject("Shield");
        game.shopC.allItems = new[] { gun, shield };
        // Both items count as in stock.
        game.shopC.allItemsInStock.AddRange(game.shopC.allItems);
        Ship ship = PlayerShip();
        Station<Incinerator>(0f, ship.transform);
        // The crate prefab is kept inactive and pooled under its own name, LootBox, for network
        // instantiation.
        GameObject crate = new GameObject("LootBox");
        crate.SetActive(false);
        crate.AddComponent<PhotonView>();
        crate.AddComponent<LootBox>();
        crate.AddComponent<LootBoxInstantiation>();
        ((Photon.Pun.DefaultPool)PhotonNetwork.PrefabPool).ResourceCache[crate.name] = crate;
        // The ship's LootBoxController spawns this crate prefab.
        Set(ship.gameObject.AddComponent<LootBoxController>(), "lootBoxPrefab", crate);
        ship.gameObject.SetActive(true);
        EngineLoop.Frame();

        // A defensive outcome's tag makes the crate defensive.
        game.dialogueC.AddTag(DialogueController.Tag.defensiveLootbox);
        GameObject encounter = new GameObject("LootEncounter");
        // Kept inactive while its reward table is written, so the controller's Awake and OnEnable
        // see it when activated.
        encounter.SetActive(false);
        // One reward entry, read for world index 0.
        Set(encounter.AddComponent<LooboxEncounterController>(), "shopItemRewardsByWorldIndex", new[] { 1 });
        encounter.SetActive(true);
        EngineLoop.Frame();

        // The spawned crate is looked up under the ship's packages parent.
        LootBox box = ship.packagesParent.GetComponentInChildren<LootBox>();
        // Only the shield, the defensive item, is chosen; the gun is left out by the
        // defensiveLootbox tag.
        Assert.Equal(new[] { shield }, box.shopItemsToSpawn);
    }

    [Fact]
    public void TheTradeOfferShowsItemsFromTheStockAndTheVoteChoosesOne()
    {
        DialoguePanel panel = DialogueScene();
        new GameObject("WorldController").AddComponent<WorldController>();
        game.shopC = Child<ShopController>(game.gameObject, "Shop");
        // The upgrade controller is added for the trade offer's rarity handling.
        game.upgradeC = Child<UpgradeController>(game.gameObject, "Upgrades");
        ShopItem item = SkillItem(125);
        item.name = "TradeGun";
        item.type = InteractableSlot.Type.gun;
        item.interactablePrefab = new GameObject("Gun");
        game.shopC.allItems = new[] { item };
        game.shopC.allItemsInStock.Add(item);
        game.missionC.tradeMission = ScriptableObject.CreateInstance<Mission>();
        // The current mission is the trade mission, so the panel offers trade items.
        game.missionC.currentMission = game.missionC.tradeMission;

        panel.PopulateDialoguePanel(Dialogue());
        // The offer is filled during PopulateDialoguePanel itself, before any frame runs.
        Assert.Same(item, panel.possibleTradeItem1);
        EngineLoop.Frames(12, 0.25f);
        // Every present player votes for choice 0, the offered item.
        foreach (PlayerController player in vars.players) { if (player) { panel.ChooseDialogueOption(player, 0); } }
        EngineLoop.Frames(8, 0.25f);

        Assert.Same(item, panel.chosenTradeItem);
        // Common, the only rarity the item defines.
        Assert.Equal(Upgrade.Rarity.common, panel.chosenTradeItemRarity);
    }
}
