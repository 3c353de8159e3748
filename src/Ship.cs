/*
 * Ties a ship's GameObject to the game's global state, its pathfinding graph and its interior
 * objects. Awake registers a player ship as the global player ship. OnEnable loads this ship's
 * prebuilt graph into the shared A* data, then collects child Interactables, computes targeting
 * bounds from them and sorts them into dispenser and shield lists; enemy ships also join the
 * active enemy list. OnDisable takes the ship out of that list again, and OnDestroy removes the
 * graph. The other ship components are fetched lazily through cached getters.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Photon.Pun;

public class Ship : MonoBehaviourPun
{
    /// <summary>
    /// Awake and OnEnable check only playerShip and enemyShip; the other two values trigger no
    /// global registration.
    /// </summary>
    public enum Type
    {
        playerShip = 0,
        enemyShip = 1,
        none = 2,
        multiShipParent = 3
    }

    public Type shipType = Type.playerShip;

    /// <summary>
    /// Read through shipLevel, whose setter also refreshes health; the inspector limits it to
    /// 1–100.
    /// </summary>
    [Range(1, 100), SerializeField]
    private int _shipLevel = 1;

    [Header("Other")]
    [SerializeField]
    private TextAsset navMeshGraph = null;
    public Transform packagesParent = null;
    [Tooltip("Points on the floor used for races, bomb aiming, etc")]
    public Transform interiorFloorPointsParent = null;
    [Tooltip("Points outside the ship used for races, drone aiming, etc")]
    public Transform exteriorFloorPointsParent = null;

    [Header("Character/Package Ejection")]
    [Tooltip("When pushed into space, how fast do objects move")]
    public float ejectionSpeed = 20f;
    [Tooltip("When pushed into space, how much directional variance is applied to the angle they're pushed at")]
    public float ejectionAngleVariance = 30f;
    [Tooltip("How far into space objects are pushed")]
    public float ejectionDistance = 15f;

    [Header("Debug"), ReadOnly]
    public List<Interactable> interactables = new List<Interactable>();
    [ReadOnly]
    public List<ShieldController> shieldControllers = new List<ShieldController>();
    [Tooltip("The extinguisher dispenser bots go to if an interactable is on fire"), ReadOnly]
    public List<Interactable> extinguisherDispensers = new List<Interactable>();
    [Tooltip("The dispenser bots go to if the hull has been breached"), ReadOnly]
    public List<Interactable> toolboxDispensers = new List<Interactable>();
    [Tooltip("The ammo dispenser bot goes to if a gun requires lazer ammo"), ReadOnly]
    public List<Interactable> ammoDispensers = new List<Interactable>();
    [Tooltip("The dispenser bots go to if ship is running out of oxygen"), ReadOnly]
    public List<Interactable> spacesuitDispensers = new List<Interactable>();
    [Tooltip("The points around the ship from which characters or packages can be ejected into space"), ReadOnly]
    public List<Transform> ejectionPoints = new List<Transform>();
    [ReadOnly]
    public Medbed medbed = null;
    [ReadOnly]
    public Incinerator incinerator = null;
    [Tooltip("Whether bots can currently aim at this ship"), ReadOnly]
    public bool targetableByBots = true;
    /// <summary>
    /// Only x and z are ever written by DefineTargetingBounds; y stays 0.
    /// </summary>
    [ReadOnly]
    public Vector3 maxBounds = Vector3.zero;
    [ReadOnly]
    public Vector3 minBounds = Vector3.zero;

    [HideInInspector]
    public NavGraph navGraph = null;

    /// <summary>
    /// Each lazy getter caches its first lookup; Unity's == null is also true for a destroyed
    /// component, so it looks the component up again after one is destroyed.
    /// </summary>
    private ShipMoveIntoPosition _shipMoveIntoPosition;
    public ShipMoveIntoPosition shipMoveIntoPosition
    {
        get
        {
            if (_shipMoveIntoPosition == null)
            {
                _shipMoveIntoPosition = GetComponent<ShipMoveIntoPosition>();
            }
            return _shipMoveIntoPosition;
        }
    }

    private ShipBotController _botController;
    public ShipBotController botController
    {
        get
        {
            if (_botController == null)
            {
                _botController = GetComponent<ShipBotController>();
            }
            return _botController;
        }
    }

    private ShipHealth _health;
    public ShipHealth health
    {
        get
        {
            if (_health == null)
            {
                _health = GetComponent<ShipHealth>();
            }
            return _health;
        }
    }

    private ShipFaction _faction;
    public ShipFaction faction
    {
        get
        {
            if (_faction == null)
            {
                _faction = GetComponent<ShipFaction>();
            }
            return _faction;
        }
    }

    /// <summary>
    /// This getter and the next also search child objects; the ones above only look on this
    /// GameObject.
    /// </summary>
    private BombBounceController _bombBounceController;
    public BombBounceController bombBounceController
    {
        get
        {
            if (_bombBounceController == null)
            {
                _bombBounceController = GetComponentInChildren<BombBounceController>();
            }
            return _bombBounceController;
        }
    }

    private ExtinguishController _extinguishController;
    public ExtinguishController extinguishController
    {
        get
        {
            if (_extinguishController == null)
            {
                _extinguishController = GetComponentInChildren<ExtinguishController>();
            }
            return _extinguishController;
        }
    }

    /// <summary>
    /// Any player ship that wakes overwrites the global reference, so the last one to wake wins.
    /// </summary>
    private void Awake()
    {
        if(shipType == Type.playerShip)
        {
            GameController.I.variables.playerShip = this;
        }
    }

    /// <summary>
    /// Order matters: GetComponents must fill interactables before the bounds and sub-lists are
    /// built from them.
    /// </summary>
    public virtual void OnEnable()
    {
        LoadNavMesh();
        GetComponents();
        DefineTargetingBounds();
        RefreshInteractableSubLists();

        if (shipType == Type.enemyShip)
        {
            GameController.I.variables.activeEnemyShips.Add(this);
        }
    }

    public int shipLevel
    {
        get { return _shipLevel; }
        // Needs a ShipHealth on this GameObject; after storing the level it resets max health and,
        // if there is a slider, redraws it.
        set
        {
            _shipLevel = value;
            health.ResetMaxHealth();
            if (health.healthSlider)
            {
                health.healthSlider.UpdateSliders(health, false);
            }
        }
    }

    /// <summary>
    /// The first Medbed and Incinerator found in the children are used, or null if there are none.
    /// The interactable list is cleared and refilled, and duplicates are skipped.
    /// </summary>
    private void GetComponents()
    {
        medbed = GetComponentInChildren<Medbed>();
        incinerator = GetComponentInChildren<Incinerator>();
        interactables.Clear();
        foreach (Interactable interactable in GetComponentsInChildren<Interactable>())
        {
            if (!interactables.Contains(interactable))
            {
                interactables.Add(interactable);

                // An interactable matched here as a shield is not tested as a hull breach or
                // airlock.
                if (interactable is ShieldController shieldController)
                {
                    shieldControllers.Add(shieldController);
                }
                else if (interactable is HullBreach hullBreach)
                {
                    // Hull breaches and airlocks both offer their pullPoint as a place to push
                    // things into space.
                    ejectionPoints.Add(hullBreach.pullPoint);
                }
                else if (interactable is Airlock airlock)
                {
                    ejectionPoints.Add(airlock.pullPoint);
                }
            }
        }
    }

    /// <summary>
    /// Converts each interactable's world position into ship-local space and compares it with
    /// Unity's approximate Vector3 equality. It returns the first match, skips destroyed entries,
    /// and returns null if the list is empty or nothing matches.
    /// </summary>
    public Interactable GetInteractableAtPosition(Vector3 positionRelativeToShip)
    {
        if (interactables.Count > 0)
        {
            for (int i = 0; i < interactables.Count; i++)
            {
                if (interactables[i] != null && transform.InverseTransformPoint(interactables[i].transform.position) == positionRelativeToShip)
                {
                    return interactables[i];
                }
            }
        }

        return null;
    }

    // At the start of each game, we clear out lists that hold references to things in the ship
    // they're designed to persist only for the duration of a single map
    // This function populates them with references to all Interactable types
    public void RefreshInteractableSubLists()
    {
        // With no interactables it logs and returns before clearing, so the previous sub-lists
        // stay as they were.
        if (interactables == null || interactables.Count <= 0)
        {
            Debug.LogError("Trying to refresh interactable lists but no interactables found: " + gameObject);
            return;
        }

        extinguisherDispensers.Clear();
        toolboxDispensers.Clear();
        ammoDispensers.Clear();
        spacesuitDispensers.Clear();
        shieldControllers.Clear();

        for (int i = 0; i < interactables.Count; i++)
        {
            // Dispensers whose package type is not one of these four go into no sub-list.
            if (interactables[i] is Dispenser dispenser)
            {
                if (dispenser.packageType == Package.Type.extinguisher)
                {
                    extinguisherDispensers.Add(dispenser);
                }
                else if (dispenser.packageType == Package.Type.toolbox)
                {
                    toolboxDispensers.Add(dispenser);
                }
                else if (dispenser.packageType == Package.Type.bomb)
                {
                    // Bomb dispensers count as ammo dispensers.
                    ammoDispensers.Add(dispenser);
                }
                else if (dispenser.packageType == Package.Type.spacesuit)
                {
                    spacesuitDispensers.Add(dispenser);
                }
            }
            else if (interactables[i] is ShieldController shieldController)
            {
                shieldControllers.Add(shieldController);
            }
        }
    }

    // Loads a prebuilt NavMesh for this ship (should be defined in the inspector)
    private void LoadNavMesh()
    {
        // An unassigned TextAsset evaluates to false, so ships without graph data skip loading.
        if (navMeshGraph)
        {
            // The old graph count is read before the additive load, so the first new graph sits at
            // that index; for example, with 2 graphs already loaded, this ship's graph is
            // graphs[2].
            int graphIndex = AstarPath.active.data.graphs.Length;
            AstarPath.active.data.DeserializeGraphsAdditive(navMeshGraph.bytes);
            navGraph = AstarPath.active.data.graphs[graphIndex];
        }
    }

    // Finds the min and max x and z values of all the ship's Interactables
    // This is used to help target gun fire at the ship
    private void DefineTargetingBounds()
    {
        // Bounds start at the first interactable's position and widen to include the rest.
        maxBounds = Vector3.zero;
        minBounds = Vector3.zero;
        // With no interactables both bounds stay at zero.
        if (interactables.Count > 0)
        {
            // Seeding from the first interactable rather than zero matters: for x positions 4 and
            // 7, a zero start would give min x 0 instead of 4.
            maxBounds.x = minBounds.x = interactables[0].transform.position.x;
            maxBounds.z = minBounds.z = interactables[0].transform.position.z;
        }
        // For x positions −3, 5 and 2 this gives min x −3 and max x 5; z is handled the same way.
        foreach (Interactable interactable in interactables)
        {
            if (interactable.transform.position.x > maxBounds.x)
            {
                maxBounds.x = interactable.transform.position.x;
            }
            if (interactable.transform.position.x < minBounds.x)
            {
                minBounds.x = interactable.transform.position.x;
            }

            if (interactable.transform.position.z > maxBounds.z)
            {
                maxBounds.z = interactable.transform.position.z;
            }
            if (interactable.transform.position.z < minBounds.z)
            {
                minBounds.z = interactable.transform.position.z;
            }
        }
    }

    // Drops and destroys any bombs that have been taken onto this ship
    public void ClearAllBombs()
    {
        // Only the master client drops bombs; other clients do nothing here.
        if (PhotonNetwork.IsMasterClient)
        {
            if (packagesParent != null && packagesParent.childCount > 0)
            {
                for (int i = 0; i < packagesParent.childCount; i++)
                {
                    var bomb = packagesParent.GetChild(i).GetComponent<BombPackage>();
                    // Children without a BombPackage are left alone.
                    if (bomb)
                    {
                        bomb.DropAndDestroy();
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        // Checks that the variables object still exists, since it may already be destroyed while
        // the scene unloads.
        if (GameController.I.variables && GameController.I.variables.activeEnemyShips.Contains(this))
        {
            GameController.I.variables.activeEnemyShips.Remove(this);
        }
    }

    // Removes this ship's nav mesh graph when the ship is destroyed
    // otherwise you risk getting a warning that the graph can't be found at game's end
    private void OnDestroy()
    {
        // AstarPath.active can already be null when the game shuts down, so the removal is skipped
        // in that case.
        if (navGraph != null && AstarPath.active != null)
        {
            AstarPath.active.data.RemoveGraph(navGraph);
        }
    }
}
