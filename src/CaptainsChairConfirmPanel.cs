/*
 * Chooses the one message the chair's confirm panel shows and whether its confirm and cancel
 * buttons appear. CaptainsChair reads those buttons to decide whether a second interact press
 * warps or releases the seat. AssignConfirmPanelText hides every text, then checks, in priority
 * order: hull breaches, an unfinished tutorial, a shop, an unfinished combat-like mission, and
 * otherwise shows the leave-mission message. The ship and chair references are looked up from the
 * parents on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaptainsChairConfirmPanel : MonoBehaviour
{
    public CustomButtonSprite confirmButton;
    [SerializeField]
    private CustomButtonSprite cancelButton;

    [SerializeField]
    private Text leaveMissionText;
    [SerializeField]
    private Text leaveShopText;
    [SerializeField]
    private Text leaveWorldText;
    [SerializeField]
    private Text leaveTutorialText;
    [SerializeField]
    private Text mapNotAvailableText;
    [SerializeField]
    private Text hullIsBreachedText;
    [SerializeField]
    private Text crewMustBeAboardText;

    DefaultPanel defaultPanel;

    Ship _ship;
    /// <summary>
    /// Found once from the parents and cached for later calls.
    /// </summary>
    Ship ship
    {
        get
        {
            if (!_ship)
            {
                _ship = GetComponentInParent<Ship>();
            }
            return _ship;
        }
    }   
    CaptainsChair captainsChair;

    public void AssignConfirmPanelText()
    {
        TurnAllTextsOff();

        // With no current mission the type stays custom, which falls through to the leave-mission
        // message unless the hull is breached.
        Mission.Type missionType = Mission.Type.custom;
        
        if (GameController.I.missionC.currentMission)
        {
            missionType = GameController.I.missionC.currentMission.type;
        }

        // A breach outranks everything, even a shop, and hides the buttons. If there is no oxygen
        // meter, this check is skipped.
        if (ship.health.healthSlider.oxygenMeter && ship.health.healthSlider.oxygenMeter.numberOfHullBreaches > 0)
        {
            ToggleButtons(false);
            hullIsBreachedText.gameObject.SetActive(true);
        }
        else if ((bool)GameController.I.missionC.currentMission && GameController.I.missionC.currentMission == GameController.I.missionC.intro && !GameController.I.missionC.missionComplete)
        {
            ToggleButtons(true);
            leaveTutorialText.gameObject.SetActive(true);
        }
        else if (missionType == Mission.Type.shop)
        {
            ToggleButtons(true);
            leaveShopText.gameObject.SetActive(true);
        }
        else if (!GameController.I.missionC.missionComplete && (missionType == Mission.Type.boss || missionType == Mission.Type.survival || missionType == Mission.Type.combat || missionType == Mission.Type.combat_challenging || missionType == Mission.Type.epilogue))
        {
            ToggleButtons(false);
            mapNotAvailableText.gameObject.SetActive(true);
        }
        else
        {
            ToggleButtons(true);
            leaveMissionText.gameObject.SetActive(true);
        }
    }

    void TurnAllTextsOff()
    {
        leaveMissionText.gameObject.SetActive(false);
        leaveShopText.gameObject.SetActive(false);
        leaveWorldText.gameObject.SetActive(false);
        leaveTutorialText.gameObject.SetActive(false);
        mapNotAvailableText.gameObject.SetActive(false);
        hullIsBreachedText.gameObject.SetActive(false);
        crewMustBeAboardText.gameObject.SetActive(false);
    }

    /// <summary>
    /// The sprites change to the seated player's bindings only when the seated character is a
    /// PlayerController. Otherwise they keep their previous look. Whether confirmButton is visible
    /// is what CaptainsChair checks.
    /// </summary>
    void ToggleButtons(bool on)
    {
        if (!captainsChair)
        {
            captainsChair = GetComponentInParent<CaptainsChair>();
        }

        if (captainsChair.characterUsingObject && captainsChair.characterUsingObject is PlayerController)
        {
            PlayerController player = captainsChair.characterUsingObject as PlayerController;
            confirmButton.ChangeSprite(player.playerId, CustomButtonSprite.Button.interact);
            cancelButton.ChangeSprite(player.playerId, CustomButtonSprite.Button.back);

        }
        confirmButton.gameObject.SetActive(on);
        cancelButton.gameObject.SetActive(on);
    }

    /// <summary>
    /// Delegates to the DefaultPanel on the same object, which is fetched once and cached.
    /// </summary>
    public void ShrinkPanel()
    {
        if (!defaultPanel)
        {
            defaultPanel = GetComponent<DefaultPanel>();
        }

        defaultPanel.ShrinkPanel();
    }
}
