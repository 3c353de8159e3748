/*
 * Fills a UI Dropdown with ship skin preview sprites the first time the dropdown property is read.
 * While filling it, it notes which skins still need an unlocked reward. SelectSkin stores the
 * chosen skin. LockSkins disables the toggles of locked skins in the opened list.
 * SetDropdownToSkin forces a selection and freezes or unfreezes the control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class ShipSkinDropdown : MonoBehaviour
{
    [SerializeField]
    private ShipSkin[] skins = null;

    [Header("Debug"), ReadOnly]
    public ShipSkin currentlySelectedSkin = null;


    private Dropdown _dropdown = null;
    /// <summary>
    /// Every access also fills the options on first use, so code must go through this property
    /// rather than _dropdown.
    /// </summary>
    private Dropdown dropdown
    {
        get
        {
            if (_dropdown == null)
            {
                _dropdown = GetComponent<Dropdown>();
            }

            if(!isPopulated)
            {
                PopulateDropdown();
            }

            return _dropdown;
        }
    }

    List<int> indecesToLock = new List<int>();
    private bool isPopulated = false;

    /// <summary>
    /// Writes through _dropdown directly, because the property sets it just before calling here.
    /// </summary>
    private void PopulateDropdown()
    {
        _dropdown.options.Clear();
        indecesToLock.Clear();
        for (int i = 0; i < skins.Length; i++)
        {
            var dropdownItem = new Dropdown.OptionData(skins[i].previewSprite);
            _dropdown.options.Add(dropdownItem);

            bool unlockValid = true;

            // A skin with no required reward is always unlocked.
            if(skins[i].rewardRequiredToUnlock != null)
            {
                if(!AchievementController.I.CheckIfRewardUnlocked(skins[i].rewardRequiredToUnlock))
                {
                    unlockValid = false;
                }
            }

            if(!unlockValid)
            {
                indecesToLock.Add(i);
            }
        }

        isPopulated = true;
    }

    public void SelectSkin()
    {
        // Indexes into skins directly, so option order must match the skins array.
        int index = dropdown.value;
        if (skins.Length > index)
        {
            currentlySelectedSkin = skins[index];
        }
    }

    public void LockSkins()
    {
        if(indecesToLock.Count > 0)
        {
            // Takes the dropdown's last child as the open list; inactive toggles are included.
            Toggle[] allToggles = transform.GetChild(transform.childCount - 1).GetComponentsInChildren<Toggle>(true);
            for (int i = 0; i < indecesToLock.Count; i++)
            {
                // Toggle index is skin index plus one; for example, locked skin 2 maps to
                // toggles[3].
                int skinIndex = indecesToLock[i] + 1;
                if (allToggles.Length > skinIndex)
                {
                    allToggles[skinIndex].interactable = false;
                    allToggles[skinIndex].GetComponentInChildren<ShipSkinToggleLock>(true).gameObject.SetActive(true);
                }
            }
        }
    }

    public void SetDropdownToSkin(ShipSkin skin)
    {
        // A given skin is selected and the control is locked; null returns to the first skin and
        // makes it selectable again.
        if (skin != null)
        {
            int index = Array.IndexOf(skins, skin);
            dropdown.value = index;
            dropdown.interactable = false;
        }
        else
        {
            dropdown.value = 0;
            dropdown.interactable = true;
        }
    }
}
