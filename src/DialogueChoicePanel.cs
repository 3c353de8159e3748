/*
 * A single clickable dialogue option. On enable, it labels itself from whatever the dialogue panel
 * is offering. A pending crew hire comes first, then a sector choice, and a trade item only when
 * no sector choice is set. It also toggles its selection highlight, per-player choice portraits
 * and a mouse-hover highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogueChoicePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Any button value other than dialogue2 or dialogue3 maps to "Dialogue1".
	/// </summary>
	public string buttonName
	{
		get
		{
            string buttonName = "Dialogue1";
            if(button == CustomButtonSprite.Button.dialogue2)
            {
                buttonName = "Dialogue2";
            }
            else if(button == CustomButtonSprite.Button.dialogue3)
            {
                buttonName = "Dialogue3";
            }
            return buttonName;
		}
	}

    private void OnEnable()
    {
        mouseOverHighlight.SetActive(false);
        // Only the first two buttons get hire labels. A third button falls through to the sector
        // and trade checks below.
        if(GameController.I.variables.hud.dialoguePanel.possibleNewCrewMemberPrefab1 != null)
        {
	        if(buttonName == "Dialogue1" || buttonName == "Dialogue2")
	        {
		        string hireString = LocalizationController.I.GetLocalizedValue(hireLocalizedTextKey);
		        string hireName = "";
		        
		        if(buttonName == "Dialogue1")
		        {
			        hireName = GameController.I.variables.hud.dialoguePanel.possibleNewCrewMemberPrefab1.GetComponentInChildren<CharacterModel>().characterName.ToString();
		        }
		        else if(buttonName == "Dialogue2")
		        {
			        hireName = GameController.I.variables.hud.dialoguePanel.possibleNewCrewMemberPrefab2.GetComponentInChildren<CharacterModel>().characterName.ToString();
		        }

		        // Joins the localized hire word and the localized character name with a space, and
		        // uppercases the result.
		        hireString = (hireString + " " + LocalizationController.I.GetLocalizedValue(hireName)).ToUpper();
		        text.text = hireString;
		        return;
	        }
        }
        
        // The else-if means trade items label the buttons only when no sector choice is pending.
        // If neither applies, the text is left unchanged.
        if(GameController.I.variables.hud.dialoguePanel.possibleSectorChoice1 != null)
        {
	        if(buttonName == "Dialogue1")
	        {
		        text.text = LocalizationController.I.GetLocalizedValue(GameController.I.variables.hud.dialoguePanel.possibleSectorChoice1.nameKey).ToUpper();
		        return;
	        }
	        else if(buttonName == "Dialogue2")
	        {
		        text.text = LocalizationController.I.GetLocalizedValue(GameController.I.variables.hud.dialoguePanel.possibleSectorChoice2.nameKey).ToUpper();
		        return;
	        }
        }
        else if(GameController.I.variables.hud.dialoguePanel.possibleTradeItem1 != null)
        {
	        if(buttonName == "Dialogue1")
	        {
		        text.text = LocalizationController.I.GetLocalizedValue(GameController.I.variables.hud.dialoguePanel.possibleTradeItem1.itemNameKey).ToUpper();
		        return;
	        }
	        else if(buttonName == "Dialogue2")
	        {
		        text.text = LocalizationController.I.GetLocalizedValue(GameController.I.variables.hud.dialoguePanel.possibleTradeItem2.itemNameKey).ToUpper();
	        }
        }
    }

    public void ToggleHighlight(bool on)
    {
        highlight.SetActive(on);
    }



    public void TogglePlayerChoice(int playerID, bool on)
    {
	    // playerID indexes playerPortraits directly. An ID past the end logs an error instead of
	    // throwing.
	    if(playerPortraits.Length > playerID)
	    {
		    playerPortraits[playerID].SetActive(on);
	    }
	    else
	    {
		    Debug.LogError("Dialogue choice doesn't have enough player portraits");
	    }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
	    // The hover highlight appears only while the cursor is visible. Pointer exit always hides
	    // it.
	    if(Cursor.visible == true)
	    {
		    mouseOverHighlight.SetActive(true);
	    }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
	    mouseOverHighlight.SetActive(false);
    }
    
    [Header("Button")]
    public CustomButtonSprite.Button button = CustomButtonSprite.Button.dialogue1;

    
    [Header("UI Elements")]
    public LocalizedText localizedText;

	public GameObject[] playerPortraits;
	
    public GameObject highlight;

	[SerializeField] GameObject mouseOverHighlight;

    [Header("Hiring Crew")]
    public TMP_Text text;

	/// <summary>
	/// Localization key for the word placed before a hire candidate's name.
	/// </summary>
	[ReadOnly] public string hireLocalizedTextKey = "dia_hire";
}
