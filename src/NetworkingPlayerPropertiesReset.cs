/*
 * On Start, sets the local Photon player's "hasLoadedGameScene" and "inGameScene" properties to
 * null, which Photon treats as removing those keys.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class NetworkingPlayerPropertiesReset : MonoBehaviour
{
    ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

    private void Start()
    {

        customProperties = new ExitGames.Client.Photon.Hashtable()
        {
            {"hasLoadedGameScene", null },
            {"inGameScene", null }
        };
        PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
    }
}
