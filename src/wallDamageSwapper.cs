using UnityEngine;

/// <summary>
/// This script gets added to any wall object in Droneshavz that needs the broken up wall animation during the daytime scene.
/// </summary>

public class wallDamageSwapper : MonoBehaviour
{
    [Header("Useful Math Variables")]
    [Range(0, 2)]
    public float sidewaysExplosionVariance = .3f;
    [Range(0, 4000)]
    public float explosionStrength = 700f;
    [Header("Damage Location Pieces")]
    //serial instantiation of all the pieces of the wall that need to break apart
    public Rigidbody[] wallLocationPieces;
    [Header("Broken Wall Pieces Disable Section")]
    [Tooltip("How long it will take before the wall chunks vanish after an explosion")]
    public float brokenWallDisableTimerMax;
    private float brokenWallDisableTimer;

    private bool wallFullyRepaired;

    //instantiating an extra location to hold where all the wall chunks should be at run
    private Vector3[] wallLocationPiecesOriginal;

    private bool broken;

    private void Awake()
    {
        //reseeds the random generator so the pieces scatter differently each run
        Random.InitState(System.DateTime.Now.Millisecond);

        //Debug to make sure wall resets itself properly if it doesnt receive a time from the player.
        if (brokenWallDisableTimerMax <= 0)
        {
            // Falls back to 5 seconds when no positive timer is set.
            brokenWallDisableTimerMax = 5f;
        }

        //Holds initial wall chunk locations
        StoreWallOriginalLocations();
    }

    /// <summary>
    /// Enabling explodes the wall and OnDisable repairs it, so toggling the object runs the whole
    /// break and repair cycle.
    /// </summary>
    private void OnEnable()
    {
        //when broken is enabled by the player interacting with the script mid play, "break" the wall.
        explodeWall();
    }

    void Update()
    {
        //Wont do anything unless the wall is broken, but this keeps the chunks from sticking around.
        if (broken)
            brokenWallDisabler();
    }

    //this counts down and removes the wall pieces when their timer expires in which they become inactive.
    void brokenWallDisabler()
    {
        // This only counts down while broken is set.
        brokenWallDisableTimer -= Time.deltaTime;
        if (broken && brokenWallDisableTimer <= 0)
        {
            for (int wi = 0; wi < wallLocationPieces.Length; wi++)
            {
                wallLocationPieces[wi].gameObject.SetActive(false);
            }
            // Clearing broken stops the countdown; the pieces stay hidden until repairWall
            // reactivates them.
            broken = false;
        }
    }

    /// <summary>
    /// Captured in Awake before any force is applied, so repairWall restores the unbroken layout.
    /// </summary>
    void StoreWallOriginalLocations()
    {
        //sets length for the Vector array to all teh local wall pieces
        wallLocationPiecesOriginal = new Vector3[wallLocationPieces.Length];

        //for all the wall pieces in the instantiated node component, log their local positions in the storage variable
        for (int wi = 0; wi < wallLocationPieces.Length; wi++)
        {
            wallLocationPiecesOriginal[wi] = wallLocationPieces[wi].transform.localPosition;
        }
    }

    /// <summary>
    /// Needs a parent transform, whose forward sets the blast direction.
    /// </summary>
    public void explodeWall()
    {

        //grabs the forward vector of the parent object
        Vector3 wallForward = transform.parent.forward;

        //sets the explosion disable counter back to what it is set in the instantiation
        brokenWallDisableTimer = brokenWallDisableTimerMax;

        //Sets a flag to count down, then removes the wall chunks when the timer expires
        broken = true;

        //used to debug that there is no wall pieces present
        if (wallLocationPieces.Length != 0)
        {
            //for every wall piece instantiated in the Serial grab, apply a random set of sideways and forward forces from same origin point
            for (int wi = 0; wi < wallLocationPieces.Length; wi++)
            {
                // With variance .3, x and z each fall in [-0.3, 0.3]. Scaled by a strength of 700,
                // that gives up to ±210 sideways on top of 700 forward.
                Vector3 wallSideways = new Vector3(Random.Range(-sidewaysExplosionVariance, sidewaysExplosionVariance), 0, Random.Range(-sidewaysExplosionVariance, sidewaysExplosionVariance));
                wallLocationPieces[wi].AddForce((wallForward + wallSideways) * explosionStrength);
            }
        }
    }

    public void repairWall()
    {

        //debug to make sure there are wall pieces
        if (wallLocationPieces.Length != 0) 
        {
            //for every wall piece instantiated, set all velocities to 0 while placing the pieces back to their origin locations
            for (int wi = 0; wi < wallLocationPieces.Length; wi++)
            {
                if (!wallLocationPieces[wi].gameObject.activeSelf)
                {
                    wallLocationPieces[wi].gameObject.SetActive(true);
                }
                // Velocities are zeroed so the restored pieces do not keep the explosion's
                // momentum.
                wallLocationPieces[wi].velocity = Vector3.zero;
                wallLocationPieces[wi].angularVelocity = Vector3.zero;
                wallLocationPieces[wi].transform.localPosition = wallLocationPiecesOriginal[wi];
            }
        }

        broken = false;
    }

    //when the wall node chunk is disabled by trigger or remains from previous uses repair the wall
    private void OnDisable()
    {
        repairWall();
    }


}
