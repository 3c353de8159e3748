using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//This component should be pretty interchangeable with the normal text/TMP components. It replaces the content
//based on the key, will listen for language updates, and update itself accordingly
public class LocalizedText : MonoBehaviour
{
    //This script actually modifies the text component of the object it's on.

    [Tooltip("The language key from the languages file to match the content of this text")]
    [SerializeField] private string _key = "";

    [Header("Typing")]
    [Tooltip("Whether or not the text should be typed out letter-by-letter (or just appears whole)")]
    public bool typeTextOverTime = false;
    [Tooltip("If text is being typed over time, how fast should it type. Doesn't include pauses.")]
    public float charactersPerSecond = 80f;
    [Tooltip("If typing pauses briefly (using '/' in string), how long should it pause for")]
    public float typingPauseDuration = 1.5f;
    [EventRef]
    public string typingSoundLoop = "";

    [Tooltip("Should the font be displayed in all caps (doesn't work with type over time)")]
    [SerializeField] private bool forceAllCaps;

    [Header("Transition")]
    [Tooltip("When changing language, how long does each text object take to full transition")]
    [SerializeField] private float transitionDuration = 2f;
    [Tooltip("If a content size fitter needs to refresh its layout, what rect transform should refresh")]
    [SerializeField] private RectTransform rectToRefresh;

    [Header("Colors")]
    [SerializeField] private bool changeCertainCharacterColors = false;
    [SerializeField] private string charactersToChangeColor = "";
    [SerializeField] private Color newCharacterColor = Color.red;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private bool currentlyTyping;
    private bool currentlyPlayingTypingSoundLoop;
    public bool waiting;
    public float waitTimer;
    private float timer;
    [ReadOnly] public string textToType = "";
    private string currentText = "";
    private float delayBetweenCharacters;
    private int currentCharacterIndex;
    private int previousCharacterIndex;
    private string alphabet = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private EventInstance typingSoundLoopInstance;

    //Used to access the text object on this object
    private Text _textObject;
    private TMP_Text _tmpObject;

    private void OnEnable()
    {
        if (typingSoundLoop != "")
        {
            // The loop instance is assigned each time the object is enabled, and stopped and
            // released again in OnDisable.
            typingSoundLoopInstance = AudioController.I.AssignLoopInstance(this.transform, typingSoundLoop, typingSoundLoopInstance, Ship.Type.none, false);
        }

        //If there's no key text on this object, just leave whatever's currently written on the object. Otherwise, sub in the text from the localization controller language tables.
        if (key != "")
        {
            textToType = LocalizationController.I.GetLocalizedValue(key);
            // Worked out once per enable, so changing charactersPerSecond later has no effect
            // until the object is enabled again. It must be above zero.
            delayBetweenCharacters = 1 / charactersPerSecond;

            InitiateLocalizedText();
        }
    }

    public string key
    {
        get { return _key; }
        set
        {
            _key = value;
            if (value != "")
            {
                textToType = LocalizationController.I.GetLocalizedValue(key);
            }
        }
    }

    //This property will access the text component of the object that this script is on, but only if the text object hasn't already been accessed.
    //Otherwise it will return the last accessed object.
    private Text textObject
    {
        get
        {
            if (!_textObject)
            {
                _textObject = GetComponent<Text>();
            }

            return _textObject;
        }
    }

    private TMP_Text tmpObject
    {
        get
        {
            if (!_tmpObject)
            {
                _tmpObject = GetComponent<TMP_Text>();
            }

            return _tmpObject;
        }
    }

    private void InitiateLocalizedText()
    {
        if (!typeTextOverTime)
        {
            UpdateLocalizedText();
        }
        else
        {
            StartCoroutine(SetUpTextboxForGradualTyping());
        }
    }

