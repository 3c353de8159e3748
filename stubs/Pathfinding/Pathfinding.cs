// Stand-in for the A* Pathfinding Project (Pathfinding, Pathfinding.Examples): components that hold
// their values. No navmesh is scanned: a path search completes at once with the straight line from
// the agent to its destination-setter target, and agents do not move themselves.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph { }

    // A graph read from serialized bytes; its contents are kept, not interpreted.
    internal sealed class SerializedGraph : NavGraph
    {
        internal readonly byte[] bytes;
        internal SerializedGraph(byte[] bytes) { this.bytes = bytes; }
    }

    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public void DeserializeGraphsAdditive(byte[] bytes)
        {
            List<NavGraph> list = new List<NavGraph>(graphs);
            list.Add(new SerializedGraph(bytes));
            graphs = list.ToArray();
        }

        public void RemoveGraph(NavGraph graph)
        {
            List<NavGraph> list = new List<NavGraph>(graphs);
            list.Remove(graph);
            graphs = list.ToArray();
        }
    }

    // The scene's pathfinding manager; the last one woken is the active one.
    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;
        public AstarData data = new AstarData();

        static AstarPath() { EngineLoop.Resetting += () => active = null; }

        void Awake() { active = this; }
        void OnDestroy() { if (active == this) active = null; }
    }

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
    }

    public class Seeker : MonoBehaviour
    {
        internal Path currentPath;
        public Path GetCurrentPath() { return currentPath; }
        // Searches complete at once, so the seeker is never waiting for one.
        public bool IsDone() { return true; }
    }

    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
    }

    // Base of the movement scripts.
    public abstract class AIBase : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public bool canMove = true;
        public bool canSearch = true;

        // Completes at once: the seeker's path runs straight from here to the destination setter's target.
        public virtual void SearchPath()
        {
            Seeker seeker = GetComponent<Seeker>();
            AIDestinationSetter setter = GetComponent<AIDestinationSetter>();
            if (seeker == null || setter == null || setter.target == null) return;
            Path path = new Path();
            path.vectorPath.Add(transform.position);
            path.vectorPath.Add(setter.target.position);
            seeker.currentPath = path;
        }
    }

    public class RichAI : AIBase
    {
        public float acceleration = 5f;

        public bool pathPending { get { return false; } }

        // The next point the agent steers to: the end of its current path, or where it stands.
        public Vector3 steeringTarget
        {
            get
            {
                Seeker seeker = GetComponent<Seeker>();
                Path path = seeker != null ? seeker.GetCurrentPath() : null;
                return path != null && path.vectorPath.Count > 0 ? path.vectorPath[path.vectorPath.Count - 1] : transform.position;
            }
        }
    }

    // A graph that moves with the GameObject it sits on (the ship).
    public class LocalSpaceGraph : MonoBehaviour { }

    public struct PathfindingTag
    {
        public uint value;
        public static implicit operator PathfindingTag(int v) { return new PathfindingTag { value = (uint)v }; }
    }

    // Applies a tag to the navmesh nodes inside its bounds; there are no nodes here.
    public class GraphUpdateScene : MonoBehaviour
    {
        public PathfindingTag setTag;
        public void Apply() { }
    }
}

namespace Pathfinding.Examples
{
    // A RichAI that moves in the local space of a LocalSpaceGraph.
    public class LocalSpaceRichAI : RichAI
    {
        public LocalSpaceGraph graph;
    }
}
