
/*
 * Builds the Steam transport's server and client around one SteamNetStats. The net stats passed in
 * must come from CreateNetStats, since both methods cast them to SteamNetStats.
 */
namespace Transport
{
    public class SteamServerClientCreator : ServerClientCreator
    {
        public override INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats netStats)
        {
            return new NetworkServerSteam(handlers, (SteamNetStats)netStats);
        }

        public override INetworkClient CreateClient(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats netStats)
        {
            return new NetworkClientSteam(handlers, locator.DebugSettings, (SteamNetStats)netStats);
        }

        public override INetStats CreateNetStats()
        {
            return new SteamNetStats();
        }
    }
}
