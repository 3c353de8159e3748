/*
 * Lets a bot use the chair only when the base rules pass and this target is the bot's
 * favoriteTarget.
 */
using UnityEngine;

public class CaptainsChairBotTarget : BotTarget
{
    public override bool CanBeUsed(Bot bot)
    {
        if (base.CanBeUsed(bot))
        {
            if (bot.favoriteTarget != null && bot.favoriteTarget == this)
            {
                return true;
            }
        }

        return false;
    }
}
