/*
 * Builds a side-by-side comparison card for swapping the item installed in a slot for one offered
 * in the shop, and keeps the card pinned to that slot on screen. LateUpdate projects the parent
 * InteractableSlot's world position plus an offset into screen space every frame, using the camera
 * cached when the panel is enabled. UpdatePanel fills the "to" column from the offered package and
 * its prefab and fills the "from" column from the installed upgrade. It then colours the "to"
 * numbers by comparing them with values computed while filling both columns, so the colouring has
 * to stay last.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InteractableSlotItemSwapPanel : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private Image toHeaderBackground;
    [SerializeField] private TMP_Text toHeader;
    [SerializeField] private TMP_Text toDescription;
    [SerializeField] private TMP_Text toHealthText;
    [SerializeField] private TMP_Text toCapacityText;
    [SerializeField] private GameObject toCooldownPanel;
    [SerializeField] private TMP_Text toCooldownText;
    [SerializeField] private GameObject toDamagePanel;
    [SerializeField] private TMP_Text toDamageText;
    [SerializeField] private GameObject toAOEIcon;
    [SerializeField] private GameObject toRicochetIcon;
    [SerializeField] private GameObject toWeakenIcon;
    [SerializeField] private GameObject toFireIcon;
    [SerializeField] private GameObject toSlowIcon;
    [SerializeField] private GameObject toArmorPanel;
    [SerializeField] private TMP_Text toArmorText;
    [SerializeField] private Image fromHeaderBackground;
    [SerializeField] private TMP_Text fromHeader;
    [SerializeField] private TMP_Text fromDescription;
    [SerializeField] private TMP_Text fromHealthText;
    [SerializeField] private TMP_Text fromCapacityText;
    [SerializeField] private GameObject fromCooldownPanel;
    [SerializeField] private TMP_Text fromCooldownText;
    [SerializeField] private GameObject fromDamagePanel;
    [SerializeField] private TMP_Text fromDamageText;
    [SerializeField] private GameObject fromAOEIcon;
    [SerializeField] private GameObject fromRicochetIcon;
    [SerializeField] private GameObject fromWeakenIcon;
    [SerializeField] private GameObject fromFireIcon;
    [SerializeField] private GameObject fromSlowIcon;
    [SerializeField] private GameObject fromArmorPanel;
    [SerializeField] private TMP_Text fromArmorText;

    [Header("Position")]
    [SerializeField] private Vector3 worldPositionOffset = Vector3.zero;

    private InteractableSlot _interactableSlot;
    /// <summary>
    /// Resolved lazily on first use by searching this object and its parents; the cache is
    /// refetched after the slot is destroyed, because Unity's bool test treats a destroyed object
    /// as false.
    /// </summary>
    private InteractableSlot interactableSlot { get { if (!_interactableSlot) { _interactableSlot = GetComponentInParent<InteractableSlot>(); } return _interactableSlot; } }

    private Camera cam;

    private void OnEnable()
    {
        // Only fills the camera when none is cached, so a camera assigned earlier survives
        // re-enabling; Camera.main is the camera tagged MainCamera.
        if (!cam) { cam = Camera.main; }
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so the panel follows the slot after this frame's movement; the pixel
        // point from WorldToScreenPoint is assigned directly as the panel's transform position.
        transform.position = RectTransformUtility.WorldToScreenPoint(cam, interactableSlot.transform.position + worldPositionOffset);
    }

    public void UpdatePanel(ShopItemPackage toItemPackage, InteractableUpgrade fromInteractable)
    {
        // If either argument is missing, both values are logged and the method returns before any
        // text or colour changes, so the panel keeps whatever it showed last.
        if(!toItemPackage || !fromInteractable)
        {
            Debug.LogError("Trying to update swap panel with: " + toItemPackage + ", : " + fromInteractable);
            return;
        }


        //  TO STATS

        toHeaderBackground.color = GameController.I.upgradeC.GetUpgradeColor(toItemPackage.interactableStats.rarity);
        toHeader.text = LocalizationController.I.GetLocalizedValue(toItemPackage.shopItem.itemNameKey).ToUpper();
        toDescription.text = LocalizationController.I.GetLocalizedValue(toItemPackage.shopItem.descriptionKey);

        int toMaxHealth = toItemPackage.interactableStats.maxHealth;
        toHealthText.text = toMaxHealth.ToString();
        int toShipCapacity = toItemPackage.interactableStats.capacity;
        toCapacityText.text = toShipCapacity.ToString();
        // Stats are rounded to one decimal before display and comparison: a cooldown of 1.26
        // becomes 12.6, rounds to 13, and shows as 1.3.
        float toCooldownTime = (Mathf.Round(toItemPackage.interactableStats.cooldown * 10)) / 10;
        toCooldownText.text = toCooldownTime.ToString();
        float toDamageAmount = (Mathf.Round(toItemPackage.interactableStats.damage * 10)) / 10;
        toDamageText.text = toDamageAmount.ToString();

        // Every effect icon is switched off first so a reused panel does not keep icons from the
        // previous item; only matching flags turn them back on.
        toAOEIcon.SetActive(false);
        toRicochetIcon.SetActive(false);
        toFireIcon.SetActive(false);
        toSlowIcon.SetActive(false);
        toWeakenIcon.SetActive(false);

        // The offered item is not instantiated, so its gun is read from the shop item's prefab;
        // only the first projectile decides the icons, and a gun with no projectiles or a null
        // first entry shows none.
        Gun toGun = toItemPackage.shopItem.interactablePrefab.GetComponent<Gun>();
        if(toGun != null && toGun.projectiles.Length > 0 && toGun.projectiles[0] != null)
        {
            Projectile toProjectile = toGun.projectiles[0].GetComponent<Projectile>();

            if (toProjectile)
            {
                if (toProjectile.aoedamage) { toAOEIcon.SetActive(true); }
                if (toProjectile.alwaysCausesFire) { toFireIcon.SetActive(true); };
                // Ricochet is detected by the projectile's runtime type rather than by a flag.
                if (toProjectile is RicochetProjectile) { toRicochetIcon.SetActive(true); }
                if (toProjectile.causesVulnerability) { toWeakenIcon.SetActive(true); }
                if (toProjectile.causesSlow) { toSlowIcon.SetActive(true); }
            }
        }

        float toArmorAmount = (Mathf.Round(toItemPackage.interactableStats.armor * 10)) / 10;
        // Armor that rounds to zero hides the panel without updating its text; 0.04 rounds to 0
        // and is hidden, while 0.06 shows as 0.1.
        if (toArmorAmount > 0)
        {
            toArmorText.text = toArmorAmount.ToString();
            toArmorPanel.SetActive(true);
        }
        else
        {
            toArmorPanel.SetActive(false);
        }

        InteractableUpgrade toInteractable = toItemPackage.shopItem.interactablePrefab.GetComponent<InteractableUpgrade>();

        // Exactly one of cooldown or damage is shown, chosen by the prefab's upgrade flags; when
        // both flags are set or neither is, an error is logged and both panels keep their previous
        // visibility.
        if (toInteractable.canUpgradeCooldown == true && toInteractable.canUpgradeDamage == false)
        {
            toCooldownPanel.SetActive(true);
            toDamagePanel.SetActive(false);
        }
        else if(toInteractable.canUpgradeCooldown == false && toInteractable.canUpgradeDamage == true)
        {
            toCooldownPanel.SetActive(false);
            toDamagePanel.SetActive(true);
        }
        else {
            Debug.LogError("To interactable can upgrade both cooldown and damage, can't display both: " + toInteractable.interactable);
        }


        //  FROM STATS

        fromHeaderBackground.color = GameController.I.upgradeC.GetUpgradeColor(fromInteractable.interactableStats.rarity);
        fromHeader.text = LocalizationController.I.GetLocalizedValue(fromInteractable.interactable.shopItem.itemNameKey).ToUpper();
        fromDescription.text = LocalizationController.I.GetLocalizedValue(fromInteractable.interactable.shopItem.descriptionKey);

        int fromMaxHealth = fromInteractable.interactableStats.maxHealth;
        fromHealthText.text = fromMaxHealth.ToString();
        int fromShipCapacity = fromInteractable.interactableStats.capacity;
        fromCapacityText.text = fromShipCapacity.ToString();
        float fromCooldownTime = (Mathf.Round(fromInteractable.interactableStats.cooldown * 10)) / 10;
        fromCooldownText.text = fromCooldownTime.ToString();
        float fromDamageAmount = (Mathf.Round(fromInteractable.interactableStats.damage * 10)) / 10;
        fromDamageText.text = fromDamageAmount.ToString();

        fromAOEIcon.SetActive(false);
        fromRicochetIcon.SetActive(false);
        fromFireIcon.SetActive(false);
        fromSlowIcon.SetActive(false);
        fromWeakenIcon.SetActive(false);

        // Unlike the offered side, the gun is fetched from the installed object itself, with the
        // same first-projectile rule.
        Gun fromGun = fromInteractable.GetComponent<Gun>();
        if (fromGun != null && fromGun.projectiles.Length > 0 && fromGun.projectiles[0] != null)
        {
            Projectile fromProjectile = fromGun.projectiles[0].GetComponent<Projectile>();

            if (fromProjectile)
            {
                if (fromProjectile.aoedamage) { fromAOEIcon.SetActive(true); }
                if (fromProjectile.alwaysCausesFire) { fromFireIcon.SetActive(true); };
                if (fromProjectile is RicochetProjectile) { fromRicochetIcon.SetActive(true); }
                if (fromProjectile.causesVulnerability) { fromWeakenIcon.SetActive(true); }
                if (fromProjectile.causesSlow) { fromSlowIcon.SetActive(true); }
            }
        }

        float fromArmorAmount = (Mathf.Round(fromInteractable.interactableStats.armor * 10)) / 10;
        if (fromArmorAmount > 0)
        {
            fromArmorText.text = fromArmorAmount.ToString();
            fromArmorPanel.SetActive(true);
        }
        else
        {
            fromArmorPanel.SetActive(false);
        }

        if (fromInteractable.canUpgradeCooldown == true && fromInteractable.canUpgradeDamage == false)
        {
            fromCooldownPanel.SetActive(true);
            fromDamagePanel.SetActive(false);
        }
        else if (fromInteractable.canUpgradeCooldown == false && fromInteractable.canUpgradeDamage == true)
        {
            fromCooldownPanel.SetActive(false);
            fromDamagePanel.SetActive(true);
        }
        else {
            Debug.LogError("From interactable can upgrade both cooldown and damage, can't display both: " + fromInteractable.interactable);
        }

        // Colours compare the rounded values: green when the offered value is higher, red when
        // lower, white when equal; health 120 against 100 is green.
        if(toMaxHealth > fromMaxHealth) { toHealthText.color = Color.green; }
        else if(toMaxHealth < fromMaxHealth) { toHealthText.color = Color.red; }
        else { toHealthText.color = Color.white; }

        if (toShipCapacity > fromShipCapacity) { toCapacityText.color = Color.green; }
        else if (toShipCapacity < fromShipCapacity) { toCapacityText.color = Color.red; }
        else { toCapacityText.color = Color.white; }

        // Cooldown is inverted, so a shorter offered cooldown is green; 1.24 against 1.21 both
        // round to 1.2 and stay white.
        if (toCooldownTime < fromCooldownTime) { toCooldownText.color = Color.green; }
        else if(toCooldownTime > fromCooldownTime) { toCooldownText.color = Color.red; }
        else { toCooldownText.color = Color.white; }

        if (toDamageAmount > fromDamageAmount) { toDamageText.color = Color.green; }
        else if (toDamageAmount < fromDamageAmount) { toDamageText.color = Color.red; }
        else { toDamageText.color = Color.white; }

        if (toArmorAmount > fromArmorAmount) { toArmorText.color = Color.green; }
        else if (toArmorAmount < fromArmorAmount) { toArmorText.color = Color.red; }
        else { toArmorText.color = Color.white; }
    }
}
