/*
 * Runs a loot crate's break-apart effect and removes the crate afterwards. On each enable it
 * disables the crate collider, pushes nearby rigidbodies outward, records piece scales, and asks
 * the LootBox to spawn its upgrades, ship mods and shop items. Update then lets the pieces fly for
 * preFadeDuration seconds, shrinks each one until it hides, and, once fullDisableDuration has
 * passed, has the master client destroy the networked loot box.
 */
using System.Collections.Generic;
using UnityEngine;

public class lootCrateExplosion : MonoBehaviour
{
    public LootBox lootBox;
    public GameObject fracturedGOToDisable;
    public BoxCollider boxCollider;
    public GameObject[] pieces;
    public float shrinkDuration;

    public float radius = 5;
    public float power = 10;
    public float preFadeDuration = 2;
    public float fullDisableDuration = 6;


    private Vector3 size = Vector3.one;
    private float finalDesiredScale;
    public Vector3[] objectSize;
    private List<Vector3> pieceStartingLocalPositions = new List<Vector3>();
    private List<Quaternion> piecesStartingLocalRotations = new List<Quaternion>();
    private float preFadeTimer = 0;
    private float disableTimer = 0;

    void OnEnable()
    {
        // Starting poses are recorded only on the first enable; later enables find the lists
        // already filled.
        if(pieceStartingLocalPositions.Count <= 0)
        {
            SetStartingPositions();
        }
        // Explode runs first so objectSize exists before Update reads it.
        Explode();

        lootBox.SpawnUpgrades();
        lootBox.SpawnShipMods();
        lootBox.SpawnShopItems();
    }

    void Update()
    {
        if (this.gameObject.activeSelf)
        {
            disableTimer += Time.deltaTime;
            preFadeTimer += Time.deltaTime;
            if (preFadeTimer >= preFadeDuration)
            {
                for (int i = 0; i < pieces.Length; i++)
                {
                    // Each axis moves 1/shrinkDuration per second: with shrinkDuration 2, a piece
                    // at scale 1 loses 0.5 per second.
                    objectSize[i].x = Mathf.MoveTowards(objectSize[i].x, finalDesiredScale, (1f / (shrinkDuration)) * Time.deltaTime);
                    objectSize[i].y = Mathf.MoveTowards(objectSize[i].y, finalDesiredScale, (1f / (shrinkDuration)) * Time.deltaTime);
                    objectSize[i].z = Mathf.MoveTowards(objectSize[i].z, finalDesiredScale, (1f / (shrinkDuration)) * Time.deltaTime);
                    pieces[i].transform.localScale = objectSize[i];

                    // A piece hides as soon as any one axis reaches the target, even if the other
                    // axes are still larger.
                    if (objectSize[i].x <= finalDesiredScale || objectSize[i].y <= finalDesiredScale || objectSize[i].z <= finalDesiredScale)
                    {
                        pieces[i].SetActive(false);
                    }
                }
            }
        }

        if(disableTimer >= fullDisableDuration)
        {
            lootBox.photonView.isRuntimeInstantiated = false;
            // Only the master client destroys the loot box, which removes it for every client.
            if (lootBox != null && Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                Photon.Pun.PhotonNetwork.Destroy(lootBox.gameObject);
            }
            
        }
        
    }

    void Explode()
    {
        // The crate collider is turned off so it does not block the pieces caught in the blast.
        boxCollider.enabled = false;

        Vector3 explosionPos = transform.position;
        Collider[] colliders = Physics.OverlapSphere(explosionPos, radius);
        foreach (Collider hit in colliders)
        {
            Rigidbody rb = hit.GetComponent<Rigidbody>();

            // The upward modifier of 3 lifts pieces as well as pushing them outward.
            if (rb != null)
                rb.AddExplosionForce(power, explosionPos, radius, 3.0F);
        }
        // Current piece scales are copied here, and Update shrinks from them.
        objectSize = new Vector3[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            objectSize[i] = pieces[i].transform.localScale;
        }
    }

    void SetStartingPositions()
    {
        for(int i=0; i < pieces.Length; i++)
        {
            pieceStartingLocalPositions.Add(pieces[i].transform.localPosition);
            piecesStartingLocalRotations.Add(pieces[i].transform.localRotation);
        }

    }

}
