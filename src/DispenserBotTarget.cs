using UnityEngine;

/// <summary>
/// Tells bots whether a dispenser is worth heading to or using now.
/// </summary>
public class DispenserBotTarget : BotTarget
{
    [Tooltip("If dispenser's package is recharging, how long before respawn should bot treat dispenser as available for use")]
    [SerializeField] private float nearlyActiveRechargeDuration = 3;

    private Dispenser dispenser;

    protected override void OnEnable()
    {
        base.OnEnable();

        dispenser = GetComponent<Dispenser>();
    }

    public override bool CanBeUsed(Bot bot)
    {
        if (!base.CanBeUsed(bot))
        {
            return false;
        }

        // No responding if dispenser is full
        if (!dispenser.unlimitedActivePackages && dispenser.activePackageCount >= dispenser.maxActivePackageCount)
        {
            return false;
        }

        // Seconds until the charge is full; with a 10 s cooldown and 0.7 charge that is 3 s.
        float timeLeftBeforePackageActive = (1 - dispenser.currentChargePercent) * dispenser.interactableUpgrade.cooldown;

        // If already at destination
        if (bot.IsAtDestination(this))
        {
            // No responding if dispenser is busy with countdown
            if (dispenser.respawnDelayCoroutine != null || dispenser.respawnDelayBotWaitCoroutine != null)
            {
                return false;
            }
        }
        // If still travelling destination
        else
        {
            // No responding if dispenser is recharging just after being filled... if not (almost) active
            if (dispenser.respawnDelayCoroutine != null && timeLeftBeforePackageActive > nearlyActiveRechargeDuration)
            {
                return false;
            }
        }


        // If packages are disabled
        if (dispenser.dispenserContentsIndicator && !dispenser.dispenserContentsIndicator.activeInHierarchy && timeLeftBeforePackageActive > nearlyActiveRechargeDuration)
        {
            return false;
        }
        
        // Special conditions for spacesuit dispensers, when the bot requires oxygen
        if (dispenser.packageType == Package.Type.spacesuit && bot.requiresOxygen)
        {
            // If I am not wearing a spacesuit, but need one
            if (!bot.isWearingSpacesuit && bot.ship.health.healthSlider.oxygenMeter && bot.ship.health.healthSlider.oxygenMeter.oxygenLevel < 70f)
            {
                return true;
            }
            // If I you wearing a spacesuit, but oxygen is safe
            else if (bot.isWearingSpacesuit && bot.ship.health.healthSlider.oxygenMeter && bot.ship.health.healthSlider.oxygenMeter.numberOfHullBreaches <= 0)
            {
                return true;
            }
            return false;
        }
        else if (dispenser.packageType == Package.Type.characterBuff)
        {
            if (bot.buff != null)
            {
                // The buff decision ends here; a bot without a buff component falls through to the
                // package check below.
                return bot.buff.canUseBuffs;
            }
        }

        // Check if I can use this
        if (bot.packageModule.FindInteractableToUsePackageOn(dispenser.packageType) != null)
        {
            return true;
        }

        // Bots should place toolboxes to fix damage in the ship
        if (dispenser.packageType == Package.Type.toolbox)
        {
            // They should be aggressive when in survival
            if (GameController.I.missionC.currentMission && GameController.I.missionC.currentMission.type == Mission.Type.survival)
            {
                // They should place toolboxes in random places on the ship, like the other damage
                if (ship && ship.shipType == Ship.Type.playerShip)
                {
                    return true;
                }
            }
        }

        // Cannot use item
        return false;
    }
}
