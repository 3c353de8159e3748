/*
 * Renders one achievement as a UI card. UpdateCard stores the achievement and colours the card
 * from its completion. UpdateCardReward then fills the name, sprite and announcement from the
 * reward, and recolours the card from whether that reward is unlocked, so the reward's status
 * wins. The completion bar animates in a coroutine, or is set directly while the card is inactive.
 * The paired toggles switch an unlocked reward on or off through AchievementController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementCard : MonoBehaviour
{
    [Header("UI Fields")]
    [SerializeField]
    private Image imageBackground;
    [SerializeField]
    private Image rewardImage;
    [SerializeField]
    private GameObject lockedImage; // lock in corner of card
    [SerializeField]
    private LocalizedText nameText; // name of reward unlocked or 'Achievement Complete' if no reward
    [SerializeField]
    private Image completionSlider;
    [SerializeField]
    private TMP_Text completionPercentageText;

    [SerializeField]
    private LocalizedText requirementText; // describes the requirements needed to complete this achievement

    [SerializeField]
    private LocalizedText unlockedAnnouncementText; // used when reward unlocked to say 'New item unlocked' or w/e

    [SerializeField]
    private Toggle isActiveToggle;
    [SerializeField]
    private Toggle isInactiveToggle;

    [SerializeField]
    private Color flagActiveColor;
    [SerializeField]
    private Color flagFadedColor = Color.white;

    [Header("Localization")]
    [ReadOnly][SerializeField]
    private string achievementCompleteKey = "achieve_header";
    [ReadOnly][SerializeField]
    private string newCharacterKey = "new_character_unlocked";
    [ReadOnly][SerializeField]
    private string newModKey = "new_mod_unlocked";
    [ReadOnly][SerializeField]
    private string newAbilityKey = "new_ability_unlocked";
    [ReadOnly][SerializeField]
    private string newItemKey = "new_item_unlocked";
    [ReadOnly][SerializeField]
    private string newShipKey = "new_ship_unlocked";
    [ReadOnly][SerializeField]
    private string newGameModeKey = "new_gameMode_unlocked";
    [ReadOnly][SerializeField]
    private string newScenarioKey = "new_scenario_unlocked";
    [ReadOnly][SerializeField]
    private string newShipSkinKey = "new_shipSkin_unlocked";

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private Achievement currentAchievement;
    /// <summary>
    /// Fetched lazily the first time a full bar needs its Complete trigger.
    /// </summary>
    private Animator anim;
    /// <summary>
    /// Seconds the bar takes to fill, whatever the target percentage.
    /// </summary>
    private float sliderFillDuration = 1;
    /// <summary>
    /// The running fill coroutine, kept so a new update can stop it first.
    /// </summary>
    private IEnumerator sliderCo;


    private void OnEnable()
    {
        // Re-enabling replays the fill from empty, since an update made while inactive jumped
        // straight to the final value.
        if (currentAchievement != null)
        {
            completionSlider.fillAmount = 0;
            UpdateCardSlider(currentAchievement.GetCompletionPercent());
        }
    }

    public void UpdateCard(Achievement achievement)
    {
        if (achievement == null) { Debug.LogError("Trying to update achievement card with no achievement"); return; }

        // Stored so OnEnable and ToggleIsActive can act on this card's achievement later.
        currentAchievement = achievement;

        // fade or highlight card based on status
        if (AchievementController.I.CheckIfAchievementComplete(achievement))
        {
            // This colouring stands only when there is no reward, since UpdateCardReward recolours
            // the card otherwise.
            imageBackground.color = flagActiveColor;
            rewardImage.color = Color.white;
            lockedImage.SetActive(false);
        }
        else
        {
            imageBackground.color = flagFadedColor;
            rewardImage.color = Color.black;
            lockedImage.SetActive(true);
        }

        // Must run after the colouring above, so the reward's unlocked state decides the final
        // colours when a reward exists.
        UpdateCardReward(achievement.reward);
        UpdateCardSlider(achievement.GetCompletionPercent());

        // set the text fields
        requirementText.key = achievement.requirementTextKey;
        requirementText.UpdateLocalizedText();
    }

    private void UpdateCardReward(Reward reward)
    {
        // text fields
        if (reward == null)
        {
            // With no reward, the card shows the generic achievement header and the default
            // sprite, and keeps the achievement-based colours.
            nameText.key = achievementCompleteKey;
            nameText.UpdateLocalizedText();
            rewardImage.sprite = AchievementController.I.defaultAchievementSprite;

            // card isn't clickable if no reward
            if(unlockedAnnouncementText != null) { unlockedAnnouncementText.gameObject.SetActive(false); }

            return;
        }

        // set text fields
        nameText.key = reward.GetDescriptionKey();
        nameText.UpdateLocalizedText();
        // The sprite fallback depends on the reward type; AbilityReward uses the default
        // achievement sprite when its ability has none.
        rewardImage.sprite = reward.GetSprite();

        // set announcement text
        if (unlockedAnnouncementText)
        {
            // Type checks run in order, so a subclass must come before its base type.
            // Unrecognized reward types log an error.
            if(reward is CharacterReward)
            {
                unlockedAnnouncementText.key = newCharacterKey;
            }
            else if(reward is ModReward)
            {
                unlockedAnnouncementText.key = newModKey;
            }
            else if(reward is ShopItemReward)
            {
                unlockedAnnouncementText.key = newItemKey;
            }
            else if(reward is ShipReward)
            {
                unlockedAnnouncementText.key = newShipKey;
            }
            else if(reward is GameModeReward)
            {
                unlockedAnnouncementText.key = newGameModeKey;
            }
            else if (reward is ScenarioReward)
            {
                unlockedAnnouncementText.key = newScenarioKey;
            }
            else if(reward is ShipSkinReward)
            {
                unlockedAnnouncementText.key = newShipSkinKey;
            }
            else if(reward is AbilityReward)
            {
                unlockedAnnouncementText.key = newAbilityKey;
            }
            else
            {
                // The announcement is still refreshed and shown below, using whichever key it held
                // before.
                Debug.LogError("Reward type not recognized");
            }

            unlockedAnnouncementText.UpdateLocalizedText();
            unlockedAnnouncementText.gameObject.SetActive(true);
        }

        // fade or highlight card based on status
        if (AchievementController.I.CheckIfRewardUnlocked(reward))
        {
            imageBackground.color = flagActiveColor;
            rewardImage.color = Color.white;
            // The two toggles are set as opposites: the active one shows the saved flag and the
            // inactive one shows its inverse.
            bool active = AchievementController.I.CheckIfRewardIsActive(reward);
            isActiveToggle.isOn = active;
            isInactiveToggle.isOn = !active;
            isActiveToggle.interactable = true;
            lockedImage.SetActive(false);
        }
        else
        {
            imageBackground.color = flagFadedColor;
            // A locked reward shows as inactive, and its active toggle becomes non-interactable,
            // which also makes ToggleIsActive ignore it.
            isActiveToggle.isOn = false;
            isInactiveToggle.isOn = true;
            isActiveToggle.interactable = false;
            rewardImage.color = Color.black;
            lockedImage.SetActive(true);
        }
    }

    private void UpdateCardSlider(float completionPercent)
    {
        // Coroutines cannot start on an inactive GameObject, so the bar and text jump to the final
        // value; OnEnable replays the animation later.
        if (!gameObject.activeInHierarchy)
        {
            // For example, 0.756 becomes 76%.
            var percentage = Mathf.RoundToInt(completionPercent * 100);
            completionPercentageText.text = percentage.ToString() + "%";
            completionSlider.fillAmount = completionPercent;
            return;
        }
        // Stopping the old fill keeps two coroutines from writing to the bar at once.
        if(sliderCo != null)
        {
            StopCoroutine(sliderCo);
        }
        sliderCo = UpdateSliderCoroutine(completionPercent);
        StartCoroutine(sliderCo);
    }

    IEnumerator UpdateSliderCoroutine(float completionPercent)
    {
        var timer = 0f;
        var sliderPercent = 0f;
        while(timer < 1)
        {
            // The bar scales linearly with time. With a target of 0.6, after half of
            // sliderFillDuration it shows 0.3 and 30%.
            sliderPercent = timer * completionPercent;
            completionSlider.fillAmount = sliderPercent;
            completionPercentageText.text = Mathf.RoundToInt(sliderPercent * 100).ToString() + "%";
            timer += Time.deltaTime / sliderFillDuration;
            yield return null;
        }

        // ensure we completely reach target
        completionPercentageText.text = Mathf.RoundToInt(completionPercent * 100).ToString() + "%";
        completionSlider.fillAmount = completionPercent;

        // Only a full bar plays the Complete animation, which requires an Animator on the card.
        if (completionPercent >= 1)
        {
            if(anim == null)
            {
                anim = GetComponent<Animator>();
            }
            anim.SetTrigger("Complete");
        }

        sliderCo = null;

        yield return null;
    }

    public void ToggleIsActive(bool toValue)
    {
        // Ignores cards without an achievement or reward, and cards whose reward is locked, since
        // a locked reward's toggle is non-interactable.
        if(currentAchievement == null 
            || currentAchievement.reward == null
            || isActiveToggle == null 
            || !isActiveToggle.interactable) { return; }

        // The controller updates and saves the flag; the toggles are then set here to match.
        AchievementController.I.ToggleUnlockedRewardIsActive(currentAchievement.reward, toValue);

        isActiveToggle.isOn = toValue;
        isInactiveToggle.isOn = !toValue;

    }
}
