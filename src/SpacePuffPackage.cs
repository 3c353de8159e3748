/*
 * A package that drifts and turns in space and, at random intervals, puffs. Its owner sends a puff
 * RPC that starts an animation and a timed end. PuffForce stops the package and pushes it
 * backward, or pushes the player carrying it, whose input stays off until EndPuff. While free, it
 * is held on the ship's horizontal plane; while carried, a line is drawn to the incinerator. When
 * incinerated, the score is credited to the last player who picked it up.
 */
using System.Linq;
using TarodevController;
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class SpacePuffPackage : Package
{
    [Header("Puffing")]
    [SerializeField]
    float delayBetweenPuffs = 4.0f;
    [SerializeField]
    float puffdelayVariance = 2.0f;
    [SerializeField]
    float puffForce = 10.0f;
    [SerializeField]
    float puffForceWhenCarried = 20.0f;
    [SerializeField]
    float puffEndTime = 2.0f;
    [SerializeField]
    ParticleSystem puffParticles;

    [Header("Movement")]
    [SerializeField]
    float moveSpeed = 10.0f;
    [SerializeField]
    float rotationSpeed = 10.0f;
    [SerializeField]
    float changeRotationDuration = 2.0f;

    [Header("SFX")]
    [EventRef]
    public string collectedSound = "";
    [EventRef]
    public string puffSound = "";

    [Header("Lines")]
    [SerializeField]
    LineRenderer line;

    [ReadOnly]
    [SerializeField]
    bool isPuffing;
    [Header("Debug")]
    [SerializeField]
    bool canPuff = true;

    /// <summary>
    /// Counts toward the next random heading change.
    /// </summary>
    float rotationTimer;
    Quaternion targetRotation;
    float puffTimer;
    float puffDuration;
    Ship playerShip;
    ItemCollectionManager collectionManager;
    PlayerController lastPlayerToCarryPackage;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The ship and manager are looked up once and kept across re-enables.
        if (!playerShip)
        {
            playerShip = GameController.I.variables.playerShip;
        }
        if (!collectionManager)
        {
            collectionManager = FindObjectOfType<ItemCollectionManager>();
        }
        // Starting the target at the current rotation means no turn happens until the first
        // heading change.
        targetRotation = transform.rotation;
        ResetPuffDuration();
    }

    private void FixedUpdate()
    {
        // Every changeRotationDuration seconds a new random yaw becomes the target.
        rotationTimer += Time.deltaTime;
        if (rotationTimer >= changeRotationDuration)
        {
            float randomRotationY = Random.Range(0.0f, 359.0f);
            targetRotation = Quaternion.Euler(0.0f, randomRotationY, 0.0f);
            rotationTimer = 0.0f;
        }

        if (isPuffing == false)
        {
            if (floorCheck.state == FloorCheck.State.inSpace)
            {
                Move();
            }
            // While canPuff is false, the timer keeps growing but no puff fires.
            puffTimer += Time.deltaTime;
            if (puffTimer >= puffDuration && canPuff)
            {
                Puff();
                ResetPuffDuration();
                puffTimer = 0.0f;
            }
        }
        else
        {
            // A carrier reaching the floor ends the puff early, which restores their input.
            if (characterHoldingPackage && characterHoldingPackage.floorCheck.state == FloorCheck.State.onFloor)
            {
                EndPuff();
            }
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (!characterHoldingPackage)
        {
            // The package's height in ship space is set to zero so a free package stays on the
            // ship's deck plane.
            Vector3 localPos = playerShip.transform.InverseTransformPoint(transform.position);
            localPos.y = 0.0f;
            transform.position = playerShip.transform.TransformPoint(localPos);
            line.gameObject.SetActive(false);
        }
        else
        {
            DrawLines();
        }
    }

    void Move()
    {
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
        // Speed grows by one unit per second along the facing direction, up to moveSpeed.
        rb.velocity = Vector3.ClampMagnitude(rb.velocity + transform.forward * Time.deltaTime, moveSpeed);
    }

    void ResetPuffDuration()
    {
        // For example, 4 seconds plus or minus 2 gives a wait of 2 to 6 seconds before the next
        // puff.
        float variance = Random.Range(-puffdelayVariance, puffdelayVariance);
        puffDuration = delayBetweenPuffs + variance;
    }

    void Puff()
    {
        // Only the owner decides when a puff happens. RpcTarget.All makes every client, the owner
        // included, run the puff.
        if (photonView.IsMine)
        {
            photonView.RPC("PuffSynced", RpcTarget.All);
        }
    }

    [PunRPC]
    void PuffSynced()
    {
        // The puff sound plays only while the package is carried.
        if (floorCheck.state == FloorCheck.State.beingCarried)
        {
            AudioController.I.PlayOneShot(puffSound, transform, Ship.Type.playerShip);
        }

        isPuffing = true;
        anim.SetTrigger("puff");
        // EndPuff runs after puffEndTime even if it already ran early; it only re-enables input
        // and clears the flag.
        Invoke("EndPuff", puffEndTime);
    }

    public void PuffForce()
    {
        // Zeroing velocity first makes the push an exact change. ForceMode.VelocityChange with a
        // force of 10 leaves the package moving at 10 units per second backward.
        rb.velocity = Vector3.zero;
        puffParticles.Play();
        if (!characterHoldingPackage)
        {
            rb.AddForce(-transform.forward * puffForce, ForceMode.VelocityChange);
        }
        else
        {
            PlayerController playerController = (PlayerController)characterHoldingPackage;
            // Only the client that owns the carrier moves them, and only while they float in
            // space. Their input stays off until EndPuff.
            if (playerController.photonView.IsMine && playerController.floorCheck.state == FloorCheck.State.inSpace)
            {
                playerController.input.inputEnabled = false;
                playerController.rb.AddForce(-transform.forward * puffForceWhenCarried, ForceMode.VelocityChange);
            }
        }
    }

    void EndPuff()
    {
        if (lastPlayerToCarryPackage)
        {
            lastPlayerToCarryPackage.input.inputEnabled = true;
        }
        isPuffing = false;
    }

    [PunRPC]
    override protected void PickupSynced(int characterPhotonID, int dispenserPhotonID)
    {
        base.PickupSynced(characterPhotonID, dispenserPhotonID);
        Character characterWhoPickedUp = null;
        if (characterPhotonID >= 0)
        {
            characterWhoPickedUp = PhotonView.Find(characterPhotonID).GetComponent<Character>();
        }
        // A negative ID leaves this null. The last carrier is kept for crediting on incineration
        // and for restoring input.
        lastPlayerToCarryPackage = (PlayerController)characterWhoPickedUp;
    }

    public override void AttachToShip()
    {
        base.AttachToShip();
        // Once attached, the package stops puffing and its animator stops.
        canPuff = false;
        anim.enabled = false;
    }

    public void Incinerate()
    {
        AudioController.I.PlayOneShot(collectedSound, transform, Ship.Type.none);
        // The manager receives this package's object along with the player to credit.
        collectionManager.UpdateItemCounts(1, lastPlayerToCarryPackage, gameObject);
    }

    void DrawLines()
    {
        Vector3 storageSlotPos = GameController.I.variables.playerShip.incinerator.transform.position;

        line.SetPosition(0, transform.position);
        // The line ends one unit above the incinerator.
        line.SetPosition(1, storageSlotPos + Vector3.up);
        line.gameObject.SetActive(true);
    }
}
