/*
 * Collectible currency package whose synced pickup plays sound and particles, hides its model and
 * collider, and clears the pickup highlight on the collecting player. On the master client it then
 * removes the package straight away. When disabled it also takes itself out of the spawner's
 * packagesSpawned list.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/* Currency package that players can pick up; removed from its spawner when disabled */
public class DoubloonPackage : Package
{
    [Tooltip("Particles that play when bot is collected")]
    [SerializeField]
    ParticleSystem pickupParticles;

    [SerializeField]
    GameObject model;
    [SerializeField]
    GameObject colliderGO;

    [Header("Debug")]
    [ReadOnly]
    public SpacePackageSpawner spawner;

    [PunRPC]
    protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID)
    {
        base.PickupSynced(characterPhotonID, dispenserPhotonID);

        Character characterWhoPickedUp = null;
        if (characterPhotonID >= 0)
        {
            characterWhoPickedUp = PhotonView.Find(characterPhotonID).GetComponent<Character>();
        }

        // Play audio for all players
        AudioController.I.PlayOneShot(pickUpSound, transform, Ship.Type.playerShip);

        // Particles
        if (pickupParticles)
        {
            pickupParticles.Play();
        }

        if (model)
        {
            model.SetActive(false);
        }

        if (colliderGO)
        {
            colliderGO.SetActive(false);
        }
        
        canBePickedUp = false;

        // Mix of unity events and explicit calls
        if (characterWhoPickedUp != null && characterWhoPickedUp is PlayerController)
        {
            PlayerController controller = characterWhoPickedUp as PlayerController;
            controller.ToggleInteractionHighlight(false, controller.transform, false);
        }

        // Unlike the chase bot there is no delay before removal; only the master client calls
        // DropAndDestroy.
        if (PhotonNetwork.IsMasterClient)
        {
			DropAndDestroy();
		}
    }

	protected override void OnDisable()
	{
		base.OnDisable();

		// Only runs when a spawner was assigned, keeping that spawner's list to packages still
		// enabled.
		if (spawner)
		{
			spawner.packagesSpawned.Remove(this);
		}
	}
}
