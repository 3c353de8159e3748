/*
 * Holds inspector-editable settings for special rooms: an array of entries describing spawn
 * conditions, placement rules and spawn chance, plus one switch for building them at all. Nothing
 * in this file reads these values; they are plain data for the dungeon generation code to consult.
 */
using UnityEngine;
namespace ProDun
{
    public class ProDunSpecialRoom : MonoBehaviour
    {
        [System.Serializable]
        public class SpecialRoom
        {
            [Tooltip("This name should coincide with the name you're using in the ProDun prefab room holder custom window " +
                "(Capitalization is not important)")]
            public string specialRoomName;
            [Tooltip("Only spawn when playing singleplayer")]
            public bool singleplayerOnly;
            [Tooltip("Only spawn when players have a free slot in their crew")]
            public bool requireEmptyCrewSlot;
            [Tooltip("Whether this room only spawns in World 0")]
            public bool world0Only;
            [Tooltip("Should this room always spawn on the furthest top/bottom connected tiles on the map")]
            public bool alwaysLocatedOnTopOrBottom;
            [Tooltip("Should this room always spawn on one of the furthest right connected tiles on the map")]
            public bool alwaysLocatedOnFarRight;
            /// <summary>
            /// Range clamps inspector input to 0..1, so 1 picks the last room created and 0.5 the
            /// one halfway through the creation order.
            /// </summary>
            [Tooltip("What percentage distance into the dungeon creation process to generate the room (1 is the final room while " +
                "0.5 is the middle room created)")]
            [Range(0f, 1f)]
            public float locationInDungeon;
            [Tooltip("THe likelihood that we will spawn this room each time a dungeon is generated")]
            [Range(0f, 1f)]
            public float spawnChance;
            /// <summary>
            /// Defaults to center. Together with bonusRoomToSpawn defaulting to an empty string
            /// rather than null, a fresh entry describes no bonus room.
            /// </summary>
            [Tooltip("Direction the bonus room should be spawned (if bonus room != null)")]
            public ProDunGenerator.Direction bonusRoomDirection = ProDunGenerator.Direction.center;
            [Tooltip("If always positioned on right, should a room always be spawned to the right of this special room? Leave blank if not")]
            public string bonusRoomToSpawn = "";
        }
        public ProDunSpecialRoom.SpecialRoom[] SpecialRooms;
        /// <summary>
        /// Defaults to true, so special rooms are built unless this is switched off in the
        /// inspector.
        /// </summary>
        public bool buildSpecialRooms = true;
    }
}
