/*
 * Moves a debris piece along negative Z with a per-step physics force and a speed cap, drawing
 * both values at random from configured ranges. Shrink scales the piece down to nothing over
 * shrinkDuration and then deactivates it, which returns it to the debris pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebrisObject : MonoBehaviour
{    
    [Tooltip("Min and max negative Z force applied to the object each frame")]
    [SerializeField]
    Vector2 movementForceRange = new Vector2(20.0f, 30.0f);
    [SerializeField]
    Vector2 maxSpeedRange = new Vector2(6.0f, 9.0f);
    [SerializeField]
    float shrinkDuration = 0.5f;

    [Header("Debug")]
    [ReadOnly]
    public float movementForce;
    [ReadOnly]
    public float maxSpeed;

    Rigidbody rb;
    IEnumerator shrinkCo;

    private void OnEnable()
    {
        // Values at or below zero count as unset and are drawn once. Fields keep their values, so
        // later re-enables reuse them.
        if (movementForce <= 0.0f)
        {
            movementForce = GetMovementForce();
        }
        if (maxSpeed <= 0.0f)
        {
            maxSpeed = GetMaxSpeed();
        }
        rb = GetComponent<Rigidbody>();
        // Each activation starts the piece at full max speed toward negative Z.
        rb.velocity = new Vector3(0f, 0f, -maxSpeed);
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime equals the fixed timestep, so the force scales with
        // the physics step.
        rb.AddForce(new Vector3(0, 0, -movementForce * Time.deltaTime));
        // The cap applies to the whole velocity, including any sideways motion from collisions.
        rb.velocity = Vector3.ClampMagnitude(rb.velocity, maxSpeed);
    }

    public float GetMovementForce()
    {
        return Random.Range(movementForceRange.x, movementForceRange.y);
    }

    public float GetMaxSpeed()
    {
        return Random.Range(maxSpeedRange.x, maxSpeedRange.y);
    }

    public void Shrink()
    {
        // Calling Shrink again restarts the shrink from full size.
        if (shrinkCo != null)
        {
            StopCoroutine(shrinkCo);
        }
        // Unity cannot start a coroutine on an inactive object.
        if (gameObject.activeInHierarchy)
        {
            shrinkCo = ShrinkCoroutine();
            StartCoroutine(shrinkCo);
        }
    }

    IEnumerator ShrinkCoroutine()
    {
        // The scale falls from 1 to 0. With shrinkDuration 0.5 at 60 frames per second, each frame
        // removes about 0.033, so the shrink takes about 30 frames.
        float timer = 1.0f;
        int safety = 0;
        while (timer > 0.0f && safety < 1000)
        {
            transform.localScale = Vector3.one * timer;
            timer -= Time.deltaTime / shrinkDuration;
            if (safety >= 999)
            {
                Debug.LogError("Shipwreck object shrink coroutine error");
            }
            yield return null;
        }
        // Disabling returns the piece to the pool; its scale is restored to full size first.
        transform.localScale = Vector3.one;
        gameObject.SetActive(false);
        shrinkCo = null;
        yield return null;
    }

    private void OnDestroy()
    {
        if (shrinkCo != null)
        {
            StopCoroutine(shrinkCo);
        }
    }
}
