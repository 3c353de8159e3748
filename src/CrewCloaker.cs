/*
 * Runs the crew cloak. Using the interactable starts a cloak of cloakDuration seconds and releases
 * the user at once. While the cloak lasts, the battery drains from 1 to 0. When time runs out, the
 * cloak ends and a charge coroutine refills the battery over the upgrade's cooldown. Bots on the
 * ship dissolve and have their names flagged while cloaked. CheckIfCanEnable reports ready only
 * when the cloaker is neither cloaking nor charging, and breaking it cancels both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;

public class CrewCloaker : Interactable
{
    [SerializeField]
    private Battery battery;
    [SerializeField]
    private GameObject cloakerActiveParticles;
    [SerializeField]
    private float cloakDuration = 30f;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private bool isCloaking;
    [ReadOnly]
    [SerializeField]
    private float cloakTimer = 0;

    private IEnumerator cloakingCo;
    private IEnumerator chargeCo;

    public override void Update()
    {
        base.Update();

        if (isCloaking)
        {
            cloakTimer += Time.deltaTime;
            // For example, with a 30 s duration the battery reads 0.5 after 15 s of cloak.
            battery.UpdateBatteryCharge(1 - (cloakTimer / cloakDuration));
        }
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
        // Using the cloaker starts the cloak and then releases the user right away.
        if (toStateIndex == (byte)State.inUse)
        {
            ToggleCloaking(true);
            Deactivate();
        }
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();
        ToggleCloaking(false);

        if (chargeCo != null)
        {
            StopCoroutine(chargeCo);
        }
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();

        // A coroutine cannot start on an inactive object, so recharging after repair begins only
        // while the cloaker is active.
        if (gameObject.activeInHierarchy)
        {
            chargeCo = ChargeCoroutine();
            StartCoroutine(chargeCo);
        }
    }

    void ToggleCloaking(bool on)
    {
        // Each toggle restarts the drain timer from zero.
        cloakTimer = 0;
        isCloaking = on;
        cloakerActiveParticles.SetActive(on);

        // Only one cloak coroutine runs at a time, so turning the cloak off also cancels a pending
        // timed end.
        if (cloakingCo != null)
        {
            StopCoroutine(cloakingCo);
        }
        cloakingCo = ToggleCloakingCoroutine(on);
        StartCoroutine(cloakingCo);
    }

    IEnumerator ToggleCloakingCoroutine(bool on)
    {
        // crew visuals toggled
        foreach (Bot bot in ship.botController.bots)
        {
            if (bot.nameGenerator)
            {
                bot.nameGenerator.botIsCloaked = on;
            }

            // Every dissolve component on each bot's model follows the cloak state.
            if (bot.model.dissolveComponents.Length > 0)
            {
                for (int i = 0; i < bot.model.dissolveComponents.Length; i++)
                {
                    bot.model.dissolveComponents[i].ToggleDissolve(on);
                }
            }
        }

        if (on)
        {
            // When the cloak expires, charging starts before the cloak is turned off.
            yield return new WaitForSeconds(cloakDuration);

            if (chargeCo != null)
            {
                StopCoroutine(chargeCo);
            }
            chargeCo = ChargeCoroutine();
            StartCoroutine(chargeCo);
            ToggleCloaking(false);
        }

        cloakingCo = null;

        yield return null;
    }

    IEnumerator ChargeCoroutine()
    {
        while (battery.percentageCharged < 1)
        {
            // The battery rises by deltaTime / cooldown per frame from wherever it stands. With a
            // cooldown of 10, an empty battery fills in 10 s.
            battery.percentageCharged = Mathf.Clamp((battery.percentageCharged + (Time.deltaTime / interactableUpgrade.cooldown)), 0, 1);
            battery.UpdateBatteryCharge(battery.percentageCharged);
            yield return null;
        }
        // Clearing chargeCo is what marks the cloaker as ready in CheckIfCanEnable.
        chargeCo = null;
        yield return null;
    }

    public bool CheckIfCanEnable()
    {
        if (isCloaking == false && chargeCo == null)
        {
            return true;
        }
        return false;
    }
}