    private void Update()
    {
        // Typing only advances after SetUpTextboxForGradualTyping has set currentlyTyping, so the
        // box size is fixed before any characters appear.
        if (typeTextOverTime && currentlyTyping && !waiting)
        {
            //Bandaid fix. For some reason typing of text will not display in TMP if the starting alpha is 0. Need to force that to a higher number.
            if (tmpObject && tmpObject.color.a <= 0f)
            {
                Color newColor = tmpObject.color;
                newColor.a = 1f;
                tmpObject.color = newColor;
            }
            else if (textObject && textObject.color.a <= 0f)
            {
                Color newColor = textObject.color;
                newColor.a = 1f;
                textObject.color = newColor;
            }

            if (!currentlyPlayingTypingSoundLoop && typingSoundLoop != "")
            {
                AudioController.I.PlayLoop(typingSoundLoopInstance, "Localized text typing");
                currentlyPlayingTypingSoundLoop = true;
            }

            // Timer counts in characters, not seconds. At 80 characters per second the delay is
            // 0.0125s, so a 0.025s frame moves it forward by 2 characters.
            timer += Time.deltaTime / delayBetweenCharacters;
            //Doing the ceiling prevents floating point errors from cutting off the string before the row delimitor (since its not visible)
            currentCharacterIndex = Mathf.CeilToInt(timer);
            // Clamp to the last valid index so the loop below never reads past the end, and finish
            // typing once the whole string has been reached.
            if (currentCharacterIndex >= textToType.Length)
            {
                currentCharacterIndex = textToType.Length - 1;
                currentlyTyping = false;
                if (typingSoundLoop != "")
                {
                    AudioController.I.StopLoop(typingSoundLoopInstance);
                    currentlyPlayingTypingSoundLoop = false;
                }

                if (this.gameObject.activeInHierarchy)
                {
                    StartCoroutine(RefreshLayout());
                }
            }

            // Appends every character between the last frame's position and this one, so a slow
            // frame still catches up on all the characters it skipped.
            for (int i = previousCharacterIndex; i <= currentCharacterIndex; i++)
            {
                // A pause marker is matched on its first two characters. It is then skipped by its
                // full length and never shown, and typing resumes where it left off once the wait
                // ends.
                if (textToType[i] == LocalizationController.I.insertPause[0] && textToType.Length > (i + 2) && textToType[i + 1] == LocalizationController.I.insertPause[1])
                {
                    previousCharacterIndex += LocalizationController.I.insertPause.Length;
                    waiting = true;
                    AudioController.I.StopLoop(typingSoundLoopInstance);
                    currentlyPlayingTypingSoundLoop = false;
                    break;
                }
                else
                {

                    if (!changeCertainCharacterColors)
                    {
                        currentText += textToType[i];
                    }
                    else
                    {
                        string charToAdd = AddColorToCharIfRequired(textToType[i].ToString());
                        currentText += charToAdd;
                    }

                    previousCharacterIndex++;
                }
            }


            if (textObject)
            {
                if (forceAllCaps)
                {
                    textObject.text = currentText.ToUpper();
                }
                else
                {
                    textObject.text = currentText;
                }

            }
            else if (tmpObject)
            {
                if (forceAllCaps)
                {
                    tmpObject.text = currentText.ToUpper();
                }
                else
                {
                    tmpObject.text = currentText;
                }
            }
        }

        if (waiting)
        {
            waitTimer += Time.deltaTime;
            if (waitTimer >= typingPauseDuration)
            {
                waitTimer = 0f;
                waiting = false;
            }
        }
    }

    private void ResetVariables()
    {
        timer = 0f;
        currentText = "";
        if (textObject)
        {
            textObject.text = currentText;
        }
        else if (tmpObject)
        {
            tmpObject.text = currentText;
        }
        currentCharacterIndex = 0;
        previousCharacterIndex = 0;
        currentlyTyping = false;
    }

