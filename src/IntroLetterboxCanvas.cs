using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class IntroLetterboxCanvas : MonoBehaviour
{
    [Tooltip("Black bars at top and bottom of screen for cinematic effect")]
    [SerializeField]
    private RectTransform[] letterboxPanels;
    [SerializeField]
    private float shrinkDuration = 2;

    private IEnumerator hideCo;

    public void HideLetterbox()
    {
        if (hideCo != null) StopCoroutine(hideCo);
        if (gameObject.activeInHierarchy)
        {
            hideCo = HideCoroutine();
            StartCoroutine(hideCo);
        }
    }

    private IEnumerator HideCoroutine()
    {
        float timer = 0;

        Vector3 scale = Vector3.one;

        while (timer < 1)
        {
            scale.y = 1 - timer;
            for (int i = 0; i < letterboxPanels.Length; i++)
            {
                letterboxPanels[i].localScale = scale;
            }
            timer += Time.deltaTime / shrinkDuration;
            yield return null;
        }
        for (int i = 0; i < letterboxPanels.Length; i++)
        {
            letterboxPanels[i].gameObject.SetActive(false);
        }

        hideCo = null;
    }
}
