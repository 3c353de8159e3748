using UnityEngine;

namespace ProDun
{
    /// <summary>
    /// A plain class, not a component, so it is created with new. The minimap places its image from
    /// gridPos.x and gridPos.z and displays minimapSprite on it.
    /// </summary>
    public class Room
    {
        //holds data on each grid space we've used
        public Vector3 gridPos;                             //grid position in cell space
        public string type;                             //holds room type (used to find the map sprite to display)
        //some extras for managing if a room is accessible or not (open doorways)
        /*  my coordinate system
                    .y
                   .
                  .
                 ------>.x
                 |
                 |
                 V.z
         */
        //        names are from the player's perspective
        public bool xPos;                               //+x open?
        public bool xNeg;                               //-x open?
        public bool zPos;                               //+z open?
        public bool zNeg;                               //-z open?
        public Sprite minimapSprite;                    //used for minimap image
        public GameObject roomPrefab;

        /// <summary>
        /// Only the position and type are set here. The open flags stay false and minimapSprite and
        /// roomPrefab stay null until assigned elsewhere.
        /// </summary>
        public Room(Vector3 _gridPos, string _type)      //same thing as creating a list/array, but allows us to do it while using the constructor all at once
        {
            gridPos = _gridPos;                         //set the room position
            type = _type;                               //set the room type
        }
    }
}
