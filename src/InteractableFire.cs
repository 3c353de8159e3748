/*
 * Runs a pre-fire, fire and extinguish cycle for a networked object that has InteractableHealth.
 * Projectile hits raise preFirePercent while Update drains it, and once it reaches 1 SetOnFire is
 * called. SetOnFire acts only on the master client: it starts the fire locally and raises a Photon
 * event so other clients start it in NetworkingClient_EventReceived. The Fire coroutine
 * deactivates the interactable, updates the status fill and deals periodic damage until its
 * duration runs out or the interactable breaks, then extinguishes. Extinguishing follows the same
 * pattern through ExtinguishFireOrPreFire, on the photonView owner only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using FMOD.Studio;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

[RequireComponent(typeof(InteractableHealth))]
public class InteractableFire : MonoBehaviour
{
    [Header("Fire")]
    public bool canCatchFire = true;
    [SerializeField] private ParticleSystem fireFX;
    [SerializeField] private ParticleSystem fireExtinguishedFX;
    [SerializeField] private float fireDuration = 30f;
    [SerializeField] private bool extinguishWhenInteractableIsBroken = true;
    [Tooltip("Continuous sound loop when a interactable is on fire")]
    [FMODUnity.EventRef] public string onFireSoundLoop;

    [Header("Pre-Fire")]
    [Tooltip("How many seconds does it take for fire to light")] [Range(0,5)]
    [SerializeField] private float preFireDuration = 2f;
    [Tooltip("Reference to the sparks particles relevant to this object")]
    [SerializeField] private ParticleSystem preFireFX;
    [Tooltip("Continuous sound loop when a interactable is about to burst into flames")]
    [FMODUnity.EventRef] public string preFireSoundLoop;
    [Tooltip("The extinguisher icon that hovers above an interactable")]
    public Tooltip extinguisherTooltip;

    [Header("Damage")]
    [Tooltip("How long after being set on fire should it start taking damage")] [Range(0,5)]
    [SerializeField] private float damageDelay = 1f;
    [Tooltip("How long between each time on fire interactable takes DPS damage")] [Range(0,3)]
    [SerializeField] private float dpsIncrementDuration = 1f;

    [Header("Extinguishing")]
    [Tooltip("How long the extinguisher needs to be in contact with the fire to put it out")] [Range(0,5)]
    [SerializeField] private float timeToExtinguish = 2f;

    [Header("Debug")]
    [ReadOnly] public bool isOnFire;
    [ReadOnly] public bool isPreFire;
    [ReadOnly] [SerializeField] private float preFirePercent;
    [Tooltip("If the interactable is on fire, what % has it been extinguished")]
    [ReadOnly] [SerializeField] private float extinguishingProgress;

    [HideInInspector] public InteractableHealth health;

    /// <summary>
    /// Number of child colliders. OnTriggerStay divides its progress by this, so an extinguisher
    /// touching several child colliders adds about as much per step as one touching a single
    /// collider.
    /// </summary>
    private int numOfColliders;
    private IEnumerator fireCoroutine;
    
    private FMOD.Studio.EventInstance onFireSoundLoopInstance;
    private FMOD.Studio.EventInstance preFireSoundLoopInstance;

    private void Awake()
    {
        health = GetComponent<InteractableHealth>();
        numOfColliders = GetComponentsInChildren<Collider>().Length;
        
        HullBreach hullBreach = GetComponentInParent<HullBreach>();
    }

    private void OnEnable()
    {
        // Subscribes to all Photon events. The handler filters by event code and view ID, and
        // OnDisable unsubscribes.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }
    
    void Start()
    {
        // Sound loops are set up with the owning ship's type, or Ship.Type.none when the
        // interactable has no ship.
        if (health.interactable.ship)
        {
            onFireSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, onFireSoundLoop, onFireSoundLoopInstance, health.interactable.ship.shipType);
            preFireSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, preFireSoundLoop, preFireSoundLoopInstance, health.interactable.ship.shipType);
        }
        else
        {
            onFireSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, onFireSoundLoop, onFireSoundLoopInstance, Ship.Type.none);
            preFireSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, preFireSoundLoop, preFireSoundLoopInstance, Ship.Type.none);
        }
    }

    void Update()
    {
        // Drains pre-fire progress continuously. With preFireDuration 2, it falls by 0.5 per
        // second.
        if (preFirePercent > 0)
        {
            preFirePercent -= Time.deltaTime / preFireDuration;
        }
        else
        {
            // Once fully drained, the sparks and sound stop and the percent is reset to 0.
            if (isPreFire)
            {
                TogglePreFireFX(false);
            }
        }
    }

    public void IncrementPreFirePercent(Projectile projectile)
    {
        if (!isPreFire)
        {
            isPreFire = true;
            TogglePreFireFX(true);
        }
        
        // The threshold is checked before this call's increment, so the hit that pushes the value
        // past 1 only ignites the object on a later call.
        if (preFirePercent >= 1 && !isOnFire)
        {
            SetOnFire(projectile.fireDPS);
        }

        if (!isOnFire)
        {
            // Adds twice the drain rate. If this is called once per frame alongside Update, the
            // net gain is deltaTime/preFireDuration, so about preFireDuration seconds of
            // continuous hits light the fire.
            preFirePercent += (Time.deltaTime / preFireDuration) * 2f;
        }
    }

    public void SetOnFire(float damagePerSecond)
    {
        // Only the master client decides ignition. Other clients catch fire only through the event
        // raised below.
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // If interactable is slowed, end slow before fire
        if (health.interactableSlow && health.interactableSlow.isSlowed)
        {
            health.interactableSlow.ToggleSlow(false);
        }
        
        // Applies the fire locally before raising the event, because Photon's default event
        // options deliver only to other clients.
        SetOnFireFromEvent(damagePerSecond);
        
        // Payload order is view ID, then damage per second. The event handler reads the same
        // indices.
        object[] data = new object[] { health.interactable.photonView.ViewID, damagePerSecond };
        PhotonNetwork.RaiseEvent(NetworkingController.I.interactableSetOnFire, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
        
    }

    private void SetOnFireFromEvent(float damagePerSecond)
    {
        // An object that is already burning ignores repeat ignition. canCatchFire is checked
        // separately on each client that runs this.
        if (canCatchFire && !isOnFire)
        {
            if (fireCoroutine != null)
            {
                StopCoroutine(fireCoroutine);
            }

            // Coroutines cannot start on an inactive object, so an inactive object does not catch
            // fire.
            if (gameObject.activeInHierarchy)
            {
                fireCoroutine = Fire(damagePerSecond);
                StartCoroutine(fireCoroutine);
                
                // When the player ship has auto-extinguish armed, this new fire is handed to its
                // extinguish controller right away.
                if (health.interactable.ship != null && health.interactable.ship == GameController.I.variables.playerShip && GameController.I.variables.playerShip.extinguishController.autoExtinguishNextFire)
                {
                    GameController.I.variables.playerShip.extinguishController.AutoExtinguishInteractable(this);
                }
            }
        }
    }

    IEnumerator Fire(float damagePerSecond)
    {
        extinguishingProgress = 0;
        float fireTimer = 0;
        float dpsTimer = 0;

        TogglePreFireFX(false);
        ToggleFireFX(true);
        
        health.interactableVulnerability.ResetVulnerabilityPoints();
        health.healthPanel.UpdateStatusIcon(true, InteractableHealth.StatusEffect.fire);

        // During the damage delay, the fire timer advances and the status fill shrinks, but no
        // damage is dealt, so the delay counts toward fireDuration.
        if (damageDelay > 0)
        {
            float damageDelayTimer = 0;
            // Counts only unpaused frames and ends the wait after about 10000 of them, logging an
            // error as the limit is reached.
            int safetyCheck = 0;
            while (damageDelayTimer < damageDelay && safetyCheck <= 10000)
            {
                fireTimer += Time.deltaTime;
                health.healthPanel.UpdateStatusEffectFillPercent(1 - (fireTimer / fireDuration));
                
                damageDelayTimer += Time.deltaTime;

                if (Time.timeScale > 0)
                {
                    safetyCheck++;
                }
                if (safetyCheck > 9999)
                {
                    Debug.LogError("Interactable fire loop error");
                }
                
                yield return null;
            }
        }

        int safetyCheck2 = 0;
        while (fireTimer < fireDuration && safetyCheck2 <= 10000)
        {
            // Stops burning early if the interactable breaks and
            // extinguishWhenInteractableIsBroken is set.
            if (extinguishWhenInteractableIsBroken && health.interactable.state == Interactable.State.broken)
            {
                break;
            }

            fireTimer += Time.deltaTime;
            dpsTimer += Time.deltaTime;
            
            health.healthPanel.UpdateStatusEffectFillPercent(1 - (fireTimer / fireDuration));

            if (dpsTimer >= dpsIncrementDuration)
            {
                float adjustedDamage = 1;
                
                if (damageDelay > 0)
                {
                    // Scales each tick up to make up for the delay window without damage. With
                    // fireDuration 30 and damageDelay 1, the factor is 31/30, about 1.033.
                    adjustedDamage = ((fireDuration + damageDelay) / fireDuration);
                }
                
                // Rounds to one decimal. With 5 DPS and 1 s increments, 5 × 1 × 1.0333 = 5.1667,
                // which gives 5.2 per tick.
                float rounded = Mathf.Round(damagePerSecond * dpsIncrementDuration * adjustedDamage * 10f) / 10f;
                
                health.TakeDamage(rounded, false, false, null);
                
                // Reset to zero instead of subtracting, so any time past the increment is dropped.
                dpsTimer = 0;
            }

            if (Time.timeScale > 0)
            {
                safetyCheck2++;
            }
            if (safetyCheck2 > 9999)
            {
                Debug.LogError("Interactable fire loop error 2");
            }
            
            yield return null;
        }
        
        // On clients that don't own the view, this call returns immediately, so the fire there
        // keeps its effects until the owner's extinguish event arrives.
        ExtinguishFireOrPreFire(null,false,false);

        fireCoroutine = null;
        
        yield return null;
    }

    /// <summary>
    /// Also toggles the repair tooltip. Turning off resets preFirePercent to 0, which is why
    /// Update's drain branch calls this only once.
    /// </summary>
    void TogglePreFireFX(bool on)
    {
        isPreFire = on;
        health.repairTooltip.ToggleTooltip(on);
        
        if (on)
        {
            preFireFX.Play();
            preFireSoundLoopInstance.start();
        }
        else
        {
            preFireFX.Stop();
            AudioController.I.StopLoop(preFireSoundLoopInstance);
            preFirePercent = 0;
        }
    }

    /// <summary>
    /// Igniting also deactivates the interactable. Turning the fire off here does not reactivate
    /// it; ExtinguishFireOrPreFire changes the state instead.
    /// </summary>
    void ToggleFireFX(bool on)
    { 
        isOnFire = on;
        extinguisherTooltip.ToggleTooltip(on);
        
        if (on)
        {
            fireFX.Play();
            
            onFireSoundLoopInstance.start();
            
            health.interactable.Deactivate();
        }
        else
        {
            fireFX.Stop();
            AudioController.I.StopLoop(onFireSoundLoopInstance);
        }

        
    }

    /// <summary>
    /// Runs only on the photonView owner. It sets the state to broken when health is at or below
    /// zero, or to idle when the interactable is usable while idle, and otherwise leaves the state
    /// unchanged. A character ID of -1 means no character is credited.
    /// </summary>
    public void ExtinguishFireOrPreFire(CharacterMissionStats characterWhoExtinguishedFire = null, bool resetRepairTimer = false, bool fullyRepairInteractable = false)
    {
        if (!health.interactable.photonView.IsMine)
        {
            return;
        }

        int characterWhoExtinguishedFirePhotonID = -1;

        if (characterWhoExtinguishedFire != null)
        {
            characterWhoExtinguishedFirePhotonID = characterWhoExtinguishedFire.GetComponent<Character>().photonView.ViewID;
        }

        if (health.currentHealth <= 0)
        {
            health.interactable.ChangeInteractableState(null,Interactable.State.broken);
        }
        else if (health.interactable.usableWhenIdle)
        {
            health.interactable.ChangeInteractableState(null,Interactable.State.idle);
        }
        
        ExtinguishFireOrPreFireFromEvent(characterWhoExtinguishedFirePhotonID, resetRepairTimer, fullyRepairInteractable);
        
        // Payload order is view ID, character ID, reset flag, then full-repair flag. The event
        // handler reads the same indices.
        object[] data = new object[] { health.interactable.photonView.ViewID, characterWhoExtinguishedFirePhotonID, resetRepairTimer, fullyRepairInteractable};
        PhotonNetwork.RaiseEvent(NetworkingController.I.interactableExtinguishFire, data, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    private void ExtinguishFireOrPreFireFromEvent(int characterPhotonID, bool resetRepairTimer, bool fullyRepairInteractable)
    {
        Character character = null;

        // The -1 sentinel skips the PhotonView lookup.
        if (characterPhotonID >= 0)
        {
            character = PhotonView.Find(characterPhotonID).GetComponent<Character>();
        }
        
        if (fireCoroutine != null)
        {
            StopCoroutine(fireCoroutine);
            fireCoroutine = null;
        }
            
        TogglePreFireFX(false);
        ToggleFireFX(false);
            
        fireExtinguishedFX.Play();
        
        health.healthPanel.UpdateStatusIcon(false, InteractableHealth.StatusEffect.fire);
        
        // Only the first and third flags are set, and the panel receives them on every client.
        if (resetRepairTimer)
        {
            health.healthPanel.UpdateTextAndSliders(true,false,true,false);
        }

        if (fullyRepairInteractable)
        {
            health.CompleteRepair(true,true,0,character);
        }
        
        // The character's statistic is incremented on every client that runs this. The achievement
        // is granted only on the client whose PlayerController owns that character.
        if (character && character.missionStats)
        {
            character.missionStats.statusRemovedInteractables++;
            
            PlayerController characterPlayerController = character.GetComponent<PlayerController>();
            if (characterPlayerController && characterPlayerController.photonView.IsMine)
            {
                AchievementController.I.list.PutOutFire();
            }
        }
    }

    /// <summary>
    /// Every instance receives every event, so each one acts only when the event's view ID matches
    /// its own interactable.
    /// </summary>
    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.interactableSetOnFire)
        {
            object[] datas = (object[]) obj.CustomData;

            int photonView = (int) datas[0];
            
            if (health.interactable.photonView && health.interactable.photonView.ViewID == photonView)
            {
                float damagePerSecond = (float) datas[1];
                
                SetOnFireFromEvent(damagePerSecond);
            };
        }
        else if (obj.Code == NetworkingController.I.interactableExtinguishFire)
        {
            object[] datas = (object[]) obj.CustomData;

            int photonView = (int) datas[0];
            
            if (health.interactable.photonView && health.interactable.photonView.ViewID == photonView)
            {
                int characterPhotonID = (int) datas[1];
                bool resetRepairTimer = (bool) datas[2];
                bool fullyRepairInteractable = (bool) datas[3];
                
                ExtinguishFireOrPreFireFromEvent(characterPhotonID, resetRepairTimer, fullyRepairInteractable);
            };
        }
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
        
        AudioController.I.StopLoop(onFireSoundLoopInstance, true);
        AudioController.I.StopLoop(preFireSoundLoopInstance, true);
    }

    private void OnTriggerStay(Collider other)
    {
        if (isOnFire)
        {
            // Only colliders on the Extinguisher layer count toward putting the fire out.
            if (other.gameObject.layer == LayerMask.NameToLayer("Extinguisher"))
            {
                extinguishingProgress += Time.deltaTime / numOfColliders;

                // Example: with one collider and timeToExtinguish 2, about 2 s of contact puts the
                // fire out.
                if (extinguishingProgress >= timeToExtinguish)
                {
                    CharacterMissionStats missionStats = other.GetComponentInParent<CharacterMissionStats>();

                    // An extinguisher from a HelperBotLauncher also fully repairs the
                    // interactable, while other extinguishers only reset the repair timer display.
                    if (other.GetComponentInParent<HelperBotLauncher>())
                    {
                        ExtinguishFireOrPreFire(missionStats,true, true);
                    }
                    else
                    {
                        ExtinguishFireOrPreFire(missionStats,true, false);
                    }
                }
            }
        }
    }
    
}
