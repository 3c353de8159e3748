/*
 * Switches every outline component found under the object on or off, optionally turning them off
 * again after a set time, and plays a particle burst using a given material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractableOutline : MonoBehaviour
{
    [Header("Particles")]
    public ParticleSystem modParticles;

    EPOOutline.Outlinable[] outlineableComponents;

    IEnumerator outlineCo;

    private void OnEnable()
    {
        // Get components in case they weren't set otherwise
        if(outlineableComponents == null || outlineableComponents.Length == 0)
        {
            // Includes inactive children; the array is filled only while empty, so outlines added
            // later are not picked up.
            outlineableComponents = GetComponentsInChildren<EPOOutline.Outlinable>(true);
        }
    }

    public void ToggleOutlineComponents(bool on, Color color)
    {
        if(outlineableComponents == null || outlineableComponents.Length == 0)
        {
            return;
        }

        for(int i = 0; i < outlineableComponents.Length; i++)
        {
            // Colour is applied only when turning on; turning off leaves the last colour in place.
            if (on)
            {
                outlineableComponents[i].BackParameters.Color = color;
                outlineableComponents[i].FrontParameters.Color = color;
            }
            outlineableComponents[i].enabled = on;
        }
    }

    public void ToggleOutlineComponents(bool on, Color color, float setDuration)
    {
        ToggleOutlineComponents(on, color);

        // A new timed call replaces any pending timer, so the countdown restarts from the new
        // duration.
        if(on && setDuration > 0)
        {
            if(outlineCo != null)
                StopCoroutine(outlineCo);

            outlineCo = DisableOutlineCoroutine(setDuration);
            StartCoroutine(outlineCo);
        }
    }

    IEnumerator DisableOutlineCoroutine(float duration)
    {
        if (duration > 0)
            yield return new WaitForSeconds(duration);

        ToggleOutlineComponents(false, Color.white);

        outlineCo = null;

        yield return null;
    }

    public void PlayModParticles(Material modMat)
    {
        if(modParticles == null || modMat == null)
        {
            return;
        }

        // The renderer is fetched on each call, and assigning sharedMaterial changes its material
        // without creating a per-renderer copy.
        modParticles.GetComponent<ParticleSystemRenderer>().sharedMaterial = modMat;
        modParticles.Play();
    }
}
