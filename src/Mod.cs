/*
 * Base asset for a ship mod: localization keys, sprite and particle material, charge timings,
 * unlock reward and an effect value. Subclasses override TriggerModEffect, ActivateMod or
 * CheckModTriggerCriteria; the base versions do nothing or return false. The other methods report
 * whether the mod is unlocked or active, give the starting charge for the current difficulty and
 * outline an interactable in the mod's colour.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Mod")]
[System.Serializable]
public class Mod : ScriptableObject
{
    [Header("Text")]
    [Tooltip("Key used to lookup mod's name in localization table")]
    [SerializeField] private string _nameKey = "";
    public string nameKey { get { return _nameKey; } }
    [Tooltip("Key used to lookup mod's description in localization table")]
    [SerializeField] private string _descriptionKey = "";
    public string descriptionKey { get { return _descriptionKey; } }

    [Header("Visuals")]
    [Tooltip("The image that appears in the UI for this mod")]
    [SerializeField] private Sprite _sprite;
    public Sprite sprite { get { return _sprite; } }
    [Tooltip("The particle texture that appears for this mod, based on the sprite above")]
    [SerializeField] private Material _material;
    public Material material { get { return _material; } }
    /// <summary>
    /// Colour passed to the outline that HighlightInteractable turns on.
    /// </summary>
    public Color highlightColor = Color.green;

    [Header("Timings")]
    [Tooltip("How long the mod takes to charge from 0% to 100%")]
    public float cooldown = 60;
    [Tooltip("What % the mod charge level starts at each mission, depending on difficulty")]
    [Range(0, 1)] [SerializeField] float easyStartingPercent = 0.6f;
    [Range(0, 1)] [SerializeField] float normalStartingPercent = 0.3f;
    [Range(0, 1)] [SerializeField] float hardStartingPercent = 0;
    [Tooltip("If the player was to take damage equivalent to 100% of ship max health, how much would charge level increase?")]
    public float damageChargeBoost = 0.5f;
    [Tooltip("How long the mod's effect lasts (or how long the highlight lasts if it's instant)")]
    public float effectDuration = 2;
    [Tooltip("If the mod's effect is bound by its duration, or is indefinite (until it is cancelled by another event)")]
    public bool effectDisabledAfterDuration = true;

    [Header("Unlocking")]
    [Tooltip("The reward object that enables the mod to be added to the pool of mods accessible to the player")]
    public Reward rewardRequiredToUnlock;
    [Tooltip("Should the mod be removed from the pool available for the player to randomly receive")]
    public bool removeFromRandomModList;
    [Tooltip("Can the player have multiple instances of this mod active")]
    public bool canHaveMultiple = false;

    [Header("Effect")]
    [Tooltip("If the mod has a number-based effect, what number is applied")]
    public float effectModifier = 1;

    public virtual void TriggerModEffect()
    {
        //the effect of this mod depends on the child class
    }

    public virtual bool CheckModTriggerCriteria()
    {
        //can be overriden for mods that passively trigger their effect if their criteria is reached

        return false;
    }

    public bool CheckIfUnlocked()
    {
        // A mod with no unlock reward is always available.
        if (rewardRequiredToUnlock == null)
        {
            return true;
        }
        else
        {
            return AchievementController.I.CheckIfRewardUnlocked(rewardRequiredToUnlock);
        }
    }

    public bool CheckIfActive()
    {
        // With no game controller instance it reports inactive instead of reading the mod
        // controller.
        if (GameController.I == null)
        {
            return false;
        }
        else
        {
            // Active means present in the mod controller's active list, so one copy is enough.
            return GameController.I.modC.activeMods.Contains(this);
        }
    }

    public virtual void ActivateMod()
    {
        //basic version
    }

    public float GetStartingPercent()
    {
        // Easy, normal and hard each map to their own field; with the defaults a hard run starts
        // at 0 and an easy one at 0.6.
        if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.easy)
        {
            return easyStartingPercent;
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.normal)
        {
            return normalStartingPercent;
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard)
        {
            return hardStartingPercent;
        }
        else
        {
            // Any other difficulty is logged and falls back to the normal value.
            Debug.LogError("Difficulty not recognized: " + GameController.I.difficultyC.currentDifficulty);
            return normalStartingPercent;
        }
    }

    public void HighlightInteractable(Interactable interactable)
    {
        // Interactables without an outline are skipped silently.
        if (interactable == null || interactable.outline == null)
        {
            return;
        }

        // Turns the outline on with highlightColor and effectDuration, then plays particles with
        // the mod's material.
        interactable.outline.ToggleOutlineComponents(true, highlightColor, effectDuration);
        interactable.outline.PlayModParticles(material);
    }
}
