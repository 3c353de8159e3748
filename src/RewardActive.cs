/*
 * Pairs a reward with an isActive flag; the field initializer makes the flag true until the
 * constructor or serialized data sets it.
 */
using UnityEngine;

[System.Serializable]
public class RewardActive
{
    public Reward reward;
    public bool isActive = true;

    public RewardActive(Reward newReward, bool newIsActive)
    {
        reward = newReward;
        isActive = newIsActive;
    }
}
