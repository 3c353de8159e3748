using Photon.Pun;
using UnityEngine;
using FMODUnity;
using TMPro;

/// <summary>
/// Drives the bot delegation aiming mode. A screen-space crosshair is raycast into the world, and
/// the hovered interactable or package is tracked. Every delegation choice is sent to all clients
/// as photon view IDs.
/// </summary>
public class PlayerBotDelegation : MonoBehaviourPun
{
    [Header("Selector")]
    [SerializeField] private RectTransform crosshair;
    [SerializeField] private Transform selectorVisual;
    [Tooltip("Layers to check with raycast that ignores any trigger colliders")]
    [SerializeField] private LayerMask layerMaskIgnoreTriggers;
    [SerializeField] private MeshRenderer selectorMesh;
    [SerializeField] private Material[] selectorPlayerColorMats;
    [SerializeField] private LineRenderer line;
    [SerializeField] private Material defaultLineColor;
    [SerializeField] private Material[] playerLineColors;
    [Tooltip("How fast the delegation selection aiming indicator moves")]
    [SerializeField] private float selectorMoveSpeed = 300f;
    [Tooltip("Sound played when a player tries to delegate an interactable that's not able to be delegated")]
    [EventRef] public string delegationErrorSound;

    [Header("Debug")]
    [Tooltip("Whether the visual selector for choosing a target is currently active")]
    [ReadOnly] public bool delegationSelectorActive = false;
    [Tooltip("The interactable the selector is currently over (if any)")]
    [ReadOnly] [SerializeField] private Interactable currentSelectorInteractable;
    [Tooltip("The package the selector is currently over (if any)")]
    [ReadOnly] [SerializeField] private Package currentSelectorPackage;

    private PlayerController player;
    private Camera cam;
    private Canvas crosshairCanvas;
    private float lastYPosition = 0f;
    private Material[] selectorDefaultMats;
    RaycastHit hit;
    Ray ray;
    Material[] mats;

    [HideInInspector] public ShipCrewController crewController;

    private void OnEnable() 
    {
        if(!player)
        {
            player = GetComponent<PlayerController>();
        }

        if(!cam)
        {
            cam = Camera.main;
        }

        if(!crosshairCanvas)
        {
            crosshairCanvas = crosshair.GetComponentInParent<Canvas>();
        }

        if(!crewController)
        {
            crewController = GetComponentInParent<ShipCrewController>();
        }

        // The default materials are captured only once, so the selector can always revert from
        // player-coloured materials to the originals.
        if(selectorDefaultMats == null)
        {
            selectorDefaultMats = selectorMesh.sharedMaterials;
        }

        // A separate working array is reused each frame. Only its entries are replaced, so its
        // length always matches the mesh's material count.
        mats = selectorMesh.sharedMaterials;
    }

