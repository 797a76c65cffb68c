/*
 * Abstract factory that builds a matching server, client and net-stats object for one transport;
 * the net stats it creates are passed back into CreateServer and CreateClient.
 */
namespace Transport
{
    public abstract class ServerClientCreator
    {
        public abstract INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats netStats);
        public abstract INetworkClient CreateClient(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats netStats);
        public abstract INetStats CreateNetStats();
    }
}
