/*
 * Slides an object sideways around something directly ahead while it stands on the floor. Each
 * frame a ray goes forward from one unit along its up axis. A hit within avoidanceDistance on
 * layersToCheck moves it right at avoidanceMoveSpeed units per second.
 */
using UnityEngine;

public class BotAvoidanceModule : MonoBehaviour
{
    [SerializeField] private bool checkForObstacles = true;
    [SerializeField] private float avoidanceMoveSpeed = 0.5f;
    [SerializeField] private float avoidanceDistance = 1.5f;
    [SerializeField] private LayerMask layersToCheck;

    private FloorCheck floorCheck;
    private RaycastHit ray;

    private void OnEnable()
    {
        if (!floorCheck) {
            floorCheck = GetComponent<FloorCheck>();
        }
    }

    private void Update()
    {
        // If on the floor, check for obstacles and move slightly to avoid them
        if (checkForObstacles && floorCheck && floorCheck.state == FloorCheck.State.onFloor && Physics.Raycast(transform.position + transform.up, transform.forward, out ray, avoidanceDistance, layersToCheck, QueryTriggerInteraction.Ignore)) {
            transform.position += transform.right * avoidanceMoveSpeed * Time.deltaTime;
        }
    }
}
