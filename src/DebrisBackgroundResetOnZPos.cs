/*
 * Deactivates this debris piece once its world Z drops below the threshold, and moves it back to
 * the local position it had in Awake so the pool can reuse it.
 */
using UnityEngine;

public class DebrisBackgroundResetOnZPos : MonoBehaviour
{
    [Header("Disabling")]
    [SerializeField]
    float disableAfterZPosition = -100.0f;
    Vector3 startingLocalPos = Vector3.zero;

    private void Awake()
    {
        startingLocalPos = transform.localPosition;
    }

    void Update()
    {
        if (transform.position.z < disableAfterZPosition)
        {
            Reset();
        }
    }

    public void Reset()
    {
        gameObject.SetActive(false);
        // A zero start position counts as unset, and the current position is then kept.
        if (startingLocalPos != Vector3.zero)
        {
            transform.localPosition = startingLocalPos;
        }
    }
}
