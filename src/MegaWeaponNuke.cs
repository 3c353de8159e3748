using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Photon.Pun;

/// <summary>
/// Launches a nuke at the opposing side's ships, with a sound and a flashing arm that speed up as
/// the charge nears full.
/// </summary>
public class MegaWeaponNuke : MegaWeapon {
    [Tooltip("When firing, launcher should disable the placeholder nuke model and enable projectile")]
    [SerializeField] private GameObject gOToDisableOnFire = null;
    [Tooltip("When the gameobject is disabled on fire, should it respawn?")]
    [SerializeField] private float disabledGORespawnTime = 2f;
    
    [SerializeField] private NukeProjectile projectile = null;
    [Tooltip("How high above its target ship(s) should the projectile aim for an explode")]
    [SerializeField] private float targetDetonationHeight = 20f;
    
    [EventRef] public string chargingAlarmSound = ""; //Plays at the megaweapon, at regular interval, linearly increasing in frequency as it reaches certain point in charge

    [Range(0f, 1f)]
    [SerializeField] private float minimumChargeForAlarm = 0.5f;
    [SerializeField] private float startingTimeBetweenAlarmSounds = 1f;
    [SerializeField] private float minTimeBetweenAlarmSounds = 0.1f;
    
    [Header("Charging Alarm")]
    [SerializeField] private MeshRenderer armToFlashOnAlarm = null;
    [SerializeField] private Material defaultMeshMat = null;
    [SerializeField] private Material alarmMeshMat = null;

    [SerializeField] private float alarmVisualDuration = 0.3f;
    private float alarmTimer = 0f;
    private IEnumerator alarmVisualCoroutine = null;

    private Ship targetShip;

    private Vector3 projectileStartingPosition = Vector3.zero;
    private Quaternion projectileStartingRotation = Quaternion.identity;

    private Material[] mats;

    //--

    public override void OnEnable () {
        base.OnEnable();

        // Stores the launch pose so each shot can put the reused projectile back there.
        projectileStartingPosition = projectile.transform.localPosition;
        projectileStartingRotation = projectile.transform.localRotation;

        // The array from sharedMaterials is kept and has its first slot swapped to flash the arm.
        mats = armToFlashOnAlarm.sharedMaterials;
    }

    public override void Start () {
        base.Start();
        
        if (ship.shipType == Ship.Type.enemyShip) {
            targetShip = GameController.I.variables.playerShip;
        }
    }
    
    public override void Update () {
        // An enemy launcher with no player ship to target neither charges nor sounds its alarm; a
        // player launcher does not use targetShip.
        if (ship.shipType == Ship.Type.enemyShip && targetShip == false) {
            return;
        }
        
        base.Update();
        
        if (autoCharge) {
            if (currentMegaWeaponChargePercent > minimumChargeForAlarm && chargingAlarmSound != "") {
                alarmTimer += Time.deltaTime;
                
                // Maps the charge above the threshold onto 0..1; with threshold 0.5 a charge of
                // 0.75 gives 0.5.
                float alarmSoundPercent = (currentMegaWeaponChargePercent - minimumChargeForAlarm)/(1f - minimumChargeForAlarm);
                // Interval shrinks linearly toward full charge; with start 1 and 0.75 charge it is
                // 0.5 s, never below minTimeBetweenAlarmSounds.
                float timeBetweenSounds = Mathf.Clamp(startingTimeBetweenAlarmSounds * (1f - alarmSoundPercent), minTimeBetweenAlarmSounds, startingTimeBetweenAlarmSounds);
                
                if (alarmTimer >= timeBetweenSounds) {
                    AudioController.I.PlayOneShot(chargingAlarmSound, transform);

                    //Show visual
                    if (alarmVisualCoroutine != null) {
                        StopCoroutine(alarmVisualCoroutine);
                    }
                    alarmVisualCoroutine = FlashAlarmVisual();
                    StartCoroutine(alarmVisualCoroutine);
                    
                    alarmTimer = 0f;
                }
            }
        }
    }

    [PunRPC] public override void FireSynced () {
        base.FireSynced();
        // Reset, target and activation happen in this order so the projectile's OnEnable sees the
        // target already set.
        SetProjectileStartingPosition();
        SetProjectileTarget();
        SetProjectileActive();
        
        //Disable the placeholder nuke mesh over the launcher
        gOToDisableOnFire.SetActive(false);
        if (unlimitedAmmo) {
            StartCoroutine(RespawnDisabledGO());
        }
    }

    private void SetProjectileStartingPosition () {
        projectile.transform.localPosition = projectileStartingPosition;
        projectile.transform.localRotation = projectileStartingRotation;
    }
    
    private void SetProjectileTarget () {
        Vector3 centerPoint = Vector3.zero; //Determines the center point that'll be used to calculate the detonation point
        
        List<Ship> targetShips = new List<Ship>(); //Create a list of target ships
        if (ship.shipType == Ship.Type.playerShip) { //Projectile should target all active enemy ships
            foreach (Ship s in GameController.I.variables.activeEnemyShips) {
                targetShips.Add(s);
                centerPoint += s.transform.position;
                // The first active enemy becomes the projectile's target ship; the detonation
                // point still uses all of them.
                if (projectile.targetShip == false) { //Assign one of the enemy ships as the projectile's target ship
                    projectile.targetShip = s;
                }
            }
        } else { //Player ship is only legitimate target for enemy ships' projectiles
            if (GameController.I.variables.playerShip) {
                targetShips.Add(GameController.I.variables.playerShip);
                centerPoint = GameController.I.variables.playerShip.transform.position;
                projectile.targetShip = GameController.I.variables.playerShip;
            }
        }

        //Get the midpoint of the targets
        if (targetShips.Count > 1) { //Player shoudln't be able to target multiple enemy ships anyway, but if there are two or more targets, aim for the midpoint
            // The sum is divided only for two or more targets; with none the point stays at the
            // origin.
            centerPoint /= (targetShips.Count);
        }

        // Example: one ship at (10,0,5) and height 20 gives a detonation point of (10,20,5).
        centerPoint += Vector3.up * targetDetonationHeight; //Calculate the desired target position, moved up on the Y axis
        
        projectile.targetPosWorldSpace = centerPoint;
    }
    
    private void SetProjectileActive () {
        projectile.gameObject.SetActive(true);
    }
    
    //--

    private IEnumerator FlashAlarmVisual () { //Called when the megaweapon reaches its charge alarm sounds are enabled
        mats[0] = alarmMeshMat;
        armToFlashOnAlarm.sharedMaterials = mats; //Update material visual
        
        if (alarmVisualDuration > 0f) {
            yield return new WaitForSeconds(alarmVisualDuration);    
        }
        
        mats[0] = defaultMeshMat;
        armToFlashOnAlarm.sharedMaterials = mats;
        
        alarmVisualCoroutine = null;
        yield return null;
    }
    
    private IEnumerator RespawnDisabledGO () {
        if (disabledGORespawnTime > 0) {
            yield return new WaitForSeconds(disabledGORespawnTime);    
        }

        gOToDisableOnFire.SetActive(true);
            
        yield return null;
    }
}
