using Photon.Pun;
using UnityEngine;

/// <summary>
/// A button whose damage turns the station, with no breaking or state-change behaviour.
/// </summary>
public class RotationButton : Interactable
{
    [Tooltip("If the button should wait before rotating the ship, how long should it wait")]
    [SerializeField] private float rotationDelay = 3;

    private InteractableHealth health;
    private BossRotatingSpacestation spacestation;

    public override void OnEnable()
    {
        base.OnEnable();

        if (!health)
            health = GetComponentInChildren<InteractableHealth>();

        // Taking damage calls the rotation at once; the delayed variant is not the one registered.
        health.takeDamageEvent.AddListener(RotateSpacestation);
    }

    public override void BreakInteractable()
    {

    }

    private void RotateSpacestationAfterDelay()
    {
        Invoke("RotateSpacestation", rotationDelay);
    }

    public void RotateSpacestation()
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        if (!spacestation)
            spacestation = GetComponentInParent<BossRotatingSpacestation>();

        //Count the arms that have not been assigned by the spacestation
        int activeArmCount = 0;
        // Counts the empty arm slots. Comparing against ship adds nothing, because a null slot is
        // never equal to ship unless ship is itself null.
        for (int i = 0; i < spacestation.arms.Length; i++)
        {
            if (spacestation.arms[i] != ship && spacestation.arms[i] == null)
                activeArmCount++;
        }

        // With two or more slots empty the arms are probably not yet registered, so no rotation
        // happens.
        if (activeArmCount >= 2) //Stop the spacestation from rotating if more than one arm is unassigned
            return;

        //Don't rotate the spacestation if it's in the process of rotating.
        //Additional rotations would be queued up to play after the first anyway
        if (spacestation.waitCoroutine == null && spacestation.rotationCoroutine == null) //Don't begin another rotation while waiting to start a rotation, or in the middle of rotating
            spacestation.RotateSpacestation();
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {

    }
}
