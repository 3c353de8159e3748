/*
 * Runs the online lobby: quick join, create game, back to the main menu, and a record of room
 * names from Photon's room list callback. PrivateRoomPasswordPanel checks passwords against that
 * record. While the lobby is enabled it listens to the scene controller's transition event and
 * locks the child buttons once a transition starts. A disconnect hands the cause to the connecting
 * panel for display and closes the lobby.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPanel : MonoBehaviourPunCallbacks
{
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private Button quickJoinButton;

    [Header("Debug - Current Rooms")]
    [ReadOnly] public List<string> allRoomNames = new List<string>();
    [ReadOnly] public List<string> openRoomNames = new List<string>();

    // Other Panels
    [SerializeField] private RoomListPanel roomListPanel;
    public CreateGamePanel createOnlineGamePanel;

    [Header("Demo")]
    [SerializeField] private CreateGamePanel demoCreateGamePanel;

    public override void OnEnable()
    {
        base.OnEnable();

        if (roomListPanel)
        {
            roomListPanel.DisablePasswordPanel();
        }

        NetworkingController.I.sceneController.startTransitionEvent.AddListener(DisableAllButtons);
    }

    public void QuickJoin()
    {
        // Locked so that a second press cannot send another join request; nothing in this class
        // turns it back on.
        quickJoinButton.interactable = false;

        if (roomListPanel)
        {
            roomListPanel.JoinRandomRoom();
        }
    }

    public void Create()
    {
        if (DemoController.I.demoModeEnabled)
        {
            // Demo mode opens its own create panel instead of the online one.
            demoCreateGamePanel.TogglePanel(true, 4);
        }
        else
        {
            createOnlineGamePanel.TogglePanel(true, 4);
        }
    }

    // Callback from Photon
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);
        // Each update rebuilds both lists from scratch. openRoomNames keeps only rooms that are
        // both open and visible.
        allRoomNames.Clear();
        openRoomNames.Clear();
        if (roomList.Count > 0)
        {
            for (int i = 0; i < roomList.Count; i++)
            {
                allRoomNames.Add(roomList[i].Name);
                if (roomList[i].IsOpen && roomList[i].IsVisible)
                {
                    openRoomNames.Add(roomList[i].Name);
                }
            }
        }
    }

    public void Back()
    {
        if (createOnlineGamePanel)
        {
            createOnlineGamePanel.TogglePanel(false, 1);
        }

        // The create panel is closed first so it is not left open behind the main menu.
        PhotonNetwork.Disconnect();
        mainMenu.ToggleMainMenuButtons(true);
        gameObject.SetActive(false);
    }

    public void Discord()
    {
        Application.OpenURL("https://discord.gg/example");
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);
        // The connecting panel is enabled before its OnDisconnected call, so its OnEnable reset
        // runs first and the failure text then replaces the connecting text.
        if (mainMenu && mainMenu.connectingPanel)
        {
            mainMenu.connectingPanel.gameObject.SetActive(true);
            mainMenu.connectingPanel.OnDisconnected(cause);
        }
        gameObject.SetActive(false);
    }

    private void DisableAllButtons()
    {
        // This overload returns only buttons on active children, so only currently active buttons
        // are locked.
        Button[] buttons = GetComponentsInChildren<Button>();
        if (buttons != null && buttons.Length > 0)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].interactable = false;
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        if (NetworkingController.I.sceneController != null)
        {
            NetworkingController.I.sceneController.startTransitionEvent.RemoveListener(DisableAllButtons);
        }
    }
}
