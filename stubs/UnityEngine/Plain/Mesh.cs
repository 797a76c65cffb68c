// Stand-in for the Unity engine's Mesh, MeshFilter, Font and TextMesh: they keep what they are given and draw
// nothing.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }

    public class Font : Object
    {
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}
