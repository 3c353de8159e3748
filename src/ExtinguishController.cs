/*
 * Puts out one fire automatically after a delay when auto-extinguish is armed, and keeps every
 * client in step over Photon RPCs. ToggleAutoExtinguish sets the arm flag on all clients.
 * AutoExtinguishInteractable starts a single delayed coroutine. That coroutine extinguishes the
 * fire, disarms the flag everywhere and sends the burning interactable's view ID, so each client
 * highlights it and reports the mod on the HUD.
 */
using System.Collections;
using UnityEngine;

using Photon.Pun;

public class ExtinguishController : MonoBehaviourPun
{
    [Tooltip("How long after the fire has started should it be extinguished")]
    [SerializeField] private float extinguishDelay = 2f;

    [Header("Debug")]
    public bool autoExtinguishNextFire = false;

    public void ToggleAutoExtinguish(bool on)
    {
        photonView.RPC(nameof(ToggleAutoExtinguishSynced), RpcTarget.All, on);
    }

    [PunRPC]
    void ToggleAutoExtinguishSynced(bool on)
    {
        autoExtinguishNextFire = on;
    }

    IEnumerator extinguishCo = null;
    public void AutoExtinguishInteractable(InteractableFire interactableFire)
    {
        if (interactableFire == null) { return; }
        // Only one extinguish can be pending; requests that arrive while the coroutine waits are
        // dropped.
        if (extinguishCo != null) { return; }

        extinguishCo = ExtinguishInt(interactableFire);
        StartCoroutine(extinguishCo);
    }

    IEnumerator ExtinguishInt(InteractableFire interactableFire)
    {
        yield return new WaitForSeconds(extinguishDelay);
        if (interactableFire == null) { extinguishCo = null; yield break; }
        interactableFire.ExtinguishFireOrPreFire(null, false, false);
        // Disarms the flag on all clients once this fire is put out.
        ToggleAutoExtinguish(false);

        int interactablePhotonID = -1;

        if (interactableFire.health && interactableFire.health.interactable)
        {
            interactablePhotonID = interactableFire.health.interactable.photonView.ViewID;
        }
        // Sends -1 when the fire has no health or interactable link; receivers then log an error
        // and skip both the highlight and the HUD report.
        photonView.RPC("AutoExtinguishInteractableSynced", RpcTarget.All, interactablePhotonID);
        extinguishCo = null;
    }

    void OnDisable()
    {
        // Unity stops running coroutines on disable, so the pending handle is released here.
        extinguishCo = null;
    }

    [PunRPC]
    void AutoExtinguishInteractableSynced(int interactablePhotonID)
    {
        if (interactablePhotonID < 0) { Debug.LogError("Trying to auto-extinguish but can't find interactable"); return; }
        PhotonView photonView = PhotonView.Find(interactablePhotonID);

        if (photonView == null) { Debug.LogError("Trying to auto-extinguish but can't find interactable with ID: " + interactablePhotonID); return; }
        Interactable interactable = photonView.GetComponent<Interactable>();
        
        if (interactable) { GameController.I.modC.extinguishMod.HighlightInteractable(interactable); }
        GameController.I.variables.hud.modsPanel.ModTriggered(GameController.I.modC.extinguishMod);
    }
}
