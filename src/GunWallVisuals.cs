/*
 * Drives a wall display that follows the slotted gun's aim. While the gun is in use, its camera
 * glides above the aiming indicator and the display shows the render material; otherwise the
 * display is blacked out. The tracked gun is refreshed from the slot each time a purchase
 * completes.
 */
using UnityEngine;

public class GunWallVisuals : MonoBehaviour
{
	[SerializeField]
	private InteractableSlot slot;
	[SerializeField]
	private float aimingCameraHeight = 50f;
	[SerializeField]
	private float lerpSpeed = 3f;
	[SerializeField]
	private Camera gunCam;
	[SerializeField]
	private MeshRenderer mesh;
	[SerializeField]
	private Material renderMaterial;
	[SerializeField]
	private Material blackMaterial;

	[Header("Debug")]
	[SerializeField]
	private Gun gun;
	[ReadOnly]
	private Vector3 defaultCamPosition = Vector3.zero;

	private void OnEnable()
	{
		// Listening from enable means a gun bought while this component is active becomes the
		// tracked gun.
		slot.purchaseCompleteEvent.AddListener(NewGunPurchased);
	}
	private void Start()
	{
		gunCam.transform.position = defaultCamPosition;
	}

	// Called when a new gun is bought, this makes sure we move to track that gun
	private void NewGunPurchased()
	{
		// The as cast yields null when the slotted interactable isn't a Gun, which keeps the
		// display black.
		gun = slot.interactableInSlot as Gun;
	}

	private void LateUpdate()
	{
		if(gun && gun.characterUsingObject && gun.state == Interactable.State.inUse)
		{
			// Lerps by deltaTime times lerpSpeed. With lerpSpeed 3 at 60 fps the camera closes
			// about 5% of the gap each frame, aiming to sit aimingCameraHeight units above the
			// indicator.
			gunCam.transform.position = Vector3.Lerp(gunCam.transform.position, gun.aimingIndicator.transform.position + (Vector3.up * aimingCameraHeight), Time.deltaTime * lerpSpeed);

			// Material slot 1 is the display surface. sharedMaterials returns a copy, so the array
			// is edited and reassigned, and the check avoids doing that every frame.
			if(mesh.sharedMaterials[1] != renderMaterial)
			{
				Material[] sharedMaterials = mesh.sharedMaterials;
				sharedMaterials[1] = renderMaterial;
				mesh.sharedMaterials = sharedMaterials;
			}
		}
		else
		{
			if(mesh.sharedMaterials[1] != blackMaterial)
			{
				Material[] sharedMaterials = mesh.sharedMaterials;
				sharedMaterials[1] = blackMaterial;
				mesh.sharedMaterials = sharedMaterials;
			}
		}
	}
}
