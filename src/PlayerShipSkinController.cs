/*
 * Applies the ship skin named in the current Photon room's "skin" property when the object starts.
 * The name is matched against the asset names in possibleSkins, and SetSkin passes the chosen skin
 * to every ShipMaterialSwapper under this object.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerShipSkinController : MonoBehaviour
{
    [SerializeField] ShipSkin[] possibleSkins;

    [Header("Debug")]
    [ReadOnly] public ShipSkin currentSkin;

    

	private void Start()
	{
        if (PhotonNetwork.CurrentRoom != null)
		{
            var hash = PhotonNetwork.CurrentRoom.CustomProperties;

            if (hash != null)
            {
                object value = null;
                // No room, no property table or no "skin" entry leaves the ship's materials
                // unchanged.
                hash.TryGetValue("skin", out value);
                if (value != null)
                {
                    string skinName = (string)value;
                    ShipSkin skin = GetSkinFromName(skinName);
                    SetSkin(skin);
                }
            }
        }
    }

    private ShipSkin GetSkinFromName(string skinName)
	{
        // An empty name, like an unmatched one, returns null, which SetSkin ignores.
        if (skinName == "")
		{
            return null;
		}

        for (int i = 0; i < possibleSkins.Length; i++)
		{
            if (possibleSkins[i].name == skinName)
			{
                return possibleSkins[i];
			}
		}
        return null;
	}

    public void SetSkin(ShipSkin skin)
    {
        if (skin == null)
        {
            return;
        }

        ShipMaterialSwapper[] shipSwappers = null;
        // Passing true includes swappers on inactive children, so parts that are hidden now still
        // get the skin.
        shipSwappers = GetComponentsInChildren<ShipMaterialSwapper>(true);
        if (shipSwappers.Length > 0)
        {
            for (int i = 0; i < shipSwappers.Length; i++)
            {
                shipSwappers[i].SwapMaterials(skin);
            }
        }

        // currentSkin is only updated when a non-null skin was applied.
        currentSkin = skin;
    }
}
