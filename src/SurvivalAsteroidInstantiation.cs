/*
 * Runs on every client when a survival asteroid is network-instantiated. It reads the spawner and
 * target view IDs that SurvivalAsteroidSpawner.SpawnAsteroid packs into the instantiation data. It
 * parents the asteroid under the spawner and adds it to the spawner's asteroidsSpawned list, which
 * EndSpawning later walks to call ProjectileMissed. It then aims the Projectile at the chosen
 * interactable on the player ship.
 */
using UnityEngine;
using Photon.Pun;

public class SurvivalAsteroidInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        if(data == null)
        {
            Debug.LogError("Survival asteroid spawned with no instantiation data");
            return;
        }

        // Index 0 holds the spawner's view ID and index 1 the target interactable's view ID, the
        // order SpawnAsteroid writes them in.
        int spawnerPhotonViewID = (int)data[0];
        int targetTransformPVID = (int)data[1];

        Projectile projectile = GetComponent<Projectile>();
        
        //set spawner values
        PhotonView spawnerPhotonView = PhotonView.Find(spawnerPhotonViewID);

        SurvivalAsteroidSpawner spawnerComponent = null;

        if(spawnerPhotonView != null)
        {
            spawnerComponent = spawnerPhotonView.GetComponent<SurvivalAsteroidSpawner>();

            transform.parent = spawnerComponent.asteroidParent;

            projectile.gunThatFiredProjectile = spawnerComponent.gunComponent;

            // The Contains check keeps each projectile in the list at most once.
            if(!spawnerComponent.asteroidsSpawned.Contains(projectile)) spawnerComponent.asteroidsSpawned.Add(projectile);
        }

        //set target
        PhotonView targetTransformPhotonView = PhotonView.Find(targetTransformPVID);

        InteractableHealth targetInteractableHealth = null;

        if(targetTransformPhotonView)
        {
            targetInteractableHealth = targetTransformPhotonView.GetComponent<Interactable>().interactableHealth;

            projectile.targetShip = GameController.I.variables.playerShip;
            projectile.targetInteractable = targetInteractableHealth;

            //Set offset based on where impact will occur on player ship
            projectile.targetPosRelativeToShip = targetInteractableHealth.transform.position - GameController.I.variables.playerShip.transform.position;
        }
    }
}
