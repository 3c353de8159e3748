/*
 * Moves a newly installed gun's rotating base to a custom transform and can hide the gun's wall
 * object. It listens to the sibling slot's purchaseCompleteEvent while enabled and acts only when
 * the new occupant is a Gun. Interactables found already in the slot at startup do not raise that
 * event.
 */
using UnityEngine;

[RequireComponent(typeof(InteractableSlot))]
public class InteractableSlotCustomGunPosition : MonoBehaviour
{
    [Tooltip("Where the gun's base and barrel will move to")]
    [SerializeField] Transform customGunBasePosition;
    [Tooltip("Should the interactable slot disable the gun's standard wall")]
    [SerializeField] bool disableGunWall = true;

    InteractableSlot slot;

    private void OnEnable()
    {
        slot = this.GetComponent<InteractableSlot>();
        slot.purchaseCompleteEvent.AddListener(UpdateGunPosition);
    }

    void UpdateGunPosition()
    {
        // The cast yields null for non-gun occupants, so other interactables are left untouched.
        Gun newGun = slot.interactableInSlot as Gun;
        if(newGun != null)
        {
            //Move gun into place if it's being moved with a different transform than this one
            if(customGunBasePosition != null && newGun.gameObjectToRotate != null)
            {
                newGun.gameObjectToRotate.position = customGunBasePosition.position;
            }

            //Disable the gun's wall object if specified
            if(disableGunWall && newGun.gunWallGameObject != null)
            {
                newGun.gunWallGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Pairs with OnEnable, so a disabled component stops reacting to installs.
    /// </summary>
    private void OnDisable()
    {
        slot.purchaseCompleteEvent.RemoveListener(UpdateGunPosition);
    }
}
