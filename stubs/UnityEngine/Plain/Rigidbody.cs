// Stand-in for the Unity engine's Rigidbody: plain motion without turning. Each fixed step (Physics.Step) a body
// that is not kinematic gains its forces and gravity, moves by its velocity and stops on the first solid collider
// below, where it rests (no bounce, no slide); it counts as asleep while its velocity is zero.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        // The acceleration that the forces added since the last step give.
        Vector3 m_Acceleration;

        public Rigidbody() => Physics.Track(this);

        public bool IsSleeping() => velocity == Vector3.zero;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    m_Acceleration += force / mass;
                    break;
                case ForceMode.Acceleration:
                    m_Acceleration += force;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        // Pushes the body away from the explosion (lowered by upwardsModifier), less with distance, nothing beyond
        // the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f,
            ForceMode mode = ForceMode.Force)
        {
            Vector3 away = transform.position - (explosionPosition + Vector3.down * upwardsModifier);
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float share = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce((distance > 0f ? away / distance : Vector3.up) * (explosionForce * share), mode);
        }

        internal void Step(float deltaTime)
        {
            Vector3 v = velocity + (m_Acceleration + (useGravity ? Physics.Gravity : Vector3.zero)) * deltaTime;
            m_Acceleration = Vector3.zero;
            v *= 1f / (1f + drag * deltaTime);
            transform.position += new Vector3(v.x, 0f, v.z) * deltaTime;
            if (v.y <= 0f && Physics.GroundBelow(this, -v.y * deltaTime, out float drop))
            {
                transform.position += Vector3.down * drop;
                v = Vector3.zero;
            }
            else
                transform.position += Vector3.up * (v.y * deltaTime);
            velocity = v;
        }
    }
}
