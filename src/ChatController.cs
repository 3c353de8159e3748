/*
 * Runs a Photon Chat client on a channel named after the current Photon room (or "lobby" when
 * there is none), and sends and shows messages as JSON-encoded Message objects. Setup runs from
 * Start and again on each later enable, Update pumps the client, and disabling disconnects it.
 * Incoming messages go into a short newest-first history that is redrawn into the panel, while a
 * coroutine briefly shows the latest one and raises a notification icon if the chat stayed closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Chat;
using Photon.Pun;
using UnityEngine.EventSystems;

/// <summary>
/// Carried as JSON through JsonUtility. Readers pick msg or msgUnfiltered based on the local chat
/// filter setting, and a "###" inside msg gets the message highlighted.
/// </summary>
[System.Serializable]
public class Message
{
    public string username = "";
    public string msg = "";
    public string msgUnfiltered = "";
}

public class ChatController : MonoBehaviour, IChatClientListener
{
    [Header("Chat Panel")]
    [SerializeField]
    GameObject chatPanel;
    [SerializeField]
    Text mainText;
    [SerializeField]
    InputField inputField;
    [SerializeField]
    Animator anim;
    [Tooltip("Max number of messages that are cached locally and displayed in panel")]
    [SerializeField]
    int maxMessageCount = 6;
    [Tooltip("Color of chat messages that could have been filtered for other players")]
    [SerializeField]
    Color filteredChatColor = Color.red;

    [Header("New Messages")]
    [SerializeField]
    Text newMessageText;
    [SerializeField]
    float newMessageDuration = 3f;
    [SerializeField]
    GameObject notificationIcon;

    [Header("Debug")]
    [ReadOnly]
    public string roomID = "lobby";
    [ReadOnly]
    [SerializeField]
    List<string> messageHistory = new List<string>();
    ChatClient chatClient;
    IEnumerator newMessageCo;
    /// <summary>
    /// The first OnEnable comes before Start, so this flag keeps setup from running twice on
    /// startup while letting later re-enables reconnect.
    /// </summary>
    bool hasStarted = false;

    void OnEnable()
    {
        if (hasStarted)
        {
            SetUpChatController();
        }
    }

    void Start()
    {
        SetUpChatController();
        hasStarted = true;
    }

    /// <summary>
    /// In offline mode no chat client is created, so chatClient stays null and Update and
    /// Disconnect skip it.
    /// </summary>
    void SetUpChatController()
    {
        NetworkingController.I.chatController = this;

        if (PhotonNetwork.OfflineMode)
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom != null)
        {
            roomID = PhotonNetwork.CurrentRoom.Name;
        }
        // A new client is made on each setup, connecting with the chat app id, the PUN app version
        // and the local nickname as the user id.
        chatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);
        chatClient.ChatRegion = "US";
        chatClient.Connect(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat, PhotonNetwork.AppVersion, new AuthenticationValues(PhotonNetwork.LocalPlayer.NickName));
    }

    void Update()
    {
        // Photon Chat only sends and receives while Service is called, so it is pumped every
        // frame.
        if (chatClient != null)
        {
            chatClient.Service();
        }
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {

    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnConnected()
    {
        // Either way, the subscription uses roomID as the channel name.
        ChatChannel dataChannel = null;
        if (!chatClient.TryGetChannel(roomID, out dataChannel))
        {
            dataChannel = new ChatChannel(roomID);
        }

        chatClient.Subscribe(dataChannel.Name);
    }

    public void OnDisconnected()
    {
        
    }

    /// <summary>
    /// Handles a batch of messages. Empty or non-string payloads are skipped. Each message restarts
    /// the popup coroutine, so in a batch of several only the last one stays in the popup.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        string energyString = "";

        for (int i = 0; i < senders.Length; i++)
        {
            string toPost = "";

            string json = messages[i] as string;
            if (!string.IsNullOrEmpty(json))
            {
                Message m = JsonUtility.FromJson<Message>(json);
                // With the filter on, msg is shown; with it off, msgUnfiltered is shown.
                if (SettingsController.I.chatFilterActive)
                {
                    toPost = m.msg;
                }
                else
                {
                    toPost = m.msgUnfiltered;
                }
                if (m.msg.Contains("###"))
                {
                    // The "###" check reads msg whatever the filter setting; a match prefixes "(!)
                    // " and wraps the text in a color tag built from filteredChatColor.
                    toPost = "<color=#" + ColorUtility.ToHtmlStringRGB(filteredChatColor) + ">" + "(!) " + toPost + "</color>";
                }

                // Add player name
                toPost = m.username + ": " + toPost;

                // Newest first: with maxMessageCount 6, the seventh message makes Count 7 and
                // RemoveAt(6) drops the oldest.
                messageHistory.Insert(0, toPost);
                // Keeps the newest maxMessageCount messages.
                if (messageHistory.Count > maxMessageCount)
                {
                    messageHistory.RemoveAt(maxMessageCount);
                }

                if (newMessageCo != null)
                {
                    StopCoroutine(newMessageCo);
                }
                newMessageCo = ShowNewMessage(toPost);
                StartCoroutine(newMessageCo);
            }
        }

        if (messageHistory.Count > 0)
        {
            // Walks from the end of the list so the oldest shown message is at the top and the
            // newest at the bottom; each line is preceded by a newline.
            for (int i = messageHistory.Count - 1; i >= 0; i--)
            {
                energyString = energyString + "\n" + messageHistory[i];
            }
        }
        mainText.text = energyString;
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        chatPanel.SetActive(true);
    }

    public void OnUnsubscribed(string[] channels)
    {
        chatPanel.SetActive(true);
    }

    public void OnUserSubscribed(string channel, string user)
    {
        
    }

    public void OnUserUnsubscribed(string channel, string user)
    {
        
    }

    /// <summary>
    /// Flips the animator's "isOpen" bool. Opening stops the popup and clears it and the icon;
    /// closing clears the UI selection so the input field loses focus.
    /// </summary>
    public void ToggleOpen()
    {
        anim.SetBool("isOpen", !anim.GetBool("isOpen"));

        if (anim.GetBool("isOpen"))
        {
            if (newMessageCo != null)
            {
                StopCoroutine(newMessageCo);
            }
            newMessageCo = null;
            notificationIcon.SetActive(false);
            newMessageText.text = "";
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Empty input is ignored. msg and msgUnfiltered are sent with the same text, and the input
    /// field is cleared and refocused for the next message.
    /// </summary>
    public void SendMessage()
    {
        string message = inputField.text;
        if (message == "")
        {
            return;
        }

        Message m = new Message();
        m.username = PhotonNetwork.LocalPlayer.NickName;
        m.msg = message;
        m.msgUnfiltered = message;

        string json = JsonUtility.ToJson(m);

        chatClient.PublishMessage(roomID, json);
        inputField.text = "";
        inputField.ActivateInputField();
        inputField.Select();
    }

    /// <summary>
    /// Remembers whether chat was open on arrival; after newMessageDuration (right away if it is 0
    /// or less) the popup is cleared, and the icon appears only if chat was closed both then and
    /// now.
    /// </summary>
    IEnumerator ShowNewMessage(string message)
    {
        bool chatOpenWhenMessageArrived = anim.GetBool("isOpen");
        newMessageText.text = message;

        if (newMessageDuration > 0)
        {
            yield return new WaitForSeconds(newMessageDuration);
        }
        newMessageText.text = "";

        if (!chatOpenWhenMessageArrived && !anim.GetBool("isOpen"))
        {
            notificationIcon.SetActive(true);
        }

        newMessageCo = null;
        yield return null;
    }

    public void Disconnect()
    {
        if (chatClient != null)
        {
            chatClient.Disconnect();
        }
    }

    void OnDisable()
    {
        Disconnect();
    }
}
