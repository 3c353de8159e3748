/*
 * Applies a timed, network-synced slow to an interactable, raising its repair, cooldown and
 * gun-charge modifiers. Only the master client decides: ToggleSlow applies the change locally and
 * raises a reliable Photon event carrying the interactable's view ID. Every instance listens for
 * that event and reacts when the ID is its own. A slow ends after slowDuration through a timer
 * that calls ToggleSlow(false), which takes effect only on the master and then reaches the other
 * clients through the same event.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(InteractableHealth))]
public class InteractableSlow : MonoBehaviour
{
    [SerializeField] bool canBeSlowed = true;

    [SerializeField] float slowDuration = 10f;

    [Header("Modifiers")]
    [SerializeField] float _repairDurationModifier = 1.5f;
    [SerializeField] float _cooldownDurationModifier = 1.5f;
    [SerializeField] float _gunChargeDurationModifier = 1.5f;

    [Header("Particles")]
    [SerializeField] ParticleSystem slowedParticles;

    [Header("Debug")]
    [ReadOnly] public bool isSlowed;

    InteractableHealth _health;
    IEnumerator slowCo;

    /// <summary>
    /// Each modifier property returns its serialized factor while slowed and 1 otherwise, so with
    /// the defaults a slowed item reports 1.5 and an unslowed one reports a neutral 1.
    /// </summary>
    public float currentRepairModifier
    {
        get
        {
            if(isSlowed)
            {
                return _repairDurationModifier;
            }
            else
            {
                return 1f;
            }
        }
    }

    public float currentCooldownModifier
    {
        get
        {
            if (isSlowed)
            {
                return _cooldownDurationModifier;
            }
            else
            {
                return 1f;
            }
        }
    }

    public float currentGunChargeModifier
    {
        get
        {
            if (isSlowed)
            {
                return _gunChargeDurationModifier;
            }
            else
            {
                return 1f;
            }
        }
    }

    /// <summary>
    /// Looked up on first use and cached; RequireComponent keeps an InteractableHealth on the
    /// object.
    /// </summary>
    InteractableHealth health
    {
        get
        {
            if(_health == null)
            {
                _health = GetComponent<InteractableHealth>();
            }
            return _health;
        }
    }

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;
    }

    public void ToggleSlow(bool on)
    {
        if(!canBeSlowed)
        {
            return;
        }

        // A burning interactable cannot be slowed, though an existing slow can still be turned
        // off.
        if(on && health.interactableFire && health.interactableFire.isOnFire)
        {
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // The master applies the change itself because the default event options deliver the
            // event to the other clients only.
            ToggleSlowFromEvent(on);

            //Send event
            object[] content = new object[] { health.interactable.photonView.ViewID, on };
            PhotonNetwork.RaiseEvent(NetworkingController.I.interactableToggleSlow, content, RaiseEventOptions.Default, SendOptions.SendReliable);
        }
    }

    /// <summary>
    /// Stopping a running timer first means a second slow restarts the full duration instead of
    /// ending at the first slow's deadline.
    /// </summary>
    void ToggleSlowFromEvent(bool on)
    {
        if (!canBeSlowed)
        {
            return;
        }

        //Stop existing coroutine if there is one
        if (slowCo != null)
        {
            StopCoroutine(slowCo);
            slowCo = null;
        }

        isSlowed = on;
        health.healthPanel.UpdateStatusIcon(on, InteractableHealth.StatusEffect.slow);

        if (on)
        {
            slowedParticles.Play();
            //Check for repairable damage
            if (health.currentRepairableHullDamage > 0)
            {
                // The health panel is shown either way; only its second argument depends on
                // whether repairable hull damage is pending.
                health.healthPanel.ToggleHealthPanel(true, false);
            }
            else
            {
                health.healthPanel.ToggleHealthPanel(true, true);
            }

            // Coroutines cannot start on an inactive object, so an inactive one stays slowed until
            // an off event arrives.
            if (gameObject.activeInHierarchy)
            {
                slowCo = TurnOffSlowAfterDuration();
                StartCoroutine(slowCo);
            }
        }
        else
        {
            slowedParticles.Stop();
        }
    }

    IEnumerator TurnOffSlowAfterDuration()
    {
        yield return new WaitForSeconds(slowDuration);

        // Cleared first so ToggleSlowFromEvent does not stop the coroutine that is calling it.
        slowCo = null;
        ToggleSlow(false);
    }

    /// <summary>
    /// Every InteractableSlow receives every event, so the event code and then the view ID narrow
    /// it to this interactable; the data array is [view ID, on].
    /// </summary>
    private void NetworkingClient_EventReceived(EventData obj)
    {
        if (obj.Code == NetworkingController.I.interactableToggleSlow)
        {
            object[] data = (object[])obj.CustomData;

            int interactableViewID = (int)data[0];

            //Only toggle if there is a photonView AND it matches the affected interactable
            if (health.interactable.photonView && health.interactable.photonView.ViewID == interactableViewID)
            {
                bool activation = (bool)data[1];
                ToggleSlowFromEvent(activation);
            }
        }
    }
    /// <summary>
    /// Pairs with OnEnable, so a disabled component stops handling slow events.
    /// </summary>
    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
