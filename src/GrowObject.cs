using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a pop-in scale effect: from zero up to an expanded scale, down to a slightly shrunk scale,
/// then settles at the starting scale.
/// </summary>
public class GrowObject : MonoBehaviour {
    // True when object is enabled initially
    [SerializeField]
    private bool growOnEnable = true;

    // How much the object expands by initially, before final size
    [SerializeField]
    private float expandedScaleMultiplier = 1.25f;

    // How much the object shrinks by for 0.2s then expands to standard scale
    [SerializeField]
    private float shrunkScaleMultipler = 0.9f;

    // How quickly scale effect happens.  "Scale" only increase
    // in growing/shrinking, then resumes previous scale
    [SerializeField]
    private float scaleEffectDuration = 0.5f;

    // How quickly scale effect happens after stopping.  Goes from "Scale" down to default (then resumes previous scale)
    [SerializeField]
    private float shrinkEffectDuration = 0.2f;

    // When growing the object, should it use the object's starting scale or whatever the object's previous local scale was
    [Tooltip("When growing the object, should it use the object's starting scale or whatever the object's previous local scale was")]
    [SerializeField]
    private bool startScaleFromPrevious;

    // How long the effect should wait at the expanded scale before starting to shrink
    [SerializeField]
    private float scaledWaitDuration;

    // Starting local scale on game object.  Used when reverting object to initial state.
    private Vector3 startingScale = Vector3.zero;

    private IEnumerator growCoroutine;

    private void OnEnable() {
        if (growOnEnable) {
            GrowGameObject();
        }
    }

    public void GrowGameObject() {
        // A zero vector means no scale has been captured yet, so the first call records the
        // current local scale as the target size.
        if (startingScale == Vector3.zero || startScaleFromPrevious) {
            startingScale = transform.localScale;
        }
        // A grow already in progress is not restarted, so repeated calls while growing do nothing.
        if (growCoroutine == null) {
            growCoroutine = GrowGO();
            StartCoroutine(growCoroutine);
        }
    }

    // Controls the effect of growing the object
    private IEnumerator GrowGO() {
        // Two scales used in effect.  Object will grow from near zero to first scale (expand scale), then shrink down slightly then return to regular scale, for effect.
        Vector3 expandedTargetScale = startingScale * expandedScaleMultiplier;
        // With the defaults and a starting scale of 1, the object peaks at 1.25, dips to 0.9, then
        // settles at 1.
        Vector3 shrunkTargetScale = startingScale * shrunkScaleMultipler;

        // Each effect starts from zero scale, whatever size the object had before.
        transform.localScale = Vector3.zero;

        // Timer is used in linear interpolation between current scale and target scale.
        float growTimer = 0;
        while (growTimer < 1) {
            transform.localScale = expandedTargetScale * growTimer;
            // A scaleEffectDuration of zero or less makes this step infinite or negative, so the
            // object jumps to the end of the step at once.
            growTimer += Time.deltaTime / scaleEffectDuration;
            yield return null;
        }
        if (scaledWaitDuration > 0) {
            yield return new WaitForSeconds(scaledWaitDuration);
        }

        float shrinkTimer = 0;
        while (shrinkTimer < 1) {
            transform.localScale = shrunkTargetScale + (expandedTargetScale - shrunkTargetScale) * (1 - shrinkTimer);
            shrinkTimer += Time.deltaTime / shrinkEffectDuration;
            yield return null;
        }

        // The last step always takes 0.2 seconds and no field sets it.
        float finalExpandDuration = 0.2f;
        float finalExpandTimer = 0;
        while (finalExpandTimer < 1) {
            transform.localScale = startingScale - (startingScale - shrunkTargetScale) * (1 - finalExpandTimer);
            finalExpandTimer += Time.deltaTime / finalExpandDuration;
            yield return null;
        }
        // Snap to the exact starting scale, because the timer can finish past 1 and leave a small
        // error.
        transform.localScale = startingScale;
        growCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Stopping the coroutine leaves the object at whatever scale it had mid-effect, and clearing
    /// the handle lets the next enable start a fresh grow.
    /// </summary>
    private void OnDisable() {
        if (growCoroutine != null) {
            StopCoroutine(growCoroutine);
            growCoroutine = null;
        }
    }



}
