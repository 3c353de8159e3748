using UnityEngine;
using Photon.Pun;

/// <summary>
/// Interactable weapon whose charge goes from 0 to 1 and resets when it fires.
/// </summary>
public class MegaWeapon : Interactable {
    [Tooltip("Can the weapon continue firing after first activation")]
    public bool unlimitedAmmo = false;

    [Header("Activation")] 
    [Tooltip("When the megaweapon is fully charged, should it begin its firing coroutine automatically")]
    [SerializeField] private bool autoFireWhenCharged = false;
    
    [Header("Charging")] 
    [SerializeField] private Battery battery;
    [Tooltip("Should the megaweapon charge over time without intervention")]
    public bool autoCharge = false;
    public float chargeDuration = 30;

    [Header("Respawning")] 
    [Tooltip("When the megaweapon has been used, should it immediately respawn?")]
    public bool autoRespawn = false;
    
    [Header("Debug")]
    [ReadOnly] public float currentMegaWeaponChargePercent = 0f;

    //--

    public override void OnEnable () {
        base.OnEnable();
        
        currentMegaWeaponChargePercent = 0f;
        battery.UpdateBatteryCharge(currentMegaWeaponChargePercent);
    }

    public override void Update () {
        base.Update();
        
        // Charge can pass 1 by one frame's step; the next branch only fires on a later frame, once
        // charging has stopped.
        if (autoCharge && currentMegaWeaponChargePercent < 1f) { //Charge up the megaweapon over time
            currentMegaWeaponChargePercent += Time.deltaTime/chargeDuration;
            battery.UpdateBatteryCharge(currentMegaWeaponChargePercent);
        } else if (currentMegaWeaponChargePercent >= 1 && autoFireWhenCharged) { //If the charge battery is full, and this megaweapon is set up to automatically fire when full, do that now (some megaweapons have other triggers for firing)
            Fire();
        }
    }

    private void Fire () {
        if (photonView.IsMine) {
            photonView.RPC("FireSynced", RpcTarget.All); //Enable the laser turret to be broadcast across clients
        }
    }
    
    /// <summary>
    /// Runs on all clients; the charge reset stops the next Update from firing again.
    /// </summary>
    [PunRPC] public virtual void FireSynced () {
        currentMegaWeaponChargePercent = 0f;
        battery.UpdateBatteryCharge(currentMegaWeaponChargePercent);
    }
    
    public void ResetChargePercent () {
        currentMegaWeaponChargePercent = 0f;
    }
}
