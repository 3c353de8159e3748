/*
 * Gates a player's special ability behind an optional reward and a cooldown. Update fills
 * cooldownPercent from 0 to 1 over cooldownDuration seconds and reports it to the player panel.
 * TryToUseAbility acts only when the ability is unlocked and the cooldown is full: it resets the
 * cooldown and activates the AbilityObject, whose effect then starts from its own OnEnable.
 */
using UnityEngine;

public class Ability : MonoBehaviour
{
    [SerializeField]
    private Sprite icon; // used for UI
    [HideInInspector]
    public PlayerController player;

    [Header("Effect")]
    [SerializeField]
    private AbilityObject abilityObject;

    [Header("Achievement")]
    [SerializeField]
    [Tooltip("The achievement player's need to unlock before the ability is available for use")]
    private Reward rewardRequired; // the achievement the player needs to unlock before the ability is available for use

    [SerializeField]
    private float cooldownDuration = 30;

    public Sprite sprite; // for showcasing

    public string descriptionKey; // for showcasing

    [Header("Debug")]
    [ReadOnly][SerializeField]
    private bool _abilityIsUnlocked;
    [ReadOnly][SerializeField]
    private float cooldownPercent;
    private PlayerPanel playerPanel;

    private void OnEnable()
    {
        if (!player)
        {
            player = GetComponentInParent<PlayerController>();
        }
    }

    private void Update()
    {
        if (!abilityIsUnlocked) { return; }

        // Charging only happens while a player panel is set. With the default 30 seconds at 60
        // fps, each frame adds about 0.0167 / 30, roughly 0.00056, so the bar fills in about 30
        // seconds.
        if (cooldownPercent < 1 && playerPanel)
        {
            cooldownPercent = Mathf.Clamp(cooldownPercent + Time.deltaTime / cooldownDuration, 0, 1);

            playerPanel.UpdatePlayerAbilityCooldown(player.playerId, cooldownPercent);
        }
    }

    public bool abilityIsUnlocked
    {
        get {

            if (_abilityIsUnlocked || rewardRequired == null)
            {
                return true;
            }

            if (player && AchievementController.I.CheckIfRewardUnlocked(rewardRequired))
            {
                _abilityIsUnlocked = true;
                return true;
            }

            return false;
        }
    }

    public void TryToUseAbility()
    {
        if (!abilityIsUnlocked) { return; }

        if (cooldownPercent < 1)
        {
            playerPanel.CantUseAbilityWarning();
            return;
        }

        EnableAbilityObject();
    }

    private void EnableAbilityObject()
    {
        cooldownPercent = 0;
        playerPanel.UpdatePlayerAbilityCooldown(player.playerId, 0);

        abilityObject.gameObject.SetActive(true);
    }
}
