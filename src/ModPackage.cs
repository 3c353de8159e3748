/*
 * Represents a carriable package holding one mod, extending Package with a floating screen-space
 * info panel and a guide line. Start fills the panel's icon, name and description from mod, and
 * shows the translator model when the mod is the controller's translator mod. While a player who
 * isn't carrying anything has this as their primary nearby package, OnTriggerStay refreshes a
 * countdown that keeps the panel open. While the package is carried, the panel closes and a line
 * is drawn to the captain's chair. mod must be set before Start, as ModPackageInstantiation does
 * on network spawn.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class ModPackage : Package
{
    [SerializeField] private LineRenderer line;

    [Header("Model")]
    [SerializeField] GameObject defaultModel;
    [SerializeField] GameObject translatorModel;

    [Header("Info Panel")]
    [SerializeField] RectTransform infoPanel;
    [SerializeField] Animator infoPanelAnim;
    [SerializeField] LocalizedText infoNameText;
    [SerializeField] LocalizedText infoDescriptionText;
    [SerializeField] Image infoIcon;
    /// <summary>
    /// Screen-pixel offset added to the package's projected screen position.
    /// </summary>
    [SerializeField] Vector2 infoPanelOffset = Vector2.zero;

    [Header("Debug")]
    [ReadOnly] public Mod mod;
    [Tooltip("When a player is in range, how long should the timer be reset for")]
    [SerializeField] float playerInRangeTime = 1;
    [Tooltip("How long it has been since a player has been within the trigger")]
    [ReadOnly] [SerializeField] float timeSinceSuitablePlayerInRange;
    private Camera cam;


    void Start()
    {
        cam = Camera.main;

        if (mod != null)
        {
            infoIcon.sprite = mod.sprite;

            infoNameText.key = mod.nameKey;
            infoNameText.UpdateLocalizedText();

            infoDescriptionText.key = mod.descriptionKey;
            infoDescriptionText.UpdateLocalizedText();

            if (mod == GameController.I.modC.translatorMod)
            {
                defaultModel.SetActive(false);
                translatorModel.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("Mod package spawned with no mod");
        }
    }

    protected override void Update()
    {
        // base stuff
        base.Update();

        // display panel if recently in range of a player
        if ((timeSinceSuitablePlayerInRange > 0) && (floorCheck.state != FloorCheck.State.beingCarried))
        {
            infoPanelAnim.SetBool("infoPanelOpen", true);
            timeSinceSuitablePlayerInRange = Mathf.Clamp(timeSinceSuitablePlayerInRange - Time.deltaTime, 0, Mathf.Infinity);
        }
        else
        {
            infoPanelAnim.SetBool("infoPanelOpen", false);
        }

        // lines
        if (floorCheck.state == FloorCheck.State.beingCarried)
        {
            DrawLines();
        }
        else
        {
            line.gameObject.SetActive(false);

            // keep panel with package
            if (infoPanel.gameObject.activeInHierarchy)
            {
                // KEEP WORLD SPACE POSITION, YADDA
                infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
            }
        }
    }
    
    [PunRPC]
    protected override void PickupSynced(int characterPhotonID, int dispenserPhotonID)
    {
        base.PickupSynced(characterPhotonID, dispenserPhotonID);

        // As an RPC, this closes the panel for every client.
        infoPanelAnim.SetBool("infoPanelOpen", false);
    }

    [PunRPC]
    protected override void DropSynced(int playerDroppingID, Vector3 dropPosition, bool destroyOnDrop, bool throwOverShoulder)
    {
        base.DropSynced(playerDroppingID, dropPosition, destroyOnDrop, throwOverShoulder);

        // KEEP WORLD SPACE POSITION, YADDA
        if (!destroyOnDrop)
        {
            // Snaps the panel to the drop spot, except when the package is destroyed on drop.
            infoPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, transform.position) + infoPanelOffset;
        }
    }

    void DrawLines()
    {
        Vector3 targetPos = GameController.I.variables.captainsChair.transform.position;

        line.SetPosition(0, transform.position);
        // The line ends one unit above the chair's pivot.
        line.SetPosition(1, targetPos + Vector3.up);

        line.gameObject.SetActive(true);
    }

    protected override void OnTriggerStay(Collider other)
    {
        base.OnTriggerStay(other);

        // if colliding against a valid player
        if (other != null && other.gameObject.CompareTag("Player") && (floorCheck.state != FloorCheck.State.beingCarried))
        {
            PlayerController col = other.GetComponent<PlayerController>();

            if (col)
            {
                // if player is not carrying package (can't pull it out of hands)
                if (!col.packageBeingCarried)
                {
                    if (col.primaryNearbyPackage == this)
                    {
                        timeSinceSuitablePlayerInRange = playerInRangeTime;
                    }
                }
            }
        }
    }
}
