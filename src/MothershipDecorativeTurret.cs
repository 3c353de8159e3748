/*
 * A visual-only turret on a background piece. ResetTurret arms it, picks a random firing depth and
 * plays charging particles. When the turret's world Z drops below that depth it fires once, with
 * firing particles, a one-shot sound and recoil. The background scroller re-arms it each time its
 * piece is recycled.
 */
using Rewired;
using UnityEngine;
using FMODUnity;
using Photon.Pun;

public class MothershipDecorativeTurret : MonoBehaviour
{
    [Header("Timing")]
    [Tooltip("The min and max values for where the turret is positioned when it fires")]
    [SerializeField] private float minFiringZPos;
    [SerializeField] private float maxFiringZPos;

    [Header("Particles")]
    [SerializeField] private ParticleSystem chargingParticles;
    [SerializeField] private ParticleSystem firingParticles;

    [Header("SFX")]
    [EventRef] public string firingSound;
    private GunRecoil recoil;
    
    [Header("Debug")]
    [SerializeField] private float firingZPos;
    [SerializeField] private bool hasFired;

    private void OnEnable()
    {
        recoil = GetComponent<GunRecoil>();
    }

    private void Update()
    {
        if (!hasFired)
        {
            // hasFired limits this to one shot per reset.
            if (transform.position.z < firingZPos)
            {
                Fire();
            }
        }
    }

    public void ResetTurret()
    {
        hasFired = false;
        firingZPos = Random.Range(minFiringZPos, maxFiringZPos);
        chargingParticles.Play();
    }

    private void Fire()
    {
        hasFired = true;
        
        chargingParticles.Stop();
        firingParticles.Play();
        AudioController.I.PlayOneShot(firingSound, transform, Ship.Type.enemyShip);
        
        recoil.Recoil();
    }
}
