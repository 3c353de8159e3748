/*
 * Makes an interactable weak spot that is covered by a rotating shield part in a repeating cycle.
 * The owner starts the cycle by RPC, and every client runs the same coroutine. Each run holds the
 * shield closed for shieldDuration seconds, swings it open to nonShieldedXRotation, and holds it
 * open for nonShieldedDuration seconds. It then swings the shield closed and asks the owner to
 * start the next cycle. isShielded reports whether the spot is currently covered.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class WeakSpot : Interactable
{
    [Header("Weak Spot Attributes")]
    [SerializeField] private float shieldDuration = 8f;
    [SerializeField] private float nonShieldedDuration = 2f;
    [SerializeField] private float rotationSpeed = 20f;
    [SerializeField] private float nonShieldedXRotation = 90f;
    public ShieldBubble shield;

    [Header("Debug")]
    public bool isShielded = false;
    private float shieldStartingXRot;

    private IEnumerator shieldRotCo;

    public override void Start()
    {
        base.Start();

        if (shield)
        {
            shieldStartingXRot = shield.transform.localRotation.eulerAngles.x;
            RotateShield();
        }
    }

    

    [PunRPC]
    public override void ChangeInteractableStateSynced(int characterPhotonViewId, byte toStateIndex)
    {
        // Transitions to idle, broken and unusable are dropped here and never reach the base;
        // every other state is passed on.
        switch ((State)toStateIndex)
        {
            case State.idle:
                break;
            case State.broken:
                break;
            case State.unusable:
                break;

            default:
                base.ChangeInteractableStateSynced(characterPhotonViewId, toStateIndex);
                break;
        }
    }




    private void RotateShield()
    {
        // Only the owner starts a cycle, so the RPC is sent once and all clients restart the
        // rotation together.
        if(!photonView.IsMine)
        {
            return;
        }
        photonView.RPC("RotateShieldSynced", RpcTarget.All);
    }

    [PunRPC]
    private void RotateShieldSynced()
    {
        if (shieldRotCo != null)
        {
            StopCoroutine(shieldRotCo);
        }
        shieldRotCo = RotateShieldCoroutine();
        // On an inactive object the coroutine is created but not started. The cycle then halts
        // until RotateShield is called again, which here happens only from Start and at the end of
        // a cycle.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(shieldRotCo);
        }
    }

    private IEnumerator RotateShieldCoroutine()
    {
        isShielded = true;
        if (shieldDuration > 0)
        {
            yield return new WaitForSeconds(shieldDuration);
        }
        // The spot counts as unshielded from the moment the opening swing begins, not when it
        // finishes.
        isShielded = false;

        while (shield.transform.localRotation.eulerAngles.x < nonShieldedXRotation)
        {
            // Each frame adds rotationSpeed × deltaTime degrees, clamped to nonShieldedXRotation.
            // With 20 °/s and 90°, the swing takes about 4.5 s.
            shield.transform.localRotation = Quaternion.Euler(
                Mathf.Clamp(shield.transform.localRotation.eulerAngles.x + rotationSpeed * Time.deltaTime, 0, nonShieldedXRotation), 
                shield.transform.localRotation.eulerAngles.y, 
                shield.transform.localRotation.eulerAngles.z);
            yield return null;
        }

        shield.transform.localRotation = Quaternion.Euler(new Vector3(nonShieldedXRotation, shield.transform.localRotation.eulerAngles.y, shield.transform.localRotation.eulerAngles.z));

        if (nonShieldedDuration > 0)
        {
            yield return new WaitForSeconds(nonShieldedDuration);
        }
            
        // The spot counts as shielded again as soon as the closing swing begins.
        isShielded = true;

        while (shield.transform.localRotation.eulerAngles.x > 0)
        {
            shield.transform.localRotation = Quaternion.Euler(
                Mathf.Clamp(shield.transform.localRotation.eulerAngles.x - rotationSpeed * Time.deltaTime, 0, nonShieldedXRotation), 
                shield.transform.localRotation.eulerAngles.y, 
                shield.transform.localRotation.eulerAngles.z);
            yield return null;
        }

        shield.transform.localRotation = Quaternion.Euler(new Vector3(0, shield.transform.localRotation.eulerAngles.y, shield.transform.localRotation.eulerAngles.z));

        shieldRotCo = null;

        // Ends the cycle by asking the owner to start the next one, which keeps the cycle
        // repeating for as long as the owner's object stays active.
        RotateShield();

        yield return null;
    }

    
}
