// Stand-in for the Unity engine's navigation (UnityEngine.AI), in its plainest form. A bake makes the walkable
// surfaces of the mesh sources it is given: the top face of each mesh's bounds (through the source's matrix), within
// the bake's bounds; the data added with AddNavMeshData are the navigation mesh. An enabled agent stands on the mesh
// when a surface is within its reach; SetDestination plans a straight path to the nearest point of the mesh (no
// obstacles are avoided) and every frame the agent walks it at its speed, up to its stopping distance from the end.
using System;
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
        // The walkable surfaces baked: flat rectangles, as x and z from min to max at height y.
        internal List<(float minX, float maxX, float minZ, float maxZ, float y)> surfaces = new List<(float, float, float, float, float)>();

        internal void Bake()
        {
            surfaces.Clear();
            Vector3 lo = bounds.center - bounds.extents, hi = bounds.center + bounds.extents;
            foreach (NavMeshBuildSource source in sources)
            {
                if (source.shape != NavMeshBuildSourceShape.Mesh || !(source.sourceObject is Mesh mesh) || !mesh)
                    continue;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                Bounds b = mesh.bounds;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 local = b.center + Vector3.Scale(b.extents, new Vector3(corner & 1, (corner >> 1) & 1, (corner >> 2) & 1) * 2f - Vector3.one);
                    Vector4 world = source.transform * new Vector4(local.x, local.y, local.z, 1f);
                    min = new Vector3(Math.Min(min.x, world.x), Math.Min(min.y, world.y), Math.Min(min.z, world.z));
                    max = new Vector3(Math.Max(max.x, world.x), Math.Max(max.y, world.y), Math.Max(max.z, world.z));
                }
                var surface = (Math.Max(min.x, lo.x), Math.Min(max.x, hi.x), Math.Max(min.z, lo.z), Math.Min(max.z, hi.z), max.y);
                if (surface.Item1 <= surface.Item2 && surface.Item3 <= surface.Item4 && max.y >= lo.y && max.y <= hi.y)
                    surfaces.Add(surface);
            }
        }
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshDataInstance(NavMeshData data) { this.data = data; }

        internal NavMeshData data { get; }

        public bool valid => data != null && NavMesh.s_Data.Contains(data);

        public void Remove() => NavMesh.s_Data.Remove(data);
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

        internal static readonly List<NavMeshData> s_Data = new List<NavMeshData>();

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            s_Data.Add(navMeshData);
            return new NavMeshDataInstance(navMeshData);
        }

        // The end of a run: the next start begins with no mesh.
        internal static void Shutdown()
        {
            s_Data.Clear();
            links.Clear();
        }

        public static NavMeshLinkInstance AddLink(NavMeshLinkData link, Vector3 position, Quaternion rotation)
        {
            int id = ++s_NextLinkId;
            link.startPosition = position + rotation * link.startPosition;
            link.endPosition = position + rotation * link.endPosition;
            links[id] = link;
            return new NavMeshLinkInstance(id);
        }

        public static void RemoveLink(NavMeshLinkInstance handle) => links.Remove(handle.id);

        // The nearest point of the mesh within maxDistance (all areas are walkable).
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            float best = maxDistance;
            foreach (NavMeshData data in s_Data)
                foreach (var s in data.surfaces)
                {
                    var point = new Vector3(Mathf.Clamp(sourcePosition.x, s.minX, s.maxX), s.y, Mathf.Clamp(sourcePosition.z, s.minZ, s.maxZ));
                    float distance = Vector3.Distance(point, sourcePosition);
                    if (distance <= best)
                    {
                        best = distance;
                        hit = new NavMeshHit { position = point, hit = true };
                    }
                }
            return hit.hit;
        }
    }

    public static class NavMeshBuilder
    {
        // Bakes at once; the asynchronous bake is finished when it returns.
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sources = new List<NavMeshBuildSource>(sources);
            data.bounds = localBounds;
            data.Bake();
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            return new AsyncOperation();
        }
    }

    public class NavMeshAgent : Behaviour, IFrameStep
    {
        // How far from the mesh an agent that is enabled may stand to be put on it.
        const float PlacingReach = 2f;

        bool m_Placed, m_OnNavMesh;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float radius { get; set; } = 0.5f;
        // The agent has arrived (its path is done) once the end of its path is this near.
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 destination { get; set; }
        public Vector3 nextPosition { get; set; }
        // Each plan is a path of its own: the copies of a prefab (which share the prefab's) never write to one another's.
        public NavMeshPath path { get; private set; } = new NavMeshPath();

        // Enabling the agent puts it on the nearest point of the mesh within its reach, if there is one.
        public bool isOnNavMesh => m_OnNavMesh && isActiveAndEnabled;

        public bool hasPath => isOnNavMesh && path.corners.Length > 0;

        // The straight path's next corner is its end.
        public Vector3 steeringTarget => hasPath ? path.corners[path.corners.Length - 1] : nextPosition;

        public Vector3 pathEndPosition => hasPath ? path.corners[path.corners.Length - 1] : nextPosition;

        internal override void EnabledChanged()
        {
            m_Placed = true;
            m_OnNavMesh = false;
            ResetPath();
            if (!isActiveAndEnabled || !NavMesh.SamplePosition(transform.position, out NavMeshHit hit, PlacingReach, NavMesh.AllAreas))
                return;
            m_OnNavMesh = true;
            nextPosition = hit.position;
            if (updatePosition)
                transform.position = hit.position;
        }

        // A straight path from where the agent stands to the nearest point of the mesh to the target.
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            if (!isOnNavMesh || !NavMesh.SamplePosition(target, out NavMeshHit hit, float.MaxValue, NavMesh.AllAreas))
                return false;
            destination = hit.position;
            path = new NavMeshPath { corners = new[] { nextPosition, hit.position } };
            return true;
        }

        public void ResetPath() => path = new NavMeshPath();

        // Walks the path at the agent's speed, turning towards the way it goes; at its end the path is done. With
        // updatePosition, the transform and the agent's position follow each other.
        void IFrameStep.Step(float deltaTime)
        {
            if (!m_Placed)
                EnabledChanged();
            // A transform that the game moved (set at once) takes the agent with it to the mesh there.
            if (updatePosition && isOnNavMesh && transform.position != nextPosition &&
                NavMesh.SamplePosition(transform.position, out NavMeshHit moved, PlacingReach, NavMesh.AllAreas))
                nextPosition = moved.position;
            if (!hasPath)
                return;
            Vector3 end = pathEndPosition, from = nextPosition;
            if (stoppingDistance > 0f && (end - from).magnitude <= stoppingDistance)
            {
                ResetPath();
                return;
            }
            nextPosition = Vector3.MoveTowards(from, end, speed * deltaTime);
            if (nextPosition == end)
                ResetPath();
            if (updatePosition)
                transform.position = nextPosition;
            var way = new Vector3(end.x - from.x, 0f, end.z - from.z);
            if (updateRotation && way != Vector3.zero)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(way), angularSpeed * deltaTime);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
