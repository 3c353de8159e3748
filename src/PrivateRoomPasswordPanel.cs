/*
 * Lets the player join a room by typing its ID as a password. SubmitPassword matches the text
 * against RoomListPanel's listings and then against the lobby's open room names. A match joins
 * that room and switches to the connecting panel; a miss shows the incorrect panel with a retry
 * button. The back button's right-hand navigation points at whichever button is usable: join when
 * text is present, retry after a miss, and none otherwise.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class PrivateRoomPasswordPanel : MonoBehaviour
{
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private LobbyPanel lobbyPanel;

    [SerializeField] private RoomListPanel roomListPanel;

    // Sub-panels
    [SerializeField] private InputField inputField;
    [SerializeField] private Button joinButton;
    [SerializeField] private Button backButton;
    [SerializeField] private Button retryButton;

    [SerializeField] private GameObject passwordAttemptPanel;
    [SerializeField] private GameObject passwordIncorrectPanel;

    public void InputFieldChanged()
    {
        Navigation nav = backButton.navigation;
        // An empty field disables join and removes it from navigation, so moving right from back
        // cannot land on a disabled button.
        if (inputField.text == "")
        {
            joinButton.interactable = false;

            nav.selectOnRight = null;
            backButton.navigation = nav;
        }
        else
        {
            joinButton.interactable = true;

            nav.selectOnRight = joinButton;
            backButton.navigation = nav;
        }
    }

    public void SubmitPassword()
    {
        string newPassword = inputField.text;
        if (newPassword == "")
        {
            return;
        }

        bool passwordSuccessful = false;

        // check all rooms (even full/closed/hidden)
        foreach (RoomListing room in roomListPanel.rooms)
        {
            if (room == null) { continue; }
            // The first listing whose roomID matches ends the search.
            if (room.roomID != newPassword) { continue; }
            passwordSuccessful = true;
            break;
        }

        // check all potential rooms for wildcards
        if (!passwordSuccessful)
        {
            if (newPassword != "")
            {
                if (lobbyPanel.openRoomNames.Contains(newPassword))
                {
                    passwordSuccessful = true;
                }
            }
        }

        if (passwordSuccessful)
        {
            // There's a room with that name, even if it's full
            if (PhotonNetwork.NetworkClientState != ClientState.ConnectingToGameServer)
            {
                PhotonNetwork.JoinRoom(newPassword);
                UISound sounds = joinButton.GetComponent<UISound>();
                AudioController.I.PlayOneShot(sounds.clickedSound, transform);

                // The connecting panel then reports the outcome through its join-failed and
                // disconnect callbacks.
                mainMenu.connectingPanel.gameObject.SetActive(true);
                gameObject.SetActive(false);
                lobbyPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            // Incorrect password
            passwordAttemptPanel.SetActive(false);
            passwordIncorrectPanel.SetActive(true);

            Navigation nav = backButton.navigation;
            nav.selectOnRight = retryButton;
            backButton.navigation = nav;
        }
    }

    public void ToggleViewPasswordField()
    {
        if (inputField.contentType == InputField.ContentType.Password)
        {
            // Switches between masked entry and plain digit entry. ForceLabelUpdate redraws the
            // current text in the new mode.
            inputField.contentType = InputField.ContentType.IntegerNumber;
        }
        else
        {
            inputField.contentType = InputField.ContentType.Password;
        }
        inputField.ForceLabelUpdate();
    }

    public void RetryPasswordInput()
    {
        // Emptying the field and clearing back's right-hand navigation restores the empty-field
        // state that InputFieldChanged sets up.
        inputField.text = "";
        passwordAttemptPanel.SetActive(true);
        passwordIncorrectPanel.SetActive(false);

        Navigation nav = backButton.navigation;
        nav.selectOnRight = null;
        backButton.navigation = nav;
    }

    public void BackToLobby()
    {
        gameObject.SetActive(false);
    }
}
