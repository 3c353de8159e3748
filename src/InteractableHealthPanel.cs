/*
 * Shows a floating readout over an interactable, kept over a world anchor each frame while
 * visible: health, armor, repairable damage, a repair countdown bar, a status icon and highlight
 * flashes. Callers drive it through UpdateTextAndSliders and ToggleHealthPanel. Each animation
 * (fade, number scrolling, countdown, highlight flash) runs as a coroutine whose enumerator is
 * kept in a field, so a newer request can stop the older one. When the countdown drains, the
 * master client clears the repairable damage and tells other clients through a Photon event. Every
 * client then zeroes the value, scrolls the text down and flashes the highlight, which finally
 * hides the repair bar.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine.UI;

public class InteractableHealthPanel : MonoBehaviour
{
    public TMP_Text healthText;
    [SerializeField] TMP_Text armorText;
    [SerializeField] GameObject armorPanel;

    public GameObject vulnerabilityPanel;
    public TMP_Text vulnerabilityText;

    [SerializeField] Animator anim;

    public TMP_Text repairableDamageText;

    [SerializeField] CanvasGroup canvasGroup;

    [SerializeField] Transform healthPanelPosition;

    [Header("Repairing")]
    [SerializeField] CanvasGroup repairingCanvasGroup;
    public Slider greenSlider;
    [SerializeField] Slider orangeSlider;
    [SerializeField] CanvasGroup highlightCanvasGroup;

    [Header("Status Effects")]
    [SerializeField] Image statusEffectBackground;
    [SerializeField] Image statusEffectImage;
    [SerializeField] Sprite fireStatusSprite;
    [SerializeField] Sprite slowStatusSprite;

    [Header("Debug")]
    [ReadOnly] public bool panelIsVisible;
    /// <summary>
    /// Number on screen right now, updated on every scroll frame, so a new scroll starts from
    /// whatever is visible rather than from the last target.
    /// </summary>
    [ReadOnly][SerializeField] int currentlyDisplayedHealth;
    [ReadOnly][SerializeField] int currentlyDisplayedRepairableDamage;

    [SerializeField] Color fullHealthColor = Color.green;
    [SerializeField] Color partialHealthColor = Color.white;
    [SerializeField] Color noHealthColor = Color.red;

    [SerializeField] Vector2 positionOffset = Vector2.zero;

    /// <summary>
    /// Seconds the orange countdown bar takes to drain from full to empty; Start scales it by the
    /// scenario's multiplier.
    /// </summary>
    [SerializeField] float fastRepairDuration = 30f;

    [SerializeField] Color fireStatusFillColor = Color.red;
    [SerializeField] Color slowStatusFillColor = Color.black;

    Interactable interactable;

    [Header("Grow Based On Damage")]
    [Tooltip("Should the health panel grow as the amount of damage increases relative to ship health")]
    [SerializeField] bool growPanelBasedOnDamage = true;
    [SerializeField] float growPanelMaxSize = 1.5f;
    [Tooltip("What % of ship max health should damage be before panel starts to grow, and at what % should panel be at max size")]
    [SerializeField] Vector2 growPanelHealthPercentMinMax = new Vector2(0.2f, 0.5f);

    [Header("Fading")]
    [SerializeField] float fadeInDuration = 0.5f;
    [SerializeField] float fadeOutDuration = 1f;
    [SerializeField] float fadeDelay = 4f;

    [Header("Text Scrolling")]
    [SerializeField] float scrollingDuration = 1f;

    [HideInInspector] public Camera cam;
    /// <summary>
    /// Each running animation is held in a field so a new request can stop it before starting its
    /// replacement; each coroutine sets its own field back to null when it finishes.
    /// </summary>
    IEnumerator fadeCoroutine;

    /// <summary>
    /// Not cleared on disable, so OnEnable can start the same enumerator again; ToggleHealthPanel
    /// treats it being non-null as a pending countdown and keeps the repair bar showing.
    /// </summary>
    [HideInInspector] public IEnumerator repairCountdownCoroutine;
    IEnumerator healthTextScrollingCoroutine;
    IEnumerator repairableTextScrollingCoroutine;
    IEnumerator highlightFlashCoroutine;

    private void Start()
    {
        // Scenario multiplier, e.g. 0.5 turns the default 30 second countdown into 15 seconds;
        // exactly 1 leaves it unchanged.
        if(ScenarioController.I.currentScenario.repairableDuration != 1f)
        {
            fastRepairDuration *= ScenarioController.I.currentScenario.repairableDuration;
        }
    }

    private void OnEnable()
    {
        if (!interactable)
        {
            // Found on a parent the first time the panel is enabled and reused afterwards.
            interactable = GetComponentInParent<Interactable>();
        }
        if (!cam)
        {
            cam = Camera.main;
        }

        // A countdown requested while inactive, or cut off by deactivation, resumes here
        if (repairCountdownCoroutine != null)
        {
            StartCoroutine(repairCountdownCoroutine);
        }

        // Subscribed on enable and removed in OnDisable, so an inactive panel ignores repairable
        // damage removal events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    private void Update()
    {
        // Correctly position panel over interactable
        if(canvasGroup.alpha > 0)
        {
            // Converts the anchor's world position to screen pixels through cam and adds
            // positionOffset; skipped while fully transparent, so a hidden panel stops following
            // its anchor.
            transform.position = RectTransformUtility.WorldToScreenPoint(cam, healthPanelPosition.position) + positionOffset;
        }        
    }

    public void ToggleHealthPanel(bool on, bool fadeOutAfterDelay = false)
    {
        // Any running fade is stopped first, so the latest call decides where alpha ends up.
        if(fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        // Reset highlight sliders if panel is being manually disabled
        if (!interactable || !(interactable is ShipDamageIndicator))
        {
            // The repair bar is hidden only for an interactable that is not a ShipDamageIndicator,
            // has no pending countdown and is not being repaired, so a draining countdown or an
            // active repair keeps its bar on screen.
            if (repairCountdownCoroutine == null)
            {
                if (interactable && interactable.state != Interactable.State.beingRepaired)
                {
                    ToggleRepairPanel(false);
                }
            }
        }
        // Reset highlight sliders if panel is being manually disabled
        if (!interactable || !(interactable is ShipDamageIndicator))
        {
            if (repairCountdownCoroutine == null)
            {
                if (interactable && interactable.state != Interactable.State.beingRepaired)
                {
                    ToggleRepairPanel(false);
                }
            }
        }

        fadeCoroutine = FadeCoroutine(on, fadeOutAfterDelay);

        // The enumerator is stored even while inactive, but it runs only if started here.
        if(gameObject.activeInHierarchy)
            StartCoroutine(fadeCoroutine);
    }

    /// <summary>
    /// Three cases: fadeIn alone fades up to full and stays; fadeIn with fadeOutAfterDelay fades
    /// up, waits fadeDelay seconds, then fades out; fadeIn false first brings alpha to 1 if needed,
    /// then fades out at once.
    /// </summary>
    IEnumerator FadeCoroutine(bool fadeIn, bool fadeOutAfterDelay)
    {
        int safetyCheck;

        if (fadeIn)
        {
            safetyCheck = 0;

            // Alpha rises by deltaTime / fadeInDuration per frame, e.g. 0.5 s at 60 fps adds about
            // 0.033 a frame and takes about 30 frames. Only frames with a positive timeScale are
            // counted, so a paused game neither fades nor reaches the 1000 frame cap, after which
            // the loop ends and alpha is snapped.
            while (canvasGroup.alpha < 1 && safetyCheck <= 1000)
            {
                canvasGroup.alpha += Time.deltaTime / fadeInDuration;

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error");

                yield return null;
            }
            // Snaps an overshoot, or a loop ended by the cap, to exactly 1.
            canvasGroup.alpha = 1;

            panelIsVisible = true;
        }

        if (!fadeIn || (fadeIn && fadeOutAfterDelay))
        {
            safetyCheck = 0;
            // Make sure canvas is visible before fading
            while (canvasGroup.alpha < 1 && safetyCheck <= 1000)
            {
                canvasGroup.alpha += Time.deltaTime / fadeInDuration;

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 2");

                yield return null;
            }
            canvasGroup.alpha = 1;
            panelIsVisible = true;

            // The delay applies only on the fade-in-then-out path; a plain fade-out starts
            // immediately after alpha reaches 1.
            if (fadeOutAfterDelay)
            {
                yield return new WaitForSeconds(fadeDelay);
            }

            safetyCheck = 0;
            while (canvasGroup.alpha > 0 && safetyCheck <= 1000)
            {
                canvasGroup.alpha -= Time.deltaTime / fadeOutDuration;

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 3");

                yield return null;
            }
            canvasGroup.alpha = 0;
            panelIsVisible = false;
        }

        fadeCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Multiple things can trigger slider countdown
    /// ship being boarded, ship destroyed, diver being repaired
    /// </summary>
    public void UpdateTextAndSliders(bool startRepairCountdown, bool completeRepairCoroutine, bool showRepairBar, bool scrollNumbers = false)
    {
        // First update numbers even if we aren't activating the health panel, so that numbers are accurate for next time panel is activated
        if (interactable)
        {
            UpdateHealthText(interactable.interactableHealth.currentHealth, scrollNumbers);            
            UpdateRepairableText(interactable.interactableHealth.currentRepairableHullDamage, scrollNumbers);

            // always update slider
            orangeSlider.value = 1;
            // Showing the bar cancels a running highlight flash, because a finished flash hides
            // the repair bar.
            if (showRepairBar)
            {
                if (highlightFlashCoroutine != null)
                {
                    StopHighlightFlash();
                }

                ToggleRepairPanel(true);
            }

            // Completion stops the countdown and fills the green bar; start is handled after it,
            // so with both flags set the countdown restarts with the green bar at 0.
            if (completeRepairCoroutine)
            {
                if (repairCountdownCoroutine != null)
                {
                    StopCoroutine(repairCountdownCoroutine);
                    repairCountdownCoroutine = null;
                }

                UpdatePrimarySlider(1);
            }

            if (startRepairCountdown)
            {
                UpdatePrimarySlider(0);

                if (repairCountdownCoroutine != null)
                    StopCoroutine(repairCountdownCoroutine);

                // A fresh enumerator restarts the drain from full; if the panel is inactive it is
                // only stored, and OnEnable starts it.
                repairCountdownCoroutine = CountdownCoroutine();
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(repairCountdownCoroutine);
                }
            }          
        }
    }

    /// <summary>
    /// Colours the number against the upgrade's max health (an exact match uses the full colour,
    /// zero or less the empty colour), shows armor when positive, then either sets the text at once
    /// or scrolls from the number currently shown.
    /// </summary>
    void UpdateHealthText(float toNumber, bool scrollNumbers)
    {
        // Set color of text
        if(toNumber == interactable.interactableUpgrade.maxHealth)
        {
            healthText.color = fullHealthColor;
        }
        else if (toNumber <= 0)
        {
            healthText.color = noHealthColor;
        }
        else
        {
            healthText.color = partialHealthColor;
        }

        if(interactable.interactableUpgrade && interactable.interactableUpgrade.armor > 0)
        {
            // Rounds armor to one decimal place, e.g. 2.34 becomes 23.4, rounds to 23, and shows
            // 2.3.
            float displayedArmorNumber = Mathf.Round(interactable.interactableUpgrade.armor * 10) / 10;
            armorText.text = displayedArmorNumber.ToString();
            armorPanel.SetActive(true);
        }
        else
        {
            armorPanel.SetActive(false);
        }
        

        if (!scrollNumbers)
        {
            // Ceiling keeps any remaining fraction visible, e.g. 0.2 health shows as 1 rather than
            // 0.
            currentlyDisplayedHealth = (int)Mathf.Ceil(toNumber);
            healthText.text = currentlyDisplayedHealth.ToString();
            return;
        }

        if(healthTextScrollingCoroutine != null)
        {
            StopCoroutine(healthTextScrollingCoroutine);
        }

        // Scrolling starts from the number on screen, so interrupting a scroll continues from
        // wherever it had reached.
        healthTextScrollingCoroutine = ScrollHealthText(currentlyDisplayedHealth, (int)Mathf.Ceil(toNumber));

        if (gameObject.activeInHierarchy)
            StartCoroutine(healthTextScrollingCoroutine);

    }

    /// <summary>
    /// Speed is the whole gap divided by scrollingDuration, so any change takes about that long:
    /// 100 to 40 with a 1 second duration moves 60 per second, about one per frame at 60 fps.
    /// </summary>
    IEnumerator ScrollHealthText(int fromNumber, int toNumber)
    {
        int difference = Mathf.Abs(toNumber - fromNumber);
        float differencePerSecond = difference / scrollingDuration;
        float currentNumber = fromNumber;

        int safetyCheck;

        if (currentNumber > toNumber)
        {
            safetyCheck = 0;

            while (currentNumber > toNumber && safetyCheck <= 1000)
            {
                int displayedNumber = (int)Mathf.Ceil(currentNumber);
                healthText.text = displayedNumber.ToString();
                currentlyDisplayedHealth = displayedNumber;
                // Falling values are floored at 0; rising values are clamped to the target so they
                // cannot overshoot it.
                currentNumber = Mathf.Clamp(currentNumber - (Time.deltaTime * differencePerSecond), 0, Mathf.Infinity);

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 4");

                yield return null;
            }
        }
        else if (currentNumber < toNumber)
        {
            safetyCheck = 0;

            while (currentNumber < toNumber && safetyCheck <= 1000)
            {
                int displayedNumber = (int)Mathf.Ceil(currentNumber);
                healthText.text = displayedNumber.ToString();
                currentlyDisplayedHealth = displayedNumber;
                currentNumber = Mathf.Clamp(currentNumber + (Time.deltaTime * differencePerSecond), 0, toNumber);

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 5");

                yield return null;
            }
        }

        // Makes the target exact even when the loop ended on the frame cap, or when equal numbers
        // skipped both loops.
        healthText.text = toNumber.ToString();
        currentlyDisplayedHealth = toNumber;

        healthTextScrollingCoroutine = null;

        yield return null;
    }

    /// <summary>
    /// Scales the whole panel by how much repairable damage a player ship carries, then shows the
    /// number, hiding the text when it is zero or less.
    /// </summary>
    void UpdateRepairableText(float toNumber, bool scrollNumbers)
    {
        float panelSize = 1;

        // Growth applies only to positive damage on an interactable attached to a player ship
        // while growPanelBasedOnDamage is set; every other case keeps scale 1.
        if (toNumber > 0 && growPanelBasedOnDamage && interactable.ship && interactable.ship.shipType == Ship.Type.playerShip)
        {
            // determine max repairable based on max health
            float shipMaxRepairable = interactable.ship.health.maxHullHealth - interactable.ship.health.currentGreyDamage;

            // check how damaged repairable is of ship relative to it's max health
            float damagePercentage = toNumber / shipMaxRepairable;

            // make grow more proportionally
            if(damagePercentage > growPanelHealthPercentMinMax.x)
            {
                if(damagePercentage < growPanelHealthPercentMinMax.y)
                {
                    float damageDifference = damagePercentage - growPanelHealthPercentMinMax.x;
                    float minMaxDifference = growPanelHealthPercentMinMax.y - growPanelHealthPercentMinMax.x;
                    float proportionalDamagePercent = damageDifference / minMaxDifference;

                    // Linear between the two thresholds, e.g. max hull 1000 with 200 grey damage
                    // leaves 800; 240 damage is 0.3, a third of the way from 0.2 to 0.5, so with
                    // max size 1.5 the scale is 1 + 0.5 × 1/3 ≈ 1.17. At or above 0.5 the scale is
                    // the maximum; at or below 0.2 it stays 1.
                    panelSize = 1 + ((growPanelMaxSize - 1) * proportionalDamagePercent);
                }
                else
                {
                    panelSize = growPanelMaxSize;
                }
            }
        }

        transform.localScale = Vector3.one * panelSize;

        // Activated before scrolling so a count down to zero stays visible; it is hidden again
        // once the value, or the scroll's target, is zero or less.
        repairableDamageText.gameObject.SetActive(true);

        if (!scrollNumbers)
        {
            currentlyDisplayedRepairableDamage = (int)Mathf.Ceil(toNumber);
            repairableDamageText.text = currentlyDisplayedRepairableDamage.ToString();

            if (toNumber <= 0)
            {
                repairableDamageText.gameObject.SetActive(false);
            }
            return;
        }

        if (repairableTextScrollingCoroutine != null)
        {
            StopCoroutine(repairableTextScrollingCoroutine);
        }

        repairableTextScrollingCoroutine = ScrollRepairableText(currentlyDisplayedRepairableDamage, (int)Mathf.Ceil(toNumber));

        if (gameObject.activeInHierarchy)
            StartCoroutine(repairableTextScrollingCoroutine);
    }

    /// <summary>
    /// Same timing as ScrollHealthText, applied to the repairable number; at the end the text is
    /// hidden if the target is zero or less.
    /// </summary>
    IEnumerator ScrollRepairableText(int fromNumber, int toNumber)
    {
        int difference = Mathf.Abs(toNumber - fromNumber);
        float differencePerSecond = difference / scrollingDuration;
        float currentNumber = fromNumber;

        int safetyCheck;

        if (currentNumber > toNumber)
        {
            safetyCheck = 0;

            while (currentNumber > toNumber && safetyCheck <= 1000)
            {
                int displayedNumber = (int)Mathf.Ceil(currentNumber);
                repairableDamageText.text = displayedNumber.ToString();
                currentlyDisplayedRepairableDamage = displayedNumber;
                currentNumber = Mathf.Clamp(currentNumber - (Time.deltaTime * differencePerSecond), 0, Mathf.Infinity);

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 6");

                yield return null;
            }
        }
        else if (currentNumber < toNumber)
        {
            safetyCheck = 0;

            while (currentNumber < toNumber && safetyCheck <= 1000)
            {
                int displayedNumber = (int)Mathf.Ceil(currentNumber);
                repairableDamageText.text = displayedNumber.ToString();
                currentlyDisplayedRepairableDamage = displayedNumber;
                currentNumber = Mathf.Clamp(currentNumber + (Time.deltaTime * differencePerSecond), 0, toNumber);

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 7");

                yield return null;
            }
        }

        repairableDamageText.text = toNumber.ToString();
        currentlyDisplayedRepairableDamage = toNumber;

        if (toNumber <= 0)
        {
            repairableDamageText.gameObject.SetActive(false);
        }

        repairableTextScrollingCoroutine = null;

        yield return null;
    }

    /// <summary>
    /// Drains the orange bar from 1 to 0 over fastRepairDuration seconds of scaled time, e.g. 30
    /// seconds at 60 fps removes about 0.00056 a frame; the green bar is reset to 0 at the start.
    /// </summary>
    IEnumerator CountdownCoroutine()
    {
        float countdownTimer = 1;
        greenSlider.value = 0;

        // Slider goes from 1 to 0
        while (countdownTimer > 0)
        {
            orangeSlider.value = Mathf.Clamp(countdownTimer, 0, 1);
            countdownTimer -= Time.deltaTime / fastRepairDuration;

            yield return null;
        }

        // Only the master client applies the removal. It reads the interactable's repairable
        // damage before RemoveRepairableDamageFromEvent sets it to 0, so the ship loses exactly
        // that amount.
        if (PhotonNetwork.IsMasterClient)
        {
            if (interactable.ship)
            {                
                interactable.ship.health.ReduceRepairableDamage(interactable.interactableHealth.currentRepairableHullDamage);
            }

            // Send network event saying repairable damage has been removed
            object[] data = { interactable.photonView.ViewID };

            // RaiseEventOptions.Default sends to other clients only, so the master applies the
            // same removal locally on the next line; other clients do it in
            // NetworkingClient_EventReceived.
            PhotonNetwork.RaiseEvent(NetworkingController.I.removeInteractableRepairableDamage, data, RaiseEventOptions.Default, SendOptions.SendReliable);

            RemoveRepairableDamageFromEvent();
        }

        // Called while repairCountdownCoroutine is still set, so ToggleHealthPanel leaves the
        // repair bar showing; the highlight flash hides it when it finishes.
        ToggleHealthPanel(false, true);

        repairCountdownCoroutine = null;

        yield return null;
    }

    /// <summary>
    /// Shared by the master after its countdown and by other clients on the network event: zeroes
    /// the value, scrolls the text down to 0, swaps materials off when health is gone, then flashes
    /// the highlight.
    /// </summary>
    void RemoveRepairableDamageFromEvent()
    {
        // Set repairable damage to 0
        interactable.interactableHealth.currentRepairableHullDamage = 0;
        UpdateRepairableText(interactable.interactableHealth.currentRepairableHullDamage, true);

        if (interactable.interactableHealth.currentHealth <= 0)
        {
            // Turn off indicator if no health
            interactable.interactableHealth.SwapMaterials(false);
        }

        FlashHighlight();
    }

    public void UpdatePrimarySlider(float sliderPercent)
    {
        greenSlider.value = sliderPercent;
    }

    /// <summary>
    /// Restarts the flash from the beginning if one is already running.
    /// </summary>
    public void FlashHighlight()
    {
        // Stop any existing highlight flashes
        if (highlightFlashCoroutine != null)
        {
            StopCoroutine(highlightFlashCoroutine);
        }

        highlightFlashCoroutine = FlashSliderHighlight();

        StartCoroutine(highlightFlashCoroutine);
    }

    void StopHighlightFlash()
    {
        // Also clears the highlight to transparent, since a stopped flash may have left it partly
        // visible; unlike a finished flash, this does not hide the repair bar.
        if (highlightFlashCoroutine != null)
        {
            StopCoroutine(highlightFlashCoroutine);
            highlightFlashCoroutine = null;
            highlightCanvasGroup.alpha = 0;
        }
    }

    IEnumerator FlashSliderHighlight()
    {
        highlightCanvasGroup.alpha = 0; //in case fading cut off from the last flashing
        // Three pulses, each 0.1 s up and 0.1 s down, so about 0.6 s in total before the repair
        // bar is hidden.
        for (int i = 0; i < 3; i++)
        {
            int safetyCheck = 0;

            while (highlightCanvasGroup.alpha < 1 && safetyCheck <= 1000)
            {
                highlightCanvasGroup.alpha += Time.deltaTime / 0.1f;

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 8");

                yield return null;
            }
            highlightCanvasGroup.alpha = 1;

            safetyCheck = 0;
            while (highlightCanvasGroup.alpha > 0 && safetyCheck <= 1000)
            {
                highlightCanvasGroup.alpha -= Time.deltaTime / 0.1f;

                if (Time.timeScale > 0)
                    safetyCheck++;

                if (safetyCheck > 999)
                    Debug.LogError("Int health panel loop error 9");


                yield return null;
            }
            highlightCanvasGroup.alpha = 0;
        }

        ToggleRepairPanel(false);

        highlightFlashCoroutine = null;

        yield return null;
    }

    /// <summary>
    /// In case you don't want the highlight to fade out, just turn it on
    /// </summary>
    public void ToggleRepairPanel(bool on)
    {
        // Sets alpha instantly, with no fade.
        if (on)
        {            
            repairingCanvasGroup.alpha = 1;
        }
        else
        {
            repairingCanvasGroup.alpha = 0;
        }
    }

    IEnumerator FadeRepairPanel(bool on)
    {

        yield return null;
    }

    /// <summary>
    /// Turning on sets the colour and sprites for fire or slow and refills the icon; an
    /// unrecognised effect only logs, yet the icon objects are still shown with their previous
    /// look. Turning off just hides both objects.
    /// </summary>
    public void UpdateStatusIcon(bool on, InteractableHealth.StatusEffect statusEffect)
    {
        if (on)
        {
            switch (statusEffect)
            {
                case InteractableHealth.StatusEffect.fire:
                    statusEffectImage.color = fireStatusFillColor;
                    statusEffectImage.sprite = fireStatusSprite;
                    statusEffectBackground.sprite = fireStatusSprite;
                    statusEffectImage.fillAmount = 1;
                    break;

                case InteractableHealth.StatusEffect.slow:
                    statusEffectImage.color = slowStatusFillColor;
                    statusEffectImage.sprite = slowStatusSprite;
                    statusEffectBackground.sprite = slowStatusSprite;
                    statusEffectImage.fillAmount = 1;
                    break;

                default:
                    Debug.Log("Interactable status effect not recognized");
                    break;
            }
        }

        statusEffectImage.gameObject.SetActive(on);
        statusEffectBackground.gameObject.SetActive(on);
    }

    public void UpdateStatusEffectFillPercent(float percent)
    {
        // Drives the icon image's fill; UpdateStatusIcon resets it to full whenever an effect is
        // turned on.
        statusEffectImage.fillAmount = percent;
    }

    public void FlashArmor()
    {
        // Trigger names must match parameters on the assigned Animator.
        anim.SetTrigger("flashArmor");
    }

    public void FlashVulnerability()
    {
        anim.SetTrigger("flashVulnerability");
    }

    private void NetworkingClient_EventReceived(EventData obj)
    {
        // Remove damage event received
        if (obj.Code == NetworkingController.I.removeInteractableRepairableDamage)
        {
            // Payload layout matches CountdownCoroutine, where element 0 is the sending
            // interactable's PhotonView ID; every enabled panel receives each event, so the ID
            // check limits the removal to one interactable.
            object[] data = (object[])obj.CustomData;
            int photonViewId = (int)data[0];

            // Get repairable damage for the interactable we received the message for
            if (interactable && interactable.photonView && interactable.photonView.ViewID == photonViewId)
            {
                RemoveRepairableDamageFromEvent();
            }
        }
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so a disabled or destroyed panel no longer
        // handles events.
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
