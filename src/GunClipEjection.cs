/*
 * Controls an ejected ammo-clip model. Enabling it records its local position and plays the
 * ejection sound. DissolveOut runs the dissolve effect on every CharacterShaderController child,
 * waits, and then deactivates the object. OnDisable puts it back at its start pose and resets the
 * dissolve so it can be shown again.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class GunClipEjection : MonoBehaviour
{
    [Tooltip("Sound played when a gun is fired")]
    [EventRef] public string ejectionSound;

    private CharacterShaderController[] dissolveComponents;
    private Vector3 startingPos = Vector3.zero;
    private Ship ship;

    private void OnEnable()
    {
        // The position is captured on each enable so that OnDisable can restore it after the clip
        // has moved.
        startingPos = transform.localPosition;

        // The children and the parent Ship are looked up only once and then reused on later
        // enables.
        if (dissolveComponents == null)
            dissolveComponents = GetComponentsInChildren<CharacterShaderController>();

        if (!ship)
            ship = GetComponentInParent<Ship>();
        if (ejectionSound != "")
            AudioController.I.PlayOneShot(ejectionSound, transform, ship.shipType);
    }

    public void DissolveOut()
    {
        StartCoroutine(Dissolve());
    }

    IEnumerator Dissolve()
    {
        if(dissolveComponents.Length > 0)
        {
            for (int i = 0; i < dissolveComponents.Length; i++)
            {
                dissolveComponents[i].ToggleDissolve(true);
            }

            // The wait uses the first component's dissolveDuration for all of them. With no
            // components, the clip deactivates at once.
            yield return new WaitForSeconds(dissolveComponents[0].dissolveDuration);
        }
        

        gameObject.SetActive(false);

        yield return null;
    }

    private void OnDisable()
    {
        transform.localPosition = startingPos;
        transform.localRotation = Quaternion.identity;

        // activeSelf can still be true here when the object was disabled through a parent. Turning
        // it off makes the clip stay hidden once the parent is active again.
        if (gameObject.activeSelf)
            gameObject.SetActive(false);
        

        foreach (CharacterShaderController dc in dissolveComponents)
        {
            dc.Reset();
        }
    }
}
