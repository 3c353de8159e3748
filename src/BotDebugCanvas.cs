/*
 * Shows a bot's target, priority, state and recent state changes on a panel kept over the bot's
 * screen position. The parent Bot feeds state-change strings through AddChangeString, and each
 * entry is removed after changeTextDuration seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BotDebugCanvas : MonoBehaviour
{
    [SerializeField] private RectTransform panel;
    [SerializeField] private Text targetText;
    [SerializeField] private Text priorityText;
    [SerializeField] private Text stateText;
    
    [SerializeField] private Text changeText;
    [SerializeField] private float changeTextDuration = 1f;
    [Header("State Changes")]
    [ReadOnly, SerializeField] private List<string> changeHistory = new List<string>();
    
    private Bot bot;

    private void OnEnable()
    {
        bot = GetComponentInParent<Bot>();
    }

    private void Update()
    {
        // Repositioned every frame from the bot's world position through the main camera.
        panel.position = Camera.main.WorldToScreenPoint(bot.transform.position);

        // Target and priority
        if (bot.currentTarget != null) {
    
		    targetText.text = bot.currentTarget.gameObject.ToString();

            // Only the owning client shows the priority; others show "?".
            if (bot.photonView.IsMine) {
                priorityText.text = bot.currentTargetPriority.ToString();
            } else {
                priorityText.text = "?";
            }
            
        } else {
            
            targetText.text = "null";
            priorityText.text = "-";
        }

        // State
        stateText.text = bot.characterState.ToString();

        // State changes
        string changeStr = "";
        if (changeHistory.Count > 0) {

            // Walks the history backwards so the newest change is listed first.
            for (int index = changeHistory.Count - 1; index >= 0; index--) {
                changeStr += changeHistory[index] + "\n";
            }
        }
        
        changeText.text = changeStr;
    }

    public void AddChangeString(string newChange)
    {
        changeHistory.Add(newChange);

        // The removal timer starts only while the object is active, so entries added while
        // inactive remain.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(RemoveChangeString(newChange));
        }
    }

    private IEnumerator RemoveChangeString(string changeToRemove)
    {
        yield return new WaitForSeconds(changeTextDuration);
        // Remove deletes the first equal string, so of two identical entries the older goes first.
        changeHistory.Remove(changeToRemove);
    }
}
