/*
 * Serializable data for a room-prefab library stored as a ScriptableObject asset. PrefabObject
 * pairs a prefab with a spawn weight, PrefabList gives a name to a list of these, and Theme groups
 * named lists. The container keeps one list per doorway combination plus themed lists, and
 * getPrefab finds a list by theme name and list name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProDun
{
    [System.Serializable]
    public class Theme
    {
        [SerializeField]
        public string themeName;
        [SerializeField]
        public List<PrefabList> themePrefabList;
        /// <summary>
        /// Stores the given list reference itself, so later edits to that list show up in the
        /// theme.
        /// </summary>
        public Theme(string name, List<PrefabList> list)
        {
            themeName = name;
            themePrefabList = list;
        }
    }

    [System.Serializable]
    public class PrefabList
    {
        [SerializeField]
        public string nameOfList;
        [SerializeField]
        public List<PrefabObject> PrefabObjectList;
        public PrefabList(string n, List<PrefabObject> G)
        {
            nameOfList = n;
            PrefabObjectList = G;
        }
    }

    [System.Serializable]
    public class PrefabObject
    {
        [SerializeField]
        public float SpawnWeight;
        [SerializeField]
        public GameObject roomPrefab;
        /// <summary>
        /// Leaves SpawnWeight at 0 and roomPrefab null; the single-argument form likewise keeps a
        /// weight of 0.
        /// </summary>
        public PrefabObject()
        {

        }
        public PrefabObject(GameObject a)
        {
            roomPrefab = a;
        }
        public PrefabObject(float a, GameObject b)
        {
            SpawnWeight = a;
            roomPrefab = b;
        }
    }

    [System.Serializable]
    public class ProDunPrefabRoomContainer : ScriptableObject
    {
        /// <summary>
        /// There is one list per combination of open doorways, named by direction. Each starts
        /// empty on a new instance.
        /// </summary>
        [SerializeField]
        public List<PrefabObject> all = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> down = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> downLeft = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> downLeftRight = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> downRight = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> left = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> leftRight = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> right = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> up = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upDown = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upLeft = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upLeftDown = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upLeftRight = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upRight = new List<PrefabObject>();
        [SerializeField]
        public List<PrefabObject> upRightDown = new List<PrefabObject>();

        /// <summary>
        /// AllPossible is not consulted by getPrefab, which searches ThemeList only.
        /// </summary>
        [SerializeField]
        public List<PrefabList> AllPossible = new List<PrefabList>();
        [SerializeField]
        public List<Theme> ThemeList = new List<Theme>();

        /// <summary>
        /// Walks ThemeList in order and returns the first list whose theme name and list name both
        /// match, using case-sensitive string equality. For example, getPrefab("upDown") looks only
        /// in themes named "Default". The stored list itself is returned, so changes made by the
        /// caller alter the container's data.
        /// </summary>
        public List<PrefabObject> getPrefab(string name, string theme = "Default")
        {
            if (ThemeList.Count > 0)
            {
                for (int i = 0; i < ThemeList.Count; i++)
                {
                    if (theme == ThemeList[i].themeName)
                    {
                        // If several themes share a name, the first one holding the list name
                        // wins; later duplicates are searched only when earlier ones lack it.
                        for (int j = 0; j < ThemeList[i].themePrefabList.Count; j++)
                        {
                            if (name == ThemeList[i].themePrefabList[j].nameOfList)
                            {
                                return ThemeList[i].themePrefabList[j].PrefabObjectList;
                            }
                        }
                    }
                }
    
            }

            // An empty ThemeList, an unknown theme or an unknown list name gives a new empty list,
            // so callers get no entries instead of null.
            return new List<PrefabObject>();
        }
    }
}
