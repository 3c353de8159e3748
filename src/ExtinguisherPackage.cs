/*
 * A carried fire extinguisher that fires while its player holder keeps interact held, once a short
 * time has passed since pickup. Update drives the holder's firingExtinguisher state. Entering that
 * state turns on the holder's extinguisher collider, the particles and the looping sound, and in
 * space pushes the holder along the extinguisher's forward axis; leaving it, or having no holder,
 * turns them off. The sound instance is created on enable, with the ship type when there is a
 * ship, and a flag makes play and stop calls happen only on a change.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;
using FMOD.Studio;

public class ExtinguisherPackage : Package
{
    [Header("Extinguisher Attributes")]
    [Tooltip("How fast extinguisher will push players outside of ship while firing")] 
    [SerializeField] [Range(0, 500)] private float extinguisherPushForce = 350;
    [Tooltip("How long after picking up the extinguisher will it start to fire if player keeps interact button down")]
    [SerializeField] private float minTimeSincePickup = 0.3f;
    [Header("SFX")]
    [EventRef]
    [Tooltip("Continuous sound loop when a gun is charging")]
    public string firingSoundLoop;
    private ParticleSystem particles;
    /// <summary>
    /// Counts up every frame and is zeroed by PickupSynced; firing may start only after it exceeds
    /// minTimeSincePickup, e.g. 0.3 seconds.
    /// </summary>
    private float timeSincePickup = 0;
    private EventInstance firingSoundLoopInstance;
    private bool isPlayingFiringSound;
    protected override void OnEnable()
    {
        base.OnEnable();
        if (!particles)
        {
            particles = GetComponentInChildren<ParticleSystem>(true);
        }
        if (ship)
        {
            firingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, firingSoundLoop, 
                firingSoundLoopInstance, ship.shipType);
        }
        else
        {
            firingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, firingSoundLoop, 
                firingSoundLoopInstance);
        }
    }

    protected override void Update()
    {
        base.Update();
        if (characterHoldingPackage)
        {
            if (characterHoldingPackage is PlayerController)
            {
                PlayerController character = characterHoldingPackage as PlayerController;
                // Only a PlayerController holder is moved into the firing state here, and only
                // from held input.
                if (character.input.interactHold && timeSincePickup > minTimeSincePickup && character.characterState != Character.State.firingExtinguisher)
                {
                    character.ChangeCharacterState(Character.State.firingExtinguisher);
                }
            }
            if (characterHoldingPackage.characterState == Character.State.firingExtinguisher)
            {
                characterHoldingPackage.extinguisherCollider.SetActive(true);
                // Particles and sound are started only when not already emitting, so they are not
                // restarted every frame.
                if (!particles.isEmitting)
                {
                    particles.Play();
                    ToggleFiringSound(true);
                }

                if (characterHoldingPackage.floorCheck.state == FloorCheck.State.inSpace)
                {
                    // The force is scaled by deltaTime: with the default 350 at 60 frames per
                    // second, that is about 5.8 per frame in ForceMode.Force.
                    characterHoldingPackage.rb.AddForce(transform.forward * extinguisherPushForce 
                                                        * Time.deltaTime, ForceMode.Force);
                }
                PlayerController playerHoldingExtinguisher = characterHoldingPackage as PlayerController;
                // Releasing interact returns the player to idle, and the next frame then switches
                // the effects off through the else branch.
                if (playerHoldingExtinguisher && !playerHoldingExtinguisher.input.interactHold && playerHoldingExtinguisher.characterState != Character.State.idle)
                {
                    playerHoldingExtinguisher.ChangeCharacterState(Character.State.idle);
                }
            }
            else
            {
                characterHoldingPackage.extinguisherCollider.SetActive(false);
                if (particles.isPlaying)
                {
                    particles.Stop();
                }
                ToggleFiringSound(false);
            }
        }
        else
        {
            if (particles.isPlaying)
            {
                particles.Stop();
            }
            ToggleFiringSound(false);
        }
        timeSincePickup += Time.deltaTime;
    }

    private void ToggleFiringSound(bool on)
    {
        // The early exit keeps the loop from being played or stopped again while its state is
        // unchanged.
        if (isPlayingFiringSound == on) return;
        if (on)
        {
            AudioController.I.PlayLoop(firingSoundLoopInstance, "extinguisher");
        }
        else
        {
            AudioController.I.StopLoop(firingSoundLoopInstance);
        }
        isPlayingFiringSound = on;
    }

    [PunRPC]
    protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID)
    {
        base.PickupSynced(characterPhotonID, dispenserPhotonID);
        timeSincePickup = 0;
    }

    [PunRPC]
    protected override void DropSynced(int playerDroppingID, Vector3 dropPosition, bool destroyOnDrop, bool throwOverShoulder)
    {
        // Runs before base.DropSynced, using the current holder to switch off its collider,
        // effects and firing state.
        if (characterHoldingPackage && characterHoldingPackage.characterState == Character.State.firingExtinguisher)
        {
            characterHoldingPackage.extinguisherCollider.SetActive(false);
            particles.Stop();
            ToggleFiringSound(false);
            characterHoldingPackage.ChangeCharacterState(Character.State.idle);
        }

        base.DropSynced(playerDroppingID, dropPosition, destroyOnDrop, throwOverShoulder);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        AudioController.I.StopLoop(firingSoundLoopInstance, true);
    }
}
