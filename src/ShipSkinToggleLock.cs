/*
 * Empty marker that ShipSkinDropdown.LockSkins activates on locked skin toggles.
 */
using UnityEngine;

public class ShipSkinToggleLock : MonoBehaviour
{
}
