/*
 * Drives a camera that either holds the player's ship at one of several preset framings or, when
 * players stray, switches to an overview that keeps every tracked target on screen. LateUpdate
 * runs each frame and picks the mode. In overview mode, EncapsulateTargets builds a bounds that
 * Rotate and Zoom then share, so it must run before them. ShakeCamera starts a coroutine that
 * jitters the camera and HUD sliders. LateUpdate does nothing while that coroutine is stored, and
 * the coroutine clears it when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public enum ShakeType
    {
        small = 0,
        medium = 1,
        large = 2
    }

    public enum ShipPosition
    {
        left = 0,
        right = 1,
        center = 2,
        shop = 3
    }

    /// <summary>
    /// Y multipliers picked by aspectRatioMultiplier. They scale the preset and starting heights so
    /// the framing holds on other screen shapes.
    /// </summary>
    [Header("Aspect Ratios")]
    [Tooltip("Multiplier applied to the Y position of the camera to compensate for different aspect ratios")]
    [ReadOnly]
    [SerializeField] private float sixteenByNineYMultiplier = 1.0f;
    [SerializeField] private float sixteenByTenYMultiplier = 1.14f;
    [SerializeField] private float twentyOneByNineYMultiplier = 1.0f;
    [SerializeField] private float fourByThreeYMultiplier = 1.34f;
    /// <summary>
    /// Durations are in seconds. Magnitudes are per-second displacement rates, because the
    /// coroutine multiplies them by Time.deltaTime each frame.
    /// </summary>
    [Header("Camera Shake")]
    [Range(0, 3)]
    [SerializeField] private float largeShakeDuration = 0.6f;
    [SerializeField] private float largeShakeMagnitude = 30.0f;
    [SerializeField] private float largeShakeUIMagnitude = 60.0f;
    [Range(0, 3)]
    [SerializeField] private float mediumShakeDuration = 0.5f;
    [SerializeField] private float mediumShakeMagnitude = 15.0f;
    [SerializeField] private float mediumShakeUIMagnitude = 30.0f;
    [Range(0, 3)]
    [SerializeField] private float smallShakeDuration = 0.4f;
    [SerializeField] private float smallShakeMagnitude = 10.0f;
    [SerializeField] private float smallShakeUIMagnitude = 0;
    [Header("Gizmos")]
    [SerializeField] private RectTransform outerPanel;
    [SerializeField] private RectTransform innerPanel;
    [Header("Target Tracking")]
    public List<Transform> targets = new List<Transform>();
    /// <summary>
    /// Screen edges as viewport fractions from 0 to 1. Outer bounds trigger zooming out, and inner
    /// bounds allow zooming back in.
    /// </summary>
    [Range(0.7f, 1.0f)]
    [SerializeField] private float screenTopOuterBoundary = 0.9f;
    [Range(0.7f, 1.0f)]
    [SerializeField] private float screenTopInnerBoundary = 0.8f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenBottomOuterBoundary = 0.02f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenBottomInnerBoundary = 0.04f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenLeftOuterBoundary = 0.05f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenLeftInnerBoundary = 0.08f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenRightOuterBoundary = 0.95f;
    [Range(0.0f, 0.2f)]
    [SerializeField] private float screenRightInnerBoundary = 0.92f;
    /// <summary>
    /// Used both as the step scale for the height change and as the per-second Lerp rate in Zoom.
    /// </summary>
    [SerializeField] private float zoomOutSpeed = 20.0f;
    [SerializeField] private float zoomInSpeed = 10.0f;
    [Header("Debug")]
    [Tooltip("The position on screen the camera will keep the player's ship")]
    [SerializeField] private ShipPosition _shipPosition;
    [Header("Positions")]
    [SerializeField] private Vector3 shipLeftCameraPos = new Vector3(12.4f, 52.43f, 19.52f);
    [SerializeField] private Vector3 shipCenterCameraPos = new Vector3(12.4f, 52.43f, 2.81f);
    [SerializeField] private Vector3 shipRightCameraPos = new Vector3(12.4f, 52.43f, -14.53f);
    [SerializeField] private Vector3 shopCameraPos = new Vector3(16.7f, 56.7f, 24.2f);

    /// <summary>
    /// Shared overview-mode state: set by EncapsulateTargets each frame, then read by
    /// GetCenterPoint and Zoom.
    /// </summary>
    private Bounds bounds;
    private Vector3 startingPosition;
    private Quaternion startingRotation = Quaternion.identity;
    private Camera cam;
    private IEnumerator shakeCoroutine;
    private IEnumerator warpCoroutine;

    /// <summary>
    /// Stores the aspect-adjusted position and the initial rotation. The reset path in LateUpdate
    /// and the height clamp in Zoom return to or stop at these values.
    /// </summary>
    void Awake()
    {
        cam = GetComponent<Camera>();
        startingRotation = transform.rotation;
        Vector3 startingPos = transform.position;
        startingPos.y *= aspectRatioMultiplier;
        transform.position = startingPos;
        startingPosition = transform.position;
    }

    void LateUpdate()
    {
        // While a shake is stored, the shake coroutine owns the camera's position, so the normal
        // tracking is skipped.
        if (shakeCoroutine != null || warpCoroutine != null)
        {
            return;
        }
        bool showOverview = false;
        // More than eight targets forces overview mode. Any player in space or outside the targets
        // box does the same.
        if (targets.Count > 8)
        {
            showOverview = true;
        }
        for (int i = 0; i < GameController.I.variables.players.Length; i++)
        {
            if (GameController.I.variables.players[i] && targets[0] && targets[1])
            {
                if (GameController.I.variables.players[i].floorCheck.state == FloorCheck.State.inSpace)
                {
                    showOverview = true;
                    break;
                }
                if (GameController.I.variables.players[i].transform.position.x < targets[0].position.x ||
                    GameController.I.variables.players[i].transform.position.x > targets[1].position.x ||
                    GameController.I.variables.players[i].transform.position.z < targets[2].position.z ||
                    GameController.I.variables.players[i].transform.position.z > targets[3].position.z) {
                    showOverview = true;
                    break;
                }
            }
        }
        bool playerShipCameraTracking = false;
        // Overview runs only while the player ship is alive and no shop mission is active. If
        // overview is wanted during a shop mission, neither branch runs that frame, so the
        // rotation and height are left as they are.
        if (showOverview && GameController.I.variables.playerShip && !GameController.I.variables.playerShip.health.isDead)
        {
            if (!GameController.I.missionC.currentMission ||
                GameController.I.missionC.currentMission.type != Mission.Type.shop)
            {
                bounds = EncapsulateTargets();
                Rotate();
                Zoom();
                playerShipCameraTracking = true;
            }
           
        }
        else
        {
            if (transform.rotation != startingRotation)
            {
                // The step is Time.deltaTime * 5 degrees, so the camera turns back at 5 degrees
                // per second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, startingRotation, Time.deltaTime * 5.0f);
            }

            // Only the height is eased back to the starting height. In shop framing, the shop
            // preset's own height takes over instead.
            if (transform.position.y != startingPosition.y && _shipPosition != ShipPosition.shop)
            {
                Vector3 resetThreeDposition = new Vector3(transform.position.x, startingPosition.y, transform.position.z);
                transform.position = Vector3.Lerp(transform.position, resetThreeDposition, Time.deltaTime * 2.0f);
            }

        }
                    
        Vector3 shipPosition = Vector3.zero;

        switch (_shipPosition)
        {
            case ShipPosition.left:
                shipPosition = shipLeftCameraPos;
                break;
            case ShipPosition.center:
                shipPosition = shipCenterCameraPos;
                break;
            case ShipPosition.right:
                shipPosition = shipRightCameraPos;
                break;
            case ShipPosition.shop:
                shipPosition = shopCameraPos;
                break;
            default:
                Debug.LogError("Camera unsure where to position player ship in frame");
                break;
        }

        // In tracking mode Zoom owns the height, so only x and z move toward the preset. Otherwise
        // the preset height, scaled for the aspect ratio, is targeted too. The factor deltaTime *
        // 2 closes about 3% of the gap per frame at 60 fps.
        if (playerShipCameraTracking)
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3 (shipPosition.x, transform.position.y, shipPosition.z), Time.deltaTime * 2.0f);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(shipPosition.x, shipPosition.y * aspectRatioMultiplier, shipPosition.z), Time.deltaTime * 2.0f);
        }

        // Sizes the debug panels to match the boundaries. At 1920x1080 with a left outer value of
        // 0.05 and a top outer value of 0.9, offsetMin.x is 96 and offsetMax.y is -108.
        if (outerPanel.gameObject.activeSelf)
        {
            outerPanel.offsetMin = new Vector2(Screen.width * screenLeftOuterBoundary, Screen.height * screenBottomOuterBoundary);
            outerPanel.offsetMax = new Vector2(outerPanel.offsetMax.x, -Screen.height * (1.0f - screenTopOuterBoundary));
        }
        if (innerPanel.gameObject.activeSelf)
        {
            innerPanel.offsetMin = new Vector2(Screen.width * screenLeftInnerBoundary, Screen.height * screenBottomInnerBoundary);
            innerPanel.offsetMax = new Vector2(innerPanel.offsetMax.x, -Screen.height * (1.0f - screenTopInnerBoundary));
        }
    }

    /// <summary>
    /// Matches the width/height ratio against open ranges. 1920/1080 is about 1.78, giving the 16:9
    /// value. 1920/1200 is 1.6, giving 16:10. 2560/1080 is about 2.37, giving 21:9. 1024/768 is
    /// about 1.33, giving 4:3. A ratio outside every range, including exactly 1.7, yields 1.0.
    /// </summary>
    private float aspectRatioMultiplier
    {
        get
        {
            float aspectHeight = Screen.height;
            float aspectWidth = Screen.width;
            float aspectRatio = aspectWidth / aspectHeight;
            if (aspectRatio > 1.7f && aspectRatio < 1.8f)
            {
                return sixteenByNineYMultiplier;
            }
            else if (aspectRatio > 1.5f && aspectRatio < 1.7f)
            {
                return sixteenByTenYMultiplier;
            }
            else if (aspectRatio > 2.3f && aspectRatio < 2.4f)
            {
                return twentyOneByNineYMultiplier;
            }
            else if (aspectRatio > 1.3f && aspectRatio < 1.4f)
            {
                return fourByThreeYMultiplier;
            }
            return 1.0f;
        }
    }

    /// <summary>
    /// Setting the target's z to the camera's z gives the look direction no z component. Slerping
    /// by deltaTime eases the turn instead of snapping it.
    /// </summary>
    private void Rotate()
    {
        Vector3 centerPoint = GetCenterPoint();
        centerPoint.z = transform.position.z;
        Quaternion newRotation = Quaternion.LookRotation(centerPoint - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, Time.deltaTime);
    }

    /// <summary>
    /// Projects two opposite corners of the bounds to the viewport: the corner at max x, min y, min
    /// z is treated as the lower-left point and the other as the upper-right. It then raises or
    /// lowers the camera's local y, never going below the starting height.
    /// </summary>
    private void Zoom()
    {
        Vector2 minViewportPoint = (Vector2)(cam.WorldToViewportPoint(new Vector3(bounds.max.x, bounds.min.y, bounds.min.z)));
        Vector2 maxViewportPoint = (Vector2)(cam.WorldToViewportPoint(new Vector3(bounds.min.x, bounds.max.y, bounds.max.z)));

        float[] boundsOutsideScreen = new float[4];
        if (minViewportPoint.x < screenLeftOuterBoundary)
        {
            boundsOutsideScreen[0] = screenLeftOuterBoundary - minViewportPoint.x;
        }
        if (minViewportPoint.y < screenBottomOuterBoundary)
        {
            boundsOutsideScreen[1] = screenBottomOuterBoundary - minViewportPoint.y;
        }
        if (maxViewportPoint.x > screenRightOuterBoundary)
        {
            boundsOutsideScreen[2] = maxViewportPoint.x - screenRightOuterBoundary;
        }
        if (maxViewportPoint.y > screenTopOuterBoundary)
        {
            boundsOutsideScreen[3] = maxViewportPoint.y - screenTopOuterBoundary;
        }

        // Only the worst overshoot drives the zoom-out. With the top corner at viewport y 1.0 and
        // an outer boundary of 0.9, the overshoot is 0.1, so the target height rises by 0.1 * 20 =
        // 2.
        float greatestOutsideBounds = 0;
        for (int i = 0; i < boundsOutsideScreen.Length; i++)
        {
            if (boundsOutsideScreen[i] > greatestOutsideBounds)
            {
                greatestOutsideBounds = boundsOutsideScreen[i];
            }
        }

        if (greatestOutsideBounds > 0)
        {
            Vector3 zoomedPoint = transform.localPosition;
            zoomedPoint.y = Mathf.Clamp(zoomedPoint.y + (greatestOutsideBounds * zoomOutSpeed), startingPosition.y, Mathf.Infinity);
            transform.localPosition = Vector3.Lerp(transform.localPosition, zoomedPoint, Time.deltaTime * zoomOutSpeed);
        }
        else 
        {
            // The right inner edge is not part of this test.
            if (minViewportPoint.x > screenLeftInnerBoundary && minViewportPoint.y > screenBottomInnerBoundary && maxViewportPoint.y < screenTopInnerBoundary)
            {
                float[] boundsCanMoveNearer = new float[4];
                boundsCanMoveNearer[0] = screenLeftInnerBoundary - minViewportPoint.x;
                boundsCanMoveNearer[1] = screenBottomInnerBoundary - minViewportPoint.y;
                boundsCanMoveNearer[2] = maxViewportPoint.x - screenRightInnerBoundary;
                boundsCanMoveNearer[3] = maxViewportPoint.y - screenTopInnerBoundary;
                
                // Here greatestOutsideBounds is 0, so this keeps the last non-zero entry in index
                // order. With the top at 0.7 against an inner value of 0.8, entry 3 is -0.1, and
                // the height target drops by 0.1 * 10 = 1.
                float smallestInsideBounds = 0;
                for (int i = 0; i < boundsCanMoveNearer.Length; i++)
                {
                    if (Mathf.Abs(boundsCanMoveNearer[i]) > Mathf.Abs(greatestOutsideBounds))
                    {
                        smallestInsideBounds = boundsCanMoveNearer[i];
                    }
                }

                Vector3 zoomedPoint = transform.localPosition;
                zoomedPoint.y = Mathf.Clamp(zoomedPoint.y + (smallestInsideBounds * zoomInSpeed), startingPosition.y, Mathf.Infinity);
                transform.localPosition = Vector3.Lerp(transform.localPosition, zoomedPoint, Time.deltaTime * zoomInSpeed);
            }

        }
    }

    private Vector3 GetCenterPoint()
    {
        // A single target is looked at directly. Otherwise the center of the bounds from this
        // frame's EncapsulateTargets is used.
        if (targets.Count == 1)
        {
            return targets[0].position;
        }

        return bounds.center;
    }

    /// <summary>
    /// Casts a ray from the camera through each active target and keeps where it meets the plane
    /// through the player ship, facing along the ship's up axis. Targets whose ray misses the plane
    /// are left out. The bounds start as a zero-size box at the world origin, so the origin is
    /// always inside. With no player ship, only that box is returned.
    /// </summary>
    private Bounds EncapsulateTargets()
    {
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
       
        if (GameController.I.variables.playerShip)
        {
            Plane plane = new Plane(GameController.I.variables.playerShip.transform.up, GameController.I.variables.playerShip.transform.position);

            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] && targets[i].gameObject.activeInHierarchy)
                {
                    Ray ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(targets[i].position));
                    float rayPosition = 0.0f;
                    if (plane.Raycast(ray, out rayPosition))
                    {
                        bounds.Encapsulate(ray.GetPoint(rayPosition));
                    }
                }
            }
        }

        return bounds;
    }

    public void ChangeShipPosition(ShipPosition toPosition)
    {
        _shipPosition = toPosition;
    }

    /// <summary>
    /// Does nothing when camera shake is off in settings. A running shake is stopped first, and the
    /// HUD hull and enemy health sliders are put back at their starting anchored positions before
    /// the new shake begins.
    /// </summary>
    public void ShakeCamera(ShakeType shakeType)
    {
        if (SettingsController.I.cameraShake)
        {
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);

                if (GameController.I.variables.hud.playerHull != null)
                {
                    GameController.I.variables.hud.playerHull.GetComponent<RectTransform>().anchoredPosition = (Vector2)GameController.I.variables.hud.playerHull.startingAnchoredPosition;
                }

                foreach (Ship ship in GameController.I.variables.activeEnemyShips)
                {
                    if (ship != null && ship.health.healthSlider != null)
                    {
                        ship.health.healthSlider.GetComponent<RectTransform>().anchoredPosition = (Vector2)ship.health.healthSlider.startingAnchoredPosition;
                    }
                }
            }

            shakeCoroutine = ShakeCameraCoroutine(shakeType);
            StartCoroutine(shakeCoroutine);
        }
    }

    private IEnumerator ShakeCameraCoroutine(ShakeType shakeType)
    {
        // Large is the default, and medium or small override it. Small shake's UI magnitude of 0
        // leaves the HUD sliders untouched.
        float duration = largeShakeDuration;
        float magnitude = largeShakeMagnitude;
        float uiMagnitude = largeShakeUIMagnitude;
        if (shakeType == ShakeType.medium)
        {
            duration = mediumShakeDuration;
            magnitude = mediumShakeMagnitude;
            uiMagnitude = mediumShakeUIMagnitude;
        }
        else if (shakeType == ShakeType.small)
        {
            duration = smallShakeDuration;
            magnitude = smallShakeMagnitude;
            uiMagnitude = smallShakeUIMagnitude;
        }
        
        List<RectTransform> hullHealthSliders = new List<RectTransform>();
        if (uiMagnitude > 0)
        {
            if (GameController.I.variables.hud.playerHull != null)
            {
                hullHealthSliders.Add(GameController.I.variables.hud.playerHull.GetComponent<RectTransform>());
            }
            foreach (Ship ship in GameController.I.variables.activeEnemyShips)
            {
                if (ship != null && ship.health.healthSlider != null)
                {
                    RectTransform rectTransform = ship.health.healthSlider.GetComponent<RectTransform>();
                    hullHealthSliders.Add(rectTransform);
                }
            }
        }

        // The position to return to after the shake. LateUpdate does not move the camera
        // meanwhile, so this stays valid.
        Vector3 originalPos = transform.localPosition;
        float elapsed = 0.0f;

        int safetyCheck = 0;
        while (elapsed < duration && safetyCheck <= 1000)
        {
            // Each frame nudges the camera a fixed distance in a random horizontal direction, so
            // it wanders rather than oscillating. Large shake at 60 fps moves 30/60 = 0.5 units
            // per frame. All sliders share one random offset per frame.
            float x = Random.Range(-1f, 1f);
            float z = Random.Range(-1f, 1f);
            Vector3 cameraChange = new Vector3(x, 0f, z).normalized * magnitude * Time.deltaTime;

            transform.localPosition += cameraChange;

            float x2 = Random.Range(-1f, 1f) * uiMagnitude * Time.deltaTime;
            float y2 = Random.Range(-1f, 1f) * uiMagnitude * Time.deltaTime;
            for (int i = 0; i < hullHealthSliders.Count; i++)
            {
                RectTransform hullHealthSlider = hullHealthSliders[i];
                hullHealthSlider.localPosition += new Vector3(x2, y2, 0.0f);
            }

            elapsed += Time.deltaTime;

            // Frames are counted only while time runs, and the loop ends after 1001 counted
            // frames. With timeScale at 0, deltaTime is 0, so elapsed stays the same and the shake
            // waits for time to resume.
            if (Time.timeScale > 0)
            {
                safetyCheck++;
            }

            if (safetyCheck > 999)
            {
                Debug.LogError("Camera shake loop error");
            }

            yield return null;
        }

        transform.localPosition = originalPos;
        if (hullHealthSliders.Count > 0)
        {
            for (int i = 0; i < hullHealthSliders.Count; i++)
            {
                // Each collected slider must have a HullHealthSlider component for this reset.
                hullHealthSliders[i].anchoredPosition = (Vector2)hullHealthSliders[i].GetComponent<HullHealthSlider>().startingAnchoredPosition;
            }
        }

        // Clearing the field hands the camera back to LateUpdate.
        shakeCoroutine = null;

        yield return null;
    }
}
