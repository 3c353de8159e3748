/*
 * Keeps a pooled money balance at the shop that one player collects by interacting with it.
 * DepositFunds raises the balance, and every write to currentBalance also refreshes the amount
 * label and the contents indicator. A player can't interact while carrying a package or while the
 * balance is zero or below. When the synced state change enters inUse, the master client credits
 * the balance to that player's wallet, each client plays the effects, and the balance then resets
 * to zero. While a player stays in the trigger, the amount panel follows a world anchor projected
 * to the screen.
 */
using UnityEngine;
using Photon.Pun;
using TMPro;
using FMODUnity;

public class ShopExchangeWithdraw : Interactable
{
    [Header("Withdraw")]
    [SerializeField] GameObject contentsIndicator; // Indicates if funds are available
    [SerializeField] ParticleSystem withdrawParticles;

    [SerializeField] Transform withdrawAmountPanelPosition;
    [SerializeField] GameObject withdrawAmountPanel;
    [SerializeField] TMP_Text withdrawAmountText;

    [SerializeField] string withdrawLocalKey = "withdraw_header";

    [Header("SFX")]
    [Tooltip("Sound played when a money withdrawn"), EventRef] public string withdrawSound;

    [Header("Withdraw Debug")]
    [Tooltip("How much is currently available to withdraw")]
    [SerializeField, ReadOnly] int _currentBalance;

    /// <summary>
    /// Cached in OnEnable and used to project the panel anchor into screen space.
    /// </summary>
    Camera cam;

    public override void OnEnable(){
        base.OnEnable();

        cam = Camera.main;
    }

    public override bool PlayerCanInteract(PlayerController player){
        bool wasInteractable = base.PlayerCanInteract(player);

        // by default player can interact as long as they're within radius
        if(player.packageBeingCarried){
            wasInteractable = false;
        }

        // do not allow interaction if there's no money available
        if(currentBalance <= 0){
            wasInteractable = false;
        }

        return wasInteractable;
    }

    [PunRPC]
    // Special case override for shop withdraw to give balance to the player
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex){
        // Each client that receives the RPC runs this body, so anything outside the master-client
        // check happens on every client.
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        if(toStateIndex == (byte)State.inUse){
            PlayerController character = null;

            if(characterPhotonViewId >= 0){
                character = PhotonView.Find(characterPhotonViewId).GetComponent<PlayerController>();
            }

            // reward money, only on server
            if(PhotonNetwork.IsMasterClient){
                // Only the master client writes wallets, so the credit is applied once: a wallet
                // of 50 with a balance of 30 becomes 80.
                GameController.I.walletC.SetPlayerBalance(character.playerId, GameController.I.walletC.GetPlayerBalance(character.playerId) + currentBalance);
            }
            
            if(withdrawParticles){withdrawParticles.Play();}
            if(character.moneyParticles){character.moneyParticles.Play();}

            AudioController.I.PlayOneShot(withdrawSound, this.transform, Ship.Type.none);

            // The reset must follow the credit, which reads currentBalance. Setting zero also
            // hides the indicator through the setter.
            currentBalance = 0;
            Deactivate();
        }
    }

    public int currentBalance{
        get{
            return _currentBalance;
        }
        set{
            _currentBalance = value;
            // Builds the label as the uppercased localized header followed by " $" and the
            // balance, so a balance of 30 shows the header then "$30".
            withdrawAmountText.text = LocalizationController.I.GetLocalizedValue(withdrawLocalKey).ToUpper() + " $" + _currentBalance.ToString();
            if(currentBalance <= 0){
                ToggleContentsIndicator(false);
            }
            else{
                ToggleContentsIndicator(true);
            }
        }
    }

    public void DepositFunds(int amount){
        // Zero and negative amounts are ignored, so deposits can only raise the balance.
        if(amount <= 0){return;}

        currentBalance += amount;
    }

    void ToggleContentsIndicator(bool on){
        if(contentsIndicator){
            contentsIndicator.SetActive(on);
        }
    }

    public override void OnTriggerStay(Collider collision){
        base.OnTriggerStay(collision);

        // The indicator is only active while the balance is above zero, so the panel shows only
        // when there is money. Any other collider staying in the trigger takes the else branch and
        // hides the panel.
        if(collision.gameObject.CompareTag("Player") && contentsIndicator.activeInHierarchy){
            // Converts the anchor's world position to screen pixels for the overlay panel.
            withdrawAmountPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, withdrawAmountPanelPosition.position);
            withdrawAmountPanel.SetActive(true);
        }
        else{
            withdrawAmountPanel.SetActive(false);
        }
    }

    public override void OnTriggerExit(Collider collision){
        base.OnTriggerExit(collision);
        
        if(collision.gameObject.CompareTag("Player")){
            withdrawAmountPanel.SetActive(false);
        }
    }
}
