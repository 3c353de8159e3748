/*
 * Holds the sector mod assets by role. On first read, allSectorMods reflects over the public
 * fields and collects each non-null SectorMod or direct subclass.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public class SectorModList : MonoBehaviour
{
    public List<SectorMod> _allSectorMods = new List<SectorMod>();
    [Header("Enemy Loadout Mods")]
    public SectorMod shieldMod;
    public SectorMod turretMod;
    public SectorMod bombLauncherMod;
    [Header("Enemy Ship Mods")]
    public SectorMod damageMod;
    public SectorMod healthMod;
    public SectorMod crewMod;
    public SectorMod moveSpeedMod;
    public SectorMod gunArmorMod;
    [Header("Map Mods")]
    public SectorMod survivalMod;
    public SectorMod mapSizeMod;
    [Header("Other Mods")]
    public SectorMod randomMod;

    public List<SectorMod> allSectorMods
    {
        get
        {
            // Reflection runs only while the cached list is empty. A list filled in the inspector
            // is returned as it is; if no mods are found, the scan repeats on every read.
            if (_allSectorMods.Count <= 0)
            {
                FieldInfo[] fields = this.GetType().GetFields();
                List<SectorMod> mods = new List<SectorMod>();

                for (int i = 0; i < fields.Length; i++)
                {
                    var item = fields[i].GetValue(this);

                    if (item != null)
                    {
                        // A subclass of a subclass fails this check and is left out; the list
                        // field itself is skipped by its type.
                        if (item.GetType() == typeof(SectorMod) || item.GetType().BaseType == typeof(SectorMod))
                        {
                            SectorMod mod = item as SectorMod;
                            mods.Add(mod);
                        }
                    }
                }

                _allSectorMods = mods;
            }

            return _allSectorMods;
        }
    }
}
