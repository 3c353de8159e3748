/*
 * Shows a player-left notice with the given name and hides it again after duration seconds, or at
 * once when duration is zero or less. A new notice restarts the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class NetworkingPlayerLeftCanvas : MonoBehaviour
{
    [SerializeField] TMP_Text playerNameText;

    [SerializeField] float duration = 10f;

    System.Collections.IEnumerator panelCo;

    public void TogglePlayerLeftCanvas(bool on, string playerName)
    {
        if (on)
        {
            playerNameText.text = playerName;
            
            this.gameObject.SetActive(true);

            // Stopping the previous timer means a second departure gets its full duration instead
            // of being hidden by the first one's countdown.
            if (panelCo != null) { StopCoroutine(panelCo); }
            panelCo = DisablePanelAfterDuration();
            StartCoroutine(panelCo);
        }
        else { if (this.gameObject) { this.gameObject.SetActive(false); } }
    }

    IEnumerator DisablePanelAfterDuration()
    {
        if (duration > 0f)
        {
            yield return new WaitForSeconds(duration);
        }

        TogglePlayerLeftCanvas(false, "");

        panelCo = null;
        yield return null;
    }
}
