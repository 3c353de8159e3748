/*
 * Lets a player pay a fixed price once to refill a shop's gun slot and two interactable slots with
 * new random picks. The client that owns the using player charges a radial by holding interact.
 * When the radial fills, RerollShop picks replacement items and broadcasts them, with the using
 * character's view ID, to all clients. Each client then resolves the player, hands the names to
 * the slots, plays effects and locks the reroller, while only the master client deducts money.
 * Interaction is also refused while carrying a package, when the balance is short, in demo mode,
 * or after one reroll.
 */
using FMODUnity;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopReroller : Interactable
{
    [Header("Shop Reroller")]
    [SerializeField] float chargeDuration = 1.5f;
    [SerializeField] int price = 100;
    [SerializeField] Image chargeRadial;

    [SerializeField] Transform infoPanelPosition;
    [SerializeField] GameObject infoPanel;

    [SerializeField] ShopSlot gunSlot;
    [SerializeField] ShopSlot intSlot1;
    [SerializeField] ShopSlot intSlot2;

    [Header("SFX")]
    [EventRef][Tooltip("Sound played when a money deposited")] public string rerollSound;

    [Header("Debug")]
    [ReadOnly][SerializeField] bool shopHasBeenRerolled;

    //Components
    Camera cam;

    public override void OnEnable()
    {
        base.OnEnable();

        cam = Camera.main;
    }

    public override void Update()
    {
        base.Update();

        if (state == State.inUse && playerInput && playerInput.inputEnabled)
        {
            //Charge radial 
            if (playerInput.player.photonView.IsMine && playerInput.interactHold && currentChargePercent < 1)
            {
                // Charge grows by the share of chargeDuration that elapsed this frame. With 1.5 s
                // at 60 fps each frame adds about 0.011, so the radial fills after about 90 frames
                // of holding. Releasing the button, or running on a client that does not own the
                // player, resets it to zero in the else branch.
                currentChargePercent += Time.deltaTime / chargeDuration;
                chargeRadial.fillAmount = currentChargePercent;
                
                if (currentChargePercent >= 1)
                {
                    RerollShop();
                }
            }
            else
            {
                currentChargePercent = 0;
                chargeRadial.fillAmount = currentChargePercent;
            }
        }
    }

    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);

        if (player.packageBeingCarried)
        {
            canInteract = false;
        }

        if (GameController.I.walletC.GetPlayerBalance(player.playerId) < price)
        {
            canInteract = false;
        }

        if (DemoController.I.demoModeEnabled)
        {
            canInteract = false;
        }

        if (shopHasBeenRerolled)
        {
            canInteract = false;
        }

        return canInteract;
    }

    private void RerollShop()
    {
        currentChargePercent = 0;
        chargeRadial.fillAmount = currentChargePercent;

        //Give it's current guns back to the old pool
        ShopItem oldShopGunItem = gunSlot.GetStartingItem();
        // GetStartingItem draws a random item of each slot's type that no sibling slot currently
        // shows, so a slot can get its own current item again. The names go into a fixed two-entry
        // array, and an entry stays null when its pick fails.
        string[] oldShopIntItems = new string[2];

        ShopItem oldShopIntItem1 = intSlot1.GetStartingItem();
        if (oldShopIntItem1) oldShopIntItems[0] = oldShopIntItem1.name;

        // Both picks check the slots' current items, so the second can match the first: it then
        // keeps what it has.
        ShopItem oldShopIntItem2 = intSlot2.GetStartingItem();
        if (oldShopIntItem2 && oldShopIntItem2 != oldShopIntItem1) oldShopIntItems[1] = oldShopIntItem2.name;

        //Get new items for the slots
        int characterViewId = -1;
        // Without a using character the ID stays -1, and every receiver logs an error and changes
        // nothing.
        if (characterUsingObject != null)
        {
            characterViewId = characterUsingObject.photonView.ViewID;
        }
        // A gun slot with nothing available sends null, like the interactable entries.
        photonView.RPC(nameof(RerollShopSynced), RpcTarget.All, characterViewId, oldShopGunItem ? oldShopGunItem.name : null, oldShopIntItems);
    }

    /// <summary>
    /// Runs on every client. Slots are updated through UpdateCurrentItem, which broadcasts only
    /// from the client owning that slot's view, so each slot's new contents reach everyone once. A
    /// name that resolves to no item leaves its slot as it was.
    /// </summary>
    [PunRPC]
    void RerollShopSynced(int playerPhotonID, string newGun, string[] newInteractables)
    {
        PlayerController player = null;
        if (playerPhotonID >= 0)
        {
            PhotonView view = PhotonView.Find(playerPhotonID);
            if (view)
            {
                player = view.GetComponent<PlayerController>();
            }
        }

        if (player == null)
        {
            Debug.LogError("Trying to reroll shop, no player detected");
            return;
        }

        //Consume money (only master client keeps track of money)
        if (PhotonNetwork.IsMasterClient)
        {
            GameController.I.walletC.SetPlayerBalance(player.playerId, GameController.I.walletC.GetPlayerBalance(player.playerId) - price);
        }

        //Update slots
        ShopItem newShopGunItem = GameController.I.shopC.GetShopItemFromName(newGun);
        if (newShopGunItem != null)
        {
            gunSlot.UpdateCurrentItem(newShopGunItem);
        }

        ShopItem newShopIntItem1 = GameController.I.shopC.GetShopItemFromName(newInteractables[0]);
        if (newShopIntItem1 != null)
        {
            intSlot1.UpdateCurrentItem(newShopIntItem1);
        }

        ShopItem newShopIntItem2 = GameController.I.shopC.GetShopItemFromName(newInteractables[1]);
        if (newShopIntItem2 != null)
        {
            intSlot2.UpdateCurrentItem(newShopIntItem2);
        }

        //Effects on interactable
        gunSlot.rerollParticleFX.Play();
        intSlot1.rerollParticleFX.Play();
        intSlot2.rerollParticleFX.Play();

        AudioController.I.PlayOneShot(rerollSound, transform, Ship.Type.none);

        if (player.moneyParticles)
        {
            player.moneyParticles.Play();
        }

        // Set on every client, so PlayerCanInteract refuses any later reroll; nothing here clears
        // it.
        shopHasBeenRerolled = true;
        Deactivate();
    }

    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            // Re-anchors the screen-space info panel on each physics step to infoPanelPosition,
            // projected through the main camera cached in OnEnable, so the panel follows camera
            // movement.
            infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, infoPanelPosition.position);
            infoPanel.SetActive(true);
        }
    }

    public override void OnTriggerExit(Collider collision)
    {
        base.OnTriggerExit(collision);

        if (collision.gameObject.CompareTag("Player"))
        {
            infoPanel.SetActive(false);
        }
    }
}
