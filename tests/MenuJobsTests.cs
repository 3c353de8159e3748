using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Menu jobs: play single/local/online, the lobby, private rooms, chat and character select, each
/// run from its button handler or Photon callback on the fewest objects the scene would hold.
/// </summary>
public class MenuJobsTests : GameTest
{
    MainMenu menu;
    CreateGamePanel createPanel;
    LobbyPanel lobby;
    RoomListPanel roomList;
    PrivateRoomPasswordPanel passwordPanel;
    Toggle fourPlayers, publicGame, privateGame;
    GameObject maxPlayersPanel;
    InputField seedField, filterField, passwordField;

    // ---- the menu scene: services, fade canvas, menu and its panels ----

    void BuildMenu(bool boot = true)
    {
        // HostRoom passes false for its second build, the first having already booted.
        if (boot) Boot();
        ScenarioController.I.defaultScenario = ScriptableObject.CreateInstance<Scenario>();
        Add<EventSystem>("EventSystem", null);
        SceneFade();

        GameObject canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        canvas.AddComponent<MenuSelectedButtonReset>();
        menu = canvas.AddComponent<MainMenu>();
        Set(menu, "resumeButton", Add<Button>("Resume", canvas.transform));
        menu.eventSystem = EventSystem.current;

        menu.connectingPanel = Panel<ConnectingPanel>("ConnectingPanel", canvas.transform);
        Set(menu.connectingPanel, "mainMenu", menu);
        Set(menu.connectingPanel, "backButton", Add<Button>("Back", menu.connectingPanel.transform));
        Set(menu.connectingPanel, "connectingText", new GameObject("Connecting"));
        Set(menu.connectingPanel, "connectionFailedText", new GameObject("Failed"));
        Set(menu.connectingPanel, "connectionFailedReasonText", Add<Text>("Reason", null));

        lobby = Panel<LobbyPanel>("LobbyPanel", canvas.transform);
        menu.lobbyPanel = lobby;
        // The demo lobby is the same panel, so the demo test finds its listings in the same place.
        menu.demoLobbyPanel = lobby;
        Set(lobby, "mainMenu", menu);
        Set(lobby, "quickJoinButton", Add<Button>("QuickJoin", lobby.transform));
        roomList = Add<RoomListPanel>("RoomListPanel", lobby.transform);
        Set(lobby, "roomListPanel", roomList);
        roomList.mainMenu = menu;
        roomList.lobbyPanel = lobby;
        Set(roomList, "totalPlayerCountText", Add<Text>("PlayerCount", roomList.transform));
        Set(roomList, "filterInput", filterField = Add<InputField>("Filter", roomList.transform));
        Set(roomList, "roomListingsParent", roomList.transform);
        Set(roomList, "roomListingPrefab", ListingPrefab());
        Set(roomList, "noRoomsAvailablePanel", new GameObject("NoRooms"));
        Set(roomList, "quickJoinButton", Add<Button>("QuickJoin", roomList.transform));
        roomList.shipSprites = new Sprite[1];
        roomList.difficultySprites = new Sprite[3];
        roomList.privacySprites = new Sprite[2];

        passwordPanel = Panel<PrivateRoomPasswordPanel>("PasswordPanel", roomList.transform);
        Set(roomList, "passwordPanel", passwordPanel);
        Set(passwordPanel, "mainMenu", menu);
        Set(passwordPanel, "lobbyPanel", lobby);
        Set(passwordPanel, "roomListPanel", roomList);
        Set(passwordPanel, "inputField", passwordField = Add<InputField>("Password", passwordPanel.transform));
        // The join button also carries a UISound; GetComponent hands back the Button for the
        // field.
        Set(passwordPanel, "joinButton", Add<Button>("Join", passwordPanel.transform).gameObject.AddComponent<UISound>().GetComponent<Button>());
        Set(passwordPanel, "backButton", Add<Button>("Back", passwordPanel.transform));
        Set(passwordPanel, "retryButton", Add<Button>("Retry", passwordPanel.transform));
        Set(passwordPanel, "passwordAttemptPanel", new GameObject("Attempt"));
        // Built inactive, so tests can see it shown on a wrong password.
        Set(passwordPanel, "passwordIncorrectPanel", Panel<Image>("Incorrect", passwordPanel.transform).gameObject);

        createPanel = Panel<CreateGamePanel>("CreateGamePanel", canvas.transform);
        Set(menu, "createLocalPanel", createPanel);
        lobby.createOnlineGamePanel = createPanel;
        Transform p = createPanel.transform;
        Set(createPanel, "mainMenu", menu);
        Set(createPanel, "lobbyPanel", lobby);
        Set(createPanel, "shipNameField", Add<InputField>("ShipName", p));
        ShipSkinDropdown skins = Add<ShipSkinDropdown>("Skin", p);
        skins.gameObject.AddComponent<Dropdown>();
        Set(skins, "skins", new ShipSkin[0]);
        Set(createPanel, "shipSkinDropdown", skins);
        Set(createPanel, "seedField", seedField = Add<InputField>("Seed", p));
        Set(createPanel, "scenarioPanel", Panel<ScenarioPanel>("ScenarioPanel", p));
        Text scenarioText = Add<Text>("ScenarioButton", p);
        Set(createPanel, "scenarioButtonText", scenarioText.gameObject.AddComponent<LocalizedText>());
        foreach (string toggle in new[] { "easy", "normal", "hard", "nightmare" })
        {
            // Fields are named easyDifficultyToggle, normalDifficultyToggle and so on.
            Set(createPanel, toggle + "DifficultyToggle", Add<Toggle>(toggle, p));
        }
        Set(createPanel, "nightmareDifficultyField", new GameObject("NightmareField"));
        Set(createPanel, "nightmareDifficultyDropdown", Add<Dropdown>("NightmareDropdown", p));
        maxPlayersPanel = new GameObject("MaxPlayers");
        maxPlayersPanel.transform.SetParent(p);
        // Inactive at build; tests switch it on before picking a player count.
        maxPlayersPanel.SetActive(false);
        Set(createPanel, "maxPlayersPanel", maxPlayersPanel);
        Set(createPanel, "oneMaxPlayerToggle", Add<Toggle>("1", maxPlayersPanel.transform));
        foreach (string count in new[] { "two", "three" })
        {
            Set(createPanel, count + "MaxPlayersToggle", Add<Toggle>(count, maxPlayersPanel.transform));
        }
        Set(createPanel, "fourMaxPlayersToggle", fourPlayers = Add<Toggle>("4", maxPlayersPanel.transform));
        Set(createPanel, "publicGameToggle", publicGame = Add<Toggle>("Public", p));
        Set(createPanel, "privateGameToggle", privateGame = Add<Toggle>("Private", p));
        // Public is the default choice; the offline test expects "pub" to be true.
        publicGame.isOn = true;
        Set(createPanel, "backButton", Add<Button>("Back", p));
        Set(createPanel, "createButton", Add<Button>("Create", p).gameObject.AddComponent<UISound>().GetComponent<Button>());

        canvas.SetActive(true);
        EngineLoop.Frame();
    }

