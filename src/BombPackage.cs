/*
 * Moves a bomb package through idle, charging and exploding states, and keeps clients in step by
 * having the view owner send each change as an RPC. A projectile hit asks for the charging state.
 * Charging makes the bomb pickable, moves it under the target ship's package parent, and starts a
 * flashing coroutine whose gaps shrink as the charge rises. At full charge, and when not in space,
 * the bomb explodes. A destroying drop resets it to idle, disabling asks for idle, and while a
 * local player carries it a line points toward the incinerator.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using FMODUnity;

public class BombPackage : Package
{
    [Header("Flashing")]
    [SerializeField] MeshRenderer flashingMesh;
    [SerializeField] Material defaultMeshMat, alarmMeshMat;
    [Tooltip("Particle system that controls the pulse that eminates from the bomb while it's charging")]
    [SerializeField] ParticleSystem radiusParticlePulse;
    [Tooltip("How long the bomb charges for before going off")]
    [SerializeField] float chargeDuration = 30f;
    /// <summary>
    /// Gap before the first alarm flash. Each later gap is this value times the charge still left,
    /// so 3 seconds at 50 percent charge gives 1.5 seconds.
    /// </summary>
    [SerializeField] float startingFlashDuration = 3f;
    [Tooltip("Sound played in increasing frequency as bomb charges")]
    [EventRef]
    public string chargingSound;

    [Header("Line To Incinerator")]
    [SerializeField] LineRenderer line;

    [Header("Debug")]
    [ReadOnly] public BombState currentState;
    [Range(0f, 1f)]
    [ReadOnly] [SerializeField] float currentChargePercent = 0;

    BombExplosion explosionComponent;
    BombProjectile projectile;
    /// <summary>
    /// The running Flash enumerator, kept so it can be stopped. It is null when no flash is
    /// running.
    /// </summary>
    IEnumerator flashCoroutine = null;

    #region States
    public enum BombState { idle, charging, exploding };
    #endregion

    #region Setups
    protected override void OnEnable()
    {
        base.OnEnable();

        if(!projectile)
        {
            projectile = GetComponent<BombProjectile>();
        }
        // A projectile hit requests charging through ChangeBombState, so the owner check and the
        // bounce rule apply to it.
        projectile.hitEvent.AddListener(() => ChangeBombState(BombState.charging));

        if(!explosionComponent)
            explosionComponent = GetComponent<BombExplosion>();
        
        // A new bomb cannot be picked up until it starts charging.
        canBePickedUp = false;
    }

    void Start()
    {
        chargeDuration *= ScenarioController.I.currentScenario.bombDuration;
    }
    #endregion

    protected override void Update()
    {
        base.Update();

        if (currentState == BombState.charging)
        {
            // Each frame adds deltaTime divided by chargeDuration, clamped to 0..1. With a 15
            // second duration the charge reaches 1 after 15 seconds of charging.
            currentChargePercent = Mathf.Clamp(currentChargePercent + Time.deltaTime / chargeDuration, 0f, 1f);

            // A full bomb in space does not explode. It stays in charging and is checked again
            // every frame until its floor check reports another state.
            if (currentChargePercent >= 1f && floorCheck.state != FloorCheck.State.inSpace)
            {
                ChangeBombState(BombState.exploding);
            }
        }

        // The line is hidden whenever the bomb is not carried. DrawLines shows it only for a
        // locally owned player carrier.
        if (floorCheck.state == FloorCheck.State.beingCarried)
        {
            DrawLines();
        }
        else
        {
            line.gameObject.SetActive(false);
        }
    }

    #region State Changes
    public void ChangeBombState(BombState toState)
    {
        // Repeated requests are ignored, and only the view owner sends a change. Other clients
        // hear about it through the RPC.
        if (currentState == toState)
            return;

        if (!photonView.IsMine)
            return;

        // On the player ship, if its bounce controller asks for it, the bomb is bounced instead of
        // starting to charge, and no state RPC goes out.
        if (toState == BombState.charging && ship != null && ship.shipType == Ship.Type.playerShip && ship.bombBounceController && ship.bombBounceController.nextBombShouldBounce)
        {
            ship.bombBounceController.BounceBomb(this);
            return;
        }

        // The state goes out as a byte to all clients, the sender included, and each of them runs
        // ChangeBombStateSynced.
        photonView.RPC("ChangeBombStateSynced", RpcTarget.All, (byte)toState);
    }

    [PunRPC]
    void ChangeBombStateSynced(byte toStateByte)
    {
        // Values outside the enum fall to the default branch, which logs them.
        BombState toState = (BombState)toStateByte;

        switch(toState)
        {
            case BombState.idle:
                StopFlashCoroutine();
                currentChargePercent = 0f;
                canBePickedUp = false;
                // The ship is refreshed from the current parent so that later player-ship and
                // incinerator checks use the ship the bomb now sits on.
                ship = GetComponentInParent<Ship>();
                break;
            case BombState.charging:
                // Charging turns the floor check back on, since DropSynced turns it off for a
                // destroying drop.
                floorCheck.enabled = true;
                canBePickedUp = true;
                if (projectile.targetShip)
                {
                    transform.parent = projectile.targetShip.packagesParent;
                }
                else
                {
                    Debug.LogError("Bomb projectile has no target ship");
                }
                // Any flash still running is stopped first, so only one Flash enumerator is ever
                // active.
                if (flashCoroutine != null)
                {
                    StopCoroutine(flashCoroutine);
                }
                flashCoroutine = Flash();
                StartCoroutine(flashCoroutine);
                ship = GetComponentInParent<Ship>();
                break;
            case BombState.exploding:
                StopFlashCoroutine();
                explosionComponent.Explode();
                break;
            default:
                Debug.LogError("Bomb state not recognized: " + toState);
                break;
        }
        // Stored on every client, so each one advances the charge in its own Update while the
        // state is charging.
        currentState = toState;
    }
    #endregion

    #region Drops
    /// <summary>
    /// A destroying drop that is not an over-shoulder throw resets the bomb to idle and disables
    /// its floor check before the base drop. An over-shoulder throw always reaches the base drop
    /// with destroyOnDrop false.
    /// </summary>
    [PunRPC]
    protected override void DropSynced(int playerDroppingID, Vector3 dropPosition, bool destroyOnDrop, bool throwOverShoulder)
    {
        if(destroyOnDrop && !throwOverShoulder)
        {
            // Calls the synced handler directly rather than sending the RPC, because DropSynced
            // already runs on each client. 0 is the idle value.
            ChangeBombStateSynced(0);
            floorCheck.enabled = false;
        }
        
        // throwing over shoulder is used for when a bot is deliberately dropping a bomb onto the incinerator... no need to bounce it if we do that
        if (!throwOverShoulder)
        {
            base.DropSynced(playerDroppingID, dropPosition, destroyOnDrop, throwOverShoulder);
        }
        else
        {
            base.DropSynced(playerDroppingID, dropPosition, false, throwOverShoulder);
        }

        
    }
    #endregion

    #region Flashing & Charging
    /// <summary>
    /// Switches the mesh between the default and alarm materials. Each loop waits a gap that
    /// shrinks as charge rises, then shows the alarm for 0.3 seconds; once charge reaches 1 the
    /// mesh returns to default. At 80 percent charge with a 3 second start, the gap is 0.6 seconds.
    /// </summary>
    IEnumerator Flash()
    {
        flashingMesh.sharedMaterials = new Material[1] { alarmMeshMat };
        
        // A single wait object is reused for every highlighted phase.
        WaitForSeconds higlightedDuration = new WaitForSeconds(.3f); 

        while(currentChargePercent < 1)
        {
            flashingMesh.sharedMaterials = new Material[1] { defaultMeshMat };

            float flashDuration = startingFlashDuration * (1f - currentChargePercent);
            yield return new WaitForSeconds(flashDuration);

            flashingMesh.sharedMaterials = new Material[1] { alarmMeshMat };

            // The sound and the pulse play only on the player ship, and the sound is skipped when
            // no event is set.
            if (ship && ship.shipType == Ship.Type.playerShip)
            {
                if (chargingSound != "")
                {
                    AudioController.I.PlayOneShot(chargingSound, transform, Ship.Type.playerShip);
                }
                if(radiusParticlePulse)
                {
                    radiusParticlePulse.Play();
                }
            }

            yield return higlightedDuration;
        }

        flashingMesh.sharedMaterials = new Material[1] { defaultMeshMat };

        flashCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Stops any running flash and restores the default material, so the idle and exploding states
    /// never keep the alarm look.
    /// </summary>
    void StopFlashCoroutine()
    {
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }
        flashCoroutine = null;
        flashingMesh.sharedMaterials = new Material[1] { defaultMeshMat }; 
    }
    #endregion

    #region Line Renderer
    void DrawLines()
    {
        // Only a carrier whose view is local draws the line. Bots and remote players leave it as
        // it is.
        if (characterHoldingPackage == null || !characterHoldingPackage.photonView.IsMine)
            return;

        if (!(characterHoldingPackage is PlayerController))
            return;

        if (ship == null || ship.incinerator == null)
            return;

        line.SetPosition(0, transform.position);
        // The end point sits one unit above the incinerator's position.
        line.SetPosition(1, ship.incinerator.transform.position + Vector3.up);
        line.gameObject.SetActive(true);
    }
    #endregion

    /// <summary>
    /// Requests idle on disable. ChangeBombState drops the request on non-owners or when the bomb
    /// is already idle.
    /// </summary>
    protected override void OnDisable()
    {
        ChangeBombState(BombState.idle);
        base.OnDisable();
    }
}
