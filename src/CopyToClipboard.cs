/*
 * Copies the text of a legacy UI Text field, or failing that a TextMeshPro field, to the system
 * clipboard, then briefly shows an optional confirmation panel. CopyText picks the source, copies
 * it through a temporary TextEditor and restarts the ShowPanel coroutine. The panelCo handle lets
 * a second copy or OnDisable cut the current display short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CopyToClipboard : MonoBehaviour
{
    [SerializeField]
    private Text textFieldToCopy;
    [SerializeField]
    private TMP_Text tmpFieldToCopy;
    
    [Header("Confirmation Panel")]
    [Tooltip("Specify a confirmation panel that pops up when text is copied")]
    [SerializeField]
    private GameObject panelToEnableWhenCopied;
    [SerializeField]
    private float panelDuration = 3f;
    private IEnumerator panelCo;
    
    public void CopyText()
    {
        // An empty source text counts the same as having no source: nothing is copied and no panel
        // appears.
        string textToCopy = "";
        if (textFieldToCopy)
        {
            textToCopy = textFieldToCopy.text;
        }
        else if (tmpFieldToCopy)
        {
            textToCopy = tmpFieldToCopy.text;
        }
        else
        {
            Debug.LogError("Trying to copy text without specifying source");
        }

        if (textToCopy != "")
        {
            // Selecting all of a TextEditor's text and then calling Copy puts the string on the
            // system clipboard.
            TextEditor te = new TextEditor();
            te.text = textToCopy;
            te.SelectAll();
            te.Copy();
        }
        else
        {
            // No need to pop confirmation panel if no text was copied
            return;
        }

        if (panelToEnableWhenCopied)
        {
            // Stopping the running display before starting a new one gives a quick second copy the
            // full panelDuration again.
            if(panelCo != null)
            {
                StopCoroutine(panelCo);
            }
            panelCo = ShowPanel();
            StartCoroutine(panelCo);
        }
    }

    private IEnumerator ShowPanel()
    {
        panelToEnableWhenCopied.SetActive(true);
        yield return new WaitForSeconds(panelDuration);
        panelToEnableWhenCopied.SetActive(false);
        panelCo = null;
    }

    private void OnDisable()
    {
        if(panelCo != null)
        {
            StopCoroutine(panelCo);
        }
    }
}
