// Stand-in for Unity's high-level networking NetworkClient: holds its connection. Plain.
namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        public NetworkConnection connection { get; private set; }
    }
}
