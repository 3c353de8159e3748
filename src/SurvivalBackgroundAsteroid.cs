/*
 * Moves a decorative asteroid toward negative world z while spinning it about one randomly chosen
 * local axis. Each time the object is enabled it rolls a new speed, scale, spin rate and axis, so
 * a re-enabled asteroid differs from its last run. Update applies those values every frame, scaled
 * by frame time.
 */
using UnityEngine;

public class SurvivalBackgroundAsteroid : MonoBehaviour
{   
    [Header("Movement")]
    [SerializeField]
    private float defaultSpeed = 3;

    [SerializeField]
    private Vector2 speedVariation = new Vector2(-1f, 1f);

    [Header("Rotation")]
    [SerializeField]
    private Vector2 rotationSpeedMinMax = new Vector2(4, 8);

    [Header("Size")]
    [Tooltip("How big the asteroid can be (set each time it's enabled)")]
    [SerializeField]
    private Vector2 sizeVariation = new Vector2(1f, 4f);

    [Header("Debug")]
    [ReadOnly][SerializeField]
    private float moveSpeed;

    private Vector3 rotation = Vector3.zero;
    private float rotationSpeed;

    private void OnEnable()
    {
        // The default 3 with variation (-1,1) gives 2 to 4 units per second.
        moveSpeed = defaultSpeed + Random.Range(speedVariation.x, speedVariation.y);
        // Uniform scale, so (1,4) makes the asteroid 1 to 4 times its unit size.
        transform.localScale = Vector3.one * Random.Range(sizeVariation.x, sizeVariation.y);

        rotationSpeed = Random.Range(rotationSpeedMinMax.x, rotationSpeedMinMax.y);

        // The integer Random.Range excludes its maximum, so 0, 1 and 2 pick x, y or z.
        int rotationAxis = Random.Range(0, 3);

        if(rotationAxis == 0) rotation = new Vector3(1f, 0f, 0f);
        else if(rotationAxis == 1) rotation = new Vector3(0f, 1f, 0f);
        else rotation = new Vector3(0f, 0f, 1f);
    }

    private void Update()
    {
        Vector3 targetPos = transform.position;
        // The movement ignores the spin and always runs along world z.
        targetPos.z -= moveSpeed * Time.deltaTime;
        transform.position = targetPos;

        transform.Rotate(rotation * rotationSpeed * Time.deltaTime);
    }
}
