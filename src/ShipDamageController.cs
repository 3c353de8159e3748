/*
 * Shows a ship's repairable hull damage as crack indicators and its permanent damage as extra
 * crack sprites. Only the owner of the PhotonView chooses which indicators to show, hide or make
 * repairable. The owner applies each change locally and raises a reliable Photon event carrying
 * the ship's ViewID. NetworkingClient_EventReceived on other clients filters on that ViewID and
 * applies the change through the same private toggle methods. The number of visible cracks follows
 * currentRedDamage in steps of damagePerIndicator. Permanent damage sprites are driven by
 * ShowPermanentDamage and are not sent over the network by this class.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class ShipDamageController : MonoBehaviourPun {
        //repairable
    [Header("Fixable Hull Damage")]
    [Tooltip("Of all the indicators, how many (selected randomly) should show when ship is at max damage")]
    public int maxIndicatorsToShow = 8;

    //permanent damage
    [Header("Permanent Hull Damage")]
    [Tooltip("When the ship takes non-repairable damage, what % of that cannot be repaired by fixing damage indicators")]
    [Range(0,1)]
    [SerializeField] private float _permanentDamagePercent = 0.30f;
    [Tooltip("Of all the permanent cracks, how many (selected randomly) should show when ship is at max permanent damage")]
    [SerializeField] private int maxPermanentDamageSpritesToShow = 10;
    [SerializeField] private GameObject[] permanentDamageSprites;
    [Header("Debug")]
    [ReadOnly] public bool indicatorsAreRepairable;
    /// <summary>
    /// Holds permanent damage not yet shown as a sprite, so a remainder carries over from one
    /// ShowPermanentDamage call to the next.
    /// </summary>
    [ReadOnly, SerializeField] private float currentInvisiblePermanentDamage;

    //cached
    [HideInInspector] public ShipDamageIndicator[] damageIndicators;
    private Ship ship;

    private void Awake() {
        ship = GetComponentInParent<Ship>();
        // Indicators are gathered once here. The checks below only log an error; they do not
        // disable the component.
        damageIndicators = GetComponentsInChildren<ShipDamageIndicator>();
        if (maxIndicatorsToShow > damageIndicators.Length) {
            Debug.LogError("Max damage indicators higher than indicators available");
            return;
        }
        if (maxIndicatorsToShow <= 0) {
            Debug.LogError("Ship damage indicators set to 0");
            return;
        }

    }

    private void OnEnable() {
        // Subscribing while enabled and unsubscribing in OnDisable keeps a disabled ship from
        // reacting to toggle events.
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    private void OnDisable() {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }

    private void Start() {
    }

    public float permanentDamagePercent {
        get {
            // Demo challenge mode overrides everything else.
            if (DemoController.I.demoModeEnabled && DemoController.I.gameMode == DemoController.Mode.challenge) {
                return DemoController.I.demoChallengePermanentDamagePercent;
            }
            // Otherwise the scenario's permanentDamage value of 0 gives 0 and 2 gives 1. Any other
            // value gives the inspector percent scaled by the difficulty modifier, e.g. 0.30 × 1.5
            // = 0.45.
            if (ScenarioController.I.currentScenario.permanentDamage == 0) {
                return 0;
            }
            else if (ScenarioController.I.currentScenario.permanentDamage == 2) {
                return 1;
            }
            return _permanentDamagePercent * GameController.I.difficultyC.greyHealthModifier;
        }
    }

    public float damagePerIndicator {
        get {
            // For example, 400 max hull with 8 indicators makes each visible crack stand for 50
            // damage.
            return ship.health.maxHullHealth / maxIndicatorsToShow;
        }
    }

    private void ToggleIndicatorFromEvent(int indicatorIndex, bool on) {
        damageIndicators[indicatorIndex].ToggleIndicator(on);
    }

    public void ShowDamageIndicators() {
        // Non-owners never decide which cracks appear; they only receive the owner's events.
        if (!photonView.IsMine) {
            return;
        }
        if (ship.health.currentRedDamage <= 0) {
            Debug.Log("Trying to show damage on ship with full health");
        }
        //intro mission - only show 1 crack at a time
        else if (GameController.I.missionC.currentMission && GameController.I.missionC.currentMission == GameController.I.missionC.intro) {
            for (int a = 0; a < damageIndicators.Length; a++) {
                if (damageIndicators[a].isVisible) {
                    return;
                }
            }
            // Picks from all indicators, because the loop above has confirmed that none is
            // visible.
            int randomIndicator = Random.Range(0, damageIndicators.Length);
            ToggleIndicatorFromEvent(randomIndicator, true);
            object[] content = new object[] { ship.photonView.ViewID, randomIndicator, true };
            PhotonNetwork.RaiseEvent(NetworkingController.I.shipToggleDamageIndicator, content, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
        }
        else {
            #region OG
            // One damagePerIndicator is subtracted for each crack already visible, then random
            // hidden cracks are added until the rest is covered. For example, with 50 per crack,
            // 120 red damage and one visible crack, 70 remains, so two more are shown (70, then
            // 20, then -30).
            float damageToShow = ship.health.currentRedDamage;
            int indicatorsVisible = 0;
            for (int i = 0; i < damageIndicators.Length; i++) {
                if (damageIndicators[i].isVisible) {
                    indicatorsVisible++;
                    damageToShow -= damagePerIndicator;
                }
            }

            while (damageToShow > 0) {
                List<ShipDamageIndicator> availableIndicators = new List<ShipDamageIndicator>();
                foreach (ShipDamageIndicator indicator in damageIndicators) {
                    if (!indicator.isVisible) {
                        availableIndicators.Add(indicator);
                    }
                }
                // If every indicator is already visible, this logs and returns, which also skips
                // the repairability check below.
                if (availableIndicators.Count <= 0) {
                    Debug.LogError("No damage indicators found to show");
                    return;
                }
                int randomIndicator = Random.Range(0, availableIndicators.Count);
                // The event carries the index into damageIndicators rather than into the temporary
                // list, so each receiver looks the crack up in its own array.
                int indicatorIndex = System.Array.IndexOf(damageIndicators, availableIndicators[randomIndicator]);
                ToggleIndicatorFromEvent(indicatorIndex, true);
                object[] content = new object[] { ship.photonView.ViewID, indicatorIndex, true };
                PhotonNetwork.RaiseEvent(NetworkingController.I.shipToggleDamageIndicator, content, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
                damageToShow -= damagePerIndicator;
            }
            #endregion
        }

        //turn on indicator repairability when timeline gets to certain point
        if (ShouldEnableRepairability()) {
            ToggleIndicatorRepairability(true);
        }
    }

    public void HideDamageIndicators() {
        if (!photonView.IsMine) {
            return;
        }
        // Visible cracks are collected first and then hidden one by one, each with its own event.
        List<ShipDamageIndicator> visibileIndicators = new List<ShipDamageIndicator>();
        foreach (ShipDamageIndicator indicator in damageIndicators) {
            if (indicator.isVisible) {
                visibileIndicators.Add(indicator);
            }
        }
        if (visibileIndicators.Count > 0) {
            //remove one at a time
            for (int i = 0; i < visibileIndicators.Count; i++) {
                int indicatorIndex = System.Array.IndexOf(damageIndicators, visibileIndicators[i]);
                ToggleIndicatorFromEvent(indicatorIndex, false);
                object[] content = new object[] { ship.photonView.ViewID, indicatorIndex, false };
                PhotonNetwork.RaiseEvent(NetworkingController.I.shipToggleDamageIndicator, content, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
            }
        }
    }

    private bool ShouldEnableRepairability() {
        // Repair is allowed with no current mission or during minigame, shop or custom missions.
        // For any other mission it is allowed only once the mission is complete.
        if (!GameController.I.missionC.currentMission ||
            GameController.I.missionC.currentMission.type == Mission.Type.minigame ||
            GameController.I.missionC.currentMission.type == Mission.Type.shop ||
            GameController.I.missionC.currentMission.type == Mission.Type.custom
            )
        {
            return true;
        }
        if (GameController.I.missionC.currentMission && GameController.I.missionC.missionComplete) {
            return true;
        }
        return false;
    }

    public void ToggleIndicatorRepairability(bool on) {
        if (!photonView.IsMine) {
            return;
        }
        // Applies locally first and then tells other clients, the same pattern as the crack
        // toggles.
        ToggleIndicatorRepairabilityFromEvent(on);
        object[] content = new object[] { ship.photonView.ViewID, on };
        // This state is sent reliably, like the per-crack toggles, so every client's
        // repairability stays in step.
        PhotonNetwork.RaiseEvent(NetworkingController.I.shipToggleIndicatorRepairability, content, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendReliable);
    }

    private void ToggleIndicatorRepairabilityFromEvent(bool on) {
        // This flag is read by each indicator's ToggleIndicator, Deactivate and PlayerCanInteract.
        indicatorsAreRepairable = on;
        foreach (ShipDamageIndicator indicator in damageIndicators) {
            if (indicator.isVisible) {
                //set indicator visible, let player know is repairable
                if (on) {
                    // Only visible cracks change state. Broken marks them as repairable, while
                    // Deactivate puts them back to unusable.
                    indicator.ChangeInteractableState(null, Interactable.State.broken);
                }
                else {
                    indicator.Deactivate();
                }
                indicator.repairIcon.ToggleTooltip(on);
            }
        }

        if (on) {
            // Turning repairability on also calls RepairAllInteractables on the ship's health.
            ship.health.RepairAllInteractables(true, false, true);
        }
    }

    public void ShowPermanentDamage(float damage) {
        // Nothing happens when there are no sprites, when the percent is zero or below, or when
        // the damage is zero.
        if (permanentDamageSprites.Length == 0 || permanentDamagePercent <= 0 || damage == 0) {
            return;
        }

        currentInvisiblePermanentDamage += damage;
        // For example, 400 max hull with 10 sprites gives 40 per sprite. Adding 95 shows two
        // sprites and leaves 15 for the next call. Once every sprite is active, the damage is
        // still subtracted with nothing new shown.
        float damagePerSprite = ship.health.maxHullHealth / maxPermanentDamageSpritesToShow;
        while (currentInvisiblePermanentDamage >= damagePerSprite) {
            List<GameObject> invisibleSprites = new List<GameObject>();
            foreach(GameObject damageSprite in permanentDamageSprites) {
                if (!damageSprite.activeInHierarchy) {
                    invisibleSprites.Add(damageSprite);
                }
            }
            if (invisibleSprites.Count > 0) {
                int randomSprite = Random.Range(0, invisibleSprites.Count);
                invisibleSprites[randomSprite].SetActive(true);
            }

            currentInvisiblePermanentDamage -= damagePerSprite;
        }
    }

    public void HideAllPermanentDamage() {
        if (permanentDamageSprites.Length == 0) {
            return;
        }
        foreach (GameObject spr in permanentDamageSprites) {
            spr.SetActive(false);
        }
        // Clearing the store means partial damage from before the reset does not bring back a
        // sprite early.
        currentInvisiblePermanentDamage = 0;
    }

    private void NetworkingClient_EventReceived(ExitGames.Client.Photon.EventData obj) {
        // Indicator events carry [ViewID, index, on] and repairability events carry [ViewID, on].
        // Only events whose ViewID matches this ship are applied.
        if (obj.Code == NetworkingController.I.shipToggleDamageIndicator) {
            object[] data = (object[])obj.CustomData;
            int photonViewId = (int)data[0];
            if (ship && ship.photonView && ship.photonView.ViewID == photonViewId) {
                int indicatorIndex = (int)data[1];
                bool on = (bool)data[2];
                ToggleIndicatorFromEvent(indicatorIndex, on);
            }
        }
        else if (obj.Code == NetworkingController.I.shipToggleIndicatorRepairability) {
            object[] data = (object[])obj.CustomData;
            int photonViewId = (int)data[0];
            if (ship && ship.photonView && ship.photonView.ViewID == photonViewId) {
                bool on = (bool)data[1];
                ToggleIndicatorRepairabilityFromEvent(on);
            }
        }
    }
}
