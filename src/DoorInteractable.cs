/*
 * A ship door that opens for colliders on chosen layers, can be forced open by its owner holding
 * interact, and retags the pathfinding graph when it breaks or is repaired. Each FixedUpdate the
 * owning client derives forcingOpen from input and state. Only when that differs from the
 * animator's forceOpen bool does it broadcast ToggleForceOpenSynced, which sets the bool and
 * starts or stops the forcing sound loop on every client. Changing to idle, broken or unusable
 * turns forcing off again, and a screen-space panel follows the door while forcing is shown.
 */
using System;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using Pathfinding;

public class DoorInteractable : Interactable
{
    [Header("Door")]
    [SerializeField] private Animator fixedAnim = null;
    [Tooltip("Layers of the players/objects doors will open for")]
    [SerializeField] private LayerMask doorTriggerLayerMask;
    [Tooltip("The gameobject housing the collider that marks the navmesh with tags " +
             "so bots know if door is working or broken")]
    [SerializeField] private GraphUpdateScene navmeshTags;
    [SerializeField] private RectTransform forcingDoorPanel;
    [SerializeField] private Transform forcingDoorPosition;
    [SerializeField] private Vector2 forcingDoorIconOffset = Vector2.zero;

    [Header("Door Debug")]
    [ReadOnly] [SerializeField] private bool forcingOpen;

    private DoorAnimationSounds doorForcedOpen;
    private bool playingForcingSoundLoop;
    /// <summary>
    /// Captured in OnEnable and used to move the navmesh tag collider back into place before each
    /// retag.
    /// </summary>
    private Vector3 startingWorldPosition = Vector3.zero;
    private Camera cam;

    public override void OnEnable()
    {
        base.OnEnable();
        
        doorForcedOpen = GetComponentInChildren<DoorAnimationSounds>(true);
        startingWorldPosition = transform.position;
        cam = Camera.main;
    }

    private void FixedUpdate()
    {
        base.Update();
        // Reset every step and set true only for the owner, so on other clients the forcing panel
        // is always hidden.
        forcingOpen = false;
        if (photonView.IsMine)
        {
            if (state == State.inUse && playerInput && playerInput.interactHold)
            {
                forcingOpen = true;
            }
            //set the animation state bools that are controlled in the animation
            if (forcingOpen && !fixedAnim.GetBool("forceOpen"))
            {
                // Comparing against the animator bool means the RPC is sent only when the value
                // changes, not on every physics step.
                ToggleForceOpen(true);
            }
            else if (!forcingOpen && fixedAnim.GetBool("forceOpen"))
            {
                ToggleForceOpen(false);
            }    
        }
        forcingDoorPanel.gameObject.SetActive(forcingOpen);
        if (forcingDoorPanel.gameObject.activeInHierarchy)
        {
            // Projects the world anchor into screen pixels using the camera cached in OnEnable,
            // then adds the fixed pixel offset.
            forcingDoorPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, forcingDoorPosition.position) + forcingDoorIconOffset;   
        }
    }

    private void ToggleForceOpen(bool forceOpen)
    {
        forcingDoorPanel.gameObject.SetActive(forceOpen);
        if (photonView.IsMine)
        {
            photonView.RPC("ToggleForceOpenSynced", RpcTarget.All, forceOpen);    
        }
    }

    [PunRPC]
    private void ToggleForceOpenSynced(bool forceOpen)
    {
        fixedAnim.SetBool("forceOpen", forceOpen);
        if (forceOpen)
        {
            // Guards against restarting the loop when true arrives twice; the off branch stops the
            // loop every time.
            if (!playingForcingSoundLoop)
            {
                doorForcedOpen.ToggleForcingSoundLoop(true);
                playingForcingSoundLoop = true;
            }
        }
        else
        {
            doorForcedOpen.ToggleForcingSoundLoop(false);
            playingForcingSoundLoop = false;
        }
    }

    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);
        // A broken door that is not burning becomes usable by a player with empty hands or
        // carrying a toolbox, even when the base check refused.
        if (state == State.broken && !interactableHealth.interactableFire.isOnFire)
        {
            if (player.packageBeingCarried == null || player.packageBeingCarried.packageType == Package.Type.toolbox)
            {
                canInteract = true;
            }
        }

        return canInteract;
    }
    
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        State state = (State) toStateIndex;
        switch (state)
        {
            case State.idle:
            case State.broken:
            case State.unusable:
                ToggleForceOpenSynced(false);
                break;
        }
    }
    
    public override void BreakInteractable()
    {
        base.BreakInteractable();
        // Tag 2 marks the door broken and tag 0 marks it working; bots read these tags from the
        // graph.
        SetNavmeshTag(2);
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();
        SetNavmeshTag(0);
    }

    private void SetNavmeshTag(int tagIndex)
    {
        navmeshTags.transform.position = startingWorldPosition;
        navmeshTags.setTag = tagIndex;
        navmeshTags.Apply();
    }

    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);
        // Layer test: shifting 1 by the layer index gives that layer's mask bit, e.g. layer 8
        // gives 256, which must be set in doorTriggerLayerMask. The door opens only while it has
        // health left and is not on fire.
        if(((1 << collision.gameObject.layer) & doorTriggerLayerMask) != 0
                && interactableHealth.currentHealth > 0f && !interactableHealth.interactableFire.isOnFire
                && !fixedAnim.GetBool("open"))
        {
            fixedAnim.SetBool("open", true);
        }
    }
    
    public override void OnTriggerExit(Collider collision)
    {
        base.OnTriggerExit(collision);
        // Closing ignores health and fire, so any matching collider that leaves closes the door.
        if(((1 << collision.gameObject.layer) & doorTriggerLayerMask) != 0)
        {
            fixedAnim.SetBool("open", false);
        }
    }
}
