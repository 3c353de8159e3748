/*
 * Reward asset tied to a Scenario, reading both its sprite and its description key from that
 * Scenario's fields.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Rewards/Scenario Reward")]

public class ScenarioReward : Reward
{
    public Scenario scenario;

    public override Sprite GetSprite()
    {
        return scenario.sprite;
    }

    public override string GetDescriptionKey()
    {
        return scenario.nameKey;
    }
}
