/*
 * Draws the armorer's beam as a two-point line from a fixed start point to the armorer's current
 * charger. On a target change, the far end slides from its old position to the new charger over
 * the armorer's switching delay. Clearing the target hides the beam. If the beam was hidden, it
 * snaps straight to the charger and reappears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class RouletteCannonArmorerBeam : MonoBehaviour {
    [SerializeField] private RouletteCannonArmorer armorer;
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private Transform lineStartPoint;
    private bool hasMovedToPosition;
    private IEnumerator moveBeamCo;

    private void Update() {
        lineRenderer.SetPosition(0, lineStartPoint.position);
        // The end point follows the charger only after the slide finishes, so it does not fight
        // MoveBeam's animation.
        if (armorer.currentTargetCharger != null && hasMovedToPosition) lineRenderer.SetPosition(1, armorer.currentTargetCharger.transform.position);
    }

    public void SwitchTarget(RouletteCannonCharger targetCharger) {
        hasMovedToPosition = false;
        if (moveBeamCo != null) StopCoroutine(moveBeamCo);
        if (targetCharger == null) {
            // Deactivating the object also halts its coroutines, so a hidden beam cannot keep
            // animating.
            gameObject.SetActive(false);
            return;
        }

        // An inactive object cannot start coroutines, so a hidden beam snaps into place instead of
        // sliding.
        if (gameObject.activeInHierarchy) {
            moveBeamCo = MoveBeam(targetCharger);
            StartCoroutine(moveBeamCo);
        }
        else {
            lineRenderer.SetPosition(0, lineStartPoint.position);
            lineRenderer.SetPosition(1, targetCharger.transform.position);
            hasMovedToPosition = true;
            gameObject.SetActive(true);
        }
    }

    private IEnumerator MoveBeam(RouletteCannonCharger targetCharger) {
        lineRenderer.SetPosition(0, lineStartPoint.position);
        Vector3 startingPosition = lineRenderer.GetPosition(1);
        Vector3 direction = targetCharger.transform.position - startingPosition;
        float timer = 0;
        while (timer < 1) {
            lineRenderer.SetPosition(1, startingPosition + direction * timer);
            // With a delay of 2, timer rises by 0.5 per second and the end point arrives after 2
            // seconds. The final set lands exactly on the charger's current position.
            timer += Time.deltaTime / armorer.targetSwitchingDelay;
            yield return null;
        }
        lineRenderer.SetPosition(1, targetCharger.transform.position);
        hasMovedToPosition = true;
        moveBeamCo = null;

        yield return null;
    }
}
