/*
 * Shows one player's HUD panel: portrait, prestige badge, ability icon with cooldown fill,
 * experience bar, wallet balance and a minigame counter. EnablePlayerPanel binds the panel to a
 * player. It fills the level, experience and balance from the game's experience and wallet
 * controllers, then activates the panel. The other public methods refresh single parts as those
 * values change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPanel : MonoBehaviour
{
    public CharacterPortrait characterPortrait;

    [Header("Player Name")]
    public Text nameText;

    [Header("Player Rank")]
    [SerializeField]
    private Image prestigePanel;
    [SerializeField]
    private Image prestigeIcon;

    [Header("Ability")]
    [Tooltip("Parent object of the ability (disabled if no ability)")]
    [SerializeField]
    private GameObject abilityPanel;
    [SerializeField]
    private Image abilityIcon;
    [SerializeField]
    private Image abilityCooldownRadialImage;
    [SerializeField]
    private Color unavailableAbilityColor = Color.grey;

    [Header("XP")]
    [SerializeField]
    private Slider xpSlider;
    [SerializeField]
    private Image xpFill;
    [SerializeField]
    private Text xpText;

    [Header("Wallet")]
    [SerializeField]
    private Text balanceText;
    [SerializeField]
    private GameObject shopPanel;
    [SerializeField]
    private Text shopText;

    [Header("Minigames")]
    [SerializeField]
    private GameObject minigameCountBackground;
    [SerializeField]
    private Text minigameCountText;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private PlayerController player;

    private IEnumerator abilityWarningCoroutine;

    public void EnablePlayerPanel(PlayerController toPlayer, int prestigeLevel)
    {
        player = toPlayer;

        characterPortrait.UpdatePortrait(player, toPlayer.playerName);
        
        xpFill.color = CharacterSelectController.I.playerColors[player.playerId];
        
        // If high enough level, set prestige
        if (prestigeLevel > 0)
        {
            // Levels past the end of the prestige color table use the last entry, e.g. with five
            // colors a prestige level of 7 becomes 4.
            if (prestigeLevel >= AchievementController.I.playerLevel.prestigeColors.Length)
            {
                prestigeLevel = AchievementController.I.playerLevel.prestigeColors.Length - 1;
            }

            prestigePanel.color = AchievementController.I.playerLevel.GetPrestigeColor(prestigeLevel);
            prestigeIcon.sprite = AchievementController.I.playerLevel.GetPrestigeSprite(prestigeLevel);
            prestigePanel.gameObject.SetActive(true);
        }

        // Level text is set before UpdateXPSlider, which overwrites it with "Max" for players at
        // the top level.
        SetLevelText(player.playerId);
        UpdateXPSlider(player.playerId);
        SetBalanceText(player.playerId);

        gameObject.SetActive(true);
    }

    public void SetAbility(Sprite abilitySprite)
    {
        abilityCooldownRadialImage.gameObject.SetActive(true);  // Default to true in case first frame, awake is called before ability exists

        abilityIcon.sprite = abilitySprite;
        abilityPanel.SetActive(true);
    }

    public void UpdatePlayerAbilityCooldown(int playerId, float percent)
    {
        abilityCooldownRadialImage.fillAmount = percent;
        // The ring takes the player's color only when fully charged; anything below 1 shows
        // unavailableAbilityColor.
        if (percent >= 1f)
        {
            abilityCooldownRadialImage.color = CharacterSelectController.I.playerColors[playerId];
        }
        else
        {
            abilityCooldownRadialImage.color = unavailableAbilityColor;
        }
    }

    public void CantUseAbilityWarning()
    {
        // A warning that is already flashing is left to finish, so repeated calls during the flash
        // do nothing.
        if (abilityWarningCoroutine == null)
        {
            abilityWarningCoroutine = AbilityWarning();
            StartCoroutine(abilityWarningCoroutine);
        }
    }

    /// <summary>
    /// Flashes red twice at 0.8 seconds per phase, about 2.4 seconds in all, then restores the
    /// color captured at the start.
    /// </summary>
    private IEnumerator AbilityWarning()
    {
        var delay = new WaitForSeconds(0.8f);

        Color startingColor = abilityCooldownRadialImage.color;

        abilityCooldownRadialImage.color = Color.red;

        yield return delay;

        abilityCooldownRadialImage.color = startingColor;

        yield return delay;

        abilityCooldownRadialImage.color = Color.red;

        yield return delay;

        abilityCooldownRadialImage.color = startingColor;

        abilityWarningCoroutine = null;

        yield return null;
    }

    public void SetLevelText(int playerId)
    {
        xpText.text = GameController.I.experienceC.playerExperienceStats[playerId].playerLevel.ToString();
    }

    public void UpdateXPSlider(int playerId)
    {
        PlayerExperience pe = GameController.I.experienceC.playerExperienceStats[playerId];

        if (pe.playerLevel < GameController.I.experienceC.maxPlayerLevels)
        {
            // The fill is progress through the current level, e.g. 150 xp with 300 needed gives
            // 0.5. The level is checked against maxPlayerLevels first, so the per-level lookup
            // only runs below the cap.
            float xpRatio = (float)pe.xp / (float)GameController.I.experienceC.xPPerLevel[pe.playerLevel];
            xpSlider.value = xpRatio;
        }
        else
        {
            xpSlider.value = 1f;
            xpText.text = "Max";
        }
    }

    public void SetBalanceText(int playerId)
    {
        balanceText.text = "$" + GameController.I.walletC.GetPlayerBalance(playerId).ToString();
        // The shop label mirrors the same balance.
        shopText.text = "$" + GameController.I.walletC.GetPlayerBalance(playerId).ToString();
    }

    public void ToggleMinigamePanel(bool on)
    {
        // The counter restarts at 0 whether the panel is being shown or hidden.
        UpdateMinigameCount(0);
        minigameCountBackground.SetActive(on);
    }

    public void ToggleShopPanel(bool on)
    {
        shopPanel.SetActive(on);
    }

    public void UpdateMinigameCount(int count)
    {
        minigameCountText.text = count.ToString();
    }
}
