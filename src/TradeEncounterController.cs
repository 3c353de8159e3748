/*
 * On the master client at start, charges the players for the item chosen in the HUD trade dialogue
 * and grants it. The price for the chosen rarity is cut by the trade panel's discount and rounded.
 * If the players' combined wallet covers it, DeductFunds spreads the cost over their balances.
 * Items whose slot type is none are skill upgrades: each player gains a skill point, sent with a
 * reliable Photon event, and each bot on the player ship levels up in that skill. Other items are
 * put into a loot box on the player ship. A success or failure sound plays either way.
 */
using UnityEngine;
using FMODUnity;
using Photon.Pun;
using MoreMountains.Tools;
using ExitGames.Client.Photon;
using Photon.Realtime;

public class TradeEncounterController : MonoBehaviourPun
{   
    [EventRef]
    public string purchaseSound;

    [EventRef]
    public string purchaseFailedSound;

    void Start()
    {
        if(!PhotonNetwork.IsMasterClient) return;

        if(GameController.I.variables.hud.dialoguePanel.chosenTradeItem == null)
        {
            Debug.LogError("Starting trade encounter with no chosen trade item");
            return;
        }

        ShopItem tradeItem = GameController.I.variables.hud.dialoguePanel.chosenTradeItem;
        Upgrade.Rarity tradeItemRarity = GameController.I.variables.hud.dialoguePanel.chosenTradeItemRarity;
        
        int actualPrice = tradeItem.GetPriceByRarity(tradeItemRarity);

        float discountPercent = GameController.I.variables.hud.dialoguePanel.tradeMessagePanel.GetComponent<TradeDialogueMessagePanel>().discountPercent;

        // discountPercent is a fraction. A price of 250 with 0.2 gives RoundToInt(200) = 200.
        int priceWithDiscount = Mathf.RoundToInt(actualPrice * (1f - discountPercent));

        // If the combined balance falls short, nothing is deducted or granted and only the failure
        // sound plays.
        if(GameController.I.walletC.GetTotalBalanceForAllPlayers() >= priceWithDiscount)
        {
            DeductFunds(priceWithDiscount);

            // A slot type of none marks skill items rather than installable upgrades.
            if(tradeItem.type == InteractableSlot.Type.none)
            {
                //give skill upgrade
                ExperienceController.SkillType skillType = ExperienceController.SkillType.gun;
                
                // skillItems[1] maps to move and skillItems[2] to repair. skillItems[0] and any
                // other item keep the gun default.
                if(tradeItem == GameController.I.shopC.skillItems[1]) skillType = ExperienceController.SkillType.move;
                else if(tradeItem == GameController.I.shopC.skillItems[2]) skillType = ExperienceController.SkillType.repair;

                foreach(PlayerController player in GameController.I.variables.players)
                {
                    if(player != null)
                    {
                        // The master applies the point locally, then raises the event with the
                        // player's view ID and the skill as a byte so the other clients can apply
                        // it too.
                        GameController.I.experienceC.GainASkillPoint(player.playerId, skillType);

                        object[] content = new object[] {player.photonView.ViewID, (byte)skillType}; 
                        PhotonNetwork.RaiseEvent(NetworkingController.I.playerAddSkillPoint, content, RaiseEventOptions.Default, SendOptions.SendReliable);

                        player.levelUpParticles.Play();
                    }

                }

                if(GameController.I.variables.playerShip && GameController.I.variables.playerShip.botController && GameController.I.variables.playerShip.botController.bots.Count > 0)
                {
                    for(int i = 0; i < GameController.I.variables.playerShip.botController.bots.Count; i++)
                    {
                        Bot thisBot = GameController.I.variables.playerShip.botController.bots[i];

                        if(thisBot)
                        {
                            BotExperience botExperience = thisBot.GetComponent<BotExperience>();

                            if(botExperience)
                            {
                                // Every bot on the player ship levels up in the same skill as the
                                // players.
                                botExperience.LevelUp(true, false, true, skillType);
                            }
                        }
                    }
                }
            }
            else
            {
                //spawn loot box with upgrade
                LootBoxController lootBoxController = GameController.I.variables.playerShip.GetComponent<LootBoxController>();

                string[] prefabNames = new string[] {tradeItem.name};
                byte[] rarities = new byte[] {(byte)tradeItemRarity};

                // Only the item's prefab name and rarity are passed, each as a one-element array.
                lootBoxController.SpawnOrFillLootBox(null, null, null, null, prefabNames, rarities, false);
            }

            AudioController.I.PlayOneShot(purchaseSound, this.transform, Ship.Type.playerShip);
        }
        else
        {
            AudioController.I.PlayOneShot(purchaseFailedSound, this.transform, Ship.Type.playerShip);
        }

    }

    void DeductFunds(int price)
    {
        //master client handles all wallet changes, rest are RPC'd
        if(!PhotonNetwork.IsMasterClient) return;

        // When the price exceeds the combined balance, all four player balances are set to 0 and
        // nothing is split.
        if(price > GameController.I.walletC.GetTotalBalanceForAllPlayers())
        {
            Debug.LogError("Purchased a trade item valued higher than total balance for all players");

            for(int i = 0; i < 4; i++)
            {
                GameController.I.walletC.SetPlayerBalance(i, 0);
            }

            return;
        }

        //Split the purchase price among all participating players
        int safety = 0;
        int totalToSpend = price;
        int[] availableBalances = GameController.I.walletC.GetAllPlayerBalances();
        // Four player slots are assumed, matching the loops over indices 0 to 3.
        int[] toSpendTotals = new int[4];

        // Each pass of this loop is one round of collecting shares. It stops when the price is
        // covered or after 100 rounds.
        while(totalToSpend > 0 && safety < 100)
        {
            safety++;

            // Example: 100 over 3 active players is ceil(33.3) = 34 each, the last share capped at
            // what is left (32); a player who can't cover a share pays what they have and later
            // rounds ask the others for more.
            int toSpendPerPlayer = Mathf.CeilToInt((float)totalToSpend / (float)GameController.I.variables.activePlayerCount);

            for(int i = 0; i < 4; i++)
            {
                // Players with no balance left are skipped, so their share falls to later rounds.
                if(availableBalances[i] <= 0) continue;
                // The cap stops a rounded-up share from taking more than what remains of the
                // price.
                toSpendPerPlayer = Mathf.Min(toSpendPerPlayer, totalToSpend);

                if(availableBalances[i] >= toSpendPerPlayer)
                {
                    toSpendTotals[i] += toSpendPerPlayer;
                    totalToSpend -= toSpendPerPlayer;
                    availableBalances[i] -= toSpendPerPlayer;
                }
                else
                {
                    toSpendTotals[i] += availableBalances[i];
                    totalToSpend -= availableBalances[i];
                    availableBalances[i] = 0;
                }
            }
        }

        if(safety >= 99) Debug.LogError("Trade encounter loop triggered safety"); 
        
        //Now that we have the deductions per player, deduct those from player balances
        for(int i = 0; i < toSpendTotals.Length; i++)
        {
            GameController.I.walletC.SetPlayerBalance(i, GameController.I.walletC.GetPlayerBalance(i) - toSpendTotals[i]);
        }
    }
}
