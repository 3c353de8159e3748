using UnityEngine;

public class IncineratorBotTarget : BotTarget
{
    public override bool CanBeUsed(Bot bot)
    {
        // Only add this to bot target list if bot is actually carrying a bomb:
        if (base.CanBeUsed(bot) && bot && bot.packageModule.IsCarrying(Package.Type.bomb))
            return true;

        return false;
    }
}
