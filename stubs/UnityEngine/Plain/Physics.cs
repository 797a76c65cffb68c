// Stand-in for the Unity engine's Physics. The physics scene is every enabled collider of an active object, each
// with its shape (Shape.cs); the project's layer collision matrix is not here, so every layer collides with every
// layer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
                s_Ignored.Add((collider1, collider2));
            else
                s_Ignored.Remove((collider1, collider2));
        }

        internal static void Track(Collider collider) => s_Colliders.Add(collider);

        static bool Ignored(Collider a, Collider b) => s_Ignored.Contains((a, b)) || s_Ignored.Contains((b, a));

        // The enabled colliders of active objects.
        static Collider[] Live()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            s_Ignored.RemoveWhere(p => p.Item1.m_Destroyed || p.Item2.m_Destroyed);
            return s_Colliders.Where(c => c.enabled && c.m_GameObject.activeInHierarchy).ToArray();
        }

        // Where a character controller's foot (a sphere of the radius) moving down meets the first solid collider
        // that is not part of the controller's object, within reach.
        internal static bool GroundBelow(CharacterController controller, Vector3 foot, float radius, float reach, out float distance)
        {
            distance = float.PositiveInfinity;
            foreach (Collider c in Live())
                if (!c.isTrigger && c != controller && !c.transform.IsChildOf(controller.transform) && !Ignored(c, controller) &&
                    c.WorldShape.Sweep(foot, Vector3.down, radius, reach, out RaycastHit hit))
                    distance = Mathf.Min(distance, hit.distance);
            return distance < float.PositiveInfinity;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Capsule(position, position, radius), layerMask, queryTriggerInteraction);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction).ToList(), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Shape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction);

        // The live colliders on the mask's layers; trigger colliders too unless the query ignores them.
        static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction triggers) =>
            Live().Where(c => (layerMask & (1 << c.m_GameObject.layer)) != 0 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        // Every collider that the ray, or a sphere of the radius moving along it, meets within maxDistance, nearest first.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask, triggers))
                if (c.WorldShape.Sweep(origin, direction.normalized, radius, maxDistance, out RaycastHit hit))
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static Collider[] Overlap(Shape shape, int layerMask, QueryTriggerInteraction triggers) =>
            Live(layerMask, triggers).Where(c => Shape.Gap(c.WorldShape, shape) <= 0f).ToArray();

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        // Copies what fits into the caller's array; the count copied.
        static int Fill<T>(List<T> found, T[] results)
        {
            int count = Mathf.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }
    }
}
