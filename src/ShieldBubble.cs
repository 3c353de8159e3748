/*
 * Animates a shield's material on appearing, on fading out and on projectile impacts, and relays
 * hits across the network. OnEnable fades the bubble in, and TurnOffShield fades it out and then
 * deactivates it. TakeDamage plays the hit locally and raises a Photon event carrying the owning
 * ShieldController's view id. Other clients receive that event through
 * NetworkingClient_EventReceived and replay the same impact. Both paths pass the damage to
 * ShieldController.TakeBubbleDamage, and the handler is subscribed only while this object is
 * enabled.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class ShieldBubble : MonoBehaviour
{
    [Header("Appearing")]
    [SerializeField] private float appearDuration = 1f;
    /// <summary>
    /// x is the _Visibility value when hidden and y the value when fully shown; either may be
    /// larger, and the coroutine counts in the matching direction.
    /// </summary>
    [SerializeField] private Vector2 appearFromToFloats = new Vector2(-0.5f, 1f);

    [Header("Projectile Impact")]
    [SerializeField] private float impactDelay = 0.5f;
    [SerializeField] private float impactFadeDuration = 0.5f;

    private ShieldController _shieldController;

    private Vector3 startingLocalPosition = Vector3.zero;
    private IEnumerator appearCo;
    private IEnumerator impactCo;

    /// <summary>
    /// Looked up lazily from the parents and cached; it stays null if no ShieldController exists
    /// above this object.
    /// </summary>
    private ShieldController shieldController
    {
        get
        {
            if (!_shieldController)
            {
                _shieldController = GetComponentInParent<ShieldController>();
            }
            return _shieldController;
        }
    }

    private void Start()
    {
        startingLocalPosition = transform.localPosition;
    }

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += NetworkingClient_EventReceived;

        // A running fade is stopped first so two coroutines never write _Visibility at once.
        if (appearCo != null)
        {
            StopCoroutine(appearCo);
        }
        appearCo = AppearDisappearCoroutine(true);
        StartCoroutine(appearCo);
    }

    public void TurnOffShield()
    {
        if (appearCo != null)
        {
            StopCoroutine(appearCo);
        }
        appearCo = AppearDisappearCoroutine(false);
        StartCoroutine(appearCo);
    }


    private IEnumerator AppearDisappearCoroutine(bool appear)
    {
        float timer = 0;
        // The timer advances by deltaTime / appearDuration and stops at amount, so a fade lasts
        // amount × appearDuration seconds. With the defaults, -0.5 to 1, amount is 1.5 and the
        // fade takes 1.5 s.
        float amount = Mathf.Abs(appearFromToFloats.y - appearFromToFloats.x);
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        Material[] mats = new Material[1];
        // Reading renderer.materials gives this renderer its own material instances, so the fade
        // does not touch other objects sharing the material. Without a renderer mats[0] stays null
        // and the whole animation is skipped.
        if (renderer && renderer.materials.Length > 0)
        {
            mats = renderer.materials;
        }

        if (mats != null && mats[0] != null)
        {
            // Any impact highlight left from an interrupted ImpactCoroutine is cleared before
            // fading.
            mats[0].SetFloat("_ImpactFalloff", 0);

            if (appear)
            {
                mats[0].SetFloat("_Visibility", appearFromToFloats.x);
            }
            else
            {
                mats[0].SetFloat("_Visibility", appearFromToFloats.y);
            }
            

            renderer.sharedMaterials = mats;
            while (timer < amount)
            {
                if (appear)
                {
                    if (appearFromToFloats.y > appearFromToFloats.x)
                    {
                        mats[0].SetFloat("_Visibility", appearFromToFloats.x + timer);
                    }
                    else
                    {
                        mats[0].SetFloat("_Visibility", appearFromToFloats.x - timer);
                    }
                }
                else
                {
                    if (appearFromToFloats.y > appearFromToFloats.x)
                    {
                        mats[0].SetFloat("_Visibility", appearFromToFloats.y - timer);
                    }
                    else
                    {
                        mats[0].SetFloat("_Visibility", appearFromToFloats.y + timer);
                    }
                }

                renderer.sharedMaterials = mats;

                timer += Time.deltaTime / appearDuration;
                yield return null;
            }

            // The end value is set exactly, because the last loop step stops short of it by up to
            // one frame's increment.
            if (appear)
            {
                mats[0].SetFloat("_Visibility", appearFromToFloats.y);
            }
            else
            {
                mats[0].SetFloat("_Visibility", appearFromToFloats.x);
            }

            renderer.sharedMaterials = mats;
        }

        // Cleared before deactivating so a later OnEnable or TurnOffShield does not stop a
        // finished coroutine.
        appearCo = null;
        if (!appear)
        {
            gameObject.SetActive(false);

            // The position is reset after hiding, so the next appearance starts from the spot
            // recorded in Start unless the caller moves it.
            transform.localPosition = startingLocalPosition;
        }

        yield return null;
    }

    /// <summary>
    /// Applies the hit here and then broadcasts it. With RaiseEventOptions.Default the event goes
    /// to the other clients and not back to the sender, so the hit is not applied twice locally.
    /// </summary>
    public void TakeDamage(float damageAmount, Vector3 projectilePosition)
    {
        TakeDamageFromEvent(damageAmount, projectilePosition);

        int shieldControllerViewId = -1;
        if (shieldController)
        {
            // -1 is sent when no ShieldController is found; receivers then match the view id
            // against their own controller.
            shieldControllerViewId = shieldController.photonView.ViewID;
        }

        object[] content = new object[] { shieldControllerViewId, damageAmount, projectilePosition };
        PhotonNetwork.RaiseEvent(NetworkingController.I.shieldTakeDamage, content, Photon.Realtime.RaiseEventOptions.Default, ExitGames.Client.Photon.SendOptions.SendUnreliable);
    }

        

    /// <summary>
    /// Runs on every client that sees the hit. Only the controller's owner turns the damage into an
    /// RPC, so the bubble's duration is reduced once.
    /// </summary>
    private void TakeDamageFromEvent(float damageAmount, Vector3 projectilePosition)
    {
        if(shieldController)
        {
            shieldController.TakeBubbleDamage(damageAmount);
        }

        Vector3 projectileLocalPos = transform.InverseTransformPoint(projectilePosition);

        if (impactCo != null)
        {
            StopCoroutine(impactCo);
        }
        impactCo = ImpactCoroutine(projectileLocalPos);
        StartCoroutine(impactCo);
    }

    

    private IEnumerator ImpactCoroutine(Vector3 projectileLocalPos)
    {
        float timer = 0;
        Material[] mats = new Material[1];
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        if (renderer && renderer.materials.Length > 0)
        {
            mats = renderer.materials;
        }

        if (mats != null && mats[0] != null)
        {
            // The impact point keeps the projectile's local x and z, but its height is replaced by
            // a fixed value.
            projectileLocalPos.y = 0.35f;
            mats[0].SetVector("_ImpactPoint", projectileLocalPos);
            mats[0].SetFloat("_ImpactFalloff", 0.4f);
            renderer.sharedMaterials = mats;

            // The highlight holds at full strength for impactDelay seconds and then fades.
            yield return new WaitForSeconds(impactDelay);

            while (timer < 1)
            {
                // _ImpactFalloff falls linearly from 0.4 to 0 over impactFadeDuration seconds;
                // with 0.5 s, halfway through it is 0.2.
                mats[0].SetFloat("_ImpactFalloff", 0.4f - (timer * 0.4f));
                renderer.sharedMaterials = mats;

                timer += Time.deltaTime / impactFadeDuration;
                yield return null;
            }

            mats[0].SetFloat("_ImpactFalloff", 0);
            renderer.sharedMaterials = mats;
        }

        impactCo = null;

        yield return null;
    }



    private void NetworkingClient_EventReceived(ExitGames.Client.Photon.EventData obj)
    {
        // The payload order, view id, damage, position, must match the array built in TakeDamage.
        if (obj.Code == NetworkingController.I.shieldTakeDamage)
        {
            object[] data = (object[])obj.CustomData;
            int id = (int)data[0];

            // Every enabled bubble receives the event, so only the one whose controller's view id
            // matches replays the hit.
            if (shieldController && shieldController.photonView && shieldController.photonView.ViewID == id)
            {
                float damageAmount = (float)data[1];
                Vector3 projectilePosition = (Vector3)data[2];

                TakeDamageFromEvent(damageAmount, projectilePosition);
            }
        }
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= NetworkingClient_EventReceived;
    }
}
