/*
 * Runs on each client that creates a networked shop item package. It rebuilds the package's
 * InteractableStats from seven fixed instantiation entries and reads an optional eighth entry, a
 * landing point index. The stats and rarity are set before shopItem, because the shopItem setter
 * reads them to build the display. The package then flies to the landing point if one is given,
 * and is reparented under the ship's packages parent.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class ShopItemPackageInstantiation : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    // Called when the object is created on the Photon network
    public void OnPhotonInstantiate(PhotonMessageInfo info){
        // With no data, no setup happens and the package keeps its defaults.
        object[] instantiationData = info.photonView.InstantiationData;

        if(instantiationData == null){
            return;
        }

        // Base instantiation
        string interactableName = (string)instantiationData[0];
        byte rarity = (byte)instantiationData[1]; // using Upgrade.Rarity
        int maxHealth = (int)instantiationData[2];
        byte capacity = (byte)instantiationData[3];
        float cooldown = (float)instantiationData[4];
        float damage = (float)instantiationData[5];
        byte armor = (byte)instantiationData[6];

        // Optional instantiation - index of landing pad upgrade is placed at
        int landingPointIndex = -1;
        if(instantiationData.Length > 7){
            // The index arrives as a byte (0–255); -1 means no flight.
            landingPointIndex = (byte)instantiationData[7];
        }

        ShopItem shopItem = GameController.I.shopC.GetShopItemFromName(interactableName);
        // Fresh stats are built from the prefab name and rarity, then overwritten with the sent
        // values so every client shows the same numbers.
        InteractableStats interactableStats = InteractableStats.CreateInteractableStatsInstance(shopItem.interactablePrefab.name, (Upgrade.Rarity)rarity, true);
        interactableStats.maxHealth = maxHealth;
        interactableStats.capacity = capacity;
        interactableStats.cooldown = cooldown;
        interactableStats.damage = damage;
        interactableStats.armor = armor;

        ShopItemPackage shopItemPackage = GetComponent<ShopItemPackage>();
        shopItemPackage.interactableStats = interactableStats;
        shopItemPackage.shopItemRarity = (Upgrade.Rarity)rarity;
        // Must come last of these three, because the setter reads interactableStats and
        // shopItemRarity.
        shopItemPackage.shopItem = shopItem;

        // if an index is specified, then fly this upgrade to its position
        if(landingPointIndex >= 0){
            PackageFlyToDestination packageFlyToDestination = GetComponent<PackageFlyToDestination>();
            Transform landingPoints = GameController.I.variables.upgradeLandingPointParent;
            // The index selects a child of the landing point parent.
            packageFlyToDestination.targetDestination = landingPoints.GetChild(landingPointIndex);
            packageFlyToDestination.flyToDestination = true;
        }

        transform.parent = GameController.I.variables.playerShip.packagesParent;       
    }
}
