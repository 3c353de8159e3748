/*
 * Plays grow and shrink animations on a panel through Animator triggers, growing automatically on
 * enable when growOnEnable is set. After a shrink it deactivates the object once the animation
 * length has passed. isGrown only mirrors the last trigger sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DefaultPanel : MonoBehaviour
{
    [SerializeField] private bool growOnEnable = true;
    [Header("Debug")]
    [ReadOnly][SerializeField] private bool isGrown = false;

    Animator anim;

    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        if (growOnEnable)
        {
            GrowPanel();
        }
    }

    public void GrowPanel()
    {
        anim.SetTrigger("growPanel");
        isGrown = true;
    }

    public void ShrinkPanel()
    {
        anim.SetTrigger("shrinkPanel");
        isGrown = false;

        StartCoroutine(DisableAfterShrink());//Disable
    }

    IEnumerator DisableAfterShrink()
    {
        // The wait length is read from the current state on layer 0 as soon as the coroutine
        // starts, right after the shrink trigger is set.
        yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);

        // The pivot is reset to the centre before deactivating, so the next grow starts from a
        // centred pivot.
        GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);//Reset pivot
        gameObject.SetActive(false);

        yield return null;
    }
}
