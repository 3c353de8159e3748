/*
 * Runs the end-of-run screen. On enable it picks the header and difficulty icon, then either opens
 * the progress section or, in demo mode, goes straight to the play-again and main-menu buttons.
 * Each later section is a separate object that calls EnableNext with its own handler, so the
 * single Next button always advances whichever section is current. Online, play-again is a vote:
 * each press is broadcast as a Photon event, votes are collected by actor number, and the game
 * restarts only when every player in a room of two or more has voted. Offline, play-again restarts
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using Rewired;
using ExitGames.Client.Photon;

public class GameOverPanel : MonoBehaviourPunCallbacks {
    [Header("Header")]
    [SerializeField] private GameObject shipDiedHeader;
    [SerializeField] private GameObject gameCompletedHeader;
    [SerializeField] private GameObject demoPrologueCompletedHeader;

    [Header("Sections")]
    public LocalizedText sectionHeader;
    public GameOverProgress progressPanel;
    public GameOverRunStats statsPanel;
    public GameOverAchievements achievementsPanel;
    public GameOverSummary summaryPanel;
    public GameObject sectionBackgroundPanel;
    [Tooltip("How long after each section is opened before the player can press Next button")] public float sectionSkipDelay = 0.2f;

    [Header("Difficulty")]
    public GameObject[] difficultyIcons;
    [SerializeField] private Text nightmareLevelText;
    
    [Header("Navigation")]
    [Tooltip("Reference to the event system that is running the menu")] [SerializeField] private EventSystem eventSystem;
    [Tooltip("Empty panel that is selected once next button has disappeared to enable players to pick between play again and menu buttons")] [SerializeField] private Selectable emptySelectable;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button playAgainButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private Text playAgainPlayerCountText;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private GameObject lastSelectedButton;
    /// <summary>
    /// Actor numbers of players who voted to play again; an actor is added at most once and removed
    /// when it leaves the room.
    /// </summary>
    [ReadOnly] [SerializeField] private List<int> playersWhoVotedToPlayAgain = new List<int>();

    public override void OnEnable() {
        base.OnEnable();
        
        // Subscribed here and removed in OnDisable, so votes from other players are only counted
        // while this panel is active.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
        
        UpdateHeader();
        UpdateDifficulty();
        
        if (DemoController.I.demoModeEnabled) { // Hides everything after progress if demo
            DisableNext();
        }
        else if (progressPanel) {
            progressPanel.gameObject.SetActive(true);
        }
    }

    private void Update() {
        // While nothing is selected, any non-zero UI axis from any Rewired player puts focus back
        // on the last selected object; otherwise the current selection is remembered each frame.
        if (eventSystem.currentSelectedGameObject == null) {
            for (int i = 0; i < ReInput.players.allPlayerCount; i++) {
                if (ReInput.players.AllPlayers[i].GetAxis("UIHorizontal") != 0 || ReInput.players.AllPlayers[i].GetAxis("UIVertical") != 0) {
                    eventSystem.SetSelectedGameObject(lastSelectedButton);
                }
            }
        }
        else lastSelectedButton = eventSystem.currentSelectedGameObject;
    }

    public void EnableNext(UnityEngine.Events.UnityAction action) {
        // Listeners are cleared first so a press only runs the current section's handler, not
        // those of sections shown earlier.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(action);
        StartCoroutine(EnableNextButton());
    }

    private IEnumerator EnableNextButton() {
        // Hides the button for sectionSkipDelay seconds so a press meant for the previous section
        // cannot skip the new one straight away.
        nextButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(sectionSkipDelay);
        nextButton.gameObject.SetActive(true);
        eventSystem.SetSelectedGameObject(null);
        nextButton.Select();
        yield return null;
    }

    // Used by demo when game ends
    public void DisableNext() {
        // Ends the section flow: Next is hidden, the two end buttons are shown, and focus goes to
        // emptySelectable so neither button is preselected and the player navigates onto one.
        nextButton.gameObject.SetActive(false);
        playAgainButton.gameObject.SetActive(true);
        mainMenuButton.gameObject.SetActive(true);
        eventSystem.SetSelectedGameObject(emptySelectable.gameObject);
    }

    private void UpdateHeader() {
        shipDiedHeader.SetActive(false);
        gameCompletedHeader.SetActive(false);

        // Display game completed message if the game is complete, otherwise show you died stuff
        if (GameController.I.gameComplete) {
            // The prologue header is used only in demo prologue mode and only when it is assigned;
            // otherwise a completed game falls back to the normal completion header.
            if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.prologue && demoPrologueCompletedHeader != null) {
                demoPrologueCompletedHeader.SetActive(true);
            }
            else {
                gameCompletedHeader.SetActive(true);
            }
        }
        else {
            shipDiedHeader.SetActive(true);
        }
    }
    
    private void UpdateDifficulty() {
        // Icons are indexed by difficulty (0 easy, 1 normal, 2 hard), so the array needs at least
        // three entries; an unknown difficulty leaves all icons hidden and logs an error.
        for (int i = 0; i < difficultyIcons.Length; i++) {
            difficultyIcons[i].SetActive(false);
        }

        // Show the difficult icon that matches the current difficulty
        if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.easy) {
            difficultyIcons[0].SetActive(true);
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.normal) {
            difficultyIcons[1].SetActive(true);
        }
        else if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard) {
            difficultyIcons[2].SetActive(true);
        }
        else {
            Debug.LogError("Difficulty not recognized: " + GameController.I.difficultyC.currentDifficulty);
        }

        //Updates Nightmare Text for run
        int currentNightmareLevel = GameController.I.difficultyC.currentNightmareLevel;
        // The nightmare label is only shown for a level above zero; at zero it keeps whatever
        // state it already had.
        if (currentNightmareLevel > 0) {
            nightmareLevelText.text = GameController.I.difficultyC.currentNightmareLevel.ToString();
            nightmareLevelText.gameObject.SetActive(true);
        }
    }
    
    // Play again/menu buttons
    public void PlayAgain() {
        // Offline there is no vote: the press restarts immediately, as a challenge run in demo
        // mode or from character select otherwise.
        if (!NetworkingController.I.isConnected) {
            if (DemoController.I.demoModeEnabled) {
                StartChallengeMode();
            }
            else {
                GameController.I.RestartGameFromCharSelect();
            }
        }
        else {
            // The local actor number is the vote payload, read back as data[0] in
            // NetworkingClient_EventReceived.
            object[] content = new object[] {PhotonNetwork.LocalPlayer.ActorNumber};
            RaiseEventOptions raiseEventOptions = RaiseEventOptions.Default;
            PhotonNetwork.RaiseEvent(NetworkingController.I.playAgainVote, content, raiseEventOptions, SendOptions.SendReliable);
            // The local vote is also counted directly, so the local count updates on the same
            // press.
            UpdatePlayAgainVoteCountFromEvent(PhotonNetwork.LocalPlayer.ActorNumber, -1);
        }
    }

    /// <summary>
    /// Either adds a vote (playAgainActorNumber) or removes a leaving player's vote
    /// (leftRoomActorNumber); callers pass -1 for the unused side. A repeat vote or a leaver who
    /// never voted changes nothing, but the label still refreshes and pulses.
    /// </summary>
    private void UpdatePlayAgainVoteCountFromEvent(int playAgainActorNumber, int leftRoomActorNumber) {
        if (playAgainActorNumber >= 0 && playersWhoVotedToPlayAgain.Contains(playAgainActorNumber) == false) {
            playersWhoVotedToPlayAgain.Add(playAgainActorNumber);
        }
        else if (leftRoomActorNumber >= 0 && playersWhoVotedToPlayAgain.Contains(leftRoomActorNumber)) {
            playersWhoVotedToPlayAgain.Remove(leftRoomActorNumber);
        }

        int newCount = playersWhoVotedToPlayAgain.Count;
        int roomPlayerCount = PhotonNetwork.CurrentRoom.PlayerCount;
        // Example: three players in the room and two votes shows "2 / 3"; a third vote makes
        // newCount 3, which meets the room count and triggers the restart below.
        playAgainPlayerCountText.text = newCount + " / " + roomPlayerCount;

        playAgainPlayerCountText.gameObject.SetActive(true);
        playAgainPlayerCountText.GetComponent<Animator>().SetTrigger("pulse");

        // A lone player can never reach the two votes needed below, so the button is disabled
        // instead.
        if (roomPlayerCount <= 1) { // No room, disable play again button
            playAgainButton.interactable = false;
        }
        else if (newCount > 1 && newCount >= roomPlayerCount) { // All players (at more than one player) voted to play again, restart the game
            if (DemoController.I.demoModeEnabled) {
                StartChallengeMode();
            }
            else {
                GameController.I.RestartGameFromCharSelect();
            }
        }
    }
    
    /// <summary>
    /// Switches the demo into challenge mode and writes the new run's difficulty, demo flag,
    /// nightmare level and mode as room custom properties before restarting from character select.
    /// </summary>
    private void StartChallengeMode() {

        // Start random challenge
        DemoController.I.gameMode = DemoController.Mode.challenge;
        // Hardcode all values if new game
        byte dif = (byte)DemoController.I.demoChallengeDifficulty;
        bool demo = true;
        byte demoMode = 1; // Challenge Mode
        byte nightmare = (byte)AchievementController.I.playerLevel.demoNightmareLevel;

        ExitGames.Client.Photon.Hashtable roomPropertiesToSet = new ExitGames.Client.Photon.Hashtable {
            {"dif", dif},
            {"dem", demo},
            {"nig", nightmare},
            {"demoMode", demoMode}
        };

        // Set custom properties
        PhotonNetwork.CurrentRoom.SetCustomProperties(roomPropertiesToSet);
        GameController.I.RestartGameFromCharSelect();
    }

    public void MainMenu() {
        GameController.I.RestartGameFromMainMenu();
    }
    
    private void NetworkingClient_EventReceived(EventData obj) {
        // Only play-again vote events are handled; the sender's actor number is the first element
        // of the object array sent by PlayAgain.
        if (obj.Code == NetworkingController.I.playAgainVote) {
            object[] data = (object[])obj.CustomData;
            int actorNumber = (int)data[0];
            UpdatePlayAgainVoteCountFromEvent(actorNumber, -1);
        }
    }

    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) {
        // This is called if a player left once the game is over and in the game over panel
        UpdatePlayAgainVoteCountFromEvent(-1, otherPlayer.ActorNumber);
        Debug.Log(otherPlayer.NickName + " OnPlayerLeftRoom");
    }
    
    public override void OnDisable() {
        base.OnDisable();
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
