using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class IntroSkipDialogue : MonoBehaviour
{
    [Tooltip("Delay after being enabled before the player can skip (to avoid accidental skipping on first frame)")]
    [SerializeField]
    private float delayBeforeCanSkip = 0.2f;
    [Tooltip("Which frames should the player skip to when they press the skip button")]
    [SerializeField]
    private int[] skipToFrames;
    [SerializeField]
    private IntroController introController;
    [SerializeField]
    PlayableDirector playableDirector;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private bool canSkip;

    private void OnEnable()
    {
        canSkip = false;
        StartCoroutine(EnableSkippingAfterDelay());
    }

    private void Update()
    {
        if (!canSkip)
        {
            return;
        }

        for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
        {
            if (Rewired.ReInput.players.GetPlayer(i).GetButtonDown("Skip"))
            {
                SkipDialogue();
            }
        }
    }

    private IEnumerator EnableSkippingAfterDelay()
    {
        if (delayBeforeCanSkip > 0)
        {
            yield return new WaitForSeconds(delayBeforeCanSkip);
        }

        canSkip = true;
        yield return null;
    }

    private void SkipDialogue()
    {
        int skip = 0;
        int currentFrame = Mathf.RoundToInt((float)playableDirector.time * ((TimelineAsset)playableDirector.playableAsset).editorSettings.fps);
        for (int i = skipToFrames.Length - 1; i >= 0; i--)
        {
            if (skipToFrames[i] > currentFrame)
            {
                skip = skipToFrames[i];
            }
        }

        if (skip != 0)
        {
            float newTime = skip / ((TimelineAsset)playableDirector.playableAsset).editorSettings.fps;
            introController.SkipDialogue(newTime);
        }
    }
}