    /// <summary>The fade canvas every scene holds.</summary>
    static void SceneFade()
    {
        GameObject fade = new GameObject("SceneFade");
        fade.AddComponent<CanvasGroup>();
        fade.AddComponent<SceneController>().startTransitionEvent = new UnityEngine.Events.UnityEvent(); // as the scene serialises it
    }

    GameObject ListingPrefab()
    {
        GameObject holder = new GameObject("Prefabs");
        // The holder stays inactive so the template listing never wakes. The listing itself stays
        // activeSelf, so copies placed under an active parent are live.
        holder.SetActive(false);
        RoomListing listing = Add<RoomListing>("RoomListing", holder.transform);
        Transform l = listing.transform;
        listing.nameText = Add<Text>("Name", l);
        foreach (string image in new[] { "shipIcon", "difficultyIcon", "privacyIcon" }) Set(listing, image, Add<Image>(image, l));
        Set(listing, "nightmareText", Add<TextMeshProUGUI>("Nightmare", l));
        foreach (string text in new[] { "scenarioText", "playersText", "languageText" }) Set(listing, text, Add<Text>(text, l));
        Set(listing, "joinButton", Add<Button>("Join", l).gameObject.AddComponent<UISound>().GetComponent<Button>());
        return listing.gameObject;
    }

