// Stand-in for the NavMeshComponents package's NavMeshLink: keeps the link's settings and hands them out
// as the engine's link data.
namespace UnityEngine.AI
{
    public class NavMeshLink : MonoBehaviour
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public float width;
        public bool bidirectional = true;

        public NavMeshLinkData GetData()
        {
            return new NavMeshLinkData
            {
                startPosition = startPoint,
                endPosition = endPoint,
                width = width,
                bidirectional = bidirectional
            };
        }
    }
}
