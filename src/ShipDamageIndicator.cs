/*
 * A single hull crack that a player repairs by holding interact while carrying a toolbox. Repair
 * by a bot arrives as the beingRepaired state. Charge rises from 0 to 1 over repairDuration
 * seconds. At 1, RepairCrack drops the toolbox and sends RepairShipSynced to all clients, which
 * heal the ship and hide the crack. ShipDamageController sets visibility through ToggleIndicator.
 * A visible crack sits in the broken state when the controller's indicatorsAreRepairable flag is
 * on, and in the unusable state when it is off.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class ShipDamageIndicator : Interactable {
    [Header("Damage Indicator")]
    [SerializeField] private float repairDuration = 4;
    [EventRef] public string repairSound = "";
    public bool canBeRepairedByBots = true;
    public Tooltip repairIcon;
    [SerializeField] private ParticleSystem repairParticles;
    [SerializeField] private GameObject[] sprites;
    [SerializeField] private InteractableHealthPanel healthPanel;

    [Header("Debug")]
    [ReadOnly] public int spriteIndex;
    [ReadOnly, SerializeField] private float currentIndicatorChargePercent;
    [ReadOnly] public bool isVisible;

    private ShipDamageController _damageController;
    /// <summary>
    /// The controller is looked up in the parents on first use and then cached.
    /// </summary>
    private ShipDamageController damageController {
        get {
            if (_damageController == null) {
                _damageController = GetComponentInParent<ShipDamageController>();
            }
            return _damageController;
        }
    }

    public override void Update() {
        base.Update();
        //repair when player holds input
        if (playerInput) {
            if (playerInput.interactHold) {
                // For example, with repairDuration 4 the charge rises by 0.25 per second, so a
                // full repair takes four seconds of holding.
                currentIndicatorChargePercent += 1 / repairDuration * Time.deltaTime;
                healthPanel.UpdatePrimarySlider(currentIndicatorChargePercent);
                if (currentIndicatorChargePercent >= 1) {
                    RepairCrack();
                }
            }
        }
        else {
        // Only reached when no player is interacting, so player-held repair and beingRepaired
        // charging never both add charge in the same frame.
        if (state == State.beingRepaired) {
            //State.beingRepaired occurs when it happens via events from the player, but need to make sure Deactivate() is called on the repair bot
            currentIndicatorChargePercent += 1 / repairDuration * Time.deltaTime;
            healthPanel.ToggleHealthPanel(true);
            healthPanel.UpdatePrimarySlider(currentIndicatorChargePercent);
            if (currentIndicatorChargePercent >= 1) {
                RepairCrack();
            }
        }
        }
    }

    public void ToggleIndicator(bool on) {
        isVisible = on;
        if (on) {
            // Shows one random sprite. Rotate adds to its current rotation, so each time a sprite
            // is reused its angle keeps shifting.
            int spriteIndex = Random.Range(0, sprites.Length);
            sprites[spriteIndex].transform.Rotate(new Vector3(0, 0, Random.Range(0f, 359f)));
            sprites[spriteIndex].SetActive(true);
            if (damageController.indicatorsAreRepairable) {
                ChangeInteractableState(null, State.broken);
                repairIcon.ToggleTooltip(true);
            }
        }
        else {
            // Hiding turns off every sprite, not just the one that was shown.
            foreach (GameObject sprite in sprites) {
                sprite.SetActive(false);
            }
            Deactivate();
            repairIcon.ToggleTooltip(false);
        }
    }

    public override bool PlayerCanInteract(PlayerController player) {
        // All five conditions must hold: broken state, a carried toolbox, repairability on, and
        // the crack visible.
        if (state == State.broken && player.packageBeingCarried && player.packageBeingCarried.packageType == Package.Type.toolbox && damageController.indicatorsAreRepairable && isVisible) {
            return true;
        }
        return false;
    }

    public override bool ShouldDropPackage(Character character) {
        // The toolbox stays in hand during repair; it is destroyed in RepairCrack instead.
        return false;
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex) {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        State toState = (State)toStateIndex;
        if (toState == State.inUse) {
            healthPanel.ToggleHealthPanel(true);
        }
        else if (toState == State.broken) {
            // Both broken and unusable reset the charge, so an interrupted repair starts again
            // from zero.
            currentIndicatorChargePercent = 0;
            healthPanel.ToggleHealthPanel(false, true);
        }
        else if (toState == State.unusable) {
            currentIndicatorChargePercent = 0;
            healthPanel.ToggleHealthPanel(false);
        }
    }

    public override void Deactivate() {
        // Skipped for inactive objects.
        if (!gameObject.activeInHierarchy) { return; }
        //essentially do the opposite as activated
        if (isVisible && damageController.indicatorsAreRepairable) {
            // A visible crack on a repairable ship goes back to broken so it can be repaired
            // again. Otherwise it goes to unusable.
            ChangeInteractableState(characterUsingObject, State.broken);
        }
        else {
            ChangeInteractableState(characterUsingObject, State.unusable);
        }
    }

    private void RepairCrack() {
        if (!isVisible) { return; } //dont do anything if repairing fake instance (isVisible false)
        // The amount is worked out on the repairing client and passed in the RPC, so every client
        // heals the same amount.
        float repairAmount = CalculateAmountToRepair();

        //destroy package	
        if (characterUsingObject && characterUsingObject.packageBeingCarried) {
            characterUsingObject.packageBeingCarried.DropAndDestroy();
        }

        photonView.RPC("RepairShipSynced", RpcTarget.All, repairAmount);
    }

    [PunRPC]
    private void RepairShipSynced(float repairAmount) {
        ship.health.RepairDamage(repairAmount);
        repairParticles.Play();
        AudioController.I.PlayOneShot(repairSound, transform, Ship.Type.playerShip);
        healthPanel.FlashHighlight();
        // Deactivate runs while the crack is still visible and puts it back to broken.
        // ToggleIndicator(false) then clears isVisible and calls Deactivate again, which this time
        // lands in unusable.
        Deactivate();
        ToggleIndicator(false);
    }

    private float CalculateAmountToRepair() {
        float indicatorCount = 0;
        for (int i = 0; i < damageController.damageIndicators.Length; i++) {
            if (damageController.damageIndicators[i].isVisible) {
                indicatorCount++;
            }
        }

        float totalDamageToRepair = 0;
        if (indicatorCount > 0) {
            // Splits the current red damage evenly over the visible cracks. For example, 120
            // damage with 3 cracks repairs 40; with none visible it repairs 0.
            totalDamageToRepair = ship.health.currentRedDamage / indicatorCount;
        }
        return totalDamageToRepair;
    }
}
