/*
 * A ship interactable that charges while idle and, when fully charged and used, repairs the ship's
 * other damaged interactables. The charge rises by deltaTime divided by the upgrade's cooldown,
 * and a charged indicator material shows when it is full. Use arrives through the synced
 * state-change RPC. Every client plays the particles and counts the pulse, but only the master
 * client performs the repairs. RepairPulseBotTarget reads the charge, repairAmount and
 * minNumberOfRepairsForBots from this component.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class RepairPulse : Interactable
{
    public int repairAmount = 2;
    [SerializeField]
    private Image chargeRadial;
    [SerializeField]
    private ParticleSystem pulseParticles;
    [Tooltip("If bots want to use repair pulse, how many damaged items should it be able to repair before they use it")]
    public int minNumberOfRepairsForBots = 4;

    [SerializeField]
    private MeshRenderer chargedIndicator;
    [SerializeField]
    private Material chargedMat;
    [SerializeField]
    private Material unchargedMat;
    private Material[] chargedMatArray;   
    private Material[] unchargedMatArray;

    [Header("Debug")]
    [ReadOnly]
    [SerializeField]
    private int currentTimesActivatedThisCharge;
    
    public override void OnEnable()
    {
        base.OnEnable();

        // The one-element arrays are built once per enable, so the per-frame sharedMaterials
        // assignment reuses them instead of allocating.
        chargedMatArray = new Material[1] { chargedMat };
        unchargedMatArray = new Material[1] { unchargedMat };
    }

    // Activated
    public override void Update()
    {
        base.Update();

        if (state == State.idle)
        {
            // For example, with a cooldown of 20 the charge gains 0.05 per second and is full
            // after 20 idle seconds. The clamp keeps it between 0 and 1.
            currentChargePercent = Mathf.Clamp(currentChargePercent + Time.deltaTime / interactableUpgrade.cooldown, 0, 1);
            chargeRadial.fillAmount = currentChargePercent;

            if(currentChargePercent >= 1)
            {
                chargedIndicator.sharedMaterials = chargedMatArray;
            }
            else
            {
                chargedIndicator.sharedMaterials = unchargedMatArray;
            }
        }
    }

    /// <summary>
    /// While uncharged, only a player carrying a toolbox or an upgrade may interact. Once charged,
    /// whatever the base allows is kept.
    /// </summary>
    public override bool PlayerCanInteract(PlayerController player)
    {
        bool canInteract = base.PlayerCanInteract(player);

        if (canInteract && currentChargePercent < 1)
        {
            if(player.packageBeingCarried == null || (player.packageBeingCarried.packageType != Package.Type.toolbox && player.packageBeingCarried.packageType != Package.Type.upgrade))
            {
                canInteract = false;
            }
        }

        return canInteract;
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        // Only a change into the inUse state triggers a pulse.
        if (toStateIndex == (byte)State.inUse)
        {
            Character character = null;
            if(characterPhotonViewId >= 0)
            {
                PhotonView characterView = PhotonView.Find(characterPhotonViewId);
                character = characterView != null ? characterView.GetComponent<Character>() : null;
            }

            // Repair
            bool repairing = false;
            // Carrying an upgrade means the use is not a pulse, so neither the charge nor the
            // pulse counter is touched.
            if(character && character.packageBeingCarried && character.packageBeingCarried.packageType == Package.Type.upgrade)
            {
                repairing = true;
            }

            if (!repairing && currentChargePercent >= 1)
            {
                // Animation
                Pulse();
            }

            // Deactivate follows every inUse change, so the interactable does not stay in use.
            Deactivate();
        }
    }   

    /// <summary>
    /// The charge stays full until capacity pulses have been used. With capacity 2, the first pulse
    /// leaves it full and the second resets it to 0.
    /// </summary>
    private void Pulse()
    {
        // Animation
        pulseParticles.Play();     
        
        // Reset charge
        currentTimesActivatedThisCharge++;
        if (currentTimesActivatedThisCharge >= interactableUpgrade.capacity)
        {
            currentChargePercent = 0;
            chargeRadial.fillAmount = currentChargePercent;
            currentTimesActivatedThisCharge = 0;
        }

        if (!PhotonNetwork.IsMasterClient) return;

        // Repair damaged interactables
        if (ship && ship.interactables.Count > 0)
        {
            for (int i = 0; i < ship.interactables.Count; i++)
            {
                if (ship.interactables[i] == null || ship.interactables[i].interactableUpgrade == null) continue;
                InteractableHealth interactableHealth = ship.interactables[i].interactableHealth;
                // Broken interactables are skipped unless their repairable hull damage is at least
                // repairAmount. Those being repaired or in use are always skipped.
                if(ship.interactables[i].state == State.broken)
                {
                    // Repair only if enough repairable damage is left
                    if (!interactableHealth || interactableHealth.currentRepairableHullDamage < repairAmount)
                    {
                        continue;
                    }
                }
                else if(ship.interactables[i].state == State.beingRepaired || ship.interactables[i].state == State.inUse)
                {
                    continue;
                }

                // Only interactables below their upgrade's maxHealth are repaired.
                if (interactableHealth && interactableHealth.currentHealth < interactableHealth.interactable.interactableUpgrade.maxHealth)
                {
                    interactableHealth.CompleteRepair(true, true, repairAmount);
                }
            }
        }
    }
}
