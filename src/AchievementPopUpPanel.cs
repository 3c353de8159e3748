using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues achievement pop-ups and shows them one at a time; the panel turns itself off when the
/// queue is empty.
/// </summary>
public class AchievementPopUpPanel : MonoBehaviour
{
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private AchievementCard achievementCard;

    [Header("Settings")]
    [SerializeField]
    private float popUpDuration = 5;
    [SerializeField]
    private float delayBetweenPopUps = 1;
    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private List<Achievement> achievementsToShow = new List<Achievement>();

    private IEnumerator popupCoroutine;

    public void ShowAchievement(Achievement achievement)
    {
        // Don't show if game is ending
        if (GameController.I != null && GameController.I.gameHasEnded)
        {
            return;
        }
        // Always activate, but make addition of achievement is handled properly
        this.gameObject.SetActive(true);
        achievementsToShow.Add(achievement);

        // Check if already processing another pop up
        if (popupCoroutine == null && this.gameObject.activeInHierarchy)
        {
            popupCoroutine = PopUp(achievement);
            StartCoroutine(popupCoroutine);
        }
    }

    /// <summary>
    /// Shows a pop up, sets itself to !active at the end, then finishes
    /// </summary>
    /// <returns></returns>
    IEnumerator PopUp(Achievement achievement)
    {
        achievementCard.UpdateCard(achievement);

        anim.SetBool("popUp", true);

        float timer = 0f;
        while (timer < 1)
        {
            // Dividing by popUpDuration lets the timer reach 1 after popUpDuration seconds; for
            // example 5 seconds at 60 fps is about 300 frames.
            timer += Time.deltaTime / popUpDuration;
            yield return null;
        }
        anim.SetBool("popUp", false);

        // Removes the shown achievement before picking the next one, so index 0 is always the
        // oldest one still waiting.
        achievementsToShow.Remove(achievement);

        if (delayBetweenPopUps > 0)
        {
            yield return new WaitForSeconds(delayBetweenPopUps);
        }

        // As another pop up is added, show will be called - so this check is done instead of just popping up current
        Achievement nextPopUp = null;
        if (achievementsToShow.Count > 0)
        {
            nextPopUp = achievementsToShow[0];
        }

        // Cleared before the next pop-up starts so ShowAchievement can tell whether a pop-up is
        // running.
        popupCoroutine = null;
        if (nextPopUp != null && this.gameObject.activeInHierarchy)
        {
            popupCoroutine = PopUp(nextPopUp);
            StartCoroutine(popupCoroutine);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        yield return null;
    }

}
