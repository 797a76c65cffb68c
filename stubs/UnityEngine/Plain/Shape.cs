// Part of the stand-in for the Unity engine's physics: a collider's shape in the world as a core (a point, a
// segment or a turned box) grown by a radius, with the plain math of the queries, the messages and the bodies.
namespace UnityEngine
{
    internal struct Shape
    {
        const float Touch = 1e-4f;

        // The core: a point (A == B) or a segment from A to B; a box is centred on A.
        Vector3 m_A;
        Vector3 m_B;
        Quaternion m_Rotation;
        Vector3 m_Half;
        bool m_IsBox;
        float m_Radius;

        internal static Shape Box(Vector3 centre, Quaternion rotation, Vector3 halfSize) =>
            new Shape { m_A = centre, m_B = centre, m_Rotation = rotation, m_Half = halfSize, m_IsBox = true };

        // A sphere when a == b.
        internal static Shape Capsule(Vector3 a, Vector3 b, float radius) =>
            new Shape { m_A = a, m_B = b, m_Rotation = Quaternion.identity, m_Radius = radius };

        internal Vector3 Centre => (m_A + m_B) * 0.5f;

        Vector3 ClosestOnCore(Vector3 p)
        {
            if (m_IsBox)
            {
                Vector3 local = Quaternion.Inverse(m_Rotation) * (p - m_A);
                for (int i = 0; i < 3; i++)
                    local[i] = Mathf.Clamp(local[i], -m_Half[i], m_Half[i]);
                return m_A + m_Rotation * local;
            }
            Vector3 ab = m_B - m_A;
            float length2 = ab.sqrMagnitude;
            return length2 < 1e-12f ? m_A : m_A + ab * Mathf.Clamp01(Vector3.Dot(p - m_A, ab) / length2);
        }

        // The point of the shape nearest to p; p itself when it is inside.
        internal Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 core = ClosestOnCore(p);
            Vector3 offset = p - core;
            return offset.magnitude <= m_Radius ? p : core + offset.normalized * m_Radius;
        }

        // How far p is from the shape's surface (zero or less inside).
        float Distance(Vector3 p) => (p - ClosestOnCore(p)).magnitude - m_Radius;

        // The gap between two shapes, zero or less when they touch or overlap: steps between the nearest points of
        // the two convex cores until they settle.
        internal static float Gap(Shape s, Shape t)
        {
            Vector3 p = s.ClosestOnCore(t.Centre);
            Vector3 q = t.ClosestOnCore(p);
            for (int i = 0; i < 32; i++)
            {
                Vector3 next = s.ClosestOnCore(q);
                bool settled = (next - p).sqrMagnitude < 1e-10f;
                p = next;
                q = t.ClosestOnCore(p);
                if (settled)
                    break;
            }
            return (p - q).magnitude - s.m_Radius - t.m_Radius;
        }

        // Where a sphere of the radius, moving from origin along the unit direction, first touches the shape within
        // maxDistance (a ray when the radius is 0). A shape that the sphere starts in is not hit, as in the engine.
        internal bool Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (m_IsBox && radius <= 0f)
                return RayBox(origin, direction, maxDistance, ref hit);
            float travelled = 0f;
            for (int i = 0; i < 200 && travelled <= maxDistance + Touch; i++)
            {
                Vector3 centre = origin + direction * travelled;
                float gap = Distance(centre) - radius;
                if (gap > Touch)
                {
                    travelled += gap;
                    continue;
                }
                if (gap < 0f && i == 0)
                    return false;
                Vector3 core = ClosestOnCore(centre);
                Vector3 normal = centre - core;
                normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -direction;
                hit.distance = travelled;
                hit.normal = normal;
                hit.point = core + normal * m_Radius;
                return true;
            }
            return false;
        }

        // A ray against a turned box: where it enters the box's slabs.
        bool RayBox(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            Quaternion inverse = Quaternion.Inverse(m_Rotation);
            Vector3 o = inverse * (origin - m_A), d = inverse * direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > m_Half[i])
                        return false;
                    continue;
                }
                float enter = (-m_Half[i] - o[i]) / d[i], leave = (m_Half[i] - o[i]) / d[i];
                float side = -1f;
                if (enter > leave)
                {
                    (enter, leave) = (leave, enter);
                    side = 1f;
                }
                if (enter > near)
                {
                    near = enter;
                    normal = Vector3.zero;
                    normal[i] = side;
                }
                far = Mathf.Min(far, leave);
            }
            if (near > far || near < 0f || near > maxDistance || normal == Vector3.zero)
                return false;
            hit.distance = near;
            hit.point = origin + direction * near;
            hit.normal = m_Rotation * normal;
            return true;
        }
    }
}
