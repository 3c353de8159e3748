/*
 * Each time the watched InteractableHealth takes damage, starts a pass over the shield controllers
 * in order. For each one it waits the set delay, fully repairs its health and shows its bubble if
 * hidden. Damage taken during a pass does not start another.
 */
using System.Collections;
using UnityEngine;

public class FlipBossReenableShields : MonoBehaviour
{
    [SerializeField] private InteractableHealth health;

	[Header("Reactivating Shields")]
	[SerializeField] private float timeBetweenEachShieldReactivation = 1;
    [SerializeField] private ShieldController[] shieldControllers;

    private IEnumerator shieldReactivationCo;

    private void OnEnable()
    {
        health.takeDamageEvent.AddListener(ResetShields);
    }

    private void OnDisable()
    {
        // Unity stops running coroutines on disable, so the pass is no longer in progress.
        shieldReactivationCo = null;
    }

    private void ResetShields()
    {
        // The activeInHierarchy check is needed because Unity can't start a coroutine on an
        // inactive object.
        if (shieldReactivationCo == null && shieldControllers.Length > 0 && gameObject.activeInHierarchy)
        {
            shieldReactivationCo = ReactivateShields();
            StartCoroutine(shieldReactivationCo);
        }
    }

    private IEnumerator ReactivateShields()
    {
        // One WaitForSeconds is reused for every step. For example, three shields with a 1 s delay
        // take about 3 s.
        var delay = new WaitForSeconds(timeBetweenEachShieldReactivation);

        for (int i = 0; i < shieldControllers.Length; i++)
        {
			if (timeBetweenEachShieldReactivation > 0)
				yield return delay;

			var shield = shieldControllers[i];
            shield.interactableHealth.CompleteRepair(false, true, 0);

			if (!shield.shieldBubble.gameObject.activeInHierarchy)
				shield.ToggleShieldBubble(true);

			yield return null;
        }

        // Clearing the handle lets the next hit start a new pass.
        shieldReactivationCo = null;

        yield return null;
    }
}
