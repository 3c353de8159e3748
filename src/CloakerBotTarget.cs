/*
 * Lets a bot choose the cloaker only when the base target rules pass and the CrewCloaker on the
 * same object is neither cloaking nor recharging.
 */
using UnityEngine;

public class CloakerBotTarget : BotTarget
{
    CrewCloaker cloaker;

    protected override void OnEnable()
    {
        base.OnEnable();
        cloaker = GetComponent<CrewCloaker>();
    }

    public override bool CanBeUsed(Bot bot)
    {
        if (base.CanBeUsed(bot))
        {
            if (cloaker != null && cloaker.CheckIfCanEnable())
            {
                return true;
            }
        }

        return false;
    }
}
