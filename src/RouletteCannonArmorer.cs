/*
 * Makes an interactable that armors one RouletteCannonCharger at a time and shows the link with a
 * beam. The master picks the target: the first unbroken charger on Start and after a repair, any
 * charger that takes damage while the armorer works, and no target once the armorer breaks.
 * SwitchTarget applies the armor boost after a delay on the master and broadcasts the charger's
 * index, so every client moves the beam and records currentTargetCharger. The damage listeners use
 * indexes 0 to 2, so the array needs at least three chargers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class RouletteCannonArmorer : Interactable {
    [Header("Rouletter Armorer")] 
    [SerializeField] private RouletteCannonCharger[] chargers;
    [SerializeField] private int armorToApply = 9;
    [SerializeField] private RouletteCannonArmorerBeam beam;
    public float targetSwitchingDelay = 2f;

    [Header("Debug")] 
    public RouletteCannonCharger currentTargetCharger;
    /// <summary>
    /// The pending boost switch. It is replaced whenever the target changes again before the delay
    /// ends.
    /// </summary>
    private IEnumerator switchTargetCo;
    
    public override void OnEnable() {
        base.OnEnable();
        chargers[0].interactableHealth.takeDamageEvent.AddListener(Charger0Damaged);
        chargers[1].interactableHealth.takeDamageEvent.AddListener(Charger1Damaged);
        chargers[2].interactableHealth.takeDamageEvent.AddListener(Charger2Damaged);
    }

    public override void Start() {
        base.Start();
        RouletteCannonCharger cT = GetTarget();
        SwitchTarget(cT);
    }

    private void Charger0Damaged() {
        if (state != State.broken && state != State.beingRepaired) SwitchTarget(chargers[0]);
    }

    private void Charger1Damaged() {
        if (state != State.broken && state != State.beingRepaired) SwitchTarget(chargers[1]);
    }

    private void Charger2Damaged() {
        if (state != State.broken && state != State.beingRepaired) SwitchTarget(chargers[2]);
    }

    private void SwitchTarget(RouletteCannonCharger targetCharger) {
        if (!PhotonNetwork.IsMasterClient) return;
        // Re-selecting the current charger does nothing. A null target always passes, so breaking
        // always clears the armor.
        if (targetCharger != null && currentTargetCharger == targetCharger) return;
        if (switchTargetCo != null) StopCoroutine(switchTargetCo);
        switchTargetCo = SwitchTargetCoroutine(targetCharger);
        StartCoroutine(switchTargetCo);
        
        int targetChargerIndex = -1;
        // IndexOf gives -1 for null, which the RPC turns into no target and a hidden beam.
        targetChargerIndex = System.Array.IndexOf(chargers, targetCharger);
        photonView.RPC("SwitchBeamTargetSynced", RpcTarget.All, targetChargerIndex);
    }

    private IEnumerator SwitchTargetCoroutine(RouletteCannonCharger targetCharger) {
        // The wait matches the beam's travel time. Clearing to no target skips the wait and strips
        // armor at once.
        if (targetCharger != null && targetSwitchingDelay > 0) yield return new WaitForSeconds(targetSwitchingDelay);
        for (int i = 0; i < chargers.Length; i++) {
            // Armor is removed from every charger before one is applied, so at most one charger is
            // boosted.
            chargers[i].interactableBoost.ToggleBoost(false, 0, Upgrade.Type.armor, 0);
        }
        if (targetCharger != null) targetCharger.interactableBoost.ToggleBoost(true, 0, Upgrade.Type.armor, armorToApply);

        switchTargetCo = null;

        yield return null;
    }

    [PunRPC]
    private void SwitchBeamTargetSynced(int targetChargerIndex) {
        RouletteCannonCharger targetCharger = null;
        if (targetChargerIndex >= 0) {
            targetCharger = chargers[targetChargerIndex];
        }
        beam.SwitchTarget(targetCharger);
        currentTargetCharger = targetCharger;
    }
    
    /// <summary>
    /// Scans in array order and returns the first charger that is not broken, or null if all are
    /// broken.
    /// </summary>
    private RouletteCannonCharger GetTarget() {
        for (int i = 0; i < chargers.Length; i++) {
            if (chargers[i].state != State.broken) {
                return chargers[i];
            }
        }
        return null;
    }

    public override void BreakInteractable() {
        base.BreakInteractable();
        SwitchTarget(null);
    }

    public override void CompleteRepair() {
        base.CompleteRepair();
        RouletteCannonCharger cT = GetTarget();
        SwitchTarget(cT);
    }

    private void OnDisable() {
        chargers[0].interactableHealth.takeDamageEvent.RemoveListener(Charger0Damaged);
        chargers[1].interactableHealth.takeDamageEvent.RemoveListener(Charger1Damaged);
        chargers[2].interactableHealth.takeDamageEvent.RemoveListener(Charger2Damaged);
    }
}
