/*
 * Credits a fixed payout to the player holding this package when IncineratePackage is called.
 * Nothing happens without a holder, and the wallet changes only on the Photon master client and
 * only when the holder is a PlayerController.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class PackageIncinerationReward : MonoBehaviourPun
{
    [Tooltip("How much money the player will receive if the package is incinerated")]
    [SerializeField] private int incinerationPayout = 10;

    [Tooltip("Sound that plays when a package is incinerated")]
    [EventRef][SerializeField] private string incinerationPayoutSound = "";

    private Package _package;
    private Package package
    {
        get
        {
            if(_package == null)
            {
                _package = GetComponent<Package>();
            }
            return _package;
        }
    }

    public void IncineratePackage()
    {
        if (!package.characterHoldingPackage) { return; }

        if (PhotonNetwork.IsMasterClient)
        {
            if (package.characterHoldingPackage is PlayerController player)
            {
                // Reads the balance and writes it back raised by the payout, so 40 becomes 50 with
                // the default of 10.
                GameController.I.walletC.SetPlayerBalance(player.playerId, GameController.I.walletC.GetPlayerBalance(player.playerId) + incinerationPayout);
            }
        }
    }
}
