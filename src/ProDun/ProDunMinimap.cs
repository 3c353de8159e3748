using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProDun
{
    /// <summary>
    /// Builds one UI image per non-null room and recolors them as the tracked object moves.
    /// mmListVectors and mmListGameObjects are parallel lists, so index i in one always belongs
    /// with index i in the other.
    /// </summary>
    public class ProDunMinimap : MonoBehaviour
    {
        [Header("Minimap Parts")]
        public GameObject canvasMinimap;                                //typical lazy method of getting an image onto the player's screen. 
        [Tooltip("We need a grid container object inside the minimap so we can move it around")]
        public GameObject minimapGridContainer;                         //We need a grid container object inside the minimap so we can move it around
        [Tooltip("This is the prefab object we're going to load in for the minimap images")]
        public GameObject minimapImagePrefab;                           //this is the prefab object we're going to load in for the minimap images

        [Tooltip("Set the color you initially want unvisited rooms to be")]
        public Color minimapRoomInitializationColor;                    //set the color you initially want unvisited rooms to be
        [Tooltip("The color you set a room that you're not actively in but that has been visited")]
        public Color minimapVisitedRoomColor;                           //the color you set a room that you're not actively in but that has been visited
        [Tooltip("The color of the active room you're currently in")]
        public Color minimapActiveRoomColor;                            //the color of the active room you're currently in

        [Header("Minimap Sizing")]
        [Tooltip("How many columns we want to see in our displayed minimap")]
        public int minimapCellCountX;                                   //how many columns we want to see in our displayed minimap
        [Tooltip("How many rows we want to see in our displayed minimap")]
        public int minimapCellCountY;                                   //how many rows we want to see in our displayed minimap
        [Tooltip("The size of the cells we use to make up the entire minimap map")]
        [HideInInspector]
        [SerializeField]
        private Vector2 minimapGridCellSize;                            //the size of the cells we use to make up the entire minimap map
        Vector2 canvasSize;                                             //the parent canvas size (we use this for the grid scaling)
        Vector2 imageContainerSize;                                     //the size of the container holding our minimap images

        [Header("Tracked Object")]
        [Tooltip("The object (usually player) you want the minimap to track")]
        public GameObject minimapTrackingObject;                        //the object (usually player) you want the minimap to track
        [SerializeField]        
        Vector3 currentRoomPosition;                                    //keep track of our current room position
        Vector3 lastRoomPosition;                                       //keep track of our last room position

        [Header("Other Script References")]
        [Tooltip("Minimap needs a reference to which dungeon generator it will be referencing")]
        public ProDunGenerator proDunGeneratorScript;                   //minimap needs a reference to which dungeon generator it will be referencing

        [Header("Minimap Objects and Images")]
        [Tooltip("Array of images to use for generating the minimap (Position List in Script)")]
        public Sprite[] roomSprites;                                    //array of images to use for generating the minimap (Position List in Script)
        [Tooltip("List of Location Vectors of each of the minimap rooms so we can easily search the list of Gameobjects")]
        public List<Vector2> mmListVectors = new List<Vector2>();       //list of Location Vectors of each of the minimap rooms so we can easily search the list of Gameobjects
        [Tooltip("List of GameObjects so we can modify the visuals of the dungeon")]
        public List<GameObject> mmListGameObjects =
            new List<GameObject>();                                     //list of GameObjects so we can modify the visuals of the dungeon

        [Header("Stuff we need for the live updating of player position and map position")]
        private Vector3 playerPosition;                                 //keep track of where (or which room) the player is/should be
        private Vector3 tempPosition;                                   //keep track of over what the player is/should be (since the prefabs are not orgin based, we'll need to do some translations)
        [HideInInspector]
        [SerializeField]
        private Vector3 dungeonGridSizeOffset;                          //the grid position helps with the detection of which room you're in as well as how off map we should be.
        [HideInInspector]
        [SerializeField]
        private Vector3 roomPresetSize;                                 //calculate the grid size for the minimap (like the dungeon generator, we need half the size in both directions for location detection)
        [HideInInspector]
        [SerializeField]
        private Vector3 dungeonStartingLocation;                        //when we roll off the map, we need to be able to track negative values so we know we rolled off the min grid location


        private void startupCalls()
        {
            roomPresetSize = proDunGeneratorScript.roomPresetSize;
            dungeonStartingLocation = proDunGeneratorScript.dungeonStartingPoint;   //only called to populate the location, once the minimap is running dynamically
            //then we're going to just grab the location
            dungeonGridSizeOffset = new Vector3(
                Mathf.RoundToInt(proDunGeneratorScript.gridSize.x) / 2,
                Mathf.RoundToInt(proDunGeneratorScript.gridSize.y) / 2,
                Mathf.RoundToInt(proDunGeneratorScript.gridSize.z) / 2);                            //gets rid of any decimal places since dungeon grids will always be whole numbers and we want to avoid rounding errors
        }
        /// <summary>
        /// This needs minimapTrackingObject assigned, and GenerateMinimap must have copied the room
        /// and grid sizes first. The room position is worked out before the map is moved and
        /// recolored, because both of those read it.
        /// </summary>
        private void Update()
        {
            playerPosition = minimapTrackingObject.transform.position;                              //where the player actually is
            RoomPositionUpdate();                                                                   //calculates the import Vector3 for positioning the minimap
            MapPositionUpdate();                                                                    //the actual moving of the minimap (grouped with above for clearer code)
        }
        public void GenerateMinimap()                                                               //called by the dungeon generator to instantiate the prefabs to the canvas screen.
        {
            if(proDunGeneratorScript == null || proDunGeneratorScript.rooms == null)                //return a debug error if nothing is presented
            {
                Debug.LogError("Room array or Dungeon Generation Script not populated / set. Super Error cannot build minimap");
                return;
            }
            // Clearing first keeps the two lookup lists aligned with the newly built images.
            // Without it, indices from an earlier build would point at destroyed objects.
            DestroyMinimap();                                                                      //used to prevent doubling up the minimap each time you call it
            startupCalls();
            Room[,,] RoomArray = proDunGeneratorScript.rooms;
            // GetUpperBound is inclusive, so the loops below use <=.
            int maxX = RoomArray.GetUpperBound(0);
            int MaxY = RoomArray.GetUpperBound(1);
            int maxZ = RoomArray.GetUpperBound(2);

            for (int x = RoomArray.GetLowerBound(0); x <= maxX; x++)
            {
                for (int y = RoomArray.GetLowerBound(1); y <= MaxY; y++)
                {
                    for (int z = RoomArray.GetLowerBound(2); z <= maxZ; z++)
                    {
                        Room checkRoom = RoomArray[x, y, z];
                        if (checkRoom != null)
                        {
                            GameObject smallMapPiece = Instantiate(minimapImagePrefab,
                                    canvasMinimap.transform.position, canvasMinimap.transform.rotation);
                            // Scale, size and position are set after parenting so they are read in
                            // the container's local space.
                            smallMapPiece.transform.SetParent(minimapGridContainer.transform);
                            smallMapPiece.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);   //the parent has a z-scale factor for some unknown reason
                            smallMapPiece.GetComponent<RectTransform>().sizeDelta = minimapGridCellSize;            //set the cell size of the grid elements
                            // Grid x maps to UI x and grid z maps to UI y. Grid y is dropped, so
                            // rooms on different y levels with the same x and z share one spot.
                            // For example, gridPos (3,0,2) with a 20x20 cell gives localPosition
                            // (60,40).
                            smallMapPiece.GetComponent<RectTransform>().localPosition = new Vector2(            //we want all the UI images to be grouped into a tightly packed block
                                    checkRoom.gridPos.x * minimapGridCellSize.x,                                //in a grid format, so we know where and how they'll display
                                    checkRoom.gridPos.z * minimapGridCellSize.y                                 //ie, in grid spaces away from the player (center)
                                    );
                            //set the minimap sprite to the room as well as the unvisited color
                            smallMapPiece.GetComponent<Image>().sprite = checkRoom.minimapSprite;
                            smallMapPiece.GetComponent<Image>().color = minimapRoomInitializationColor;
                            //populate the mmVectors and mmGameObjects lists
                            mmListVectors.Add(new Vector2(checkRoom.gridPos.x, checkRoom.gridPos.z));
                            mmListGameObjects.Add(smallMapPiece);
                        }
                    }
                }
            }
        }
        public void DestroyMinimap()                                                                //normally used to destroy prior generations.
        {
            // Destroy is deferred to the end of the frame in play mode. Outside play mode only
            // DestroyImmediate removes objects. The lists are cleared in both cases.
            if (Application.isPlaying)                                                              //if playing, use destroy()
            {
                foreach (GameObject o in mmListGameObjects)
                {
                    Destroy(o);
                }
            }
            else if (Application.isEditor)                                                          //if in editor use DestroyImmediate();
            {
                foreach (GameObject o in mmListGameObjects)
                {
                    DestroyImmediate(o);
                }
            }
            mmListVectors.Clear();                                                                  //used to prevent doubling up the minimap each time you call it
            mmListGameObjects.Clear();                                                              //used to prevent doubling up the minimap each time you call it
        }
        /// <summary>
        /// Turns the world position into a grid index, axis by axis. The starting room spans half a
        /// room on each side of dungeonStartingLocation and always maps to 0. Past that edge, the
        /// distance is counted in whole room sizes.
        /// </summary>
        private void RoomPositionUpdate()                                                           //called by update to set the location of the minimap 
        {
            if(playerPosition.x >= dungeonStartingLocation.x)                                       //first, check to see if we're in positive x-space
            {                                                                                       
                if(playerPosition.x > dungeonStartingLocation.x + roomPresetSize.x/2)               //if we're rolling off any sizeable room edge (not including starting location)
                {
                    // For example, with a room size of 10 and a start at 0, x = 12 gives (12 - 0 -
                    // 5) / 10 = 0.7, which later rounds up to room 1. x = 5 exactly stays in room
                    // 0, and x = 5.01 already counts as room 1.
                    tempPosition.x = (playerPosition.x - dungeonStartingLocation.x - (roomPresetSize.x / 2)) / roomPresetSize.x;

                }
                else//we're in the starting location near x == 0
                {
                    tempPosition.x = 0;
                }
            }
            else                                                                                    //else we're in negative x space
            {
                if (playerPosition.x < dungeonStartingLocation.x - roomPresetSize.x / 2)            //if you roll off the last room, snap to the next room
                {
                    // On the negative side the half room is added back. For example, x = -12 gives
                    // (-12 + 5) / 10 = -0.7, which later rounds down to room -1.
                    tempPosition.x = (playerPosition.x - dungeonStartingLocation.x + roomPresetSize.x / 2) / roomPresetSize.x;
                }
                else
                {
                    tempPosition.x = 0;
                }
            }

            if (playerPosition.y >= dungeonStartingLocation.y)                                       //first, check to see if we're in positive y-space
            {
                if (playerPosition.y > dungeonStartingLocation.y + roomPresetSize.y / 2.0f)         //if we're rolling off any sizeable room edge (not including starting location)
                {
                    tempPosition.y = (playerPosition.y - dungeonStartingLocation.y - roomPresetSize.y / 2) / roomPresetSize.y;
                }
                else  //we're in the starting location near y == 0
                {
                    tempPosition.y = 0;
                }
            }
            else                                                                                    //else we're in negative y space
            {
                if (playerPosition.y < dungeonStartingLocation.y - roomPresetSize.y / 2)            //if you roll off the last room, snap to the next room
                {
                    tempPosition.y = (playerPosition.y - dungeonStartingLocation.y + roomPresetSize.y / 2) / roomPresetSize.y;
                }
                else
                {
                    tempPosition.y = 0;
                }
            }

            if (playerPosition.z >= dungeonStartingLocation.z)                                       //first, check to see if we're in positive z-space
            {
                if (playerPosition.z > dungeonStartingLocation.z +  (roomPresetSize.z / 2))          //if we're rolling off any sizeable room edge (not including starting location)
                {
                    tempPosition.z = (playerPosition.z - dungeonStartingLocation.z - roomPresetSize.z / 2) / roomPresetSize.z;
                }
                else//we're in the starting location near z == 0
                {
                    tempPosition.z = 0;
                }
            }
            else                                                                                    //else we're in negative z space
            {
                if (playerPosition.z < dungeonStartingLocation.z - roomPresetSize.z / 2)            //if you roll off the last room, snap to the next room
                {
                    tempPosition.z = (playerPosition.z - dungeonStartingLocation.z + roomPresetSize.z / 2) / roomPresetSize.z;
                }
                else
                {
                    tempPosition.z = 0;
                }
            }

            // Ceil for positive values and Floor for negative ones both round away from zero. That
            // way any distance past the starting room's edge lands in the next room over, not back
            // in room 0.
            if (tempPosition.x>=0)
            {
                currentRoomPosition.x = Mathf.CeilToInt(tempPosition.x) + dungeonGridSizeOffset.x;          //should give us the rooms x position in real positions
            }
            else
            {
                currentRoomPosition.x = Mathf.FloorToInt(tempPosition.x) + dungeonGridSizeOffset.x;
            }

            if (tempPosition.y >= 0)
            {
                currentRoomPosition.y = Mathf.CeilToInt(tempPosition.y) + dungeonGridSizeOffset.y;        //should give us the rooms y position in real positions
            }
            else
            {
                currentRoomPosition.y = Mathf.FloorToInt(tempPosition.y) + dungeonGridSizeOffset.y;
            }

            if (tempPosition.z >= 0)
            {
                currentRoomPosition.z = Mathf.CeilToInt(tempPosition.z) + dungeonGridSizeOffset.z;        //should give us the rooms z position in real positions
            }
            else
            {
                currentRoomPosition.z = Mathf.FloorToInt(tempPosition.z) + dungeonGridSizeOffset.z;
            }
        }
        /// <summary>
        /// The container is moved by the negative of the current room's cell offset, so the current
        /// room's image stays in the same place on screen. For example, room (7,0,4) with 20-unit
        /// cells gives (-140,-80).
        /// </summary>
        private void MapPositionUpdate()                                                                //combined with above for simplified reading of code
        {
            minimapGridContainer.GetComponent<RectTransform>().anchoredPosition =
                new Vector2(currentRoomPosition.x * -minimapGridCellSize.x, currentRoomPosition.z  * -minimapGridCellSize.y);   //moves the minimap grid to focus on the player

            // Recoloring only happens when the player enters a different cell, not every frame.
            if(lastRoomPosition != currentRoomPosition)
            {
                // Vector3.zero, the starting value of lastRoomPosition, stands for "no previous
                // room", so no visited color is applied in that case.
                if(lastRoomPosition != Vector3.zero)
                {
                    // The lookup uses only x and z, matching how the images were laid out. IndexOf
                    // returns the first match, or -1 when the cell has no room image.
                    int index = mmListVectors.IndexOf(
                        new Vector2(
                            lastRoomPosition.x,
                            lastRoomPosition.z));
                    if (index >= 0)
                    {
                        mmListGameObjects[index].GetComponent<Image>().color = minimapVisitedRoomColor;
                    }

                }

                int index2 = mmListVectors.IndexOf(
                    new Vector2(
                        currentRoomPosition.x,
                        currentRoomPosition.z));
                if (index2 >= 0)
                {
                    mmListGameObjects[index2].GetComponent<Image>().color = minimapActiveRoomColor;
                }

                // This is stored even when no image was found, so the lookup is not repeated until
                // the cell changes again.
                lastRoomPosition = currentRoomPosition;

            }
        }
    }

}
