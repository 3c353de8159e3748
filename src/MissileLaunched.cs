/*
 * Flies one pooled missile from its launcher to a world point and then returns it to the launcher.
 * Launch detaches both the missile and its target marker from their parents and starts flight.
 * Update then steers toward the marker, spins the mesh, moves forward, and calls TargetReached
 * once within range. After a countdown that stops while the game is paused, DisableMissile
 * re-parents the missile to its launcher and resets state. ReloadMissile, called by the launcher,
 * then places it in a tube. Each cycle needs the calls in that order.
 */
using UnityEngine;

public class MissileLaunched : MonoBehaviour
{
    [Header("Gameobjects")]
    [SerializeField]
    private GameObject targetDestinationGameobject;
    [SerializeField]
    private bool launched = false;
    [Header("VFX")]
    [SerializeField]
    private GameObject missileSmoke;
    [SerializeField]
    private GameObject missileLaunch;
    [SerializeField]
    private GameObject missileConnected;
    [SerializeField]
    public GameObject missileMesh;
    [Tooltip("How far away we need to be to consider the target reached")]
    [SerializeField]
    private float targetReachedDistance = 1;
    [SerializeField]
    private float missileLocalYRotateSpeed = 200;
    [Header("Reset")]
    [SerializeField]
    private float postExplosionResetTimer = 5;
    private float postExplosionResetTimerMax;
    [HideInInspector]
    public bool missileReadyForReload = true;
    private bool targetReached = false;
    private GameObject missileLauncherParent;

    [Header("Shot Flight Variables")]
    //Rotation
    [SerializeField]
    private float turnSpeed = 5.0f;
    [Tooltip("How quickly we accelerate towards maximum turn speed")]
    [Range(0f, 0.5f)]
    [SerializeField]
    private float turnSpeedRamp = 0.1f;
    private float currentTurnSpeed = 0;

    private Vector3 startPosition;
    private float flightSpeed;
    private float arcHeight = 0.0f;
    void Start()
    {
        // The reset countdown counts down in place, so its starting value is kept here to restore
        // it in DisableMissile.
        postExplosionResetTimerMax = postExplosionResetTimer;
        // Captured before any Launch, because Launch clears the parent; DisableMissile needs this
        // to return home, so the missile must start under its launcher.
        missileLauncherParent = transform.parent.gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (launched)
        {
            SmoothLookAt(targetDestinationGameobject.transform.position);
            missileMesh.transform.RotateAround(transform.position, transform.forward, Time.deltaTime * missileLocalYRotateSpeed);
            // Moves flightSpeed units per second along the current nose direction, so the path
            // curves only as fast as SmoothLookAt turns it.
            transform.position += transform.forward * Time.deltaTime * flightSpeed;
            // Flight itself does not check the pause flag; only the post-impact countdown below
            // does.
            if (Vector3.Distance(targetDestinationGameobject.transform.position, transform.position) < targetReachedDistance)
            {
                TargetReached();
            }
        }
        if(targetReached && !GameController.I.isPaused)
        {
            if(postExplosionResetTimer > 0)
            {
                postExplosionResetTimer -= Time.deltaTime;
            }
            else
            {
                DisableMissile();
            }
        }
    }

    //Custom lookat logic to allow smooother rotation
    private void SmoothLookAt(Vector3 target)
    {
        
        // Turn rate ramps up from zero over the flight: with turnSpeedRamp 0.1, currentTurnSpeed
        // gains 0.1 per second, so reaching turnSpeed 5 takes about 50 seconds of flight.
        Quaternion targetRotation = Quaternion.LookRotation(target - transform.position);
        if(currentTurnSpeed < turnSpeed) {
            currentTurnSpeed += (Time.deltaTime * turnSpeedRamp);
        }
        // Each frame covers a deltaTime*currentTurnSpeed fraction of the remaining angle; at 60
        // fps with currentTurnSpeed 1, about 1/60 of the gap closes per frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * currentTurnSpeed);
    }

    public void Launch(Vector3 targetPosition, float missileSpeed)
    {
        // The marker is detached so it stays fixed at the world target while the missile moves,
        // rather than riding along in its hierarchy.
        targetDestinationGameobject.transform.parent = null;
        targetDestinationGameobject.transform.rotation = Quaternion.Euler(Vector3.zero);
        targetDestinationGameobject.transform.localScale = new Vector3(1, 1, 1);
        targetDestinationGameobject.transform.position = targetPosition;
        missileMesh.layer = 12; //Collision layer so we know it's a turbo missile and can be shield detected
        missileSmoke.layer = 12; //Collision layer so we know it's a turbo missile and can be shield detected
        launched = true;
        missileReadyForReload = false;
        missileSmoke.SetActive(true);
        missileLaunch.SetActive(true);
        // Unparenting makes the flight independent of any later movement of the launcher.
        gameObject.transform.parent = null;
        flightSpeed = missileSpeed;
    }
    private void TargetReached()
    {
        launched = false;
        missileMesh.GetComponent<MeshRenderer>().enabled = false;
        missileConnected.SetActive(true);
        missileSmoke.SetActive(false);
        targetReached = true;
        // The marker is re-parented under the missile so it travels back with it, ready to be
        // detached again on the next Launch.
        targetDestinationGameobject.transform.parent = gameObject.transform;
    }

    public void DisableMissile()
    {
        transform.parent = missileLauncherParent.transform;
        // This only parks the missile at the launcher origin; the exact tube pose is applied later
        // by ReloadMissile.
        gameObject.transform.position = missileLauncherParent.transform.position;
        missileSmoke.SetActive(false);
        missileLaunch.SetActive(false);
        missileConnected.SetActive(false);
        targetReached = false;
        launched = false;
        postExplosionResetTimer = postExplosionResetTimerMax;
        missileReadyForReload = true;
        missileMesh.layer = 0; //Move back to default collision
        // Cleared so the next flight ramps its turn rate from zero again.
        currentTurnSpeed = 0;
    }

    /// <summary>
    /// Both values are local, so this must follow DisableMissile, which re-parents the missile to
    /// the launcher.
    /// </summary>
    public void ReloadMissile(Vector3 tubeResetPosition, Quaternion missileRotation)
    {
        missileMesh.GetComponent<MeshRenderer>().enabled = true;
        gameObject.transform.localPosition = tubeResetPosition;
        transform.localRotation = missileRotation;
        
    }
}
