/*
 * Pushes players and packages that sit behind an engine and drives the engine's exhaust particles
 * and looping sounds. OnEnable binds the two sound loops to this transform through AudioController
 * and applies a non-standard starting mode. ChangeMode switches which particle sets and which
 * sound loop are running. Trigger enter and exit callbacks keep two lists of bodies inside the
 * trigger, and FixedUpdate pushes every listed body while pushObjects is set.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class Engine : MonoBehaviour
{
    /// <summary>
    /// fast and warping share one branch in ChangeMode, so both play every particle set and the
    /// warp loop; off stops all particles and both loops.
    /// </summary>
    public enum Mode { standard, fast, warping, off }
    [Tooltip("Whether the engine is on when the game starts")]
    [SerializeField] Mode startingMode;
    [Tooltip("How much force will be applies to players/packages behind the engine")]
    [SerializeField] float pushForce = 8f;
    [Tooltip("Reference to the engine's exhaust particles")]
    [SerializeField] ParticleSystem[] standardSpeedParticles;
    [Tooltip("Reference to the engine's exhaust particles")]
    [SerializeField] ParticleSystem[] fastSpeedParticles;
    [Tooltip("Reference to the engine's exhaust particles")]
    [SerializeField] ParticleSystem[] warpParticles;

    [Header("Pushing Nearby Objects")]
    [Tooltip("Whether or not the engine impacts nearby objects")]
    [SerializeField] bool pushObjects;
    [Tooltip("The layers that will be impacted by the engine's push force")]
    [SerializeField] LayerMask physicsLayermask;

    [Header("Debug")]
    [ReadOnly][SerializeField] Mode currentMode;

    [FMODUnity.EventRef]
    public string engineDefaultSoundLoop = "";
    [FMODUnity.EventRef]
    public string engineWarpSoundLoop = "";
    FMOD.Studio.EventInstance engineDefaultSoundLoopInstance;
    FMOD.Studio.EventInstance engineWarpSoundLoopInstance;

    /// <summary>
    /// Updated only by the trigger callbacks while pushObjects is true; entries may later be
    /// destroyed objects, which is why the push loop checks each for null.
    /// </summary>
    private List<PlayerController> playersBehindEngine = new List<PlayerController>();
    private List<Package> packagesBehindEngine = new List<Package>();

    
    private void OnEnable()
    {
        // Start the given sounds, assigns it as an emitter
        Ship thisShip = GetComponentInParent<Ship>();
        engineDefaultSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, engineDefaultSoundLoop, engineDefaultSoundLoopInstance, thisShip.shipType, true);
        engineWarpSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, engineWarpSoundLoop, engineWarpSoundLoopInstance, thisShip.shipType, false);

        if (startingMode != Mode.standard)
        {
            ChangeMode(startingMode);
        }
    }

    /// <summary>
    /// Runs on the physics step, so the push is applied at a fixed rate whatever the frame rate.
    /// </summary>
    void FixedUpdate()
    {
        if (pushObjects)
        {
            PushAllItemsBehindEngine();
        }
    }

    /// <summary>
    /// Returning on an unchanged mode avoids restarting the loops and particles; each branch stops
    /// the sound loop it doesn't use before starting the other.
    /// </summary>
    public void ChangeMode(Mode toMode)
    {
        if (currentMode == toMode)
        {
            return;
        }

        if (toMode == Mode.off)
        {
            AudioController.I.StopLoop(engineWarpSoundLoopInstance);
            AudioController.I.StopLoop(engineDefaultSoundLoopInstance);
            foreach (ParticleSystem p in standardSpeedParticles)
            {
                p.Stop();
            }
            foreach (ParticleSystem p in fastSpeedParticles)
            {
                p.Stop();
            }
            foreach (ParticleSystem p in warpParticles)
            {
                p.Stop();
            }
        }
        else if (toMode == Mode.standard)
        {
            AudioController.I.StopLoop(engineWarpSoundLoopInstance);
            AudioController.I.PlayLoop(engineDefaultSoundLoopInstance, "engine default");

            foreach (ParticleSystem p in standardSpeedParticles)
            {
                p.Play();
            }
            foreach (ParticleSystem p in fastSpeedParticles)
            {
                p.Stop();
            }
            foreach (ParticleSystem p in warpParticles)
            {
                p.Stop();
            }
        }
        else
        {
            // Reached for both fast and warping.
            AudioController.I.StopLoop(engineDefaultSoundLoopInstance);
            AudioController.I.PlayLoop(engineWarpSoundLoopInstance, "engine warp");
            foreach (ParticleSystem p in standardSpeedParticles)
            {
                p.Play();
            }
            foreach (ParticleSystem p in fastSpeedParticles)
            {
                p.Play();
            }
            foreach (ParticleSystem p in warpParticles)
            {
                p.Play();
            }
        }
        currentMode = toMode;
    }

    
    /// <summary>
    /// The force points along world -Z, not along the engine's own facing, and is applied again on
    /// every physics step, so with pushForce 8 a body feels a steady 8-unit force for as long as it
    /// stays listed.
    /// </summary>
    void PushAllItemsBehindEngine()
    {
        for (int i = 0; i < playersBehindEngine.Count; i++)
        {
            if (playersBehindEngine[i] && playersBehindEngine[i].rb) 
            {
                playersBehindEngine[i].rb.AddForce(-Vector3.forward * pushForce); // add force to push players downward
            }
        }

        for (int i = 0; i < packagesBehindEngine.Count; i++)
        {
            if (packagesBehindEngine[i] && packagesBehindEngine[i].rb) 
            {
                packagesBehindEngine[i].rb.AddForce(-Vector3.forward * pushForce); 
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (pushObjects)
        {
            // OR-ing the object's layer bit into the mask leaves it unchanged only when that bit
            // was already set; for layer 8 the bit is 256.
            if ((physicsLayermask == (physicsLayermask | (1 << other.gameObject.layer))))
            {
                PlayerController player = other.GetComponent<PlayerController>();
                // A collider whose PlayerController is already listed falls through to the Package
                // check.
                if (player && !playersBehindEngine.Contains(player))
                {
                    playersBehindEngine.Add(player);
                }
                else
                {
                    Package package = other.GetComponent<Package>();
                    if (package && !packagesBehindEngine.Contains(package))
                    {
                        packagesBehindEngine.Add(package);
                    }
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (pushObjects)
        {
            // Mirrors OnTriggerEnter; while pushObjects is false, exits are ignored and earlier
            // entries stay listed.
            if (physicsLayermask == (physicsLayermask | (1 << other.gameObject.layer)))
            {
                PlayerController player = other.GetComponent<PlayerController>();
                if (player && playersBehindEngine.Contains(player))
                {
                    playersBehindEngine.Remove(player);
                }
                else
                {
                    Package package = other.GetComponent<Package>();
                    if (package && packagesBehindEngine.Contains(package))
                    {
                        packagesBehindEngine.Remove(package);
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        // Stops both loops when the engine is disabled, pairing with the assignment in OnEnable.
        AudioController.I.StopLoop(engineDefaultSoundLoopInstance, true);
        AudioController.I.StopLoop(engineWarpSoundLoopInstance, true); 
    }
}
