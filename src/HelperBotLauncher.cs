/*
 * A launcher that keeps a list of helper bots and charges a battery while at least one of them is
 * docked. The master client spawns a bot on Start and after repair, and destroys the bots when the
 * launcher breaks. Docking and dispensing go through RPCs so every client updates the list and the
 * charge together. A bot leaving the dock empties the charge and may trigger a replacement spawn,
 * while a bot docking beside an already docked one is removed. Bots read currentChargePercent to
 * decide when they may leave.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class HelperBotLauncher : Interactable
{
    #region Bots
    [Header("Debug")]
    public List<HelperBot> helperBots = new List<HelperBot>();

    public GameObject botPrefab;
    [Tooltip("Where bots will spawn")] public Transform botPosition;
    [Tooltip("The parent gameobject that bots are spawned into")] public Transform botParent;
    [SerializeField] Battery battery;
    #endregion

    #region Packages
    [Header("Dispenser Package")]
    public GameObject packagePrefab;
    [SerializeField] GameObject dispenserObject;
    #endregion

    public override void Start()
    {
        base.Start();

        InstantiateBot();
    }

    public override void Update()
    {
        base.Update();

        // The dispenser is shown again once the battery is full, and DispensePackageSynced hides
        // it.
        if(currentChargePercent >= 1)
        {
            dispenserObject.SetActive(true);
        }

        bool shouldCharge = false;

        // if at least one bot is docked, we start to charge
        if(helperBots.Count > 0)
        {
            for (int i = 0; i < helperBots.Count; i++)
            {
                if (helperBots[i].isDocked)
                {
                    shouldCharge = true;
                    break;
                }
            }  
        }

        if(shouldCharge)
        {
            // Charge rises by deltaTime over the upgrade cooldown and stops at 1. A 20 second
            // cooldown fills an empty battery in 20 seconds.
            currentChargePercent = Mathf.Clamp(currentChargePercent + Time.deltaTime / interactableUpgrade.cooldown, 0f, 1f);
        }

        // The battery display updates every frame, whether or not it is charging.
        battery.UpdateBatteryCharge(currentChargePercent);
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();
        InstantiateBot();
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();
        DestroyBots();
    }

    #region Bots
    void InstantiateBot()
    {
        // Only the master client spawns bots. InstantiateRoomObject creates each bot as a room
        // object for all clients.
        if (!PhotonNetwork.IsMasterClient)
            return;

        // this will get passed along with InstantiateRoom, so they will have the info upon their creation
        int shipID = -1;
        if (ship)
        {
            shipID = ship.photonView.ViewID;
        }
        int launcherID = photonView.ViewID;

        // The order must match HelperBotInstantiation, which reads index 0 as the ship ID and
        // index 1 as the launcher ID.
        object[] instantiationInfo = new object[] { shipID, launcherID };

        GameObject botComponent = PhotonNetwork.InstantiateRoomObject(botPrefab.name, botPosition.position, botPosition.rotation, 0, instantiationInfo);
        HelperBot helperBot = botComponent.GetComponent<HelperBot>();

        // they start out docked on instantiation
        ToggleBotDocked(true, helperBot, false);
    }

    /// <summary>
    /// Marks a helper bot as docked and ready for use (or un-docked and occupied / destroyed)
    /// </summary>
    public void ToggleBotDocked(bool isDocked, HelperBot bot, bool refillBattery)
    {
        // Only the launcher's owner broadcasts a docking change. A null bot is sent as -1, which
        // every receiver rejects with an error.
        if (!photonView.IsMine)
            return;

        int botID = -1;
        if (bot)
        {
            botID = bot.photonView.ViewID;
        }
        else
        {
            Debug.LogError("Trying to dock a null bot");
        }

        photonView.RPC("ToggleBotDockedSynced", RpcTarget.All, isDocked, botID, refillBattery);
    }
    [PunRPC]
    void ToggleBotDockedSynced(bool isDocked, int botPhotonID, bool refillBattery)
    {
        HelperBot bot = null;
        if (botPhotonID >= 0)
        {
            bot = PhotonView.Find(botPhotonID).GetComponent<HelperBot>();
        }

        if(bot == null)
        {
            Debug.LogError("No bot synced for helper bot docking");
            return;
        }

        if(isDocked)
        {
            // if the other bot is also docked, we don't need to store both of them
            bool otherBotIsDocked = false;
            if(helperBots.Count > 0)
            {
                for (int i = 0; i < helperBots.Count; i++)
                {
                    if (helperBots[i] != bot && helperBots[i].isDocked)
                    {
                        otherBotIsDocked = true;
                        break;
                    }
                }
            }       

            // Keeps a single docked bot. The arriving bot leaves the list on every client and the
            // master client destroys it, while the refill below still applies.
            if(otherBotIsDocked)
            {
                helperBots.Remove(bot);
                if (PhotonNetwork.IsMasterClient)
                {
                    PhotonNetwork.Destroy(bot.gameObject);
                }
            }
            
            // A refill sets the battery straight to full, so the remaining docked bot can leave at
            // once.
            if(refillBattery)
            {
                currentChargePercent = 1;
                battery.UpdateBatteryCharge(currentChargePercent);
            }
        }
        else
        {
            // Any bot leaving empties the battery, so the next departure waits for a full
            // recharge.
            currentChargePercent = 0;
            battery.UpdateBatteryCharge(currentChargePercent);

            // this means we have no docked bots left - spawn in a new one if our capacity allows
            if (PhotonNetwork.IsMasterClient && interactableUpgrade.capacity > helperBots.Count)
            {
                // With capacity 2 and one listed bot, a second bot is spawned. With capacity 1 and
                // one listed bot, nothing spawns.
                InstantiateBot();
            }
        }
    }
    #endregion

    #region Package Dispensing
    public void DispensePackage(HelperBot botCollectingPackage)
    {
        // Below full charge nothing is dispensed and an error is logged instead.
        if(currentChargePercent < 1)
        {
            Debug.LogError("Trying to dispense package from bot launcher without being fully charged");
            return;
        }

        int collectingPhotonID = -1;
        if (botCollectingPackage != null)
        {
            collectingPhotonID = botCollectingPackage.photonView.ViewID;
        }

        photonView.RPC("DispensePackageSynced", RpcTarget.All, collectingPhotonID);
    }

    [PunRPC]
    void DispensePackageSynced(int botCollectingPhotonID)
    {
        // Only the master client creates the package and hands it to the bot. Every client still
        // resets the charge and hides the dispenser below.
        if (PhotonNetwork.IsMasterClient && packagePrefab != null)
        {
            HelperBot botCollectingPackage = null;
            if (botCollectingPhotonID >= 0)
            {
                botCollectingPackage = PhotonView.Find(botCollectingPhotonID).GetComponent<HelperBot>();
            }
            else
            {
                Debug.LogError("Bot launcher trying to dispense package but no bot collecting");
                return;
            }

            int shipID = -1;
            if (ship)
            {
                shipID = ship.photonView.ViewID;
            }
            // The package receives only the ship ID as its instantiation data.
            object[] instantiationInfo = new object[] { shipID };

            GameObject packageObject = PhotonNetwork.InstantiateRoomObject(packagePrefab.name, dispenserObject.transform.position, dispenserObject.transform.rotation, 0, instantiationInfo);
            Package package = packageObject.GetComponent<Package>();

            package.Pickup(botCollectingPackage);
        }

        currentChargePercent = 0;
        battery.UpdateBatteryCharge(currentChargePercent);
        dispenserObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Every caller clears its own list, but only the master client destroys the bot objects under
    /// botParent.
    /// </summary>
    void DestroyBots()
    {
        helperBots.Clear();

        if (!PhotonNetwork.IsMasterClient)
            return;

        // destroy all bots parented to this launcher
        if (botParent.childCount > 0)
        {
            foreach (Transform child in botParent)
            {
                PhotonNetwork.Destroy(child.gameObject);
            }
        }
    }
}
