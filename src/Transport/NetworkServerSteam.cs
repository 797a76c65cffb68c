/*
 * Drives the server side of Steam P2P. StartOnline stores the lobby and registers the
 * session-request callback. Update drains channel-0 packets into one shared buffer and hands each
 * to HandlePacket, which creates or removes connections keyed by Steam ID before delivering data,
 * and then flushes every connection's outbound channels. Disconnect tears all of this down and
 * clears the lobby, after which Update does nothing until StartOnline runs again.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// Server over Steam P2P for the members of a lobby. Clients send on Steam channel 0 and the
    /// server answers on channel 1 (see SteamNetworkConnection), so the host's own client, which
    /// has the same Steam ID, is kept apart. A peer becomes a connection with its first packet
    /// and leaves with the disconnect packet that SteamNetworkConnection.Disconnect sends.
    /// </summary>
    public class NetworkServerSteam : INetworkServer
    {
        /// <summary>
        /// The Steam channel the clients send on.
        /// </summary>
        internal const int ClientToServerChannel = 0;
        internal const int ServerToClientChannel = 1;

        readonly NetworkMessageHandlers m_Handlers;
        readonly SteamNetStats m_NetStats;
        readonly Dictionary<CSteamID, SteamNetworkConnection> m_Connections = new Dictionary<CSteamID, SteamNetworkConnection>();

        SteamLobby m_Lobby;
        Callback<P2PSessionRequest_t> m_SessionRequest;
        /// <summary>
        /// Shared receive buffer, reused for every packet and replaced by a larger one when a
        /// packet does not fit; it never shrinks.
        /// </summary>
        byte[] m_Buffer = new byte[65535];

        public CSteamID LobbyID { get; private set; }

        public IEnumerable<NetworkConnection> Connections { get { return m_Connections.Values; } }

        /// <summary>
        /// Starts with an empty handler, so Disconnect can raise it with no null check.
        /// </summary>
        public event Action<DisconnectReason> Disconnected = reason => { };

        public NetworkServerSteam(NetworkMessageHandlers handlers, SteamNetStats netStats)
        {
            m_Handlers = handlers;
            m_NetStats = netStats;
        }

        /// <summary>
        /// Starts listening for the members of the lobby, which is already created and named
        /// matchName.
        /// </summary>
        public void StartOnline(SteamLobby lobby, string matchName)
        {
            m_Lobby = lobby;
            LobbyID = lobby.ID;
            // The callback is created only once, so calling StartOnline again registers no second
            // handler.
            if (m_SessionRequest == null)
                m_SessionRequest = Callback<P2PSessionRequest_t>.Create(OnSessionRequest);
            Debug.LogFormat("[SERVER] Listening on Steam P2P for lobby {0} ({1})", LobbyID, matchName);
        }

        void OnSessionRequest(P2PSessionRequest_t request)
        {
            // Only lobby members are accepted; once Disconnect clears the lobby, every request is
            // refused.
            if (m_Lobby != null && m_Lobby.IsLobbyMember(request.m_steamIDRemote))
                SteamNetworking.AcceptP2PSessionWithUser(request.m_steamIDRemote);
            else
                Debug.LogFormat("[SERVER] Refused P2P session of {0}: not a member of the lobby", request.m_steamIDRemote);
        }

        public void Update()
        {
            if (m_Lobby == null)
                return;

            uint size;
            while (SteamNetworking.IsP2PPacketAvailable(out size, ClientToServerChannel))
            {
                if (size > m_Buffer.Length)
                    m_Buffer = new byte[size];
                uint received;
                CSteamID remote;
                // A failed read ends the loop, and packets still queued wait for the next Update.
                if (!SteamNetworking.ReadP2PPacket(m_Buffer, (uint)m_Buffer.Length, out received, out remote, ClientToServerChannel))
                    break;
                HandlePacket(remote, (int)received);
            }

            // An exception while flushing any connection shuts down the whole server with
            // InternalUnityError, not just that client.
            try
            {
                foreach (var connection in m_Connections.Values)
                    connection.FlushChannels();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
            }
        }

        void HandlePacket(CSteamID remote, int size)
        {
            SteamNetworkConnection connection;
            var known = m_Connections.TryGetValue(remote, out connection);

            if (IsDisconnectPacket(m_Buffer, size))
            {
                // A disconnect from an unknown peer is ignored.
                if (!known)
                    return;
                // The peer is removed and disposed before the Disconnect handler runs, so the
                // handler no longer finds it among Connections.
                m_Connections.Remove(remote);
                Debug.LogFormat("[SERVER] Client disconnected: {0}", connection);
                connection.Dispose();
                connection.InvokeHandlerNoData(MsgType.Disconnect);
                return;
            }

            if (!known)
            {
                // Any first packet that is not a disconnect creates the connection, and Connect
                // fires before that packet's own data is delivered.
                connection = new SteamNetworkConnection(remote, m_Handlers, true, m_NetStats);
                m_Connections.Add(remote, connection);
                Debug.LogFormat("[SERVER] Accepted client: {0}", connection);
                connection.InvokeHandlerNoData(MsgType.Connect);
            }

            try
            {
                // Every packet is delivered as if it came on the ReliableSequenced channel.
                connection.TransportReceive(m_Buffer, size, (int)Channel.ReliableSequenced);
            }
            catch (IndexOutOfRangeException e)
            {
                // A malformed packet, which NetworkReader reports as IndexOutOfRangeException,
                // disconnects the whole server and not only the sender.
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
            }
        }

        /// <summary>
        /// The packet of SteamNetworkConnection.Disconnect: a lone Disconnect message with no
        /// body.
        /// </summary>
        internal static bool IsDisconnectPacket(byte[] packet, int size)
        {
            // Exactly six bytes: a four-byte zero followed by the two-byte Disconnect message
            // type. A longer packet that starts the same way is handled as data.
            if (size != 6)
                return false;
            var reader = new NetworkReader(packet);
            return reader.ReadUInt32() == 0 && reader.ReadInt16() == MsgType.Disconnect;
        }

        public void DropConnection(NetworkConnection conn)
        {
            // The cast throws for connections of any other type, and connections not in the table
            // are ignored.
            var steamConnection = (SteamNetworkConnection)conn;
            if (!m_Connections.Remove(steamConnection.ID))
                return;
            // Sends the peer the disconnect packet; unlike a leave that the peer starts, this
            // calls no Disconnect handler.
            steamConnection.Disconnect();
            steamConnection.Dispose();
        }

        public void Disconnect(DisconnectReason reason)
        {
            foreach (var connection in m_Connections.Values)
            {
                connection.Disconnect();
                connection.Dispose();
            }
            m_Connections.Clear();

            // Unregisters the session callback, so a later StartOnline creates a fresh one.
            if (m_SessionRequest != null)
            {
                m_SessionRequest.Dispose();
                m_SessionRequest = null;
            }
            m_Lobby = null;
            Disconnected(reason);
        }
    }
}
