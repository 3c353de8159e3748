/*
 * Sends damage dealt to this weak spot on to the parent Ship, multiplied, instead of running the
 * base damage handling.
 */
using UnityEngine;
using Photon.Pun;

public class WeakSpotInteractableHealth : InteractableHealth
{
    [Tooltip("When damaged, what multiplier should be applied to the projectile's damage before it is applied to the ship")]
    [SerializeField] private float damageMultiplier = 3f;

    private Ship ship;

    

    private void OnEnable()
    {
        if(!ship)
        {
            ship = GetComponentInParent<Ship>();
        }

        
    }


    

    protected override void TakeDamageFromEvent(float damage, bool enableCriticalHitVulnerability, bool blockedByArmor, int projectilesGunPhotonID)
    {
        // The damage event fires for every hit, including hits with zero damage.
        takeDamageEvent.Invoke();

        Gun gunShooting = null;
        PhotonView view = PhotonView.Find(projectilesGunPhotonID);
        if(view)
        {
            gunShooting = view.GetComponent<Gun>();
        }

        if (damage > 0)
        {
            // With the default multiplier of 3, a 10-damage hit costs the ship 30; the same
            // multiplied value is shown on the damage panel.
            ship.health.TakeShipDamage(damage * damageMultiplier, false, false, gunShooting);
            damagePanel.ShowNumber(damage * damageMultiplier, Vector3.zero);
        }
    }

    
}