    public void UpdateLocalizedText()
    {
        //For when object is disabled resetting to full text instead of typing
        currentlyTyping = false;
        AudioController.I.StopLoop(typingSoundLoopInstance);
        currentlyPlayingTypingSoundLoop = false;

        //We're getting the value from the key in the settings file \n
        string valueFromKey = LocalizationController.I.GetLocalizedValue(key);
        // When the text is shown whole, the pause markers are stripped out instead of acted on.
        valueFromKey = valueFromKey.Replace(LocalizationController.I.insertPause, "");

        if (forceAllCaps)
        {
            valueFromKey = valueFromKey.ToUpper();
        }

        // Colors are applied per character after the caps step, so charactersToChangeColor must
        // hold the characters as they appear after ToUpper.
        if (changeCertainCharacterColors && valueFromKey.Length > 0)
        {
            string processedValue = "";
            for (int i = 0; i < valueFromKey.Length; i++)
            {
                string charToAdd = AddColorToCharIfRequired(valueFromKey[i].ToString());
                processedValue += charToAdd;
            }
            valueFromKey = processedValue;
        }

        if (textObject)
        {
            textObject.text = valueFromKey;
        }
        else if (tmpObject)
        {
            tmpObject.text = valueFromKey;
        }

        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(RefreshLayout());
        }
    }

    /// <summary>
    /// Waits one frame so the text component has updated its size before the layout is rebuilt
    /// around it.
    /// </summary>
    private IEnumerator RefreshLayout()
    {
        yield return null;

        if (rectToRefresh)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectToRefresh);
        }
    }

    public void UpdateLocalizedTextIncrementally()
    {
        // Typed text skips the morph and jumps straight to the new language.
        if (typeTextOverTime)
        {
            UpdateLocalizedText();
        }
        else
        {
            if (textObject)
            {
                TransitionTextIncrementally(textObject, null, LocalizationController.I.GetLocalizedValue(key));
            }
            else if (tmpObject)
            {
                TransitionTextIncrementally(null, tmpObject, LocalizationController.I.GetLocalizedValue(key));
            }
        }
    }

    /// <summary>
    /// Writes the full text invisibly so auto-sizing can pick its final font size. It then locks
    /// that size, so the box does not resize as characters are typed in.
    /// </summary>
    private IEnumerator SetUpTextboxForGradualTyping()
    {
        if (textObject && textObject.resizeTextForBestFit)
        {
            float canvasScale = GetComponentInParent<Canvas>().scaleFactor;

            //Just temporary to set up the textbox
            Color newColor = textObject.color;
            newColor.a = 0f;
            textObject.color = newColor;
            textObject.text = textToType;

            // The generator reports 0 until it has laid the text out at least once.
            while (textObject.cachedTextGenerator.fontSizeUsedForBestFit == 0)
            {
                yield return null;
            }

            // The best-fit size is in scaled pixels, so it is divided back by the canvas scale.
            // For example, 36 at a scale of 1.5 gives a font size of 24.
            textObject.fontSize = Mathf.CeilToInt(textObject.cachedTextGenerator.fontSizeUsedForBestFit / canvasScale);
            textObject.resizeTextForBestFit = false;
        }
        else if (tmpObject && tmpObject.enableAutoSizing)
        {
            float canvasScale = GetComponentInParent<Canvas>().scaleFactor;

            //Just temporary to set up the textbox
            Color newColor = tmpObject.color;
            newColor.a = 0f;
            tmpObject.color = newColor;
            tmpObject.text = textToType;

            tmpObject.ForceMeshUpdate();
            tmpObject.enableAutoSizing = false;
        }
        currentlyTyping = true;
        yield return null;
    }

    //When called, the current text will be slowly modified over time to match what it should be for the current language
    public void TransitionTextIncrementally(Text textObject, TMP_Text tmpObject, string toText)
    {
        if (transitionIncrementallyCo != null)
        {
            StopCoroutine(transitionIncrementallyCo);
        }
        // This also stops any typing setup and running IncrementChar steps, so two transitions
        // never write to the same text at once.
        StopAllCoroutines();
        if (key == "")
        {
            return;
        }

        if (textObject)
        {
            transitionIncrementallyCo = IncrementalTextTransition(textObject, toText);
        }
        else if (tmpObject)
        {
            transitionIncrementallyCo = IncrementalTMPTransition(tmpObject, toText);
        }


        StartCoroutine(transitionIncrementallyCo);
    }

    private IEnumerator transitionIncrementallyCo;

    private IEnumerator IncrementalTextTransition(Text textObject, string toText)
    {
        if (forceAllCaps)
            toText = toText.ToUpper();

        // The whole transition is spread over transitionDuration. For example, 2s over a
        // 40-character target gives 0.05s per character.
        WaitForSecondsRealtime delay = new WaitForSecondsRealtime(transitionDuration / toText.Length);
        for (int i = 0; i < textObject.text.Length; i++)
        {
            char currentChar = textObject.text[i];

            //If we're going to use toText[i], we must do char.ToUpper(). Otherwise we'll run into an error with the directFromChar check 
            //Before a hard set. If you start using directFromChar elsewhere, then you'll need to double check ToUpper there too. \n\n
            //Note: This script will not work right now with any letters that are above z in the ASCII list (pretty much all punctuation besides
            //space)
            if (forceAllCaps)
                currentChar = System.Char.ToUpper(currentChar);



            if (i < toText.Length)
            {
                // Letter-to-letter positions roll through the alphabet. Anything else, such as
                // spaces and punctuation, is swapped at once.
                if (alphabet.Contains(currentChar.ToString()) && alphabet.Contains(toText[i].ToString()))
                {
                    StartCoroutine(IncrementChar(textObject, i, currentChar, toText[i]));
                }
                else
                {
                    textObject.text = textObject.text.Remove(i, 1);
                    textObject.text = textObject.text.Insert(i, toText[i].ToString());
                }
                yield return delay;
            }
            else
            {
                //If the current text is longer than the new text, lop off the extra characters
                textObject.text = textObject.text.Substring(0, i);
                yield return delay;
            }

        }

        // The final hard set guarantees an exact match, whatever state the per-character steps
        // left the text in.
        textObject.text = toText;
        transitionIncrementallyCo = null;
        yield return null;
    }

    private IEnumerator IncrementalTMPTransition(TMP_Text tmpObject, string toText)
    {
        if (forceAllCaps)
            toText = toText.ToUpper();

        WaitForSecondsRealtime delay = new WaitForSecondsRealtime(transitionDuration / toText.Length);
        for (int i = 0; i < tmpObject.text.Length; i++)
        {
            char currentChar = tmpObject.text[i];

            if (i < toText.Length)
            {
                // In TMP, letters that pair with letters are left unchanged here and only take
                // their new value at the final set below.
                if (!alphabet.Contains(currentChar.ToString()) || !alphabet.Contains(toText[i].ToString()))
                {
                    tmpObject.text = tmpObject.text.Remove(i, 1);
                    tmpObject.text = tmpObject.text.Insert(i, toText[i].ToString());
                }
                yield return delay;
            }
            else
            {
                //If the current text is longer than the new text, lop off the extra characters
                tmpObject.text = tmpObject.text.Substring(0, i);
                yield return delay;
            }
        }

        tmpObject.text = toText;
        yield return null;
    }

    /// <summary>
    /// Each call advances one step every 0.05s, going a..z, then A..Z, then back to a, until it
    /// reaches toChar. A difference only in case is resolved in one step.
    /// </summary>
    private IEnumerator IncrementChar(Text textObject, int index, char fromChar, char toChar)
    {
        if (fromChar != toChar)
        {
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.05f);
            yield return wait;

            if (fromChar.ToString() == toChar.ToString().ToUpper() || fromChar.ToString() == toChar.ToString().ToLower())
            {
                textObject.text = textObject.text.Remove(index, 1);
                textObject.text = textObject.text.Insert(index, toChar.ToString());
                yield return null;
            }
            else
            {
                if (fromChar == 'z')
                {
                    fromChar = 'A';
                }
                else if (fromChar == 'Z')
                {
                    fromChar = 'a';
                }
                else
                {
                    fromChar = (char)(fromChar + 1);
                }

                string newText = textObject.text;
                newText = newText.Remove(index, 1);
                newText = newText.Insert(index, fromChar.ToString());
                textObject.text = newText;

                if (forceAllCaps)
                {
                    textObject.text = textObject.text.ToUpper();
                }
                // Each step starts a fresh coroutine, so StopAllCoroutines in
                // TransitionTextIncrementally is what halts a running roll.
                StartCoroutine(IncrementChar(textObject, index, fromChar, toChar));
            }
        }
        else
        {
            yield return null;
        }
    }

    private void OnDisable()
    {
        //If we're still typing out text, we need to stop that process here
        if (typeTextOverTime)
        {
            // Clears any half-typed text so the next enable starts typing from the beginning.
            ResetVariables();
        }

        if (typingSoundLoop != "")
        {
            AudioController.I.StopLoop(typingSoundLoopInstance, true);
        }
    }

    private string AddColorToCharIfRequired(string character)
    {
        if (changeCertainCharacterColors && charactersToChangeColor.Contains(character))
        {
            // Wraps the single character in a rich text color tag. The text component must have
            // rich text enabled for the tag to show as color.
            return "<color=#" + ColorUtility.ToHtmlStringRGB(newCharacterColor) + ">" + character + "</color>";

        }
        return character;
    }
}
