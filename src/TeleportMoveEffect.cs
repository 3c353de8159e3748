/*
 * Moves this object each physics step from its start position toward the ship's medbed, then hides
 * it on arrival, playing a sound as it appears.
 */
using UnityEngine;
using FMODUnity;

public class TeleportMoveEffect : MonoBehaviour
{
    public float duration = 1f;

    [SerializeField]
    private float destinationAccuracy = 2f;

    [Tooltip("Sound played when effect is active")]
    [EventRef]
    public string moveSound;

    [Header("Debug")]
    [ReadOnly]
    public Vector3 startPosition = Vector3.zero;
    private Medbed medbed;

    private void OnEnable()
    {
        if (!medbed) {
            medbed = GetComponentInParent<Ship>().medbed;
        }
        if (!medbed) {
            return;
        }
        // A zero start position only logs an error; the effect still runs.
        if (startPosition == Vector3.zero) {
            Debug.LogError("Teleport move effect start position not set");
        }

        AudioController.I.PlayOneShot(moveSound, transform, medbed.ship.shipType);
    }

    void FixedUpdate()
    {
        if (!medbed) {
            return;
        }

        // Each step moves offset divided by duration over deltaTime, so with duration 1 and a 0.02
        // step it covers a fiftieth of the offset per step and about the whole distance in one
        // second.
        Vector3 newPosition = (medbed.transform.position - startPosition) / (duration / Time.deltaTime);
        transform.position += newPosition;

        // Hides once within destinationAccuracy of the medbed, so the effect stops short of the
        // exact position.
        if ((medbed.transform.position - transform.position).magnitude < destinationAccuracy) {
            gameObject.SetActive(false);
        }
    }
}
