/*
 * Describes how to create and start a server and how a local client should reach it. The generic
 * form builds its net stats from a fresh creator T once, at construction. Every later CreateServer
 * call uses a new T but shares those stats.
 */
namespace Transport
{
    public abstract class ServerConnectionDirections
    {
        public readonly INetStats NetStats;
        protected ServerConnectionDirections(INetStats netStats)
        {
            NetStats = netStats;
        }

        public abstract INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator);
        public abstract void StartServer(INetworkServer server);
        public abstract ClientConnectDirections LocalClientDirections();
    }

    public abstract class ServerConnectionDirections<T> : ServerConnectionDirections
        where T : ServerClientCreator, new()
    {
        protected ServerConnectionDirections() : base(new T().CreateNetStats()) { }

        public override INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator)
        {
            return new T().CreateServer(handlers, locator, NetStats);
        }
    }
}
