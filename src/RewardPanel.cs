/*
 * Drives a menu panel that shows the player's level, XP progress and prestige icon above cards for
 * the rewards in AchievementController.I.allRewards, each placed under a section parent chosen by
 * the reward's type. Each time the panel is enabled it refreshes the level and prestige display,
 * builds the cards if isPopulated is still false, resets the scrollbar and rebuilds the layout one
 * frame later. Back returns control to the main menu and hides the panel. MoveCursorToNextReward
 * moves EventSystem selection after a card is purchased, falling back to the back button.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour
{
    [SerializeField] private MainMenu mainMenu;

    [Header("Player Level")]
    [SerializeField] private Text levelNumberText;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private Text xpText;
    [SerializeField] private Image upcomingPrestigeIcon;

    [Header("Prestige")]
    [SerializeField] private Image prestigeIcon;

    [Header("Reward Cards")]
    [SerializeField] private GameObject rewardCardPrefab;
    [SerializeField] private Transform rewardCardsParent;
    [SerializeField] private Transform characterRewardCardsParent;
    [SerializeField] private Transform modRewardCardsParent;
    [SerializeField] private Transform shopItemRewardCardsParent;
    [SerializeField] private Transform shipRewardCardsParent;
    [SerializeField] private Transform gameModeRewardCardsParent;
    [SerializeField] private Transform shipSkinRewardCardsParent;
    [SerializeField] private Scrollbar scrollbar;

    [Header("Navigation")]
    [SerializeField] private Button backButton;

    [Header("Debug")]
    [ReadOnly] public bool isPopulated = false; 

    private void OnEnable()
    {
        UpdatePlayerLevelSlider();
        UpdatePrestigeIcons();

        if (!isPopulated)
        {
            PopulateRewardCards();
        }

        // Each opening puts the scrollbar back at the same end of its range.
        scrollbar.value = 1f;
        StartCoroutine(UpdateLayoutGroup());
    }

    public void PopulateRewardCards()
    {
        // Ensure all parent game objects are initially deactivated
        characterRewardCardsParent.gameObject.SetActive(false);
        modRewardCardsParent.gameObject.SetActive(false);
        shopItemRewardCardsParent.gameObject.SetActive(false);
        shipRewardCardsParent.gameObject.SetActive(false);
        gameModeRewardCardsParent.gameObject.SetActive(false);
        shipSkinRewardCardsParent.gameObject.SetActive(false);

        for (int i = 0; i < AchievementController.I.allRewards.Count; i++)
        {
            Reward reward = AchievementController.I.allRewards[i];
            if (reward != null)
            {
                // Rewards matching none of the type checks below stay under rewardCardsParent.
                Transform assignedParent = rewardCardsParent; // Default parent

                // Decide which parent to use based on the type of the reward
                if (reward is CharacterReward)
                {
                    assignedParent = characterRewardCardsParent;
                    characterRewardCardsParent.gameObject.SetActive(true);
                }
                else if (reward is ModReward)
                {
                    assignedParent = modRewardCardsParent;
                    modRewardCardsParent.gameObject.SetActive(true);
                }
                else if (reward is ShopItemReward)
                {
                    assignedParent = shopItemRewardCardsParent;
                    shopItemRewardCardsParent.gameObject.SetActive(true);
                }
                else if (reward is ShipReward)
                {
                    assignedParent = shipRewardCardsParent;
                    shipRewardCardsParent.gameObject.SetActive(true);
                }
                else if (reward is GameModeReward || reward is ScenarioReward)
                {
                    assignedParent = gameModeRewardCardsParent;
                    gameModeRewardCardsParent.gameObject.SetActive(true);
                }
                else if (reward is ShipSkinReward)
                {
                    assignedParent = shipSkinRewardCardsParent;
                    shipSkinRewardCardsParent.gameObject.SetActive(true);
                }

                // Instantiate and set up the reward card
                GameObject rewardCardObj = Instantiate(rewardCardPrefab, assignedParent);
                AchievementCard achievementCard = rewardCardObj.GetComponent<AchievementCard>();
                
                // A reward with no achievement still gets a card, but it is hidden;
                // MoveCursorToNextReward skips it because it is inactive.
                Achievement associatedAchievement = AchievementController.I.GetAchievementFromReward(reward);
                if (associatedAchievement != null)
                {
                    achievementCard.UpdateCard(associatedAchievement);
                }
                else
                {
                    // Handle missing associated achievement
                    rewardCardObj.SetActive(false);
                }
            }
        }

        isPopulated = true;
    }

    /// <summary>
    /// Waits one frame so the newly created cards are in the hierarchy before the layout under
    /// rewardCardsParent is rebuilt.
    /// </summary>
    IEnumerator UpdateLayoutGroup()
    {
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(rewardCardsParent.GetComponent<RectTransform>());
    }

    private void UpdatePlayerLevelSlider()
    {
        levelNumberText.text = AchievementController.I.playerLevel.playerLevel.ToString();

        // The next prestige icon shows only from level 9 on and while a higher icon exists; with 5
        // icons, prestige 0 to 3 shows icon prestige+1, and prestige 4 hides it.
        if (AchievementController.I.playerLevel.playerLevel >= 9 && AchievementController.I.playerLevel.playerPrestigeLevel < AchievementController.I.playerLevel.prestigeIcons.Length - 1)
        {
            upcomingPrestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(AchievementController.I.playerLevel.playerPrestigeLevel + 1);
            upcomingPrestigeIcon.gameObject.SetActive(true);
        }
        else
        {
            upcomingPrestigeIcon.gameObject.SetActive(false);
        }

        // Required XP for the current level comes from the xpRequiredPerLevel graph; maxValue is
        // set before value so the slider does not clamp the new XP against the old maximum.
        float maxXP = AchievementController.I.playerLevel.xpGraphs.GetXPValue("xpRequiredPerLevel", AchievementController.I.playerLevel.playerLevel);
        int roundedXP = Mathf.RoundToInt(maxXP);

        xpSlider.maxValue = maxXP;
        xpSlider.value = AchievementController.I.playerLevel.playerXP;

        int playerRoundedXP = Mathf.RoundToInt(AchievementController.I.playerLevel.playerXP);

        // Update the XP text
        xpText.text = playerRoundedXP.ToString() + " / " + roundedXP.ToString();
    }

    private void UpdatePrestigeIcons()
    {
        int prestigeLevel = AchievementController.I.playerLevel.playerPrestigeLevel;

        // At prestige 0 the icon keeps whatever sprite and color it already has; setting white
        // removes any tint once a prestige sprite is shown.
        if (prestigeLevel > 0)
        {
            prestigeIcon.color = Color.white;
            prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(prestigeLevel);
        }

    }

    public void Back()
    {
        // mainMenu may be left unassigned, in which case the panel only hides itself.
        if (mainMenu)
        {
            mainMenu.ToggleMainMenuButtons(true);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks the first active child with an interactable Button among the purchased card's
    /// siblings, searching from the card's own index to the end and then from the start up to that
    /// index. For example, with 5 cards and a purchase at index 2 where cards 2 to 4 are no longer
    /// interactable, the search wraps and selects card 0 if it qualifies.
    /// </summary>
    public void MoveCursorToNextReward(AchievementCard purchasedReward)
    {
        Transform parent = purchasedReward.transform.parent;
        int currentIndex = purchasedReward.transform.GetSiblingIndex();
        Button nextButton = null;

        // First, search toward the end of the parent's children
        for (int i = currentIndex; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).gameObject.activeInHierarchy)
            {
                Button button = parent.GetChild(i).GetComponent<Button>();
                if (button && button.interactable)
                {
                    nextButton = button;
                    break;
                }
            }
        }

        // If no interactable button was found in the forward direction, wrap around to search from the beginning
        if (nextButton == null && currentIndex > 0)
        {  // Ensure we don't search from the start if the purchased card was the first child
            // Stops before currentIndex because those children were already checked by the forward
            // loop.
            for (int i = 0; i < currentIndex; i++)
            {
                if (parent.GetChild(i).gameObject.activeInHierarchy)
                {
                    Button button = parent.GetChild(i).GetComponent<Button>();
                    if (button && button.interactable)
                    {
                        nextButton = button;
                        break;
                    }
                }
            }
        }

        // Set the selected object for the EventSystem
        if (nextButton)
        {
            EventSystem.current.SetSelectedGameObject(nextButton.gameObject);
        }
        else
        {
            // With no selectable card left, focus goes to the back button so a selection still
            // exists for keyboard or gamepad navigation.
            EventSystem.current.SetSelectedGameObject(backButton.gameObject);
        }
    }

}
