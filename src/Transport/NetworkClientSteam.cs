using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// Client over Steam P2P to the host of a lobby. Steam P2P needs no handshake of its own: the
    /// client counts as connected at once, and the host's answer to the game's handshake comes
    /// back on Steam channel 1. A failed P2P session with the host ends the connection.
    /// </summary>
    public class NetworkClientSteam : INetworkClient
    {
        readonly NetworkMessageHandlers m_Handlers;
        readonly DebugSettings m_DebugSettings;
        readonly SteamNetStats m_NetStats;

        SteamNetworkConnection m_Connection;
        Callback<P2PSessionConnectFail_t> m_SessionConnectFail;
        byte[] m_Buffer = new byte[65535];

        // for writing messages to measure size for network diagnostic screen
        readonly NetworkWriter m_CachedWriter = new NetworkWriter();

        public Dictionary<short, MessageStat> MessageStats { get; private set; }

        public CSteamID LobbyID { get; private set; }

        public bool IsConnected { get { return m_Connection != null; } }

        public event Action<DisconnectReason> Disconnected = reason => { };

        public NetworkClientSteam(NetworkMessageHandlers handlers, DebugSettings debugSettings, SteamNetStats netStats)
        {
            m_Handlers = handlers;
            m_DebugSettings = debugSettings;
            m_NetStats = netStats;
            MessageStats = new Dictionary<short, MessageStat>();
        }

        public string GetConnectionInfo()
        {
            return "Steam";
        }

        /// <summary>
        /// Connects to the game server of the lobby, or to its owner when none is set.
        /// </summary>
        public void Connect(SteamLobby lobby, IMatchInfoSnapshot match)
        {
            CSteamID host;
            if (!lobby.GetGameServer(out host))
                host = lobby.OwnerID;
            Debug.LogFormat("[CLIENT] Connecting to {0} over Steam P2P", match != null ? match.Name : host.ToString());
            ConnectTo(lobby, host);
        }

        /// <summary>
        /// The host's own client: its server has the same Steam ID.
        /// </summary>
        public void ConnectLocal(SteamLobby lobby)
        {
            ConnectTo(lobby, SteamUser.GetSteamID());
        }

        void ConnectTo(SteamLobby lobby, CSteamID host)
        {
            LobbyID = lobby.ID;
            m_Connection = new SteamNetworkConnection(host, m_Handlers, false, m_NetStats);
            if (m_SessionConnectFail == null)
                m_SessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnSessionConnectFail);
            Debug.LogFormat("[CLIENT] Steam P2P connection to {0}", m_Connection);
            m_Connection.InvokeHandlerNoData(MsgType.Connect);
        }

        void OnSessionConnectFail(P2PSessionConnectFail_t result)
        {
            if (m_Connection == null || result.m_steamIDRemote != m_Connection.ID)
                return;
            Debug.LogFormat("[CLIENT] Steam P2P session with the host failed: {0}", result.m_eP2PSessionError);
            Disconnect(DisconnectReason.ConnectionLost);
        }

        public void Update()
        {
            if (m_Connection == null)
                return;

            uint size;
            while (m_Connection != null && SteamNetworking.IsP2PPacketAvailable(out size, NetworkServerSteam.ServerToClientChannel))
            {
                if (size > m_Buffer.Length)
                    m_Buffer = new byte[size];
                uint received;
                CSteamID remote;
                if (!SteamNetworking.ReadP2PPacket(m_Buffer, (uint)m_Buffer.Length, out received, out remote, NetworkServerSteam.ServerToClientChannel))
                    break;
                if (remote != m_Connection.ID)
                {
                    Debug.LogFormat("[CLIENT] Ignored a packet from {0}, who is not the host", remote);
                    continue;
                }
                if (NetworkServerSteam.IsDisconnectPacket(m_Buffer, (int)received))
                {
                    Debug.Log("[CLIENT] Disconnected by the host");
                    Disconnect(DisconnectReason.ServerDisconnected);
                    return;
                }
                m_Connection.TransportReceive(m_Buffer, (int)received, (int)Channel.ReliableSequenced);
            }

            if (m_Connection == null)
                return;
            try
            {
                m_Connection.FlushChannels();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
            }
        }

        public void Disconnect(DisconnectReason reason)
        {
            if (m_Connection != null)
            {
                // Make sure to fire this event before dropping the connection
                m_Connection.InvokeHandlerNoData(MsgType.Disconnect);
                m_Connection.Disconnect();
                m_Connection.Dispose();
                m_Connection = null;
            }
            if (m_SessionConnectFail != null)
            {
                m_SessionConnectFail.Dispose();
                m_SessionConnectFail = null;
            }
            Disconnected(reason);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channel.ReliableSequenced);
        }

        public bool SendByChannel(short msgType, MessageBase msg, Channel channel)
        {
            if (!IsConnected)
            {
                Debug.LogFormat("[CLIENT] Trying to send message id={0} but client is not connected", msgType);
                return false;
            }
            try
            {
                if (m_DebugSettings.CollectClientNetStats)
                    MessageStat.Add(MessageStats, m_CachedWriter, msgType, msg);
                return m_Connection.SendByChannel(msgType, msg, (int)channel);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
                return false;
            }
        }

        /// <summary>
        /// A Steam client has only its one connection, so there is never another to switch to.
        /// </summary>
        public void AllowConnectionReplacement()
        {
        }
    }
}
