/*
 * Shows the targeted indicator on the interactable that an asteroid projectile is aimed at, once
 * the estimated time to impact falls within targetIndicatorDuration. The indicator is turned off
 * when the projectile hits, misses, or is disabled. Listeners are added on enable and removed on
 * disable, so pooled asteroids can be reused.
 */
using UnityEngine;
using Photon.Pun;

public class SurvivalAsteroid : MonoBehaviour
{
    [Tooltip("How long before hitting the target will the asteroid trigger the interactable's being targeted indicator ")]
    [SerializeField]
    float targetIndicatorDuration = 5.0f;
    bool hasHitTarget;
    Projectile projectile;

    private void OnEnable()
    {
        // Resetting the flag on enable lets a reused asteroid show the indicator again.
        hasHitTarget = false;
        if (!projectile)
        {
            projectile = GetComponent<Projectile>();
        }
        projectile.hitEvent.AddListener(HitOrMissedTarget);
        projectile.missEvent.AddListener(HitOrMissedTarget);
    }

    private void Update()
    {
        if (!projectile || projectile.targetInteractable == null)
        {
            return;
        }

        // For example, 50 units away at speed 10 gives 5 seconds, which turns on the indicator at
        // the default duration. The call repeats every frame while the asteroid stays inside that
        // window.
        float timeToCollideWithTarget = Vector3.Distance(transform.position, projectile.targetInteractable.transform.position) / projectile.speed;
        if (!hasHitTarget && timeToCollideWithTarget <= targetIndicatorDuration)
        {
            projectile.targetInteractable.ToggleBotTargetedIndicator(true, null);
        }
    }

    void HitOrMissedTarget()
    {
        if (projectile && projectile.targetInteractable)
        {
            projectile.targetInteractable.ToggleBotTargetedIndicator(false, null);
        }
        // Setting this flag keeps Update from turning the indicator back on after a hit or miss.
        hasHitTarget = true;
    }

    private void OnDisable()
    {
        if (projectile && projectile.targetInteractable)
        {
            projectile.targetInteractable.ToggleBotTargetedIndicator(false, null);
        }
        // Removing the listeners keeps a re-enabled asteroid from registering them twice.
        if (projectile)
        {
            projectile.hitEvent.RemoveListener(HitOrMissedTarget);
            projectile.missEvent.RemoveListener(HitOrMissedTarget);
        }
    }
}
