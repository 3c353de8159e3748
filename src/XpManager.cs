using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named graphs read at a whole-number x (a level, a progress level, a percent, seconds). Each
/// graph is a list of points joined by straight lines and held flat beyond its first and last
/// point. A graph missing from the list falls back to the built-in graph of the same name.
/// </summary>
public class XpManager : MonoBehaviour
{
    [System.Serializable]
    public class Graph
    {
        public string name;
        [Tooltip("Points of the graph (x, value), in increasing x")]
        public Vector2[] points;

        public Graph(string name, params Vector2[] points)
        {
            this.name = name;
            this.points = points;
        }

        public float Evaluate(int x)
        {
            if (points == null || points.Length == 0) { return 0f; }

            if (x <= points[0].x) { return points[0].y; }

            for (int i = 1; i < points.Length; i++)
            {
                if (x <= points[i].x)
                {
                    if (points[i].x <= points[i - 1].x) { return points[i].y; }
                    // Example: between (1, 1000) and (9, 3000), x = 5 gives 2000.
                    float t = (x - points[i - 1].x) / (points[i].x - points[i - 1].x);
                    return Mathf.Lerp(points[i - 1].y, points[i].y, t);
                }
            }

            return points[points.Length - 1].y;
        }
    }

    [Tooltip("Graphs by name; any name not listed uses the built-in graph")]
    [SerializeField] List<Graph> graphs = new List<Graph>();

    /// <summary>
    /// Built-in graphs. Their values are placeholders picked so every reader runs with sensible
    /// magnitudes; no value is 0 where a reader loops or divides on it.
    /// </summary>
    static readonly Graph[] defaultGraphs = new Graph[]
    {
        // Meta player level (1-10) to the XP needed to reach the next level
        new Graph("xpRequiredPerLevel", new Vector2(1, 1000), new Vector2(9, 3000)),
        // Tenths of a world reached (world index + progress through it, x10) to run XP
        new Graph("xpPerWorld", new Vector2(0, 0), new Vector2(60, 6000)),
        // Enemy ship level to enemy hull health (the player ship starts at 30)
        new Graph("EnemyShipHealth", new Vector2(1, 20), new Vector2(200, 220)),
        // Progress level to boss hull health
        new Graph("BossHealth", new Vector2(1, 100), new Vector2(200, 600)),
        // Player ship health percent to heartbeat percent: the lower the health, the faster
        new Graph("ShipHealthToHeartbeat", new Vector2(0, 100), new Vector2(100, 0)),
        // Progress level to seconds between survival asteroids
        new Graph("DurationBetweenAsteroids", new Vector2(1, 4), new Vector2(200, 1)),
        // Seconds the mothership auto cannon has been active to seconds between its shots
        new Graph("autoCannon", new Vector2(0, 8), new Vector2(180, 3)),
    };

    public float GetXPValue(string graphName, int x)
    {
        for (int i = 0; i < graphs.Count; i++)
        {
            if (graphs[i] != null && graphs[i].name == graphName)
            {
                return graphs[i].Evaluate(x);
            }
        }

        for (int i = 0; i < defaultGraphs.Length; i++)
        {
            if (defaultGraphs[i].name == graphName)
            {
                return defaultGraphs[i].Evaluate(x);
            }
        }

        Debug.LogError("XP graph not found: " + graphName);
        return 0f;
    }
}
