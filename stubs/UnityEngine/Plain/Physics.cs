// Stand-in for the Unity engine's Physics. The physics scene is every enabled collider of an active object, each
// with its shape (Shape.cs). Every layer collides with every layer until the start sets the project's layer
// collision matrix (IgnoreLayerCollision); colliders of layers that ignore each other neither stand on, touch nor
// trigger each other.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();
        // The pairs that touched at the last step.
        static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> s_Collisions = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), bool> s_Receives = new Dictionary<(Type, string), bool>();
        // Shapes this close count as touching: a body at rest lies on the collider below.
        const float Contact = 1e-3f;

        static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
            s_IgnoredLayers.Contains((layer1, layer2)) || s_IgnoredLayers.Contains((layer2, layer1));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
                s_IgnoredLayers.Add((layer1, layer2));
            else
                s_IgnoredLayers.RemoveWhere(p => p == (layer1, layer2) || p == (layer2, layer1));
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
                s_Ignored.Add((collider1, collider2));
            else
                s_Ignored.Remove((collider1, collider2));
        }

        internal static void Track(Collider collider) => s_Colliders.Add(collider);

        static bool Ignored(Collider a, Collider b) =>
            s_Ignored.Contains((a, b)) || s_Ignored.Contains((b, a)) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);

        // The enabled colliders of active objects.
        static Collider[] Live()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            s_Ignored.RemoveWhere(p => p.Item1.m_Destroyed || p.Item2.m_Destroyed);
            return s_Colliders.Where(c => c.enabled && c.m_GameObject.activeInHierarchy).ToArray();
        }

        internal static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        internal static void Track(Rigidbody body) => s_Bodies.Add(body);

        // How far a character controller can go down (up to fall) before it stands on a solid collider that is not
        // part of its object; false when nothing is below within that.
        internal static bool GroundBelow(CharacterController controller, float fall, out float drop) =>
            GroundBelow(controller.bounds, fall, c => c == controller || c.transform.IsChildOf(controller.transform) || Ignored(c, controller), out drop);

        // The same for a body, under its own solid colliders (its position when it has none).
        internal static bool GroundBelow(Rigidbody body, float fall, out float drop)
        {
            Collider[] own = Live().Where(c => !c.isTrigger && c.GetComponentInParent<Rigidbody>() == body).ToArray();
            Bounds box = new Bounds(body.transform.position, Vector3.zero);
            if (own.Length > 0)
            {
                box = own[0].bounds;
                foreach (Collider c in own)
                    box.Encapsulate(c.bounds);
            }
            return GroundBelow(box, fall, c => own.Contains(c) || own.Any(o => Ignored(c, o)), out drop);
        }

        // Sweeps the bottom of the box (a sphere as wide as its narrowest side) down from as high as the box allows,
        // so that what reaches up into the box is stood on too; the drop (negative: a climb) to the highest solid
        // collider met within the fall. A character controller, or a body that physics moves (an item lying
        // or thrown), is stood on only below the box, never climbed.
        static bool GroundBelow(Bounds box, float fall, Func<Collider, bool> own, out float drop)
        {
            float r = Mathf.Min(box.extents.x, Mathf.Min(box.extents.y, box.extents.z));
            float lift = Mathf.Max(0.01f, 2f * (box.extents.y - r));
            Vector3 from = box.center + Vector3.down * (box.extents.y - r) + Vector3.up * lift;
            float distance = float.PositiveInfinity;
            foreach (Collider c in Live())
                if (!c.isTrigger && !own(c) && c.WorldShape.Sweep(from, Vector3.down, r, lift + fall, out RaycastHit hit) &&
                    !((c is CharacterController || c.GetComponentInParent<Rigidbody>() is { isKinematic: false }) && hit.distance < lift))
                    distance = Mathf.Min(distance, hit.distance);
            drop = distance - lift;
            return distance < float.PositiveInfinity;
        }

        // One fixed step of the physics scene: finds the pairs that touch where the step starts (as the engine does: a
        // body that starts inside another touches it, even if it moves out of it within the step), moves the bodies,
        // then sends the trigger and collision messages of those pairs.
        internal static void Step()
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            Collider[] live = Live();
            var triggers = new HashSet<(Collider, Collider)>();
            var collisions = new HashSet<(Collider, Collider)>();
            foreach (Collider a in live)
            {
                Component body = Body(a);
                if (body == null)
                    continue;
                Shape shape = a.WorldShape;
                foreach (Collider b in live)
                {
                    if (b == a || Body(b) == body || Ignored(a, b) || triggers.Contains((b, a)) || collisions.Contains((b, a)) ||
                        Shape.Gap(shape, b.WorldShape) > Contact)
                        continue;
                    if (a.isTrigger || b.isTrigger)
                        triggers.Add((a, b));
                    else if (Moving(a) || Moving(b))
                        collisions.Add((a, b));
                }
            }
            foreach (Rigidbody body in s_Bodies.ToArray())
                if (!body.isKinematic && body.m_GameObject.activeInHierarchy)
                    body.Step(Time.fixedDeltaTime);
            s_Triggers = Send(triggers, s_Triggers, live, "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit", other => other);
            s_Collisions = Send(collisions, s_Collisions, live, "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit",
                other => new Collision { collider = other });
        }

        // The body a collider moves with: the Rigidbody on its object or above, or itself for a character controller.
        static Component Body(Collider c) => (Component)c.GetComponentInParent<Rigidbody>() ?? c as CharacterController;

        static bool Moving(Collider c)
        {
            Rigidbody body = c.GetComponentInParent<Rigidbody>();
            return body != null && !body.isKinematic;
        }

        // Sends enter to the new pairs, stay to the kept ones and exit to those that parted while both are live, to
        // the scripts of both colliders' objects and of their bodies' objects; the pairs that touch now.
        static HashSet<(Collider, Collider)> Send(HashSet<(Collider, Collider)> now, HashSet<(Collider, Collider)> before, Collider[] live,
            string enter, string stay, string exit, Func<Collider, object> argument)
        {
            foreach ((Collider a, Collider b) in now)
            {
                bool kept = before.Contains((a, b)) || before.Contains((b, a));
                SendPair(a, b, kept ? stay : enter, argument);
            }
            foreach ((Collider a, Collider b) in before)
                if (!now.Contains((a, b)) && !now.Contains((b, a)) && live.Contains(a) && live.Contains(b))
                    SendPair(a, b, exit, argument);
            return now;
        }

        static void SendPair(Collider a, Collider b, string message, Func<Collider, object> argument)
        {
            SendTo(a, message, argument(b));
            SendTo(b, message, argument(a));
        }

        static void SendTo(Collider c, string message, object value)
        {
            Component body = Body(c);
            var objects = new List<GameObject> { c.gameObject };
            if (body != null && body.gameObject != c.gameObject)
                objects.Add(body.gameObject);
            foreach (GameObject go in objects)
                foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                    if (!mb.m_Destroyed && Receives(mb.GetType(), message))
                        Messages.Send(mb, message, value);
        }

        // Whether the script has a method of that name (looked up once a type).
        static bool Receives(Type type, string message)
        {
            if (!s_Receives.TryGetValue((type, message), out bool found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && !found; t = t.BaseType)
                    found = t.GetMember(message, MemberTypes.Method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length > 0;
                s_Receives[(type, message)] = found;
            }
            return found;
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

        // Every collider that the ray, or a sphere of the radius moving along it, meets within maxDistance, nearest first
        // (as the engine's sphere cast, not those that the sphere overlaps where it starts).
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask, triggers))
                if (!(radius > 0f && Shape.Gap(c.WorldShape, Shape.Capsule(origin, origin, radius)) <= 0f) && c.WorldShape.Sweep(origin, direction.normalized, radius, maxDistance, out RaycastHit hit))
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
