using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BotNameGenerator : MonoBehaviour
{
    [Header("Text")]
    [Tooltip("Key to search localization file to get all possible names for the bot")]
    [SerializeField]
    private string nameKey = "bot_name";

    [Tooltip("Reference to the text component that will be updated when the bot gets its name")]
    [SerializeField]
    private Text nameText;

    [Header("Other")]
    [Tooltip("How long name takes to fade in and out")]
    [SerializeField]
    private float fadeTime = 0.3f;

    [Header("Debug")]
    [Tooltip("Whether or not the bot has been cloaked by a cloaking interactable")]
    public bool botIsCloaked;

    private IEnumerator nameCoroutine;
    private CanvasGroup canvasGroup;

    void OnEnable()
    {
        canvasGroup = GetComponentInChildren<CanvasGroup>();
        nameText.GetComponent<LocalizedText>().key = GenerateBotName();

        nameText.gameObject.SetActive(true);
    }

    private void LateUpdate()
    {
        //Stop text box from trying to billboard towards the main camera, and just have a CanvasGroup follow the bot
        transform.rotation = Quaternion.identity;

    }

    string GenerateBotName()
    {
        // Matches every entry whose name contains nameKey, and returns the entry's name as the
        // localization key.
        List<BG_LocalizedText> localizedTexts = BG_LocalizedText.FindEntities(entity => !string.IsNullOrEmpty(entity.name) && entity.Name.IndexOf(nameKey) != -1);

        if (localizedTexts.Count > 0)
        {
            int randomInt = Random.Range(0, localizedTexts.Count);
            return localizedTexts[randomInt].name;
        }

        Debug.LogError("Couldn't find bot name for: " + nameKey);
        return "";
    }

    public void ShowBotName(float delayBeforeHidingName)
    {
        //Don't show if only one alien was just created for the intro (looks odd to see another alien move and shoot a gun while there's one visible)
        if (GameController.I.missionC.currentMission && GameController.I.missionC.currentMission == GameController.I.missionC.intro)
            return;
        
        // Only one show runs at a time; calls made during it are ignored.
        if (nameCoroutine == null && !botIsCloaked)
        {
            nameCoroutine = ShowNameCouroutine(delayBeforeHidingName);
            StartCoroutine(nameCoroutine);
        }
    }

    IEnumerator ShowNameCouroutine(float delayBeforeHidingName)
    {
        //Fade in
        while (canvasGroup.alpha < 1)
        {
            // Fades over fadeTime, e.g. 0.3 s from alpha 0 to 1.
            canvasGroup.alpha += Time.deltaTime / fadeTime;
            yield return null;
        }

        //Wait
        yield return new WaitForSeconds(delayBeforeHidingName);

        //Fade out
        while (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha -= Time.deltaTime / fadeTime;
            yield return null;
        }

        nameCoroutine = null;
        yield return null;
    }
}