    private void FixedUpdate() 
    {
        // Crosshair input is read here in FixedUpdate, so Time.deltaTime in
        // UpdateCrosshairPosition is the fixed step. At a 0.02 step and 300 speed, a full stick
        // moves the crosshair 6 canvas units per step.
        if(delegationSelectorActive)
        {
            // Move selector / crosshair
            if(player.input.rewiredPlayer.controllers.GetLastActiveController().type != Rewired.ControllerType.Joystick)
            {
                // If using keyboard and mouse together 
                if(player.input.moveVector.magnitude != 0 && SettingsController.I.keyboardAiming)
                {
                    // If using keyboard or controller
                    UpdateCrosshairPosition(false);
                }
                else if(player.input.rewiredPlayer.controllers.hasMouse && Cursor.visible)
                {
                    // If just using mouse
                    UpdateCrosshairPosition(true);
                }
            }
            else if(player.input.moveVector.magnitude != 0)
            {
                // If just using keyboard or controller
                UpdateCrosshairPosition(false);
            }

            // Move indicator
            ray = cam.ScreenPointToRay(crosshair.position);

            // Trigger colliders are ignored so pickup and proximity zones don't catch the marker
            // before the solid object behind them.
            if(Physics.Raycast(ray, out hit, Mathf.Infinity, layerMaskIgnoreTriggers, QueryTriggerInteraction.Ignore))
            {
                selectorVisual.position = hit.point;
                // Remembered so that when the ray misses, the marker stays on a horizontal plane
                // at the last hit height instead of jumping.
                lastYPosition = hit.point.y;

                // Check for interactable or package collider
                Interactable interactableHit = hit.collider.GetComponentInParent<Interactable>();
                Package packageHit = hit.collider.GetComponentInParent<Package>();
                // An interactable is checked before a package, so a collider under both selects
                // the interactable. Interactables also need canBeDelegatedToBots, while a package
                // only needs a bot target.
                if(interactableHit && interactableHit.botTarget && interactableHit.botTarget.canBeDelegatedToBots)
                {
                    for(int i = 0; i < mats.Length; i++)
                    {
                        // playerId indexes the colour arrays, so it must be below
                        // selectorPlayerColorMats.Length and playerLineColors.Length.
                        mats[i] = selectorPlayerColorMats[player.playerId];
                    }

                    selectorMesh.sharedMaterials = mats;
                    currentSelectorInteractable = interactableHit;
                    currentSelectorPackage = null;
                    DrawLine(true);
                }
                else if(packageHit && packageHit.botTarget)
                {
                    for(int i = 0; i < mats.Length; i++)
                    {
                        mats[i] = selectorPlayerColorMats[player.playerId];
                    }

                    selectorMesh.sharedMaterials = mats;
                    currentSelectorPackage = packageHit;
                    currentSelectorInteractable = null;
                    DrawLine(true);
                }
                else
                {
                    selectorMesh.sharedMaterials = selectorDefaultMats;
                    currentSelectorInteractable = null;
                    currentSelectorPackage = null;
                    DrawLine(false);
                }
            }
            else
            {
                // On a miss the marker is projected onto the remembered floor height and nothing
                // counts as hovered.
                selectorVisual.position = CalculatePositionFromPlane(ray);
                selectorMesh.sharedMaterials = selectorDefaultMats;
                currentSelectorInteractable = null;
                currentSelectorPackage = null;
                DrawLine(false);
            }
        }
    }

    /// <summary>
    /// anchoredPosition is in canvas units, so the screen bounds are divided by the canvas scale
    /// factor. At 1920 pixels wide with scale 2, x is clamped to 0..960. The mouse path instead
    /// writes pixel coordinates to the world position directly.
    /// </summary>
    private void UpdateCrosshairPosition(bool syncToMousePosition)
    {
        // Convert anchored position into 3d vector
        Vector3 pos = crosshair.anchoredPosition;

        if(syncToMousePosition)
        {
            // Sync position to the mouse
            pos = Input.mousePosition;
            crosshair.position = pos;
        }
        else
        {
            // Update 3d vector position 
            pos += new Vector3(player.input.moveVector.x * selectorMoveSpeed * Time.deltaTime, player.input.moveVector.y * selectorMoveSpeed * Time.deltaTime, 0); 

            // Constrain values within bounds of screen width/height
            pos.x = Mathf.Clamp(pos.x, 0, Screen.width / crosshairCanvas.scaleFactor);
            pos.y = Mathf.Clamp(pos.y, 0, Screen.height / crosshairCanvas.scaleFactor);

            // Update anchor pos with new values
            crosshair.anchoredPosition = pos;
        }
    }

    private void DrawLine(bool playerSpecificColor)
    {
        if(!playerSpecificColor)
        {
            line.sharedMaterial = defaultLineColor;
        }
        else
        {
            line.sharedMaterial = playerLineColors[player.playerId];
        }

        // The line runs from the player to the marker and is redrawn every step while selecting.
        line.SetPosition(0, transform.position);
        line.SetPosition(1, selectorVisual.position);
    }

