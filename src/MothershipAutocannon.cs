/*
 * A gun that fires on its own, on the master client only, while it is switched on. The time
 * between shots is the XP manager's "autoCannon" value at a level equal to the cannon's rounded
 * seconds active. Before each shot the master picks a random player-ship interactable that bots
 * may target and that can take damage, then sends its view ID by RPC to every client, so all
 * clients hold the same currentAimTarget. SetTargetPosition then copies that target into a
 * projectile. Nothing fires until ToggleAutoCannon(true) is called.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;

public class MothershipAutocannon : Gun
{
    [Header("Auto Cannon")]
    [Tooltip("Starting value variation of timeSinceLastShot so all cannons don't fire at the same time")]
    [SerializeField] private Vector2 startingShotDurationVariance = new Vector2(-2f, 2f);
    [SerializeField] private XpManager xpManager;

    [Header("Debug")]
    [ReadOnly] [SerializeField] private bool isOn;
    [ReadOnly] [SerializeField] private float timeSinceLastShot;
    [Tooltip("How long the cannon has been active in total")]
    [ReadOnly] [SerializeField] private float secondsActive;
    [ReadOnly] [SerializeField] private Transform currentAimTarget;
    
    public override void OnEnable()
    {
        base.OnEnable();
        // Rerolled on every enable. For example, a roll of -1.5 with a 3 second interval gives the
        // first shot after 4.5 seconds of firing time.
        float startingShotDur = Random.Range(startingShotDurationVariance.x, startingShotDurationVariance.y);
        timeSinceLastShot = startingShotDur;
    }

    public override void Update()
    {
        base.Update();
        
        // Other clients never count time or fire; they only receive the AimSynced RPC.
        if (isOn && PhotonNetwork.IsMasterClient)
        {
            secondsActive += Time.deltaTime;
            
            // A broken cannon, or one being repaired, pauses only the shot timer. secondsActive
            // keeps rising, so the level still climbs during repairs.
            if (state != State.broken && state != State.beingRepaired)
            {
                // calculate the time between fire based on how long the cannon has been active and the xp manager
                int level = Mathf.RoundToInt(secondsActive);
                // Level is seconds active rounded, e.g. 12.6 seconds gives level 13. The returned
                // value is used directly as the seconds between shots.
                float timeBetweenShotsBasedOnLevel = xpManager.GetXPValue("autoCannon", level);
                    
                timeSinceLastShot += Time.deltaTime;
                // The timer is set back to zero rather than reduced by the interval, so any time
                // past the threshold is dropped.
                if (timeSinceLastShot >= timeBetweenShotsBasedOnLevel)
                {
                    // select target ship
                    Aim();
                    
                    // fire projectile
                    Fire();
                    
                    // reset timing
                    timeSinceLastShot = 0f;
                }
            }
        }
    }

    public void ToggleAutoCannon(bool on)
    {
        isOn = on;
    }

    private void Aim()
    {
        // -1 means no target. It is still broadcast so that clients clear an old target.
        int targetPhotonID = -1;
        if (GameController.I.variables.playerShip)
        {
            if (GameController.I.variables.playerShip.interactables != null && GameController.I.variables.playerShip.interactables.Count > 0)
            {
                List<InteractableHealth> healths = new List<InteractableHealth>();
                for (int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++)
                {
                    if (GameController.I.variables.playerShip.interactables[i].interactableHealth != null)
                    {
                        InteractableHealth health = GameController.I.variables.playerShip.interactables[i].interactableHealth;
                        if (health.canBeTargetedByBots && health.canTakeDamage)
                        {
                            healths.Add(health);
                        }
                    }
                }

                if (healths.Count > 0)
                {
                    // random component
                    int rand = Random.Range(0, healths.Count);
                    targetPhotonID = healths[rand].interactable.photonView.ViewID;
                }
            }
        }

        // RpcTarget.All includes the master, so the master sets its own currentAimTarget through
        // the same RPC path.
        photonView.RPC("AimSynced", RpcTarget.All, targetPhotonID);
    }
    
    [PunRPC]
    private void AimSynced(int targetPhotonID)
    {
        // Cleared first, so an ID of -1 or an ID with no matching view leaves the cannon without a
        // target.
        currentAimTarget = null;
        if (targetPhotonID >= 0)
        {
            PhotonView targetPV = PhotonView.Find(targetPhotonID);
            if (targetPV)
            {
                currentAimTarget = targetPV.transform;
            }
        }
    }

    public override void SetTargetPosition(Projectile projectile)
    {
        if (GameController.I.variables.playerShip == null)
        {
            return;
        }
        
        // With no aim target, the projectile's target fields are left as they were.
        if (currentAimTarget)
        {
            projectile.targetShip = GameController.I.variables.playerShip;
            projectile.targetInteractable = currentAimTarget.GetComponent<Interactable>().interactableHealth;
            // Stored as an offset from the player ship's position, not as a world position.
            projectile.targetPosRelativeToShip = currentAimTarget.position - projectile.targetShip.transform.position;
        }
    }
}
