/*
 * Base effect for an ability. On enable it moves under the ship's packages parent, grows its scale
 * from 0.01 up to radius, and then calls TriggerAbility for subclasses to override. The shown
 * subclasses end by calling DisableAbility, which moves the object back under its Ability and
 * hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityObject : MonoBehaviour
{
    [HideInInspector]
    public Ability ability;
    public float radiusGrowDuration = 0.5f;
    public float radius = 10; // should also be scale
    private IEnumerator radiusCoroutine;

    public virtual void OnEnable()
    {

        if (!ability)
        {
            ability = GetComponentInParent<Ability>();
        }

        transform.parent = ability.player.ship.packagesParent; // changing scale of ability was also changing ship scale

        // Restarting stops any earlier growth, so two coroutines never scale the object at once.
        if (radiusCoroutine != null)
        {
            StopCoroutine(radiusCoroutine);
        }
        radiusCoroutine = RadiusEffect();
        StartCoroutine(radiusCoroutine);
    }

    IEnumerator RadiusEffect()
    {
        var scale = 0.01f;
        transform.localScale = Vector3.one * scale;
        transform.gameObject.SetActive(true);
        while(transform.localScale.x < radius)
        {
            // Growth speeds up each frame. At 60 fps with the defaults, scale rises by about 0.033
            // per frame, and radius 10 is passed after roughly 24 frames.
            scale += (Time.deltaTime / radiusGrowDuration);
            transform.localScale += (Vector3.one * scale);
            yield return null;
        }

        transform.localScale = Vector3.one * radius;

        TriggerAbility();

        radiusCoroutine = null;

        yield return null;
    }

    public virtual void TriggerAbility()
    {
        // do an override on this to create fun custom abilities!
    }

    public virtual void DisableAbility()
    {
        transform.parent = ability.transform;
        transform.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }
}
