using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

/// <summary>
/// Money of the four players, indexed by player id. The master client makes every change and sends
/// the new balance to the other clients, which only apply what they receive.
/// </summary>
public class WalletController : MonoBehaviour
{
    [Header("Debug")]
    [Tooltip("Current balance of each player")]
    [ReadOnly] [SerializeField] private int[] playerBalances = new int[4];
    [Tooltip("Money each player earned during the current mission (minigames fill it), paid out when the mission completes")]
    [ReadOnly] public int[] rewardsDuringMission = new int[4];

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;   // Receive raised Photon event
    }

    void Start()
    {
        // Earnings are cleared at every mission start and not on payout, so the mission complete
        // screen can still show them after the mission ends.
        if (GameController.I && GameController.I.missionC)
        {
            GameController.I.missionC.startMissionEvent.AddListener(ClearRewardsDuringMission);
        }

        // Debug mode gives every player the playtest starting balance, unless the run is resumed
        // from a save, whose balances come from the file.
        if (PlaytestController.I && PlaytestController.I.debugModeEnabled && PlaytestController.I.startingPlayerBalance > 0
            && !SaveController.I.autosaveController.currentlyLoadingFromSave)
        {
            for (int i = 0; i < playerBalances.Length; i++)
            {
                SetPlayerBalance(i, PlaytestController.I.startingPlayerBalance);
            }
        }
    }

    public int GetPlayerBalance(int playerId)
    {
        if (playerId < 0 || playerId >= playerBalances.Length)
        {
            Debug.LogError("Trying to get balance of unknown player id: " + playerId);
            return 0;
        }

        return playerBalances[playerId];
    }

    /// <summary>
    /// Takes the new absolute balance. Only the master client changes balances; a call on any other
    /// client is ignored, since the master makes the same change and sends it.
    /// </summary>
    public void SetPlayerBalance(int playerId, int newBalance)
    {
        if (!PhotonNetwork.IsMasterClient) { return; }

        if (playerId < 0 || playerId >= playerBalances.Length)
        {
            Debug.LogError("Trying to set balance of unknown player id: " + playerId);
            return;
        }

        // Applied locally first because RaiseEvent with default options does not deliver the
        // event back to the sender.
        SetPlayerBalanceFromEvent((byte)playerId, newBalance);

        object[] content = new object[] { (byte)playerId, newBalance };
        PhotonNetwork.RaiseEvent(NetworkingController.I.setPlayerWallet, content, RaiseEventOptions.Default, SendOptions.SendReliable);
    }

    public int GetTotalBalanceForAllPlayers()
    {
        int total = 0;
        for (int i = 0; i < playerBalances.Length; i++)
        {
            total += playerBalances[i];
        }
        return total;
    }

    /// <summary>
    /// Returns a copy, so callers may change the array without touching the balances.
    /// </summary>
    public int[] GetAllPlayerBalances()
    {
        int[] allBalances = new int[playerBalances.Length];
        playerBalances.CopyTo(allBalances, 0);
        return allBalances;
    }

    /// <summary>
    /// Pays each player what the mission complete screen shows: an even share of the mission's
    /// complete reward when the mission splits it, otherwise what that player earned during the
    /// mission.
    /// </summary>
    public void CalculateMissionRewards(Mission mission)
    {
        if (mission == null || !PhotonNetwork.IsMasterClient) { return; }

        PlayerController[] players = GameController.I.variables.players;

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] == null) { continue; }

            int playerId = players[i].playerId;
            int reward;

            if (mission.splitMissionRewardEvenly)
            {
                // Example: a 1000 reward split between 3 active players gives each 333.
                reward = Mathf.RoundToInt((float)mission.missionCompleteReward / GameController.I.variables.activePlayerCount);
            }
            else
            {
                reward = playerId >= 0 && playerId < rewardsDuringMission.Length ? rewardsDuringMission[playerId] : 0;
            }

            if (reward != 0)
            {
                SetPlayerBalance(playerId, GetPlayerBalance(playerId) + reward);
            }
        }
    }

    void ClearRewardsDuringMission()
    {
        for (int i = 0; i < rewardsDuringMission.Length; i++)
        {
            rewardsDuringMission[i] = 0;
        }
    }

    // Applied by the master directly and by the other clients from the event
    void SetPlayerBalanceFromEvent(byte playerId, int newBalance)
    {
        if (playerId >= playerBalances.Length)
        {
            Debug.LogError("Balance received for unknown player id: " + playerId);
            return;
        }

        playerBalances[playerId] = newBalance;

        // Update the player's HUD balance
        if (GameController.I &&
            GameController.I.variables &&
            GameController.I.variables.hud &&
            playerId < GameController.I.variables.hud.playerPanels.Length &&
            GameController.I.variables.hud.playerPanels[playerId] != null)
        {
            GameController.I.variables.hud.playerPanels[playerId].SetBalanceText(playerId);
        }
    }

    // Event Receivers
    // This receives a balance from the master client, and sets it for our current client
    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.setPlayerWallet)
        {
            object[] data = obj.CustomData as object[];
            // Any payload with the wrong shape or types is ignored.
            if (data != null &&
                data.Length >= 2 &&
                data[0] is byte playerId &&
                data[1] is int newBalance)
            {
                SetPlayerBalanceFromEvent(playerId, newBalance);
            }
        }
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
