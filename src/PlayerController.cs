/*
 * Drives a networked player character on top of Character. When enabled it works out the player's
 * id and name, and registers the player in the game's player list and camera targets. Each frame
 * it prunes and ranks nearby interactables, packages and repair slots, picks one primary target
 * and moves the interaction highlight onto it; other components, such as the bot delegation
 * component, read those primary fields when a button is pressed. State changes arrive through a
 * synced RPC override that starts sprints, restores speed, highlights the object in use and can
 * end the game early. Leaving and re-entering the ship swaps rigidbody drag and toggles the
 * spacewalking cable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Animations;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using FMODUnity;

/// <summary>
/// Each lifecycle and state override here calls its base version before or around its own work, so
/// that call order matters when editing.
/// </summary>
public class PlayerController : Character
{
    [Header("Movement Interior")]
    [Tooltip("How fast the character can move around the ship")]
    [Range(100f, 1000f)] public float moveSpeed = 350f;
    [Tooltip("How fast the character moves inside of the ship when wearing spacesuit")]
    [Range(100f, 500f)] public float spacesuitInteriorSpeed = 200f;
    [Tooltip("How many times faster sprinting is to walking")]
    [Range(1f, 3f)] public float sprintMultipler = 2f;
    [Tooltip("How long the character can sprint for")]
    [Range(0f, 3f)] public float sprintDuration = 0.75f;
    [Tooltip("How long after sprinting before the character can sprint again")]
    [Range(0f, 3f)] public float sprintCooldown = 1f;
    [EventRef] [SerializeField] private string slapSound = "";

    [Header("Movement Exterior")]
    [Tooltip("How fast the character moves outside of the ship when wearing spacesuit")]
    [Range(100f, 500f)] public float spacesuitExteriorForce = 300f;
    [Tooltip("Drag value applied to RB when player is outside ship")]
    [SerializeField] private float exteriorDrag = 1f;
    [Tooltip("Angluar drag value applied to RB when player is outside ship")]
    [SerializeField] private float exteriorAngularDrag = 1f;

    [Header("Player Attributes")]
    [Tooltip("Particle effect that plays when player gets money")]
    public ParticleSystem moneyParticles;
    [SerializeField] private string playerNameKey = "player";

    [Header("Packages")]
    public Transform packageDropPosition;

    [Header("UI")]
    [Tooltip("The highlight effect showing what the player can/is interacting with")]
    public GameObject interactionHighlight;
    [SerializeField] private ParticleSystem playerCanUseIntHighlight;
    [SerializeField] private ParticleSystem playerCanUsePackageHighlight;
    [SerializeField] private ParticleSystem playerIsUsingIntHighlight;
    public PlayerLevelUpPanel playerLevelUpPanel;

    [Header("Debug")]
    [Tooltip("This is how we define which character is player1 (0) vs player2 (1) etc")]
    [ReadOnly] public int playerId = -1;
    [ReadOnly] public string playerName = "";
    [ReadOnly] public Interactable primaryNearbyInteractable = null;
    [ReadOnly] public Package primaryNearbyPackage = null;
    [ReadOnly] public InteractableSlot primaryNearbyInteractableSlot = null;
    [ReadOnly] public Transform highlightPosition = null;
    [Tooltip("The cable that will appear when the player is spacewalking")]
    [ReadOnly] [SerializeField] private SpacewalkingCable _cable;
    /// <summary>
    /// These lists are filled by other code and pruned every Update by distance, null and active
    /// checks before one entry is promoted to primary.
    /// </summary>
    [ReadOnly] public System.Collections.Generic.List<Interactable> nearbyInteractables = new System.Collections.Generic.List<Interactable>();
    [ReadOnly] public System.Collections.Generic.List<Package> nearbyPackages = new System.Collections.Generic.List<Package>();
    [ReadOnly] public System.Collections.Generic.List<InteractableSlot> nearbyInteractableSlots = new System.Collections.Generic.List<InteractableSlot>();

    // Private
    private SpacewalkingCable cable
    {
        get
        {
            // The cable is fetched on first access because the lookup needs both the ship and a
            // valid playerId; if the lookup returns null, it is tried again on the next access.
            if(_cable == null)
            {
                // We don't have a stored cable yet
                _cable = GetSpaceWalkingCable();
            }

            return _cable;
        }
    }

    private PlayerBotDelegation _botDelegation;
    public PlayerBotDelegation botDelegation
    {
        get
        {
            if(_botDelegation == null)
            {
                // Cached on first use so repeated access does not repeat the GetComponent call.
                _botDelegation = GetComponent<PlayerBotDelegation>();
            }

            return _botDelegation;
        }
    }

    [HideInInspector] public PlayerInputController input;
    [HideInInspector] public Ability ability;
    [HideInInspector] public PlayerExperienceModifiers playerExperience;
    /// <summary>
    /// These baselines are captured once in OnEnable; sprint resets moveSpeed to startingMoveSpeed
    /// and AttachToShip restores drag from the other two.
    /// </summary>
    private float startingMoveSpeed, startingDrag, startingAngularDrag;
    [HideInInspector] public bool sprintCooldownActive = false;
    /// <summary>
    /// Entries farther than this from the player are removed from the nearby lists each frame.
    /// </summary>
    private float maxInteractionDistance = 5f;

    public override void OnEnable() 
    {
        // Reparenting happens only when the whole chain of game objects exists, so a missing
        // players parent leaves the transform where it was.
        if(GameController.I && GameController.I.variables && GameController.I.variables.playersParent)
        {
            transform.parent = GameController.I.variables.playersParent;
        }

        // Check for networking early, so we can figure out our player ID on start.
        if(NetworkingController.I.isConnected)
        {
            // Photon actor numbers start at 1, so actor 1 becomes player 0 and actor 2 becomes
            // player 1.
            playerId = photonView.OwnerActorNr - 1; // Use actor numbers for player ID when online

            // Grab the player join index as the player ID if custom properties are set
            int playerIndex = photonView.Owner.GetPlayerNumber();
            // A non-negative player number from the owner's properties replaces the actor-based
            // id, so join order wins over actor numbering.
            if(playerIndex >= 0)
            {
                playerId = playerIndex;
            }

            playerName = photonView.Owner.NickName; // Player name in mp is set when joining lobby in mp scene
        }
        else
        {
            // We aren't online so we can assign ourselves a player ID based on how many existing players there are, since we know this will be sequential
            playerId = GameController.I.variables.activePlayerCount;
            // The display number is one-based, so playerId 0 is shown with the number 1 after the
            // localized word.
            playerName = LocalizationController.I.GetLocalizedValue(playerNameKey) + " " + (playerId + 1).ToString(); // Use saved player name for single player mode
        }
        
        // Assign the player to the list for the manager now that we have an ID
        GameController.I.variables.players[playerId] = this;
        // Adding this transform to the camera's targets makes the shared camera account for this
        // player.
        GameController.I.variables.cam.targets.Add(transform);

        // A ship AI choice in this slot is replaced by the model's own character name, so later
        // lookups of the starting character see a concrete character.
        if(GameController.I.startingPlayerCharacters[playerId] == CharacterSelectController.CharacterName.shipAI)
        {
            // Ship AI is selected, so player is a bot ghost
            GameController.I.startingPlayerCharacters[playerId] = model.characterName;
        }

        // Run original version
        base.OnEnable();

        input = GetComponent<PlayerInputController>();

        playerExperience = GetComponent<PlayerExperienceModifiers>();

        // Capturing the interior drag here lets AttachToShip restore it after DetachFromShip has
        // overwritten it with the exterior values.
        startingDrag = rb.drag;
        startingAngularDrag = rb.angularDrag;

        startingMoveSpeed = moveSpeed;

        // Experience setup runs last, after the id, input and experience component are all in
        // place.
        GameController.I.experienceC.AssignStartingPoints(this);
        GameController.I.experienceC.EnableLevelUpPanelIfRequired(this);
    }

    public override void Start()
    {
        // Run original version first
        base.Start();

        // Prestige is read from this machine's own achievement data, so only the owner sends it;
        // RpcTarget.All also runs the RPC on the sender, so every client, including the owner,
        // updates the same panel.
        int prestigeLevel = AchievementController.I.playerLevel.playerPrestigeLevel;

        if(photonView.IsMine) 
        {
            photonView.RPC("UpdatePlayerPanelSynced", RpcTarget.All, new object[] {playerId, prestigeLevel});
        }

        // The highlight's rotation constraint is sourced from the ship transform, so the highlight
        // turns with the ship instead of with the player.
        interactionHighlight.GetComponent<RotationConstraint>().SetSource(0, new UnityEngine.Animations.ConstraintSource() { sourceTransform = ship.transform, weight = 1f });

        // All three highlight effects share this player's colour material, chosen by playerId.
        playerCanUseIntHighlight.GetComponent<ParticleSystemRenderer>().sharedMaterial = CharacterSelectController.I.playerHighlightMaterials[playerId];
        playerCanUsePackageHighlight.GetComponent<ParticleSystemRenderer>().sharedMaterial = CharacterSelectController.I.playerHighlightMaterials[playerId];
        playerIsUsingIntHighlight.GetComponent<ParticleSystemRenderer>().sharedMaterial = CharacterSelectController.I.playerHighlightMaterials[playerId];

        if(SettingsController.I.showPlayerNames)
        {
            GetComponentInChildren<PlayerNamePanel>(true).EnablePlayerName(playerName);
        }
    }

    public override void Update() 
    {
        base.Update();

        // Pruning runs before prioritizing so the primary target is only chosen from entries that
        // are still valid, in range and active.
        CheckNearbyInteractablesOrPackages();
        PrioritizeNearbyInteractableOrPackage();
    }

    private void LateUpdate() 
    {
        // Running in LateUpdate puts the highlight on its target after movement for the frame has
        // been applied.
        if(interactionHighlight.activeSelf && highlightPosition)
        {
            interactionHighlight.transform.position = highlightPosition.position;
        }
    }

    #region Player Functions
    [PunRPC] void UpdatePlayerPanelSynced(int panelPlayerID, int prestigeLevel)
    {
        // The panel index is the id sent by the owner, not this client's local player id, so each
        // client fills the panel that belongs to the owning player.
        GameController.I.variables.hud.playerPanels[panelPlayerID].EnablePlayerPanel(this, prestigeLevel);
    }
    #endregion

    #region Spacewalking Cable
    private SpacewalkingCable GetSpaceWalkingCable()
    {
        // This relies on the order of cables under the ship matching player ids; for example
        // playerId 2 needs at least three cables, otherwise an error is logged and null is
        // returned.
        SpacewalkingCable[] allCables = ship.GetComponentsInChildren<SpacewalkingCable>(includeInactive: true);
        if(allCables.Length > playerId)
        {
            // The player has a cable, so return it
            return allCables[playerId];
        }
        else
        {
            Debug.LogError("Couldn't get spacewalking cable for player id: "+playerId);
            return null;
        }
    }
    #endregion

    #region Character Functions
    private IEnumerator Sprint() 
    {
        // The coroutine timeline is: boost speed and effects, wait sprintDuration, restore speed,
        // then wait sprintCooldown before another sprint is allowed.
        sprintCooldownActive = true;
        moveSpeed *= sprintMultipler;
        sprintParticles.Play();

        AudioController.I.PlayOneShot(sprintSound, transform, ship.shipType);

        yield return new WaitForSeconds(sprintDuration);

        // Speed is reset to the baseline rather than divided back, so it ends at the same value
        // even if a walking state change already restored it earlier.
        moveSpeed = startingMoveSpeed;

        sprintParticles.Stop();

        // The state only falls back to idle if the player is still sprinting; any state entered
        // during the sprint is left alone.
        if(characterState == State.sprinting_playerOnly)
        {
            ChangeCharacterState(State.idle, localPlayerOnly: false);
        }

        yield return new WaitForSeconds(sprintCooldown);

        sprintCooldownActive = false;

        yield return null;
    }

    private void Slap(PlayerController otherPlayer) 
    {
        if(otherPlayer == null)
        {
            return;
        }

        // The slap sound plays even when the other player carries nothing.
        AudioController.I.PlayOneShot(slapSound, transform, ship.shipType);

        // If other player has a package, drop it
        if(otherPlayer.packageBeingCarried)
        {
            // The package lands at the slapped player's own drop point without being thrown over
            // the shoulder.
            otherPlayer.packageBeingCarried.Drop(otherPlayer, otherPlayer.packageDropPosition.position, throwOverShoulder: false); 
        }
    }
    #endregion

    #region Character State Machine
    [PunRPC] protected override void ChangeCharacterStateSynced(byte toStateIndex)
    {
        base.ChangeCharacterStateSynced(toStateIndex);
        // The byte sent over the network is cast back to the State enum, so it relies on the enum
        // order being the same on every client.
        State newState = (State)toStateIndex;

        // Animation speed is set back to normal on every state change, whatever state came before.
        model.anim.speed = 1f;

        if(newState == State.sprinting_playerOnly)
        {
            StartCoroutine(Sprint());
        }
        
        if(newState == State.walking)
        {
            // Switching to walking while sprint speed is still applied ends the boost early; the
            // sprint coroutine keeps running and still applies its cooldown.
            if(moveSpeed != startingMoveSpeed)
            {
                // Leaving sprint
                moveSpeed = startingMoveSpeed;
                sprintParticles.Stop();
            }
        }

        // While using or repairing, the highlight moves to the used interactable and shows the
        // in-use effect instead of the can-use one.
        if(newState == State.usingInteractable || newState == State.repairing)
        {
            if(interactableBeingUsed != null)
            {
                ToggleInteractionHighlight(true, interactableBeingUsed.highlightPosition, true);
            }
        }

        // The early end needs three things together: the ship has no oxygen, the game has not
        // already ended, and no player is in any state other than frozen or in a medbed.
        if(newState == State.frozen || newState == State.inMedbed)
        {
            // Check if all players are dead
            if(!ship.health.healthSlider.oxygenMeter.shipHasOxygen && 
               !GameController.I.gameHasEnded && 
               CheckIfAllPlayersDead())
            {
                // All players are dead, so end the game earlier than usual
                GameController.I.EndGame(gameIsComplete: false);
            }
        }
    }
    #endregion

    #region Interaction Check Logic
    private void CheckNearbyInteractablesOrPackages()
    {
        // Clear any empty packages
        if(nearbyPackages.Count > 0)
        {
            // Null entries are only counted here, and the list is cleared only when every entry is
            // null; partly null lists are cleaned by the removal loop below.
            int emptyPackages = 0;
            for(int i = 0; i < nearbyPackages.Count; i++)
            {
                if(nearbyPackages[i] == null)
                {
                    emptyPackages++;
                }
            }

            if(emptyPackages >= nearbyPackages.Count)
            {
                nearbyPackages.Clear();
            }
        }

        // Distance check clean up
        if(nearbyInteractables.Count > 0)
        {
            for(int i = 0; i < nearbyInteractables.Count; i++)
            {
                // The null test comes first so the distance and active checks never touch a
                // destroyed entry.
                if(nearbyInteractables[i] == null || 
                   Vector3.Distance(transform.position, nearbyInteractables[i].transform.position) > maxInteractionDistance ||
                   !nearbyInteractables[i].gameObject.activeInHierarchy) // Interactable that have been destroyed cause issues, so remove them every frame if they appear here
                {
                   // Stepping the index back after RemoveAt keeps the entry that shifted into this
                   // slot from being skipped.
                   nearbyInteractables.RemoveAt(i);
                   i--;
                }
            }
        }

        if(nearbyPackages.Count > 0)
        {
            for(int i = 0; i < nearbyPackages.Count; i++)
            {
                if(nearbyPackages[i] == null || Vector3.Distance(transform.position, nearbyPackages[i].transform.position) > maxInteractionDistance)
                {
                    nearbyPackages.RemoveAt(i);
                    i--;
                }
            }
        }

        if(nearbyInteractableSlots.Count > 0)
        {
            for(int i = 0; i < nearbyInteractableSlots.Count; i++)
            {
                if(nearbyInteractableSlots[i] == null || Vector3.Distance(transform.position, nearbyInteractableSlots[i].transform.position) > maxInteractionDistance)
                {
                    nearbyInteractableSlots.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    private void PrioritizeNearbyInteractableOrPackage()
    {
        if(nearbyInteractables.Count > 0 || nearbyPackages.Count > 0 || nearbyInteractableSlots.Count > 0)
        {
            // Find closest object based on position
            Vector3 pos = transform.position + transform.forward; // Use a slight offset to favor objects that are directly in front of the player
            // One distance is shared across all three loops, so the overall nearest object wins;
            // the comparison is strict, so on a tie the earlier kind keeps it.
            float distance = Mathf.Infinity;
            InteractableSlot closestInteractableSlot = null;
            Interactable closestInteractable = null;
            Package closestPackage = null;

            // Check all available interactables
            foreach(Interactable interactable in nearbyInteractables)
            {
                float dist = (interactable.transform.position - pos).magnitude;
                if(dist < distance)
                {
                    // Found a new closest point
                    distance = dist;
                    closestInteractable = interactable;
                }
            }

            // Check all available packages
            foreach(Package package in nearbyPackages)
            {
                // Packages are null-checked here because null package entries can remain in the
                // list between cleanups.
                if(package != null)
                {
                    float dist = (package.transform.position - pos).magnitude;
                    if(dist < distance)
                    {
                        // Found a new closest point
                        distance = dist;
                        closestPackage = package;
                    }
                }
            }

            // Check all available interactable slots
            foreach(InteractableSlot interactableSlot in nearbyInteractableSlots)
            {
                float dist = (interactableSlot.transform.position - pos).magnitude;
                if(dist < distance)
                {
                    // Found a new closest point
                    distance = dist;
                    closestInteractableSlot = interactableSlot;
                }
            }

            // Assign main interactable/package
            if(closestInteractableSlot == null) // If we've found an interactable to potentially repair, ignore setting an interactable (unless we find a package which needs to override it)
            {
                if(closestPackage == null)
                {
                    primaryNearbyInteractable = closestInteractable;
                    primaryNearbyPackage = null;
                    primaryNearbyInteractableSlot = null;
                    ToggleInteractionHighlight(true, primaryNearbyInteractable.highlightPosition, playerIsUsingObject: false);
                }
                else
                {
                    primaryNearbyPackage = closestPackage;
                    primaryNearbyInteractable = null;
                    primaryNearbyInteractableSlot = null;
                    ToggleInteractionHighlight(true, primaryNearbyPackage.highlightPosition, playerIsUsingObject: false);
                }
            }
            else // Found a repair slot
            {
                primaryNearbyInteractableSlot = closestInteractableSlot;
                primaryNearbyInteractable = null;
                primaryNearbyPackage = null;
                ToggleInteractionHighlight(true, primaryNearbyInteractableSlot.interactableHighlightPosition, playerIsUsingObject: false);
            }
        }
        else
        {
            // With nothing nearby, the highlight is hidden only when no interactable is in use, so
            // the in-use highlight stays on the object being used.
            if(interactableBeingUsed == null)
            {
                primaryNearbyInteractable = null;
                primaryNearbyPackage = null;
                primaryNearbyInteractableSlot = null;
                ToggleInteractionHighlight(false, transform, playerIsUsingObject: false);
            }
            else
            {
                primaryNearbyInteractable = null;
                primaryNearbyPackage = null;
                primaryNearbyInteractableSlot = null;
            }
        }
    }

    public void ToggleInteractionHighlight(bool on, Transform newHighlightPosition, bool playerIsUsingObject = false)
    {
        // When the target changes, the old highlight and the can-use effect are stopped first; the
        // code below turns them back on at the new position if needed.
        if(newHighlightPosition != highlightPosition) // If we're transitioning between two different highlight positions, temporarily ignore the old one
        {
            playerCanUseIntHighlight.Stop();
            interactionHighlight.SetActive(false);
        }

        if(on)
        {
            // Switch up sounds and information displayed for different interactables
            if(primaryNearbyPackage != null) // Package type
            {
                // The choice between package and interactable effects reads primaryNearbyPackage,
                // so callers must set the primary fields before calling, as the prioritizing
                // method does.
                playerCanUsePackageHighlight.gameObject.SetActive(true);
                playerIsUsingIntHighlight.gameObject.SetActive(false);
                playerCanUseIntHighlight.gameObject.SetActive(false);
            }
            else // Interactable type
            {
                playerCanUsePackageHighlight.gameObject.SetActive(false);
                playerIsUsingIntHighlight.gameObject.SetActive(playerIsUsingObject);
                playerCanUseIntHighlight.gameObject.SetActive(!playerIsUsingObject);
            }

            highlightPosition = newHighlightPosition;
            interactionHighlight.transform.position = highlightPosition.position;
            interactionHighlight.SetActive(on);
        }
        else // Off
        {
            interactionHighlight.SetActive(false);
            highlightPosition = null;
        }
    }
    #endregion

    #region Exterior Functions
    public override void DetachFromShip()
    {
        base.DetachFromShip();

        // Less restricive drag on floor while outside
        if(isWearingSpacesuit)
        {
            // The cable is shown only when the player leaves the ship in a spacesuit, while the
            // exterior drag below is applied in every case.
            cable.ToggleSpacewalkingCable(true, this);
        }

        rb.drag = exteriorDrag;
        rb.angularDrag = exteriorAngularDrag;
    }

    public override void AttachToShip()
    {
        base.AttachToShip();

        // The cable is hidden on every return to the ship, whether or not it was shown.
        cable.ToggleSpacewalkingCable(false, null);

        // Restore any frictional properties when on floor
        rb.drag = startingDrag;
        rb.angularDrag = startingAngularDrag;
    }
    #endregion

    private bool CheckIfAllPlayersDead()
    {
        // Empty player slots are skipped, so with no players in the array this returns true.
        bool playersDead = true;
        foreach(PlayerController player in GameController.I.variables.players)
        {
            if(player != null && player.characterState != State.frozen && player.characterState != State.inMedbed)
            {
                playersDead = false;
            }
        }

        return playersDead;
    }

    private void OnCollisionEnter(Collision collision) 
    {
        // Slap other player by running into them
        if(characterState == State.sprinting_playerOnly)
        {
            // The tag check runs before the component lookup, so only objects tagged Player are
            // looked at for a slap.
            if(collision.gameObject.CompareTag("Player"))
            {
                PlayerController otherPlayer = collision.gameObject.GetComponent<PlayerController>();

                // No slap happens when both players are sprinting or when the other player is
                // repairing.
                if(otherPlayer.characterState != State.sprinting_playerOnly && otherPlayer.characterState != State.repairing)
                {
                    Slap(otherPlayer); // Only allow a slap if only one player is running
                }
            }
        }
    }
}
