using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif


// Attribute to display a read-only field in the inspector
public class ReadOnlyAttribute : PropertyAttribute { }

#if UNITY_EDITOR
// This drawer makes all properties with the ReadOnlyAttribute read-only in the Unity Editor's Inspector
[CustomPropertyDrawer(typeof(ReadOnlyAttribute))]
public class ReadOnlyDrawer : PropertyDrawer
{
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        GUI.enabled = false;
        EditorGUI.PropertyField(position, property, label);
        GUI.enabled = true;
    }
}
#endif

public static class SeedRandom
{

    public enum Generator
    {
        game, map, crew, shop, mod, currentMission, progress, sector, currentMissionRewards
    }

    public static float Range(Generator generator, float min, float max)
    {
        System.Random randomGenerator = GetRandomGenerator(generator);
        if (randomGenerator != null)
        {
            int minInt = Mathf.RoundToInt(min * 100);
            int maxInt = Mathf.RoundToInt(max * 100);
            IncrementSeedUseCount(generator);
            return ((float)randomGenerator.Next(minInt, maxInt) / 100);
        }
        else
        {
            Debug.LogError("Trying to generate seeded random number without generator: " + generator);
        }
        return 0;
    }
    public static int Range(Generator generator, int min, int max)
    {
        System.Random randomGenerator = GetRandomGenerator(generator);
        if (randomGenerator != null)
        {
            IncrementSeedUseCount(generator);
            return randomGenerator.Next(min, max);
        }
        else
        {
            Debug.LogError("Trying to generate seeded random number without generator: " + generator);
        }
        return 0;
    }

    public static float Value(Generator generator)
    {
        return SeedRandom.Range(generator, 0, 1f);
    }

    public static System.Random GetRandomGenerator(Generator generator)
    {
        if (GameController.I == null)
        {
            return null;
        }
        if (generator == Generator.game)
        {
            return GameController.I.seedC.gameRandom;
        }
        else if (generator == Generator.currentMission)
        {
            return GameController.I.seedC.currentMissionRandom;
        }
        else if (generator == Generator.map)
        {
            return GameController.I.seedC.mapRandom;
        }
        else if (generator == Generator.crew)
        {
            return GameController.I.seedC.crewRandom;
        }
        else if (generator == Generator.shop)
        {
            return GameController.I.seedC.shopRandom;
        }
        else if (generator == Generator.mod)
        {
            return GameController.I.seedC.modRandom;
        }
        else if (generator == Generator.progress)
        {
            return GameController.I.seedC.progressRandom;
        }
        else if (generator == Generator.sector)
        {
            return GameController.I.seedC.sectorRandom;
        }
        else if (generator == Generator.currentMissionRewards)
        {
            return GameController.I.seedC.currentRewardsRandom;
        }
        return null;
    }

    public static void IncrementSeedUseCount(Generator generator)
    {
        if (GameController.I == null)
        {
            Debug.LogError("Trying to increment seed use count but no Game Controller: " + generator);
            return;
        }
        switch (generator)
        {

            case Generator.game:
                break;

            case Generator.currentMission:
                break;

            case Generator.map:
                GameController.I.seedC.mapSeedUseCount++;
                break;

            case Generator.crew:
                GameController.I.seedC.crewSeedUseCount++;
                break;

            case Generator.shop:
                GameController.I.seedC.shopSeedUseCount++;
                break;

            case Generator.mod:
                GameController.I.seedC.modSeedUseCount++;
                break;

            case Generator.progress:
                GameController.I.seedC.progressSeedUseCount++;
                break;

            case Generator.sector:
                GameController.I.seedC.sectorSeedUseCount++;
                break;

            case Generator.currentMissionRewards:
                break;

            default:
                Debug.LogError("Seed random generator not recognized: " + generator);
                break;

        }
    }

}
