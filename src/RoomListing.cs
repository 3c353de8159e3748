/*
 * One row in the room browser, filled from a Photon RoomInfo. SetRoomInfo reads short
 * custom-property keys and writes only the fields whose property exists, so a missing property
 * leaves the prefab's value in place. UpdatePlayerCount refreshes the count label and join button
 * from the stored info. Sprites and the lobby and menu panels come from the RoomListPanel found
 * among its parents. TryToJoinRoom either joins directly or opens that panel's password prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class RoomListing : MonoBehaviour {
    [Header("References")]
    public Text nameText;
    [SerializeField] private Image shipIcon;
    [SerializeField] private Image difficultyIcon;
    [SerializeField] private TMP_Text nightmareText;
    [SerializeField] private Text scenarioText;
    [SerializeField] private Text playersText;
    [SerializeField] private Image privacyIcon;
    [SerializeField] private Text languageText; // Host language
    [SerializeField] private Button joinButton;

    [ReadOnly] private int maxPlayers;

    [Header("Debug")]
    [ReadOnly] public string roomID = "";
    /// <summary>
    /// Last info received; RoomListPanel matches rooms and tests joinability against it.
    /// </summary>
    [HideInInspector] public RoomInfo roomInfo;
    [ReadOnly] public bool isPublic = true;
    private RoomListPanel _roomListPanel;
    /// <summary>
    /// Resolved on first use and cached; the listing is instantiated under the panel's
    /// roomListingsParent, so the panel is found by searching its parents.
    /// </summary>
    private RoomListPanel roomListPanel {
        get {
            if (_roomListPanel == null) {
                _roomListPanel = GetComponentInParent<RoomListPanel>();
            }
            return _roomListPanel;
        }
    }
    
    /// <summary>
    /// Each property is read into a local object and converted only if present. The casts expect
    /// these stored types: "dif", "nig" and "lan" as byte, "cap" and "sce" as string, and "pub" as
    /// bool.
    /// </summary>
    public void SetRoomInfo(RoomInfo newRoomInfo) {
        roomInfo = newRoomInfo;
        
        roomID = newRoomInfo.Name;
        
        object scenario = null, ship = null, difficulty = null, nightmare = null, ambience = null, 
                isPublic = null, password = null, playerCount = null, language = null;
        
        var customProperties = roomInfo.CustomProperties;
        if (customProperties != null) {
            customProperties.TryGetValue("cap", out scenario);
            customProperties.TryGetValue("typ", out ship);
            customProperties.TryGetValue("dif", out difficulty);
            customProperties.TryGetValue("nig", out nightmare);
            customProperties.TryGetValue("sce", out ambience);
            customProperties.TryGetValue("pCo", out playerCount);
            customProperties.TryGetValue("lan", out language);
            customProperties.TryGetValue("pub", out isPublic);
            customProperties.TryGetValue("pas", out password);
        } else {
            Debug.Log("No custom properties found for room:" + roomInfo.Name);
        }

        if (scenario != null) {
            // "cap" supplies the room name text, which is also what FilterRoomList matches
            // against.
            nameText.text = (string)scenario;
        }

        if (ship != null) {
            shipIcon.sprite = GetShipSprite(ship);
        }

        if (difficulty != null) {
            difficultyIcon.sprite = GetDifficultySprite(difficulty);
        }

        if (nightmare != null) {
            byte nightmareLevel = (byte)nightmare;
            
            // The nightmare label is only shown for a level above zero.
            if (nightmareLevel > 0) {
                nightmareText.text = nightmareLevel.ToString();
                nightmareText.gameObject.SetActive(true);
            }
        }
        
        if (ambience != null) {
            scenarioText.text = GetScenarioText(ambience);
        }

        if (playerCount != null) {
            // "pCo" only decides whether the label is written; the count itself comes from
            // RoomInfo.PlayerCount, giving "3/4" for 3 players with MaxPlayers 4.
            playersText.text = GetPlayerCountText(newRoomInfo.PlayerCount);
        }

        if (language != null) {
            languageText.text = GetLanguageText(language);
        }
        
        if (isPublic != null) {
            // Kept on the listing so TryToJoinRoom and RoomListPanel can read it.
            this.isPublic = (bool)isPublic;
            privacyIcon.sprite = GetPrivacySprite(isPublic);
        }
    }

    public void UpdatePlayerCount() {
        if (roomInfo == null) {
            Debug.LogError("Trying to update player count in room without roomInfo set");
            return;
        }
        
        if (roomInfo.CustomProperties != null) {
            playersText.text = GetPlayerCountText(roomInfo.PlayerCount);
            // Check if the room is not full
            ToggleJoinButtonBasedOnPlayerCount(roomInfo.PlayerCount);
        }
    }

    private string GetPlayerCountText(int currentPlayerCount) {
        byte maxPlayerCount = roomInfo.MaxPlayers;

        string playerCountText = currentPlayerCount + "/" + maxPlayerCount;
        return playerCountText;
    }
    
    private string GetLanguageText(object languageObject) {
        string languageText = "";
        if (languageObject == null) return languageText;
        
        // The byte is cast to the Language enum, so 2 maps to Spanish and shows "ES".
        LocalizationController.Language language = (LocalizationController.Language)(byte)languageObject;
        languageText = LocalizationController.I.GetLanguageAbbreviation(language);
        
        return languageText;
    }

    private void ToggleJoinButtonBasedOnPlayerCount(int currentPlayerCount) {
        byte maxPlayerCount = roomInfo.MaxPlayers;
        
        // Join stays enabled only while the room is below MaxPlayers.
        if ((byte)currentPlayerCount < maxPlayerCount) {
            joinButton.interactable = true;
        } else {
            joinButton.interactable = false;
        }
    }

    private Sprite GetShipSprite(object shipType) {
        return roomListPanel.shipSprites[0];
    }

    private Sprite GetDifficultySprite(object difficulty) {
        byte difficultyID = (byte)difficulty;
        // The byte indexes difficultySprites directly, so difficulty 2 uses the third sprite.
        return roomListPanel.difficultySprites[difficultyID];
    }

    private string GetScenarioText(object scenarioAbbreviation) {
        string scenarioText = "";
        string scenarioKey = (string)scenarioAbbreviation;
        // "sce" holds a localization key, shown in the current language.
        scenarioText = LocalizationController.I.GetLocalizedValue(scenarioKey);
        
        return scenarioText;

    }

    private Sprite GetPrivacySprite(object isPublic) {
        if ((bool)isPublic) {
            // Index 0 holds the public sprite and index 1 the private one.
            return roomListPanel.privacySprites[0];
        } else {
            return roomListPanel.privacySprites[1];
        }
    }

    public void TryToJoinRoom() {
        if (isPublic) {
            // Skipped while the client is already connecting to a game server, so a repeated click
            // does not start another join. On joining, the lobby is hidden, the connecting panel
            // is shown and the button's click sound plays. Private rooms open the password panel
            // instead.
            if (PhotonNetwork.NetworkClientState != ClientState.ConnectingToGameServer) {
                PhotonNetwork.JoinRoom(roomID);
                roomListPanel.lobbyPanel.gameObject.SetActive(false);
                roomListPanel.mainMenu.connectingPanel.gameObject.SetActive(true);
                    
                UISound sound = joinButton.GetComponent<UISound>();
                AudioController.I.PlayOneShot(sound.clickedSound, transform);
            }
        } else {
            roomListPanel.EnablePasswordPanel();
        }
    }
}
