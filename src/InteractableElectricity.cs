/*
 * Applies electric damage over time to this object's InteractableHealth on behalf of an
 * Electricity source. Electrify records the source, starts the particles and restarts the single
 * damage coroutine. That coroutine deals 1 damage per interval until health reaches zero, waits,
 * makes the source jump and then clears its own references. DeElectrify stops the effect early and
 * tells the source to self-destruct.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InteractableHealth))]
public class InteractableElectricity : MonoBehaviour
{
    [Header("Electricity")]
    [Tooltip("Whether or not the interactable can be electrified")]
    public bool canBeElectrified = true;
    [Tooltip("Reference to the electricity particles relevant to this object")]
    [SerializeField] private ParticleSystem electricityFX;

    [Header("Debug")]
    [Tooltip("Is the interactable currently electrified")]
    [ReadOnly] public bool isElectrified;
    [Tooltip("Electricity object that is currently electrifying the interactable")]
    [ReadOnly] [SerializeField] private Electricity electricityTargetingInteractable;
    [Tooltip("For use for Editor buttons only, reference to the electricity prefab")]
    public GameObject electricityPrefab;

    private IEnumerator electricDamageCoroutine;
    [HideInInspector] public InteractableHealth health;
    [HideInInspector] public Ship ship;

    void Awake()
    {
        health = GetComponent<InteractableHealth>();
        ship = GetComponentInParent<Ship>();
    }
    
    public void Electrify(Electricity electricity)
    {
        electricityTargetingInteractable = electricity;

        ToggleElectricity(true);

        // Stops any earlier run first, so only one damage loop is active at a time.
        if (electricDamageCoroutine != null)
        {
            StopCoroutine(electricDamageCoroutine);
        }

        electricDamageCoroutine = ElectricDamage(electricity);
        
        StartCoroutine(electricDamageCoroutine);
    }

    public void DeElectrify()
    {
        ToggleElectricity(false);
 
        if (electricDamageCoroutine != null)
        {
            StopCoroutine(electricDamageCoroutine);
        }
        
        electricDamageCoroutine = null;
        electricityTargetingInteractable.SelfDestruct();
    }

    private void ToggleElectricity(bool on)
    {
        if (on)
        {
            electricityFX.Play();
        }
        else
        {
            electricityFX.Stop();
        }

        isElectrified = on;
    }

    IEnumerator ElectricDamage(Electricity electricity)
    {
        // A zero-damage hit is made before the loop begins.
        health.TakeDamage(0, false, false, null);
        
        WaitForSeconds delay = new WaitForSeconds(electricity.delayBetweenDealingDamage);
        
        // Example: with 3 health and a 0.5 s delay, three hits land over about 1.5 s. After that,
        // the jump delay runs before the electricity moves on.
        while (health.currentHealth > 0)
        {
            yield return delay;
            health.TakeDamage(1, false, false, null); 
            
            // Also waits one extra frame after each hit, so each hit comes slightly later than the
            // delay alone would give.
            yield return null; 
        }
        
        yield return new WaitForSeconds(electricity.delayBeforeElectricityJumps);

        electricity.Jump();
        
        ToggleElectricity(false);

        electricityTargetingInteractable = null;
        electricDamageCoroutine = null;
        
        yield return null;
    }
}
