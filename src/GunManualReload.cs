/*
 * Tracks how many bullets a gun has loaded and keeps its ammo displays in step. Reload destroys
 * the carried ammo package and then tells all clients to run ReloadSynced. ReloadSynced fills the
 * gun to capacity, applies the package mod's damage modifier and fire flag, and updates the
 * radials, barrel models and GunContinuousFire. Fire removes one bullet. For guns without
 * continuous fire, it also updates the radials and ejects the clip when the gun is empty.
 * CheckIfBeingReloaded decides whether a character's package may be loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using FMODUnity;

[RequireComponent(typeof(Gun))]
public class GunManualReload : MonoBehaviourPun
{
    [Header("Projectile Inventory")]
    [Tooltip("How many bullets of the current type are loaded")]
    public int currentBulletCount;
    [Tooltip("The gameobjects that light up to indicate bullet inventory")]
    [SerializeField] private MeshRenderer[] bulletCountMaterials;
    [Tooltip("Whether or not the gameobject of the bulletCountMaterials will be disabled when out of inventory (e.g. rocket launcher has rockets in it)")]
    [SerializeField] private bool disableBulletCountGOs;
    [Tooltip("Whether or not the bulletCountGOs will be disabled based on how many total bullets the gun can hold")]
    [SerializeField] private bool disableMaxBulletCountGOs;
    [Tooltip("The radial image on the gun based showing ammo level")]
    public Image ammoRadial;
    [Tooltip("No ammo tooltip that appears when the gun needs to be reloaded")]
    [SerializeField] private Tooltip ammoTooltip;
    [Tooltip("Ammo model that gets ejected from gun when it runs out of ammo")]
    [SerializeField] private GunClipEjection ejectedClip;

    [Header("SFX")]
    [EventRef, Tooltip("Sound played when a gun is reloaded")] public string reloadedSound;
    [EventRef, Tooltip("Sound played when player tries to fire a gun that has no ammo")] public string noAmmoSound;

    [Header("Debug")]
    [Tooltip("Whether the gun is currently loaded with super ammo from mod")]
    public float specialAmmoDamageModifier = 1f;
    Gun gun;

    private void OnEnable()
    {
        gun = GetComponent<Gun>();
    }

    private void Start()
    {
        UpdateMaxBulletCountGOs();
        // A gun that starts empty hides all of its barrel missile models.
        if (currentBulletCount <= 0)
        {
            foreach (MeshRenderer mr in gun.missilesInBarrels)
            {
                mr.gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // Pressing interact while the gun is in use, more than 0.1 seconds after activation and
        // not firing, on an empty gun plays the no-ammo sound. This only happens when an ammo
        // tooltip is assigned.
        if (gun.playerInput && gun.state == Interactable.State.inUse && gun.playerInput.interactButtonDown == true && gun.timeSinceActivated > 0.1f && gun.firingCoroutine == null)
        {
            if (currentBulletCount <= 0 && ammoTooltip != null)
            {
                AudioController.I.PlayOneShot(noAmmoSound, transform, Ship.Type.playerShip);
                ammoTooltip.ToggleTooltip(true);
            }
        }
    }
    
    public bool CheckIfBeingReloaded(Character character)
    {
        bool valid = false;

        //If player interacts with gun while it's not active yet, allow them to place sticksam into it (or just interact with it)
        if (gun.state == Interactable.State.inUse || gun.state == Interactable.State.idle)
        {
            // Only a carried package of type ammo counts. It is accepted while the bullet count is
            // below capacity, or while a continuous gun's meter is below full.
            if (character.packageBeingCarried && character.packageBeingCarried.packageType == Package.Type.ammo)
            {

                if (currentBulletCount < gun.interactableUpgrade.capacity || (gun.continuousFire && gun.continuousFire.currentChargePercent < 1f))
                {
                    valid = true;
                }

            }
        }           
      
        return valid;
    }



    public void Reload(Package bulletsToBeLoaded, Character reloadingCharacter, bool playSound)
    {
        float modSpecialPropertyMod = 1f;//Passes values around via RPC (Mod variables get lost)
        bool firstShotCausesFire = false;

        if(bulletsToBeLoaded)
        {
            //Is the ammo holder carrying a upgraded/empowered version?
            if (bulletsToBeLoaded.modForSpecialProperties)
            {
                modSpecialPropertyMod = bulletsToBeLoaded.modForSpecialProperties.effectModifier;
                // This is a reference comparison with the mod controller's fire ammo mod. Only
                // that mod makes the next shot set a fire.
                if (bulletsToBeLoaded.modForSpecialProperties == GameController.I.modC.fireAmmoMod)
                    firstShotCausesFire = true;
            }

            // The package is destroyed before the RPC is sent, so the values it carries are copied
            // into locals first.
            bulletsToBeLoaded.DropAndDestroy();
        }
      
        // -1 stands for no character, and ReloadSynced only looks up a view for IDs of 0 or more.
        int characterPhotonID = -1;
        if (reloadingCharacter)
            characterPhotonID = reloadingCharacter.photonView.ViewID;

        photonView.RPC("ReloadSynced", RpcTarget.All, characterPhotonID, playSound, modSpecialPropertyMod, firstShotCausesFire);
    }

    [PunRPC]
    private void ReloadSynced(int characterPhotonID, bool playSound, float ammoDamageModifier, bool firstShotCausesFire)
    {
        // A reload always fills the gun. For example, 2 bullets of capacity 6 becomes min(8, 6),
        // which is 6.
        currentBulletCount = Mathf.Clamp(currentBulletCount + gun.interactableUpgrade.capacity, 0 , gun.interactableUpgrade.capacity);

        specialAmmoDamageModifier = ammoDamageModifier;
        gun.nextShotCausesFire = firstShotCausesFire;

        float currentFill = 0f;
        if (currentBulletCount > 0)
        {
            currentFill = (float)currentBulletCount / (float)gun.interactableUpgrade.capacity;
        }
        ammoRadial.fillAmount = currentFill;
        // Continuous guns pass 1 as the second argument, the same value GunContinuousFire always
        // uses. Other guns pass their capacity.
        if (gun.continuousFire)
            gun.aimingIndicator.UpdateAmmoRadial(currentFill, 1);
        else
            gun.aimingIndicator.UpdateAmmoRadial(currentFill, gun.interactableUpgrade.capacity);

       
        Character reloadingCharacter = null;
        if (characterPhotonID >= 0)
        {
            reloadingCharacter = PhotonView.Find(characterPhotonID).GetComponent<Character>();
        }

        // The barrel models are only turned back on when disableBulletCountGOs is set.
        if (disableBulletCountGOs)
            UpdateBulletCountGOs();
        if (gun.continuousFire)
            gun.continuousFire.Reload();
        // A gun with no ship plays the reload sound as a playerShip sound.
        if(playSound)
            AudioController.I.PlayOneShot(reloadedSound, transform, gun.ship != null ? gun.ship.shipType : Ship.Type.playerShip);
        if (ammoTooltip != null)
            ammoTooltip.ToggleTooltip(false);

        //Mission tracker
        if (reloadingCharacter && reloadingCharacter.missionStats)
            reloadingCharacter.missionStats.reloadedInteractables++;
    }

    public void Fire()
    {
        // The clamp keeps the count at 0 when an empty gun fires.
        currentBulletCount = Mathf.Clamp(currentBulletCount - 1, 0, int.MaxValue);
        // Continuous guns skip this, because ContinuousFire updates the radials and ejects the
        // clip itself.
        if (!gun.continuousFire)
        {
            float currentFill = 0f;
            if (currentBulletCount > 0)
            {
                currentFill = (float)currentBulletCount / (float)gun.interactableUpgrade.capacity;
            }

            ammoRadial.fillAmount = currentFill;
            gun.aimingIndicator.UpdateAmmoRadial(currentFill, gun.interactableUpgrade.capacity);

            if (currentBulletCount <= 0)
            {
                EjectClip();
            }
        }
    }

    public void UpdateBulletCountGOs()
    {
        if(gun.missilesInBarrels.Length > 0)
        {
            // For each bullet, this walks the barrels from the current barrel, wrapping to 0, and
            // turns on the first hidden model. Example: with 3 barrels, index 2, 2 bullets and all
            // models hidden, it turns on barrel 2 and then barrel 0. If every model is already on,
            // nothing changes.
            int tempIndex = gun.currentBarrelIndex;
            for(int i = 0; i < currentBulletCount; i++)
            {
                for(int i2 = 0; i2 < gun.missilesInBarrels.Length; i2++)
                {   
                    if (gun.missilesInBarrels.Length - 1 < tempIndex)
                        tempIndex = 0;

                    if (!gun.missilesInBarrels[tempIndex].gameObject.activeSelf)
                    {
                        gun.missilesInBarrels[tempIndex].gameObject.SetActive(true);
                        break;
                    }
                    else
                    {
                        tempIndex++;
                    }
                }
            }
        }
    }

    public void UpdateMaxBulletCountGOs()
    {
        if(disableMaxBulletCountGOs == true)
        {
            // Shows one indicator for each slot of capacity and hides the rest. For example,
            // capacity 4 with 6 renderers shows the first 4.
            for(int i = 0; i < bulletCountMaterials.Length; i++)
            {
                if (i < gun.interactableUpgrade.capacity)
                {
                    bulletCountMaterials[i].gameObject.SetActive(true);
                }
                else
                {
                    bulletCountMaterials[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void EjectClip()
    {
        // Turning the clip on runs GunClipEjection.OnEnable, which plays the ejection sound.
        if (ejectedClip)
            ejectedClip.gameObject.SetActive(true);
    }
}
