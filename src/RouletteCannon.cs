/*
 * Runs the roulette cannon's turret on top of the Gun base class: aiming, firing volleys, and
 * switching itself on and off across the network. When RouletteCannonController finishes a charge,
 * its FireSynced RPC calls FireRouletteCannon on every client. Only the master then runs the
 * volley coroutine, which picks a random targetable interactable on the player ship for each shot
 * and sends that choice to all clients as a PhotonView id. Switching on or off also goes from the
 * master to all clients through ToggleRouletteCannonSynced, which keeps the controller's on and
 * paused flags opposite and swaps the model between its own materials and the broken material.
 * While paused, FixedUpdate fills the pause slider, and when it is full the master turns the
 * cannon back on and resumes any volley that was cut short.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;
using UnityEngine.UI;

public class RouletteCannon : Gun, IPunObservable {
    [Header("Roulette Cannon")]
    [SerializeField] private RouletteCannonController rouletteController;
    [SerializeField] private RouletteCannonCharger[] chargers;
    [SerializeField] private Transform rotationParent;
    [SerializeField] private GameObject healthyModel;
    [SerializeField] private Material brokenMat;

    [Header("Timings")] 
    [SerializeField] private float durationBetweenShotsInVolley = 1;
    [SerializeField] private float pauseDuration = 20f;

    [EventRef]
    public string powerDownSound;

    [Header("Pause Canvas")] 
    [SerializeField] private Slider pauseSlider;
    [SerializeField] private CanvasGroup pauseSliderCanvasGroup;
    [SerializeField] private Transform pauseSliderPosition;

    [Header("Debug")] 
    [ReadOnly] [SerializeField] private Transform currentAimTarget;
    [Range(0f, 1f)] [SerializeField] private float pauseChargeLevel = 0f;
    /// <summary>
    /// The running volley enumerator. It is assigned only on the master and cleared when a volley
    /// ends normally, so null means no volley is pending and the turret may ease back to rest.
    /// </summary>
    private IEnumerator fireCo;

    /// <summary>
    /// Rest pose the turret returns to between volleys. It is captured in OnEnable.
    /// </summary>
    private Quaternion cannonStartingRotation = Quaternion.identity;
    /// <summary>
    /// Indexed in parallel with modelMeshes. Both material lists are filled once, on the first
    /// toggle.
    /// </summary>
    private List<Material[]> modelDefaultMats = new List<Material[]>();
    private List<Material[]> modelBrokenMats = new List<Material[]>();
    private MeshRenderer[] modelMeshes = null;

    public override void OnEnable() {
        base.OnEnable();
        // The rotation is captured before any aiming happens, so it is the pose FixedUpdate slerps
        // back to.
        cannonStartingRotation = rotationParent.localRotation;
        GameController.I.missionC.completeMissionEvent.AddListener(DisableRouletteCannon);
    }

    private void FixedUpdate() {
        if (fireCo == null) {
            // The blend factor is the frame step, so each call closes that fraction of the
            // remaining angle. For example, a 0.02 step closes 2% of the remaining angle, so the
            // turret approaches rest smoothly and never overshoots.
            rotationParent.localRotation = Quaternion.Slerp(rotationParent.localRotation, cannonStartingRotation, Time.deltaTime);
        }

        if (pauseSliderCanvasGroup.alpha > 0f) {
            // Keeps the visible pause slider pinned over the cannon by projecting
            // pauseSliderPosition into screen space with cam.
            pauseSliderCanvasGroup.transform.position = RectTransformUtility.WorldToScreenPoint(cam, pauseSliderPosition.position);
        }
        
        if (rouletteController.isPaused) {
            // Every client fills the slider locally. With pauseDuration 20, the charge rises by
            // 0.05 per second and is full after 20 seconds.
            pauseChargeLevel = Mathf.Clamp(pauseChargeLevel + Time.deltaTime / pauseDuration, 0, 1);
            pauseSlider.value = pauseChargeLevel;
            // Only the master may restart the cannon. The restart also resets pauseChargeLevel
            // through the synced toggle.
            if (pauseChargeLevel >= 1 && PhotonNetwork.IsMasterClient) {
                ToggleRouletteCannon(true);
                // A volley stopped by a power-down keeps its enumerator in fireCo, so restarting
                // it continues from the shot where it was interrupted instead of beginning again.
                if (fireCo != null)  StartCoroutine(fireCo);
            }
        }
    }

    /// <summary>
    /// Mission-completion listener, registered in OnEnable and removed in OnDisable.
    /// </summary>
    private void DisableRouletteCannon() {
        ToggleRouletteCannon(false);
    }

    public void StartRouletteCannon() {
        StartCoroutine(StartingCoroutine());
    }
    
    private IEnumerator StartingCoroutine() {
        // With a delay of zero or less, the cannon switches on in the same frame the start is
        // requested.
        if (rouletteController.startingDelay > 0) yield return new WaitForSeconds(rouletteController.startingDelay);
        ToggleRouletteCannon(true);
    }

    public void ToggleRouletteCannon(bool on) {
        // Non-master clients never decide the state; they receive it through the RPC below.
        if (!PhotonNetwork.IsMasterClient) return;
        photonView.RPC("ToggleRouletteCannonSynced", RpcTarget.All, on);
    }

    [PunRPC]
    private void ToggleRouletteCannonSynced(bool on) {
        // After this step isOn and isPaused are always opposite. Toggling either way zeroes the
        // pause charge, so each pause counts its full duration from the start.
        rouletteController.isOn = on;
        rouletteController.isPaused = !on;
        pauseChargeLevel = 0;
        pauseSlider.value = pauseChargeLevel;

        if (on) {
            // Restores the charging loop at once when the charge was already past the sound
            // threshold before the pause.
            if (rouletteController.currentChargePercent > rouletteController.chargingSoundStartPercent) {
                rouletteController.ToggleChargingSound(true);
            }
            pauseSliderCanvasGroup.alpha = 0;
            // If every charger broke while the cannon was off, they are restored on power-up so
            // the cycle can continue.
            ReenableChargersIfAllBroken();
        }
        else {
            rouletteController.ToggleChargingSound(false);
            AudioController.I.PlayOneShot(powerDownSound, transform, Ship.Type.enemyShip);
            pauseSliderCanvasGroup.alpha = 1;
            // Both the base gun's firing and the volley are halted. fireCo is left set, so
            // FixedUpdate keeps the turret aimed and the volley can resume later.
            if (firingCoroutine != null) StopCoroutine(firingCoroutine);
            if (fireCo != null) StopCoroutine(fireCo);
        }

        // Materials are captured lazily on the first toggle. Each broken array is sized to its
        // renderer's slot count so every submesh gets replaced.
        if (modelMeshes == null && healthyModel != null) {
            modelMeshes = healthyModel.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < modelMeshes.Length; i++) {
                modelDefaultMats.Add(modelMeshes[i].sharedMaterials);
                modelBrokenMats.Add(new Material[modelMeshes[i].sharedMaterials.Length]);
            }
        }

        if (modelMeshes != null) {
            for (int i = 0; i < modelMeshes.Length; i++) {
                if (on) {
                    modelMeshes[i].sharedMaterials = modelDefaultMats[i];
                }
                else {
                    // Every slot gets brokenMat, so a renderer with three submeshes shows
                    // brokenMat on all three.
                    for (int j = 0; j < modelBrokenMats[i].Length; j++) {
                        modelBrokenMats[i][j] = brokenMat;
                    }
                    modelMeshes[i].sharedMaterials = modelBrokenMats[i];
                }
            }
        }
    }

    /// <summary>
    /// Null entries are ignored, so an array of nothing but nulls counts as all broken. Max health
    /// is raised on every client, and only the master triggers the repair, so the repair happens
    /// once.
    /// </summary>
    private void ReenableChargersIfAllBroken() {
        bool allBroken = true;
        for (int i = 0; i < chargers.Length; i++) {
            if (chargers[i] != null) {
                if (chargers[i].state != Interactable.State.broken) {
                    allBroken = false;
                    break;
                }
            }
        }

        if (allBroken) {
            for (int i = 0; i < chargers.Length; i++) {
                if (chargers[i] != null && ship != null) {
                    chargers[i].interactableHealth.baseMaxRelativeHealth = 1;
                }
            }
            if (PhotonNetwork.IsMasterClient) {
                for (int i = 0; i < chargers.Length; i++) {
                    if (chargers[i] != null) {
                        chargers[i].interactableHealth.CompleteRepair(false, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The projectiles are stored on every client because FireSynced runs everywhere, but only the
    /// master runs the volley. A new volley replaces any unfinished one.
    /// </summary>
    public void FireRouletteCannon(int numberOfShots, GameObject[] projectilesToUse) {
        projectiles = projectilesToUse;
        if (!PhotonNetwork.IsMasterClient) return;
        if (fireCo != null) StopCoroutine(fireCo);
        fireCo = FiringCoroutine(numberOfShots);
        StartCoroutine(fireCo);
    }

    /// <summary>
    /// Rings count down the shots left. For a volley of 3 they show 2, 1 and then 0. Afterward they
    /// refill over time to currentVolleyProjectileCount, which FireSynced has already advanced to
    /// the next volley's size.
    /// </summary>
    private IEnumerator FiringCoroutine(int numberOfShots) {
        for (int i = 0; i < numberOfShots; i++) {
            Aim();
            Fire();
            rouletteController.ActivateRings(numberOfShots - (i + 1), true);
            GameController.I.variables.cam.ShakeCamera(CameraController.ShakeType.medium);
            for (int j = 0; j < GameController.I.variables.players.Length; j++) {
                if (GameController.I.variables.players[j] != null && GameController.I.variables.players[j].input != null) {
                    GameController.I.variables.players[j].input.RumbleController(PlayerInputController.RumbleIntensity.medium,
                        PlayerInputController.RumbleDuration.medium, 0);
                }
            }
            // With zero or a negative gap, every shot of the volley fires in the same frame.
            if (durationBetweenShotsInVolley > 0) yield return new WaitForSeconds(durationBetweenShotsInVolley);
        }
        rouletteController.ActivateRings(rouletteController.currentVolleyProjectileCount, false);
        // Clearing fireCo lets FixedUpdate return the turret to its rest pose.
        fireCo = null;

        yield return null;
    }

    /// <summary>
    /// Only damageable, bot-targetable interactables on the player ship are candidates, and one is
    /// picked uniformly at random. When there are none, -1 is sent, and clients clear the aim and
    /// keep their current rotation.
    /// </summary>
    private void Aim() {
        int targetPhotonId = -1;
        if (GameController.I.variables.playerShip && GameController.I.variables.playerShip.interactables != null 
                                                  && GameController.I.variables.playerShip.interactables.Count > 0) {
            List<InteractableHealth> availableTargets = new List<InteractableHealth>();
            for (int i = 0; i < GameController.I.variables.playerShip.interactables.Count; i++) {
                if (GameController.I.variables.playerShip.interactables[i].interactableHealth != null) {
                    InteractableHealth iH = GameController.I.variables.playerShip.interactables[i].interactableHealth;
                    if (iH.canBeTargetedByBots && iH.canTakeDamage) {
                        availableTargets.Add(iH);
                    }
                }
            }

            if (availableTargets.Count > 0) {
                int rand = UnityEngine.Random.Range(0, availableTargets.Count);
                // A view id is sent because RPC arguments must be serializable; each client
                // resolves it back to its own object.
                targetPhotonId = availableTargets[rand].interactable.photonView.ViewID;
            }
        }
        photonView.RPC("AimSynced", RpcTarget.All, targetPhotonId);
    }

    [PunRPC]
    private void AimSynced(int targetPhotonID) {
        currentAimTarget = null;
        if (targetPhotonID >= 0) {
            PhotonView targetView = PhotonView.Find(targetPhotonID);
            if (targetView) {
                currentAimTarget = targetView.transform;
                // The target's height is replaced with the turret's own, so the turret only turns
                // about the vertical axis.
                Vector3 direction = new Vector3(targetView.transform.position.x, rotationParent.position.y,
                                        targetView.transform.position.z) - rotationParent.position;
                rotationParent.forward = direction;
            }
        }
    }

    /// <summary>
    /// The projectile is left unchanged when there is no player ship or no resolved aim target.
    /// Otherwise it records the target's offset from the ship's position along with the ship and
    /// the target's health.
    /// </summary>
    public override void SetTargetPosition(Projectile projectile) {
        if (GameController.I.variables.playerShip == null) return;
        if (currentAimTarget) {
            projectile.targetShip = GameController.I.variables.playerShip;
            projectile.targetInteractable = currentAimTarget.GetComponent<Interactable>().interactableHealth;
            projectile.targetPosRelativeToShip = currentAimTarget.position - projectile.targetShip.transform.position;
        } 
    }

    /// <summary>
    /// This override has an empty body, so state-change requests have no effect on the cannon.
    /// </summary>
    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex) {
    }

    private void OnDisable() {
        GameController.I.missionC.completeMissionEvent.RemoveListener(DisableRouletteCannon);
    }
}
