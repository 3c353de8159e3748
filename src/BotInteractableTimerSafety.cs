/*
 * Acts on the master client as a watchdog: while a bot uses an interactable its time there
 * accumulates, and once it reaches timeOutDuration the bot is forced off and its target cleared. A
 * two-second pause through Invoke blocks further kicks, and bots with intelligent shielding may
 * stay on a shield controller indefinitely.
 */
using UnityEngine;
using Photon.Pun;

public class BotInteractableTimerSafety : MonoBehaviour
{
    [SerializeField]
    private float timeOutDuration = 20;

    [Header("Debug")]
    [Tooltip("The number of seconds since this bot started using an interactable")]
    [ReadOnly]
    public float timeOnInteractable;

    private bool hasBeenKicked;

    private Bot _bot;
    private Bot bot
    {
        get
        {
            if (_bot == null)
            {
                _bot = GetComponent<Bot>();
            }

            return _bot;
        }
    }

    void Update()
    {
        if (!hasBeenKicked)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                if (bot.characterState == Character.State.usingInteractable)
                {
                    //If using intelligent shields, let bot sit on shields for as long as it wants
                    if (bot.shieldModule && bot.shieldModule.intelligentShielding)
                    {
                        if (bot.interactableBeingUsed && bot.interactableBeingUsed is ShieldController)
                            return;
                    }

                    timeOnInteractable += Time.deltaTime;

                    if (timeOnInteractable >= timeOutDuration)
                    {
                        KickBotOffInteractable();
                    }
                }
            }
        }
    }

    void KickBotOffInteractable()
    {
        Interactable interactable = bot.interactableBeingUsed;

        Debug.LogError("Bot interactable timeout triggered on: " + interactable);

        // With no interactable only the error is logged and hasBeenKicked stays false, so the
        // check repeats next frame.
        if (interactable)
        {
            interactable.Deactivate();
            bot.SetCurrentTarget(null, true);

            //Give bot a few seconds before repeating
            hasBeenKicked = true;
            // Invoke looks the method up by name, so ResetKick must keep that name.
            Invoke("ResetKick", 2);
        }
    }

    void ResetKick()
    {
        hasBeenKicked = false;
    }
}
