/*
 * A networked pickup that characters carry, drop, and that can dissolve away. Pickup and Drop send
 * RPCs to all clients via the server, so every client applies PickupSynced and DropSynced in the
 * same relayed order. DropAndDestroy goes to all clients, and only the owner calls
 * PhotonNetwork.Destroy. Both the floor timeout in Update and the space self-destruct in
 * DetachFromShip go through DissolveOut, which starts a synced coroutine that plays the dissolve
 * and then calls DropAndDestroy. While characterHoldingPackage is set, LateUpdate pins the package
 * to the carrier's hand, and the timeout and new pickups are blocked.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

// Base class for pickups. Cleans up the pickup, updates number of active pickups, and destroys itself
public class Package : MonoBehaviourPun
{
    /// <summary>
    /// RepairPulse reads this value to decide whether a carried toolbox or upgrade lets a player
    /// use it while it is uncharged.
    /// </summary>
    public enum Type
    {
        ammo, toolbox, extinguisher, spacesuit, character, spacePuff, upgrade, shopItem, lootBox, none, bomb, mod, characterBuff, trubble, doubloon, rune
    }

    [Header("Package Attributes")]
    [Tooltip("What package type the instance of the object is")]
    [SerializeField]
    private Type _packageType;
    public Type packageType
    {
        get { return _packageType; }
    }

    [Tooltip("Adjust position of the package when in a player's hand")]
    [SerializeField]
    private Vector3 carryingPositionOffset = new Vector3( 0, 0, 0 );
    [Tooltip( "Adjust rotation of the package when in a player's hand" )]
    [SerializeField]
    private Vector3 carryingRotationOffset = new Vector3( -90, 0, 0 );
    [Tooltip("Separate non-trigger collider for physics so they don't fly through walls, disabled while being carried")]
    public Collider colliderForPhysics;
    [Tooltip("Which gameobject should be moved when this package is carried/dropped")]
    public Transform gameObjectToMove;
    [Tooltip("If a player highlights this package, where should the highlight be positioned (leave blank to default to package's position)")]
    public Transform highlightPosition;
    [Tooltip("If this package is created due to a mod, list mod here")]
    public Mod modForSpecialProperties;
    [Tooltip("Should the package's photon ownership be transfered to the player that picks it up")]
    [SerializeField]
    private bool transferPhotonOwnership = true;

    [Header("Timing Out")]
    [Tooltip("Whether the package times out if left on the floor")]
    [SerializeField]
    private bool timesOut = true;
    [Tooltip("How long after being left on the floor does the package timeout and go back to the dispenser")]
    [SerializeField]
    private float timeoutDuration = 60f;
    [Tooltip("Whether or not the pacakge self destructs when dropped in space")]
    [SerializeField]
    private bool selfDestructInSpace = true;

    [Tooltip("How long after being detached from the ship before the package self-destructs")]
    public float spaceSelfDestructTime = 3f;
    [Tooltip("Sound when package is picked up")]
    [EventRef]
    public string pickUpSound = "";
    [Tooltip("Sound when package is dropped")]
    [EventRef]
    public string dropSound = "";
    [Header("SFX")]
    [Tooltip("Sound played when the package is spawned")]
    [EventRef]
    public string packageAppearSound;

    [Header("Debug")]
    [ReadOnly]
    public Dispenser dispenserThatSpawnedPackage;
    [ReadOnly]
    public HelperBotLauncher helperBotLauncherThatSpawnedPackage;
    [ReadOnly]
    public BombLauncher bombLauncherThatSpawnedPackage;
    [ReadOnly]
    public Character characterHoldingPackage;
    [ReadOnly]
    public bool canBePickedUp = true;
    [ReadOnly]
    public float timeOutTimer = 0;

    // props
    private FloorCheck _floorCheck;
    /// <summary>
    /// Looked up lazily and cached. If no FloorCheck exists, the lookup repeats on every access and
    /// returns null, which callers check for.
    /// </summary>
    public FloorCheck floorCheck
    {
        get
        {
            if(_floorCheck == null)
            {
                _floorCheck = GetComponent<FloorCheck>();
            }
            return _floorCheck;
        }
    }
    [HideInInspector]
    public Ship ship;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    protected CharacterShaderController[] dissolveComponents;
    [HideInInspector]
    public Rigidbody rb;
    [HideInInspector]
    public PickupEvent pickupEvent;

    // Bot targetting
    private BotTarget _botTarget;
    public BotTarget botTarget
    {
        get
        {
            if (_botTarget == null)
            {
                _botTarget = GetComponent<BotTarget>();
            }
            return _botTarget;
        }
    }

    private IEnumerator returnToDispenserCoroutine;
    /// <summary>
    /// Non-null while a dissolve is pending or running. Update and DetachFromShip use it to avoid
    /// starting a second one, and a pickup cancels it.
    /// </summary>
    private IEnumerator dissolvingOutCoroutine;

    /// <summary>
    /// Pooled objects are re-enabled rather than re-created. Components are cached only on the
    /// first enable, but the timer, pickup flag and dissolve shaders are reset on every enable.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Caching out components
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        if (dissolveComponents == null)
        {
            dissolveComponents = GetComponentsInChildren<CharacterShaderController>();
        }
        if (!rb)
        {
            rb = GetComponent<Rigidbody>();
        }
        if(highlightPosition == null)
        {
            highlightPosition = transform;
        }
        if(gameObjectToMove == null)
        {
            gameObjectToMove = transform;
        }

        // Resets for object pooling
        timeOutTimer = 0;
        canBePickedUp = true;

        if(dissolveComponents.Length > 0)
        {
            for(int i = 0; i < dissolveComponents.Length; i++)
            {
                dissolveComponents[i].Reset();
            }
        }
    }
    /// <summary>
    /// Start runs once per component lifetime, so re-enabling a pooled package does not replay the
    /// appear sound.
    /// </summary>
    private void Start()
    {
        AudioController.I.PlayOneShot(packageAppearSound, transform);
    }
    /// <summary>
    /// Only a package lying unheld on a ship of type none accumulates timeout. Every client counts,
    /// but only the owner starts the dissolve, and only once, since the coroutine reference stays
    /// set until the dissolve finishes or the package is picked up.
    /// </summary>
    protected virtual void Update()
    {
        if (timesOut && characterHoldingPackage == null)
        {
            if (ship && ship.shipType == Ship.Type.none)
            {
                timeOutTimer += Time.deltaTime;
                if (photonView.IsMine && timeOutTimer >= timeoutDuration)
                {
                    // Dissolve the package if nobody is carrying it
                    if (dissolvingOutCoroutine == null)
                    {
                        DissolveOut(0);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs after animation each frame, so the package tracks the animated hand position using the
    /// same formula as ToggleBeingCarried.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if(characterHoldingPackage != null)
        {
            gameObjectToMove.transform.position = characterHoldingPackage.model.packageCarryingPosition.position +  characterHoldingPackage.transform.TransformVector(carryingPositionOffset); 
            gameObjectToMove.transform.rotation = characterHoldingPackage.transform.rotation * Quaternion.Euler(carryingRotationOffset);
        }
    }

    /// <summary>
    /// Requires canBePickedUp, a walking, sprinting, idle or spacewalking state, and that neither
    /// the player nor the package is already holding or held.
    /// </summary>
    protected virtual bool PlayerCanPickUp(PlayerController player)
    {
        
        if (canBePickedUp)
        {
            if (player.characterState == Character.State.walking || player.characterState == Character.State.sprinting_playerOnly || player.characterState == Character.State.idle || player.characterState == Character.State.spacewalking_playerOnly)
            {
                if (player.packageBeingCarried == null && characterHoldingPackage == null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Re-evaluated every physics step while the player overlaps. Eligibility changes, such as the
    /// player grabbing something else, move this package in or out of nearbyPackages, and the
    /// Contains check prevents duplicates.
    /// </summary>
    protected virtual void OnTriggerStay(Collider collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        { 
            PlayerController player = collision.GetComponent<PlayerController>();
            if (player)
            {
                if (PlayerCanPickUp(player))
                {
                    if (!player.nearbyPackages.Contains(this))
                    {
                        player.nearbyPackages.Add(this);
                    }
                }
                else
                {
                    // Remove if player cant pick up this package
                    if (player.nearbyPackages.Contains(this))
                    {
                        player.nearbyPackages.Remove(this);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Leaving the trigger always drops the package from the player's candidates, whatever its
    /// eligibility.
    /// </summary>
    protected virtual void OnTriggerExit(Collider collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerController player = collision.GetComponent<PlayerController>();
            if (player)
            {
                if (player.nearbyPackages.Contains(this))
                {
                    player.nearbyPackages.Remove(this);
                }
            }
        }
    }

    /// <summary>
    /// Empty hook that subclasses may override.
    /// </summary>
    public virtual void AttachToShip()
    {        
    }
    /// <summary>
    /// Only the owner starts the self-destruct, after spaceSelfDestructTime seconds, and not if a
    /// dissolve is already underway.
    /// </summary>
    public virtual void DetachFromShip()
    {
        // No detach events if there's no oxygen
        if(ship && ship.health.healthSlider.oxygenMeter != null && !ship.health.healthSlider.oxygenMeter.shipHasOxygen)
        {
            return;
        }

        // Object instance detached from ship in space
        // Self-Destruct after a time
        if (photonView.IsMine && selfDestructInSpace)
        { 
            // Dissolving is already coroutining
            if(dissolvingOutCoroutine == null)
            {
                DissolveOut(spaceSelfDestructTime);
            }
        }
    }

    /// <summary>
    /// The RPC reaches every client, including this one, so all of them play the dissolve.
    /// Ownership is then handed to the master client, so the owner-only destroy at the end runs
    /// there.
    /// </summary>
    public void DissolveOut(float delayBeforeDissolve)
    {
        photonView.RPC("DissolveOutAfterDelaySynced", RpcTarget.All, delayBeforeDissolve);

        // Transfer ownership so Master Client can be the one to change it
        if (photonView.IsMine)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                photonView.TransferOwnership(PhotonNetwork.MasterClient);
            }
        }
    }
    [PunRPC]
    public void DissolveOutAfterDelaySynced(float delayBeforeDissolve)
    {
        // A second dissolve RPC restarts the coroutine with the new delay instead of running two
        // dissolves in parallel.
        if(dissolvingOutCoroutine != null) StopCoroutine(dissolvingOutCoroutine);
        dissolvingOutCoroutine = DissolveOutCo(delayBeforeDissolve);
        StartCoroutine(dissolvingOutCoroutine);
    }

    IEnumerator DissolveOutCo(float delayBeforeDissolve)
    {
        if(spaceSelfDestructTime > 0)
        {
            yield return new WaitForSeconds(delayBeforeDissolve);
        }
        canBePickedUp = false;
        if (dispenserThatSpawnedPackage)
        {
            // The dispenser's place is freed as the dissolve starts; forgetting the dispenser keeps
            // DropAndDestroy below from lowering the count a second time.
            dispenserThatSpawnedPackage.UpdateActivePackageCount(dispenserThatSpawnedPackage.activePackageCount - 1);
            dispenserThatSpawnedPackage = null;
        }

        // The wait uses the first shader's dissolveDuration. With no shaders, the package is
        // destroyed right after the delay.
        if (dissolveComponents.Length > 0)
        {
            for(int i = 0; i < dissolveComponents.Length; i++)
            {
                dissolveComponents[i].ToggleDissolve(true);
            }
            yield return new WaitForSeconds(dissolveComponents[0].dissolveDuration);
        }

        DropAndDestroy();
        dissolvingOutCoroutine = null;
        yield return null;
    }
    
    /// <summary>
    /// A null character or dispenser is encoded as view ID -1. Sending via the server gives all
    /// clients one order, so when two characters grab at once, the guard in PickupSynced lets only
    /// the first one win.
    /// </summary>
    public virtual void Pickup(Character character, Dispenser collectedFromDispenser = null)
    {
        int characterID = -1;
        if(character != null)
        {
            characterID = character.photonView.ViewID;
        }
        int dispenserID = -1;
        if(collectedFromDispenser != null)
        {
            dispenserID = collectedFromDispenser.photonView.ViewID;
        }
        photonView.RPC("PickupSynced", RpcTarget.AllViaServer, characterID, dispenserID);
        
    }
    [PunRPC]
    protected virtual void PickupSynced(int characterPhotonViewID, int dispenserPhotonViewID)
    {
        // Exit if an earlier rpc already picked up the package
        if (!canBePickedUp || characterHoldingPackage != null) return;

        Character character = null;
        if(characterPhotonViewID >= 0)
        {
            character = PhotonView.Find(characterPhotonViewID).GetComponent<Character>();
        }

        // Invoke the puikcup event in case a room is listening for package pickups
        pickupEvent.Invoke(character);

        if (dispenserPhotonViewID >= 0)
        {
            dispenserThatSpawnedPackage = PhotonView.Find(dispenserPhotonViewID).GetComponent<Dispenser>();
        }
        // Transfer ownership
        if (transferPhotonOwnership && !photonView.IsMine && character && character.photonView.IsMine)
        {
            photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
        }
        // Drop other package. Every client runs this pickup, so each drops it locally rather than
        // sending its own destroying drop to all.
        if(character && character.packageBeingCarried && character.packageBeingCarried != this)
        {
            character.packageBeingCarried.DropSynced(-1, character.packageBeingCarried.transform.position, true, false);
        }
        // Stop checking floor
        if (floorCheck && floorCheck.pushCoroutine != null) StopCoroutine(floorCheck.pushCoroutine);
        // Reset timeout
        timeOutTimer = 0;
        // Set the FloorCheck mode
        if (floorCheck) floorCheck.ChangeState(FloorCheck.State.beingCarried);
        // Take out any self-destruct activity
        if (dissolvingOutCoroutine != null)
        {
            StopCoroutine(dissolvingOutCoroutine);
            dissolvingOutCoroutine = null;
        }

        /////////////////////
        // PICK UP THE PACKAGE
        if (character != null)
        {
            // characterHoldingPackage must be set before ToggleBeingCarried, which reads the
            // carrier's transform.
            this.characterHoldingPackage = character;
            
            characterHoldingPackage.ToggleCarryingPackage(this);

            // Remove from nearby packages
            if(characterHoldingPackage as PlayerController)
            {
                ((PlayerController)characterHoldingPackage).primaryNearbyPackage = null;
            }

            // The drop position is ignored when carrying.
            ToggleBeingCarried(true, characterHoldingPackage.model.packageCarryingPosition, Vector3.zero);

            // For player, remove interact highlight
            if(characterHoldingPackage as PlayerController)
            {
                ((PlayerController)characterHoldingPackage).ToggleInteractionHighlight(false, null);
            }
        }
        else
        {
            Debug.LogError("Package picked up but no player or bot assigned");
        }
        // Sound effect
        if (ship)
        {
            AudioController.I.PlayOneShot(pickUpSound, transform, ship.shipType);
        }
    }
    
    /// <summary>
    /// Carrying mode needs characterHoldingPackage to be set already. Drop mode ignores
    /// packageCarryingPosition, so callers pass null.
    /// </summary>
    public void ToggleBeingCarried(bool beingCarried, Transform packageCarryingPosition, Vector3 dropPosition)
    {
        // Stop checking floor
        if(floorCheck) floorCheck.shouldCheckFloor = !beingCarried;
        if (colliderForPhysics != null)
        {
            colliderForPhysics.enabled = !beingCarried;
        }

        if (beingCarried)
        {
            // Reactivates the object in case it was inactive before being picked up.
            gameObject.SetActive(true);
            // Move the gameObjectToMove for carrying position
            gameObjectToMove.transform.position = packageCarryingPosition.position + characterHoldingPackage.transform.TransformVector(carryingPositionOffset);
            gameObjectToMove.transform.rotation = characterHoldingPackage.transform.rotation * Quaternion.Euler(carryingRotationOffset);
        }
        else
        {
            // Move the gameObjectToMove to dropped position
            gameObjectToMove.transform.position = dropPosition;
            // Dropped packages always land upright, whatever their carried rotation was.
            gameObjectToMove.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// On receiving clients, the dropping player's own packageDropPosition replaces
    /// customDropPosition whenever that player's view is found.
    /// </summary>
    public void Drop( PlayerController playerDropping, Vector3 customDropPosition, bool throwOverShoulder = false )
    {
        int playerPhotonID = -1;
        if (playerDropping != null)
        {
            playerPhotonID = playerDropping.photonView.ViewID;
        }

        photonView.RPC( "DropSynced", RpcTarget.AllViaServer, playerPhotonID, customDropPosition, false, throwOverShoulder );
    }

    public void DropAndDestroy()
    {
        // This uses RpcTarget.All rather than via the server, so the local client applies the
        // destroying drop immediately at the current position.
        photonView.RPC("DropSynced", RpcTarget.All, -1, transform.position, true, false);
    }

    // customDropPosition is the position sent from the Character Controller
    [PunRPC]
    protected virtual void DropSynced( int playerDroppingID, Vector3 customDropPosition, bool destroyOnDrop, bool throwOverShoulder )
    {
        
        if ( playerDroppingID >= 0 )
        {
            PhotonView playerPhotonView = PhotonView.Find( playerDroppingID );
            if ( playerPhotonView != null )
            {
                PlayerController playerController = playerPhotonView.GetComponent<PlayerController>();
                if ( playerController != null )
                {
                    customDropPosition = playerController.packageDropPosition.position;
                }
            }
        }

        if (customDropPosition == Vector3.zero)
        {
            customDropPosition = transform.position;
        }

        if (throwOverShoulder && anim)
        {
            anim.SetTrigger("overShoulder");
        }
        // Stop checking floor
        if (floorCheck && floorCheck.pushCoroutine != null) StopCoroutine(floorCheck.pushCoroutine);
        // Stop return to dispenser coroutine
        if (returnToDispenserCoroutine != null) StopCoroutine(returnToDispenserCoroutine);
        // Drop running from whatever character is holding it
        if (characterHoldingPackage != null)
        {
            // Releasing the carrier before ToggleBeingCarried clears the character's hold on every
            // client, even when the package is about to be destroyed.
            characterHoldingPackage.ToggleCarryingPackage(null);
            characterHoldingPackage = null;
        }
        
        ToggleBeingCarried(false, null, customDropPosition);
        
        // Destroy package
        if (destroyOnDrop)
        {
            // This decrement only happens if the dissolve path has not already cleared the
            // dispenser.
            if (dispenserThatSpawnedPackage)
            {
                dispenserThatSpawnedPackage.UpdateActivePackageCount(dispenserThatSpawnedPackage.activePackageCount - 1);
            }
            // Only the owner issues the network destroy, which removes the object for every
            // client.
            if (photonView != null && photonView.IsMine)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
        else
        {
            // Add the drop sound
            if (ship) AudioController.I.PlayOneShot(dropSound, transform, ship.shipType);
        }
    }

    /// <summary>
    /// Zeroing velocities stops a re-enabled pooled package from resuming its old motion.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (rb)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

}