    /// <summary>
    /// Hosts a room as another player would: created online through the menu, then kept open by
    /// the other players in it (added to the room: this process holds one client) while this client
    /// goes back to a fresh main menu.
    /// </summary>
    string HostRoom(bool isPublic, string maxPlayersToggle = "fourMaxPlayersToggle", int otherPlayers = 1)
    {
        // The 90 frames cover creating the room and loading character select. After this client
        // disconnects, the room holds only the added players. With the default one, a joiner makes
        // two; two added players fill a two-player room.
        BuildMenu();
        menu.PlayOnline();
        EngineLoop.Frames(3);
        lobby.Create();
        maxPlayersPanel.SetActive(true);
        ((Toggle)Get(createPanel, maxPlayersToggle)).isOn = true;
        publicGame.isOn = isPublic;
        privateGame.isOn = !isPublic;
        createPanel.CreateGame();
        EngineLoop.Frames(90);
        Room room = PhotonNetwork.CurrentRoom;
        // Player's constructor and Room.Add are non-public, so both are reached through
        // reflection.
        ConstructorInfo newPlayer = typeof(Photon.Realtime.Player).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
        for (int i = 0; i < otherPlayers; i++)
        {
            typeof(Room).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(room, new[] { newPlayer.Invoke(new object[] { false }) });
        }
        PhotonNetwork.Disconnect();
        // Loading the main menu scene clears this scene's objects. The two frames let the load
        // finish before the menu is rebuilt without a second boot.
        SceneManager.LoadScene("MainMenu");
        EngineLoop.Frames(2);
        BuildMenu(false);
        return room.Name;
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here as a
    /// NullReferenceException.
    /// </summary>
    static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the scene root.
        if (parent != null) go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>A panel as a scene holds it before it is opened: inactive.</summary>
    static T Panel<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        // Deactivated before AddComponent, so the panel's Awake waits until it is opened.
        go.SetActive(false);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>Sets an Inspector field (private [SerializeField] ones too).</summary>
    static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }
    /// <summary>
    /// Throws when no room is joined, since CurrentRoom is then null.
    /// </summary>
    static Hashtable RoomProps { get { return PhotonNetwork.CurrentRoom.CustomProperties; } }

    // ---- play single / local / online ----

