/*
 * Draws and enforces a tether between a spacewalking player and their ship.
 * ToggleSpacewalkingCable stores the player, finds the parent ship and activates the object. Each
 * FixedUpdate then puts the cable start at the player's back and the end on the ship, and pulls
 * the player back once the cable reaches maxLength. The ship point comes from a sphere cast toward
 * the ship's centre and is kept between steps until the object is disabled.
 */
using UnityEngine;

public class SpacewalkingCable : MonoBehaviour
{
    [Tooltip("The layers the cable raycast will hit when looking for the closest point on the ship from the player")]
    [SerializeField] private LayerMask layerMask;
    [Tooltip("Positional offset applied to cable start from the player's position (so it looks like it's plugged into player's back)")]
    [SerializeField] private Vector3 playerPosOffset = new Vector3(0, 2, -1);
    [Header("Player Movement Restriction")]
    [Tooltip("How far the player can travel from the ship")]
    [SerializeField] private float maxLength = 22;
    [Tooltip("How powerfully players will be pulled back when they reach the end of the spring")]
    [SerializeField] private float smoothDamp = 0.5f;
    [Tooltip("The start and end points of the cable itself")]
    [SerializeField] private Transform cableStart;
    [SerializeField] private Transform cableEnd;
    private Vector3 lastKnownHitPoint = Vector3.zero;
    private Ship ship;
    private PlayerController targetPlayer;
    private CableComponent cableComponent;
    private Vector3 targetPlayerVelocity;
    RaycastHit raycast;

    private void Awake()
    {
        cableComponent = GetComponentInChildren<CableComponent>();
    }

    public void ToggleSpacewalkingCable(bool on, PlayerController player)
    {
        if (on)
        {
            if (ship == null)
            {
                ship = GetComponentInParent<Ship>();
            }
            targetPlayer = player;
            // The cable ends are placed before the object is activated, so its first active frame
            // uses current positions.
            SetCableEndPositions();
        }
        gameObject.SetActive(on);
    }
    
    private void FixedUpdate()
    {
        SetCableEndPositions();
        RestrictPlayerMovement();
    }

    private void SetCableEndPositions()
    {
        if (cableStart && cableEnd && targetPlayer)
        {
            cableStart.position = targetPlayer.transform.position + targetPlayer.transform.InverseTransformVector(playerPosOffset);
            cableEnd.position = SetCableVisualConnectionPoint();
        }
    }
    
    private Vector3 SetCableVisualConnectionPoint()
    {
        float sphereCastRadius = 5f;
        Vector3 dir = ship.transform.position - targetPlayer.transform.position;
        // The cast starts 8 units behind the player (radius 5 plus 3), so it can still hit ship
        // geometry right next to the player.
        if (Physics.SphereCast(targetPlayer.transform.position - dir.normalized * (sphereCastRadius + 3), sphereCastRadius, 
            dir, out raycast, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore))
        {
            if (raycast.collider.CompareTag("PlayerShip"))
            {
                lastKnownHitPoint = raycast.point;
            }
        }
        // A zero vector means no PlayerShip hit has been recorded yet, so the ship's centre is
        // used instead.
        if (lastKnownHitPoint != Vector3.zero)
        {
            return lastKnownHitPoint;
        }
        else
        {
            lastKnownHitPoint = Vector3.zero;
            return ship.transform.position;
        }
    }
    
    private void RestrictPlayerMovement()
    {
        Vector3 dirToCableVisual = cableStart.position - cableEnd.position;
        if (dirToCableVisual.magnitude >= maxLength)
        {
            // The target point is 90 percent of maxLength from the cable end, e.g. 19.8 of 22, so
            // the player is eased back inside the limit rather than held at its edge.
            targetPlayer.transform.position = Vector3.SmoothDamp(targetPlayer.transform.position,
                cableEnd.position + Vector3.ClampMagnitude(dirToCableVisual, maxLength * 0.9f), 
                ref targetPlayerVelocity, smoothDamp);
        }
    }

    private void OnDisable()
    {
        lastKnownHitPoint = Vector3.zero;
    }
}
