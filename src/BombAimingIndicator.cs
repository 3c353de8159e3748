using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Moves the bomb aim indicator onto ship floors using a sphere cast the size of the bomb, and
/// shows a preview only when the launcher is fully charged.
/// </summary>
public class BombAimingIndicator : AimingIndicator
{
    [SerializeField] private float bombRadius = 2;
    [Header("Bomb")]
    [SerializeField] private MeshRenderer bombPreview;
    Material[] mats = new Material[1];

    Ray sphereRay;
    RaycastHit sphereHitInfo;

    //cashes linked launcher on first use, use 'launcher' to access rather than '_launcher'
    private BombLauncher _launcher;
    private BombLauncher launcher
    {
        get
        {
            if (_launcher == null)
            {
                _launcher = GetComponentInParent<BombLauncher>();
            }
            return _launcher;
        }
    }

    public override void FixedUpdate()
    {
        // On keyboard or mouse, movement keys aim only when keyboard aiming is enabled; otherwise
        // the visible cursor aims. On a joystick, any stick movement aims.
        if (playerUsingGun.input.rewiredPlayer.controllers.GetLastActiveController() != null && playerUsingGun.input.rewiredPlayer.controllers.GetLastActiveController().type != Rewired.ControllerType.Joystick)
        {
            if (playerUsingGun.input.moveVector.magnitude != 0 && SettingsController.I.keyboardAiming)
            {
                //keyboard controller and keyboard aiming is on
                UpdateCrosshairPosition(false);
            }
            else if (playerUsingGun.input.rewiredPlayer.controllers.hasMouse && Cursor.visible)
            {
                //keyboard controller and cursor is on screen - use mouse position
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
        ScaleRadialsBasedOnDistance();

        // Adds random drift to the target location when aim variance is enabled.
        if (maxAimVariance > 0)
        {
            projectileTargetLocation.localPosition += UpdateAimVariance();
        }

        // The ray only supplies a direction; the cast itself starts at the camera position.
        sphereRay = cam.ScreenPointToRay(crosshair.position);
        bool hitSomething = false;
        //when custom Layermask is used, the sphere cast will only hit the layers included in that mask, all others (like ship floorplans), are ignored
        if (hasCustomLayerMask)
        {
            hitSomething = Physics.SphereCast(cam.transform.position, bombRadius,
              sphereRay.direction, out sphereHitInfo,
              Mathf.Infinity, customLayerMask, QueryTriggerInteraction.Ignore);
        }
        else
        {
            //sphere cast against trigger layers first
            hitSomething = Physics.SphereCast(cam.transform.position, bombRadius,
              sphereRay.direction, out sphereHitInfo,
              Mathf.Infinity, GameController.I.damageLayerMaskTriggers, QueryTriggerInteraction.Collide);
            // Trigger hits take priority; solid colliders are cast only when no trigger was hit.
            if (!hitSomething)
            {
                // same sphere cast but for colliders not triggers
                hitSomething = Physics.SphereCast(cam.transform.position, bombRadius,
              sphereRay.direction, out sphereHitInfo,
              Mathf.Infinity, GameController.I.damageLayerMaskColliders, QueryTriggerInteraction.Ignore);
            }
        }


        // Only the "ShipFloor" layer counts as a valid target. The bomb preview being active is
        // what BombLauncher checks before it allows charging or firing.
        if (hitSomething && sphereHitInfo.collider.gameObject.layer == LayerMask.NameToLayer("ShipFloor"))
        {
            //if on floor, passes on info

            //sets the crosshair position to the cast hit point
            transform.position = sphereHitInfo.point;
            //saves last valid position
            lastYPosition = transform.position.y;
            // The target ship is set only at full charge, so a partly charged launcher keeps its
            // previous target.
            if (launcher.currentChargePercent >= 1)
            {
                currentTargetShip = sphereHitInfo.collider.GetComponentInParent<Ship>();
                mats[0] = playerInteractableTargetColors[playerUsingGun.playerId];
                bombPreview.sharedMaterials = mats;
                bombPreview.gameObject.SetActive(true);
                UpdateAmmoRadial(1f);
            }
            else
            {
                bombPreview.gameObject.SetActive(false);
                UpdateAmmoRadial(0f);
            }
        }
        else
        {
            //if not on floor, stick to a plane projection
            currentTargetShip = null;
            // Off-floor aim hides the preview, which blocks firing through
            // BombLauncher.CheckIfCanFireOrCharge.
            bombPreview.gameObject.SetActive(false);
            UpdateAmmoRadial(0f);

            //sets indicator to the ray hit position in a plane created from the last valid Y position (and the listener camera for scale)
            transform.position = CalculatePositionFromPlane(sphereRay);
        }

        //colour changes
        if (gun.CheckIfCanFireOrCharge())
        {
            if (line.sharedMaterial != playerLineColors[playerUsingGun.playerId])
            {
                line.sharedMaterial = playerLineColors[playerUsingGun.playerId];
            }
            foreach (ParticleSystem particle in contactParticles)
            {
                ParticleSystem.MainModule settings = particle.main;
                settings.startColor = playerUsingGun.model.playerColor;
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
                ParticleSystem.MainModule settings = particle.main;
                settings.startColor = defaultParticleColor;
            }
        }


        Vector3 gunsMidpoint = gun.barrels[0].position;
        foreach (Transform barrel in gun.barrels)
        {
            // Halves the distance toward each barrel in turn. The first barrel is included, so
            // with one barrel the midpoint is that barrel's position. With two barrels at x=0 and
            // x=4 the result is x=2.
            gunsMidpoint += (barrel.position - gunsMidpoint) / 2;
        }


        line.SetPosition(0, gunsMidpoint);
        line.SetPosition(1, transform.position);


        // Scrolls the line texture continuously so it appears to flow toward the target.
        lineMat.shader = line.sharedMaterial.shader;
        lineMat.CopyPropertiesFromMaterial(line.sharedMaterial);
        lineScrollOffset -= Time.deltaTime * lineScrollSpeed;
        lineMat.SetTextureOffset("_BaseMap", new Vector2(lineScrollOffset, 0));
        line.sharedMaterial = lineMat;
    }
}
