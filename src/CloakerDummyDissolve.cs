/*
 * Loops a dissolve on a dummy while its object is active: dissolve on, hold for
 * shader.dissolveDuration plus waitDuration, dissolve off, wait dissolveDuration again, then
 * restart. Keeping the running coroutine in dissolveCo lets enabling and disabling stop the old
 * cycle instead of stacking a second one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloakerDummyDissolve : MonoBehaviour
{
    [SerializeField]
    private float waitDuration = 1f;

    private CharacterShaderController shader;
    private IEnumerator dissolveCo;

    void OnEnable()
    {
        if (shader == null)
        {
            shader = GetComponent<CharacterShaderController>();
        }
        if (dissolveCo != null)
        {
            StopCoroutine(dissolveCo);
        }
        dissolveCo = Dissolve();
        StartCoroutine(dissolveCo);
    }

    IEnumerator Dissolve()
    {
        shader.ToggleDissolve(true);
        yield return new WaitForSeconds(shader.dissolveDuration);
        yield return new WaitForSeconds(waitDuration);
        shader.ToggleDissolve(false);
        yield return new WaitForSeconds(shader.dissolveDuration);
        dissolveCo = null;
        // The next cycle is scheduled only while the object is still active.
        if (this.gameObject.activeInHierarchy)
        {
            dissolveCo = Dissolve();
            StartCoroutine(dissolveCo);
        }
    }

    void OnDisable()
    {
        if (dissolveCo != null)
        {
            StopCoroutine(dissolveCo);
            dissolveCo = null;
        }

    }
}
