/*
 * Holds a bot still during the intro and shop missions. Start sets shouldStayStill when the
 * current mission is one of those, and each Tick then deactivates whatever interactable the bot is
 * using.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(Bot))]
public class BotFriendlyModule : MonoBehaviour
{
    [Header("Debug")] // -------------------------------------------
    [Tooltip("Bool used to override bot's functionality to keep them still (e.g. during Intro or Shop)")] [ReadOnly] public bool shouldStayStill;

    private Bot bot;
    private void OnEnable()
    {
        bot = GetComponent<Bot>();
    }
    void Start()
    {
        // Both checks guard against a missing game controller or mission; in either case the flag
        // stays false and the bot acts normally.
        if (GameController.I != null && GameController.I.missionC.currentMission != null)
        {
            if (GameController.I.missionC.currentMission == GameController.I.missionC.intro || GameController.I.missionC.currentMission == GameController.I.missionC.shop)
			{
                shouldStayStill = true;
            }
        }
    }

    public void Tick()
    {
        if (shouldStayStill && bot.interactableBeingUsed)
		{
            bot.interactableBeingUsed.Deactivate();
		}
    }
}
