/*
 * ExhaustPortInteractable adds nothing to Interactable. MothershipExhaustPort starts accelerating
 * trench scrolling when enabled. It can lock itself to the mothership model at its current offset,
 * and when its ship starts dying it adds a dialogue tag and explodes the mothership.
 */
using Photon.Pun;
using UnityEngine;
using Rewired;

public class ExhaustPortInteractable : Interactable
{
    
}

public class MothershipExhaustPort : MonoBehaviour
{
    private Vector3 positionOffset = Vector3.zero;
    [Header("Debug")]
    [SerializeField] private Transform attachedToMothership;
    public Animator flyAwayExplosionAnim;
    private BossMothership mothership;
    private ShipHealth shipHealth;
    
    private void OnEnable()
    {
        mothership = FindObjectOfType<BossMothership>();
        mothership.backgroundScroller.ToggleScrolling(true, true);
        shipHealth = GetComponent<ShipHealth>();
        shipHealth.shipStartDeath.AddListener(Death);
    }
    /// <summary>
    /// LateUpdate runs after every Update, so the port follows the model's position as already
    /// moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (attachedToMothership != null)
        {
            transform.position = attachedToMothership.position + positionOffset;
        }
    }

    public void LockToMothershipPosition()
    {
        BossMothership mothership = FindObjectOfType<BossMothership>();
        if (mothership)
        {
            // The offset is captured once at lock time. For example, a port 5 units above the
            // model stays 5 units above it.
            positionOffset = transform.position - mothership.model.position;
            attachedToMothership = mothership.model;
        }
    }

    private void Death()
    {
        GameController.I.dialogueC.AddTag(DialogueController.Tag.killedNorgMothership);
        
        mothership.Explode();
    }

    private void OnDisable()
    {
        // Guards against disable before OnEnable has fetched the health component.
        if (shipHealth)
        {
            shipHealth.shipStartDeath.RemoveListener(Death);
        }
    }
}
