using Photon.Pun;
using UnityEngine;

/// <summary>
/// Fills in a network-spawned loot box from its instantiation data, whose layout is upgrade
/// rarities (byte[]), upgrade types (byte[]), upgrade effects (float[]), mod names (string[]),
/// shop item names (string[]) and shop item rarities (byte[]), then parents it under the player
/// ship's packages.
/// </summary>
public class LootBoxInstantiation : MonoBehaviour, IPunInstantiateMagicCallback
{
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] data = info.photonView.InstantiationData;

        LootBox lootBox = GetComponent<LootBox>();

        // A crate spawned without data starts empty.
        if (data != null && data.Length >= 6)
        {
            lootBox.AddLoot(data[0] as byte[], data[1] as byte[], data[2] as float[], data[3] as string[], data[4] as string[], data[5] as byte[]);
        }

        lootBox.ship = GameController.I.variables.playerShip;
        transform.parent = GameController.I.variables.playerShip.packagesParent;
    }
}
