using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Electricity : MonoBehaviour
{
    #region Variables

    //Serialized
    #region Serialized


    [Header("Visuals")]

    [Tooltip("Gameobject that houses the electricity's trail so it can be seen moving between interactables")]
    [SerializeField] GameObject trailParticles;

    #endregion

    [Header("Damage")]

    [Tooltip("How long between each time electrified interactables take 1 damage")]
    [Range(0, 10)]
    public float delayBetweenDealingDamage = 2;

    //Movement
    #region Movement

    [Header("Movement")]
    [Tooltip("How far away can the electricity jump to another interactable")]
    [Range(0, 30)]
    [SerializeField] float electrifyRadius = 15;

    [Tooltip("How fast the electricity moves between interactables")]
    [SerializeField] float movementSpeed = 20;
    
    [Tooltip("How close to the target interactable does the electricity need to be before it is considered at its destination")]
    [SerializeField] float destinationReachedDistance = 0.2f;

    #endregion

    //Jumping
    #region Jumping

    [Header("Jumping")]
    [Tooltip("How long after an interactable needs repair before the electricity jumps to another")]
    [Range(0, 10)]
    public float delayBeforeElectricityJumps = 3;

    [Tooltip("How many times electricity will jump")]
    [SerializeField] int maxJumps = 2;

    #endregion

    #endregion

    //Debug
    #region Debug

    //Jumping
    #region Jumping

    [Header("Debug")]

    [Tooltip("The electricity's next target interactable")]
    [ReadOnly] public InteractableElectricity nextTarget;

    [Tooltip("How many times the electricity has jumped so far")]
    [ReadOnly] [SerializeField] int jumpsSoFar = 0;

    IEnumerator jumpCoroutine;

    #endregion

    #endregion

    Ship ship;

    private void Awake()
    {
        // Target selection depends on this Ship, so the spark must be spawned under one.
        ship = GetComponentInParent<Ship>();
    }

    private void Start()
    {
        //Make sure the electricity was spawned with a target
        if (nextTarget == null)
        {
            Debug.LogError("Electricity spawned without a target");
        }

        // This runs even after the error is logged, so a spark without a target throws here.
        ElectrifyInteractable(nextTarget);
    }

    private void ElectrifyInteractable(InteractableElectricity target)
    {
        // The trail shows only while moving and is hidden once the spark sits on a station.
        trailParticles.SetActive(false);
        transform.position = target.transform.position;
        target.Electrify(this);
    }

    /// <summary>
    /// Called by the electricity script after this one has been repaired and has maybe exhausted its health or up to its conditions to jump to the next target
    /// </summary>
    public void Jump()
    {

        //Try and select the next target, if there is one and we haven't exceeded the amount of jumps we can make, elecrtify it...
        if (jumpsSoFar < maxJumps)
        {
            nextTarget = SelectNextTarget();

            // A null result means no station qualified. Control then falls through to
            // SelfDestruct, as it does once maxJumps is reached.
            if (nextTarget)
            {
                //If we have already begun a jump to another target, stop that coroutine...
                if (jumpCoroutine != null)
                {
                    StopCoroutine(jumpCoroutine);
                }

                //Begin a coroutine to move us to our next target interactable
                jumpCoroutine = JumpToNextInteractable();
                StartCoroutine(jumpCoroutine);
                return;
            }
        }

        //No remaining targets, or we have already jumped enough, so destroy ourselves
        SelfDestruct();
    }

    IEnumerator JumpToNextInteractable()
    {
        trailParticles.SetActive(true);

        //Move towards the target until we are close enough to it
        while (Vector3.Distance(transform.position, nextTarget.transform.position) > destinationReachedDistance)
        {
            Vector3 direction = nextTarget.transform.position - transform.position;
            // ClampMagnitude caps the step at the remaining distance so it never overshoots. At
            // speed 20 and 0.016s per frame the step is 0.32, but with 0.1 left it moves only 0.1.
            Vector3 amount = Vector3.ClampMagnitude(direction.normalized * movementSpeed * Time.deltaTime, direction.magnitude);
            transform.position += amount;

            yield return null;
        }

        //Our next target is now our current target, and we have done a jump
        jumpsSoFar += 1;
        ElectrifyInteractable(nextTarget);

        // Clearing this keeps a later Jump or SelfDestruct from stopping a coroutine that has
        // already finished.
        jumpCoroutine = null;

        yield return null;
    }

    InteractableElectricity SelectNextTarget()
    {
        InteractableElectricity foundTarget = null;

        List<InteractableElectricity> possibleTargets = new List<InteractableElectricity>();

        //Go through all interactables on the ship and try to find ones within range that aren't electrified and aren't fully repaired, and add them to the list...
        for (int i = 0; i < ship.interactables.Count; i++)
        {
            // The distance is measured from where the spark sits now, which after a jump is the
            // station it last electrified.
            if ((transform.position - ship.interactables[i].transform.position).magnitude < electrifyRadius)
            {
                //Check whether this is InteractableElectricity, and whether it is able to be Electrified...
                InteractableElectricity interactable = ship.interactables[i].GetComponentInChildren<InteractableElectricity>();
                // Skipping targets that are already electrified keeps two sparks off one station.
                // The health check passes over stations with no health left.
                if (interactable && (interactable.canBeElectrified && !interactable.isElectrified && interactable.health.currentHealth > 0))
                {
                    possibleTargets.Add(interactable);
                }
            }
            
        }

        //Select a random found target
        if (possibleTargets.Count > 0)
        {
            // For ints the upper bound of Random.Range is exclusive, so every index from 0 to
            // Count - 1 can be picked.
            var randIndex = Random.Range(0, possibleTargets.Count);
            foundTarget = possibleTargets[randIndex];
        }

        return foundTarget;
    }

    /// <summary>
    /// Destroys itself
    /// </summary>
    public void SelfDestruct()
    {
        //If we have begun a jump, stop that coroutine
        if (jumpCoroutine != null)
        {
            StopCoroutine(jumpCoroutine);
        }

        Destroy(gameObject);
    }
}
