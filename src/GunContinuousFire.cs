/*
 * Makes one trigger into sustained fire. StartContinuousFire, which only the owner sends, tells
 * every client to run ContinuousFire. In beam mode that coroutine keeps one projectile active and
 * drains currentChargePercent each frame; in multiProjectile mode it fires single shots at an even
 * interval. When the meter or the burst runs out, it writes the ammo back to GunManualReload,
 * ejects the clip and calls DisableContinuousFire. That method tells all clients to stop the
 * projectile, effects, sound and charge meter. Update cancels fire when the player lets go unless
 * alwaysFireForFullDuration is set, and OnPhotonSerializeView carries the held-fire flag to remote
 * copies.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using FMODUnity;

[RequireComponent(typeof(Gun))]
public class GunContinuousFire : MonoBehaviourPun, IPunObservable
{
    #region Variables   

        public ContinuousFireType firingType;

        [Tooltip("If gun fires a continuous beam, how long should it fire for before stopping")]
        public float autoFireDuration = 5f;
        [Tooltip("If the player stops holding fire or gets off gun, should the gun continue firing")]
        public bool alwaysFireForFullDuration;

        [Header("Burst Fire")]
        [Tooltip("If the gun fires for its full duration, does it empty its clip (or fire a specific number of projectiles)")]
        public bool burstFire;
        /// <summary>
        /// The number of shots in one burst. It also caps the loop in non-burst mode, through the
        /// clamp in ContinuousFire.
        /// </summary>
        [SerializeField] private int burstFireProjectileCount = 3;

        [Header("SFX")]
        [EventRef] public string continuousFireSoundLoop = "";

        private FMOD.Studio.EventInstance firingSoundLoopInstance;
        private bool sfxPlaying = false;

        [Header("Debug")]  
        [ReadOnly] public float currentChargePercent;
        /// <summary>
        /// Non-null while ContinuousFire runs. GunChargeToFire reads it to hold its own meter at
        /// zero.
        /// </summary>
        [HideInInspector] public IEnumerator continuousFireCoroutine = null;
        public enum ContinuousFireType { beam, multiProjectile };

        private bool fireHeld;//fire input state saved bool (for animator)
        private Gun gun;

    #endregion

    private void OnEnable()
    {
        gun = GetComponent<Gun>();

        if (gun.ship)
            firingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, continuousFireSoundLoop, firingSoundLoopInstance, gun.ship.shipType);
        else
            firingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, continuousFireSoundLoop, firingSoundLoopInstance, Ship.Type.none);    
    }

    private void Update()
    {
        // The ammo radial is only updated from here for a player user and only outside burst mode.
        if (gun.state == Interactable.State.inUse && gun.aimingIndicator && gun.characterUsingObject && gun.characterUsingObject is PlayerController && burstFire == false)
        {
            gun.aimingIndicator.UpdateAmmoRadial(currentChargePercent, 1);
        }

        bool firing = false;
        // The gun's own firingCoroutine and any non-idle charge also count as firing. Releasing
        // fire in the middle of a charge therefore also goes through DisableContinuousFire, which
        // resets the charge.
        if (continuousFireCoroutine != null || gun.firingCoroutine != null || (gun.chargeToFire && gun.chargeToFire.state != GunChargeToFire.State.idle))
        {
            firing = true;
        }

        if (gun.playerInput && firing == true)
        {
            if (!gun.PlayerHoldingFire() && alwaysFireForFullDuration == false)
            {
                DisableContinuousFire();
            }
        }

        // Only the owner works out fireHeld. Other clients take it from OnPhotonSerializeView, and
        // all clients drive the animator with it.
        if (photonView.IsMine)
        {
            if ((gun.PlayerHoldingFire() && gun.CheckIfCanFireOrCharge() == true) || firing == true)
            {
                fireHeld = true;
            }
            else
            {
                fireHeld = false;
            }
        }

        //Animating gun to full aiming stance if firing button is held down
        if (gun.anim)
            gun.anim.SetBool("FireHeld", fireHeld);
    }

    public void StartContinuousFire()
    {
        // A call from a non-owner does nothing, so only the owning client can start fire for
        // everyone.
        if (photonView.IsMine)
            photonView.RPC("StartContinuousFireSynced", RpcTarget.All);
    }

    [PunRPC]
    private void StartContinuousFireSynced()
    {
        // Any run already in progress is stopped first, so two ContinuousFire loops never run at
        // the same time on one client.
        if (continuousFireCoroutine != null)
            StopCoroutine(continuousFireCoroutine);

        // Coroutines cannot start on an inactive object, so the RPC is ignored while the gun is
        // hidden.
        if(gameObject.activeInHierarchy)
        {
            continuousFireCoroutine = ContinuousFire();
            StartCoroutine(continuousFireCoroutine);
        }
    }

    IEnumerator ContinuousFire()
    {
        float waitTime = 0f;

        if (firingType == ContinuousFireType.multiProjectile)
        {
            // Example: with firingDuration 3 and capacity 10, shots are 0.3 seconds apart. In
            // burst mode with 3 projectiles they are 1 second apart. For a beam, waitTime stays 0
            // and is not used.
            if (burstFire == false)
                waitTime = gun.interactableUpgrade.firingDuration / gun.interactableUpgrade.capacity;
            else
                waitTime = gun.interactableUpgrade.firingDuration / burstFireProjectileCount;
        }
        else
        {
            // The beam projectile is turned on once here and then re-aimed every frame inside the
            // loop.
            gun.SetProjectileActive(gun.projectiles[gun.currentProjectileIndex]);
        }

        if (sfxPlaying == false)
        {
            AudioController.I.PlayLoop(firingSoundLoopInstance, "gun continuous fire");
            sfxPlaying = true;
        }

        float overheatSecondTimer = 0f;
        int safetyCheck = 0;

        WaitForSeconds waitBetweenBullets = new WaitForSeconds(waitTime);

        // Example: a burst of 3 with only 2 bullets loaded fires 2 shots. With 0 bullets the loop
        // never runs in any mode, and it goes straight to the clean-up.
        int burstFireRemaining = Mathf.Clamp(burstFireProjectileCount, 0, gun.manualReload.currentBulletCount);
       
        // Stops when the meter is at or below 1%, when the safety counter passes 10000, or when
        // the burst is used up. Only burst mode decreases burstFireRemaining.
        while (currentChargePercent > 0.01f && safetyCheck <= 10000 && burstFireRemaining > 0)
        {
            Projectile proj = gun.projectiles[gun.currentProjectileIndex].GetComponent<Projectile>();
            if (firingType == ContinuousFireType.multiProjectile)
            {
                gun.SetStartingPosition(proj);
                gun.SetOriginGun(proj);
            }

            gun.SetTargetPosition(proj);

            if (firingType == ContinuousFireType.beam)
            {
                // A full beam lasts capacity seconds. For example, capacity 5 drains 0.2 per
                // second. The bullet count rounds up, so 0.43 of capacity 5 gives 3.
                currentChargePercent -= Time.deltaTime / gun.interactableUpgrade.capacity;
                if (gun.manualReload)
                    gun.manualReload.currentBulletCount = Mathf.CeilToInt(currentChargePercent * gun.interactableUpgrade.capacity);
            }
            else if (firingType == ContinuousFireType.multiProjectile)
            {
                gun.SetProjectileActive(gun.projectiles[gun.currentProjectileIndex]);

                if (gun.recoil)
                    gun.recoil.Recoil();
                if (gun.rumble)
                    gun.rumble.ShakeAndRumble();
                if (gun.ship)
                    AudioController.I.PlayOneShot(gun.firingSound, transform, gun.ship.shipType);

                if (burstFire == false)
                {
                    // Outside burst mode, the meter is taken from the bullet count, so this loop
                    // goes on until that count drops to 1% of capacity or less.
                    currentChargePercent = (float)gun.manualReload.currentBulletCount / (float)gun.interactableUpgrade.capacity;
                }
                else
                {
                    // The fraction is read before the decrement. A 3-shot burst shows 1, then 2/3,
                    // then 1/3, and then the loop ends because burstFireRemaining is 0.
                    currentChargePercent = (float)burstFireRemaining / (float)burstFireProjectileCount;
                    burstFireRemaining--;
                }
            }
            else
            {
                Debug.LogError("Continuous firing type not recognized");
            }
         
            if (gun.manualReload)
            {
                if (burstFire == false)
                {
                    gun.manualReload.ammoRadial.fillAmount = currentChargePercent;
                }
                else
                {
                    // In burst mode, the gun radial shows the bullets left in the clip rather than
                    // how far the burst has progressed.
                    gun.manualReload.ammoRadial.fillAmount = (float)gun.manualReload.currentBulletCount / (float)gun.interactableUpgrade.capacity;
                }
            }
            if (gun.aimingIndicator)
            {
                gun.aimingIndicator.UpdateAmmoRadial(currentChargePercent, 1);
                if (burstFire == false)
                {
                    gun.aimingIndicator.UpdateAmmoRadial(currentChargePercent, 1);
                }
                else
                {
                    gun.aimingIndicator.UpdateAmmoRadial((float)gun.manualReload.currentBulletCount / (float)gun.interactableUpgrade.capacity, 1);
                }
            }

            if (firingType == ContinuousFireType.beam)
            {
                // A beam triggers overheat once for every full second of accumulated firing.
                // multiProjectile triggers it once per shot.
                if (gun.overheat)
                {
                    overheatSecondTimer += Time.deltaTime;
                    if (overheatSecondTimer >= 1f)
                    {
                        gun.overheat.Fire();
                        overheatSecondTimer = 0f;
                    }
                }
                yield return null;
            }
            else if (firingType == ContinuousFireType.multiProjectile)
            {
                if (gun.overheat)
                    gun.overheat.Fire();

                yield return waitBetweenBullets;
            }

            // Paused frames are not counted, so a pause cannot use up the 10000-iteration limit.
            if(Time.timeScale > 0)
                safetyCheck++;
            if (safetyCheck > 9999)
                Debug.LogError("Continuous fire loop error");

        }
        // Outside burst mode, the meter ends empty. In burst mode it keeps whatever is left in the
        // clip.
        if (burstFire == false)
        {
            currentChargePercent = 0f;
        }
        else
        {
            currentChargePercent = (float)gun.manualReload.currentBulletCount / (float)gun.interactableUpgrade.capacity;
        }

        if (gun.manualReload)
        {
            if(burstFire == false)
            {
                gun.manualReload.ammoRadial.fillAmount = currentChargePercent;
            }

            // The fraction is turned back into a bullet count, and the clip is ejected whenever
            // manualReload exists, even if a burst left bullets in it.
            gun.manualReload.currentBulletCount = Mathf.RoundToInt(gun.interactableUpgrade.capacity * currentChargePercent);
            gun.manualReload.EjectClip();
        }
        if (gun.aimingIndicator && burstFire == false)
            gun.aimingIndicator.UpdateAmmoRadial(currentChargePercent, 1);
        // For a beam, manualReload.Fire only lowers the count by one, clamped at zero. That method
        // skips its UI update and ejection for continuous guns.
        if (firingType == ContinuousFireType.beam)
        {
            if (gun.manualReload)
                gun.manualReload.Fire();
        }

        // DisableContinuousFire only sends the RPC from the owner. The field is cleared here so
        // that non-owners also see that firing has ended.
        DisableContinuousFire();
        continuousFireCoroutine = null;
        yield return null;
    }

    public void Reload()
    {
        // Refills the meter when ammo is loaded. GunManualReload calls this on every client from
        // its reload RPC.
        currentChargePercent = 1f;
        if (gun.aimingIndicator)
            gun.aimingIndicator.UpdateAmmoRadial(currentChargePercent, 1);
    }

    public void DisableContinuousFire()
    {
        if (photonView.IsMine)
            photonView.RPC("DisableContinuousFireSynced", RpcTarget.All);
    }

    [PunRPC]
    private void DisableContinuousFireSynced()
    {
        if (gun.projectiles[gun.currentProjectileIndex])
            gun.projectiles[gun.currentProjectileIndex].GetComponent<Projectile>().DisableProjectile();

        if (gun.firingParticles)
            gun.firingParticles.Stop();

        if (firingType == ContinuousFireType.beam && gun.recoil)
            gun.recoil.ToggleContinuousRecoil(false);

        if(gun.rumble && gun.characterUsingObject != null)
        {
            PlayerController p = gun.characterUsingObject as PlayerController;
            if (p != null)
            {
                gun.rumble.ToggleContinuousRumble(false, p);
            }
        }

       
        AudioController.I.StopLoop(firingSoundLoopInstance);
        sfxPlaying = false;

        // Stops the loop on every client. This is how a released trigger cuts off a running beam
        // or burst.
        if (continuousFireCoroutine != null)
        {
            StopCoroutine(continuousFireCoroutine);
            continuousFireCoroutine = null;
        }
           

        // Sends GunChargeToFire back to idle with an empty meter.
        if (gun.chargeToFire)
            gun.chargeToFire.ResetChargePercent();
    }

    private void OnDisable()
    {
        AudioController.I.StopLoop(firingSoundLoopInstance, true);
    

        // Beam guns use projectile slot 0 here, and OnDestroy destroys the same slot along with
        // the gun.
        if (firingType == ContinuousFireType.beam && gun.projectiles[0])
        {
            gun.projectiles[0].SetActive(false);
        }
    }



    private void OnDestroy()
    {
        if (firingType == ContinuousFireType.beam && gun.projectiles[0])
        {
            //Destroy projectile when gun destroyed
            Destroy(gun.projectiles[0]);
        }
    }

    /// <summary>
    /// The owner writes fireHeld and the others read it. The write and the read must stay in the
    /// same order and use the same type.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // We own this player: send the others our data
        if (stream.IsWriting)
        {
            stream.SendNext(fireHeld);
        }
        else if (stream.IsReading)
        {
            fireHeld = (bool)stream.ReceiveNext();
        }
    }
}
