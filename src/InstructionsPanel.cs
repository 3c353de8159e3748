/*
 * Keeps a panel on screen for at least minimumDuration seconds, then swaps the loading text for
 * the continue text and waits for any Rewired player to press "interact". When that happens the
 * panel hides itself and starts the loading screen's transition. Update drives both stages from
 * one accumulated timer. AllowPlayerToContinue is public and can unlock continuing early, but
 * input is still read only once the timer has passed minimumDuration.
 */
using UnityEngine;
using Rewired;

public class InstructionsPanel : MonoBehaviour
{
    [Tooltip("Minimum time the screen appears for before players can continue")]
    [SerializeField]
    private float minimumDuration = 5f;

    [SerializeField]
    private LoadingScreen loadingScreen;

    [SerializeField]
    private GameObject loadingText;

    [SerializeField]
    private GameObject continueText;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private bool playerCanContinue = false;

    [ReadOnly]
    [SerializeField]
    private bool playerHasConfirmed = false;

    /// <summary>
    /// Seconds accumulated by Update. It is never reset here, so a re-enabled panel keeps its old
    /// total.
    /// </summary>
    private float timeActive;

    private void Update()
    {
        //Start the minimum panel duration
        timeActive += Time.deltaTime;
        
        //Force the duration to be no less than our minimumDuration
        if(timeActive >= minimumDuration && !playerCanContinue) 
        {
            // The !playerCanContinue check makes this swap run once, on the first frame past
            // minimumDuration.
            AllowPlayerToContinue();
        }

        //Check for player continue input if appropriate
        if(playerCanContinue && !playerHasConfirmed && timeActive >= minimumDuration)
        {
            foreach(Player player in ReInput.players.AllPlayers) 
            {
                if(player.GetButtonDown("interact")) 
                {
                    CloseInstructions();
                }
            }
        }
    }

    public void AllowPlayerToContinue()
    {
        loadingText.SetActive(false);
        continueText.SetActive(true);

        playerCanContinue = true;
    }

    private void CloseInstructions()
    {
        // Setting this before disabling keeps the input check from firing again if the panel is
        // later re-enabled.
        playerHasConfirmed = true;

        this.gameObject.SetActive(false);
        loadingScreen.StartTransition();
    }
}
