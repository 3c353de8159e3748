/*
 * Destroys a carried package when a character uses the incinerator, and runs any reward or
 * package-specific incineration components on it. PlayerCanInteract allows use only while carrying
 * a package that is not a character. ShouldDropPackage returning false keeps the package held
 * until the synced inUse change. That change finds the character by PhotonView, incinerates its
 * package, then deactivates. Trigger contact from Player or Bot tagged colliders sets the
 * animator's isOpen flag.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class Incinerator : Interactable
{
    [SerializeField] Animator anim;
    [SerializeField] ParticleSystem incinerationParticles;
    [SerializeField] ParticleSystem moneyParticles;

    [SerializeField] float incinerationDuration = 1f;

    [Tooltip("Sound that plays when a package is incinerated")]
    [EventRef] [SerializeField] string incinerationSound = "";

    [Header("Debug")]
    [ReadOnly]
    [SerializeField] Package packageBeingIncinerated;

    public override bool PlayerCanInteract(PlayerController player)
    {
        if (!player.packageBeingCarried)
            return false;

        if (player.packageBeingCarried.packageType == Package.Type.character)
            return false;

        return true;
    }

    public override bool ShouldDropPackage(Character character)
    {
        return false;
    }

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        // Call base to change local state to toState
        base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);

        // Only the transition into inUse incinerates; other state changes just go through the
        // base.
        if(toStateIndex == (byte)State.inUse)
        {
            Character character = null;
            if (characterPhotonViewId >= 0)
            {
                PhotonView characterView = PhotonView.Find(characterPhotonViewId);
                character = characterView != null ? characterView.GetComponent<Character>() : null;
            }

            // Resolves to null when no character was given or found. IncineratePackage then skips
            // the package work and only plays sound and particles.
            Package package = character != null ? character.packageBeingCarried : null;

            if (character == null || package == null)
                Debug.LogError("Trying to incinerate a package with no package. Character: " + character + ", package:" + package);

            IncineratePackage(package);

            Deactivate();
        }
    }

    void IncineratePackage(Package package)
    {
        if (package != null)
        {
            PackageIncinerationReward rewardsPackage = package.GetComponent<PackageIncinerationReward>();
            if(rewardsPackage)
            {
                rewardsPackage.IncineratePackage();
                // The achievement is credited only on the client that owns the character using the
                // incinerator.
                if (characterUsingObject && characterUsingObject.photonView.IsMine)
                    AchievementController.I.list.EarnMoneyFromIncinerator();

                moneyParticles.Play();
            }

            SpacePuffPackage spacePuffPackage = package.GetComponent<SpacePuffPackage>();
            if(spacePuffPackage != null)
            {
                spacePuffPackage.Incinerate();
            }

            TrubblePackage trubblePackage = package.GetComponent<TrubblePackage>();
            if(trubblePackage != null)
            {
                trubblePackage.Incinerate();
            }

            // The drop and destroy runs only on the client that owns the package's PhotonView.
            // Every client runs the reward, effects and sound.
            if (package.photonView.IsMine)
            {
                package.DropAndDestroy();
            }
        }

        // Play particles, sound
        if(ship != null)
        {
            AudioController.I.PlayOneShot(incinerationSound, transform, ship.shipType);
        }
        incinerationParticles.Play();
    }

    public override void OnTriggerStay(Collider collision)
    {
        base.OnTriggerStay(collision);

        // Players and bots both open the animation while inside the trigger, and leaving closes it
        // again.
        if(collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Bot"))
        {
            anim.SetBool(("isOpen"), true);
        }
    }

    public override void OnTriggerExit(Collider collision)
    {
        base.OnTriggerExit(collision);

        if (collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Bot"))
        {
            anim.SetBool(("isOpen"), false);
        }
    }
}
