/*
 * Manages the strip above the panels. It shows or hides invite and info controls depending on
 * whether the game is online and whether a saved run is being resumed. It fills in the ship name,
 * room ID, difficulty icon and nightmare level. It locks the back button during the countdown. It
 * animates a ready panel that tells the host to start, or tells other clients they are waiting for
 * the host.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using Photon.Pun.UtilityScripts;
using Rewired;

public class CharacterSelectTopPanel : MonoBehaviour
{
    [SerializeField] private Button backButton;
    [SerializeField] private GameObject discordButton;
    [SerializeField] private GameObject resumeInviteButton;

    [Header("Game Info Panel")]
    [SerializeField] private GameObject gameInfoPanel;
    [SerializeField] private Image difficultyIcon;
    [SerializeField] private Text nightmareLevelText;
    [SerializeField] private TMP_Text shipNameText;
    [SerializeField] private TMP_Text shipIDReadableText;
    [SerializeField] private GameObject shipIDPanel;
    [SerializeField] private CharacterSelectRoom room;

    [Header("Difficulty Sprites")]
    [SerializeField] private Sprite[] difficultySprites; // Same order as in difficultySettings. Index corresponds to Difficulty enum.

    [Header("Start/Waiting Panels")]
    [SerializeField] private GameObject startGamePanel;
    [SerializeField] private Text startGameText;
    [SerializeField] private Text waitingForHostText;
    Animator startGameAnim;

    /// <summary>
    /// The resume-invite button is turned on first and then turned off again when offline, so only
    /// an online resumed run keeps it visible.
    /// </summary>
    public void InitiateTopBar()
    {
        // Activate resume button if loading from a save
        if (SaveController.I.autosaveController.currentlyLoadingFromSave)
        {
            resumeInviteButton.SetActive(true);
        }

        // Turn off buttons that dont' apply to single player
        if (!NetworkingController.I.isConnected)
        {
            discordButton.SetActive(false);
            resumeInviteButton.SetActive(false);
            shipIDPanel.SetActive(false);
        }
    }

    /// <summary>
    /// When nightmareLevel is 0, the text is neither updated nor hidden, so it keeps whatever state
    /// it had before.
    /// </summary>
    public void UpdateTopBarText(string shipName, string roomID, int difficulty, byte nightmareLevel)
    {
        difficultyIcon.sprite = difficultySprites[difficulty];

        // Set nightmare level
        if (nightmareLevel > 0)
        {
            nightmareLevelText.text = nightmareLevel.ToString();
            nightmareLevelText.gameObject.SetActive(true);
        }

        shipNameText.text = shipName;

        shipIDReadableText.text = roomID;
    }

    public void ToggleBackButton(bool on)
    {
        backButton.interactable = on;
    }

    /// <summary>
    /// The animator is fetched on the first call and reused, and the hide branch relies on that
    /// cached reference. The button prompt comes from the last active controller of the first
    /// panel, in array order, that has a player; without one, the sprite is left as it was. The
    /// master client sees the start text, and other clients see the waiting text.
    /// </summary>
    public void ToggleReadyPanel(bool readyToStart)
    {
        // Grab animator if host gets panel active for first time
        if (!startGameAnim)
        {
            startGameAnim = startGamePanel.GetComponent<Animator>();
        }

        if (readyToStart)
        {
            // Get controller prompt from the first player assigned to a panel
            CustomButtonSprite buttonSprite = startGamePanel.GetComponentInChildren<CustomButtonSprite>();
            Controller promptController = null;
            for (int i = 0; i < room.characterSelectionPanels.Length; i++)
            {
                if (room.characterSelectionPanels[i].assignedRewiredPlayer != null)
                {
                    promptController = room.characterSelectionPanels[i].assignedRewiredPlayer.controllers.GetLastActiveController();
                    break;
                }
            }
            if (promptController != null && buttonSprite != null)
            {
                buttonSprite.ChangeSprite(promptController, CustomButtonSprite.Button.interact);
            }

            if (PhotonNetwork.IsMasterClient)
            {
                startGameText.gameObject.SetActive(true);
                waitingForHostText.gameObject.SetActive(false);
            }
            else
            {
                startGameText.gameObject.SetActive(false);
                waitingForHostText.gameObject.SetActive(true);
            }

            startGamePanel.SetActive(true);
            startGameAnim.SetBool("isVisible", true);
        }
        else
        {
            // The visible flag is cleared only while the panel's object is active in the
            // hierarchy.
            if (startGameAnim.gameObject.activeInHierarchy)
            {
                startGameAnim.SetBool("isVisible", false);
            }
        }
    }
}
