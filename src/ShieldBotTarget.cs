/*
 * Decides whether a bot should use the shield. The shield must be idle or already used by this
 * bot, a combat, challenging combat, survival or boss mission must be running, and the bot's
 * shield module must allow it. With intelligent shielding, the bot keeps an active shield up while
 * its charge is above 10 percent. Otherwise the bot only turns on an inactive shield that is fully
 * charged.
 */
using Photon.Pun;
using UnityEngine;

public class ShieldBotTarget : BotTarget
{
    ShieldController shield;

    protected override void OnEnable()
    {
        base.OnEnable();
        shield = GetComponent<ShieldController>();
    }

    public override bool CanBeUsed (Bot bot)
    {
        if( base.CanBeUsed(bot) )
        {
            if(bot.shieldModule.canUseShield && CheckIfShouldEnable(bot))
            {
                return true;
            }
        }
        
        return false;
    }

    public bool CheckIfShouldEnable(Bot bot)
    {
        // Allowing the bot that already uses the shield lets the same check decide whether that
        // bot should keep using it.
        if (shield.state == Interactable.State.idle || shield.characterUsingObject == bot)
        {
            if (GameController.I.missionC.currentMission == null) return false;

            if(GameController.I.missionC.currentMission.type == Mission.Type.combat || GameController.I.missionC.currentMission.type == Mission.Type.combat_challenging || GameController.I.missionC.currentMission.type == Mission.Type.survival || GameController.I.missionC.currentMission.type == Mission.Type.boss)
            {
                if(bot.shieldModule.intelligentShielding)
                {
                    // For example, an active bubble at 0.5 charge gives true, but at 0.05 it gives
                    // false.
                    if ((!shield.shieldBubble.gameObject.activeInHierarchy && shield.currentChargePercent >= 1) || (shield.shieldBubble.gameObject.activeInHierarchy && shield.currentChargePercent > .1f))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!shield.shieldBubble.gameObject.activeInHierarchy && shield.currentChargePercent >= 1)
                    {
                        return true;
                    }
                }
            }
            
        }

        return false;
    }
}
