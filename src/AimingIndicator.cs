/*
 * Drives a gun's aim cursor: a screen-space crosshair moved by mouse, keys or stick, and a
 * world-space indicator placed where a camera ray through that crosshair lands. Each FixedUpdate
 * moves the crosshair, raycasts (and for area-of-effect projectiles also sphere-casts) to find
 * damageable interactables and a ship, highlights them in the player's colour, then redraws a
 * scrolling line from the gun's barrels to the indicator. UpdateChargeRadial, UpdateAmmoRadial and
 * UpdateAmmoCanFire drive the radial images. ToggleIndicator(true, ...) assigns the player and
 * finds the line before activating the object, which OnEnable and FixedUpdate rely on.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;

public class AimingIndicator : MonoBehaviour
{
    [Header("Indicator Settings")]
    [Tooltip("How fast the indicator moves")]
    [SerializeField] float speed = 20f;
    [Tooltip("Transform used as the target location to send projectiles to")]
    public Transform projectileTargetLocation;
    [Tooltip("Whether the indicator raycast only hits certain layers (as opposed to the default set of damageable layers)")]
    public bool hasCustomLayerMask;
    [Tooltip("If aim indicator targets custom layers, what are they")]
    public LayerMask customLayerMask;
    /// <summary>
    /// Camera distance at which the radials would shrink to nothing; ScaleRadialsBasedOnDistance
    /// divides by it and clamps the result to at least 0.3.
    /// </summary>
    [SerializeField] float maxRadialDistance = 1000f;

    [Header("Radials")]
    [Tooltip("Canvas element controlled by the gun to move the aiming indicator")]
    public RectTransform crosshair;
    [Tooltip("Panel containing all of the radial images")]
    [SerializeField] RectTransform radialPanel;
    [Tooltip("Radial bar around aim indicator showing charge progress")]
    [SerializeField] Image chargeRadialImage;
    [Tooltip("Radial bar around aim indicator showing current bullet count vs max bullet count")]
    [SerializeField] Image ammoRadialImage;
    [Tooltip("Radial image around aim indicator tiled to show max bullet count")]
    [SerializeField] Image ammoRadialMaxCountImage;
    [Tooltip("Radial image around aim indicator dulling color of bullet count to show they can't be used")]
    [SerializeField] Image ammoRadialCanFireMask;
    /// <summary>
    /// Distance the aim line's far end stops short of the indicator, measured back along the
    /// barrel-to-indicator path in UpdateAimLine.
    /// </summary>
    [SerializeField] float lineDistanceOffset;
    [Tooltip("Reference to the ammo tooltip that appears on the aim indicator when gun out of bullets")]
    [SerializeField] GameObject ammoTooltip;
    
    [Header("Aiming")]
    [Tooltip("When aiming, how far away from the crosshair's position can the actual aim position vary")]
    protected float maxAimVariance;
    [Tooltip("If aim position varies from the crosshair's current position, how fast does the actual aim position move")]
    [SerializeField] float aimVarianceMoveSpeed;

    [Header("Area of Effect")]
    [Tooltip("Reference to the the AEO effect visual")]
    [SerializeField] GameObject aoeSphere;

    [Tooltip("Particle effects used to show where the player is aiming")]
    public ParticleSystem[] contactParticles;
    [Tooltip("Color that contact particles will go if gun can't fire")]
    public Color defaultParticleColor = Color.grey;

    [Header("Player Colors")]
    [Tooltip("Material used to turn line renderer default color")]
    public Material defaultLineColor;
    [Tooltip("Materials used to turn line renderer player's color")]
    public Material[] playerLineColors;
    [Tooltip("Materials used to turn targeted interactableHealth player's color")]
    public Material[] playerInteractableTargetColors;

    [Header("Debug")]
    [Tooltip("Gun this aiming indicator is for (set by gun on awake)")]
    [ReadOnly] public PlayerController playerUsingGun;
    /// <summary>
    /// Rebuilt on every FixedUpdate: cleared with highlights switched off, then refilled from the
    /// raycast and any sphere-cast, without duplicates.
    /// </summary>
    [ReadOnly] public List<InteractableHealth> currentTargetInteractables = new List<InteractableHealth>();
    [ReadOnly] public Ship currentTargetShip;

    [HideInInspector] public LineRenderer line;
    [HideInInspector] public Animator anim;
    [HideInInspector] public Camera cam;
    Canvas crosshairCanvas;
    CanvasScaler canvasScaler;
    Canvas radialCanvas;
    [HideInInspector] public Gun gun;
    [HideInInspector] public Projectile projectile;
    /// <summary>
    /// Height of the last ray hit; when the ray misses, CalculatePositionFromPlane places the
    /// indicator on a horizontal plane at this height.
    /// </summary>
    [HideInInspector] public float lastYPosition;
    /// <summary>
    /// Decreases without bound by lineScrollSpeed per second and is used as the x texture offset of
    /// the line's base map.
    /// </summary>
    [HideInInspector] public float lineScrollOffset;
    [Header("Line")]
    [Tooltip("How fast the aiming line scrolls")]
    public float lineScrollSpeed = 2f;
    /// <summary>
    /// Per-instance material created once in OnEnable; UpdateAimLine refills it from the current
    /// colour material each frame so the scroll offset stays off the shared colour assets.
    /// </summary>
    [HideInInspector] public Material lineMat;

    RaycastHit hit;
    Ray ray;
    /// <summary>
    /// Reused buffer for the area-of-effect sphere casts.
    /// </summary>
    RaycastHit[] hits;

    [Tooltip("Whether indicator will show bot names when hovering over them")]
    [SerializeField] bool showBotNames = true;
    RaycastHit nameHit;
    Ray nameRay;

    public virtual void OnEnable()
    {
        if (!gun)
        {
            gun = GetComponentInParent<Gun>();
        }
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        if (!cam)
        {
            cam = Camera.main;
        }
        // Cached once; the canvas scaleFactor converts screen pixels to canvas units when the
        // crosshair is clamped.
        if (!crosshairCanvas)
        {
            crosshairCanvas = crosshair.GetComponentInParent<Canvas>();
            canvasScaler = crosshairCanvas.GetComponent<CanvasScaler>();
        }
        if (!radialCanvas)
        {
            radialCanvas = chargeRadialImage.GetComponentInParent<Canvas>();
        }

        // Fixed orientations for the radial canvas and the ammo tooltip, reapplied on every
        // enable.
        radialCanvas.transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
        ammoTooltip.transform.forward = -Vector3.right;

        // Only the first projectile prefab is read; if it deals area damage the AOE sphere is
        // scaled to aoeRange and shown, and the same projectile later decides whether FixedUpdate
        // sphere-casts.
        if (gun.projectiles.Length > 0)
        {
            projectile = gun.projectiles[0].GetComponent<Projectile>();
            if (projectile && projectile.aoedamage)
            {
                aoeSphere.transform.localScale = Vector3.one * projectile.aoeRange;
                aoeSphere.SetActive(true);
            }
        }

        if (lineMat == null)
        {
            lineMat = new Material(line.sharedMaterial); 
        }

        // Clears any aim-variance drift so aiming restarts at the indicator's own position.
        projectileTargetLocation.localPosition = Vector3.zero;
    }

    public virtual void FixedUpdate()
    {
        // With a last-active non-joystick controller, movement input steers the crosshair when
        // keyboard aiming is on, otherwise a visible mouse cursor snaps it; with a joystick or no
        // known controller, the move vector steers it whenever it is non-zero.
        if (playerUsingGun && playerUsingGun.input && playerUsingGun.input.rewiredPlayer.controllers.GetLastActiveController() != null && 
            playerUsingGun.input.rewiredPlayer.controllers.GetLastActiveController().type != ControllerType.Joystick)
        {
            if (playerUsingGun.input.moveVector.magnitude != 0 && SettingsController.I.keyboardAiming)
            {
                UpdateCrosshairPosition(false);
            }
            else if (playerUsingGun.input.rewiredPlayer.controllers.hasMouse && Cursor.visible)
            {
                UpdateCrosshairPosition(true);
            }
        }
        else
        {
            if (playerUsingGun.input.moveVector.magnitude != 0)
            {
                UpdateCrosshairPosition(false);
            }
        }

        // Runs before the raycast, so the scale uses the indicator position from the previous
        // step.
        ScaleRadialsBasedOnDistance();

        if (maxAimVariance > 0)
        {
            // Each step nudges the target location by a fixed-length move toward a fresh random
            // point; see UpdateAimVariance.
            projectileTargetLocation.localPosition += UpdateAimVariance();
        }

        //reset interactable highlights before recalculating them to account for aoe
        if (currentTargetInteractables.Count > 0)
        {
            for (int i = 0; i < currentTargetInteractables.Count; i++)
            {
                ToggleTargetingMeshes(currentTargetInteractables[i], false);
            }
            currentTargetInteractables.Clear();
        }

        //ray cast from crosshair to target enemy health
        ray = cam.ScreenPointToRay(crosshair.position);

        bool playerHit = false;

        // Custom masks ignore triggers. The default path tries trigger colliders on the trigger
        // mask first and uses solid colliders on the collider mask only when that misses, so a
        // trigger anywhere along the ray wins.
        if (hasCustomLayerMask)
        {
            playerHit = Physics.Raycast(ray, out hit, Mathf.Infinity, customLayerMask, QueryTriggerInteraction.Ignore);
        }
        else
        {
            playerHit = Physics.Raycast(ray, out hit, Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
            if (!playerHit)
            {
                playerHit = Physics.Raycast(ray, out hit, Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);
            }
        }

        if (playerHit)
        {
            // The indicator sits on the hit surface; its height is kept for the plane fallback
            // when a later ray misses.
            transform.position = hit.point;
            lastYPosition = transform.position.y;
            InteractableHealth hitInteractable = CalculateTargetInteractable(hit);
            if (hitInteractable && !currentTargetInteractables.Contains(hitInteractable))
            {
                currentTargetInteractables.Add(hitInteractable);
            }
            currentTargetShip = hit.collider.GetComponentInParent<Ship>();

            //if aoe, find interactable health in raycast as well
            if (projectile && projectile.aoedamage)
            {
                // aoeRange is used as a diameter, matching the sphere scale set in OnEnable: a
                // range of 6 casts a sphere of radius 3.
                float radius = projectile.aoeRange / 2;

                if (hasCustomLayerMask)
                {
                    hits = Physics.SphereCastAll(ray, radius, Mathf.Infinity, customLayerMask, QueryTriggerInteraction.Ignore);
                }
                else
                {
                    //check triggers first, then colliders
                    hits = Physics.SphereCastAll(ray, radius, Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
                    if (hits.Length == 0)
                    {
                        hits = Physics.SphereCastAll(ray, radius, Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);
                    }
                }

                // The sphere sweeps the same camera ray for its full length, so it can collect
                // interactables in front of and behind the hit point; duplicates of the direct hit
                // are skipped.
                if (hits.Length > 0)
                {
                    for (int i = 0; i < hits.Length; i++)
                    {
                        InteractableHealth hitInteractable2 = CalculateTargetInteractable(hits[i]);
                        if (hitInteractable2 && !currentTargetInteractables.Contains(hitInteractable2))
                        {
                            currentTargetInteractables.Add(hitInteractable2);
                        }
                    }
                }
            }
        }
        else
        {
            currentTargetShip = null;
            // On a miss no ship is set and nothing is added, so the target list stays empty this
            // step.
            transform.position = CalculatePositionFromPlane(ray);
        }

        if (currentTargetInteractables.Count > 0)
        {
            for (int i = 0; i < currentTargetInteractables.Count; i++)
            {
                // Entries already marked beingTargeted are left alone; the rest are highlighted,
                // in the player's colour only if the gun can currently fire.
                if (!currentTargetInteractables[i].beingTargeted)
                {
                    ToggleTargetingMeshes(currentTargetInteractables[i], true);
                }
            }
        }

        UpdateAimLine();

        //if player is out of bullets and they press interact, show tooltip
        if (ammoTooltip && gun.playerInput && gun.playerInput.interactButtonDown && gun.manualReload && gun.manualReload.currentBulletCount <= 0)
        {
            ammoTooltip.SetActive(true);
        }
        // The tooltip opens only on an interact press with an empty magazine and closes once the
        // bullet count is above zero; between those it keeps its state.
        if (ammoTooltip && gun.manualReload && gun.manualReload.currentBulletCount > 0)
        {
            ammoTooltip.SetActive(false);
        }

        if (showBotNames)
        {
            ShowBotNameIfApplicable();
        }
    }

    private void UpdateAimLine()
    {
        if (gun.CheckIfCanFireOrCharge())
        {
            // Because the line ends each call holding lineMat, this comparison is true on every
            // later call, so the colour material is reassigned here and then copied into lineMat
            // below.
            if (line.sharedMaterial != playerLineColors[playerUsingGun.playerId])
            {
                line.sharedMaterial = playerLineColors[playerUsingGun.playerId];
            }
            foreach (ParticleSystem particle in contactParticles)
            {
                var main = particle.main;
                main.startColor = playerUsingGun.model.playerColor;
            }
        }
        else
        {
            if (line.sharedMaterial != defaultLineColor)
            {
                line.sharedMaterial = defaultLineColor;
            }
            foreach (ParticleSystem particle in contactParticles)
            {
                var main = particle.main;
                main.startColor = defaultParticleColor;
            }
        }

        // Each barrel moves the point halfway toward itself, starting at barrel 0: barrels at x 0
        // and 4 give 0, then 2. With more barrels later ones weigh more, so this is not an even
        // average.
        Vector3 closestBarrel = gun.barrels[0].position;
        foreach (Transform barrel in gun.barrels)
        {
            closestBarrel = closestBarrel + ((barrel.position - closestBarrel) / 2);
        }
        line.SetPosition(0, closestBarrel);

        Vector3 projectilePath = transform.position - closestBarrel;
        // The end point is pulled back along the path: a path of length 10 with lineDistanceOffset
        // 1 ends 9 units from the start point.
        Vector3 offset = projectilePath.normalized * lineDistanceOffset;
        line.SetPosition(1, closestBarrel + projectilePath - offset);

        //scroll material offset
        lineMat.shader = line.sharedMaterial.shader;
        // Copying shader and properties from whichever colour material is current gives lineMat
        // that colour while it keeps its own texture offset.
        lineMat.CopyPropertiesFromMaterial(line.sharedMaterial);
        lineScrollOffset -= Time.deltaTime * lineScrollSpeed;
        lineMat.SetTextureOffset("_BaseMap", new Vector2(lineScrollOffset, 0));
        // Reassigned every frame; lineMat carries the properties of the player or default colour
        // material set above.
        line.sharedMaterial = lineMat; //refresh
    }

    public virtual void UpdateCrosshairPosition(bool syncToMousePosition)
    {
        // The key/stick path works in anchored canvas units; the mouse path sets world position to
        // the mouse pixel position and returns before any clamping.
        Vector3 pos = crosshair.anchoredPosition;
        if (syncToMousePosition)
        {
            pos = Input.mousePosition;
            crosshair.position = pos;
            radialPanel.position = pos;
            return;
        }
        // Moves speed canvas units per second at full input.
        pos += new Vector3(playerUsingGun.input.moveVector.x * speed * Time.deltaTime, playerUsingGun.input.moveVector.y * speed * Time.deltaTime, 0);
        // Clamped to the canvas size in canvas units: a 1920-pixel-wide screen with scale factor 2
        // allows x from 0 to 960.
        pos.x = Mathf.Clamp(pos.x, 0, Screen.width / crosshairCanvas.scaleFactor);
        pos.y = Mathf.Clamp(pos.y, 0, Screen.height / crosshairCanvas.scaleFactor);
        crosshair.anchoredPosition = pos;
        radialPanel.anchoredPosition = pos;
    }

    public virtual void ScaleRadialsBasedOnDistance()
    {
        float distanceFromCamera = Vector3.Distance(transform.position, cam.transform.position);
        // Shrinks linearly with camera distance between 1 and 0.3: with maxRadialDistance 1000,
        // distance 0 gives 1, 500 gives 0.5, and 700 or more gives 0.3.
        float radialScale = Mathf.Clamp(1 - (distanceFromCamera / maxRadialDistance), 0.3f, 1);
        radialPanel.localScale = Vector3.one * radialScale;
    }

    public virtual Vector3 UpdateAimVariance()
    {
        // Picks a random point within maxAimVariance of the origin on the local XZ plane and
        // returns a step of length aimVarianceMoveSpeed times deltaTime toward it; a new point is
        // drawn every call, so the target wanders instead of settling.
        Vector2 randomCircleVector = Random.insideUnitCircle * maxAimVariance;
        Vector3 aimVariancePosition = new Vector3(randomCircleVector.x, 0, randomCircleVector.y);
        return (aimVariancePosition - (projectileTargetLocation.localPosition)).normalized * aimVarianceMoveSpeed * Time.deltaTime;
    }

    public void UpdateChargeRadial(Color playerColor, float chargePercent)
    {
        chargeRadialImage.color = playerColor;
        chargeRadialImage.fillAmount = chargePercent;

        // The can't-fire mask over the ammo radial stays on until the charge reaches 1.
        if (chargePercent >= 1)
        {
            UpdateAmmoCanFire(true);
        }
        else
        {
            UpdateAmmoCanFire(false);
        }
    }

    public void UpdateAmmoRadial(float currentCapacityPercent, int maxCapacity = 1)
    {
        // maxCapacity sets the tiling density of the max-count image, while the fill shows the
        // current fraction from 0 to 1.
        ammoRadialMaxCountImage.pixelsPerUnitMultiplier = maxCapacity;
        ammoRadialImage.fillAmount = currentCapacityPercent;
    }

    public void UpdateAmmoCanFire(bool canFire)
    {
        ammoRadialCanFireMask.gameObject.SetActive(!canFire);
    }

    public virtual void ToggleIndicator(bool on, PlayerController player)
    {
        if (on)
        {
            // Assigned before activation so the first FixedUpdate has a player for input, colours
            // and playerId lookups.
            playerUsingGun = player;

            // Found, inactive children included, before the object is activated, because OnEnable
            // copies line.sharedMaterial when it creates lineMat.
            if (!line)
            {
                line = GetComponentInChildren<LineRenderer>(true);
            }

            //adjust line renderer
            if (gun.CheckIfCanFireOrCharge() && line.sharedMaterial != playerLineColors[playerUsingGun.playerId])
            {
                line.sharedMaterial = playerLineColors[playerUsingGun.playerId];
            }
            else if (line.sharedMaterial != defaultLineColor)
            {
                line.sharedMaterial = defaultLineColor;
            }

            if (gun.manualReload && gun.manualReload.currentBulletCount <= 0)
            {
                ammoTooltip.SetActive(true);
            }

            // Activating triggers OnEnable, which needs gun, line and the other references
            // resolved.
            gameObject.SetActive(true);
        }
        else
        {
            //reset interactable highlights
            if (currentTargetInteractables.Count > 0)
            {
                for (int i = 0; i < currentTargetInteractables.Count; i++)
                {
                    // Targets vulnerable to critical hits are skipped here; OnDisable, triggered
                    // by the SetActive(false) below, then switches off every entry in the list and
                    // clears it.
                    if (!currentTargetInteractables[i].vulnerableToCriticalHits)
                    {
                        ToggleTargetingMeshes(currentTargetInteractables[i], false);
                    }
                }
            }

            ammoTooltip.SetActive(false);

            gameObject.SetActive(false);
        }
    }

    public virtual InteractableHealth CalculateTargetInteractable(RaycastHit hit)
    {
        Interactable enemyInteractable = hit.collider.GetComponentInParent<Interactable>();
        // Only a parent Interactable whose health can currently take damage counts as a target;
        // anything else returns null.
        if (enemyInteractable != null && enemyInteractable.interactableHealth != null && enemyInteractable.interactableHealth.canTakeDamage)
        {
            return enemyInteractable.interactableHealth;
        }
        return null;
    }

    public virtual void ToggleTargetingMeshes(InteractableHealth newTargetInteractable, bool on)
    {
        if (newTargetInteractable)
        {
            if (on)
            {
                // The highlight takes the player's colour while the gun can fire or charge, or
                // while a continuous-fire coroutine runs; otherwise the target hides its
                // indicators.
                if (gun.CheckIfCanFireOrCharge() || (gun.continuousFire && gun.continuousFire.continuousFireCoroutine != null))
                {
                    newTargetInteractable.ToggleBeingTargetedIndicators(true, playerUsingGun.model.playerColor);
                }
                else
                {
                    newTargetInteractable.ToggleBeingTargetedIndicators(false, Color.white);
                }
            }
            else
            {
                newTargetInteractable.ToggleBeingTargetedIndicators(false, Color.white);
            }
        }
    }

    public virtual Vector3 CalculatePositionFromPlane(Ray ray)
    {
        //if raycast misses everything, calculate position based on height of last raycast hit
        Vector3 aoeOrigin = new Vector3(0, lastYPosition, 0);
        // A horizontal plane through lastYPosition; if the ray is parallel to it or points away,
        // Plane.Raycast fails and the point (0, lastYPosition, 0) is returned.
        Plane plane = new Plane(Vector3.up, aoeOrigin);
        float distance = 0;
        if (plane.Raycast(ray, out distance))
        {
            aoeOrigin = ray.GetPoint(distance);
        }
        return aoeOrigin;
    }

    void ShowBotNameIfApplicable()
    {
        nameRay = cam.ScreenPointToRay(crosshair.position);
        // A separate ray against the Bot layer only, triggers included, so names show even when
        // the aim ray hit something else first.
        if (Physics.Raycast(nameRay, out nameHit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Bot"), QueryTriggerInteraction.Collide))
        {
            BotNameGenerator namePanel = nameHit.collider.GetComponentInParent<BotNameGenerator>();
            if (!namePanel)
            {
                // The name component may sit above or below the hit collider, so parents are
                // checked before children.
                namePanel = nameHit.collider.GetComponentInChildren<BotNameGenerator>();
            }
            if (namePanel)
            {
                namePanel.ShowBotName(2);
            }
        }
    }

    private void OnDisable()
    {
        //reset interactable highlights
        if (currentTargetInteractables.Count > 0)
        {
            // Switching highlights off here keeps targets from staying highlighted after the
            // indicator is hidden or destroyed.
            for (int i = 0; i < currentTargetInteractables.Count; i++)
            {
                ToggleTargetingMeshes(currentTargetInteractables[i], false);
            }
            currentTargetInteractables.Clear();
        }
    }
}
