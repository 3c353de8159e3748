/*
 * Shows one equipped mod as a HUD slot with an icon and two radial fills. One radial fills over
 * the mod's cooldown, and a damage radial previews charge banked from hull damage. On the master
 * client, Update charges the slot each frame while ShouldCharge allows it; damage events feed a
 * boost pool that ChargeMod drains into the charge. When the charge setter reaches 1, TriggerMod
 * sends an RPC that runs the mod effect on every client, and a coroutine can later clear the
 * radials. Both percentages are streamed to other clients through OnPhotonSerializeView;
 * EnableModPanel must run first, since it assigns activeMod and captures the radial colour.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



public class ModIconPanel : MonoBehaviourPun, IPointerEnterHandler, IPunObservable
{
    public Image image;

    [SerializeField] private LocalizedText modTip;
    [Tooltip("How long the mod tip gameobject will stay active when player is not mousing over")]
    [SerializeField] float tipDuration = 1;


    [Header("Mod Count")]
    [Tooltip("If has multiple of this mod, display count (e.g. for translator)")]
    [SerializeField] Text countText;


    [Header("Charge Radials")]
    [SerializeField] Image chargeRadial;
    [Header("Charging")]
    [Tooltip("If currentChargePercent should be boosted by damage, how long should it take for it to apply the boost to the radial")]
    [SerializeField] float damageBoostFillDuration = 0.5f;
    /// <summary>
    /// The charge radial's alpha is 1 when full, this value while charging, and the next value
    /// otherwise; only the alpha of chargingColor changes, and its RGB comes from the radial in
    /// EnableModPanel.
    /// </summary>
    float defaultChargingAlpha = 0.25f;
    float defaultNonChargingAlpha = 0.05f;
    Color chargingColor = Color.white;

    [SerializeField] Image damageRadial;

    [Tooltip("DamageRadialMask cuts the damage radial where it meets the charge radial so it's not visible under the charge radial")]
    [SerializeField] Image damageRadialMask;

    [Header("Debug")]
    public Mod activeMod;
    [Range(0,1)] [SerializeField] float _currentChargePercent;
    /// <summary>
    /// Every write goes through the setter, including values received from the network, so the fill
    /// and colour always follow the stored fraction.
    /// </summary>
    public float currentChargePercent
    {
        get
        {
            return _currentChargePercent;
        }
        set
        {
            _currentChargePercent = Mathf.Clamp(value, 0, 1);

            chargeRadial.fillAmount = _currentChargePercent;

            // Reaching full charge fires the mod from inside the setter, so any assignment of 1 on
            // the master client triggers it; modEffectActive stops it firing again every frame
            // while it stays full.
            if (_currentChargePercent >= 1)
            {
                chargingColor.a = 1;

                if (!modEffectActive && PhotonNetwork.IsMasterClient)
                {
                    TriggerMod();
                }
            }
            else if (isCharging)
                chargingColor.a = defaultChargingAlpha;
            else
                chargingColor.a = defaultNonChargingAlpha;

            chargeRadial.color = chargingColor;
        }
    }
    [SerializeField] float _currentDamageBoostPercent;
    public float currentDamageBoostPercent
    {
        get
        {
            return _currentDamageBoostPercent;
        }
        set
        {
            _currentDamageBoostPercent = Mathf.Clamp(value, 0, 1);

            // The damage radial spans from the current charge to charge plus boost, and the mask
            // hides the part under the charge. For example, charge 0.4 and boost 0.2 give a damage
            // fill of 0.6 and a mask fill of 0.6.
            damageRadial.fillAmount = currentChargePercent + value;
            damageRadialMask.fillAmount = 1 - currentChargePercent;
        }
    }

    /// <summary>
    /// The RPC sets this on every client and only ResetRadials clears it, so a charge held at 1
    /// fires the mod once per reset.
    /// </summary>
    [SerializeField] bool modEffectActive;
    [ReadOnly] [SerializeField] bool isCharging;

    private ModsPanel modsPanel;

    private float tipTimer;

    private IEnumerator modTriggeredCo;

    /// <summary>
    /// Unity runs OnEnable before Start on first activation, so this flag skips adding the mission
    /// listener there; on later enables it re-adds what OnDisable removed.
    /// </summary>
    private bool hasStarted;

    private void Start()
    {
        GameController.I.missionC.startMissionEvent.AddListener(SetMissionStartingPercents);
        hasStarted = true;
    }

    private void OnEnable()
    {
        if (hasStarted)
            GameController.I.missionC.startMissionEvent.AddListener(SetMissionStartingPercents);

        // OnDisable also removed the damage listener that EnableModPanel added for the active mod.
        if (activeMod != null && GameController.I.variables && GameController.I.variables.playerShip)
        {
            // Removing before adding keeps a single subscription if the listener is somehow still
            // attached.
            GameController.I.variables.playerShip.health.takeRepairableDamage.RemoveListener(AddDamageBoost);
            GameController.I.variables.playerShip.health.takeRepairableDamage.AddListener(AddDamageBoost);
        }
    }

    private void Update()
    {
        if (ShouldCharge())
        {
            // isCharging is read by the charge setter to pick the alpha, so it is set before
            // ChargeMod writes the percentage.
            isCharging = true;
            ChargeMod();
        }
        else
        {
            isCharging = false;
            // Overrides whatever alpha the setter last applied, so clients that don't charge show
            // the idle alpha even when received charge values are high.
            chargingColor.a = defaultNonChargingAlpha;
            chargeRadial.color = chargingColor;
        }

        if (modTip.gameObject.activeInHierarchy)
        {
            tipTimer = Mathf.Clamp(tipTimer - Time.deltaTime, 0, Mathf.Infinity);

            if (tipTimer <= 0)
            {
                modTip.gameObject.SetActive(false);
            }
        }
    }

    bool ShouldCharge()
    {
        // Charging runs only on the master client, with a mod whose cooldown is positive
        // (ChargeMod divides by it), during a mission that lets mods charge, and outside the
        // missionComplete, dialogue and map HUD modes.
        if ((!PhotonNetwork.IsMasterClient) || activeMod == null || activeMod.cooldown <= 0 || GameController.I.missionC.currentMission == null || !GameController.I.missionC.currentMission.modsChargeDuringMission || GameController.I.variables.hud.currentMode == HUDController.HUDMode.missionComplete || GameController.I.variables.hud.currentMode == HUDController.HUDMode.dialogue || GameController.I.variables.hud.currentMode == HUDController.HUDMode.map)
        {
            return false;
        }

        return true;
    }

    public void EnableModPanel(Mod mod, bool triggerModOnEnable)
    {
        chargingColor = chargeRadial.color;

        GameController.I.variables.playerShip.health.takeRepairableDamage.AddListener(AddDamageBoost);

        activeMod = mod;

        // Set icon
        modTip.key = mod.descriptionKey;
        image.sprite = mod.sprite;
        // Widens this panel's RectTransform to the icon image's width and keeps its height.
        RectTransform imageRectTransform = this.GetComponent<RectTransform>();
        Vector2 newSize = imageRectTransform.sizeDelta;
        newSize.x = image.rectTransform.rect.width;
        imageRectTransform.sizeDelta = newSize;

        // Clears leftover charge, boost and modEffectActive, so the forced full charge below can
        // fire.
        ResetRadials();

        // Going through the setter, a charge of 1 fires the mod immediately on the master client.
        if (triggerModOnEnable)
            currentChargePercent = 1;

        if (mod.canHaveMultiple)
        {
            int count = GameController.I.modC.GetCountOfMod(mod);

            // The count label is only shown here; nothing in this method hides it for a single
            // copy.
            if (count > 1)
            {
                countText.text = count.ToString();
                countText.gameObject.SetActive(true);
            }
        }
    }

    void ChargeMod()
    {
        // BOOST FROM DAMAGE
        if (currentDamageBoostPercent > 0)
        {
            // The transfer is proportional to the boost left, so the pool drains quickly at first
            // and then slows. For example, boost 0.4 with duration 0.5 and a frame of 0.0167 s
            // moves about 0.0133. Charge past 1 is clamped away, but the boost still drops by the
            // full amount.
            float addDamageBoost = ((currentDamageBoostPercent / damageBoostFillDuration) * Time.deltaTime);
            currentChargePercent += addDamageBoost;
            currentDamageBoostPercent -= addDamageBoost;
        }

        // NORMAL CHARGING
        float chargeAdd = (1 / activeMod.cooldown) * Time.deltaTime;
        currentChargePercent += chargeAdd;
    }

    public void TriggerMod()
    {
        // The mod is sent by name so each receiver can look it up; the reset coroutine below is
        // scheduled whether or not the RPC went out.
        if (activeMod.CheckIfActive())
        {
            photonView.RPC("TriggerModSynced", RpcTarget.All, activeMod.name);
        }

        if (activeMod.effectDisabledAfterDuration)
        {
            // Stops any pending reset so only the newest timer clears the radials.
            if (modTriggeredCo != null)
                StopCoroutine(modTriggeredCo);

            modTriggeredCo = ResetRadialsAfterModTriggered();
            StartCoroutine(modTriggeredCo);
        }
    }

    [PunRPC]
    void TriggerModSynced(string modName)
    {
        // Runs on every client, including the sender, and resolves the mod through modC by name
        // rather than using this panel's activeMod.
        GameController.I.modC.GetModFromName(modName).TriggerModEffect();

        modEffectActive = true;
    }

    IEnumerator ResetRadialsAfterModTriggered()
    {
        // With no wait, the coroutine resets the radials immediately inside StartCoroutine, before
        // TriggerMod returns.
        if (activeMod != null && activeMod.effectDuration > 0)
            yield return new WaitForSeconds(activeMod.effectDuration);

        ResetRadials();

        modTriggeredCo = null;

        yield return null;
    }

    public void ResetRadials()
    {
        modEffectActive = false;

        // The charge is cleared before the boost because the boost setter reads
        // currentChargePercent to place the damage radial.
        currentChargePercent = 0;
        currentDamageBoostPercent = 0;
    }

    public void AddDamageBoost(float damage)
    {
        // Only the master builds up boost; other clients get the resulting values through the
        // stream.
        if ((!PhotonNetwork.IsMasterClient) || GameController.I.variables.playerShip == null || activeMod == null)
        {
            return;
        }

        // For example, 20 damage with maxHullHealth 200 and damageChargeBoost 0.5 adds 0.05 to the
        // pool, which the setter clamps to 1.
        float dmgAsBarPercent = damage / GameController.I.variables.playerShip.health.maxHullHealth * activeMod.damageChargeBoost;
        currentDamageBoostPercent += dmgAsBarPercent;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // When this tip is hidden, it closes any other open tip among the translator slot and
        // modIconPanels so only one shows; ModsPanel is found lazily on the first hover.
        if (!modTip.gameObject.activeInHierarchy)
        {
            if (modsPanel == null)
                modsPanel = GetComponentInParent<ModsPanel>();

            if (modsPanel.translatorModIconPanel.modTip.gameObject.activeInHierarchy && modsPanel.translatorModIconPanel != this)
                modsPanel.translatorModIconPanel.modTip.gameObject.SetActive(false);


            for (int i = 0; i < modsPanel.modIconPanels.Length; i++)
            {
                if (modsPanel.modIconPanels[i].modTip.gameObject.activeInHierarchy && modsPanel.modIconPanels[i] != this)
                    modsPanel.modIconPanels[i].modTip.gameObject.SetActive(false);
            }

            modTip.gameObject.SetActive(true);
        }

        // Runs even if the tip is already open, which extends its display time.
        tipTimer = tipDuration;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Charge and then boost are read in the same order they are written. Reads pass through
        // the setters, and a received 1 can't trigger the mod because the setter requires the
        // master client.
        if (stream.IsWriting)
        {
            stream.SendNext(currentChargePercent);
            stream.SendNext(currentDamageBoostPercent);
        }
        else if (stream.IsReading)
        {
            currentChargePercent = (float)stream.ReceiveNext();
            currentDamageBoostPercent = (float)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// At mission start, it clears the boost and raises the charge to the mod's starting percent
    /// only if it is lower. For example, 0.2 becomes 0.5, while 0.7 stays at 0.7.
    /// </summary>
    void SetMissionStartingPercents()
    {
        if (activeMod == null)
            return;

        currentDamageBoostPercent = 0;

        float startingPercent = activeMod.GetStartingPercent();
        if (currentChargePercent < startingPercent)
        {
            currentChargePercent = startingPercent;
        }
    }

    private void OnDisable()
    {
        // OnEnable re-adds both listeners removed here.
        if (GameController.I.variables && GameController.I.variables.playerShip)
            GameController.I.variables.playerShip.health.takeRepairableDamage.RemoveListener(AddDamageBoost);

        GameController.I.missionC.startMissionEvent.RemoveListener(SetMissionStartingPercents);
    }
}
