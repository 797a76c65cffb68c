// Stand-in for Unity's high-level networking NetworkIdentity: marks a networked object. Plain.
namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
    }
}
