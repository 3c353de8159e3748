/*
 * Runs the roulette cannon's charge cycle, effect rotation, volley-size rings and charging sound.
 * The master raises currentChargePercent while the cannon is on and not paused, and streams it to
 * other clients. At full charge it broadcasts FireSynced, which fires the cannon with the current
 * volley size and effect projectiles, advances the volley size, rolls a new charge duration and
 * resets the charge, and then the master advances the effect. Every client starts the charging
 * loop when its copy of the charge passes chargingSoundStartPercent.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;

[System.Serializable]
public class RouletteEffect {
    public RouletteCannonController.RouletteEffectName name;
    public Sprite icon;
    public GameObject[] projectiles;
}

public class RouletteCannonController : MonoBehaviourPun, IPunObservable {
    [SerializeField] private RouletteEffect[] effects;

    [Header("Timing")] 
    public float startingDelay = 15f;
    [SerializeField] private float effectRotationDuration = 4;
    [SerializeField] private float _chargeDurationEasy = 30f;
    [SerializeField] private float _chargeDurationNormal = 18f;
    [SerializeField] private float _chargeDurationHard = 15f;
    /// <summary>
    /// Random offset in seconds added to each new charge. With normal difficulty at 18 and a range
    /// of -3 to 3, a charge lasts 15 to 21 seconds.
    /// </summary>
    [SerializeField] private Vector2 chargeDurationVariation = new Vector2(-3, 3);
    /// <summary>
    /// Base charge time for the current difficulty. An unrecognized difficulty logs an error and
    /// falls back to 20 seconds.
    /// </summary>
    float chargeDuration {
        get {
            if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.easy) return _chargeDurationEasy;
            if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.normal) return _chargeDurationNormal;
            if (GameController.I.difficultyC.currentDifficulty == DifficultyController.Difficulty.hard) return _chargeDurationHard;
            else Debug.LogError("Difficulty not recognized: " + GameController.I.difficultyC.currentDifficulty);
            return 20f;
        }
    }
    [SerializeField] private float ringActivationDelay = 0.8f;

    [Header("UI Elements")] 
    [SerializeField] private MeshRenderer[] volleyCountMeshes;
    [SerializeField] private Material activeMat;
    [SerializeField] private Material inactiveMat;
    [SerializeField] private Image chargingSlider;
    [SerializeField] private ParticleSystem chargingParticles;
    
    [Header("SFX")]
    [EventRef]
    public string chargingSoundLoop;
    [Range(0f, 1f)] [Tooltip("How charged should the gun be before the charging sound begins")]
    public float chargingSoundStartPercent = 0.6f;
    
    [Range(0f, 1f)] public float currentChargePercent = 0f;
    [SerializeField] private RouletteEffectName currentEffect = 0;
    [ReadOnly] [SerializeField] private float effectRotationTimer = 0;
    [Header("Debug")]
    [ReadOnly] 
    public int currentVolleyProjectileCount = 1;
    public bool isOn = false;
    [ReadOnly] public bool isPaused = false;
    
    bool isPlayingChargingLoop = false;
    private IEnumerator ringActivationCo;
    private EventInstance chargingSoundLoopInstance;
    /// <summary>
    /// Used for the first charge, before any FireSynced has rolled a new duration.
    /// </summary>
    [ReadOnly] [SerializeField] private float currentChargeDuration = 15f;

    public enum RouletteEffectName {
        damage,
        fire,
        aoe,
        weaken
    }
    
    private RouletteCannon _rouletteCannon = null;
    /// <summary>
    /// Looked up lazily from the parent hierarchy and cached on first use.
    /// </summary>
    private RouletteCannon rouletteCannon {
        get {
            if (_rouletteCannon == null) _rouletteCannon = GetComponentInParent<RouletteCannon>();
            return _rouletteCannon;
        }
    }

    private void OnEnable() {
        chargingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, chargingSoundLoop, chargingSoundLoopInstance, Ship.Type.enemyShip);
    }

    void Start() {
        ActivateRings(currentVolleyProjectileCount, true);
    }

    void Update() {
        // On other clients the charge comes from the network stream, so the sound starts there
        // once the streamed value crosses the threshold.
        if (currentChargePercent >= chargingSoundStartPercent && !isPlayingChargingLoop && isOn && !isPaused) {
            ToggleChargingSound(true);
        }
        if (PhotonNetwork.IsMasterClient) {
            // With a duration of 18, the charge rises by about 0.056 per second.
            if (isOn && !isPaused) currentChargePercent += Time.deltaTime / currentChargeDuration;
            chargingSlider.fillAmount = currentChargePercent;

            if (currentChargePercent >= 1) {
                photonView.RPC("FireSynced", RpcTarget.All);
                RotateToNextEffect();
            }
        }
    }

    /// <summary>
    /// Finds the current effect's slot and broadcasts the next name, wrapping from last to first:
    /// with damage, fire, aoe, weaken, weaken goes back to damage. If the current effect is not in
    /// the array, nothing is sent.
    /// </summary>
    private void RotateToNextEffect() {
        if (!PhotonNetwork.IsMasterClient) return;
        for (int i = 0; i < effects.Length; i++) {
            if (currentEffect == effects[i].name) {
                if (i >= effects.Length - 1) {
                    photonView.RPC("SwitchToEffectSynced", RpcTarget.All, (byte) effects[0].name);
                }
                else {
                    photonView.RPC("SwitchToEffectSynced", RpcTarget.All, (byte) effects[i + 1].name);
                }

                break;
            }
        }
        effectRotationTimer = 0;
    }

    [PunRPC]
    private void SwitchToEffectSynced(byte toEffectByte) {
        RouletteEffectName toEffect = (RouletteEffectName) toEffectByte;
        RouletteEffect re = GetEffectFromName(toEffect);
        
        currentEffect = toEffect;
    }

    private RouletteEffect GetEffectFromName(RouletteEffectName effectName) {
        for (int i = 0; i < effects.Length; i++) {
            if (effects[i].name == effectName) {
                return effects[i];
            }
        }

        return null;
    }

    [PunRPC]
    private void FireSynced() {
        // The same projectiles are given to the cannon on every client, but only the master's
        // cannon runs the volley.
        rouletteCannon.FireRouletteCannon(currentVolleyProjectileCount, GetEffectFromName(currentEffect).projectiles);

        // Volley size cycles from 1 up to the number of ring meshes. With 3 meshes the sequence is
        // 1, 2, 3, 1.
        if (currentVolleyProjectileCount >= volleyCountMeshes.Length) {
            currentVolleyProjectileCount = 1;
        }
        else {
            currentVolleyProjectileCount += 1;
        }
        
        float durationVariation = Random.Range(chargeDurationVariation.x, chargeDurationVariation.y);
        currentChargeDuration = chargeDuration + durationVariation;
        currentChargePercent = 0;
        chargingSlider.fillAmount = currentChargePercent;

        ToggleChargingSound(false);
    }

    public void ToggleChargingSound(bool on) {
        // Repeated requests for the state already playing do nothing, so callers need not check
        // first.
        if (isPlayingChargingLoop == on) return;
        if (on) {
            chargingParticles.Play();
            AudioController.I.PlayLoop(chargingSoundLoopInstance, "roulette cannon charging");
        }
        else {
            chargingParticles.Stop();
            AudioController.I.StopLoop(chargingSoundLoopInstance);
        }

        isPlayingChargingLoop = on;
    }

    public void ActivateRings(int ringsToActivate, bool activateInstantly) {
        // Counts outside 0 to the number of meshes only log an error. The request still goes to
        // the master's RPC.
        if (ringsToActivate < 0 || ringsToActivate > volleyCountMeshes.Length) {
            Debug.LogError("Roulette cannon can't activate desired number of rings: " + ringsToActivate);
        }
        if (PhotonNetwork.IsMasterClient) {
            photonView.RPC("ActivateRingsSynced", RpcTarget.All, (byte) ringsToActivate, activateInstantly);
        }
    }

    [PunRPC]
    private void ActivateRingsSynced(byte ringsToActivate, bool activateInstantly) {
        // Lights the first N rings and darkens the rest: 2 of 4 gives active, active, inactive,
        // inactive.
        if (activateInstantly) {
            for (int i = 0; i < volleyCountMeshes.Length; i++) {
                if (i < ringsToActivate) {
                    volleyCountMeshes[i].sharedMaterial = activeMat;
                }
                else {
                    volleyCountMeshes[i].sharedMaterial = inactiveMat;
                }
            }
        }
        else {
            // A newer request cancels an unfinished reveal. On an inactive object the coroutine is
            // stored but never started.
            if (ringActivationCo != null) StopCoroutine(ringActivationCo);
            ringActivationCo = ActivateRingsOverTime(ringsToActivate);
            if (gameObject.activeInHierarchy) StartCoroutine(ringActivationCo);
        }
    }

    /// <summary>
    /// Rings light one at a time after an initial wait, and unlit rings switch off without waiting.
    /// With 3 rings and a 0.8 delay, they light at 0.8, 1.6 and 2.4 seconds.
    /// </summary>
    private IEnumerator ActivateRingsOverTime(int ringsToActivate) {
        yield return new WaitForSeconds(ringActivationDelay);
        for (int i = 0; i < volleyCountMeshes.Length; i++) {
            if (i < ringsToActivate) {
                volleyCountMeshes[i].sharedMaterial = activeMat;
                yield return new WaitForSeconds(ringActivationDelay);
            }
            else {
                volleyCountMeshes[i].sharedMaterial = inactiveMat;
            }
        }
        ringActivationCo = null;

        yield return null;
    }

    /// <summary>
    /// Only the charge percent is streamed. The writer sends it, and readers also update their
    /// slider from it.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.IsWriting) {
            stream.SendNext(currentChargePercent);
        }
        else if (stream.IsReading) {
            currentChargePercent = (float) stream.ReceiveNext();
            chargingSlider.fillAmount = currentChargePercent;
        }
    }

    private void OnDisable() {
        AudioController.I.StopLoop(chargingSoundLoopInstance, true);
    }
}