    /// <summary>
    /// A press toggles the nearest target. If it is already delegated it is cleared; otherwise it
    /// goes to the active crew member. A nearby interactable takes precedence over a nearby
    /// package. With nothing nearby, the active crew member's target is cleared.
    /// </summary>
    public void DelegateButtonDown()
    {
        if(crewController == null)
        {
            return;
        }

        if(player.primaryNearbyInteractable != null && player.primaryNearbyInteractable.botTarget)
        {
            if(player.primaryNearbyInteractable.botTarget.canBeDelegatedToBots)
            {
                // Found an interactable that can be used by bots, attempt to delegate it
                if(player.primaryNearbyInteractable.botTarget.isDelegationTarget) // Interactable is already a delegation target, so remove it
                {
                    ToggleDelegationTarget(false, player.primaryNearbyInteractable.botTarget, null);
                }
                else
                {
                    // Interactable is free for delegation, set it as the new target
                    ToggleDelegationTarget(true, player.primaryNearbyInteractable.botTarget, crewController.currentlyActiveCrewMember);
                }

                return;
            }
            else
            {
                // Found an interactable, but it can't be used by a bot
                AudioController.I.PlayOneShot(delegationErrorSound, transform, Ship.Type.playerShip);

                return;
            }
        }
        else if(player.primaryNearbyPackage != null && player.primaryNearbyPackage.botTarget)
        {
            // Found a package, attempt to delegate it
            if(player.primaryNearbyPackage.botTarget.isDelegationTarget) // Package is already a delegation target, so remove it
            {
                ToggleDelegationTarget(false, player.primaryNearbyPackage.botTarget, null);
            }
            else
            {
                // Package is free for delegation, set it as the new target
                ToggleDelegationTarget(true, player.primaryNearbyPackage.botTarget, crewController.currentlyActiveCrewMember);
            }

            return;
        }

        // Didn't find an interactable or package, so delegate nothing instead
        ToggleDelegationTarget(false, null, crewController.currentlyActiveCrewMember);
    }

    /// <summary>
    /// Aiming only opens while idle or walking. Any other state closes an open selector.
    /// </summary>
    public void DelegateButtonHeld()
    {
        if(player.characterState != Character.State.idle && player.characterState != Character.State.walking)
        {
            // Not able to aim due to being in invalid player state
            if(delegationSelectorActive)
            {
                ToggleDelegationSelector(false);
            }

            return;
        }

        // Open delegation selection mode
        if(!crewController)
        {
            return;
        }

        if(!delegationSelectorActive)
        {
            // The active crew member's current target is cleared before aiming starts. If the
            // release happens over nothing, the crew member is left with no target.
            ToggleDelegationTarget(false, null, crewController.currentlyActiveCrewMember);
            ToggleDelegationSelector(true);
        }
    }

    /// <summary>
    /// On release, the hovered target, if any, is committed, then the selector closes.
    /// </summary>
    public void DelegateButtonReleased()
    {
        if(delegationSelectorActive && crewController)
        {
            if(currentSelectorInteractable)
            {
                // Selector is hovering over an interactable, set it as the target for delegation
                ToggleDelegationTarget(true, currentSelectorInteractable.botTarget, crewController.currentlyActiveCrewMember);
            }
            else if(currentSelectorPackage)
            {
                // Selector is hovering over a package, set it as the target for delegation
                ToggleDelegationTarget(true, currentSelectorPackage.botTarget, crewController.currentlyActiveCrewMember);
            }

            ToggleDelegationSelector(false);
        }
    }

