namespace Transport
{
    class DirectServerDirections : ServerConnectionDirections<UnityServerClientCreator>
    {
        readonly int m_Port;

        public DirectServerDirections(int port)
        {
            m_Port = port;
        }

        /// <summary>
        /// On TransportUtility.Port.
        /// </summary>
        public DirectServerDirections()
            : this(TransportUtility.Port)
        {
        }

        public override void StartServer(INetworkServer server)
        {
            (server as NetworkServerWithPunchthrough).ConnectDirect(m_Port);
        }

        public override ClientConnectDirections LocalClientDirections()
        {
            // The local client connects over loopback to the same port the server was given.
            return new DirectClientDirections("127.0.0.1", m_Port, NetStats);
        }
    }


    class MatchmakingServerDirections : ServerConnectionDirections<UnityServerClientCreator>
    {
        readonly int m_Port;
        readonly string m_MatchName;
        readonly string m_Password;

        public MatchmakingServerDirections(string matchName, string password, int port)
        {
            m_MatchName = matchName;
            m_Password = password;
            m_Port = port;
        }

        public override void StartServer(INetworkServer server)
        {
            (server as NetworkServerWithPunchthrough).ConnectMatchMaking(m_MatchName, m_Password, m_Port);
        }

        public override ClientConnectDirections LocalClientDirections()
        {
            return new DirectClientDirections("127.0.0.1", m_Port, NetStats);
        }
    }
}
