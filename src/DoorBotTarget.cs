/*
 * A bot target for doors that refuses use by any bot.
 */
using UnityEngine;

public class DoorBotTarget : BotTarget
{
    public override bool CanBeUsed(Bot bot)
    {
        return false;
    }
}
