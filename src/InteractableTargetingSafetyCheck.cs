/*
 * Clears a stuck bot-targeting indicator on an interactable after a mission completes. Start
 * subscribes to the mission controller's completion event. If the indicator is showing, the
 * handler waits safetyDelay seconds, and if it is still showing, it logs an error, empties the
 * list of targeting bots and hides the indicator.
 */
using System.Collections;
using UnityEngine;

public class InteractableTargetingSafetyCheck : MonoBehaviour
{
    [SerializeField] float safetyDelay = 2f;

    InteractableHealth health;

    void Start()
    {
        GameController.I.missionC.completeMissionEvent.AddListener(DisableTargetedByBotIndicator);
    }

    void DisableTargetedByBotIndicator()
    {
        // Health is fetched lazily on the first mission completion.
        if(health == null)
        {
            health = GetComponent<InteractableHealth>();
        }
        if (health != null && health.targetedByBotIndicator.activeInHierarchy)
        {
            StartCoroutine(DisableIndicator());
        }
    }

    IEnumerator DisableIndicator()
    {
        // With a delay of zero or less, the check runs at once, inside the StartCoroutine call.
        if (safetyDelay > 0f)
        {
            yield return new WaitForSeconds(this.safetyDelay);
        }
        
        if (health != null && health.targetedByBotIndicator.activeInHierarchy)
        {
            Debug.LogError("SAFETY: Interactable still targeted by bot at missionComplete, disabling indicator: " + health.interactable.gameObject);
            health.botsTargetingInteractable.Clear();
            health.ToggleBotTargetedIndicator(false, null);
        }
    }

    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(DisableTargetedByBotIndicator);
    }
}
