/*
 * Shows the connection status while the client connects to Photon or joins a room. When a create,
 * join or disconnect callback arrives, it switches to a failure message, with a reason line when
 * one is given. OnEnable resets the view and subscribes DisableBackButton to the scene
 * controller's transition event, and OnDisable removes it, so the back button locks once a
 * transition starts. Back disconnects, flags the cancel on the shared NetworkingController and
 * returns to the main menu buttons.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;

public class ConnectingPanel : MonoBehaviourPunCallbacks
{

    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private Button backButton;

    [SerializeField] private GameObject connectingText;
    [SerializeField] private GameObject connectionFailedText;
    [SerializeField] private Text connectionFailedReasonText;

    public override void OnEnable()
    {
        base.OnEnable();

        backButton.interactable = true;
        connectingText.SetActive(true);
        connectionFailedText.SetActive(false);
        connectionFailedReasonText.gameObject.SetActive(false);

        // Cleared on each show so a cancel from an earlier attempt does not carry into this one;
        // Back sets it again.
        NetworkingController.I.attemptingToCancelConnection = false;

        NetworkingController.I.sceneController.startTransitionEvent.AddListener(DisableBackButton);
    }

    public void Back()
    {
        PhotonNetwork.Disconnect();

        // Set right after the disconnect request so code reading the flag can tell a player cancel
        // from a failure.
        NetworkingController.I.attemptingToCancelConnection = true;
        gameObject.SetActive(false);
        mainMenu.ToggleMainMenuButtons(true);
    }

    private void DisableBackButton()
    {
        backButton.interactable = false;
    }

    public void ShowDisconnected()
    {
        // Passing None shows the failure text with no reason line, because OnDisconnected only
        // fills the reason for other causes.
        OnDisconnected(DisconnectCause.None);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        base.OnCreateRoomFailed(returnCode, message);
        connectingText.SetActive(false);
        connectionFailedText.SetActive(true);
        // A null or empty message leaves the reason text hidden, as OnEnable left it.
        if (message != null && message != "")
        {
            connectionFailedReasonText.text = message + "";
            connectionFailedReasonText.gameObject.SetActive(true);
        }
    }
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        base.OnJoinRoomFailed(returnCode, message);
        connectingText.SetActive(false);
        connectionFailedText.SetActive(true);
        if (message != null && message != "")
        {
            connectionFailedReasonText.text = message + "";
            connectionFailedReasonText.gameObject.SetActive(true);
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        connectingText.SetActive(false);
        connectionFailedText.SetActive(true);
        if (cause != DisconnectCause.None)
        {
            // Concatenation turns the enum value into its name for display.
            connectionFailedReasonText.text = cause + "";
            connectionFailedReasonText.gameObject.SetActive(true);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Unity's object bool check is false for a null or destroyed controller, so the removal is
        // skipped in that case.
        if (NetworkingController.I.sceneController)
        {
            NetworkingController.I.sceneController.startTransitionEvent.RemoveListener(DisableBackButton);
        }
    }

}
