/*
 * Decides whether a bot may use the gun this target sits on, with separate rules for bomb
 * launchers, drone launchers and other guns.
 */
using UnityEngine;

public class GunBotTarget : BotTarget
{
    private Gun gun;

    protected override void OnEnable()
    {
        base.OnEnable();

        gun = GetComponent<Gun>();
    }

    /// <summary>
    /// A target on a missing or inactive interactable is never usable. Bomb launchers need an idle
    /// launcher that can fire, and drone launchers need an idle one with a full battery. Both also
    /// need a gun module with something to aim at and a bot allowed to use guns.
    /// </summary>
    public override bool CanBeUsed(Bot bot)
    {
        if (interactable == null || interactable.gameObject.activeInHierarchy == false) return false;

        if (gun as BombLauncher)
        {
            BombLauncher launcher = gun as BombLauncher;
            if (launcher.state == Interactable.State.idle && bot.gunModule && bot.gunModule.HasSomethingToAimAt() && bot.canUseGuns && launcher.CheckIfCanFireOrCharge())
            {
                return true;
            }
            return false;
        }
        else if (gun as DroneLauncher)
        {
            DroneLauncher launcher = gun as DroneLauncher;
            if (launcher.state == Interactable.State.idle && bot.gunModule && bot.gunModule.HasSomethingToAimAt() && bot.canUseGuns && launcher.interactableBattery.currentChargePercent >= 1f)
            {
                return true;
            }
            return false;
        }
        // Aimed projectile weapons
        else
        {
            // Other guns accept an idle gun that can fire with something to aim at. A gun in idle
            // or inUse is also accepted when it takes manual reload, needs ammo and the bot
            // already carries ammo.
            if (!bot.canUseGuns) return false;

            if (gun.state != Interactable.State.idle && gun.state != Interactable.State.inUse) return false;

            if (gun.state == Interactable.State.idle && gun.CheckIfCanFireOrCharge() && bot.gunModule.HasSomethingToAimAt())
            {
                return true;
            }
            else if (gun.manualReload && bot.gunModule.RequiresAmmo(gun) && bot.packageModule.IsCarrying(Package.Type.ammo))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
