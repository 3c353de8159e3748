/*
 * Enabling the object picks a random tip whose world range includes the current world index, then
 * shows its localized text. A button sprite is shown only when the tip sets useCustomButtonSprite.
 * If no tip fits, it logs an error and hides the object.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LoadScreenTip 
{
    public bool useCustomButtonSprite;
    public CustomButtonSprite.Button buttonPrompt;

    public string tipKey = "";
    /// <summary>
    /// Both ends are rounded and inclusive: (1.4, 3.6) covers worlds 1 through 4.
    /// </summary>
    [MinMaxAttribute(0, 6, ShowEditRange = true)]
    public Vector2 worldIndexRange = new Vector2(0,6);
}

public class TipController : MonoBehaviour
{
    [SerializeField] private LocalizedText localizedText;
    [SerializeField] private CustomButtonSprite customButtonSprite;

    [Header("Tips")]
    [SerializeField] private LoadScreenTip[] allTips;

    private void OnEnable ()
    {
        LoadScreenTip newTip = ChooseTip();

        EnableTip(newTip);
    }

    private LoadScreenTip ChooseTip ()
    {
        LoadScreenTip chosenTip = null;

        List<LoadScreenTip> possibleTips = new List<LoadScreenTip>();

        // An empty array leaves the candidate list empty, which falls through to the error below.
        if (allTips.Length > 0)
        {
            for (int i = 0; i < allTips.Length; i++)
            {
                if(WorldController.I.currentWorldIndex >= Mathf.RoundToInt(allTips[i].worldIndexRange.x) 
                    && WorldController.I.currentWorldIndex <= Mathf.RoundToInt(allTips[i].worldIndexRange.y))
                {
                    possibleTips.Add(allTips[i]);
                }
            }
        }

        if(possibleTips.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so any index from 0 to Count-1
            // can be chosen.
            int chosenIndex = Random.Range(0, possibleTips.Count);
            chosenTip = possibleTips[chosenIndex];
        }

        if (chosenTip == null)
        {
            Debug.LogError("Couldn't find suitable tip");
        }

        return chosenTip;
    }

    public void EnableTip (LoadScreenTip tip)
    {
        // A null tip hides the whole tip object instead of showing stale text.
        if(tip == null)
        {
            gameObject.SetActive(false);
            return;
        }

        localizedText.key = tip.tipKey;
        localizedText.UpdateLocalizedText();

        if (tip.useCustomButtonSprite)
        {
            // The chosen prompt goes into sprite slot 0 before the sprite object is shown.
            customButtonSprite.ChangeSprite(0, tip.buttonPrompt);
            customButtonSprite.gameObject.SetActive(true);
        }
        else
        {
            customButtonSprite.gameObject.SetActive(false);
        }

        localizedText.gameObject.SetActive(true);
    }
}
