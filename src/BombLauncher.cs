/*
 * Fires bombs at a ship's floor on a charge cycle. Update fills the charge over the upgrade's
 * cooldown, and CheckIfCanFireOrCharge allows firing only at full charge and, for players, only
 * with the aim preview showing. Fire broadcasts the aimed point: the master client spawns the bomb
 * as a room object carrying its target data, while every client runs the firing effects and
 * advances the bomb count, resetting the charge once capacity is used up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Photon.Pun;
using Photon.Realtime;

public class BombLauncher : Gun
{
    [Header("Bomb Launcher")]
    [Tooltip("Preview object in the aim indicator, used to determine if player is aiming at valid floorspace")]
    [SerializeField] private GameObject bombAimPreview;
    [SerializeField] private GameObject bombPrefab;
    [SerializeField] private Projectile tempProjectileComponent;

    [Header("Bomb Launcher Charging")]
    [SerializeField] private Image chargeRadial;
    [Tooltip("Visual to show the launcher is ready to fire a bomb")]
    [SerializeField] private GameObject contentsIndicator;

    [Header("Bomb Launcher Debug")]
    [Tooltip("The index of the next bomb to be fired (linked to capacity)")]
    [SerializeField] private int currentBombIndex;

    public override void Update()
    {
        base.Update();
        if (chargeRadial.gameObject.activeInHierarchy)
        {
            if (state == State.idle || state == State.inUse)
            {
                if (currentChargePercent < 1f)
                {
                    // Charge grows by deltaTime divided by cooldown, so with a cooldown of 4
                    // seconds a charge goes from 0 to 1 in 4 seconds; the clamp holds it at 1.
                    currentChargePercent = Mathf.Clamp(currentChargePercent + Time.deltaTime / interactableUpgrade.cooldown, 0f, 1f);
                    chargeRadial.fillAmount = currentChargePercent;
                }
                else
                {
                    if (!contentsIndicator.activeInHierarchy)
                    {
                        contentsIndicator.SetActive(true);
                    }
                }
            }
        }
    }



    public override bool CheckIfCanFireOrCharge()
    {
        bool canFire = base.CheckIfCanFireOrCharge();

        //additional check for player bomb launchers to wait for valid consoles
        if (canFire && characterUsingObject is PlayerController)
        {
            //if not hitting valid floor, don't charge (bomb aimer changes colour to show invalid)
            if (!bombAimPreview.activeInHierarchy)
            {
                canFire = false;
            }
        }

        //not fully charged
        if (currentChargePercent < 1f)
        {
            canFire = false;
        }

        return canFire;
    }

    public override void Fire()
    {
        Vector3 position = aimingIndicator.projectileTargetLocation.position;

        // The position is sent with both RPCs so every client, including the master that spawns
        // the bomb, works from the same aim point; the spawn RPC is sent first.
        photonView.RPC("InstantiateBombSynced", RpcTarget.All, position);
        photonView.RPC("FireBombSynced", RpcTarget.All, position);
    }

    [PunRPC]
    private void InstantiateBombSynced(Vector3 aimingIndicatorPosition)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        AimingIndicator indicator = aimingIndicator;
        // The received point is written onto this client's indicator before SetTargetPosition and
        // SetOriginGun fill the scratch projectile component used to build the spawn data.
        indicator.projectileTargetLocation.position = aimingIndicatorPosition;

        SetTargetPosition(tempProjectileComponent);
        SetOriginGun(tempProjectileComponent);

        int targetShipID = -1;
        if (tempProjectileComponent.targetShip)
        {
            targetShipID = tempProjectileComponent.targetShip.photonView.ViewID;
        }
        else
        {
            Debug.LogError("Can't fire bomb without target ship");
            return;
        }
        Vector3 targetPosRelShip = tempProjectileComponent.targetPosRelativeToShip;
        Vector3 targetPosWorld = tempProjectileComponent.targetPosWorldSpace;
        int firedByID = -1;
        if (tempProjectileComponent.gunThatFiredProjectile)
        {
            firedByID = tempProjectileComponent.gunThatFiredProjectile.photonView.ViewID;
        }
        // BombInstantiation reads these values back by index in this order; -1 stands for a
        // missing launcher.
        object[] launchData = { targetShipID, targetPosRelShip, targetPosWorld, firedByID};
        //spawns one missile, that carries the bomb package
        PhotonNetwork.InstantiateRoomObject(bombPrefab.name, barrels[0].position, barrels[0].rotation, 0, launchData);

        // The scratch component is cleared so no target carries over to the next shot.
        tempProjectileComponent.targetShip = null;
        tempProjectileComponent.targetInteractable = null;
        tempProjectileComponent.targetPosRelativeToShip = Vector3.zero;
        tempProjectileComponent.targetPosWorldSpace = Vector3.zero;
        tempProjectileComponent.gunThatFiredProjectile = null;
    }


    [PunRPC]
    private void FireBombSynced(Vector3 aimingIndicatorPos)
    {
        AimingIndicator indicator = aimingIndicator;
        indicator.projectileTargetLocation.position = aimingIndicatorPos;
        firingCoroutine = FireBombCo();
        StartCoroutine(firingCoroutine);
    }

    IEnumerator FireBombCo()
    {
        firingEvent.Invoke();
        // With a capacity of 3, the third shot brings the index to 3, which empties the charge and
        // restarts the count, so up to three bombs fire per full charge.
        currentBombIndex += 1;

        if (currentBombIndex >= interactableUpgrade.capacity)
        {
            contentsIndicator.SetActive(false);
            //cooldown
            currentChargePercent = 0;
            currentBombIndex = 0;
            chargeRadial.fillAmount = currentChargePercent;
        }

        //triggers animation
        if (anim != null)
        {
            anim.SetTrigger("Fire");
        }

        if (ship)
        {
            AudioController.I.PlayOneShot(firingSound, transform, ship.shipType);
        }

        //rumbles if a local player
        if (rumble)
        {
            rumble.ShakeAndRumble();
        }

        firingCoroutine = null;
        if (deactivateOnFire)
        {
            Deactivate();
        }
        yield return null;
    }
}
