/*
 * Runs a charge meter for a gun on every physics step. While the using player holds fire and the
 * gun can fire, currentChargePercent climbs to 1 over the upgrade's chargeDuration, and then the
 * state becomes readyToFire. Releasing fire or leaving the gun drains the meter and returns the
 * state to idle. Each state change goes through ChangeChargeState, which sends an RPC so every
 * client switches sound loops, particles and the aiming indicator's animator together. Each
 * firingEvent clears the meter, and while a continuous-fire coroutine runs the meter is held at
 * zero.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;

[RequireComponent(typeof(Gun))]
public class GunChargeToFire : MonoBehaviourPun
{
    #region Variables   

        [Header("Firing")]
        [Tooltip("Particle effect that is triggered when the gun is charging to fire")]
        [SerializeField] private ParticleSystem chargeParticles;
        [Tooltip("Particle effect that is triggered when the gun is ready to fire")]
        [SerializeField] private ParticleSystem readyParticles;
        [SerializeField] private bool animateWhileCharging;

        [Header("SFX")]
        [EventRef, Tooltip("Continuous sound loop when a gun is charging")] public string chargingSoundLoop;
        [EventRef, Tooltip("Sound played when charging is interrupted or character leaves gun without firing once charged")] public string unchargeSound = "";
        [EventRef, Tooltip("Continuous sound loop when a gun is fully charged")] public string chargedSoundLoop;
        [EventRef, Tooltip("One-off sound when a gun is fully charged")] public string chargedSoundOneShot;

        //SoundInstances
        private FMOD.Studio.EventInstance chargingSoundLoopInstance;
        /// <summary>
        /// Both loop instances are created once in Start. After that, state changes only start and
        /// stop them, and OnDisable stops them when the component goes away.
        /// </summary>
        private FMOD.Studio.EventInstance chargedSoundLoopInstance;

        [Header("Debug")]
        [ReadOnly] public State state;
        /// <summary>
        /// Kept between 0 and 1, because every change to it is clamped.
        /// </summary>
        [ReadOnly] public float currentChargePercent;
        [ReadOnly] public float currentInitialChargePercent;
        public enum State { idle, charging, readyToFire };
        Gun gun;

    #endregion

    private void Start()
    {
        gun = GetComponent<Gun>();
        // Subscribing here means every invoke of firingEvent sets the meter to 0 and sends the
        // state back to idle.
        gun.firingEvent.AddListener(ResetChargePercent);

        // The ship type is passed to the audio controller, and a gun that is not on a ship uses
        // Ship.Type.none.
        if (gun.ship)
        {
            chargingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargingSoundLoop, chargingSoundLoopInstance, gun.ship.shipType);
            chargedSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargedSoundLoop, chargedSoundLoopInstance, gun.ship.shipType);
        }
        else
        {
            chargingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargingSoundLoop, chargingSoundLoopInstance, Ship.Type.none);
            chargedSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargedSoundLoop, chargedSoundLoopInstance, Ship.Type.none);
        }
    }

    private void FixedUpdate()
    {
        if (gun == null)
            return;

        //If this gun is constant firing, there is no point in having a charge meter
        if (gun.continuousFire && gun.continuousFire.continuousFireCoroutine != null)
        {
            // The state is forced to idle on every physics step of continuous fire, but
            // ChangeChargeState only sends an RPC when the state actually differs.
            currentChargePercent = 0f;
            ChangeChargeState(State.idle); ;
            return;
        }

        // This branch needs a character with player input. A character without player input
        // matches neither branch, so the meter and state freeze. The else branch below only runs
        // when no character is using the gun.
        if (gun.state == Interactable.State.inUse && gun.characterUsingObject != null && gun.playerInput != null)
        {
            PlayerController player = gun.characterUsingObject as PlayerController;
            if (player != null)
            {
                gun.aimingIndicator.UpdateChargeRadial(player.model.playerColor, currentChargePercent);
            }

            if (gun.PlayerHoldingFire() && gun.CheckIfCanFireOrCharge() == true)
            {
                // The step that leaves idle only changes state. Charge starts to build on the next
                // physics step.
                if (state == State.idle)
                {
                    ChangeChargeState(State.charging);
                }
                else if (state == State.charging)
                {
                    // Example: with chargeDuration 2 and a fixed step of 0.02, each step adds
                    // 0.01. The meter reaches 1 after 100 steps, and readyToFire is set on the
                    // step after that. If there is no interactableUpgrade, the meter never rises
                    // and the gun stays in charging.
                    if (currentChargePercent < 1f)
                    {
                        if (gun.interactableUpgrade)
                            currentChargePercent = Mathf.Clamp(currentChargePercent + (Time.deltaTime / gun.interactableUpgrade.chargeDuration), 0f, 1f);
                    }
                    else
                    {
                        ChangeChargeState(State.readyToFire);
                    }
                }

                if (animateWhileCharging == true && gun.anim)
                    gun.anim.SetBool("FireHeld", true);
            }
            else if ((currentChargePercent > 0f || state == State.charging) && state != State.readyToFire)
            {
                // Reached when fire is released or the gun can no longer fire. The meter drains at
                // the same rate it charged. readyToFire is left out, so a fully charged gun keeps
                // its charge after release until it fires or the character leaves.
                if (gun.interactableUpgrade)
                    currentChargePercent = Mathf.Clamp(currentChargePercent - (Time.deltaTime / gun.interactableUpgrade.chargeDuration), 0f, 1f);

                // The state drops to idle at once, which stops the charging loop, while the number
                // keeps draining over the following steps.
                if (state != State.idle)
                    ChangeChargeState(State.idle);
            }
        }
        else if(gun.characterUsingObject == false)
        {
            // With nobody on the gun, the meter drains and any state, readyToFire included, falls
            // back to idle.
            if (currentChargePercent > 0f)
            {
                if (gun.interactableUpgrade)
                    currentChargePercent = Mathf.Clamp(currentChargePercent - (Time.deltaTime / gun.interactableUpgrade.chargeDuration), 0f, 1f);
            }
            if (state != State.idle)
                ChangeChargeState(State.idle);
        }
    }

    public void ChangeChargeState(State toState)
    {
        // Repeated requests for the current state return early, so an RPC is only sent on a real
        // transition.
        if (state == toState)
            return;

        //Need to PV to change state
        photonView.RPC("ChangeChargeStateVisualsSynced", RpcTarget.All, (byte)toState);

        state = toState;
    }

    /// <summary>
    /// Runs on every client. The enum arrives as a byte and is cast back, and a value outside the
    /// three states only logs an error.
    /// </summary>
    [PunRPC]
    private void ChangeChargeStateVisualsSynced(byte toStateByte)
    {
        switch ((State)toStateByte)
        {
            case State.idle:
                AudioController.I.StopLoop(chargingSoundLoopInstance);
                AudioController.I.StopLoop(chargedSoundLoopInstance);

                if (chargeParticles)
                    chargeParticles.gameObject.SetActive(false);
                if (readyParticles)
                    readyParticles.gameObject.SetActive(false);
                if (gun.aimingIndicator.anim)
                    gun.aimingIndicator.anim.SetBool("readyToFire", false);
                break;
            case State.charging:
                AudioController.I.PlayLoop(chargingSoundLoopInstance, "gun charging");
                AudioController.I.StopLoop(chargedSoundLoopInstance);

                if (chargeParticles)
                    chargeParticles.gameObject.SetActive(true);
                if (readyParticles)
                    readyParticles.gameObject.SetActive(false);
                if (gun.aimingIndicator.anim)
                    gun.aimingIndicator.anim.SetBool("readyToFire", false);
                break;
            case State.readyToFire:
                AudioController.I.StopLoop(chargingSoundLoopInstance);
                AudioController.I.PlayLoop(chargedSoundLoopInstance, "gun ready to fire");
                // Falls back to Ship.Type.none when there is no ship, as in Start.
                AudioController.I.PlayOneShot(chargedSoundOneShot, transform, gun.ship ? gun.ship.shipType : Ship.Type.none);

                if (chargeParticles)
                    chargeParticles.gameObject.SetActive(false);
                if (readyParticles)
                    readyParticles.gameObject.SetActive(true);
                if (gun.aimingIndicator.anim)
                {
                    // The trigger plays a one-time pulse, and the bool then holds the ready pose
                    // until idle or charging clears it.
                    gun.aimingIndicator.anim.SetTrigger("readyToFirePulse");
                    gun.aimingIndicator.anim.SetBool("readyToFire", true);
                }
                break;
            default:
                Debug.LogError("Gun's ChargeToFireState not recognised");
                break;
        }
    }

    //When gun fires projectile, should probably set charge percent back to 0
    public void ResetChargePercent()
    {
        // GunContinuousFire also calls this when continuous fire stops, so the meter clears there
        // as well as on each shot.
        currentChargePercent = 0f;
        ChangeChargeState(State.idle);
    }

    public void PlayUnchargedSoundIfCharged()
    {
        // Only a gun that was charging or charged plays the sound, and an empty event string plays
        // nothing.
        if (state == State.charging || state == State.readyToFire)
        {
            if (unchargeSound != "")
                AudioController.I.PlayOneShot(unchargeSound, transform, gun.ship ? gun.ship.shipType : Ship.Type.none);
        }
    }

    private void OnDisable()
    {
        // Both loops are stopped directly here, because disabling skips the RPC path that normally
        // stops them.
        AudioController.I.StopLoop(chargedSoundLoopInstance, true);
        AudioController.I.StopLoop(chargingSoundLoopInstance, true);
    }
}
