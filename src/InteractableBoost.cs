/*
 * Tracks one timed or indefinite boost on a networked object and exposes per-type modifier values
 * for other code to read. ToggleBoost checks its local guards and then, only on the client that
 * owns the photonView, sends an RPC to all clients. ToggleBoostSynced then applies the modifier,
 * particles, outline, health panel refresh and events on every client, including the sender. While
 * boosted, Update counts boostPercentRemaining down each frame and, once it reaches zero, asks for
 * the boost to turn off through the same RPC path.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

public class InteractableBoost : MonoBehaviourPun
{
    public bool canBeBoosted = true;
    public bool canBeHealthBoosted = true;
    public bool canBeDamageBoosted;
    public bool canBeCapacityBoosted = true;
    public bool canBeCooldownBoosted = true;

    [Header("Particles & Colors")]
    [SerializeField] private ParticleSystem damageBoostParticles;
    [SerializeField] private Color damageBoostColor = Color.red;
    [SerializeField] private ParticleSystem cooldownBoostParticles;
    [SerializeField] private Color cooldownBoostColor = Color.white;
    [SerializeField] private ParticleSystem capacityBoostParticles;
    [SerializeField] private Color capacityBoostColor = Color.yellow;
    [SerializeField] private ParticleSystem healthBoostParticles;
    [SerializeField] private Color healthBoostColor = Color.green;
    [SerializeField] private ParticleSystem armorBoostParticles;
    [SerializeField] private Color armorBoostColor = Color.blue;

    [Header("Debug" )]
    [ReadOnly] public bool isBoosted;
    [ReadOnly] [SerializeField] private Upgrade.Type currentBoostType;
    [Tooltip("Whether the current boost ends after a set duration or not")]
    [ReadOnly] [SerializeField] private bool isBoostedIndefinitely;
    [Tooltip("Total length of the current boost")]
    [ReadOnly] [SerializeField] private float boostDuration;
    [Tooltip("How much of the boost duration (as a %) is left before boost expires")]
    [Range(0, 1)] [ReadOnly] [SerializeField] private float boostPercentRemaining;

    [Header("Debug Boost Modifiers" )]
    [ReadOnly] public float damageBoostModifier = 1;
    [ReadOnly] public float cooldownBoostModifier = 1;
    [ReadOnly] public float capacityBoostModifier = 1;
    [ReadOnly] public int healthBoostModifier;
    [ReadOnly] public int armorBoostModifier;
    
    private Interactable _interactable;
    /// <summary>
    /// Fetches the Interactable on first use and caches it. Unity's overloaded null check also
    /// re-fetches it if the cached component has been destroyed.
    /// </summary>
    private Interactable interactable
    {
        get
        {
            if (_interactable == null)
            {
                _interactable = GetComponent<Interactable>();
            }
            return _interactable;
        }
    }

    [HideInInspector] public UnityEvent boostEnabledEvent;
    [HideInInspector] public UnityEvent boostDisabledEvent;

    void Update()
    {
        if (isBoosted)
        {
            if (!isBoostedIndefinitely)
            {
                // Example: with a 10 s duration, each frame removes deltaTime/10, so the value
                // falls from 1 to 0 over about 10 s. Indefinite boosts skip this step and stay at
                // 1, so they never expire here.
                boostPercentRemaining = Mathf.Clamp(boostPercentRemaining - Time.deltaTime/boostDuration,0,1);
            }

            // The outline is re-enabled in the current boost's colour on every frame for as long
            // as the boost lasts.
            if (interactable.outline)
                interactable.outline.ToggleOutlineComponents(true, GetBoostColor(currentBoostType));
            

            if (boostPercentRemaining <= 0)
            {
                // The type and modifier arguments do not matter when turning off, because the off
                // branch resets every type. On clients that don't own the view, this call passes
                // nothing on, so there the boost ends only when the owner's RPC arrives.
                ToggleBoost(false,0,Upgrade.Type.damage, 0);
            }
        }
    }

    /// <summary>
    /// Returns false whenever the master canBeBoosted switch is off, before any per-type flag is
    /// checked. Unrecognised types are logged and refused.
    /// </summary>
    public bool CheckIfCanBeBoosted(Upgrade.Type boostType)
    {
        if (!canBeBoosted)
        {
            return false;
        }

        switch (boostType)
        {
            case Upgrade.Type.health:
                return canBeHealthBoosted;
            
            case Upgrade.Type.damage:
                return canBeDamageBoosted;
            
            case Upgrade.Type.capacity:
                return canBeCapacityBoosted;
            
            case Upgrade.Type.cooldown:
                return canBeCooldownBoosted;

            case Upgrade.Type.armor:
                return canBeHealthBoosted;
            
            default:
                Debug.LogError("Boost type not recognized: " + boostType);
                return false;
        }
    } 

    /// <summary>
    /// Refuses to turn on when boosting is disabled or the interactable is broken, and ignores an
    /// off request when nothing is boosted. Turning on while already boosted is allowed and
    /// replaces the current boost.
    /// </summary>
    public void ToggleBoost(bool on, float duration, Upgrade.Type boostType, float boostModifier)
    {
        if (on && !canBeBoosted)
        {
            return;
        }

        if (!on && !isBoosted)
        {
            return;
        }

        if (on && interactable.state == Interactable.State.broken)
        {
            return;
        }

        if (photonView.IsMine)
        {
            // The enum is sent as a byte so it fits the RPC parameters. RpcTarget.All makes the
            // owner run ToggleBoostSynced itself as well.
            photonView.RPC("ToggleBoostSynced",RpcTarget.All,on,duration, (byte)boostType, boostModifier);
        }

    }

    [PunRPC]
    void ToggleBoostSynced(bool on, float duration, byte boostTypeByte, float boostModifier)
    {
        // A byte outside the enum's defined values falls through to the default case, which only
        // logs, yet the outline, timer and event below still run.
        Upgrade.Type boostType = (Upgrade.Type) boostTypeByte;

        if (on)
        {
            switch (boostType)
            {
                case Upgrade.Type.damage:
                    damageBoostModifier = boostModifier;
                    damageBoostParticles.Play();  
                    break;
                case Upgrade.Type.cooldown:
                    cooldownBoostModifier = boostModifier;
                    cooldownBoostParticles.Play();  
                    break;
                case Upgrade.Type.capacity:
                    capacityBoostModifier = boostModifier;
                    capacityBoostParticles.Play();  
                    break;
                case Upgrade.Type.health:
                    // Health and armor modifiers are whole numbers, so the float is rounded. For
                    // example, 3.6 becomes 4.
                    healthBoostModifier = Mathf.RoundToInt(boostModifier);
                    healthBoostParticles.Play();  
                    break;
                case Upgrade.Type.armor:
                    armorBoostModifier = Mathf.RoundToInt(boostModifier);
                    armorBoostParticles.Play();  
                    break;
                default:
                    Debug.LogError("Boost type not recognized: " + boostType);
                    break;
            }

            if (interactable.interactableHealth)
            {
                interactable.interactableHealth.healthPanel.UpdateTextAndSliders(false,false,false,false);
            }

            if (interactable.outline)
                interactable.outline.ToggleOutlineComponents(true, GetBoostColor(boostType));

            // Restarts the countdown at full, including when a new boost replaces an earlier one.
            boostPercentRemaining = 1;

            // A duration of zero or less means the boost never expires by itself and must be
            // turned off explicitly.
            if (duration <= 0)
            {
                isBoostedIndefinitely = true;
            }
            else
            {
                isBoostedIndefinitely = false;
            }
            
            boostEnabledEvent.Invoke();
        }
        else
        {
            // Turning off resets all five modifiers to neutral values (1 for multipliers, 0 for
            // additive amounts) and stops every particle system, whatever type was active.
            damageBoostModifier = 1;
            damageBoostParticles.Stop();  
            
            cooldownBoostModifier = 1;
            cooldownBoostParticles.Stop();  
            
            capacityBoostModifier = 1;
            capacityBoostParticles.Stop();  
            
            healthBoostModifier = 0;
            healthBoostParticles.Stop();  
            
            armorBoostModifier = 0;
            armorBoostParticles.Stop();  
            
            if (interactable.interactableHealth)
            {
                interactable.interactableHealth.healthPanel.UpdateTextAndSliders(false,false,false,false);
            }
            
            if (interactable.outline)
                interactable.outline.ToggleOutlineComponents(false, Color.white);
            
            isBoostedIndefinitely = false;

            boostDisabledEvent.Invoke();
        }
        
        // These are stored after either branch. Turning off stores a duration of 0, which is
        // harmless because Update only divides by it while isBoosted is true.
        boostDuration = duration;
        currentBoostType = boostType;
        isBoosted = on;
    }

    /// <summary>
    /// Maps a boost type to its inspector-set outline colour. Unknown types are logged and get
    /// white.
    /// </summary>
    Color GetBoostColor(Upgrade.Type boostType)
    {
        switch (boostType)
        {
            case Upgrade.Type.damage:
                return damageBoostColor;
            
            case Upgrade.Type.cooldown:
                return cooldownBoostColor;
            
            case Upgrade.Type.capacity:
                return capacityBoostColor;
            
            case Upgrade.Type.health:
                return healthBoostColor;
            
            case Upgrade.Type.armor:
                return armorBoostColor;
            default:
                Debug.LogError("Boost type not recognized: " + boostType);
                return Color.white;
        }
    }
}
