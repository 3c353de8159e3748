/*
 * A carryable package that, on the master client, wanders in a turn that reverses periodically
 * while idle and can split once into a new package. Its state moves between inTransit (picked up),
 * idle (arrived or dropped) and aboutToMultiply. The master requests each change, and
 * ChangeTrubbleStateSynced applies it on every client by RPC. After enough idle time, with the
 * spawner still below its cap, the package waits multiplyingDuration, then creates a copy that
 * flies to the nearest landing point. Collection reports one decrement to the spawner's
 * ItemCollectionManager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using MoreMountains.Tools;
using FMODUnity;
using ExitGames.Client.Photon;
using Photon.Realtime;

public class TrubblePackage : Package
{   
    [Header("Movement")]
    [SerializeField]
    private float moveSpeed = 3;

    [SerializeField]
    private float rotationSpeed = 20;

    [SerializeField]
    private float directionFlipDuration = 2f;

    private bool turningRight = true;

    [SerializeField]
    private float multiplyingDuration = 5f;

    [SerializeField]
    private float idleDuration = 10f;

    [SerializeField]
    private float idleDurationVariance = 5f;

    [Header("Multiplying")]
    [SerializeField]
    private GameObject trubblePrefab;

    [SerializeField]
    private Animator trubbleAnim;

    [SerializeField]
    private ParticleSystem multiplyParticles;

    [Header("SFX")]
    [EventRef]
    public string collectedSound = "";

    [EventRef]
    public string splitSound = "";

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private TrubbleState trubbleState;

    [ReadOnly]
    public bool shouldMultiply = true;

    [ReadOnly]
    [SerializeField]
    private float idleTimer = 0;

    [ReadOnly]
    [SerializeField]
    private float multiplyingTimer = 0;

    [ReadOnly]
    [SerializeField]
    private float directionFlipTimer = 0;

    [ReadOnly]
    public SpacePackageSpawner spawner;

    [ReadOnly]
    [SerializeField]
    private bool isCollected;

    public enum TrubbleState
    {
        inTransit,
        idle, 
        aboutToMultiply
    }

    private PlayerController lastPlayerToCarryPackage;

    private ItemCollectionManager collectionManager;
    private PackageFlyToDestination flyToDestination;

    protected override void OnEnable()
    {
        base.OnEnable();

        //randomly vary the idle duration by the idleDurationVariance
        float randomVariance = Random.Range(-idleDurationVariance, idleDurationVariance);
        // For example, an idleDuration of 10 with a variance of 5 gives an idle time of 5 to 15
        // seconds.
        idleDuration += randomVariance;

        flyToDestination = GetComponent<PackageFlyToDestination>();
        // Arrival at the landing point switches the state to idle. ChangeTrubbleState ignores the
        // call on non-master clients.
        flyToDestination.arrivedEvent.AddListener(() => {ChangeTrubbleState(TrubbleState.idle);});
    }

    protected override void Update()
    {
        base.Update();

        // Everything below runs only on the master. Other clients learn state changes only through
        // the RPCs.
        if(!PhotonNetwork.IsMasterClient) return;

        if(trubbleState == TrubbleState.idle)
        {
            directionFlipTimer+= Time.deltaTime;
            // The turn reverses every directionFlipDuration seconds. At 2 seconds and 20 degrees
            // per second, the package sweeps about 40 degrees each way.
            if(directionFlipTimer > directionFlipDuration)
            {
                turningRight = !turningRight;
                directionFlipTimer = 0;
            }

            Move();

            if(shouldMultiply)
            {
                // idleTimer advances only while the spawner is spawning and below
                // maxPackagesToSpawn. At the cap the timer pauses rather than resetting.
                if(spawner && spawner.spawnPackages && spawner.packagesSpawned.Count < spawner.maxPackagesToSpawn)
                {
                    idleTimer += Time.deltaTime;

                    if(idleTimer > idleDuration)
                    {
                        ChangeTrubbleState(TrubbleState.aboutToMultiply);
                    }
                }    
            }
        }
        else if(trubbleState == TrubbleState.aboutToMultiply)
        {
            multiplyingTimer += Time.deltaTime;

            if(multiplyingTimer > multiplyingDuration)
            {
                // Multiply clears shouldMultiply, so each package reaches this point at most once.
                // MultiplySynced resets both timers.
                Multiply();
                ChangeTrubbleState(TrubbleState.idle);
            }
        }
    }

    private void Move()
    {
        if(turningRight)
        {
            transform.Rotate(0, rotationSpeed * Time.deltaTime, 0);
        }
        else
        {
            transform.Rotate(0, -rotationSpeed * Time.deltaTime, 0);
        }

        // The package moves along its own forward direction, so the turning above bends the path.
        transform.position += transform.forward * moveSpeed * Time.deltaTime;
    }

    [PunRPC]
    protected override void PickupSynced(int characterPhotonViewID, int dispenserPhotonViewID)
    {
        base.PickupSynced(characterPhotonViewID, dispenserPhotonViewID);

        Character characterComponent = null;

        // A negative ID means no character, which leaves lastPlayerToCarryPackage null. A found
        // character must be a PlayerController or the cast throws.
        if(characterPhotonViewID >= 0)
        {
            characterComponent = PhotonView.Find(characterPhotonViewID).GetComponent<Character>();
        }

        lastPlayerToCarryPackage = (PlayerController)characterComponent;

        ChangeTrubbleState(TrubbleState.inTransit);
    }

    [PunRPC]
    protected override void DropSynced(int playerDroppingID, Vector3 dropPosition, bool destroyOnDrop, bool throwOverShoulder) 
    {
        base.DropSynced(playerDroppingID, dropPosition, destroyOnDrop, throwOverShoulder);

        // A drop with destroyOnDrop leaves the state unchanged.
        if(!destroyOnDrop) ChangeTrubbleState(TrubbleState.idle);
    }

    public void ChangeTrubbleState(TrubbleState toState)
    {
        if(!PhotonNetwork.IsMasterClient) return;

        // A request for the current state is dropped before any RPC is sent.
        if(toState == trubbleState) return;

        photonView.RPC("ChangeTrubbleStateSynced", RpcTarget.All, (byte)toState);
    }

    [PunRPC]
    void ChangeTrubbleStateSynced(byte toStateByte)
    {
        TrubbleState toState = (TrubbleState)toStateByte;

        floorCheck.enabled = true;

        // Only idle and aboutToMultiply set canBePickedUp. Entering inTransit leaves the flag as
        // it was.
        if (toState != TrubbleState.inTransit) 
        {
            canBePickedUp = true;
        }

        if(toState == TrubbleState.aboutToMultiply)
        {
            trubbleAnim.SetBool("readyToMultiply", true);
        }
        else
        {
            trubbleAnim.SetBool("readyToMultiply", false);
        }

        // The state field is written on every client, the master included, only when this RPC
        // arrives.
        trubbleState = toState;
    }

    private void Multiply()
    {
        if(!PhotonNetwork.IsMasterClient) return;

        if(!GameController.I.variables.upgradeLandingPointParent) return;

        //find the closest landing point to the trubble so new trubble doesnt come flying out a building where it cant be picked up
        int closestTargetIndex = Random.Range(0, GameController.I.variables.upgradeLandingPointParent.childCount);
        float closestDistance = Mathf.Infinity;
        for(int i = 0; i < GameController.I.variables.upgradeLandingPointParent.childCount; i++)
        {
            float thisDistance = Vector3.Distance(transform.position, GameController.I.variables.upgradeLandingPointParent.GetChild(i).position);

            if(thisDistance < closestDistance)
            {
                closestTargetIndex = i;
                closestDistance = thisDistance;
            }
        }

        // The data order, spawner view ID then byte index, matches the reads in
        // TrubbleInstantiation. The copy uses the spawner's packagePrefab and appears at this
        // package's position.
        int newTrubbleID = PhotonNetwork.InstantiateRoomObject(spawner.packagePrefab.name, transform.position, Quaternion.identity, 0, new object[] {spawner.photonView.ViewID, (byte)closestTargetIndex}).GetComponent<PhotonView>().ViewID;

        // The copy's ID is sent so every client can mark it as non-multiplying.
        photonView.RPC("MultiplySynced", RpcTarget.All, new object[] {newTrubbleID});

        // Only the master reads shouldMultiply, so setting it here is enough to stop this package
        // from splitting again.
        shouldMultiply = false;
    }

    [PunRPC]
    void MultiplySynced(int newTrubblePhotonID)
    {
        // This local photonView belongs to the new copy, not to this package.
        PhotonView photonView = PhotonView.Find(newTrubblePhotonID);

        if(photonView != null)
        {
            photonView.GetComponent<TrubblePackage>().shouldMultiply = false;
        }

        idleTimer = 0;
        multiplyingTimer = 0;

        if(multiplyParticles)
        {
            multiplyParticles.Play();
        }

        AudioController.I.PlayOneShot(splitSound, transform, Ship.Type.playerShip);

        if(!collectionManager)
        {
            collectionManager = spawner.GetComponentInChildren<ItemCollectionManager>();
        }

        // A split counts as one more item, with no player or object credited.
        collectionManager.UpdateItemCounts(1, null, null);
    }
    
    public void Incinerate()
    {
        AudioController.I.PlayOneShot(collectedSound, transform, Ship.Type.none);
        CollectTrubble();
    }

    void CollectTrubble()
    {
        // isCollected makes the decrement happen once, whether it is reached through Incinerate or
        // OnDisable.
        if(isCollected) return;

        if(!collectionManager)
        {
            collectionManager = spawner.GetComponentInChildren<ItemCollectionManager>();
        }

        // The count is credited to the last carrier, which is null if no PlayerController ever
        // picked the package up.
        collectionManager.UpdateItemCounts(-1, lastPlayerToCarryPackage, this.gameObject);

        isCollected = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Disabling a package counts as collecting it.
        CollectTrubble();
        
        if(spawner) spawner.packagesSpawned.Remove(this);

        flyToDestination.arrivedEvent.RemoveListener(() => {ChangeTrubbleState(TrubbleState.idle);});
    }
}
