/*
 * Carryable package holding one upgrade, which shows it to nearby players and guides the carrier
 * to where it can be installed. Its icon, panel colour and text come from the upgrade controller,
 * and they are set whenever the upgrade property is assigned. While a player treats it as their
 * primary nearby package, trigger contact refreshes a countdown that keeps a screen-space info
 * panel open and following the package. On pickup, which is synced by RPC, it closes the panel and
 * collects the ship interactables that accept its type. While the package is carried, the holder's
 * own client draws lines from it to the nearest of those interactables.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using System;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class UpgradePackage : Package
{
    [Header("Upgrade Package")]
    [SerializeField] private Image icon;
    /// <summary>
    /// Line pool; its length caps how many target interactables are drawn at once.
    /// </summary>
    [SerializeField] private LineRenderer[] lines;
    [SerializeField] private ParticleSystem trailParticles;

    [Header("Info Panel")]
    [SerializeField] private RectTransform infoPanel;
    [SerializeField] private Animator infoPanelAnim;
    [SerializeField] private Image infoPanelBackground;
    [SerializeField] private TMP_Text infoText;
    [SerializeField] private Image infoIcon;
    /// <summary>
    /// Screen-space offset added to the package's projected position when placing the panel.
    /// </summary>
    [SerializeField] private Vector2 infoPanelOffset = Vector2.zero;

    [Header("Upgrade Debug")]
    [SerializeField] private Upgrade _upgrade;

    [Tooltip("When a player is in range, how long should the timer be reset for")]
    [SerializeField] private float playerInRangeTime = 1f;
    [Tooltip("How long it has been since a player has been within the trigger")]
    [ReadOnly]
    [SerializeField] private float timeSinceSuitablePlayerInRange;
    [ReadOnly] [SerializeField] List<InteractableUpgrade> upgradeableInteractables = new List<InteractableUpgrade>();
    private Camera cam;

    private bool initialized = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        cam = Camera.main;
    }

    private void Start()
    {
        // A package spawned without an upgrade gets a common health upgrade of 0; assigning it
        // through the property already initializes the visuals.
        if (!_upgrade)
        {
            //Debug reward to make a common health upgrade if nor removed
            upgrade = Upgrade.CreateUpgradeInstance(Upgrade.Rarity.common, Upgrade.Type.health, 0);

            Debug.Log("New upgrade package created with no upgrade - spawning new common health upgrade");
        }

        // Avoids a second initialization when the upgrade was set before Start ran.
        if (!initialized)
        {
            InitializeUpgradePackage();
        }
    }

    protected override void Update()
    {
        base.Update();

        //If any player is within the trigger (in current pickupable status)
        if(timeSinceSuitablePlayerInRange > 0 && floorCheck.state != FloorCheck.State.beingCarried)
        {
            //Using the main world camera, follow the upgrade package
            infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
            // Text is refreshed only while the panel is closed, just before it opens, rather than
            // every frame.
            if (!infoPanelAnim.GetBool("infoPanelOpen"))
            {
                infoText.text = GameController.I.upgradeC.GetUpgradeLabel(upgrade).ToUpper();
                infoPanelAnim.SetBool("infoPanelOpen", true);
            }

            // Clamped at zero so the countdown never goes negative between trigger contacts.
            timeSinceSuitablePlayerInRange = Mathf.Clamp(timeSinceSuitablePlayerInRange - Time.deltaTime, 0, Mathf.Infinity);
        }
        else
        {
            //Cancel all dropDownPanel if opened
            infoPanelAnim.SetBool("infoPanelOpen", false);
        }

        if (floorCheck.state == FloorCheck.State.beingCarried)
        {
            DrawLines();
        }
        else
        {
            //If the player is not carrying, make sure to disable whatever lines are still active
            if(lines.Length > 0)
            {
                for(int i = 0; i < lines.Length; i++)
                {
                    lines[i].gameObject.SetActive(false);
                }
            }

            //If the player is not carrying but info panel is active, make sure it follows the upgrade package
            if (infoPanel.gameObject.activeInHierarchy)
            {
                //Using the main world camera, follow the upgrade package
                infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
            }
        }
    }

    //Automatically initialize upgrade package when upgrade is set
    public Upgrade upgrade
    {
        get { return _upgrade; }
        set {
            _upgrade = value;
            if(value != null)
            {
                InitializeUpgradePackage();
            }
        }
    }

    public void InitializeUpgradePackage()
    {
        if (upgrade == null)
        {
            Debug.LogError("Trying to initialize upgrade package with no upgrade");
        }

        icon.sprite = GameController.I.upgradeC.GetUpgradeSprite(upgrade.type);
        infoIcon.sprite = GameController.I.upgradeC.GetUpgradeSprite(upgrade.type);

        Color bgColor = GameController.I.upgradeC.GetUpgradeColor(upgrade.rarity);
        // Takes the rarity's hue but keeps the background's existing alpha.
        bgColor.a = infoPanelBackground.color.a;
        infoPanelBackground.color = bgColor;

        infoText.text = GameController.I.upgradeC.GetUpgradeLabel(upgrade).ToUpper();

        initialized = true;
    }

    /// <summary>
    /// Rebuilds the list of the player ship's interactables whose upgrade component accepts this
    /// package's type.
    /// </summary>
    void GetUpgradeableInteractables()
    {
        upgradeableInteractables.Clear();

        //For all ship interactables find ones that can have this upgrade type added
        for(int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
        {
            InteractableUpgrade interactable = GameController.I.variables.playerShip.interactables[i].interactableUpgrade;
            if(interactable && interactable.CheckIfCanAcceptUpgrade(upgrade.type))
            {
                upgradeableInteractables.Add(interactable);
            }
        }
    }

    [PunRPC]
    protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID)
    {
        base.PickupSynced(characterPhotonID, dispenserPhotonID);

        // Runs on every client through the RPC, so every client closes the panel and rebuilds its
        // own target list.
        infoPanelAnim.SetBool("infoPanelOpen", false);
        GetUpgradeableInteractables();

        if (trailParticles)
        {
            trailParticles.Stop();
        }
    }

    [PunRPC]
    protected override void DropSynced(int playerDroppingID, Vector3 dropPosition, bool destroyOnDrop, bool throwOverShoulder)
    {
        base.DropSynced(playerDroppingID, dropPosition, destroyOnDrop, throwOverShoulder);

        // Repositions the panel at once when the package stays in the world after dropping.
        if (!destroyOnDrop)
        {
            //Using the main world camera, follow the upgrade package
            infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
        }
    }

    void DrawLines()
    {
        // Only the client that owns the carrying character draws lines.
        if(characterHoldingPackage == null || !characterHoldingPackage.photonView.IsMine)
        {
            return;
        }

        bool reacquireUpgradeableInteractables = false;

        foreach(InteractableUpgrade interactable in upgradeableInteractables)
        {
            if(interactable == null)
            {
                reacquireUpgradeableInteractables = true;
                break;
            }
        }

        // Rebuilds the list if any target has been destroyed, so the sort below never reads a
        // destroyed object.
        if (reacquireUpgradeableInteractables)
        {
            GetUpgradeableInteractables();
        }

        // Re-sorted every frame by distance, so with 3 lines and 5 targets the nearest 3 get lines
        // as the carrier moves.
        upgradeableInteractables = upgradeableInteractables.OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).ToList();
        for (int i = 0; i < lines.Length; i++)
        {
            if(i < upgradeableInteractables.Count)
            {
                lines[i].SetPosition(0, transform.position);
                //The plus UP is to ease some of the messiness
                lines[i].SetPosition(1, upgradeableInteractables[i].transform.position + Vector3.up);
                lines[i].gameObject.SetActive(true);
            }
        }
    }

    protected override void OnTriggerStay(Collider other)
    {
        base.OnTriggerStay(other);

        // Only uncarried packages refresh the countdown, and only for a player carrying nothing
        // whose primary nearby package is this one, so one player does not open panels on several
        // packages at once.
        if (other.gameObject.CompareTag("Player") && floorCheck.state != FloorCheck.State.beingCarried)
        {
            PlayerController player = other.GetComponent<PlayerController>();
            if (player && !player.packageBeingCarried && player.primaryNearbyPackage == this)
            {
                timeSinceSuitablePlayerInRange = playerInRangeTime;
            }
        }
    }
}
