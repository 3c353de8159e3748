/*
 * Reads one player's Rewired input into a move vector and public button flags that other
 * components can poll, then acts on them. Button presses are handled in Update and movement in
 * FixedUpdate. Only the client that owns the PhotonView reads or applies input. Both paths stop
 * while the pause canvas is active, and while a UI input field or dropdown is selected, so that
 * typing doesn't drive the character. The class also sends rumble to the player's vibrating
 * joysticks and pauses the game when a controller disconnects and the player has no joysticks
 * left.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Photon.Pun;
using FMODUnity;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(PlayerController))]
public class PlayerInputController : MonoBehaviour
{
    [Header("Button Sprites")]
    [ReadOnly]
    public ControllerButtonSprites buttonSprites;

    [Header("Debug")]
    public bool inputTemporarilyDisabled;

    /// <summary>
    /// Gates button handling in Update and movement through PlayerCanMove. GetInput still refreshes
    /// the flags while it is false.
    /// </summary>
    public bool inputEnabled = true;

    [SerializeField] private bool pauseOnControllerDisconnect = true;

    [Header("Rumble Intensity")]
    [Range(0, 1)]
    [SerializeField] private float highRumbleIntensity = 1;
    [Range(0, 1)]
    [SerializeField] private float mediumRumbleIntensity = 0.5f;
    [Range(0, 1)]
    [SerializeField] private float lowRumbleIntensity = 0.2f;

    [Header("Rumble Duration")]
    [Range(0, 3)]
    [SerializeField] private float highRumbleDuration = 1;
    [Range(0, 3)]
    [SerializeField] private float mediumRumbleDuration = 0.5f;
    [Range(0, 3)]
    [SerializeField] private float lowRumbleDuration = 0.2f;

    [Header("Repairing")]
    public bool rumbleOnRepairHit = true;

    [HideInInspector]
    public Rewired.Player rewiredPlayer;

    [HideInInspector]
    public Vector3 moveVector;

    [Header("Delegating To Bots")]
    [SerializeField] private float botDelegationDoubleTapSpeed = 0.4f;
    /// <summary>
    /// Set Marker must be held for this many seconds before DelegateButtonHeld starts being called.
    /// </summary>
    [SerializeField] private float botDelegationHoldDuration = 0.8f;

    [HideInInspector]
    public bool interactButtonDown;
    [HideInInspector]
    public bool interactHold;
    [HideInInspector]
    public bool cancelButtonDown;
    [HideInInspector]
    public bool cancelHold;
    [HideInInspector]
    public bool sprintButtonDown;
    [HideInInspector]
    public bool sprintHold;
    [HideInInspector]
    public bool inspectButtonDown;
    [HideInInspector]
    public bool inspectHold;
    [HideInInspector]
    public bool delegateButtonSingleTap;
    [HideInInspector]
    public bool delegateButtonDoubleTap;
    [HideInInspector]
    public bool delegateHold;
    [HideInInspector]
    public bool dialogue1Hold;
    [HideInInspector]
    public bool dialogue2Hold;
    [HideInInspector]
    public bool dialogue3Hold;
    [HideInInspector]
    public bool skipHold;

    [HideInInspector]
    public PlayerController player;

    /// <summary>
    /// Grows while Set Marker is held in ProcessButtonInput and returns to zero once no delegate
    /// input is active.
    /// </summary>
    float botDelegationHoldTimer = 0;

    PhotonView photonView;

    EventSystem eventSystem;

    private void Awake()
    {
        player = GetComponent<PlayerController>();
        photonView = PhotonView.Get(this);

        // EventSystem.current is cached once here. If none exists at Awake, the UI-focus checks in
        // Update and FixedUpdate are skipped.
        if (!eventSystem)
            eventSystem = EventSystem.current;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Only the owning client binds a Rewired player. On remote copies rewiredPlayer stays
        // null, and Update and FixedUpdate return before using it.
        if (photonView.IsMine == true)
        {
            if (CharacterSelectController.I.rewiredPlayers[player.playerId] != null)
                rewiredPlayer = CharacterSelectController.I.rewiredPlayers[player.playerId];
            else
            {
                // Falls back to the keyboard player and writes it into the shared array, so later
                // lookups for this id get the same Rewired player.
                rewiredPlayer = ReInput.players.GetPlayer("Keyboard Player");

                CharacterSelectController.I.rewiredPlayers[player.playerId] = rewiredPlayer;
            }

            buttonSprites = ButtonSpritesController.I.GetControllerSprites(this.player.playerId);
        }

        // Every instance subscribes, owner or not. For non-owners rewiredPlayer is null, so the
        // handler does nothing.
        if (pauseOnControllerDisconnect == true)
            ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }

    // Update is called once per frame
    void Update()
    {
        if (photonView.IsMine == false)
            return;

        // Input is read before the pause check, so the flags stay current even while paused.
        GetInput();

        if (GameController.I.variables.pauseCanvas.gameObject.activeInHierarchy == true)
            return;

        if (inputEnabled == true)
        {
            // A focused InputField or Dropdown takes the keys, so gameplay buttons are skipped
            // that frame.
            if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
            {
                InputField inputField = eventSystem.currentSelectedGameObject.GetComponent<InputField>();

                Dropdown dropdownField = eventSystem.currentSelectedGameObject.GetComponent<Dropdown>();
                if (inputField != null || dropdownField != null)
                    return;
            }
            ProcessButtonInput();
        }
    }

    private void FixedUpdate()
    {
        if (photonView.IsMine == false)
            return;

        if (GameController.I.variables.pauseCanvas.gameObject.activeInHierarchy == true)
            return;

        if (eventSystem != null && eventSystem.currentSelectedGameObject != null)
        {
            InputField inputField = eventSystem.currentSelectedGameObject.GetComponent<InputField>();

            Dropdown dropdownField = eventSystem.currentSelectedGameObject.GetComponent<Dropdown>();

            if (inputField != null || dropdownField != null)
                return;
        }

        if (PlayerCanMove() == true)
            ProcessMovementInput();
    }

    bool PlayerCanMove()
    {
        // Movement is blocked while input is disabled, while the delegation selector is open,
        // during any of these character states, or while the player is being carried.
        if (inputEnabled == false || player.botDelegation.delegationSelectorActive == true || player.characterState == Character.State.frozen || player.characterState == Character.State.inMedbed || player.characterState == Character.State.usingInteractable ||
                player.characterState == Character.State.stunned || player.floorCheck.state == FloorCheck.State.beingCarried)
        {
            return false;
        }
        else
            return true;
    }
    void GetInput()
    {
        // Only x and y are written and z stays 0, so later magnitude checks measure just the two
        // axes.
        moveVector.x = rewiredPlayer.GetAxis("Move Horizontal");
        moveVector.y = rewiredPlayer.GetAxis("Move Vertical");

        // With a mouse, a click that lands on any UI element is not treated as interact.
        if (rewiredPlayer.GetButton("Interact") == true)
        {
            // Once ignored, the hold flag keeps its previous value until the button is
            // released, while the down flag is cleared.
            if (rewiredPlayer.controllers.hasMouse == false || CheckIfMouseOverButton() == false)
            {
                interactButtonDown = rewiredPlayer.GetButtonDown("Interact");
                interactHold = true;
            }
            else
                interactButtonDown = false;
        }
        else
        {
            interactButtonDown = false;
            interactHold = false;
        }

        cancelButtonDown = rewiredPlayer.GetButtonDown("Cancel");
        cancelHold = rewiredPlayer.GetButton("Cancel");
        sprintButtonDown = rewiredPlayer.GetButtonDown("Sprint");
        sprintHold = rewiredPlayer.GetButton("Sprint");
        inspectButtonDown = rewiredPlayer.GetButtonDown("Inspect");
        inspectHold = rewiredPlayer.GetButton("Inspect");

        // ProcessButtonInput checks these in order: single tap, then double tap, then hold.
        delegateButtonSingleTap = rewiredPlayer.GetButtonSinglePressDown("Set Marker");
        delegateButtonDoubleTap = rewiredPlayer.GetButtonDoublePressDown("Set Marker", botDelegationDoubleTapSpeed);
        delegateHold = rewiredPlayer.GetButton("Set Marker");

        dialogue1Hold = rewiredPlayer.GetButton("Dialogue1");
        dialogue2Hold = rewiredPlayer.GetButton("Dialogue2");
        dialogue3Hold = rewiredPlayer.GetButton("Dialogue3");
        skipHold = rewiredPlayer.GetButton("Skip");
    }

    bool CheckIfMouseOverButton()
    {
        // Only raycasts when the mouse was the last active controller. Any UI hit under the cursor
        // counts, not only buttons.
        if (rewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Mouse)
        {
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;

            EventSystem.current.RaycastAll(eventData, raycastResults);

            if (raycastResults.Count > 0)
                return true;
        }

        return false;
    }
    public void ProcessMovementInput()
    {
        // For keyboard and controller movement that uses buttons or sticks
        if (player.floorCheck.state == FloorCheck.State.onFloor)
        {
            // Input x moves along the ship's forward axis and input y along its negative right
            // axis, so movement is relative to the ship rather than the world.
            if (moveVector.magnitude != 0)
            {
                Vector3 belowPlayerMoveVector;
                Vector3 sidewaysPlayerMoveVector;

                if (player.isWearingSpacesuit == false)
                {
                    // Step speed is moveSpeed × move skill multiplier × move buff × deltaTime. For
                    // example, 5 × 1.2 × 1 × 0.02 gives 0.12 per unit of axis input.
                    belowPlayerMoveVector = player.ship.transform.forward * (player.moveSpeed * player.playerExperience.moveModifier * player.buff.currentPlayerMoveBuffModifier) * Time.deltaTime * moveVector.x;
                    sidewaysPlayerMoveVector = -player.ship.transform.right * (player.moveSpeed * player.playerExperience.moveModifier * player.buff.currentPlayerMoveBuffModifier) * Time.deltaTime * moveVector.y;
                }
                else
                {
                    // Inside a spacesuit a flat interior speed is used, and skill and buff
                    // modifiers are ignored.
                    belowPlayerMoveVector = player.ship.transform.forward * player.spacesuitInteriorSpeed * Time.deltaTime * moveVector.x;
                    sidewaysPlayerMoveVector = -player.ship.transform.right * player.spacesuitInteriorSpeed * Time.deltaTime * moveVector.y;
                }

                // Face player in direction moving
                Quaternion newPlayerRotation = Quaternion.AngleAxis(Mathf.Atan2(-moveVector.y, moveVector.x) * Mathf.Rad2Deg, Vector3.up);
                // Turns toward an angle of atan2(-y, x), so input (0, 1) targets -90°. At
                // deltaTime 0.02 the factor is 0.2, so each step covers a fifth of the remaining
                // turn.
                transform.localRotation = Quaternion.Slerp(transform.localRotation, newPlayerRotation, Time.deltaTime * 10);

                // Firing the extinguisher stops the body but still lets it turn. Otherwise the
                // summed vector is clamped to the single-axis length, so diagonal input (1, 1)
                // moves at 1×, not about 1.41×.
                if (player.characterState == Character.State.firingExtinguisher)
                    player.rb.velocity = Vector2.zero;
                else
                {
                    // Move player in direction
                    player.rb.velocity = Vector3.ClampMagnitude(belowPlayerMoveVector + sidewaysPlayerMoveVector, player.moveSpeed * player.playerExperience.moveModifier * player.buff.currentPlayerMoveBuffModifier * Time.deltaTime);

                    // Only idle switches to walking, so states such as sprinting are left alone.
                    if (player.characterState == Character.State.idle)
                        player.ChangeCharacterState(Character.State.walking, false);
                }
            }
            else
            {
                // Releasing the stick only returns walking to idle, not other states.
                if (player.characterState == Character.State.walking)
                    player.ChangeCharacterState(Character.State.idle, false);
            }
        }
        else if (player.floorCheck.state == FloorCheck.State.inSpace)
        {
            // With no input these stay zero, so the AddForce below adds nothing and existing
            // momentum carries on.
            Vector3 belowPlayerMoveVector = Vector3.zero;
            Vector3 sidewaysPlayerMoveVector = Vector3.zero;

            if (moveVector.magnitude != 0)
            {
                if (player.characterState != Character.State.firingExtinguisher)
                {
                    // Swimming is set once and never while the Dead flag is on.
                    if (player.model.anim.GetBool("Swimming") == false && player.model.anim.GetBool("Dead") == false)
                        player.model.anim.SetBool("Swimming", true);

                    belowPlayerMoveVector = player.ship.transform.forward * player.spacesuitExteriorForce * Time.deltaTime * moveVector.x;
                    sidewaysPlayerMoveVector = -player.ship.transform.right * player.spacesuitExteriorForce * Time.deltaTime * moveVector.y;
                }
                else
                {
                    belowPlayerMoveVector = Vector3.zero;
                    sidewaysPlayerMoveVector = Vector3.zero;
                }

                // Face player in direction moving
                Quaternion newPlayerRotation = Quaternion.AngleAxis(Mathf.Atan2(-moveVector.y, moveVector.x) * Mathf.Rad2Deg, Vector3.up);
                transform.localRotation = Quaternion.Slerp(transform.localRotation, newPlayerRotation, Time.deltaTime * 10);
            }

            // In space, force is added each fixed step instead of setting velocity, so speed
            // builds up. Each push is clamped to spacesuitExteriorForce × deltaTime.
            player.rb.AddForce(Vector3.ClampMagnitude(belowPlayerMoveVector + sidewaysPlayerMoveVector, player.spacesuitExteriorForce * Time.deltaTime));
        }
    }

    void ProcessButtonInput()
    {
        // When frozen or paused, no button acts, and the delegate hold timer is neither advanced
        // nor reset.
        if (player.characterState != Character.State.frozen && GameController.I.isPaused == false)
        {
            // Interaction prompt button
            if (interactButtonDown == true)
            {
                // Only one target per press, in priority order: a nearby package (when hands are
                // empty), then a nearby interactable, then an interactable slot.
                if (player.primaryNearbyPackage != null && player.packageBeingCarried == null)
                {
                    player.primaryNearbyPackage.Pickup(player, null);
                }
                else if (player.primaryNearbyInteractable != null)
                {
                    // Carrying a toolbox to an interactable with health starts a repair
                    if (player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.toolbox && player.primaryNearbyInteractable.interactableHealth)
                        player.primaryNearbyInteractable.ChangeInteractableState(player, Interactable.State.beingRepaired);
                    else
                        player.primaryNearbyInteractable.ChangeInteractableState(player, Interactable.State.inUse);
                }
                else if (player.primaryNearbyInteractableSlot != null)
                {
                    player.primaryNearbyInteractableSlot.Activate(player);
                }
            }

            if (cancelButtonDown == true)
            {
                // A carried package is dropped only when the player is not repairing or using an
                // interactable.
                if (player.packageBeingCarried != null && player.characterState != Character.State.repairing && player.characterState != Character.State.usingInteractable)
                {
                    player.packageBeingCarried.Drop(player, player.packageDropPosition.position, false);
                }
                else if ((player.characterState == Character.State.usingInteractable && player.interactableBeingUsed.characterUsingObject == player) ||
                    player.characterState == Character.State.repairing && player.interactableBeingUsed.characterUsingObject == player)
                {
                    // Cancel ends the use only when this player is the one recorded as using the
                    // object.
                    player.interactableBeingUsed.Deactivate();
                }
                else if (player.interactableBeingUsed)
                {
                    // Fallback when the player still points at an interactable but is not its
                    // recorded user. The player is moved to the exit point if one exists, forced
                    // to idle, and a warning is logged.
                    if (player.interactableBeingUsed.characterExitPosition)
                    {
                        player.transform.position = player.interactableBeingUsed.characterExitPosition.position;
                    }

                    player.ChangeCharacterState(Character.State.idle, false);
                    Debug.LogWarning("Player still on interactable after pressing cancel: " + player.interactableBeingUsed);
                }
            }

            // The timer is reset and DelegateButtonReleased is called only on frames with no tap
            // and no hold.
            if (delegateButtonSingleTap == true)
                player.botDelegation.DelegateButtonDown();
            else if (delegateButtonDoubleTap == true)
                player.botDelegation.SwitchToNextCrewMember();
            else if (delegateHold == true)
            {
                // With the default 0.8 s at 60 frames per second, about 48 frames of holding pass
                // before DelegateButtonHeld fires. After that it is called on every held frame.
                botDelegationHoldTimer += Time.deltaTime;
                // Delegate once the button has been held long enough
                if (botDelegationHoldTimer >= botDelegationHoldDuration)
                    player.botDelegation.DelegateButtonHeld();
            }
            else
            {
                botDelegationHoldTimer = 0;
                player.botDelegation.DelegateButtonReleased();
            }

            // Run
            if (sprintButtonDown == true && player.floorCheck.state == FloorCheck.State.onFloor && player.packageBeingCarried == null && player.isWearingSpacesuit == false)
            {
                // Sprint starts only from idle or walking, outside the cooldown and with movement
                // input. The player must also be on the floor, carry no package and wear no
                // spacesuit.
                if (player.characterState == Character.State.idle || player.characterState == Character.State.walking)
                {
                    if (player.sprintCooldownActive == false && moveVector.magnitude != 0)
                        player.ChangeCharacterState(Character.State.sprinting_playerOnly, false);
                }
            }

            // The ability can be used only from idle or walking, and only when one is assigned.
            if (inspectButtonDown == true && player.ability != null)
            {
                if (player.characterState == Character.State.idle || player.characterState == Character.State.walking)
                {
                    player.ability.TryToUseAbility();
                }
            }
        }
    }

    public enum RumbleIntensity { high, medium, low }
    public enum RumbleDuration { high, medium, low }
    /// <summary>
    /// Maps the enums to the inspector values and applies them to every motor of every joystick
    /// that supports vibration. For example, medium and low with no custom duration gives strength
    /// 0.5 for 0.2 s. High, low and customDuration 2 gives strength 1 for 2 s.
    /// </summary>
    public void RumbleController(RumbleIntensity rumbleIntensity, RumbleDuration rumbleDuration, float customDuration = 0f)
    {
        // Nothing happens when rumble is turned off in the settings.
        if (SettingsController.I.rumbleControllers == false)
            return;

        float rumbleStrength = 0;
        switch (rumbleIntensity)
        {
            case RumbleIntensity.high:
                rumbleStrength = highRumbleIntensity;
                break;
            case RumbleIntensity.medium:
                rumbleStrength = mediumRumbleIntensity;
                break;
            case RumbleIntensity.low:
                rumbleStrength = lowRumbleIntensity;
                break;
            default:
                Debug.LogError("Rumble intensity not recognized");
                break;
        }
        float rumbleDurationStrength = 0;
        switch (rumbleDuration)
        {
            case RumbleDuration.high:
                rumbleDurationStrength = highRumbleDuration;
                break;
            case RumbleDuration.medium:
                rumbleDurationStrength = mediumRumbleDuration;
                break;
            case RumbleDuration.low:
                rumbleDurationStrength = lowRumbleDuration;
                break;
            default:
                Debug.LogError("Rumble duration not recognized");
                break;
        }

        // Any positive custom duration replaces the chosen preset. Zero or less keeps the preset.
        if (customDuration > 0)
            rumbleDurationStrength = customDuration;

        if (rewiredPlayer != null && rewiredPlayer.controllers.Joysticks.Count > 0)
        {
            for (int i = 0; i < rewiredPlayer.controllers.Joysticks.Count; i++)
            {
                if (rewiredPlayer.controllers.Joysticks[i].supportsVibration == true)
                {
                    for (int x = 0; x < rewiredPlayer.controllers.Joysticks[i].vibrationMotorCount; x++)
                    {
                        rewiredPlayer.controllers.Joysticks[i].SetVibration(x, rumbleStrength, rumbleDurationStrength);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Stops vibration on each of this player's joysticks that support it.
    /// </summary>
    public void StopRumble()
    {
        if (rewiredPlayer != null && rewiredPlayer.controllers.Joysticks.Count > 0)
        {
            for (int i = 0; i < rewiredPlayer.controllers.Joysticks.Count; i++)
            {
                if (rewiredPlayer.controllers.Joysticks[i].supportsVibration == true)
                {
                    for (int x = 0; x < rewiredPlayer.controllers.Joysticks[i].vibrationMotorCount; x++)
                    {
                        rewiredPlayer.controllers.Joysticks[i].StopVibration();
                    }
                }
            }
        }
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // The handler runs for any controller disconnect. It pauses only when this player has no
        // joysticks left and the game isn't already paused. So a player with no joysticks, such as
        // a keyboard player, pauses on any disconnect.
        if (rewiredPlayer != null && rewiredPlayer.controllers.joystickCount <= 0 && GameController.I.isPaused == false)
        {
            GameController.I.TogglePause(true);
        }
    }

    private void OnDisable()
    {
        // Unsubscribes under the same flag that Start used to subscribe.
        if (pauseOnControllerDisconnect == true)
            ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }
}
