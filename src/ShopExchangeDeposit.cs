/*
 * Lets a player pay money from their wallet into the linked ShopExchangeWithdraw, refusing
 * interaction while the player carries a package or has a balance of zero or less. When the synced
 * change to in use arrives, the amount is capped at the balance and taken from the wallet on the
 * master client only. It is then added to the withdraw side, with sound and particles, before the
 * deposit deactivates. An amount panel follows a fixed anchor while a Player-tagged collider stays
 * in the trigger.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using FMODUnity;

public class ShopExchangeDeposit : Interactable
{
    [Header("Deposit")]
    [SerializeField] private ShopExchangeWithdraw withdraw = null;
    [SerializeField] private Transform depositAmountPanelPosition = null;
    [SerializeField] private GameObject depositAmountPanel = null;
    [SerializeField] private int defaultDepositAmount = 50;

    [Header("SFX")]
    [Tooltip("Sound played when a money deposited")]
    [EventRef] public string depositSound;

    private Camera cam;

    public override void OnEnable()
    {
        base.OnEnable();
        cam = Camera.main;
    }

    public override bool PlayerCanInteract(PlayerController player)
    {
        bool playerCanInteract = base.PlayerCanInteract(player);

        if (player.packageBeingCarried)
        {
            playerCanInteract = false;
        }

        if(GameController.I.walletC.GetPlayerBalance(player.playerId) <= 0)
        {
            playerCanInteract = false;
        }

        return playerCanInteract;
    }
    
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        // Runs on each client that receives the RPC; a negative view id carries no character, so
        // only a real character entering in use makes a deposit.
        if (toStateIndex == (byte)State.inUse && characterPhotonViewId >= 0)
        {
            PlayerController player = PhotonView.Find(characterPhotonViewId).GetComponent<PlayerController>();

            int depositAmount = defaultDepositAmount;

            int playerStartingBalance = GameController.I.walletC.GetPlayerBalance(player.playerId);
            // Caps the deposit at the balance: with 30 in the wallet and the default of 50, 30 is
            // deposited.
            if (playerStartingBalance < depositAmount)
            {
                depositAmount = playerStartingBalance;
            }

            // Remove cash from player wallet
            if (PhotonNetwork.IsMasterClient) {
                GameController.I.walletC.SetPlayerBalance(player.playerId, GameController.I.walletC.GetPlayerBalance(player.playerId) - depositAmount);
            }

            // Unlike the wallet change, this runs on every client that receives the RPC.
            withdraw.DepositFunds(depositAmount);

            AudioController.I.PlayOneShot(depositSound, transform, Ship.Type.none);

            if (player.moneyParticles)
            {
                player.moneyParticles.Play();
            }

            Deactivate();
        }

    }

    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            // Repositioned on every trigger-stay tick so the panel keeps tracking the anchor's
            // screen point.
            depositAmountPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, depositAmountPanelPosition.position);
            depositAmountPanel.SetActive(true);
        }
    }

    public override void OnTriggerExit(Collider collision)
    {
        base.OnTriggerExit(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            depositAmountPanel.SetActive(false);
        }
    }
}
