// Stand-in for the Unity engine's RaycastHit. The stand-in's physics queries find nothing, so a hit only
// holds the values given to it.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }
}
