/*
 * Shows a screen-space panel of button hints that follows a world target, with one of four prompt
 * objects picked by SetButtonPrompt. The panel appears only while a qualifying player stands in
 * this object's trigger. A player qualifies by carrying the package type the prompt asks for, or
 * by carrying nothing when none is asked for. SetButtonPrompt moves this object onto the target
 * and sets the prompt. OnTriggerStay then opens the panel, OnTriggerExit closes it, and Update
 * keeps it pinned over the target while it is shown.
 */
using UnityEngine;


public class IntroButtonPrompts : MonoBehaviour
{
    [SerializeField] private GameObject buttonPromptsPanel;
    
    [Header("Button Prompts")]
    [SerializeField] private CustomButtonSprite[] customButtonSprites;
    [SerializeField] private GameObject pressPrompt;
    [SerializeField] private GameObject holdPrompt;
    [SerializeField] private GameObject sprintPrompt;
    [SerializeField] private GameObject backPrompt;

    [Header("Debug")]
    [ReadOnly] public Prompt currentActivePrompt = Prompt.none;
    [ReadOnly] [SerializeField] private PlayerController playerInTrigger;
    [ReadOnly] [SerializeField] private Transform currentTarget;

    private Camera cam;

    public enum Prompt
    {
        none,
        press,
        hold,
        sprint,
        back
    }

    /// <summary>
    /// World-space offset added to the target position before projecting to the screen, so the
    /// panel sits 3 units up and 2 units along negative x from the target instead of on it.
    /// </summary>
    [SerializeField] private Vector3 promptPositionOffset = new Vector3(-2f, 3f, 0f);
    [ReadOnly] [SerializeField] private Package.Type currentlyRequiredPackage = Package.Type.none;

    

    private void Awake()
    {
        cam = Camera.main;
    }

    private void Update()
    {
        // The projection is redone every frame because the target or the camera may move; it is
        // skipped while the panel is hidden or no prompt is set.
        if(currentTarget && buttonPromptsPanel.activeInHierarchy && currentActivePrompt != Prompt.none)
        {
            UpdateButtonPromptPanelPosition(currentTarget);
        }
    }

    public void SetButtonPrompt(Prompt prompt, Transform target, Package.Type requiredPackage)
    {
        currentlyRequiredPackage = requiredPackage;

        // On a prompt change the panel is hidden and playerInTrigger is cleared. The next
        // OnTriggerStay then checks the player again against the new required package and reopens
        // the panel with fresh sprites. Calling again with the same prompt only updates the target
        // and package.
        if (prompt != currentActivePrompt)
        {
            playerInTrigger = null;
            buttonPromptsPanel.SetActive(false);
            pressPrompt.SetActive(false);
            holdPrompt.SetActive(false);
            sprintPrompt.SetActive(false);
            backPrompt.SetActive(false);
            if (prompt == Prompt.press)
            {
                pressPrompt.SetActive(true);
            }
            else if (prompt == Prompt.hold)
            {
                holdPrompt.SetActive(true);
            }
            else if (prompt == Prompt.sprint)
            {
                sprintPrompt.SetActive(true);
            }
            else if (prompt == Prompt.back)
            {
                backPrompt.SetActive(true);
            }
            currentActivePrompt = prompt;
        }
        currentTarget = target;

        if(target)
        {
            // Moving this object to the target also moves its trigger collider, so the player area
            // follows the prompt's target.
            transform.position = target.transform.position;
        }

        UpdateButtonPromptPanelPosition(target);
    }

    private void UpdateButtonPromptPanelPosition(Transform target)
    {
        if (target)
        {
            buttonPromptsPanel.transform.position = RectTransformUtility.WorldToScreenPoint(cam, target.position + promptPositionOffset);
        }
    }

    private void OnTriggerStay(Collider collision)
    {
        // Once a player has been accepted, later stays are ignored until OnTriggerExit or a prompt
        // change clears playerInTrigger.
        if (playerInTrigger == null && currentActivePrompt != Prompt.none)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                // The PlayerController may sit on the collider's object or on a parent, so both
                // are searched.
                PlayerController player = collision.GetComponent<PlayerController>();
                if (player == null)
                {
                    player = collision.GetComponentInParent<PlayerController>();
                }
                if (player != null)
                {
                    // With no required package the player must carry nothing; otherwise the
                    // carried package's type must equal the required one. A player carrying any
                    // package is rejected when Package.Type.none is required.
                    if ((currentlyRequiredPackage == Package.Type.none && player.packageBeingCarried == null) || (player.packageBeingCarried && player.packageBeingCarried.packageType == currentlyRequiredPackage))
                    {
                        playerInTrigger = player;

                        if (!buttonPromptsPanel.activeInHierarchy)
                        {
                            //set the prompt image based on the input device that player is using
                            if (customButtonSprites != null && customButtonSprites.Length > 0)
                            {
                                for (int i = 0; i < customButtonSprites.Length; i++)
                                {
                                    // Each sprite is re-chosen for this player's id, and only at
                                    // the moment the panel opens, so it matches whoever entered.
                                    customButtonSprites[i].ChangeSprite(player.playerId, customButtonSprites[i].buttonType);
                                }
                            }

                            buttonPromptsPanel.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            //Do not want to turn it off if showing the sprint prompt
            if (!sprintPrompt.activeInHierarchy)
            {
                PlayerController player = other.GetComponent<PlayerController>();
                if (player == null)
                {
                    player = other.GetComponentInParent<PlayerController>();
                }
                // Only the player who opened the panel can close it by leaving; other tagged
                // players exiting do nothing.
                if (player != null && player == playerInTrigger)
                {
                    playerInTrigger = null;

                    buttonPromptsPanel.SetActive(false);
                }
            }
        }
    }

}
