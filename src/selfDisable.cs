using UnityEngine;

/// <summary>
/// This script gets added to any object in Droneshavz In the main menu that needs a short lifespan.
/// </summary>

public class selfDisable : MonoBehaviour
{
    //seriallization of the duration of the objects life span
    [SerializeField] private float duration;
    /// <summary>
    /// Holds the inspector lifespan so each re-enable restarts the full duration.
    /// </summary>
    private float durationMax;
    private void Awake()
    {
        //sets the maximum duration to the objects starting inspector time
        durationMax = duration;
    }
    /// <summary>
    /// Awake runs before the first OnEnable, so durationMax is already set.
    /// </summary>
    private void OnEnable()
    {
        //upon instantiation, set the duration back to its max duration in case of pooling
        duration = durationMax;
    }

    void Update()
    {
        //This is an update check to run as long as the object is active and the duration is more than 0
        if (duration > 0 && gameObject.activeSelf)
        {
            duration -= Time.deltaTime;
        }
        else if (duration <= 0)
        {
            // Disabling stops Update; OnEnable restores the timer for the next use.
            gameObject.SetActive(false);
        }
    }
}
