/*
 * Manages the friendly crew bots on the player's ship. Only the master client picks a prefab and
 * spawns it as a Photon room object. An RPC then makes every client register the new bot: it
 * applies optional stats, shows a HUD crew panel, advances the spawn point, counts the bot and
 * updates which crew member is highlighted. Crew size is capped by players plus friendly bots.
 * SelectCrewMember avoids characters that players or ship bots already use.
 * GenerateCrewMemberStats builds the three-byte stat array that spawning can apply. Switching
 * between crew follows the player ship's bot list, not crewMembers.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;  // Alias


public class ShipCrewController : MonoBehaviourPun
{
    /// <summary>
    /// Counts players and friendly bots together. Start and SpawnCrewMember compare against this
    /// value; SpawnCrewMemberSynced removes the empty-slot tag at a fixed 4.
    /// </summary>
    [SerializeField]
    private int maxCharactersOnShip = 4;

    [Tooltip("Crew member prefabs that can be spawned")]
    public GameObject[] botPrefabs = null;
    [Tooltip("Locations where bots can be spawned"), SerializeField]
    private Transform[] spawnLocations = null;

    [Header("Debug"), Tooltip("Reference to the prefabs that have been spawned as crew members"), ReadOnly]
    public List<Bot> crewMembers = new List<Bot>();
    [Tooltip("The crew member that can currently be delegated tasks"), ReadOnly]
    public Bot currentlyActiveCrewMember = null;

    /// <summary>
    /// Advanced on every client in SpawnCrewMemberSynced, wrapping back to 0.
    /// </summary>
    private int currentSpawnLocationIndex = 0;

    private void Start()
    {
        // Flags the dialogue system when there is room for more crew.
        if ((GameController.I.variables.activePlayerCount + GameController.I.variables.activeFriendlyBotCount) < maxCharactersOnShip)
        {
            GameController.I.dialogueC.AddTag(DialogueController.Tag.hasEmptyCrewSlot);
        }
    }

    // Picks a crew member we haven't spawned before
    public GameObject SelectCrewMember(List<CharacterSelectController.CharacterName> charactersToExclude = null)
    {
        // Copies the caller's list, so the argument itself is never modified.
        List<CharacterSelectController.CharacterName> excludeList = new List<CharacterSelectController.CharacterName>();

        if(charactersToExclude != null && charactersToExclude.Count > 0)
        {
            for (int i = 0; i < charactersToExclude.Count; i++)
            {
                excludeList.Add(charactersToExclude[i]);
            }
        }

        // Create a list of crew member names that are already in use.
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            // Empty player slots are skipped.
            if(GameController.I.variables.players[i])
            {
                excludeList.Add(GameController.I.variables.players[i].model.characterName);
            }
        }
        // Bots already on the player ship are excluded too; this needs the global player ship to
        // be set.
        for (int i = 0; i < GameController.I.variables.playerShip.botController.bots.Count; i++)
        {
            if (GameController.I.variables.playerShip.botController.bots[i] && GameController.I.variables.playerShip.botController.bots[i].model)
            {
                excludeList.Add(GameController.I.variables.playerShip.botController.bots[i].model.characterName);
            }
        }

        // Look at our pool of possible crew prefabs to spawn and narrow them down to ones that aren't already being used.
        List<GameObject> validCrewPrefabs = new List<GameObject>();
        for (int i = 0; i < botPrefabs.Length; i++)
        {
            // Each prefab's name is read from the CharacterModel in its children.
            CharacterSelectController.CharacterName prefabName = botPrefabs[i].GetComponentInChildren<CharacterModel>().characterName;

            if (!excludeList.Contains(prefabName))
            {
                validCrewPrefabs.Add(botPrefabs[i]);
            }
        }

        // Return a random character from this pool
        if(validCrewPrefabs.Count > 0)
        {
            // Uses the crew seeded generator, so the pick depends on that generator's seed.
            int index = SeedRandom.Range(SeedRandom.Generator.crew, 0, validCrewPrefabs.Count);
            return validCrewPrefabs[index];
        }
        else
        {
            Debug.LogError("Couldn't find crew member character that wasn't already in use on ship");
            // When every prefab is excluded, it falls back to any prefab, which can repeat a
            // character already in use.
            int index = SeedRandom.Range(SeedRandom.Generator.crew, 0, botPrefabs.Length);
            return botPrefabs[index];
        }
    }

    // If  specific one not supplied, picks from a pool of available prefabs
    // It is ensured that crew members will always have unique prefabs
    // Sets the position of the selectable crew member character in the world depending on how many exist
    public void SpawnCrewMember(GameObject specificCrewMemberToAdd, bool playParticles, byte[] specificStatsToApply = null)
    {
        // Only the master client spawns crew; the RPC below tells everyone else.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // At the cap it returns without spawning or logging.
        if (GameController.I.variables.activePlayerCount + GameController.I.variables.activeFriendlyBotCount >= maxCharactersOnShip)
        {
            return;
        }

        // Pick one of our bot prefabs to spawn
        GameObject crewMemberToSpawn = specificCrewMemberToAdd;
        if (crewMemberToSpawn == null)
        {
            crewMemberToSpawn = SelectCrewMember(null);
        }
        int myPhotonViewID = photonView.ViewID;
        // Spawn data is this controller's view ID plus a move speed modifier of 1.
        object[] spawnData = new object[]
        {
            myPhotonViewID,
            1f  // Move speed modifier
        };
        // Spawned by prefab name at the current spawn location; that index only advances in the
        // RPC.
        GameObject crewMemberCharacter = PhotonNetwork.InstantiateRoomObject(crewMemberToSpawn.name, spawnLocations[currentSpawnLocationIndex].position, spawnLocations[currentSpawnLocationIndex].rotation, 0, spawnData);
        int crewMemberCharacterID = crewMemberCharacter.GetPhotonView().ViewID;

        // Sync the crew member spawning
        photonView.RPC("SpawnCrewMemberSynced", RpcTarget.All, crewMemberCharacterID, playParticles, specificStatsToApply);
    }

    /// <summary>
    /// Runs on every client, the master included, so the lists, counters and HUD stay in step
    /// everywhere.
    /// </summary>
    [PunRPC]
    private void SpawnCrewMemberSynced(int newCrewMemberPhotonID, bool playParticles, byte[] specificStatsToApply)
    {
        // Assumes the new bot's PhotonView already exists on this client.
        Bot crewMember = PhotonView.Find(newCrewMemberPhotonID).GetComponent<Bot>();
        crewMembers.Add(crewMember);
        BotExperience botEx = crewMember.GetComponent<BotExperience>();
        // Stats are applied only when at least three bytes arrive, in the order gun, repair, move,
        // as GenerateCrewMemberStats writes them.
        if (botEx != null && specificStatsToApply != null && specificStatsToApply.Length >= 3)
        {
            botEx.ApplyStats(specificStatsToApply[0], specificStatsToApply[1], specificStatsToApply[2]);
        }

        // If we've set this so we play particles (used for crew members respawning between levels), play them
        if (crewMember.levelUpParticles && playParticles)
        {
            crewMember.levelUpParticles.Play();
        }

        // The nth crew member gets panel n−1; for example, the third uses crewPanels[2]. Crew
        // beyond the panel count get no panel.
        if (crewMembers.Count <= GameController.I.variables.hud.crewPanels.Length)
        {
            GameController.I.variables.hud.crewPanels[crewMembers.Count - 1].ToggleCrewPanel(true, crewMember.model.characterName);
        }

        // With 3 locations the index goes 0, 1, 2, then back to 0.
        if (currentSpawnLocationIndex < spawnLocations.Length - 1)
        {
            currentSpawnLocationIndex++;
        }
        else
        {
            currentSpawnLocationIndex = 0;
        }

        // Every client increments its own count, so the total stays consistent across clients.
        GameController.I.variables.activeFriendlyBotCount++;
        if ((GameController.I.variables.activePlayerCount + GameController.I.variables.activeFriendlyBotCount) >= 4)
        {
            GameController.I.dialogueC.RemoveTag(DialogueController.Tag.hasEmptyCrewSlot);
        }

        // The first crew member becomes active. Later spawns reapply the current one so the new
        // panel's highlights are refreshed.
        if (!currentlyActiveCrewMember)
        {
            SwitchToCrewMember(crewMember);
        }
        else
        {
            SwitchToCrewMember(currentlyActiveCrewMember);
        }
    }

    // Rotates through the crew members and toggles which is currently being controlled
    // Toggles the HUD representation too
    public void SwithToNextCrewMember()
    {
        // Needs at least two bots. If the active member isn't found, the index stays 0 and the
        // switch goes to bots[1]. With 3 bots and the active one at index 2, it wraps to bots[0].
        if(GameController.I.variables.playerShip.botController.bots.Count > 1)
        {
            int currentCrewMemberIndex = 0;
            for (int i = 0; i < GameController.I.variables.playerShip.botController.bots.Count; i++)
            {
                if(GameController.I.variables.playerShip.botController.bots[i] == currentlyActiveCrewMember)
                {
                    currentCrewMemberIndex = i;
                    break;
                }
            }

            int newCrewMemberIndex = 0;
            if (currentCrewMemberIndex < GameController.I.variables.playerShip.botController.bots.Count - 1)
            {
                newCrewMemberIndex = currentCrewMemberIndex + 1;
            }

            SwitchToCrewMember(GameController.I.variables.playerShip.botController.bots[newCrewMemberIndex]);
        }
    }

    private void SwitchToCrewMember(Bot crewMember)
    {
        // Pairs panel i with bots[i], so panel order must match the bot list. Only panels that are
        // active in the hierarchy are updated.
        for (int i = 0; i < GameController.I.variables.hud.crewPanels.Length; i++)
        {
            CrewPanel panel = GameController.I.variables.hud.crewPanels[i];
            if (panel.gameObject.activeInHierarchy)
            {
                if (GameController.I.variables.playerShip.botController.bots[i] == crewMember)
                {
                    panel.ToggleActiveCrewMember(true);
                }
                else
                {
                    panel.ToggleActiveCrewMember(false);
                }

                // The "next" marker mirrors SwithToNextCrewMember: panel i is marked when
                // bots[i−1] is active, and panel 0 when the last bot is. With 3 bots and bots[1]
                // active, panel 2 is marked; with bots[2] active, panel 0 is.
                if ((i > 0 && GameController.I.variables.playerShip.botController.bots[i - 1] == crewMember) || 
                    (i == 0 && GameController.I.variables.playerShip.botController.bots.Count > 1 && GameController.I.variables.playerShip.botController.bots[GameController.I.variables.playerShip.botController.bots.Count - 1] == crewMember))
                {
                    panel.ToggleNextCrewMember(true);
                }
                else
                {
                    panel.ToggleNextCrewMember(false);
                }
            }
        }

        currentlyActiveCrewMember = crewMember;
    }

    /// <summary>
    /// Linear search by the CharacterModel name; it logs and returns null when there is no match.
    /// </summary>
    public GameObject GetCrewMemberPrefabFromName(CharacterSelectController.CharacterName name)
    {
        for (int i = 0; i < botPrefabs.Length; i++)
        {
            if (botPrefabs[i].GetComponentInChildren<CharacterModel>().characterName == name)
            {
                return botPrefabs[i];
            }
        }

        Debug.LogError("Couldn't find friendly bot prefab for: " + name);
        return null;
    }

    /// <summary>
    /// Returns {gun, repair, move} points; all zeros if no prefab matches the name.
    /// </summary>
    public byte[] GenerateCrewMemberStats(CharacterSelectController.CharacterName characterName, int currentWorldIndex)
    {
        GameObject crewMemberToStartWith = GetCrewMemberPrefabFromName(characterName);
        byte[] stats = new byte[3];

        if (crewMemberToStartWith != null)
        {
            BotExperience existingExperience = crewMemberToStartWith.GetComponent<BotExperience>();

            if (currentWorldIndex > 0)
            {
                // Spawn crew members at a stat level based on how far into game we are
                BotExperience experience = gameObject.AddComponent<BotExperience>();
                experience.gunPoints = existingExperience.gunPoints;
                experience.gunMaxPoints = existingExperience.gunMaxPoints;
                experience.repairPoints = existingExperience.repairPoints;
                experience.repairMaxPoints = existingExperience.repairMaxPoints;
                experience.movePoints = existingExperience.movePoints;
                experience.moveMaxPoints = existingExperience.moveMaxPoints;

                // One LevelUp per world index; for world index 2 it levels up twice with the gun
                // skill type.
                for (int j = 0; j < currentWorldIndex; j++)
                {
                    experience.LevelUp(false, true, false, ExperienceController.SkillType.gun);
                }

                // The byte casts keep only the low eight bits, so point values above 255 wrap
                // around.
                stats[0] = (byte)experience.gunPoints;
                stats[1] = (byte)experience.repairPoints;
                stats[2] = (byte)experience.movePoints;

                Destroy(experience);
            }
            else
            {
                // At world index 0 the prefab's own points are used unchanged.
                stats[0] = (byte)existingExperience.gunPoints;
                stats[1] = (byte)existingExperience.repairPoints;
                stats[2] = (byte)existingExperience.movePoints;
            }
        }

        return stats;
    }

    // Levels up crew members individually (irrespective of where they are in the ship) by one point in the desired skill
    public void LevelUpAllCrew()
    {
        // Try to level up all crew members
        if (crewMembers.Count > 0)
        {
            for (int j = 0; j < crewMembers.Count; j++)
            {
                // Null crew members and crew without experience are skipped.
                if (crewMembers[j] != null && crewMembers[j].experience != null)
                {
                    crewMembers[j].experience.LevelUp(true, false, false, ExperienceController.SkillType.gun);
                }
            }
        }
    }
}
