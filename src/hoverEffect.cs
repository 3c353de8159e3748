using UnityEngine;

/// <summary>
/// This script gets added to any object that needs the motion of a pickup in Droneshavz.
/// </summary>

public class hoverEffect : MonoBehaviour
{
    // Start local instance of all variables needed for movement
    [Tooltip("The top distance it will offset by in both directions : Low Values for randomization (Set to equal values for no randomization)")]
    public Vector3 amplitudeLow;
    [Tooltip("High Values for randomization")]
    public Vector3 amplitudeHigh;
    [Header("Hover Variables")]
    [Tooltip("Toggles the movement function on and off")]
    public bool hoverEffectActive = true;

    [Header("Time Variables")]
    [Tooltip("Sets a high and low range to randomize the direction changes")]
    public Vector2 amplitudeChangesPerSecond;

    [Header("Rotation Variables")]
    [Tooltip("Toggles the rotation function on and off")]
    public bool rotationActive = true;
    [Tooltip("How frequently the rotation values will change per second (Leave at 0 to rotate continuously, 1 = 1 second, 2 = 2 seconds etc.)")]
    public Vector2 rotationChangesPerSecond;
    [Tooltip("Low Values for randomization (Set to equal values for no randomization)")]
    public Vector3 rotationDegreesPerSecondLow;
    [Tooltip("High Values for randomization")]
    public Vector3 rotationDegreesPerSecondHigh;
    [Tooltip("If True this will make the rotation rock back and forth instead of just going one way and then resetting to flatten out")]
    public bool rotateAroundStart;

    [Header("Randomized Outputs (READ ONLY DO NOT SET)")]
    [Tooltip("READ ONLY - Don't set it wont do anything")]
    [ReadOnly][SerializeField]private Vector3 amplitude;
    [Tooltip("READ ONLY - Don't set it wont do anything")]
    [ReadOnly][SerializeField] private float directionChange;
    [Tooltip("READ ONLY - Don't set it wont do anything")]
    [ReadOnly][SerializeField] private Vector3 rotationDegreesPerSecond;
    [Tooltip("READ ONLY - Don't set it wont do anything")]
    [ReadOnly][SerializeField] private float rotationChangesPerSecMax;
    [ReadOnly][SerializeField] private float rotationChangesPerSec;

    private int rotationChange = 0;
    private Vector3 temporaryPosition;
    private Vector3 startingPosition;

    private void Awake()
    {
        startingPosition = gameObject.transform.localPosition;
    }

    //this moves the movements position back to its starting position on enable so it doesnt fly off when restarting
    private void OnEnable()
    {
        // Awake runs before the first OnEnable, so startingPosition is already set here.
        gameObject.transform.localPosition = startingPosition;
    }

    // Randomizes variables at start
    void Start()
    {
        // Used as the frequency in Hover. Sin(t*π*f) has a period of 2/f seconds, so f = 1 gives
        // one full bob every 2 seconds.
        directionChange = Random.Range(amplitudeChangesPerSecond.x, amplitudeChangesPerSecond.y);
        amplitude = new Vector3(Random.Range(amplitudeLow.x, amplitudeHigh.x), Random.Range(amplitudeLow.y, amplitudeHigh.y), Random.Range(amplitudeLow.z, amplitudeHigh.z));
        rotationDegreesPerSecond = new Vector3(Random.Range(rotationDegreesPerSecondLow.x, rotationDegreesPerSecondHigh.x), Random.Range(rotationDegreesPerSecondLow.y, rotationDegreesPerSecondHigh.y), Random.Range(rotationDegreesPerSecondLow.z, rotationDegreesPerSecondHigh.z));
        rotationChangesPerSec = Random.Range(rotationChangesPerSecond.x, rotationChangesPerSecond.y);
        // A positive interval selects flip mode (rotationChange ±1); zero or less means continuous
        // rotation.
        if (rotationChangesPerSec > 0)
        {
            rotationChange = 1;
            rotationChangesPerSecMax = rotationChangesPerSec;
        }
        else
        {
            rotationChange = 0;
        }
        if (rotateAroundStart)
        {
            // The max is stored before halving, so only the first swing is half length. An
            // interval of 2 gives 1 second, then 2 seconds each way, keeping the rocking centred
            // on the start orientation.
            rotationChangesPerSec = (rotationChangesPerSec / 2);
        }
    }

    // Random amounts at run
    void Update()
    {
        // Also runs when no GameController exists, since the null check passes.
        if (!GameController.I || !GameController.I.isPaused)
        {
            if (hoverEffectActive)
                Hover();

            if (rotationActive)
                Rotate();
        }
    }

    void Rotate()
    {
        //when a rotation change interval is set the rotation flips direction each interval, otherwise it rotates continuously
        if (rotationActive && rotationChange != 0)
        {
            //thiss controls how often the changes for the rotation happens so not every frame
            if (rotationChangesPerSec >= 0)
            {
                rotationChangesPerSec -= Time.deltaTime;
            }
            else
            {
                // Once the countdown drops below zero, the timer refills and the rotation
                // direction flips.
                rotationChangesPerSec = rotationChangesPerSecMax;
                rotationChange *= -1;
            }

            transform.Rotate((Time.deltaTime * rotationDegreesPerSecond * rotationChange));
        }
        else
        {
            transform.Rotate((Time.deltaTime * rotationDegreesPerSecond));
        }
    }

    void Hover()
    {
        //this offsets the object along each axis by a sine wave over time
        temporaryPosition = startingPosition;
        // The position is rebuilt from startingPosition every frame, so offsets never accumulate.
        temporaryPosition.x += Mathf.Sin(Time.fixedTime * Mathf.PI * directionChange) * amplitude.x;
        temporaryPosition.y += Mathf.Sin(Time.fixedTime * Mathf.PI * directionChange) * amplitude.y;
        temporaryPosition.z += Mathf.Sin(Time.fixedTime * Mathf.PI * directionChange) * amplitude.z;
        transform.localPosition = temporaryPosition;
    }
}
