// Stand-in for Unity's high-level networking NetworkManager. Plain: it starts nothing; its
// handlers are there to be overridden, and it keeps the singleton and the two statics that a debug
// view reads by reflection.
namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
#pragma warning disable CS0169 // read by reflection
        private static bool s_DomainReload;
        private static NetworkManager s_PendingSingleton;
#pragma warning restore CS0169

        public static NetworkManager singleton;

        public NetworkClient client;

        private void Awake()
        {
            singleton = this;
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
        }
    }
}
