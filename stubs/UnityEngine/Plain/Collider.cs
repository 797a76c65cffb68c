// Stand-in for the Unity engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider,
// CharacterController). Each has its shape in the world (Shape.cs), which the physics stand-in (Physics.cs) tests;
// bounds are the shape placed by the transform (turned boxes are not widened).
namespace UnityEngine
{
    public class Collider : Component
    {
        public Collider() => Physics.Track(this);

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        protected virtual Vector3 LocalCenter => Vector3.zero;
        protected virtual Vector3 LocalSize => Vector3.zero;

        public Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.Scale(LocalSize, transform.lossyScale);
                return new Bounds(transform.TransformPoint(LocalCenter), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            }
        }

        // The collider's shape where it is now.
        internal virtual Shape WorldShape => Shape.Box(bounds.center, Quaternion.identity, bounds.extents);

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public Vector3 ClosestPoint(Vector3 position) => WorldShape.ClosestPoint(position);

        // The largest of the scale's axes, by which round shapes grow.
        internal float MaxScale(int skipAxis)
        {
            Vector3 scale = transform.lossyScale;
            float max = 0f;
            for (int i = 0; i < 3; i++)
                if (i != skipAxis)
                    max = Mathf.Max(max, Mathf.Abs(scale[i]));
            return max;
        }

        // An upright or turned capsule along the axis (0 X, 1 Y, 2 Z) of the transform.
        internal Shape CapsuleShape(Vector3 center, float radius, float height, int axis)
        {
            float r = radius * MaxScale(axis);
            float half = Mathf.Max(0f, height * Mathf.Abs(transform.lossyScale[axis]) * 0.5f - r);
            Vector3 along = Vector3.zero;
            along[axis] = 1f;
            along = transform.rotation * along;
            Vector3 c = transform.TransformPoint(center);
            return Shape.Capsule(c - along * half, c + along * half, r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        protected override Vector3 LocalCenter => center;
        protected override Vector3 LocalSize => size;

        internal override Shape WorldShape
        {
            get
            {
                Vector3 half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return Shape.Box(transform.TransformPoint(center), transform.rotation, new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        protected override Vector3 LocalCenter => center;
        protected override Vector3 LocalSize => Vector3.one * (radius * 2f);

        internal override Shape WorldShape => CapsuleShape(center, radius, 0f, 1);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // The axis of the height: 0 for X, 1 for Y, 2 for Z.
        public int direction { get; set; } = 1;

        protected override Vector3 LocalCenter => center;

        protected override Vector3 LocalSize
        {
            get
            {
                Vector3 size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return size;
            }
        }

        internal override Shape WorldShape => CapsuleShape(center, radius, height, direction);
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // Whether the last Move ended on a collider below.
        public bool isGrounded { get; private set; }

        protected override Vector3 LocalCenter => center;

        protected override Vector3 LocalSize => new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);

        internal override Shape WorldShape => CapsuleShape(center, radius, height, 1);

        // Sideways the motion is free. Downwards the controller stops on the first solid collider below and then
        // stands on it: its foot (the capsule's lower sphere) is looked for from the capsule's upper sphere down, so
        // that it steps onto what reaches into its body and stands up from ground it was placed in.
        public void Move(Vector3 motion)
        {
            transform.position += new Vector3(motion.x, 0f, motion.z);
            Bounds box = bounds;
            float r = Mathf.Min(box.extents.x, box.extents.z);
            float lift = Mathf.Max(0.01f, 2f * (box.extents.y - r));
            Vector3 from = box.center + Vector3.down * (box.extents.y - r) + Vector3.up * lift;
            float distance = 0f;
            isGrounded = motion.y <= 0f && Physics.GroundBelow(this, from, r, lift - motion.y, out distance);
            transform.position += Vector3.up * (isGrounded ? lift - distance : motion.y);
        }
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}
