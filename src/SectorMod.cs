/*
 * Data asset for one sector mod, holding localization keys, a bonus flag and a modifier. It counts
 * as active only while it is the sector controller's current mod.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Sector Mods/Sector Mod")]
public class SectorMod : ScriptableObject
{
    [Tooltip("Key used to lookup mod's name in localization table")]
    [SerializeField]
    private string _nameKey = "";

    [Tooltip("Key used to lookup mod's description in localization table")]
    [SerializeField]
    private string _descriptionKey = "";

    [Tooltip("Is this sector mod beneficial to the player rather than to enemies")]
    public bool isBonusMod = false;

    [Tooltip("The numeric impact of this mod on whatever stat it affects")]
    [SerializeField]
    protected float _modifierPercent = 1;

    public string nameKey
    {
        get
        {
            return _nameKey;
        }
    }

    public string descriptionKey
    {
        get
        {
            return _descriptionKey;
        }
    }

    public bool CheckIfActive()
    {
        if (GameController.I == null)
        {
            return false;
        }

        bool active = false;
        if (GameController.I.sectorC.currentlyActiveMod == this)
        {
            active = true;
        }

        return active;
    }

    /// <summary>
    /// An inactive mod returns 1, a neutral factor. A mod set to 1.25 yields 1.25 only while it is
    /// current.
    /// </summary>
    public float GetModifierPercent()
    {
        if (!CheckIfActive())
        {
            return 1;
        }

        return _modifierPercent;
    }
}
