/*
 * Fills a dialogue message box. UpdateMessage sets the speaker name and message text either
 * through LocalizedText keys or as raw custom strings, then picks the speaker's portrait. Other
 * methods fill the same panel for crew-hire, sector, trade and swap prompts using the second set
 * of choice fields. SkipToEndOfMessage refreshes every LocalizedText under the panel. Text
 * components are looked up lazily and cached in fields on first use.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogueMessagePanel : MonoBehaviour
{
    [SerializeField] Image profileImage;
    
    [SerializeField] LocalizedText nameText;
    
    public LocalizedText messageText;

	[Header("Sector Choice")]
	[SerializeField] LocalizedText choice2NameText;
	
	[SerializeField] LocalizedText choice2DescriptionText;
    
    [EventRef] public string messageAppearSound;

	/// <summary>
	/// Cached the first time a custom name or message is written.
	/// </summary>
	TMP_Text nameTMP;
	TMP_Text descriptionTMP;
	Text text;
	/// <summary>
	/// Collected once by SkipToEndOfMessage, including inactive children; children added afterwards
	/// are not picked up.
	/// </summary>
	LocalizedText[] localizedTexts;

    private void OnEnable()
    {
        // Plays every time the panel is enabled, not only when text changes.
        AudioController.I.PlayOneShot(messageAppearSound, transform, Ship.Type.none);
    }

    /// <summary>
    /// An empty customSpeakerName or customMessage means the localization key is used instead. A
    /// custom name is written straight to the TMP text, and nameText.key is cleared.
    /// </summary>
    public void UpdateMessage(string messageKey, CharacterSelectController.CharacterName speaker, string customMessage = "", string customSpeakerName = "")
    {
	    // The name field is optional on this panel, but messageText is used without a check.
	    if(nameText)
	    { 
		    if(customSpeakerName != "")
		    {
			    nameText.key = "";
			    if(!nameTMP) nameTMP = nameText.GetComponent<TMP_Text>();
			    nameTMP.text = customSpeakerName.ToUpper();
		    }
		    else if(speaker == CharacterSelectController.CharacterName.shipAI && ScenarioController.I.currentScenario.shipAINameKey != "")
		    {
			    // The ship AI's name comes from the current scenario's key when that key is
			    // non-empty.
			    nameText.key = ScenarioController.I.currentScenario.shipAINameKey;
		    }
		    else
		    {
			    // The enum name itself is used as the localization key.
			    nameText.key = speaker.ToString();
		    }
	    }
	    
		//Custom message will override the messageKey, but not speaker. 
	    if(customMessage != "")
		{
			messageText.key = "";
			if(!text) text = messageText.GetComponent<Text>();
			if(!descriptionTMP) descriptionTMP = messageText.GetComponent<TMP_Text>();
			// Writes to whichever of the legacy Text and TMP components exist; either may be
			// absent.
			if(text) text.text = customMessage;
			if(descriptionTMP) descriptionTMP.text = customMessage;
		}
	    else
	    {
		    messageText.key = messageKey;
	    }
	    
	    // The portrait follows the speaker even when a custom name replaced the displayed name.
	    UpdateSpeakerPortrait(speaker);
    }
    
    private void UpdateSpeakerPortrait(CharacterSelectController.CharacterName speaker)
    {
	    if(profileImage == null) return;
	    
	    Sprite correctPortrait = null;
	    
	    // The player response panel skips the dialogue-only character list and goes straight to
	    // the character-select portrait.
	    if(this != GameController.I.variables.hud.dialoguePanel.playerResponsePanel)
	    {
		    for(int i = 0; i < GameController.I.variables.hud.dialoguePanel.dialogueOnlyCharacters.Length; i++)
		    {
			    if(speaker == GameController.I.variables.hud.dialoguePanel.dialogueOnlyCharacters[i].name)
			    {
				    if(speaker == CharacterSelectController.CharacterName.merchant)
				    {
					    // Merchant and pirate speakers use the variant sprite chosen by the
					    // dialogue panel's index, instead of the entry's own portrait.
					    correctPortrait = GameController.I.variables.hud.dialoguePanel.merchantPortraitVariants[GameController.I.variables.hud.dialoguePanel.merchantVariantIndex];
					    break;
				    }
				    else if(speaker == CharacterSelectController.CharacterName.pirateCollective)
				    {
					    correctPortrait = GameController.I.variables.hud.dialoguePanel.piratePortraitVariants[GameController.I.variables.hud.dialoguePanel.pirateVariantIndex];
					    break;
				    }
				    
				    correctPortrait = GameController.I.variables.hud.dialoguePanel.dialogueOnlyCharacters[i].portrait;
				    break;
			    }
		    }
	    }

	    // Falls back to the character-select portrait. If that is also null, an error is logged
	    // and the old sprite stays.
	    if(correctPortrait == null) correctPortrait = CharacterSelectController.I.GetCharacterPortrait(speaker);
	    
	    if(correctPortrait != null)
	    {
		    profileImage.sprite = correctPortrait;
	    }
	    else
	    {
		    Debug.LogError("No dialogue profile image found for: " + speaker);
	    }
    }
    
    public void UpdateCrewMemberProfiles(GameObject crewMemberPrefab1, byte[] crew1Stats, GameObject crewMemberPrefab2, byte[] crew2Stats)
    {
	    // Reads the second crew name before the component check, so crewMemberPrefab2 must have a
	    // CharacterModel child.
	    CharacterSelectController.CharacterName newCrew2MemberName = crewMemberPrefab2.GetComponentInChildren<CharacterModel>().characterName;
	    
	    CrewMessageController crewMessageController = GetComponent<CrewMessageController>();
	    if(crewMessageController) 
	    {
		    crewMessageController.UpdateStats(crewMemberPrefab1, crew1Stats, crewMemberPrefab2, crew2Stats);
		    crewMessageController.UpdateCrew2Profile(newCrew2MemberName);
	    }
	    else
	    {
		    Debug.LogError("Trying to update crew member profiles for message without crew component");
	    }
	    
	    // The first crew candidate's portrait becomes the speaker portrait.
	    UpdateSpeakerPortrait(crewMemberPrefab1.GetComponentInChildren<CharacterModel>().characterName);
    }

    public void UpdateSectorChoices(SectorMod sector1, SectorMod sector2)
    {
	    // Sector 1 fills the main name and message fields; sector 2 fills the choice-2 fields.
	    nameText.key = sector1.nameKey;
	    messageText.key = sector1.descriptionKey;
	    choice2NameText.key = sector2.nameKey;
	    choice2DescriptionText.key = sector2.descriptionKey;
    }

	public void UpdateTradeChoices(ShopItem item1, ShopItem item2)
	{
		if(item1 == null || item2 == null)
		{
			Debug.LogError("Couldn't populate trade message panel: " + item1 + ", " + item2);
			return;
		}
		
		TradeDialogueMessagePanel tradePanel = GetComponent<TradeDialogueMessagePanel>();
		
		// Needs a TMP_Text on messageText and a TradeDialogueMessagePanel on this object.
		TMP_Text text = messageText.GetComponent<TMP_Text>();
		
		string translatedName = LocalizationController.I.GetLocalizedValue(item1.itemNameKey);

		// Rarity depends on the current world, and the price depends on that rarity.
		Upgrade.Rarity itemRarity = item1.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, true);
		// Example: a price of 200 with discountPercent 0.25 gives 200 × 0.75 = 150, shown as
		// "$150". A price of 199 gives 149.25, which rounds to 149.
		int itemPrice = Mathf.RoundToInt(item1.GetPriceByRarity(itemRarity) * (1 - tradePanel.discountPercent));
		
		text.text = translatedName + "\n" + "$" + itemPrice;
		
		TMP_Text text2 = choice2DescriptionText.GetComponent<TMP_Text>();

		string translatedName2 = LocalizationController.I.GetLocalizedValue(item2.itemNameKey);

		Upgrade.Rarity itemRarity2 = item2.GetRarityByWorldIndex(WorldController.I.currentWorldIndex, true);
		int itemPrice2 = Mathf.RoundToInt(item2.GetPriceByRarity(itemRarity2) * (1 - tradePanel.discountPercent));
		
		text2.text = translatedName2 + "\n" + "$" + itemPrice2;
	}
	
	public void UpdateSwapChoices(Interactable fromInteractable, ShopItem toItem)
	{
		if(fromInteractable == null || fromInteractable.shopItem == null || toItem == null)
		{
			// The item is read only when the interactable exists, so the log line itself cannot
			// throw.
			ShopItem fromItem = fromInteractable != null ? fromInteractable.shopItem : null;
			Debug.LogError("Trying to populate swap panel without int or item: " + fromInteractable + ", " + fromItem + ", " + toItem);
			return;
		}
		SwapDialogueMessagePanel swapPanel = GetComponent<SwapDialogueMessagePanel>();

		messageText.key = fromInteractable.shopItem.itemNameKey;
		// Refreshes right after the key changes so the new name shows immediately.
		messageText.UpdateLocalizedText();

		choice2DescriptionText.key = toItem.itemNameKey;
		choice2DescriptionText.UpdateLocalizedText();
	}
	
	public void SkipToEndOfMessage()
	{
		if(localizedTexts == null) localizedTexts = GetComponentsInChildren<LocalizedText>(true);
		if(localizedTexts != null && localizedTexts.Length > 0)
		{
			for(int i = 0; i < localizedTexts.Length; i++)
			{
				localizedTexts[i].UpdateLocalizedText();
			}
		}
	}
}