    /// <summary>
    /// An ID of -1 means "none" for either argument. AllViaServer makes every client, including the
    /// sender, run the change in the order the server relays it.
    /// </summary>
    public void ToggleDelegationTarget(bool on, BotTarget target, Bot crewMemberToDelegateTo)
    {
        // Locate specific photon views
        int targetID = -1;
        if(target != null)
        {
            targetID = target.photonView.ViewID;
        }

        int botID = -1;
        if(crewMemberToDelegateTo != null)
        {
            botID = crewMemberToDelegateTo.photonView.ViewID;
        }

        // Call RPC to all clients
        photonView.RPC("ToggleDelegationTargetSynced", RpcTarget.AllViaServer, new object[] {on, targetID, botID});
    }

    /// <summary>
    /// Runs on every client, and ID lookups are skipped for -1.
    /// </summary>
    [PunRPC] void ToggleDelegationTargetSynced(bool on, int targetPhotonID, int botPhotonID)
    {
        // Find the delegation target and bot using the photon view ID
        BotTarget target = null;
        if(targetPhotonID >= 0)
        {
            target = PhotonView.Find(targetPhotonID).GetComponent<BotTarget>();
        }

        BotDelegationModule botModule = null;
        if(botPhotonID >= 0)
        {
            botModule = PhotonView.Find(botPhotonID).GetComponent<BotDelegationModule>();
        }

        // Remove any existing targets that match the new delegation target
        if(player.ship.botController.bots.Count > 0 && target)
        {
            for(int i = 0; i < player.ship.botController.bots.Count; i++)
            {
                if(player.ship.botController.bots[i].favoriteTarget == target)
                {
                    // Found a bot with an existing delegation on this target, so clear it
                    player.ship.botController.bots[i].delegationModule.RemoveDelegationTargetSynced();
                }
            }

            // Remove health tag chevron
            if(target.interactable && target.interactable.interactableHealth && target.interactable.interactableHealth.isDelegationAimTarget)
            {
                target.interactable.interactableHealth.ToggleBotDelegationTarget(false);
            }
        }

        // Assign the bot's new delegation target
        if(botModule != null)
        {
            // Clear any existing favorite and mode
            botModule.RemoveDelegationTargetSynced();

            // Find and assign new delegation target (if one is being set, if not we just stop here)
            if(on && target) 
            {
                // Targets on another ship are assigned even when canBeDelegatedToBots is false.
                if(target.canBeDelegatedToBots || target.ship != player.ship) // Check if target can be delegated to bots (some targets are only for auto-equip)
                {
                    botModule.SetDelegationTarget(target);
                }
            }
        }
    }

    private void ToggleDelegationSelector(bool on)
    {
        if(on)
        {
            // Set crosshair pos based on player's position in world space
            crosshair.anchoredPosition = cam.WorldToScreenPoint(transform.position) / crosshairCanvas.scaleFactor;

            // Snap selector to player position
            selectorVisual.position = transform.position;
            DrawLine(false);
        }
        else
        {
            // Only the interactable is cleared here. The package field is overwritten by the next
            // selector step before it is read again.
            currentSelectorInteractable = null;
        }

        // Line visuals
        line.gameObject.SetActive(on);

        // Selector / indicator visuals
        selectorVisual.gameObject.SetActive(on);

        delegationSelectorActive = on;
    }

    /// <summary>
    /// The plane passes through y = lastYPosition. If the ray is parallel to it or points away, the
    /// marker falls back to (0, y, 0).
    /// </summary>
    private Vector3 CalculatePositionFromPlane(Ray ray)
    {
        // Calculate the position to place the selector marker
        Vector3 pos = new Vector3(0, lastYPosition, 0);
        Plane plane = new Plane(Vector3.up, pos);
        float distance = 0;

        // If ray hits plane, then update pos
        if(plane.Raycast(ray, out distance))
        {
            pos = ray.GetPoint(distance);
        }
        
        return pos;
    }

    /// <summary>
    /// The crew controller is looked up on the player's ship on each call rather than using the
    /// cached crewController.
    /// </summary>
    public void SwitchToNextCrewMember()
    {
        if(player && player.ship)
        {
            player.ship.GetComponent<ShipCrewController>().SwithToNextCrewMember();
        }
    }
}
