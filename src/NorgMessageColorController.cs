/*
 * Each frame, checks a TextMeshPro label for new text and wraps every "[" in a rich-text color tag
 * built from norgColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NorgMessageColorController : MonoBehaviour
{
    [SerializeField] TMP_Text text;
    [SerializeField] List<char> charsToChange = new List<char>();
    [SerializeField] Color norgColor = Color.red;

    string lastKnownString = "";
    void Update()
    {
        if(text.text != lastKnownString && text.text.Length > 0 && text.text.Contains("["))
        {
            string startingReplacementString = "<color=#" + ColorUtility.ToHtmlStringRGB(norgColor) + ">" + "[" + "</color>";

            string updatedString = text.text.Replace("[", startingReplacementString);

            text.text = updatedString;
        }

        // Records the text after any rewrite, so the already-wrapped "[" characters are not
        // wrapped again next frame. Only a fresh change to the text triggers another pass.
        lastKnownString = text.text;

    }
}
