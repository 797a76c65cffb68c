// Stand-in for Unity's networking HostTopology: the connection config and connection limit of a
// transport host.
namespace UnityEngine.Networking
{
    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; private set; }

        public int MaxDefaultConnections { get; private set; }
    }
}
