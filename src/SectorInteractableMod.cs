/*
 * A sector mod that supplies an interactable prefab. Each read of interactablePrefab picks one
 * prefab with the current-mission seeded generator, or returns null if none are set.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Sector Mods/Sector Interactable Mod")]
public class SectorInteractableMod : SectorMod
{
    [SerializeField]
    private GameObject[] interactablePrefabs;

    public GameObject interactablePrefab
    {
        get
        {
            if (interactablePrefabs == null || interactablePrefabs.Length == 0)
            {
                return null;
            }

            int i = SeedRandom.Range(SeedRandom.Generator.currentMission, 0, interactablePrefabs.Length);

            return interactablePrefabs[i];
        }
    }
}
