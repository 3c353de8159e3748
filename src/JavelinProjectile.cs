/*
 * Declares a projectile type that adds nothing to Projectile and uses its behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.Events;

public class JavelinProjectile : Projectile
{

}
