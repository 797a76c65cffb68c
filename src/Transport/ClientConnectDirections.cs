/*
 * Describes how a network client is built and then connected. The base class keeps one INetStats
 * instance. CreateClient builds the client, and StartClient begins its connection. The generic
 * layer fixes the creator type T that builds clients and, when no stats are given, supplies them.
 * Each concrete class stores one connection target and passes it to a transport-specific connect
 * call on the client.
 */
using UnityEngine;

namespace Transport
{
    public abstract class ClientConnectDirections
    {
        public readonly INetStats NetStats;

        public abstract INetworkClient CreateClient(NetworkMessageHandlers handlers, PregameServiceLocator locator);
        public abstract void StartClient(INetworkClient client);

        protected ClientConnectDirections(INetStats netStats)
        {
            NetStats = netStats;
        }
    }

    public abstract class ClientConnectDirections<T> : ClientConnectDirections where T : ServerClientCreator, new()
    {
        protected ClientConnectDirections(INetStats netStats) : base(netStats) { }
        /// <summary>
        /// Without explicit stats, a temporary T creates them through CreateNetStats and the base
        /// constructor stores the result, so every client built later shares it.
        /// </summary>
        protected ClientConnectDirections() : this(new T().CreateNetStats()) { }

        public override INetworkClient CreateClient(NetworkMessageHandlers handlers, PregameServiceLocator locator)
        {
            // A fresh T is made on each call, so creators keep no state between clients; the
            // stored NetStats goes to every client built.
            return new T().CreateClient(handlers, locator, NetStats);
        }
    }

    class DirectClientDirections : ClientConnectDirections<UnityServerClientCreator>
    {
        private readonly string m_Address;
        private readonly int m_Port;

        public DirectClientDirections(string address, int port, INetStats netStats) : base(netStats)
        {
            m_Address = address;
            m_Port = port;
        }

        /// <summary>
        /// Leaves stats to the parameterless generic constructor, which asks
        /// UnityServerClientCreator for them.
        /// </summary>
        public DirectClientDirections(string address, int port)
        {
            m_Address = address;
            m_Port = port;
        }

        /// <summary>
        /// Casts to NetworkClientWithPunchthrough, so the client passed in must be of that type,
        /// then connects straight to the stored address and port.
        /// </summary>
        public override void StartClient(INetworkClient client)
        {
            (client as NetworkClientWithPunchthrough).ConnectDirect(m_Address, m_Port);
        }
    }

    class MatchmakingClientDirections : ClientConnectDirections<UnityServerClientCreator>
    {
        private readonly IMatchInfoSnapshot m_MatchInfo;
        private readonly string m_Password;

        public MatchmakingClientDirections(IMatchInfoSnapshot matchInfo, string password)
        {
            m_MatchInfo = matchInfo;
            m_Password = password;
        }


        public override void StartClient(INetworkClient client)
        {
            (client as NetworkClientWithPunchthrough).ConnectMatchMaking(m_MatchInfo, m_Password);
        }
    }

    class LocalClientSteamDirections : ClientConnectDirections<SteamServerClientCreator>
    {
        private readonly SteamLobby m_Lobby;

        public LocalClientSteamDirections(SteamLobby lobby, INetStats netStats) : base(netStats)
        {
            m_Lobby = lobby;
        }

        public override void StartClient(INetworkClient client)
        {
            (client as NetworkClientSteam).ConnectLocal(m_Lobby);
        }
    }

    class SteamClientDirections : ClientConnectDirections<SteamServerClientCreator>
    {
        private readonly SteamLobby m_Lobby;
        private readonly IMatchInfoSnapshot m_MatchInfo;

        public SteamClientDirections(SteamLobby lobby, IMatchInfoSnapshot match)
        {
            m_Lobby = lobby;
            m_MatchInfo = match;
        }

        public override void StartClient(INetworkClient client)
        {
            (client as NetworkClientSteam).Connect(m_Lobby, m_MatchInfo);
        }
    }
}
