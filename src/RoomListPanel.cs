/*
 * Drives the lobby's room browser from Photon's room-list callbacks. OnEnable empties the list.
 * Each OnRoomListUpdate then creates, refreshes or destroys RoomListing objects matched by room
 * name, and recomputes the quick-join button and empty-state panel from every listing held. A
 * coroutine refreshes the online player count while the panel stays active. Listings call back
 * into this panel for sprites, the password panel, the lobby panel and the main menu, while
 * JoinRandomRoom and FilterRoomList act on the rooms list.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoomListPanel : MonoBehaviourPunCallbacks {
    public MainMenu mainMenu;
    public LobbyPanel lobbyPanel;
    
    [Header("Total Players Label")] 
    [SerializeField] private Text totalPlayerCountText;
    [SerializeField] private string playersOnlineKey = "lobby_players_online";
    /// <summary>
    /// Seconds between player-count refreshes in UpdatePlayerCountCo.
    /// </summary>
    [SerializeField] private float playerCountUpdateDuration = 10f;
    
    [Header("Filter")] 
    [SerializeField] private InputField filterInput;
    
    [Header("Room List")] 
    [SerializeField] private Transform roomListingsParent;
    [SerializeField] private GameObject roomListingPrefab;
    [SerializeField] private GameObject noRoomsAvailablePanel;
    
    [Header("Private Rooms")] 
    [SerializeField] private PrivateRoomPasswordPanel passwordPanel;

    [Header("Sprites")] 
    public Sprite[] shipSprites;
    public Sprite[] difficultySprites;
    public Sprite[] modeSprites;
    public Sprite[] privacySprites;

    [Header("Quick Join")]
    [SerializeField] private Button quickJoinButton;

    [Header("Debug")] 
    [ReadOnly] public List<RoomListing> rooms = new List<RoomListing>();
    
    [Tooltip("List of the names of all active rooms, whether they're open/closed/visible/hidden/etc. " +
             "Used to generate new unique room IDs.")]
    [ReadOnly] public List<string> allRoomIDs = new List<string>();

    public override void OnEnable() {
        base.OnEnable();

        // Clear room list
        if (rooms.Count > 0) {
            // Every listing is destroyed on enable, and later OnRoomListUpdate calls rebuild the
            // list. After clearing, the count is zero, so the empty panel is shown.
            for (int i = 0; i < rooms.Count; i++) {
                Destroy(rooms[i].gameObject);
            }

            rooms.Clear();
        }

        if (rooms.Count <= 0) {
            noRoomsAvailablePanel.SetActive(true);
        } else {
            noRoomsAvailablePanel.SetActive(false);

            foreach (RoomListing room in rooms) {
                if (room.isPublic) {
                    quickJoinButton.interactable = true;
                    break;
                }
            }
        }
        
        UpdateTotalPlayerCount();
        // Each enable starts a new refresh loop; Unity stops coroutines on this object when it is
        // disabled.
        StartCoroutine(UpdatePlayerCountCo());
    }

    /// <summary>
    /// Photon passes only the rooms that changed, so listings not mentioned keep their state. A
    /// room flagged RemovedFromList is destroyed if it is held. Any other room either updates the
    /// listing with the same name or gets a new one instantiated under roomListingsParent.
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList) {
        UpdateTotalPlayerCount();

        foreach (RoomInfo info in roomList) {
            if (info == null) continue;
            
            if (!allRoomIDs.Contains(info.Name)) {
                allRoomIDs.Add(info.Name);
            }
            
            // Remove room from room list
            if (info.RemovedFromList) {
                int index = rooms.FindIndex(x => x.roomID == info.Name);
                
                if (index >= 0) {
                    Destroy(rooms[index].gameObject);
                    rooms.RemoveAt(index);
                }
            } else {
                // Update room listing
                bool updated = false;
                if (rooms.Count > 0) {
                    for (int i = 0; i < rooms.Count; i++) {
                        // Matching uses the Photon room name, which is also the listing's roomID.
                        if (rooms[i].roomInfo.Name == info.Name) {
                            rooms[i].SetRoomInfo(info);
                            rooms[i].UpdatePlayerCount();
                            updated = true;
                            break;
                        }
                    }
                }

                if (updated) continue;
                
                RoomListing roomListing = Instantiate(roomListingPrefab, 
                        roomListingsParent).GetComponent<RoomListing>();
                // A new listing only gets SetRoomInfo; UpdatePlayerCount, which also sets its join
                // button, runs on later updates of the same room.
                roomListing.SetRoomInfo(info);
                rooms.Add(roomListing);
            }
        }

        // This checks every listing held, not only the rooms in this update.
        quickJoinButton.interactable = CheckIfAnyRoomJoinable(rooms.ConvertAll(x => x.roomInfo));

        if (rooms.Count <= 0) {
            noRoomsAvailablePanel.SetActive(true);
        } else {
            noRoomsAvailablePanel.SetActive(false);
        }
    }

    /// <summary>
    /// A room counts as joinable when it is open, visible, below MaxPlayers and its "pub" custom
    /// property is true. For example, an open public room with 3 of 4 players qualifies, and one
    /// with 4 of 4 does not.
    /// </summary>
    private bool CheckIfAnyRoomJoinable(List<RoomInfo> roomList) {
        if (roomList.Count <= 0) return false;
        
        bool joinableRoomFound = false;
        
        foreach (RoomInfo roomInfo in roomList) {
            if (roomInfo == null) continue;

            if (roomInfo.IsOpen && roomInfo.IsVisible && roomInfo.PlayerCount 
                < roomInfo.MaxPlayers) {
                
                object isPublic = null;
                roomInfo.CustomProperties?.TryGetValue("pub", out isPublic);
                
                if ((bool)isPublic) {
                    joinableRoomFound = true;
                    break;
                }
            }
        }

        return joinableRoomFound;
    }

    // Periodically refreshes the number of players online
    private IEnumerator UpdatePlayerCountCo() {
        // With the default of 10, the count refreshes every 10 seconds; the loop restarts itself
        // only while the panel is active in the hierarchy.
        yield return new WaitForSeconds(playerCountUpdateDuration);
        
        UpdateTotalPlayerCount();
        
        if (gameObject.activeInHierarchy) {
            StartCoroutine(UpdatePlayerCountCo());
        }
    }
    
    private void UpdateTotalPlayerCount() {
        // Server-wide count reported by Photon; with 42 players the label reads "(42 " followed by
        // the localized term and ")".
        int serverPlayerCount = PhotonNetwork.CountOfPlayers;
        
        string localizedTerm = LocalizationController.I.GetLocalizedValue(playersOnlineKey);
        string totalPlayerCount = "(" + serverPlayerCount + " " + localizedTerm + ")";

        totalPlayerCountText.text = totalPlayerCount;
    }

    /// <summary>
    /// Case-sensitive substring match against each listing's displayed name; an empty filter shows
    /// all listings again. With filter "Ali", a room named "Alien Hunt" stays visible and one named
    /// "alien" is hidden.
    /// </summary>
    public void FilterRoomList() {
        string filterKey = filterInput.text; // Room or player name key to filter by

        if (rooms.Count <= 0) {
            return;
        }

        // Show all room listings
        if (filterKey == "") {
            foreach (RoomListing room in rooms) {
                if (room != null) {
                    room.gameObject.SetActive(true);
                }
            }
        }
        
        // Filter for specific room listings
        else {
            foreach (RoomListing room in rooms) {
                if (room != null) {
                    if (room.nameText.text.Contains(filterKey)) {
                        room.gameObject.SetActive(true);
                    } else {
                        room.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    
    public void EnablePasswordPanel() {
        passwordPanel.gameObject.SetActive(true);
    }
    
    public void DisablePasswordPanel() {
        passwordPanel.gameObject.SetActive(false);
    }

    #region Quick Join

    /// <summary>
    /// Applies the same joinable test as CheckIfAnyRoomJoinable to every held listing, then joins
    /// one of them at random; with no candidates nothing happens.
    /// </summary>
    public void JoinRandomRoom() {
        if (rooms.Count <= 0) return;
        
        List<RoomListing> openPublicRooms = new List<RoomListing>();
        
        // Get a list of all open, public rooms
        foreach (RoomListing room in rooms) {
            RoomInfo roomInfo = room.roomInfo;
            
            if (roomInfo.IsOpen && roomInfo.IsVisible && roomInfo.PlayerCount 
                < roomInfo.MaxPlayers) {

                object isPublic = null;
                roomInfo.CustomProperties?.TryGetValue("pub", out isPublic);
                
                if ((bool)isPublic) {
                    openPublicRooms.Add(room);
                }
            }
        }

        if (openPublicRooms.Count > 0) {
            // The integer Random.Range excludes the upper bound, so with three candidates the
            // index is 0, 1 or 2.
            int randomIndex = Random.Range(0, openPublicRooms.Count);
            openPublicRooms[randomIndex].TryToJoinRoom();
        }
    }
    
    #endregion
}
