/*
 * Shows a per-player level-up prompt above the character that the player holds a button to open,
 * then holds one of three buttons to put a point into gun, repair or move. OnEnable picks sprites
 * and colours for the player's id and plays the level-up sound and particles. Update follows the
 * player on screen and fills the radials while buttons are held. SkillSelected records the point
 * locally, sends it to the network, grows the new dot and schedules DisableGameObject, which
 * clears the flags so the next enable starts from the prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using static ExperienceController;

public class PlayerLevelUpPanel : MonoBehaviour {
    [SerializeField]
    private Animator anim;
    [Header("Attributes")]
    public CustomButtonSprite customButtonSprite;
    [SerializeField]
    private Image buttonRadial;
    [SerializeField]
    private float buttonRadialFillDuration = 2f;

    [Header("Positioning")]
    [SerializeField]
    private Vector3 worldSpacePositionOffset = new Vector3(-5f, 2f, 0f);
    [SerializeField]
    private float lerpSpeed = 6f;

    [Tooltip("The alpha level the canvas group is set to when active but player can't press the button to upgrade")]
    [SerializeField]
    private float unavailableAlphaPercent = 0.2f;

    [Tooltip("How long after player has selected a skill does the panel get disabled")]
    [SerializeField]
    private float disableDelay = 0.8f;

    [Tooltip("Sound played when the player levels up")]
    [EventRef]
    public string levelUpSound;

    [Tooltip("Sound played when the player opens the level up panel")]
    [EventRef]
    public string levelUpPanelSound;

    [Header("Skill Selection")]
    public GameObject skillSelectionPanel;

    [SerializeField]
    private CustomButtonSprite gunButton;
    [SerializeField]
    private Image gunRadial;
    [SerializeField]
    private Image[] gunSkillPoints;
    [SerializeField]
    private CustomButtonSprite repairButton;
    [SerializeField]
    private Image repairRadial;
    [SerializeField]
    private Image[] repairSkillPoints;
    [SerializeField]
    private CustomButtonSprite moveButton;
    [SerializeField]
    private Image moveRadial;
    [SerializeField]
    private Image[] moveSkillPoints;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private bool hasSelectedLevelUp;
    [ReadOnly]
    [SerializeField]
    private bool hasSelectedSkill;
    private PlayerController player;
    private Camera cam;
    private CanvasGroup canvasGroup;
    private Color playerColor = Color.white;

    /// <summary>
    /// Cached references are looked up only when missing, so the panel can be enabled repeatedly;
    /// each enable still refreshes the sprites and colour from the player's current id.
    /// </summary>
    private void OnEnable() {
        if (!player) {
            player = GetComponentInParent<PlayerController>();
        }
        if (!cam) {
            cam = Camera.main;
        }
        if (!canvasGroup) {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        customButtonSprite.ChangeSprite(player.playerId, customButtonSprite.buttonType);
        gunButton.ChangeSprite(player.playerId, gunButton.buttonType);
        repairButton.ChangeSprite(player.playerId, repairButton.buttonType);
        moveButton.ChangeSprite(player.playerId, moveButton.buttonType);
        playerColor = CharacterSelectController.I.playerColors[player.playerId];
        buttonRadial.color = playerColor;
        //Position UI
        transform.parent.position = RectTransformUtility.WorldToScreenPoint(cam, player.transform.position + worldSpacePositionOffset);

        // Each enable plays the sound and particles, so every time the panel is shown counts as
        // one level-up event.
        AudioController.I.PlayOneShot(levelUpSound, player.transform);
        player.levelUpParticles.Play();
    }

    void Update() {
        //Position UI
        transform.parent.position = Vector3.Lerp(transform.position, RectTransformUtility.WorldToScreenPoint(cam, player.transform.position + worldSpacePositionOffset), Time.deltaTime * lerpSpeed);

        // Stays true unless the main radial is actively filling this frame; once full, or while
        // the player is busy, it drains instead.
        bool recedeButtonRadial = true;
        //If player not doing anything, let them select the level up button
        if (PlayerNotDoingAnything()) {
            canvasGroup.alpha = 1f;

            //Keep track of input button radial
            if (!hasSelectedLevelUp) {
                // With a fill duration of 2, each frame adds deltaTime / 2, so about 2 seconds of
                // holding fills the radial from empty; SelectLevelUp runs on the first frame it is
                // already full.
                if (player.input.interactHold) {
                    if (buttonRadial.fillAmount < 1f) {
                        recedeButtonRadial = false;
                        buttonRadial.fillAmount += Time.deltaTime / buttonRadialFillDuration;
                    } else {
                        SelectLevelUp();
                    }
                }
            }
        } else {
            // While carrying, near something or not idle or walking, the panel fades to the
            // unavailable alpha and the main radial does not fill.
            canvasGroup.alpha = unavailableAlphaPercent;
        }

        Image selectedButtonRadial = null;
        //Select skill that should be progressed
        if (hasSelectedLevelUp && !hasSelectedSkill) {
            // Overrides the faded alpha above, so the skill choice stays fully visible once the
            // level-up has been opened.
            canvasGroup.alpha = 1f;
            // The else-if chain means only one skill fills per frame, with Dialogue1 taking
            // priority over Dialogue2 and Dialogue2 over Dialogue3.
            if (CharacterSelectController.I.rewiredPlayers[player.playerId].GetButton("Dialogue1")) {
                selectedButtonRadial = gunRadial;
                gunRadial.fillAmount += Time.deltaTime / buttonRadialFillDuration;
                // A skill already at maxPointsPerSkill can fill but is never chosen, so the player
                // has to pick another skill.
                if (gunRadial.fillAmount >= 1 && GameController.I.experienceC.playerExperienceStats[player.playerId].gunPoints < GameController.I.experienceC.maxPointsPerSkill) {
                    SkillSelected(SkillType.gun);
                }
            } else if (CharacterSelectController.I.rewiredPlayers[player.playerId].GetButton("Dialogue2")) {
                selectedButtonRadial = repairRadial;
                repairRadial.fillAmount += Time.deltaTime / buttonRadialFillDuration;
                if (repairRadial.fillAmount >= 1 && GameController.I.experienceC.playerExperienceStats[player.playerId].repairPoints < GameController.I.experienceC.maxPointsPerSkill) {
                    SkillSelected(SkillType.repair);
                }
            } else if (CharacterSelectController.I.rewiredPlayers[player.playerId].GetButton("Dialogue3")) {
                selectedButtonRadial = moveRadial;
                moveRadial.fillAmount += Time.deltaTime / buttonRadialFillDuration;
                if (moveRadial.fillAmount >= 1 && GameController.I.experienceC.playerExperienceStats[player.playerId].movePoints < GameController.I.experienceC.maxPointsPerSkill) {
                    SkillSelected(SkillType.move);
                }
            }
        }

        //Recede button radial if not being pressed
        if (buttonRadial.fillAmount > 0f & recedeButtonRadial) {
            buttonRadial.fillAmount -= Time.deltaTime / buttonRadialFillDuration;
        }

        // Skills not held this frame drain back toward zero; after a skill is chosen none drain,
        // so the chosen radial stays full until the panel disables.
        if (gunRadial.fillAmount > 0f && selectedButtonRadial != gunRadial && !hasSelectedSkill) {
            gunRadial.fillAmount -= Time.deltaTime / buttonRadialFillDuration;
        }
        if (repairRadial.fillAmount > 0f && selectedButtonRadial != repairRadial && !hasSelectedSkill) {
            repairRadial.fillAmount -= Time.deltaTime / buttonRadialFillDuration;
        }
        if (moveRadial.fillAmount > 0f && selectedButtonRadial != moveRadial && !hasSelectedSkill) {
            moveRadial.fillAmount -= Time.deltaTime / buttonRadialFillDuration;
        }

    }

    /// <summary>
    /// True only when the player is idle or walking and has no carried package and no nearby
    /// package, interactable or interactable slot.
    /// </summary>
    bool PlayerNotDoingAnything() {
        //Make sure that the player isn't doing anything when they are leveling up
        if (player.characterState == Character.State.idle || player.characterState == Character.State.walking) {
            if (player.packageBeingCarried == null && player.primaryNearbyPackage == null && player.primaryNearbyInteractable == null && player.primaryNearbyInteractableSlot == null) {
                return true;
            }
        }
        return false;
    }

    void SelectLevelUp() {
        hasSelectedLevelUp = true;
        // Called with false only to redraw the existing dots; the skill argument is ignored in
        // that case.
        UpdateSkillPoints(false, SkillType.gun);
        anim.SetBool("levelUp", true);
        //Pause player input
        player.input.inputEnabled = false;

        AudioController.I.PlayOneShot(levelUpPanelSound, player.transform);
    }

    /// <summary>
    /// The point is gained before UpdateSkillPoints so the redraw counts it; for example gunPoints
    /// going from 2 to 3 lights dots 0 to 2 and grows dot 2.
    /// </summary>
    void SkillSelected(SkillType skillType) {
        //Level up player stat
        GameController.I.experienceC.GainASkillPoint(player.playerId, skillType);

        //Sync across network
        object[] data = new object[] { player.photonView.ViewID, (byte)skillType };
        PhotonNetwork.RaiseEvent(NetworkingController.I.playerAddSkillPoint, data, RaiseEventOptions.Default, SendOptions.SendReliable);

        hasSelectedSkill = true;
        player.input.inputEnabled = true;

        UpdateSkillPoints(true, skillType);

        //Track
        if (player && player.playerId == 0) {
            AnalyticsController.I.LevelUpCharacter(GameController.I.experienceC.playerExperienceStats[player.playerId].playerLevel, skillType);
        }
        // The delay leaves the grown dot and the full radial visible briefly before the panel
        // hides.
        Invoke("DisableGameObject", disableDelay);
    }

    /// <summary>
    /// The loop runs over the gun array's length and indexes the repair and move arrays with the
    /// same i, so those arrays need at least as many entries; a dot is shown for each point below
    /// the count.
    /// </summary>
    void UpdateSkillPoints(bool hasNewSkill, SkillType newSkill) {
        for (int i = 0; i < gunSkillPoints.Length; i++) {
            if (GameController.I.experienceC.playerExperienceStats[player.playerId].gunPoints > i) {
                gunSkillPoints[i].color = playerColor;
                gunSkillPoints[i].gameObject.SetActive(true);
            } else {
                gunSkillPoints[i].gameObject.SetActive(false);
            }

            if (GameController.I.experienceC.playerExperienceStats[player.playerId].repairPoints > i) {
                repairSkillPoints[i].color = playerColor;
                repairSkillPoints[i].gameObject.SetActive(true);
            } else {
                repairSkillPoints[i].gameObject.SetActive(false);
            }

            if (GameController.I.experienceC.playerExperienceStats[player.playerId].movePoints > i) {
                moveSkillPoints[i].color = playerColor;
                moveSkillPoints[i].gameObject.SetActive(true);
            } else {
                moveSkillPoints[i].gameObject.SetActive(false);
            }

        }

        // The newest dot sits at index points minus one, so the matching count must be at least 1
        // here, which holds after GainASkillPoint.
        if (hasNewSkill) {
            GameObject newPoint = null;
            if (newSkill == SkillType.gun) {
                newPoint = gunSkillPoints[GameController.I.experienceC.playerExperienceStats[player.playerId].gunPoints - 1].gameObject;
            } else if (newSkill == SkillType.repair) {
                newPoint = repairSkillPoints[GameController.I.experienceC.playerExperienceStats[player.playerId].repairPoints - 1].gameObject;
            } else if (newSkill == SkillType.move) {
                newPoint = moveSkillPoints[GameController.I.experienceC.playerExperienceStats[player.playerId].movePoints - 1].gameObject;
            } else {
                Debug.LogError("Skill type not recognized: " + newSkill);
            }

            if (newPoint) {
                newPoint.GetComponent<GrowObject>().GrowGameObject();
            }

            AudioController.I.PlayOneShot(levelUpSound, player.transform);
        }

    }

    /// <summary>
    /// Clears only the main radial and the two selection flags and closes the animator state, so
    /// the next enable starts back at the hold-to-level prompt.
    /// </summary>
    void ResetVariables() {
        buttonRadial.fillAmount = 0;
        hasSelectedLevelUp = false;
        hasSelectedSkill = false;
        anim.SetBool("levelUp", false);
    }

    void DisableGameObject() {
        ResetVariables();
        gameObject.SetActive(false);
    }
}
