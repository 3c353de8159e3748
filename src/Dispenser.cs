/*
 * Networked interactable that hands out packages, counts how many are out, and refills its visible
 * contents on a cooldown. Use requests arrive through the synced state-change RPC, and an inUse
 * request takes one of four paths: toggle a spacesuit, toggle a character buff, take back a
 * matching carried package, or spawn a new package on the owning client. Spawning raises the
 * package counters, hides the contents indicator and asks StartRespawnTimerIfRequired for a
 * refill. RespawnDelayTimer waits out the cooldown only after capacity packages have gone out,
 * then shows the contents and starts a short bot wait. Package counts and special package
 * overrides are broadcast to all clients by RPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class Dispenser : Interactable
{
    [Header("Dispenser Attributes")]
    [SerializeField] private GameObject packagePrefab;
    [Tooltip("The gameobject showing the contents of the dispenser (that can be hidden when empty)")]
    public GameObject dispenserContentsIndicator;
    [Tooltip("Whether or not the number of active packages is limited")]
    public bool unlimitedActivePackages = false;
    /// <summary>
    /// Shown by ToggleSpecialPackageSynced when no special visual is selected, and hidden when one
    /// is.
    /// </summary>
    [SerializeField] private GameObject defaultPackageVisuals = null;
    /// <summary>
    /// A special visual is matched to a prefab by comparing its object name with the special prefab
    /// name.
    /// </summary>
    [SerializeField] private GameObject[] specialPackageVisuals = null;
    [Header("UI")]
    [Tooltip("Reference to the radial bar that shows package respawn countdown")]
    [SerializeField] private Image packageRespawnRadial;
    [Header("Debug")]
    [ReadOnly] public int activePackageCount = 0;
    [Tooltip("How many packages have spawned since the dispenser last charged (used in case of capacity upgrade)")]
    [ReadOnly] [SerializeField] private int packagesSinceCooldown = 0;
    /// <summary>
    /// Non-null while a respawn timer runs. StartRespawnTimerIfRequired checks it so only one timer
    /// runs at a time, and DispenserBotTarget reads it.
    /// </summary>
    [HideInInspector] public IEnumerator respawnDelayCoroutine;
    /// <summary>
    /// Non-null for about botWaitTime seconds after the contents reappear.
    /// </summary>
    [HideInInspector] public IEnumerator respawnDelayBotWaitCoroutine;

    /// <summary>
    /// Captured in Start and restored each time the contents are shown again.
    /// </summary>
    private Vector3 dispenserContentsStartingPos = Vector3.zero;
    /// <summary>
    /// Ignored whenever unlimitedActivePackages is set.
    /// </summary>
    public int maxActivePackageCount = 1;
    [Tooltip("How long bots will wait after a package has been spawned before picking it up")]
    public float botWaitTime = 0.5f;

    /// <summary>
    /// Cache for packageType, where none means not resolved yet.
    /// </summary>
    [ReadOnly] [SerializeField] private Package.Type _packageType = Package.Type.none;

    /// <summary>
    /// Gets the type of the package that this dispenser spawns
    /// </summary>
    public Package.Type packageType
    {
        get
        {
            // Resolved lazily from the prefab's Package on first read. With no prefab, every read
            // logs an error and returns none.
            if (_packageType == Package.Type.none)
            {
                if (!packagePrefab)
                {
                    Debug.LogError("Dispenser has no packages: " + this.gameObject);
                }
                else
                {
                    _packageType = packagePrefab.GetComponent<Package>().packageType;
                }
            }
            return _packageType;
        }
    }

    [Tooltip("If this is not null, the next package to spawn will be this prefab rather than the standard packagePrefab")]
    [SerializeField]
    private string specialPackagePrefabToSpawn = ""; 

    public override void Start()
    {
        base.Start();
        if (dispenserContentsIndicator)
        {
            // Cached before anything moves the indicator.
            dispenserContentsStartingPos = dispenserContentsIndicator.transform.localPosition;
        }
        respawnDelayCoroutine = null;

        // Starts a refill straight away if the contents indicator begins hidden.
        StartRespawnTimerIfRequired();
    }

    public override bool PlayerCanInteract(PlayerController player)
    {
        // Starts from the base result, then narrows it when idle. A player not carrying a toolbox
        // is refused when the contents are hidden or the dispenser is full, unless they carry an
        // upgrade package.
        bool playerCanInteract = base.PlayerCanInteract(player);

        if (playerCanInteract && state == State.idle)
        {
            // If player is not carrying toolbox
            if (!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.toolbox)
            {
                // If no package is spawned AND player is not going to grab upgrade package
                if (dispenserContentsIndicator && !dispenserContentsIndicator.activeSelf && (!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.upgrade))
                {
                    playerCanInteract = false;
                }
                // If dispenser is full AND player is not carrying upgrade
                else if (!unlimitedActivePackages && activePackageCount >= maxActivePackageCount && (!player.packageBeingCarried || player.packageBeingCarried.packageType != Package.Type.upgrade))
                {
                    playerCanInteract = false;
                }
            }
        }

        // Player is allowed to interact if holding section package regardless
        if (state == State.idle && player.packageBeingCarried && player.packageBeingCarried.packageType == packageType)
        {
            // Carrying this dispenser's own package type overrides any refusal above, including
            // the base one, so the package can be handed back.
            playerCanInteract = true;
        }

        return playerCanInteract;
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        // The state travels as a byte index and is cast back here.
        State toState = (State)toStateIndex;
        // If already in correct state, return
        if (toState == state)
        {
            // A repeated request for the current state does nothing, not even the base handling.
            return;
        }

        Character characterTryingToUse = null;
        if (characterPhotonViewId >= 0)
        {
            // A negative id means no character. A view that is not found leaves the character null
            // so the null check below handles it.
            PhotonView characterView = PhotonView.Find(characterPhotonViewId);
            characterTryingToUse = characterView != null ? characterView.GetComponent<Character>() : null;
        }

        // Computed before the base call. It only gates SpawnPackage, not the spacesuit, buff or
        // hand-back paths. Characters without a PlayerController skip it.
        bool safetyCheckFail = false;
        if (characterTryingToUse != null && toState == State.inUse)
        {
            PlayerController playerTryingToUse = characterTryingToUse.GetComponent<PlayerController>();
            if (playerTryingToUse && !PlayerCanInteract(playerTryingToUse))
            {
                safetyCheckFail = true;
            }
        }

        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        // Use function on interactable (with safety check)
        if (toState == State.inUse)
        {
            // Character was null
            if (characterTryingToUse == null)
            {
                // RPC not found due to scene switching
                return;
            }

            // SpawnPackage hands the new package to this character.
            characterUsingObject = characterTryingToUse;

            // If spacesuit, toggle wearing it
            if (packageType == Package.Type.spacesuit)
            {
                if (characterTryingToUse.isWearingSpacesuit)
                {
                    characterTryingToUse.spacesuit.ToggleWearable(false);
                }
                else
                {
                    characterTryingToUse.spacesuit.ToggleWearable(true);
                }
                // Spacesuit use spawns nothing and leaves the counts unchanged.
                Deactivate();
            }
            else if (packageType == Package.Type.characterBuff)
            {
                // The buff type comes from the prefab's component, and no package is spawned.
                CharacterBuffPackage characterBuffPackagePrefab = packagePrefab.GetComponent<CharacterBuffPackage>();
                if (characterTryingToUse.buff)
                {
                    characterTryingToUse.buff.ToggleBuff(characterBuffPackagePrefab.buffType);
                }
                // Do not play contents otherwise drop + spawn code will run
                packagesSinceCooldown += 1;
                // Counts toward capacity and hides the contents so a refill runs.
                // activePackageCount is untouched, so buff use never fills the dispenser.
                dispenserContentsIndicator.SetActive(false);
                StartRespawnTimerIfRequired();
                Deactivate();
            }
            // If tank, drop and destroy current tank because a new one will be spawnerd
            // This prevents you from having 1 tank from here and another from ship area
            else if (packageType != Package.Type.shopItem)
            {
                if (characterTryingToUse.packageBeingCarried && characterTryingToUse.packageBeingCarried.packageType == packageType)
                {
                    // Returning a package of this type destroys it and restocks at once.
                    // activePackageCount is not changed here.
                    characterTryingToUse.packageBeingCarried.DropAndDestroy();
                    RestockDispenser();
                }
                else
                {
                    // A new package is spawned only while under the limit or when the limit is
                    // off.
                    if (unlimitedActivePackages || activePackageCount < maxActivePackageCount)
                    {
                        if (!safetyCheckFail)
                        {
                            SpawnPackage();
                        }
                    }
                }

                Deactivate();
            }
        }
    }

    public override bool ShouldDropPackage(Character character)
    {
        bool masterShouldDropPackage = base.ShouldDropPackage(character);

        // A character carrying this dispenser's type keeps it, so the interaction can take it
        // back.
        if (character.packageBeingCarried.packageType == packageType)
        {
            masterShouldDropPackage = false;
        }

        return masterShouldDropPackage;
    }

    public override void BreakInteractable()
    {
        base.BreakInteractable();

        // Both timers stop and the radial hides. Refills resume only through CompleteRepair or a
        // later count update.
        packageRespawnRadial.gameObject.SetActive(false);

        if (respawnDelayCoroutine != null)
        {
            StopCoroutine(respawnDelayCoroutine);
            respawnDelayCoroutine = null;
        }
        if (respawnDelayBotWaitCoroutine != null)
        {
            StopCoroutine(respawnDelayBotWaitCoroutine);
            respawnDelayBotWaitCoroutine = null;
        }
    }

    public override void CompleteRepair()
    {
        base.CompleteRepair();

        // StartCoroutine needs an active object, so an inactive dispenser skips the restart.
        if (gameObject.activeInHierarchy)
        {
            if (respawnDelayCoroutine != null)
            {
                StopCoroutine(respawnDelayCoroutine);
                respawnDelayCoroutine = null;
            }
            if (respawnDelayBotWaitCoroutine != null)
            {
                respawnDelayBotWaitCoroutine = null;
            }
            // Starts a fresh refill if the contents are still hidden.
            StartRespawnTimerIfRequired();
        }
    }

    public virtual void SpawnPackage()
    {
        // Only spawn when you own it, so it does not get cancelled out by owner command
        if (photonView.IsMine)
        {
            // The ship's view ID is passed as instantiation data.
            object[] shipPackParentViewID = new object[] { ship.photonView.ViewID };
            string packagePrefabName = packagePrefab.name;
            if (specialPackagePrefabToSpawn != "")
            {
                packagePrefabName = specialPackagePrefabToSpawn;
                // The override is used for one spawn only, then cleared on all clients through the
                // RPC.
                ToggleSpecialPackage(false, null);
            }
            // The package is created at the indicator's pose and picked up at once by the using
            // character, with this dispenser as its source.
            GameObject package = PhotonNetwork.Instantiate(packagePrefabName, dispenserContentsIndicator.transform.position, dispenserContentsIndicator.transform.rotation, 0, shipPackParentViewID);
            package.GetComponent<Package>().Pickup(characterUsingObject, this);
        }
        if (!unlimitedActivePackages) 
        { 
            // Every caller raises the local count, but only the owner's UpdateActivePackageCount
            // broadcasts. The RPC then sets the same value everywhere.
            activePackageCount += 1;
            UpdateActivePackageCount(activePackageCount);
        }
        packagesSinceCooldown += 1;

        // Disable dispenser item from appearing, until radial has filled up
        if (interactableUpgrade.cooldown > 0 && dispenserContentsIndicator)
        {
            // With a zero cooldown the contents stay visible and no timer starts.
            dispenserContentsIndicator.SetActive(false);

            StartRespawnTimerIfRequired();
        }
    }

    public void StartRespawnTimerIfRequired()
    {
        // Start respawn package timer if respawn package is already down
        if (interactableUpgrade.cooldown > 0 && dispenserContentsIndicator && !dispenserContentsIndicator.gameObject.activeSelf && respawnDelayCoroutine == null && gameObject.activeInHierarchy)
        {
            // No responding if dispenser is full
            if (!unlimitedActivePackages && activePackageCount >= maxActivePackageCount)
            {
                // A full dispenser starts no timer. UpdateActivePackageCountSynced calls this
                // again whenever the count changes, so it retries then.
                return;
            }

            respawnDelayCoroutine = RespawnDelayTimer();
            StartCoroutine(respawnDelayCoroutine);
        }
    }

    // Used to restore dispenser package when up
    private IEnumerator RespawnDelayTimer()
    {
        // Prevent delay if restoced after repair
        if (packagesSinceCooldown >= interactableUpgrade.capacity)
        {
            // Wait for cooldown in between restoking the dispenser
            currentChargePercent = 0;

            // The charge rises by deltaTime / cooldown each frame. With a 4 s cooldown at 60 fps
            // that is about 0.0042 per frame, or roughly 240 frames.
            while (currentChargePercent < 1)
            {
                packageRespawnRadial.gameObject.SetActive(true);
                packageRespawnRadial.fillAmount = currentChargePercent;
                currentChargePercent += Time.deltaTime / interactableUpgrade.cooldown;
                yield return null;
            }


            packagesSinceCooldown = 0;
        }


        // Reached after the wait, or at once when under capacity. Either way the charge ends at
        // exactly 1.
        currentChargePercent = 1;
        packageRespawnRadial.gameObject.SetActive(false);

        // Make dispenser appear again
        dispenserContentsIndicator.transform.localPosition = dispenserContentsStartingPos;
        dispenserContentsIndicator.SetActive(true);

        // Cleared before the bot wait starts, so a later spawn can start a new respawn timer.
        respawnDelayCoroutine = null;

        // Needed because player keeps touching dispenser for some reason
        if (gameObject.activeInHierarchy)
        {
            respawnDelayBotWaitCoroutine = RespawnDelayBotWaitTimer();
            StartCoroutine(respawnDelayBotWaitCoroutine);
        }

        yield return null;
    }

    // Needed because player keeps touching dispenser for some reason
    private IEnumerator RespawnDelayBotWaitTimer()
    {
        // The timer is normalised to 0–1, so a botWaitTime of 0.5 gives about half a second.
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime / botWaitTime;
            yield return null;
        }

        // Cleared once the wait ends, which lets DispenserBotTarget accept the dispenser again.
        respawnDelayBotWaitCoroutine = null;
        yield return null;
    }

    // Function separated out so it can be accessed when player touches restock package
    private void RestockDispenser()
    {
        // Cancels any pending refill and shows the contents at once. packagesSinceCooldown and
        // activePackageCount are left as they are.
        if (respawnDelayCoroutine != null)
        {
            StopCoroutine(respawnDelayCoroutine);
            respawnDelayCoroutine = null;
        }

        packageRespawnRadial.gameObject.SetActive(false);

        // Make dispenser appear again
        dispenserContentsIndicator.transform.localPosition = dispenserContentsStartingPos;
        dispenserContentsIndicator.SetActive(true);
    }

    public void UpdateActivePackageCount(int newPackageCount)
    {
        if (unlimitedActivePackages)
        {
            // Unlimited dispensers only clamp away negative counts.
            newPackageCount = Mathf.Clamp(newPackageCount, 0, int.MaxValue);
        }
        else
        {
            // With maxActivePackageCount 1, a value of 5 becomes 2 and -1 becomes 0.
            newPackageCount = Mathf.Clamp(newPackageCount, 0, maxActivePackageCount + 1);
        }

        // Only the owner broadcasts, so calls on other clients change nothing.
        if (photonView.IsMine)
        {
            photonView.RPC("UpdateActivePackageCountSynced", RpcTarget.All, newPackageCount);
        }
    }

    [PunRPC]
    public void UpdateActivePackageCountSynced(int newPackageCount)
    {
        activePackageCount = newPackageCount;
        StartRespawnTimerIfRequired();
    }

    public void ToggleSpecialPackage(bool on, GameObject specialPrefab)
    {
        // A null prefab sends an empty name, and that name is then stored as the override.
        string prefabName = "";
        if (specialPrefab != null)
        {
            prefabName = specialPrefab.name;
        }
        photonView.RPC("ToggleSpecialPackageSynced", RpcTarget.All, on, prefabName);
    }

    [PunRPC]
    void ToggleSpecialPackageSynced(bool on, string specialPrefabName)
    {
        // Each pass hides special visual i and shows the default at i == 0, then shows i if its
        // name matches. With a match at index 2, the default is shown at 0 and hidden again at 2.
        if (specialPackageVisuals != null && specialPackageVisuals.Length != 0)
        {
            for (int i = 0; i < specialPackageVisuals.Length; i++)
            {
                specialPackageVisuals[i].SetActive(false);
                if (defaultPackageVisuals && i == 0)
                {
                    defaultPackageVisuals.SetActive(true);
                }
                if (on && specialPackageVisuals[i].name == specialPrefabName)
                {
                    specialPackageVisuals[i].SetActive(true);
                    if (defaultPackageVisuals)
                    {
                        defaultPackageVisuals.SetActive(false);
                    }
                }
            }
        }

        // Stored whatever the on flag is, so the name passed decides the next spawn.
        specialPackagePrefabToSpawn = specialPrefabName;
    }
}
