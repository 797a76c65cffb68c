/*
 * Starts a Steam server as an online match tied to a lobby and a match name. Local clients are
 * pointed at the same lobby and share the net stats that were created with the directions.
 */
namespace Transport
{
    class SteamOnlineServerDirections : ServerConnectionDirections<SteamServerClientCreator>
    {
        readonly SteamLobby m_Lobby;
        readonly string m_MatchName;
        readonly string m_MatchPassword;

        public SteamOnlineServerDirections(SteamLobby lobby, string matchName, string matchPass)
        {
            m_Lobby = lobby;
            m_MatchName = matchName;
            m_MatchPassword = matchPass;
        }

        public override void StartServer(INetworkServer server)
        {
            (server as NetworkServerSteam).StartOnline(m_Lobby, m_MatchName);
        }

        public override ClientConnectDirections LocalClientDirections()
        {
            return new LocalClientSteamDirections(m_Lobby, NetStats);
        }
    }
}
