// Stand-in for the Unity engine's navigation (UnityEngine.AI). No navigation mesh is baked: the builder keeps the
// sources and bounds it is given, position queries find no mesh, and agents are never on a mesh, so they hold
// their settings and destination and plan no path.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Terrain = 1,
        Box = 2,
        Sphere = 3,
        Capsule = 4,
        ModifierBox = 5,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public bool overrideTileSize { get; set; }
        public int tileSize { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public NavMeshBuildSourceShape shape { get; set; }
        public Object sourceObject { get; set; }
        public Matrix4x4 transform { get; set; }
        public int area { get; set; }
    }

    public sealed class NavMeshData : Object
    {
        internal List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
        internal Bounds bounds;
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshDataInstance(NavMeshData data) { this.data = data; }

        internal NavMeshData data { get; }
    }

    public struct NavMeshLinkData
    {
        public Vector3 startPosition { get; set; }
        public Vector3 endPosition { get; set; }
        public float width { get; set; }
        public bool bidirectional { get; set; }
    }

    public struct NavMeshLinkInstance
    {
        internal NavMeshLinkInstance(int id) { this.id = id; }

        internal int id { get; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        internal static readonly Dictionary<int, NavMeshLinkData> links = new Dictionary<int, NavMeshLinkData>();
        static int s_NextLinkId;

        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings { agentTypeID = agentTypeID };

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData) => new NavMeshDataInstance(navMeshData);

        public static NavMeshLinkInstance AddLink(NavMeshLinkData link, Vector3 position, Quaternion rotation)
        {
            int id = ++s_NextLinkId;
            link.startPosition = position + rotation * link.startPosition;
            link.endPosition = position + rotation * link.endPosition;
            links[id] = link;
            return new NavMeshLinkInstance(id);
        }

        public static void RemoveLink(NavMeshLinkInstance handle) => links.Remove(handle.id);

        // No mesh is baked, so no point of one lies within reach.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            return false;
        }
    }

    public static class NavMeshBuilder
    {
        // Keeps what the bake was given; nothing is baked.
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sources = new List<NavMeshBuildSource>(sources);
            data.bounds = localBounds;
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            return new AsyncOperation();
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float radius { get; set; } = 0.5f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 destination { get; set; }
        public Vector3 nextPosition { get; set; }
        public NavMeshPath path { get; } = new NavMeshPath();

        // No mesh is baked to stand on.
        public bool isOnNavMesh => false;

        public bool hasPath => path.corners.Length > 0;

        public Vector3 steeringTarget => hasPath ? path.corners[0] : nextPosition;

        public Vector3 pathEndPosition => hasPath ? path.corners[path.corners.Length - 1] : nextPosition;

        // The destination is kept; off a mesh no path is planned.
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return false;
        }

        public void ResetPath() => path.corners = new Vector3[0];
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
