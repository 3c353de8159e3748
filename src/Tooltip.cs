/*
 * Manages a floating tooltip model: it spins the model each frame, bobs this object up and down,
 * and shows or hides it on request. ToggleTooltip applies two checks before showing: the global
 * tooltip setting and whether the parent ship is an enemy. Setup in OnEnable, including the
 * bobbing coroutine, is skipped when a parent Ship exists and is not the player's. OnDisable stops
 * that coroutine.
 */
using System.Collections;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    public GameObject model;
    [SerializeField]
    private bool showOnEnemyShips;

    #region Movement
    [Header("Movement")]
    [SerializeField]
    private bool movementEnabled;
    [SerializeField]
    private float maxVerticalDistance = 2f;
    [SerializeField]
    private float movementSpeed = 10f;
    #endregion

    #region Rotation
    [Header("Rotation")]
    [SerializeField]
    private bool rotationEnabled = true;
    [SerializeField]
    private float rotationSpeed = 40f;
    [SerializeField]
    private Vector3 rotationAngles = new Vector3(0, 1, 0);
    [Tooltip("What % angle should be applied to rotation so tooltip faces up towards the camera vs standing vertically")]
    [SerializeField]
    private bool adjustPositionBasedOnCamera;
    #endregion

    [Header("Debug")]
    public Interactable interactable;

    // CACHE //
    private Ship _ship;
    /// <summary>
    /// Looks up the parent Ship on first use and caches it; with no Ship parent, the lookup repeats
    /// on each access.
    /// </summary>
    private Ship ship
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
    

    #region Unity Methods
    void OnEnable()
    {
        // Objects without a Ship parent continue; only non-player ships skip setup.
        if (ship && ship.shipType != Ship.Type.playerShip)
        {
            return;
        }


        if (!interactable)
        {
            interactable = GetComponentInParent<Interactable>();
        }

        var camera = Camera.main.transform;

        //Start movement if applicable
        if (movementEnabled)
        {
            // The handle is kept so OnDisable can stop the loop.
            moveCoroutine = Move();
            StartCoroutine(moveCoroutine);
        }
    }

    private void LateUpdate() {
        // rotationAngles scales the speed per axis: (0,1,0) at 40 gives 40 degrees per second
        // about local Y.
        if(model.activeSelf && rotationEnabled){
            model.transform.Rotate(rotationAngles * rotationSpeed * Time.deltaTime, Space.Self);
        }
    }    
    #endregion

    #region Custom Methods
    public void ToggleTooltip(bool on)
    {
        // Hiding always goes through; only showing is subject to the checks below.
        if (on) {
            // If in-game tooltips are toggled off, don't show this tooltip
            if(!GameController.I.tooltipsEnabled) {
                return;
            }

            if (ship && ship.shipType == Ship.Type.enemyShip && !showOnEnemyShips)
            {
                return;
            }
            // The model is aimed at the camera once when shown, not every frame.
            if(adjustPositionBasedOnCamera){
                var camera = Camera.main.transform;
                Vector3 dirToCamera = camera.position - transform.position;
                model.transform.forward = dirToCamera; //Rotate so that tooltip points towards Camera
            }

        }

        model.SetActive(on);
    }

    /// <summary>
    /// Skips every check in ToggleTooltip, so tutorial tooltips show even when tooltips are
    /// disabled or on enemy ships.
    /// </summary>
    public void ToggleTutorialTooltip(bool on)
    {
        model.SetActive(on);
    }

    private System.Collections.IEnumerator moveCoroutine;
    /// <summary>
    /// One bob cycle: rise maxVerticalDistance at movementSpeed units per second, then fall back;
    /// with 2 and 10, each leg takes about 0.2 seconds.
    /// </summary>
    IEnumerator Move()
    {
        var startingPos = transform.localPosition;

        //Up
        while (transform.localPosition.y < startingPos.y + maxVerticalDistance)
        {
            var newPos = transform.localPosition;
            newPos.y += movementSpeed * Time.deltaTime;
            transform.localPosition = newPos;
            yield return null;
        }

        //Down
        while (transform.localPosition.y > startingPos.y)
        {
            var newPos = transform.localPosition;
            newPos.y -= movementSpeed * Time.deltaTime;
            transform.localPosition = newPos;
            yield return null;
        }

        //Reset Loop
        transform.localPosition = startingPos;
        // A fresh coroutine replaces the finished one and the field is updated, so OnDisable
        // always stops the live loop; the earlier snap keeps frame overshoot from drifting the
        // start point.
        moveCoroutine = Move();
        StartCoroutine(moveCoroutine);
        yield return null;
    }

    private void OnDisable()
    {
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
        }
    }
    #endregion
}
