/*
 * Plays door audio through the shared AudioController, tagging each sound with the ship type of
 * the DoorInteractable above this object. DoorOpen and ForcedOpen fire one-shots, and
 * ToggleForcingSoundLoop starts or stops one looping instance that is kept across calls.
 * ForcedOpen also deactivates the parent door.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class DoorAnimationSounds : MonoBehaviour
{
    [EventRef]
    [Tooltip("Sound played when a door is being forced open")]
    public string doorOpenSound;
    [EventRef]
    [Tooltip("Sound played when a door is being forced open")]
    public string doorForcingSoundLoop;
    [EventRef]
    [Tooltip("Sound played when a door has been forced open")]
    public string doorForcedSound;

    private DoorInteractable doorInteractable;
    /// <summary>
    /// Reused across toggles: AssignLoopInstance receives the previous instance each time the loop
    /// is switched on.
    /// </summary>
    private EventInstance forcingSoundLoopInstance;
    private void OnEnable()
    {
        if (!doorInteractable)
        {
            // Looked up once and kept; every sound method reads its ship type, so the component
            // needs a DoorInteractable above it.
            doorInteractable = GetComponentInParent<DoorInteractable>();
        }
    }

    public void DoorOpen()
    {
        AudioController.I.PlayOneShot(doorOpenSound, transform, doorInteractable.ship.shipType);
    }
    public void ToggleForcingSoundLoop(bool on)
    {
        if (on)
        {
            forcingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, doorForcingSoundLoop, 
                forcingSoundLoopInstance, doorInteractable.ship.shipType);
            AudioController.I.PlayLoop(forcingSoundLoopInstance, "forcing door open");
        }
        else
        {
            AudioController.I.StopLoop(forcingSoundLoopInstance);
        }
    }

    public void ForcedOpen()
    {
        AudioController.I.PlayOneShot(doorForcedSound, transform, doorInteractable.ship.shipType);
        doorInteractable.Deactivate();
    }

    private void OnDisable()
    {
        // Only this path passes the extra true flag to StopLoop; the toggle path stops the loop
        // without it.
        AudioController.I.StopLoop(forcingSoundLoopInstance, true);
    }
}
