using Photon.Pun;
using UnityEngine;

/// <summary>
/// A bomb in flight that turns into a physical package on impact.
/// </summary>
public class BombProjectile : Missile
{
    Package package;

    // prevents interactable collisions until hitting the shield
    public override void OnEnable()
    {
        base.OnEnable();
        if (!package)
            package = GetComponent<Package>();
        package.colliderForPhysics.enabled = false;
    }

    public override void ProjectileHit(ShieldBubble shieldThatWasHit)
    {
        // The physics collider is turned on only after the base hit logic runs, which keeps the
        // bomb from being picked up or bumped while it is in flight.
        base.ProjectileHit(shieldThatWasHit);

        package.colliderForPhysics.enabled = true;

        // The rotation is reset so the bomb lands upright whatever angle it flew in at.
        transform.rotation = Quaternion.identity;

        // hard bomb drop if we hit a shield
        if (shieldThatWasHit)
        {
            package.DropAndDestroy();
        }
    }
}
