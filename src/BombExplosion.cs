/*
 * Runs a bomb's detonation. Explode starts a coroutine that hides the model, plays the explosion
 * effects and sound, and grows an impact-radius mesh. It then marks the bomb exploded and, on the
 * master client only, damages the ship's interactables within range. The ship, package and
 * projectile components are looked up on first access, and subclasses replace ExplosionImpact
 * while keeping the same timing and effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class BombExplosion : MonoBehaviourPun
{
    [Header("Impact Visuals")]
    [Tooltip("How far around the bomb will interactables be impacted")]
    public float range = 10;
    [Tooltip("Gameobject representing the model of the (pre-explosion) bomb")]
    [SerializeField] private GameObject model;
    [Tooltip("Mesh used to demonstrate bomb's impact radius")]
    [SerializeField] private Transform effectMesh;
    [Tooltip("How long the impact mesh takes to grow to full size")]
    public float effectGrowDuration = 0.3f;
    [SerializeField] private bool disableModelOnExplode = true;

    [Header("Particles")]
    [Tooltip("The particles that play the moment the bomb explodes")]
    [SerializeField] private ParticleSystem explosionParticles;
    [Tooltip("The particles that play continuously as the bomb drains")]
    [SerializeField] private ParticleSystem drainParticles;

    [Header("SFX")]
    [Tooltip("Sound when bomb explodes"), FMODUnity.EventRef]
    public string explosionSound = "";
    [Tooltip("Sound loop when bomb is continuously draining"), FMODUnity.EventRef]
    public string drainingSoundLoop = "";

    [Header("Debug"), ReadOnly]
    public bool exploded;
    [ReadOnly]
    public float explosionDamage;
    private IEnumerator explosionCoroutine;
    private FMOD.Studio.EventInstance drainingSoundLoopInstance;

    //cashes ship component on first use, use 'ship' to access rather than '_ship'
    private Ship _ship;
    [HideInInspector] public Ship ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponentInParent<Ship>();
            }
            return _ship;
        }
    }

    private BombPackage _bombPackage;
    [HideInInspector] public BombPackage bombPackage
    {
        get
        {
            if (_bombPackage == null)
            {
                _bombPackage = GetComponent<BombPackage>();
            }
            return _bombPackage;
        }
    }

    private BombProjectile _bombProjectile;
    private BombProjectile bombProjectile
    {
        get
        {
            if (_bombProjectile == null)
            {
                _bombProjectile = GetComponent<BombProjectile>();
            }
            return _bombProjectile;
        }
    }

    private void Start()
    {
        // Damage is fixed once at start from the spawning launcher's upgrade times the scenario's
        // multiplier; for example, 20 times 1.5 gives 30. The launcher reference must already be
        // set when Start runs.
        explosionDamage = bombPackage.bombLauncherThatSpawnedPackage.interactableUpgrade.damage * ScenarioController.I.currentScenario.bombDamage;
    }

    public void Explode()
    {
        // Stopping any running explosion first means a second Explode call restarts the sequence
        // instead of running two at once.
        if (explosionCoroutine != null)
        {
            StopCoroutine(explosionCoroutine);
        }
        explosionCoroutine = ExplosionCoroutine();
        StartCoroutine(explosionCoroutine);
    }

    public virtual IEnumerator ExplosionCoroutine()
    {
        if (disableModelOnExplode)
        {
            model.SetActive(false);
        }
        if (explosionParticles)
        {
            explosionParticles.Play();
        }
        if (explosionSound != "")
        {
            AudioController.I.PlayOneShot(explosionSound, transform, ship.shipType);
        }
        if (drainingSoundLoop != "")
        {
            drainingSoundLoopInstance = AudioController.I.AssignLoopInstance(transform, drainingSoundLoop, drainingSoundLoopInstance, ship.shipType);
        }

        if (effectMesh)
        {
            float diameter = range * 2;
            effectMesh.gameObject.SetActive(true);
            // Each frame, growSpeed gains deltaTime divided by effectGrowDuration and is added to
            // the scale, so growth accelerates. With a duration of 0.3 at 60 frames per second,
            // growSpeed rises about 0.056 per frame, and a range of 10 needs a scale of 20.
            float growSpeed = 0.01f;
            effectMesh.localScale = Vector3.one * growSpeed;
            effectMesh.gameObject.SetActive(true);
            while (effectMesh.localScale.x < diameter)
            {
                growSpeed += Time.deltaTime / effectGrowDuration;
                effectMesh.localScale += Vector3.one * growSpeed;
                yield return null;
            }
            //set to max size just before hiding
            effectMesh.localScale = Vector3.one * diameter;
            // The mesh is hidden once it reaches full diameter, before the impact is applied.
            effectMesh.gameObject.SetActive(false);
        }
        else if (effectGrowDuration > 0)
        {
            // Without a mesh, the same delay is kept as a fixed wait, so the impact still lands
            // after effectGrowDuration.
            yield return new WaitForSeconds(effectGrowDuration);
        }

        //only do the impact after the delay is done
        exploded = true;

        if (drainParticles)
        {
            drainParticles.Play();
        }

        // Only the master client applies damage, so each hit counts once across the room; other
        // clients just play the effects.
        if (PhotonNetwork.IsMasterClient)
        {
            ExplosionImpact();
        }

        if (disableModelOnExplode)
        {
            // DropAndDestroy runs only when the model was hidden, so bombs that keep their model
            // stay in place after the impact.
            bombPackage.DropAndDestroy();
        }

        explosionCoroutine = null;
        yield return null;
    }

    protected virtual void ExplosionImpact()
    {
        List<InteractableHealth> interactables = new List<InteractableHealth>();
        //collects the ship's damageable interactables within range
        foreach (Interactable inter in ship.interactables)
        {
            if (inter.interactableHealth && inter.interactableHealth.canTakeDamage)
            {
                // Distance is measured from each interactable's position to the bomb and the test
                // is inclusive, so an interactable exactly 10 units from a range-10 bomb is still
                // hit.
                if ((inter.transform.position - transform.position).magnitude <= range)
                {
                    interactables.Add(inter.interactableHealth);
                }
            }
        }

        if (interactables.Count > 0)
        {
            foreach (InteractableHealth inter in interactables)
            {
                //check if protected by a shield
                if (!bombProjectile.CheckIfProtectedByShield(inter.transform.position))
                {
                    // Interactables covered by a shield, as judged from their position, are
                    // skipped.
                    inter.TakeDamage(explosionDamage, true, true, bombPackage.bombLauncherThatSpawnedPackage);
                }
            }
        }
    }
}
