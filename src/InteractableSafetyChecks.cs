using UnityEngine;
using Photon.Pun;

/// <summary>
/// Makes sure that the interactable has properly deactivated if there was a problem in the usage/character animation 
/// (such as the person getting stuck mid-interactable action, going back to idle and not being correctly reset) 
/// This script is used to manually fix the interactable being thought of as still being used
/// In the past, this happened after refueling as the final event wasn't received by the character it was targeted at (the PV was mismatched somehow)
/// </summary>
public class InteractableSafetyChecks : MonoBehaviour
{
    /// <summary>
    /// Seconds of continuous mismatch. It resets as soon as the state looks consistent again.
    /// </summary>
    float timer = 0;
    float safetyTickInterval = 5f;

    Interactable interactable; //for automatic detection of being actively in use

    private void OnEnable()
    {
        interactable = GetComponent<Interactable>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the master client resets stuck interactables, so clients do not issue conflicting
        // deactivations.
        if (!interactable || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Only do checks for interactable with a user
        if(interactable.state == Interactable.State.inUse || interactable.state == Interactable.State.beingRepaired)
        {
            // Something went wrong if there is no user
            if (!interactable.characterUsingObject)
            {
                timer += Time.deltaTime;
            }
            // Character is somehow using wrong interactable
            else if(interactable.characterUsingObject.characterState != Character.State.usingInteractable
                && interactable.characterUsingObject.characterState != Character.State.repairing)
            {
                timer += Time.deltaTime;
            }
            // No problems with user execting
            else
            {
                timer = 0;
            }
        }
        else
        {
            timer = 0;
        }

        if(timer >= safetyTickInterval)
        {
            SafetyTick();
            timer = 0;
        }        
    }

    void SafetyTick()
    {
        if (!interactable || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        Debug.LogError("SAFETY: Deactivating int - char state desynced: " + interactable.characterUsingObject + interactable + " (" + interactable.state + ")");
        // Deactivate is called once per 5 second interval while the mismatch lasts. The timer is
        // cleared afterwards.
        interactable.Deactivate();
    }
}
