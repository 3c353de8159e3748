/*
 * Makes one arm of the rotating boss. On enable the arm puts itself in the station's arms slot for
 * its armIndex, and in Start it moves under the matching arm parent and uses the matching HUD
 * slider. The master switches the arm on or off by RPC, so every client changes bot ticking, nuke
 * auto-charge, bot targeting and interactable damage at the same time. When the arm's ship starts
 * dying, it reports to the station on every client, and the master rotates the station after a
 * delay.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class RotatingSpacestationArm : MonoBehaviourPun
{
    [SerializeField] private int armIndex;
    [Tooltip("How long after ship death started should the arm wait before rotating the spacestation")]
    [SerializeField] private float shipDeathRotationDelay = 3f;
    [SerializeField] private MegaWeaponNuke nukeLauncher;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private BossRotatingSpacestation spacestationParent;

    private Ship _ship = null;
    /// <summary>
    /// The Ship component is fetched on first use and cached after that.
    /// </summary>
    public Ship ship { get { if (_ship == null) _ship = GetComponent<Ship>(); return _ship; } }

    private void OnEnable()
    {
        ship.health.shipStartDeath.AddListener(new UnityEngine.Events.UnityAction(ShipDied));
        spacestationParent = FindObjectOfType<BossRotatingSpacestation>();
        // When both objects exist at scene load, this slot is filled before the station's Start
        // calls EnableFirstArm, so that call can find the arm.
        spacestationParent.arms[armIndex] = this;
    }

    private void Start()
    {
        // Start runs after OnEnable, so spacestationParent is already set here.
        transform.parent = spacestationParent.armParents[armIndex];
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        ship.health.customHealthSlider = spacestationParent.healthSliders[armIndex];
        // The ship's health now drives the station's HUD slider for this arm, and the slider is
        // refreshed at once.
        ship.health.healthSlider = ship.health.customHealthSlider;
        ship.health.healthSlider.UpdateSliders(ship.health, false);
    }

    public void ToggleArmEnabled(bool on)
    {
        if (!PhotonNetwork.IsMasterClient)
            return;

        photonView.RPC("ToggleArmEnabledSynced", RpcTarget.All, on);
    }

    [PunRPC]
    private void ToggleArmEnabledSynced(bool on)
    {
        ToggleBots(on);
        ToggleNukeCountdown(on);
        ToggleTargetableByFriendlyBots(on);
        ToggleCanTakeDamage(on);
    }

    private void ToggleBots(bool on)
    {
        if (ship.botController.bots.Count > 0)
        {
            foreach (Bot b in ship.botController.bots)
            {
                if (b && b.gameObject.activeInHierarchy)
                {
                    // An enabled bot ticks once straight away instead of waiting for its next
                    // tick.
                    b.tickEnabled = on;
                    if (on)
                        b.Tick();
                    b.TogglePathfinding(on);
                }
            }
        }
    }

    private void ToggleNukeCountdown(bool on)
    {
        nukeLauncher.autoCharge = on;
        // The charge is reset on every toggle, so an arm that comes back starts its countdown from
        // the beginning.
        nukeLauncher.ResetChargePercent();
    }

    private void ToggleTargetableByFriendlyBots(bool on)
    {
        ship.targetableByBots = on;
    }

    private void ToggleCanTakeDamage(bool on)
    {
        if (ship.interactables.Count > 0)
        {
            for (int i = 0; i < ship.interactables.Count; i++)
            {
                if (ship.interactables[i] != null && ship.interactables[i].interactableHealth != null)
                    ship.interactables[i].interactableHealth.canTakeDamage = on;
            }
        }
    }

    public void DeactivateInteractables()
    {
        foreach (Interactable i in ship.interactables)
            i.Deactivate();
    }

    private void ShipDied()
    {
        // This runs before the master check so that every client counts the death. Only the master
        // goes on to rotate.
        spacestationParent.ArmDied();

        if (!PhotonNetwork.IsMasterClient)
            return;

        StartCoroutine(RotateSpacestationAfterDelay());
    }

    private IEnumerator RotateSpacestationAfterDelay()
    {
        if (shipDeathRotationDelay > 0) //Maintain the delay so the player does not instantly know to look at the new arm
            yield return new WaitForSeconds(shipDeathRotationDelay);

        spacestationParent.RotateSpacestation();
    }

    private void OnDisable()
    {
        ship.health.shipStartDeath.RemoveListener(ShipDied);
    }
}