    [Theory]
    [InlineData("single", 1)]
    [InlineData("local", 4)]
    public void PlayOfflineCreatesTheRoomAndMovesToCharacterSelect(string mode, int players)
    {
        BuildMenu();
        // Single play gets one slot, local play four.
        if (mode == "single") menu.PlaySingle(); else menu.PlayLocal();
        // Seeds are padded to eight digits: "42" is stored as "00000042".
        seedField.text = "42";
        createPanel.CreateGame();
        EngineLoop.Frames(90);

        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.True(PhotonNetwork.OfflineMode);
        Assert.Equal((byte)players, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.Equal("00000042", RoomProps["seed"]);
        // These are the defaults when no choice is made: normal difficulty, nightmare level 0,
        // public, the current language and the default scenario's key.
        Assert.Equal((byte)DifficultyController.Difficulty.normal, RoomProps["dif"]);
        Assert.Equal((byte)0, RoomProps["nig"]);
        Assert.Equal(true, RoomProps["pub"]);
        Assert.Equal((byte)LocalizationController.I.currentLanguage, RoomProps["lan"]);
        Assert.Equal(ScenarioController.I.defaultScenario.abbreviationKey, RoomProps["sce"]);
    }

    [Fact]
    public void TheBootLeavesTheDisconnectNoticesHiddenAndTimeRunning()
    {
        Boot();
        EngineLoop.Frame();

        Assert.Equal(1f, Time.timeScale);
        Assert.False(NetworkingController.I.disconnectCanvas.gameObject.activeSelf);
        Assert.False(NetworkingController.I.playerLeftCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void PlayOnlineGoesThroughTheLobbyToAPrivateRoomOnTheMasterServer()
    {
        BuildMenu();
        menu.PlayOnline();
        // Three frames reach the lobby: the connecting panel must be gone and the lobby shown.
        EngineLoop.Frames(3);
        Assert.True(lobby.gameObject.activeSelf);
        Assert.False(menu.connectingPanel.gameObject.activeSelf);

        lobby.Create();
        maxPlayersPanel.SetActive(true);
        fourPlayers.isOn = true;
        publicGame.isOn = false;
        privateGame.isOn = true;
        createPanel.CreateGame();
        EngineLoop.Frames(90);

        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.False(PhotonNetwork.OfflineMode);
        // An online room's name is eight characters long; the private-room test uses it as the
        // password.
        Assert.Equal(8, PhotonNetwork.CurrentRoom.Name.Length);
        Assert.Equal((byte)4, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.Equal(false, RoomProps["pub"]);
        Assert.StartsWith("Online Player ", PhotonNetwork.LocalPlayer.NickName);
        // The captain's nickname goes into "cap", which the room listing shows as its name.
        Assert.Equal(PhotonNetwork.LocalPlayer.NickName, RoomProps["cap"]);
    }

    // ---- lobby ----

    [Fact]
    public void QuickJoinJoinsTheListedPublicRoom()
    {
        string roomID = HostRoom(true);
        menu.PlayOnline();
        EngineLoop.Frames(3);

        // The only listing is the room hosted above.
        Assert.Single(roomList.rooms);
        Assert.Equal(roomID, roomList.rooms[0].roomID);
        Assert.Equal(PhotonNetwork.LocalPlayer.NickName, roomList.rooms[0].nameText.text);
        Assert.True(((Button)Get(roomList, "quickJoinButton")).interactable);

        lobby.QuickJoin();
        EngineLoop.Frames(90);
        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.Equal(roomID, PhotonNetwork.CurrentRoom.Name);
        // The two players are the one HostRoom left behind and this client, which is not master.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
        Assert.False(PhotonNetwork.IsMasterClient);
    }

    [Fact]
    public void FilterShowsOnlyListingsWhoseNameHoldsTheText()
    {
        HostRoom(true);
        menu.PlayOnline();
        EngineLoop.Frames(3);
        GameObject listing = roomList.rooms[0].gameObject;

        // The match is case-sensitive. The listing name starts "Online Player ", so "online" hides
        // it, and an empty filter shows every listing.
        filterField.text = "Online";
        roomList.FilterRoomList();
        Assert.True(listing.activeSelf);
        filterField.text = "online";
        roomList.FilterRoomList();
        Assert.False(listing.activeSelf);
        filterField.text = "";
        roomList.FilterRoomList();
        Assert.True(listing.activeSelf);
    }

    [Fact]
    public void AFullRoomIsNotQuickJoinedAndJoiningItByListingShowsWhy()
    {
        HostRoom(true, "twoMaxPlayersToggle", 2);
        menu.PlayOnline();
        EngineLoop.Frames(3);
        // A full room leaves quick join disabled; calling it anyway joins nothing.
        Assert.False(((Button)Get(roomList, "quickJoinButton")).interactable);

        lobby.QuickJoin();
        EngineLoop.Frames(3);
        Assert.Null(PhotonNetwork.CurrentRoom);

        // Joining the full room from its listing fails and names the reason on the connecting
        // panel.
        roomList.rooms[0].TryToJoinRoom();
        EngineLoop.Frames(3);
        Assert.Null(PhotonNetwork.CurrentRoom);
        Assert.Equal("Game full", ((Text)Get(menu.connectingPanel, "connectionFailedReasonText")).text);
    }

    [Fact]
    public void TheDemoLobbyDoesNotListFullGameRooms()
    {
        HostRoom(true);
        DemoController.I.demoModeEnabled = true;
        menu.PlayOnline();
        EngineLoop.Frames(3);

        // Demo mode connects to the "demo" lobby, where the room hosted outside demo mode is
        // neither listed nor named.
        Assert.Equal("demo", PhotonNetwork.CurrentLobby.Name);
        Assert.True(lobby.gameObject.activeSelf);
        Assert.Empty(roomList.rooms);
        Assert.Empty(lobby.allRoomNames);
    }

    // ---- private rooms ----

    [Fact]
    public void APrivateRoomIsJoinedOnlyWithItsIDAsPassword()
    {
        string roomID = HostRoom(false);
        menu.PlayOnline();
        EngineLoop.Frames(3);
        // A private room is still listed, but quick join skips it.
        Assert.False(roomList.rooms[0].isPublic);
        Assert.False(((Button)Get(roomList, "quickJoinButton")).interactable);
        lobby.QuickJoin();
        EngineLoop.Frames(3);
        Assert.Null(PhotonNetwork.CurrentRoom);

        roomList.rooms[0].TryToJoinRoom();
        Assert.True(passwordPanel.gameObject.activeSelf);
        // An empty submission does not show the incorrect-password panel.
        passwordPanel.SubmitPassword();
        Assert.False(((GameObject)Get(passwordPanel, "passwordIncorrectPanel")).activeSelf);
        // A wrong password shows the panel and joins nothing.
        passwordField.text = "12345678";
        passwordPanel.SubmitPassword();
        EngineLoop.Frames(3);
        Assert.True(((GameObject)Get(passwordPanel, "passwordIncorrectPanel")).activeSelf);
        Assert.Null(PhotonNetwork.CurrentRoom);

        // After a retry, the room ID itself is accepted as the password.
        passwordPanel.RetryPasswordInput();
        passwordField.text = roomID;
        passwordPanel.SubmitPassword();
        EngineLoop.Frames(90);
        Assert.Equal("CharacterSelect", ActiveScene);
        Assert.Equal(roomID, PhotonNetwork.CurrentRoom.Name);
    }

    // ---- chat ----

    /// <summary>The room's chat as the character select scene holds it, started in an online room.</summary>
    ChatController OnlineChat()
    {
        BuildMenu();
        menu.PlayOnline();
        EngineLoop.Frames(3);
        lobby.Create();
        createPanel.CreateGame();
        EngineLoop.Frames(90);
        GameObject go = new GameObject("Chat");
        // Inactive while wired, as in BuildMenu; the three frames after activation let the chat
        // start in the room.
        go.SetActive(false);
        ChatController chat = go.AddComponent<ChatController>();
        Set(chat, "chatPanel", Panel<Image>("ChatPanel", go.transform).gameObject);
        Set(chat, "mainText", Add<Text>("Main", go.transform));
        Set(chat, "inputField", Add<InputField>("Input", go.transform));
        Set(chat, "anim", go.AddComponent<Animator>());
        Set(chat, "newMessageText", Add<Text>("New", go.transform));
        Set(chat, "notificationIcon", new GameObject("Icon"));
        go.SetActive(true);
        EngineLoop.Frames(3);
        return chat;
    }

    [Fact]
    public void AChatMessageSentInTheRoomComesBackToThePanel()
    {
        ChatController chat = OnlineChat();
        Assert.True(((GameObject)Get(chat, "chatPanel")).activeSelf);
        // The chat registers itself with the NetworkingController.
        Assert.Same(chat, NetworkingController.I.chatController);

        ((InputField)Get(chat, "inputField")).text = "hello crew";
        chat.SendMessage();
        EngineLoop.Frames(2);

        // Each line starts with a newline and "name: ", and the input is cleared after sending.
        Assert.Equal("\n" + PhotonNetwork.LocalPlayer.NickName + ": hello crew", ((Text)Get(chat, "mainText")).text);
        Assert.Equal("", ((InputField)Get(chat, "inputField")).text);
    }

    [Theory]
    [InlineData(true, "###")]
    [InlineData(false, "darn")]
    public void TheFilterSettingPicksTheTextAndMaskedMessagesAreMarked(bool filterOn, string shown)
    {
        ChatController chat = OnlineChat();
        SettingsController.I.chatFilterActive = filterOn;
        Photon.Chat.ChatClient client = (Photon.Chat.ChatClient)Get(chat, "chatClient");
        // The payload carries the filtered text in msg and the original in msgUnfiltered. The name
        // shown comes from the payload, not the sender's nickname.
        client.PublishMessage(PhotonNetwork.CurrentRoom.Name, "{\"username\":\"Kay\",\"msg\":\"###\",\"msgUnfiltered\":\"darn\"}");
        EngineLoop.Frames(2);

        // The filter setting picks which text is shown; either way the message is marked red with
        // "(!)".
        Assert.Equal("\nKay: <color=#FF0000>(!) " + shown + "</color>", ((Text)Get(chat, "mainText")).text);
    }

    [Fact]
    public void TheChatKeepsTheNewestMaxMessageCountMessages()
    {
        ChatController chat = OnlineChat();
        InputField input = (InputField)Get(chat, "inputField");
        // Eight messages are sent against a kept count of six.
        for (int i = 1; i <= 8; i++)
        {
            input.text = "m" + i;
            chat.SendMessage();
            EngineLoop.Frame();
        }
        // One more frame lets the last message come back before the history is read.
        EngineLoop.Frame();

        List<string> history = (List<string>)Get(chat, "messageHistory");
        // History is newest first: m8 at the front, m3 last, with m1 and m2 dropped.
        Assert.Equal(6, history.Count);
        Assert.EndsWith(": m8", history[0]);
        Assert.EndsWith(": m3", history[5]);
    }

    [Fact]
    public void TheChatDemoChannelSelectorShowsItsChannel()
    {
        Boot();
        Photon.Chat.Demo.ChatGui gui = Add<Photon.Chat.Demo.ChatGui>("ChatGui", null);
        Photon.Chat.Demo.ChannelSelector selector = Add<Photon.Chat.Demo.ChannelSelector>("Channel", null);
        Text label = Add<Text>("Label", selector.transform);

        // Clicking the selector shows its channel on the child label and selects that channel in
        // the ChatGui.
        selector.SetChannel("region");
        selector.OnPointerClick(new PointerEventData(EventSystem.current));

        Assert.Equal("region", label.text);
        Assert.Equal("region", gui.selectedChannelName);
    }
}
