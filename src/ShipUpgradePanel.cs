/*
 * Drives a world-anchored panel where a player carrying an upgrade or mod package holds a button
 * to install it on the ship. Each frame it checks that a package is still carried, previews the
 * hull change or mod details while the hold radial fills, and applies the package once when the
 * radial is full. upgradeApplied and the radial fill are reset in OnEnable, so each opening of the
 * panel allows one application. The mod list shows the active mods from the mod controller, one
 * per icon slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ShipUpgradePanel : InteractableUpgradePanel
{
    [Header("Ship Upgrades")]
    [SerializeField]
    private TMP_Text hullText;
    [Header("Ship Mods")]
    [SerializeField]
    private ScrollRect modScrollRect;
    [SerializeField]
    private Image[] modIcons;

    /// <summary>
    /// Not read or assigned in this class.
    /// </summary>
    private IEnumerator modScrollCo;


    #region core
    public override void OnEnable()
    {
        // Clearing the flag lets the next full hold apply a package again.
        upgradeApplied = false;
        cam = Camera.main;
        buttonRadials[0].fillAmount = 0;
        UpdateUpgradeSlotDescription(0, null);
        UpdateFromStats();
        UpdateModList();
    }

    public override void Update()
    {
        // Closes the panel as soon as the player leaves or stops carrying a package, before any
        // other per-frame work.
        if (interactableUpgrade.playerUpgradingInteractable == null || interactableUpgrade.playerUpgradingInteractable.packageBeingCarried == null)  //no longer carrying package or missing
            interactableUpgrade.ToggleUpgradePanel(false, null, false);
        else
        {
            // Projects the world anchor into screen space each frame so the panel follows the
            // object as the camera moves.
            transform.position = RectTransformUtility.WorldToScreenPoint(cam, upgradePanelPosition.position) + positionOffset;

            Upgrade carriedUpgrade = null;
            Mod carriedMod = null;

            // The package is checked for an upgrade first and then for a mod. If it carries
            // neither, an error is logged, and the preview and apply branches below do nothing for
            // it.
            UpgradePackage carriedUpgradePackage = interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.GetComponent<UpgradePackage>();
            if (carriedUpgradePackage)
            {
                carriedUpgrade = carriedUpgradePackage.upgrade;
            }
            else
            {
                ModPackage carriedModPackage = interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.GetComponent<ModPackage>();
                if (carriedModPackage)
                {
                    carriedMod = carriedModPackage.mod;
                }
                else
                {
                    Debug.LogError("Trying to upgrade ship but player not carrying upgrade or mod");
                }
            }

            // The radial fills at 1/choiceButtonHoldDuration per second while the button is held
            // and drains five times faster when it is released. With a 2 s duration, it fills in 2
            // s and empties in 0.4 s.
            if (buttonRadials[0].fillAmount < 1)
            {
                if (interactableUpgrade.playerUpgradingInteractable.input.dialogue1Hold)
                {
                    if(carriedUpgrade)
                    {
                        // UpdateToStats reads the carried UpgradePackage directly, so it is called
                        // only in the upgrade branch.
                        UpdateToStats(interactableUpgrade.upgradeSlots[0].currentUpgradeInSlot);
                        UpdateUpgradeSlotDescription(0, carriedUpgrade);
                    }
                    else if (carriedMod)
                    {
                        UpdateModSlotDescription(0, carriedMod);
                    }

                    anim.SetBool("showToStats", true);
                    // Holding keeps resetting the timer, so the to-stats view stays visible until
                    // toStatsDuration passes without a hold.
                    hideToStatsTimer = 0f;
                    buttonRadials[0].fillAmount += Time.deltaTime / choiceButtonHoldDuration;
                }
                else
                {
                    buttonRadials[0].fillAmount -= Time.deltaTime / (choiceButtonHoldDuration / 5f);
                    // While the button is released, the slot reverts to showing the installed
                    // upgrade and current stats.
                    UpdateUpgradeSlotDescription(0, interactableUpgrade.upgradeSlots[0].currentUpgradeInSlot);
                    UpdateFromStats();
                }
            }
            else if (!upgradeApplied)
            {
                // The flag is set before applying, so later frames with a full radial do nothing
                // until the panel is enabled again.
                upgradeApplied = true;

                // Image.fillAmount is clamped to 0..1, so a full hold reads as exactly 1.
                if(buttonRadials[0].fillAmount >= 1)
                {
                    if (carriedUpgrade)
                    {
                        interactableUpgrade.PutUpgradePackageInHolder(0);
                    }
                    else if (carriedMod)
                    {
                        // A mod is activated globally and its package is then destroyed. An
                        // upgrade is instead placed in holder slot 0.
                        GameController.I.modC.ActivateMod(carriedMod);

                        interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.DropAndDestroy();
                    }
                    else
                        Debug.LogError("Trying to apply upgrade or mod but no upgrade or mod selected");
                }
            }

            hideToStatsTimer = Mathf.Clamp(hideToStatsTimer + Time.deltaTime, 0f, toStatsDuration);
            if (hideToStatsTimer >= toStatsDuration)
                anim.SetBool("showToStats", false);
        }
    }
    #endregion


    #region stats
    public override void UpdateFromStats()
    {
        // Rounds up so that a fractional max hull, such as 99.2, shows as 100.
        int hullValue = Mathf.CeilToInt(GameController.I.variables.playerShip.health.maxHullHealth);
        hullText.text = hullValue.ToString();        
    }
    public override void UpdateToStats(Upgrade upgradeBeingReplaced)
    {
        Upgrade carriedUpgrade = interactableUpgrade.playerUpgradingInteractable.packageBeingCarried.GetComponent<UpgradePackage>().upgrade;

        int hullValue = Mathf.CeilToInt(GameController.I.variables.playerShip.health.maxHullHealth);
        string hullString = "<color=white>" + hullValue.ToString()  + "</color>";
        string arrowString = "<color=white> - </color>";
        // The preview adds the rounded-up effect multiplier to the current hull. A hull of 100 and
        // a multiplier of 25.3 show "100 - 126". The upgradeBeingReplaced argument is not used.
        int hullChangeValue = hullValue + Mathf.CeilToInt(carriedUpgrade.effectMultiplier);
        hullString += arrowString + "<color=green>" + hullChangeValue.ToString() + "</color>";        
        hullText.text = hullString;        
    }
    #endregion


    #region update UI
    private void UpdateModSlotDescription(int slotIndex, Mod newMod)
    {
        Color c = Color.white;
        //change sprites based on if mod in slot or not
        if (newMod)
        {
            existingUpgradeIcons[slotIndex].sprite = newMod.sprite;

            existingUpgradeIcons[slotIndex].color = c;
            // Mod backgrounds always use the legendary upgrade colour.
            existingUpgradeBallBackgrounds[slotIndex].color = GameController.I.upgradeC.GetUpgradeColor(Upgrade.Rarity.legendary);  //mods are legendary
            existingUpgradeBallBackgrounds[slotIndex].gameObject.SetActive(true);
            existingUpgradeTexts[slotIndex].text = LocalizationController.I.GetLocalizedValue(newMod.nameKey).ToUpper();

        }
        else
        {
            // An empty slot hides the icon by making it fully transparent rather than deactivating
            // it, and labels the slot with the localized empty text.
            c.a = 0;
            existingUpgradeIcons[slotIndex].color = c;
            existingUpgradeBallBackgrounds[slotIndex].gameObject.SetActive(false);
            existingUpgradeTexts[slotIndex].text = LocalizationController.I.GetLocalizedValue(emptyKey).ToUpper();
        }
    }
    private void UpdateModList()
    {
        //reset
        for (int i = 0; i < modIcons.Length; i++)
            modIcons[i].gameObject.SetActive(false);


        List<Mod> activeMods = new List<Mod>();

        // Icons map one to one onto the activeMods indices. A null or repeated mod leaves its icon
        // hidden instead of shifting later mods forward, and mods beyond modIcons.Length are not
        // shown.
        for(int i = 0; i < modIcons.Length; i++)
        {
            if(GameController.I.modC.activeMods.Count > i)
            {
                Mod modInfo = GameController.I.modC.activeMods[i];
                if (modInfo != null && !activeMods.Contains(modInfo)) //if there's a mod at this index, and its not a repeat
                {
                    modIcons[i].sprite = GameController.I.modC.activeMods[i].sprite;
                    modIcons[i].gameObject.SetActive(true);
                    activeMods.Add(modInfo);
                }
            }            
        }
    }

    #endregion
}
