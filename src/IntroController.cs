/*
 * Runs a networked, multi-stage ship tutorial as a state machine keyed on the Stage enum. Start
 * hides player names, locks the ship's interactables, collects the guns and spawns scripted bots.
 * LateUpdate then polls game state for the current stage each frame and asks ChangeStage to
 * advance or step back. ChangeStage acts only on the master client and broadcasts
 * ChangeStageSynced, which runs the new stage's setup (unlocks, waypoint target, button prompt,
 * tip) on every client before it records currentStage. Public methods and event listeners (ship
 * death, map opening) are the other entry points, and OnDisable restores the camera and HUD state
 * the intro changed.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class IntroController : MonoBehaviour
{
    #region Unity Methods

    private void Start()
    {
        // The current name setting is saved before names are hidden, so EnablePlayerControls can
        // restore the player's own choice later.
        showPlayerNames = SettingsController.I.showPlayerNames;
        SettingsController.I.TogglePlayerNames(false, true);

        GameController.I.variables.introCam.gameObject.SetActive(false);
        // If the ship dies mid-intro, PlayerShipDeathCoroutine repairs it and restarts the
        // tutorial from the enemyAppears stage.
        GameController.I.variables.playerShip.health.shipStartDeath.AddListener(PlayerShipDeath);

        // Opening the map ends the tutorial. ChangeStage still ignores this on non-master clients,
        // so only the master's event moves the stage.
        GameController.I.missionC.openMap.AddListener(ChangeToCompleteStage);

        AnalyticsController.I.TutorialStart();

        // The Animator is cached because SkipDialogueSynced must disable and re-enable it around a
        // timeline jump.
        anim = GetComponent<Animator>();
        // Hovering stays off until EnablePlayerControls turns it back on.
        GameController.I.variables.playerShip.GetComponent<Hover>().ToggleHovering(false);

        // Prevent nearby bots from finishing their tasks around the ship
        foreach (Bot bot in GameController.I.variables.playerShip.botController.bots)
        {
            // Only bots active in the hierarchy are frozen. EnablePlayerControls clears the same
            // flag when control is handed to players.
            if (bot.gameObject.activeInHierarchy)
            {
                bot.GetComponent<BotFriendlyModule>().shouldStayStill = true;
            }
        }

        // Grab the starting 2 guns and lock them
        ToggleAllInteractablesAreLocked(true);
        // The interactable list is read after ToggleAllInteractablesAreLocked, which fills it from
        // the ship's children when it is empty. introGuns keeps the list's order, and later code
        // indexes introGuns[0] and introGuns[1], so at least two guns must be found.
        for (int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
        {
            Gun currentGun = GameController.I.variables.playerShip.interactables[i] as Gun;
            if (currentGun != null)
            {
                introGuns.Add(currentGun);
            }
        }

        // Unlock the captain's chair
        GameController.I.variables.captainsChair.isLockedForPlayers = false;

        // Instantiate some bots
        SpawnBots();
    }

    /// <summary>
    /// Every client evaluates these checks, but ChangeStage returns early on non-masters, so only
    /// the master's view of the game causes transitions. Stages with no case here (none, openMap,
    /// complete) wait for an outside call instead of polling.
    /// </summary>
    private void LateUpdate()
    {
        switch (currentStage)
        {
            case Stage.getToolbox:
                // Picking up a toolbox from the dispenser is what moves the tutorial on.
                if (CheckIfAnyPlayerCarrying(Package.Type.toolbox))
                {
                    ChangeStage(Stage.repairBreach);
                }
                break;
            case Stage.repairBreach:
                // Dropping the toolbox sends the players back to fetch one, and picking it up
                // again returns them here.
                if (!CheckIfAnyPlayerCarrying(Package.Type.toolbox))
                {
                    ChangeStage(Stage.getToolbox);
                }
                // The tip is chosen again each frame: repairable damage while any remains,
                // otherwise the permanent-damage tip.
                if (GameController.I.variables.introHullBreach.interactableHealth.currentRepairableHullDamage > 0)
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
                }
                else
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.permanentDamage);
                }
                // The breach counts as repaired only once its health reaches the upgrade's
                // maxHealth, not just when its repairable damage is gone.
                if (GameController.I.variables.introHullBreach.interactableHealth.currentHealth >= GameController.I.variables.introHullBreach.interactableUpgrade.maxHealth)
                {
                    ChangeStage(Stage.sprint);
                }
                break;
            case Stage.sprint:
                // The first player uses the main prompt. The prompt is moved onto the player every
                // frame, and clearing it after a sprint makes this condition fail on later frames,
                // so each press is reported once.
                if (GameController.I.variables.players[0] != null && buttonPrompts.currentActivePrompt == IntroButtonPrompts.Prompt.sprint)
                {
                    buttonPrompts.transform.position = GameController.I.variables.players[0].transform.position;
                    if (GameController.I.variables.players[0].input.sprintButtonDown)
                    {
                        buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.none, null, Package.Type.none);
                        PlayerHasSprinted(GameController.I.variables.players[0]);
                    }
                }
                // Prompt slot i serves players[i + 1]. For example, player2to4SprintPrompts[0]
                // tracks players[1], and the Length check stops an index past the players array.
                for (int i = 0; i < player2to4SprintPrompts.Length; i++)
                {
                    if ((player2to4SprintPrompts[i].currentActivePrompt == IntroButtonPrompts.Prompt.sprint) && (GameController.I.variables.players.Length > i + 1) && (GameController.I.variables.players[i + 1] != null))
                    {
                        player2to4SprintPrompts[i].transform.position = GameController.I.variables.players[i + 1].transform.position;
                        if (GameController.I.variables.players[i + 1].input.sprintButtonDown)
                        {
                            player2to4SprintPrompts[i].SetButtonPrompt(IntroButtonPrompts.Prompt.none, null, Package.Type.none);
                            PlayerHasSprinted(GameController.I.variables.players[i + 1]);
                        }
                    }
                }
                // Only the master compares the count of sprint RPCs with the active player count.
                // With 2 active players, two PlayerHasSprintedSynced calls raise the counter to 2,
                // and 2 >= 2 moves on.
                if (PhotonNetwork.IsMasterClient && playersWhoHaveSprinted >= GameController.I.variables.activePlayerCount)
                {
                    ChangeStage(Stage.enemyAppears);
                }
                break;
            case Stage.enemyAppears:
                // The stage waits until the enemy has damaged the first ammo dispenser, meaning
                // its health has fallen below maxHealth.
                if (GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth.currentHealth < GameController.I.variables.playerShip.ammoDispensers[0].interactableUpgrade.maxHealth)
                {
                    ChangeStage(Stage.getToolbox2);
                }
                break;
            case Stage.getToolbox2:
                if (CheckIfAnyPlayerCarrying(Package.Type.toolbox))
                {
                    ChangeStage(Stage.repairAmmo);
                }
                if (GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth.currentRepairableHullDamage > 0)
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
                }
                else if (GameController.I.variables.playerShip.health.currentHullHealth > 0)
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.permanentDamage);
                }
                break;
            case Stage.repairAmmo:
                // As in repairBreach, losing the toolbox steps back to getToolbox2, and picking
                // one up moves forward again.
                if (!CheckIfAnyPlayerCarrying(Package.Type.toolbox))
                {
                    ChangeStage(Stage.getToolbox2);
                }
                if (GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth.currentRepairableHullDamage > 0)
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
                }
                else if (GameController.I.variables.playerShip.health.currentHullHealth > 0)
                {
                    tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.permanentDamage);
                }
                // The dispenser must be back at full maxHealth before ammo can be fetched from it.
                if (GameController.I.variables.playerShip.ammoDispensers[0].interactableHealth.currentHealth >= GameController.I.variables.playerShip.ammoDispensers[0].interactableUpgrade.maxHealth)
                {
                    ChangeStage(Stage.getAmmo);
                }
                break;
            case Stage.getAmmo:
                // The checks run in priority order. Carrying ammo always advances. Otherwise, a
                // manned gun with no bullets gets a "back" prompt with no waypoint, so the player
                // leaves it. Otherwise, the waypoint and prompt point at the dispenser.
                if (CheckIfAnyPlayerCarrying(Package.Type.ammo))
                {
                    ChangeStage(Stage.reloadGun);
                }
                else if (CheckIfGunsAreInUse() && !CheckIfGunsHaveAmmo())
                {
                    currentWaypointTarget = null;
                    // Gun 1 is checked first, so if both guns are manned the prompt goes to gun 1.
                    if (introGuns[1].state == Interactable.State.inUse)
                    {
                        buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.back, introGuns[1].transform, Package.Type.none);
                    }
                    else
                    {
                        buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.back, introGuns[0].transform, Package.Type.none);
                    }
                }
                else
                {
                    currentWaypointTarget = GameController.I.variables.playerShip.ammoDispensers[0].transform;
                    buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, GameController.I.variables.playerShip.ammoDispensers[0].transform, Package.Type.none);
                }
                break;
            case Stage.reloadGun:
                // The prompt is retargeted every frame to whichever gun is nearer the first ammo
                // package, so it follows the package as it is carried.
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, GetNearestGunToAmmoPackage().transform, Package.Type.ammo);
                // One loaded gun is enough to move on, because CheckIfGunsHaveAmmo returns true if
                // any gun has bullets.
                if (CheckIfGunsHaveAmmo())
                {
                    ChangeStage(Stage.fireGun);
                }
                else if (!CheckIfAnyPlayerCarrying(Package.Type.ammo))
                {
                    ChangeStage(Stage.getAmmo);
                }
                break;
            case Stage.fireGun:
                // Firing until every gun is empty sends the players back to reload. From there,
                // reloadGun falls back to getAmmo if nobody is carrying ammo.
                if (!CheckIfGunsHaveAmmo())
                {
                    ChangeStage(Stage.reloadGun);
                }
                break;
            case Stage.repairCracks:
                // The cracks stage ends only when hull health is back at maxHullHealth.
                if (GameController.I.variables.playerShip.health.currentHullHealth >= GameController.I.variables.playerShip.health.maxHullHealth)
                {
                    ChangeStage(Stage.openMap);
                }
                break;
        }

        // The waypoint marker follows its target's position every frame. A null or destroyed
        // target hides the marker.
        if (currentWaypointTarget)
        {
            introWaypoint.position = currentWaypointTarget.position;
            introWaypoint.gameObject.SetActive(true);
        }
        else
        {
            introWaypoint.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Intro Sequence
    /// <summary>
    /// This is the only way a stage change is requested. Non-master calls and requests for the
    /// current stage are ignored. With RpcTarget.All, PUN runs the RPC on the sending client at
    /// once, so the master's currentStage is updated before its next frame and repeated requests
    /// are dropped.
    /// </summary>
    private void ChangeStage(Stage toStage)
    {
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        if (currentStage == toStage)
            return;

        // The stage is sent as a byte. All 13 Stage values fit in it.
        photonView.RPC("ChangeStageSynced", RpcTarget.All, (byte)toStage);
    }

    [PunRPC]
    private void ChangeStageSynced(byte toStageByte)
    {
        // The per-stage setup runs on every client. The only Photon calls in this setup are
        // InstantiateEnemyShip and, indirectly, other guarded methods, so state like prompts, tips
        // and locks is applied locally everywhere.
        Stage toStage = (Stage)toStageByte;
        switch (toStage)
        {
            case Stage.none:
                currentWaypointTarget = null;
                break;
            case Stage.getToolbox:
                // Entering getToolbox ends the cutscene presentation: the letterbox is hidden,
                // tutorial music starts and player input is enabled.
                GetComponentInChildren<IntroLetterboxCanvas>().HideLetterbox();
                AudioController.I.PlayTutorialMusic();
                TogglePlayerInput(true);
                GameController.I.variables.toolboxDispenser.isLockedForPlayers = false;
                currentWaypointTarget = GameController.I.variables.toolboxDispenser.highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, GameController.I.variables.toolboxDispenser.transform, Package.Type.none);
                break;
            case Stage.repairBreach:
                // The hull breach stays locked until players are told to repair it.
                GameController.I.variables.introHullBreach.isLockedForPlayers = false;
                currentWaypointTarget = GameController.I.variables.introHullBreach.highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.hold, GameController.I.variables.introHullBreach.transform, Package.Type.toolbox);
                break;
            case Stage.sprint:
                currentWaypointTarget = null;
                // Each connected player gets a sprint prompt: players[0] on the main prompt, and
                // players 1 to 3 on their own slots.
                if (GameController.I.variables.players[0] != null)
                {
                    buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.sprint, GameController.I.variables.players[0].transform, Package.Type.none);
                }
                for (int i = 0; i < player2to4SprintPrompts.Length; i++)
                {
                    if (GameController.I.variables.players.Length > i + 1 && GameController.I.variables.players[i + 1] != null)
                    {
                        player2to4SprintPrompts[i].SetButtonPrompt(IntroButtonPrompts.Prompt.sprint, GameController.I.variables.players[i + 1].transform, Package.Type.none);
                    }
                }
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.sprinting);
                break;
            case Stage.enemyAppears:
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.none, null, Package.Type.none);
                // Here i is a player index from 1 up, so prompt slot i - 1 belongs to players[i].
                // Slots are hidden only for players that exist and fall within the active player
                // count.
                for (int i = 1; i <= player2to4SprintPrompts.Length; i++)
                {
                    if (GameController.I.variables.players.Length > i && GameController.I.variables.activePlayerCount > i && GameController.I.variables.players[i] != null)
                    {
                        player2to4SprintPrompts[i - 1].gameObject.SetActive(false);
                    }
                }
                currentWaypointTarget = null;
                tipsPanel.ToggleTipPanel(false, IntroTipsPanel.Tip.none);

                // The dispenser and guns are locked so players cannot use them before the enemy
                // damages the dispenser and it is repaired.
                GameController.I.variables.playerShip.ammoDispensers[0].isLockedForPlayers = true;
                for (int i = 0; i < introGuns.Count; i++)
                {
                    introGuns[i].isLockedForPlayers = true;
                }

                // This runs on every client, but InstantiateEnemyShip returns early except on the
                // master, so only one enemy ship is spawned.
                InstantiateEnemyShip();
                break;
            case Stage.getToolbox2:
                currentWaypointTarget = GameController.I.variables.toolboxDispenser.highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, GameController.I.variables.toolboxDispenser.transform, Package.Type.none);
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
                break;
            case Stage.repairAmmo:
                // The dispenser is unlocked only now, so it can be repaired but not used before
                // this stage.
                GameController.I.variables.playerShip.ammoDispensers[0].isLockedForPlayers = false;
                currentWaypointTarget = GameController.I.variables.playerShip.ammoDispensers[0].highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.hold, GameController.I.variables.playerShip.ammoDispensers[0].transform, Package.Type.toolbox);
                break;
            case Stage.getAmmo:
                currentWaypointTarget = GameController.I.variables.playerShip.ammoDispensers[0].highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, GameController.I.variables.playerShip.ammoDispensers[0].transform, Package.Type.none);
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.reloading);
                break;
            case Stage.reloadGun:
                currentWaypointTarget = introGuns[0].highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.press, introGuns[0].transform, Package.Type.ammo);
                // The guns locked in enemyAppears become usable once players have ammo to load.
                for (int i = 0; i < introGuns.Count; i++)
                {
                    introGuns[i].isLockedForPlayers = false;
                }
                break;
            case Stage.fireGun:
                currentWaypointTarget = introGuns[0].highlightPosition;
                // The hold prompt goes to gun 1 if someone is on it, otherwise to gun 0. The
                // waypoint always stays on gun 0.
                if (introGuns[1].state == Interactable.State.inUse)
                {
                    buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.hold, introGuns[1].transform, Package.Type.none);
                }
                else
                {
                    buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.hold, introGuns[0].transform, Package.Type.none);
                }
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.shooting);
                break;
            case Stage.repairCracks:
                // The damage indicators become repairable from this point, and the waypoint sends
                // players to the toolbox dispenser.
                GameController.I.variables.playerShip.health.damageController.ToggleIndicatorRepairability(true);
                currentWaypointTarget = GameController.I.variables.toolboxDispenser.highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.none, null, Package.Type.none);
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.cracks);
                break;
            case Stage.openMap:
                currentWaypointTarget = GameController.I.variables.captainsChair.highlightPosition;
                buttonPrompts.SetButtonPrompt(IntroButtonPrompts.Prompt.hold, GameController.I.variables.captainsChair.transform, Package.Type.none);
                tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.navigation);
                // The mission is flagged complete, and every interactable is unlocked so the
                // captain's chair and the rest of the ship can be used.
                GameController.I.missionC.missionComplete = true;
                ToggleAllInteractablesAreLocked(false);
                break;
            case Stage.complete:
                tipsPanel.ToggleTipPanel(false, IntroTipsPanel.Tip.none);

                Ship playerShip = GameController.I.variables.playerShip;
                // The tutorial ends with the ship fully restored: interactables repaired, grey
                // damage cleared and hull health refilled to maxHullHealth.
                playerShip.health.RepairAllInteractables(true, true, true);
                playerShip.health.currentGreyDamage = 0f;
                playerShip.health.RepairDamage(GameController.I.variables.playerShip.health.maxHullHealth, true, true);
                // Turn off the repair arrow tooltips that were left on
                for (int i = 0; i < playerShip.interactables.Count; i++)
                {
                    if (playerShip.interactables[i].arrowTooltip != null)
                    {
                        playerShip.interactables[i].arrowTooltip.ToggleTooltip(false);
                    }
                }

                ToggleAllInteractablesAreLocked(false);
                break;
            default:
                    // An unknown byte is logged, but currentStage is still set to it below.
                    Debug.LogError("Intro stage not recognized");
                break;
        }

        // currentStage is set last, after the stage's setup. ChangeStage's duplicate check and
        // LateUpdate's polling both rely on this value.
        currentStage = toStage;
    }

    /// <summary>
    /// The player is identified to other clients by PhotonView ID. A null player sends -1, which
    /// every receiver ignores.
    /// </summary>
    private void PlayerHasSprinted(PlayerController player)
    {
        int playerPV = -1;
        if (player != null)
        {
            playerPV = player.photonView.ViewID;
        }
        photonView.RPC("PlayerHasSprintedSynced", RpcTarget.All, playerPV);
    }

    [PunRPC]
    private void PlayerHasSprintedSynced(int playerPV)
    {
        if (playerPV < 0)
            return;

        // The ID is resolved on each client to that client's copy of the player.
        PlayerController player = PhotonView.Find(playerPV).GetComponent<PlayerController>();
        if (player == null)
            return;

        // Only players with playerId 1 to 3 have a slot to clear. Player 0's main prompt is
        // cleared locally in LateUpdate.
        for (int i = 0; i < player2to4SprintPrompts.Length; i++)
        {
            if (player.playerId == i + 1)
            {
                player2to4SprintPrompts[i].SetButtonPrompt(IntroButtonPrompts.Prompt.none, null, Package.Type.none);
            }
        }
        // The counter rises on every client, but only the master reads it, in the sprint stage.
        playersWhoHaveSprinted++;
    }

    /// <summary>
    /// This is a public entry to the cracks stage. As with every stage change, it does nothing
    /// unless run on the master.
    /// </summary>
    public void ChangeToCracksStage()
    {
        ChangeStage(Stage.repairCracks);
    }

    /// <summary>
    /// This runs as the openMap listener added in Start.
    /// </summary>
    private void ChangeToCompleteStage()
    {
        ChangeStage(Stage.complete);
    }

    /// <summary>
    /// It returns true as soon as any intro gun is manned, and false for an empty list.
    /// </summary>
    private bool CheckIfGunsAreInUse()
    {
        foreach (var gun in introGuns)
        {
            if (gun.state == Interactable.State.inUse)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// It returns true if any gun holds at least one bullet, so one loaded gun counts as armed.
    /// </summary>
    private bool CheckIfGunsHaveAmmo()
    {
        foreach (var gun in introGuns)
        {
            if (gun.manualReload.currentBulletCount > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the first ammo package under packagesParent is used. With no package, or a tie, gun 0
    /// is returned. For example, distances of 3 and 5 pick gun 0, while 6 and 2 pick gun 1.
    /// </summary>
    private Gun GetNearestGunToAmmoPackage()
    {
        Package ammoPackage = null;
        var packages = GameController.I.variables.playerShip.packagesParent.GetComponentsInChildren<Package>();
        if (packages != null && packages.Length > 0)
        {
            for (int i = 0; i < packages.Length; i++)
            {
                if (packages[i].packageType == Package.Type.ammo)
                {
                    ammoPackage = packages[i];
                    break;
                }
            }
        }

        int gunIndexToReturn = 0;
        if (ammoPackage)
        {
            var distToFirstGun = Vector3.Distance(ammoPackage.transform.position, introGuns[0].transform.position);
            var distToSecondGun = Vector3.Distance(ammoPackage.transform.position, introGuns[1].transform.position);
            if (distToSecondGun < distToFirstGun)
            {
                gunIndexToReturn = 1;
            }
        }
        return introGuns[gunIndexToReturn];
    }

    /// <summary>
    /// Despite the local variable's name, this checks any package type. Inactive or missing players
    /// are skipped, and it stops at the first match.
    /// </summary>
    private bool CheckIfAnyPlayerCarrying(Package.Type packageTypeToCheck)
    {
        bool playerIsCarryingToolbox = false;
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            PlayerController player = GameController.I.variables.players[i];
            if (player && player.gameObject.activeInHierarchy && player.packageBeingCarried && player.packageBeingCarried.packageType == packageTypeToCheck)
            {
                playerIsCarryingToolbox = true;
                break;
            }
        }
        return playerIsCarryingToolbox;
    }

    /// <summary>
    /// Null slots in the players array are skipped.
    /// </summary>
    private void TogglePlayerInput(bool on)
    {
        foreach (var player in GameController.I.variables.players)
        {
            if (player != null)
            {
                player.input.inputEnabled = on;
            }
        }
    }

    private void ToggleAllInteractablesAreLocked(bool locked)
    {
        // Builds the interactable list from the ship's children when it is empty. This matters
        // because Start reads that list to find the guns right after this is first called.
        if (GameController.I.variables.playerShip.interactables.Count <= 0)
        {
            GameController.I.variables.playerShip.interactables = new List<Interactable>(GameController.I.variables.playerShip.GetComponentsInChildren<Interactable>());
        }
        // The same lock flag is written to every interactable, so this also overrides unlocks made
        // earlier by stage setup.
        foreach (var interactable in GameController.I.variables.playerShip.interactables)
        {
            interactable.isLockedForPlayers = locked;
        }
    }

    /// <summary>
    /// Only the master spawns the bots, as room objects. Each bot gets the player ship's view ID
    /// and 0f as instantiation data.
    /// </summary>
    private void SpawnBots()
    {
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        GameObject botParent = GameController.I.variables.playerShip.botController.botParent.gameObject;
        for (int i = 0; i < botPositions.Length; i++)
        {
            GameObject botGO = null;
            object[] instantiationData = new object[] { GameController.I.variables.playerShip.photonView.ViewID, 0f};
            // The bot at position index 3 uses the captain prefab, and every other position uses
            // the regular bot prefab.
            if (i == 3)
            {
                botGO = PhotonNetwork.InstantiateRoomObject(captainPrefab.name, botPositions[i].position, botPositions[i].rotation, 0, instantiationData);
            }
            else
            {
                botGO = PhotonNetwork.InstantiateRoomObject(botPrefab.name, botPositions[i].position, botPositions[i].rotation, 0, instantiationData);
            }

            Bot bot = botGO.GetComponent<Bot>();
            introBots.Add(botGO);
            // The bot at the last position is set to play its repairing animation on every client.
            if (i == botPositions.Length - 1)
            {
                photonView.RPC("SetBeansToRepair", RpcTarget.All, bot.photonView.ViewID); // This must be an RPC otherwise master client sees the other player bots task getting nullified whenever it gets passed a trigger...
            }
        }
    }

    [PunRPC]
    private void SetBeansToRepair(int photonID)
    {
        // IDs of zero or below are skipped before PhotonView.Find is called.
        GameObject beanGO = null;
        if (photonID > 0)
            beanGO = PhotonView.Find(photonID).gameObject;

        if (beanGO != null)
        {
            Bot bean = beanGO.GetComponent<Bot>();
            if (bean)
            {
                // Only the animator flag is set here. The bot's own task state is not changed.
                bean.model.anim.SetBool("isRepairing", true);
            }
        }
    }

    public void BreachHull()
    {
        // The HUD is shown, and the breach's health panel is aimed at the intro camera while the
        // cutscene camera is active.
        GameController.I.variables.hud.gameObject.SetActive(true);

        InteractableHealth isc = GameController.I.variables.introHullBreach.interactableHealth;
        isc.healthPanel.cam = introCamera;
        // Only the owner of the breach applies damage, and only while it is at full health.
        // Repeated calls therefore cannot stack damage beyond the single 10-point hit.
        if (isc.interactable.photonView.IsMine && isc.currentHealth >= isc.interactable.interactableUpgrade.maxHealth)
        {
            isc.TakeDamage(10, false, true);
        }
    }

    public void RemoveBots()
    {
        // Only the master destroys bots, iterating backwards and then clearing the list so a
        // second call does nothing.
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        if (introBots.Count > 0)
        {
            for (int i = introBots.Count - 1; i >= 0; i--)
            {
                PhotonNetwork.Destroy(introBots[i]);
            }
            introBots.Clear();
        }
    }

    public void EnablePlayerControls()
    {
        // The stage change acts only on the master, but the rest of this method restores hovering,
        // player names, input, bot movement and the hull HUD on whichever client calls it.
        ChangeStage(Stage.getToolbox);
        GameController.I.variables.playerShip.GetComponent<Hover>().ToggleHovering(true);
        SettingsController.I.TogglePlayerNames(showPlayerNames, true);
        // Add back player control
        foreach (var player in GameController.I.variables.players)
        {
            if (player != null)
            {
                player.input.inputEnabled = true;
            }
        }
        foreach (Bot bot in GameController.I.variables.playerShip.botController.bots)
        {
            if (bot && bot.gameObject.activeInHierarchy)
            {
                bot.GetComponent<BotFriendlyModule>().shouldStayStill = false;
            }
        }
        // The hull sliders are refreshed from the ship's health before the panel is shown, so they
        // match any damage taken during the cutscene.
        GameController.I.variables.hud.playerHull.UpdateSliders(GameController.I.variables.playerShip.health);
        GameController.I.variables.hud.playerHull.gameObject.SetActive(true);
        tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
    }

    public void SwitchToGameplayCamera()
    {
        // The gameplay camera is turned on before the intro camera is turned off.
        GameController.I.variables.cam.gameObject.SetActive(true);
        introCamera.gameObject.SetActive(false);
    }

    [PunRPC]
    private void InstantiateEnemyShip()
    {
        // Only the master spawns the enemy. The ship is placed at the position stored on the
        // prefab itself.
        if (PhotonNetwork.LocalPlayer != PhotonNetwork.MasterClient)
            return;

        PhotonNetwork.Instantiate(introEnemyPrefab.name, introEnemyPrefab.transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Called with the event on death mid-intro, to remind players that the first screen's important
    /// </summary>
    private void PlayerShipDeath()
    {
        StartCoroutine(PlayerShipDeathCoroutine());
    }

    private IEnumerator PlayerShipDeathCoroutine()
    {
        // The screen transitions out, then the blackout lasts playerDeathBlackoutDuration seconds
        // before the ship is restored.
        NetworkingController.I.sceneController.StartSceneTransition(false, "", false);
        tipsPanel.ToggleTipPanel(true, IntroTipsPanel.Tip.repairableDamage);
        yield return new WaitForSeconds(playerDeathBlackoutDuration);
        // Only the owner of this view destroys the enemy ship, along with the first bot in the
        // enemy's bot list.
        if (photonView.IsMine && enemyShipInstance != null)
        {
            PhotonNetwork.Destroy(enemyShipInstance.botController.bots[0].gameObject);
            PhotonNetwork.Destroy(enemyShipInstance.gameObject);
        }

        GameController.I.variables.playerShip.health.RepairAllInteractables(false, true);
        GameController.I.variables.playerShip.health.currentGreyDamage = 0;
        GameController.I.variables.playerShip.health.RepairDamage(GameController.I.variables.playerShip.health.maxHullHealth, true, true);

        // After the full repair, the master deals 10 hull damage so the ship is damaged again when
        // the players return.
        if (PhotonNetwork.IsMasterClient)
            GameController.I.variables.playerShip.health.TakeShipDamage(10, false);

        // If the stage is already enemyAppears, ChangeStage would reject the request as a
        // duplicate. The RPC is therefore sent directly so enemyAppears setup runs again,
        // respawning the enemy and relocking the guns and dispenser.
        if (PhotonNetwork.IsMasterClient && currentStage == Stage.enemyAppears)
            photonView.RPC("ChangeStageSynced", RpcTarget.All, (byte)Stage.enemyAppears);
        else
            ChangeStage(Stage.enemyAppears);
        NetworkingController.I.sceneController.StartSceneTransition(true, "", false);

        yield return null;
    }
    #endregion

    #region Skipping
    public void SkipToEnemyShip()
    {
        // The cutscene timeline is stopped and the scripted bots removed before control is given
        // back.
        timeline.Stop();
        RemoveBots();
        chatPanelParent.SetActive(false);
        // EnablePlayerControls requests getToolbox first, so its setup (hidden letterbox, music,
        // enabled input) runs before the jump to enemyAppears below.
        EnablePlayerControls();
        GameController.I.variables.playerShip.toolboxDispensers[0].isLockedForPlayers = false;
        GameController.I.variables.hud.playerHull.gameObject.SetActive(true);
        SwitchToGameplayCamera();
        ChangeStage(Stage.enemyAppears);
    }

    public void SkipDialogue(float timeToSkipTo)
    {
        // The target time is broadcast so every client's timeline jumps to the same point.
        photonView.RPC("SkipDialogueSynced", RpcTarget.All, timeToSkipTo);
    }

    [PunRPC]
    private void SkipDialogueSynced(float timeToSkipTo)
    {
        // Need to turn off anim component to make sure timeline sequence skip works as intended
        anim.enabled = false;

        // The timeline is stopped, moved to the new time, rebuilt and played again, in that order.
        timeline.Stop();
        timeline.time = timeToSkipTo;
        timeline.RebuildGraph();
        timeline.Play();
        anim.enabled = true;
    }
    #endregion

    private void OnDisable()
    {
        // Each singleton is checked before use so disabling during shutdown doesn't reach
        // destroyed objects.
        if (GameController.I && GameController.I.variables) // Null ref exception when quitting play mode otherwise
        {
            // The breach health panel is pointed back at Camera.main, undoing BreachHull's switch
            // to the intro camera.
            GameController.I.variables.introHullBreach.interactableHealth.healthPanel.cam = Camera.main;
            GameController.I.variables.hud.playerPanels[0].transform.parent.gameObject.SetActive(true);
        }
        if (SaveController.I)
        {
            // Disabling this component marks the tutorial as completed for the session.
            SaveController.I.hasCompletedTutorialThisSession = true;
        }
        if (AnalyticsController.I)
        {
            AnalyticsController.I.TutorialComplete();
        }
    }

    #region Variables

    private PhotonView _photonView;
    /// <summary>
    /// The PhotonView is looked up on first access and cached afterwards.
    /// </summary>
    private PhotonView photonView    {
        get
        {
            if (_photonView == null)
            {
                _photonView = PhotonView.Get(this);
            }
            return _photonView;
        }
    }

    /// <summary>
    /// This is the length of the blackout, in seconds, after the player ship dies mid-intro.
    /// </summary>
    [SerializeField] private float playerDeathBlackoutDuration = 6;

    [Header("Bots")]
    [SerializeField] private GameObject botPrefab;
    [SerializeField] private GameObject captainPrefab;
    /// <summary>
    /// Index 3 spawns the captain, and the last index spawns the repairing bot.
    /// </summary>
    [SerializeField] private Transform[] botPositions;

    [Header("Camera")]
    [SerializeField] private Camera introCamera;
    [SerializeField] private PlayableDirector timeline;

    [Header("Canvas")]
    [SerializeField] private GameObject chatPanelParent;
    [SerializeField] private IntroButtonPrompts buttonPrompts;
    /// <summary>
    /// Slot i follows and prompts players[i + 1].
    /// </summary>
    [SerializeField] private IntroButtonPrompts[] player2to4SprintPrompts;
    [SerializeField] private IntroTipsPanel tipsPanel;

    [Header("Enemy")]
    [SerializeField] private GameObject introEnemyPrefab;

    [Header("Tutorial Indicators")]
    [SerializeField] private Transform introWaypoint;
    /// <summary>
    /// A null target hides the waypoint marker.
    /// </summary>
    [ReadOnly] [SerializeField] private Transform currentWaypointTarget;

    private Animator anim;

    /// <summary>
    /// Stages are sent over the network as bytes, so they are identified by their position in this
    /// declaration order.
    /// </summary>
    public enum Stage
    {
        none,
        getToolbox,
        repairBreach,
        sprint,
        enemyAppears,
        getToolbox2,
        repairAmmo,
        getAmmo,
        reloadGun,
        fireGun,
        repairCracks,
        openMap,
        complete
    }
    /// <summary>
    /// This is written only by ChangeStageSynced.
    /// </summary>
    [ReadOnly] [SerializeField] private Stage currentStage;
    /// <summary>
    /// PlayerShipDeathCoroutine destroys this ship and its first bot when it is set.
    /// </summary>
    [ReadOnly] public Ship enemyShipInstance;

    // Debug
    [Header("Debug")]
    [ReadOnly] [SerializeField] private List<GameObject> introBots = new List<GameObject>();
    /// <summary>
    /// This is filled in Start from the ship's interactables. Stage code reads indices 0 and 1
    /// directly.
    /// </summary>
    [ReadOnly] [SerializeField] private List<Gun> introGuns = new List<Gun>();
    private bool showPlayerNames = true;
    /// <summary>
    /// This is incremented once per PlayerHasSprintedSynced call on every client.
    /// </summary>
    [ReadOnly] private int playersWhoHaveSprinted = 0;
    #endregion
}
