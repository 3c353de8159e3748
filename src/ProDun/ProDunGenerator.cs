/*
 * Lays out a map of rooms on a 3D grid, using only the map stream of SeedRandom for its random
 * choices, so the same seed and the same number of earlier draws give the same map. BuildDungeon
 * runs the steps in order: clear and reallocate the grid, place the start room, grow mission
 * rooms, attach special rooms, then create one GameObject per room and build the minimap.
 * BuildDemoDungeon skips the growth and instead reads a hand-placed map back into the same grid so
 * the minimap can draw it. The rooms grid, the build-order list and the list of spawned objects
 * are shared by every step, and ClearDungeon must run first because it allocates the grid that
 * IsFree, InGrid and AddRoom index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProDun
{
    /// <summary>
    /// Builds the sector map on a grid of rooms from the seeded map random, so one seed gives one
    /// map. The start room sits in the middle cell of the grid (the minimap counts from there) and
    /// the rooms grow mostly to the right, each joined to the room it grew from, so every room can
    /// be reached from the start. Special rooms are attached afterwards by their spawn rules.
    /// Room grid x maps to world x and grid z to world z; +z is "up" on the map.
    /// </summary>
    public class ProDunGenerator : MonoBehaviour
    {
        /// <summary>
        /// center means "no direction": Offset returns zero for it, FreeNeighbours never returns
        /// it, and a special room whose bonus direction is center gets no bonus room.
        /// </summary>
        public enum Direction
        {
            center,
            up,
            right,
            down,
            left
        }

        [Header("Grid")]
        [Tooltip("How many cells the dungeon grid has along x, y and z")]
        public Vector3 gridSize = new Vector3(21, 1, 9);
        [Tooltip("The size of one room in world units")]
        public Vector3 roomPresetSize = new Vector3(50, 50, 50);
        [Tooltip("World position of the starting room")]
        public Vector3 dungeonStartingPoint = Vector3.zero;
        [Tooltip("How many rooms the main dungeon holds, the starting room included")]
        public int numberOfRooms = 12;
        [Range(0f, 1f)]
        [Tooltip("Chance that a new room grows right instead of up or down")]
        public float chanceToGrowRight = 0.6f;

        [Header("Rooms")]
        public ProDunPrefabRoomContainer roomContainer;
        /// <summary>
        /// Passed with each lookup into the room container.
        /// </summary>
        public string theme = "Default";
        public ProDunSpecialRoom specialRooms;
        public ProDunMinimap minimap;

        [Header("Demo")]
        [Tooltip("Hand-placed demo maps; their MapDemoRoom children add themselves to the room list")]
        public GameObject prologueDemoDungeon;
        public GameObject challengeDemoDungeon;

        /// <summary>
        /// Indexed [x, y, z]; a null cell is free.
        /// </summary>
        public Room[,,] rooms;
        public List<GameObject> currentDungeonRooms = new List<GameObject>();

        /// <summary>
        /// Index 0 is the start room. This order decides where growth continues, where a special
        /// room is placed by locationInDungeon, and the order in which room objects spawn. Demo
        /// maps leave it empty.
        /// </summary>
        private List<Room> roomsInBuildOrder = new List<Room>();

        public void BuildDungeon()
        {
            ClearDungeon();
            // A resumed run replays the map random to this count before rebuilding the same map.
            GameController.I.seedC.mapSeedUsesWhenMapGenerated = GameController.I.seedC.mapSeedUseCount;
            if (WorldController.I != null && WorldController.I.numberOfRoomsByWorldIndex != null && WorldController.I.currentWorldIndex < WorldController.I.numberOfRoomsByWorldIndex.Length)
            {
                numberOfRooms = WorldController.I.numberOfRoomsByWorldIndex[WorldController.I.currentWorldIndex];
            }
            // The scenario's map size and the sector's map-size mod scale the count.
            int roomCount = Mathf.RoundToInt(numberOfRooms * ScenarioController.I.currentScenario.mapSize * GameController.I.sectorC.list.mapSizeMod.GetModifierPercent());

            Vector3 start = new Vector3(Mathf.FloorToInt(gridSize.x / 2), Mathf.FloorToInt(gridSize.y / 2), Mathf.FloorToInt(gridSize.z / 2));
            AddRoom(start, "start");

            // Grow from the newest room; when it is boxed in, branch from an earlier one.
            int attempts = 0;
            // Every pass counts as an attempt, including passes that add nothing, so a crowded
            // grid stops after roomCount * 20 passes (360 for 18 rooms) instead of looping
            // forever.
            while (roomsInBuildOrder.Count < roomCount && attempts < roomCount * 20)
            {
                attempts++;
                Room from = roomsInBuildOrder[roomsInBuildOrder.Count - 1];
                if (FreeNeighbours(from).Count == 0)
                {
                    from = roomsInBuildOrder[SeedRandom.Range(SeedRandom.Generator.map, 0, roomsInBuildOrder.Count)];
                }
                List<Direction> free = FreeNeighbours(from);
                // The randomly chosen room can also be boxed in; this pass then adds nothing.
                if (free.Count == 0)
                {
                    continue;
                }
                Direction direction = free.Contains(Direction.right) && SeedRandom.Value(SeedRandom.Generator.map) <= chanceToGrowRight
                    ? Direction.right
                    : free[SeedRandom.Range(SeedRandom.Generator.map, 0, free.Count)];
                // The new room is joined to the room it grew from.
                ConnectNewRoom(from, direction, "mission");
            }

            // Special rooms come after the main rooms so that the far right, top and bottom rules
            // see the finished map.
            if (specialRooms != null && specialRooms.buildSpecialRooms && specialRooms.SpecialRooms != null)
            {
                foreach (ProDunSpecialRoom.SpecialRoom specialRoom in specialRooms.SpecialRooms)
                {
                    TryBuildSpecialRoom(specialRoom);
                }
            }

            // Objects spawn only after every room exists, because a room's prefab and sprite
            // depend on its final set of open sides, and later rooms can still open sides of
            // earlier ones.
            foreach (Room room in roomsInBuildOrder)
            {
                SpawnRoomObject(room);
            }

            if (minimap != null)
            {
                minimap.GenerateMinimap();
            }
        }

        /// <summary>
        /// Makes no random draws.
        /// </summary>
        public void BuildDemoDungeon(DemoController.Mode mode)
        {
            ClearDungeon();

            // Any mode other than challenge uses the prologue map.
            GameObject demoDungeon = mode == DemoController.Mode.challenge ? challengeDemoDungeon : prologueDemoDungeon;
            if (demoDungeon == null)
            {
                Debug.LogError("Demo dungeon not set for mode: " + mode);
                return;
            }
            // Enabling the map makes each MapDemoRoom add itself to currentDungeonRooms.
            demoDungeon.SetActive(true);

            foreach (GameObject roomObject in currentDungeonRooms)
            {
                // For example, a room 100 units right of the starting point with 50-unit rooms
                // lands 2 cells right of the centre, at x = 12 on the default grid. Every demo
                // room goes on the middle y layer.
                Vector3 offset = roomObject.transform.position - dungeonStartingPoint;
                Vector3 gridPos = new Vector3(
                    Mathf.FloorToInt(gridSize.x / 2) + Mathf.RoundToInt(offset.x / roomPresetSize.x),
                    Mathf.FloorToInt(gridSize.y / 2),
                    Mathf.FloorToInt(gridSize.z / 2) + Mathf.RoundToInt(offset.z / roomPresetSize.z));
                // A room outside the grid, or a second room on a taken cell, stays in
                // currentDungeonRooms but gets no grid entry.
                if (InGrid(gridPos) && rooms[(int)gridPos.x, (int)gridPos.y, (int)gridPos.z] == null)
                {
                    // Demo rooms have no open sides set, so their sprite is found only by type
                    // name.
                    Room room = new Room(gridPos, roomObject.CompareTag("ProDunStartingRoom") ? "start" : "demo");
                    room.roomPrefab = roomObject;
                    room.minimapSprite = PickMinimapSprite(room);
                    rooms[(int)gridPos.x, (int)gridPos.y, (int)gridPos.z] = room;
                }
            }

            if (minimap != null)
            {
                minimap.GenerateMinimap();
            }
        }

        private void ClearDungeon()
        {
            foreach (GameObject roomObject in currentDungeonRooms)
            {
                // Rooms of the hand-placed demo maps are only dropped from the list, not
                // destroyed.
                if (roomObject != null && roomObject.GetComponent<MapDemoRoom>() == null)
                {
                    Destroy(roomObject);
                }
            }
            currentDungeonRooms.Clear();
            roomsInBuildOrder.Clear();
            rooms = new Room[Mathf.RoundToInt(gridSize.x), Mathf.RoundToInt(gridSize.y), Mathf.RoundToInt(gridSize.z)];
        }

        /// <summary>
        /// Rules from ProDunSpecialRoom: single-player only, an empty crew slot, world 0 only, the
        /// spawn chance, then where the room goes (far right, top or bottom, or a point along the
        /// build order) and the bonus room beside it.
        /// </summary>
        private void TryBuildSpecialRoom(ProDunSpecialRoom.SpecialRoom specialRoom)
        {
            if (specialRoom.singleplayerOnly && ActivePlayerCount() > 1)
            {
                return;
            }
            if (specialRoom.requireEmptyCrewSlot && !HasEmptyCrewSlot())
            {
                return;
            }
            if (specialRoom.world0Only && WorldController.I != null && WorldController.I.currentWorldIndex > 0)
            {
                return;
            }
            // This roll happens only when the checks above pass, so player count and crew change
            // which values the later map draws receive.
            if (SeedRandom.Value(SeedRandom.Generator.map) > specialRoom.spawnChance)
            {
                return;
            }

            List<Room> candidates = new List<Room>();
            // When no room on the rightmost column has a free right cell, nothing is placed and
            // the other placement rules are not tried.
            if (specialRoom.alwaysLocatedOnFarRight)
            {
                float maxX = float.MinValue;
                foreach (Room room in roomsInBuildOrder)
                {
                    maxX = Mathf.Max(maxX, room.gridPos.x);
                }
                foreach (Room room in roomsInBuildOrder)
                {
                    if (room.gridPos.x == maxX && IsFree(room.gridPos + Offset(Direction.right)))
                    {
                        candidates.Add(room);
                    }
                }
                if (candidates.Count > 0)
                {
                    PlaceSpecialRoom(specialRoom, candidates, Direction.right);
                }
                return;
            }
            if (specialRoom.alwaysLocatedOnTopOrBottom)
            {
                float minZ = float.MaxValue;
                float maxZ = float.MinValue;
                foreach (Room room in roomsInBuildOrder)
                {
                    minZ = Mathf.Min(minZ, room.gridPos.z);
                    maxZ = Mathf.Max(maxZ, room.gridPos.z);
                }
                // Only the chosen side is searched; if it has no free cell, no room is placed.
                bool top = SeedRandom.Value(SeedRandom.Generator.map) < 0.5f;
                Direction direction = top ? Direction.up : Direction.down;
                foreach (Room room in roomsInBuildOrder)
                {
                    if (room.gridPos.z == (top ? maxZ : minZ) && IsFree(room.gridPos + Offset(direction)))
                    {
                        candidates.Add(room);
                    }
                }
                if (candidates.Count > 0)
                {
                    PlaceSpecialRoom(specialRoom, candidates, direction);
                }
                return;
            }

            // Start at the room that far into the build order and walk on until one has a free side.
            int startIndex = Mathf.RoundToInt(specialRoom.locationInDungeon * (roomsInBuildOrder.Count - 1));
            for (int i = 0; i < roomsInBuildOrder.Count; i++)
            {
                Room room = roomsInBuildOrder[(startIndex + i) % roomsInBuildOrder.Count];
                List<Direction> free = FreeNeighbours(room);
                if (free.Count > 0)
                {
                    PlaceSpecialRoom(specialRoom, new List<Room> { room }, free[SeedRandom.Range(SeedRandom.Generator.map, 0, free.Count)]);
                    return;
                }
            }
        }

        private void PlaceSpecialRoom(ProDunSpecialRoom.SpecialRoom specialRoom, List<Room> candidates, Direction direction)
        {
            // Any of the candidate rooms can be chosen, each with equal chance.
            Room from = candidates[SeedRandom.Range(SeedRandom.Generator.map, 0, candidates.Count)];
            Room placed = ConnectNewRoom(from, direction, specialRoom.specialRoomName);

            // The bonus room needs a set direction, a type name and a free cell next to the
            // special room.
            if (specialRoom.bonusRoomDirection != Direction.center && !string.IsNullOrEmpty(specialRoom.bonusRoomToSpawn)
                && IsFree(placed.gridPos + Offset(specialRoom.bonusRoomDirection)))
            {
                ConnectNewRoom(placed, specialRoom.bonusRoomDirection, specialRoom.bonusRoomToSpawn);
            }
        }

        /// <summary>
        /// Expects the target cell to be free; each caller checks that with FreeNeighbours or
        /// IsFree. Both rooms get the facing open flags, which later choose their prefab, sprite
        /// and ProDunSRAttach sides.
        /// </summary>
        private Room ConnectNewRoom(Room from, Direction direction, string type)
        {
            Room room = AddRoom(from.gridPos + Offset(direction), type);
            switch (direction)
            {
                case Direction.right:
                    from.xPos = true;
                    room.xNeg = true;
                    break;
                case Direction.left:
                    from.xNeg = true;
                    room.xPos = true;
                    break;
                case Direction.up:
                    from.zPos = true;
                    room.zNeg = true;
                    break;
                case Direction.down:
                    from.zNeg = true;
                    room.zPos = true;
                    break;
            }
            return room;
        }

        private Room AddRoom(Vector3 gridPos, string type)
        {
            Room room = new Room(gridPos, type);
            // Overwrites the cell without checking it.
            rooms[(int)gridPos.x, (int)gridPos.y, (int)gridPos.z] = room;
            roomsInBuildOrder.Add(room);
            return room;
        }

        /// <summary>
        /// The prefab comes from the container's list named after the room type, or after the
        /// sides the room opens to. Where no prefab exists the room is a plain object carrying a
        /// mission trigger (the start room carries none).
        /// </summary>
        private void SpawnRoomObject(Room room)
        {
            // This is the inverse of the demo conversion: the start cell lands exactly on
            // dungeonStartingPoint, and cell (12, 0, 4) lands 100 units to its right with the
            // default sizes.
            Vector3 position = dungeonStartingPoint + new Vector3(
                (room.gridPos.x - Mathf.FloorToInt(gridSize.x / 2)) * roomPresetSize.x,
                (room.gridPos.y - Mathf.FloorToInt(gridSize.y / 2)) * roomPresetSize.y,
                (room.gridPos.z - Mathf.FloorToInt(gridSize.z / 2)) * roomPresetSize.z);

            GameObject prefab = PickPrefab(room);
            GameObject roomObject;
            if (prefab != null)
            {
                roomObject = Instantiate(prefab, position, Quaternion.identity, transform);
            }
            else
            {
                roomObject = new GameObject("Room " + room.type + " " + room.gridPos);
                roomObject.transform.SetParent(transform);
                roomObject.transform.position = position;
                // Only mission rooms get a trigger when no prefab exists.
                if (room.type == "mission")
                {
                    roomObject.AddComponent<MapMissionTrigger>();
                }
            }
            if (room.type == "start")
            {
                // BuildDemoDungeon looks for this same tag to find the start room.
                roomObject.tag = "ProDunStartingRoom";
            }

            ProDunSRAttach attach = roomObject.GetComponent<ProDunSRAttach>();
            if (attach != null)
            {
                attach.up = room.zPos;
                attach.right = room.xPos;
                attach.down = room.zNeg;
                attach.left = room.xNeg;
            }

            room.roomPrefab = roomObject;
            room.minimapSprite = PickMinimapSprite(room);
            currentDungeonRooms.Add(roomObject);

            // A prefab's triggers carry the visuals of each mission type; the start room is
            // listed first, so the rooms beside it can be found.
            if (prefab != null)
            {
                // Inactive children are included.
                foreach (MapMissionTrigger trigger in roomObject.GetComponentsInChildren<MapMissionTrigger>(true))
                {
                    trigger.SetMissionType(trigger.GenerateMissionType());
                }
            }
        }

        private GameObject PickPrefab(Room room)
        {
            if (roomContainer == null)
            {
                return null;
            }
            // The type is lowercased first, so "mission" or "start" must match the container's
            // list names.
            List<PrefabObject> options = roomContainer.getPrefab(room.type.ToLower(), theme);
            if (options.Count == 0)
            {
                options = roomContainer.getPrefab(OpenSidesName(room), theme);
            }
            float totalWeight = 0;
            foreach (PrefabObject option in options)
            {
                totalWeight += option.SpawnWeight;
            }
            if (options.Count == 0 || totalWeight <= 0)
            {
                return null;
            }
            // Weighted pick. For example, weights 1 and 3 give a total of 4; a roll of 2.5 drops
            // to 1.5 after the first option and below 0 after the second, so the second option is
            // picked. The last option covers any rounding left over.
            float roll = SeedRandom.Range(SeedRandom.Generator.map, 0f, totalWeight);
            foreach (PrefabObject option in options)
            {
                roll -= option.SpawnWeight;
                if (roll <= 0)
                {
                    return option.roomPrefab;
                }
            }
            return options[options.Count - 1].roomPrefab;
        }

        /// <summary>
        /// The minimap's sprite named as the room's prefab list is: after the room type, else
        /// after the sides the room opens to.
        /// </summary>
        private Sprite PickMinimapSprite(Room room)
        {
            if (minimap == null)
            {
                return null;
            }
            // Sprite names must match exactly.
            Sprite sprite = System.Array.Find(minimap.roomSprites, roomSprite => roomSprite.name == room.type.ToLower());
            if (sprite == null)
            {
                sprite = System.Array.Find(minimap.roomSprites, roomSprite => roomSprite.name == OpenSidesName(room));
            }
            return sprite;
        }

        /// <summary>
        /// The container's list names: up, then left or right, then down, e.g. "upLeftDown";
        /// a room open on every side uses "all".
        /// </summary>
        private static string OpenSidesName(Room room)
        {
            if (room.zPos && room.zNeg && room.xPos && room.xNeg)
            {
                return "all";
            }
            // For example, right and down give "RightDown", lowered to "rightDown"; up and left
            // give "upLeft". A room with no open sides gives an empty name.
            string name = (room.zPos ? "up" : "") + (room.xNeg ? "Left" : "") + (room.xPos ? "Right" : "") + (room.zNeg ? "Down" : "");
            if (!room.zPos && name.Length > 0)
            {
                name = char.ToLower(name[0]) + name.Substring(1);
            }
            return name;
        }

        private List<Direction> FreeNeighbours(Room room)
        {
            List<Direction> free = new List<Direction>();
            // The order is fixed, so a seeded index into the list always picks the same side.
            foreach (Direction direction in new[] { Direction.up, Direction.right, Direction.down, Direction.left })
            {
                if (IsFree(room.gridPos + Offset(direction)))
                {
                    free.Add(direction);
                }
            }
            return free;
        }

        private bool IsFree(Vector3 gridPos)
        {
            // A cell outside the grid counts as taken.
            return InGrid(gridPos) && rooms[(int)gridPos.x, (int)gridPos.y, (int)gridPos.z] == null;
        }

        private bool InGrid(Vector3 gridPos)
        {
            // Checks the bounds of the allocated array, not gridSize.
            return gridPos.x >= 0 && gridPos.y >= 0 && gridPos.z >= 0
                && gridPos.x < rooms.GetLength(0) && gridPos.y < rooms.GetLength(1) && gridPos.z < rooms.GetLength(2);
        }

        private static Vector3 Offset(Direction direction)
        {
            switch (direction)
            {
                case Direction.up: return new Vector3(0, 0, 1);
                case Direction.right: return new Vector3(1, 0, 0);
                case Direction.down: return new Vector3(0, 0, -1);
                case Direction.left: return new Vector3(-1, 0, 0);
            }
            // Center and any other value give zero, which points back at the room's own cell.
            return Vector3.zero;
        }

        private static int ActivePlayerCount()
        {
            int playerCount = 0;
            // Without a GameController this count is 0, so single-player-only rooms are allowed.
            if (GameController.I != null && GameController.I.variables != null)
            {
                foreach (PlayerController player in GameController.I.variables.players)
                {
                    if (player != null && player.gameObject.activeInHierarchy)
                    {
                        playerCount += 1;
                    }
                }
            }
            return playerCount;
        }

        private static bool HasEmptyCrewSlot()
        {
            if (GameController.I == null || GameController.I.variables == null || GameController.I.variables.playerShip == null)
            {
                // Without a ship to check, a slot counts as empty.
                return true;
            }
            ShipCrewController crew = GameController.I.variables.playerShip.GetComponent<ShipCrewController>();
            // The crew counts as full once it has as many members as the HUD has crew panels.
            return crew == null || crew.crewMembers.Count < GameController.I.variables.hud.crewPanels.Length;
        }
    }
}
