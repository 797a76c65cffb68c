/*
 * Tracks the clients connected to the server in two dictionaries, one keyed by NetworkConnection
 * and one by ClientId, which hold the same ServerClientInfo objects. AddConnection gives a new
 * client the lowest free id, counting up from the host id, plus a random secret. It then raises
 * ClientAdded and PlayerAdded once per player. RemoveConnection deletes both entries, then raises
 * ClientRemoved followed by PlayerRemoved for each player. TryReplaceConnection lets a client that
 * presents its secret move its entry onto a new connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace Transport
{
    /// <summary>
    /// Keeps track of all the ServerClientInfo's on the server. Servers can use this to lookup information
    /// on a given Client (such as PlayerID, ClientID, NetworkConnection, etc.)
    ///
    /// Implementation note:
    /// ClientCollection must only provide read-only access to clients. To modify the internal collection,
    /// update methods should be used to make these changes explicit.
    /// </summary>
    class ServerClientCollection : IServerClientCollectionReadOnly
    {
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check when
        /// there are no subscribers.
        /// </summary>
        public event Action<ClientInfo> ClientAdded = delegate { };
        public event Action<ClientInfo> ClientRemoved = delegate { };
        public event Action<PlayerId> PlayerAdded = delegate { };
        public event Action<PlayerId, ClientInfo> PlayerRemoved = delegate { };

        Dictionary<NetworkConnection, ServerClientInfo> m_Clients = new Dictionary<NetworkConnection, ServerClientInfo>();
        Dictionary<ClientId, ServerClientInfo> m_ClientsById = new Dictionary<ClientId, ServerClientInfo>();


        public ServerClientInfo AddConnection(NetworkConnection newConnection, PlayerId[] players)
        {
            // Counts upward from the host id until no existing client uses the id; if the host id
            // and the next id are both taken, the third is chosen.
            var newIdNumber = ClientId.HostID.Value;
            while (m_Clients.Values.Any(info => info.Id == new ClientId(newIdNumber)))
            {
                newIdNumber++;
            }

            // A result of zero is treated as no free id.
            if (newIdNumber == 0)
            {
                throw new InvalidOperationException("Can't find free id!");
            }

            var newId = new ClientId(newIdNumber);

            var clientInfo = new ServerClientInfo()
            {
                Connection = newConnection,
                Id = newId,
                State = ClientState.Inactive,
                Players = players,
                Secret = GenerateSecret()
            };

            m_Clients[newConnection] = clientInfo;

            m_ClientsById[newId] = clientInfo;

            // Events fire only after both maps are updated, so handlers can already look the
            // client up either way.
            ClientAdded(clientInfo);

            foreach (var player in clientInfo.Players)
            {
                PlayerAdded(player);
            }

            return clientInfo;
        }

        /// <summary>
        /// Reads four random bytes as an Int32, so the secret may be negative or zero;
        /// TryReplaceConnection checks clients against it.
        /// </summary>
        static int GenerateSecret()
        {
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        public void RemoveConnection(NetworkConnection removeConnection)
        {
            // The indexer throws KeyNotFoundException for an unknown connection before anything is
            // removed.
            var connInfo = m_Clients[removeConnection];
            m_Clients.Remove(removeConnection);
            m_ClientsById.Remove(connInfo.Id);

            ClientRemoved(connInfo);
            foreach (var player in connInfo.Players)
            {
                PlayerRemoved(player, connInfo);
            }
        }

        public ServerClientInfo GetInfoByConnection(NetworkConnection conn)
        {
            ServerClientInfo info = null;
            m_Clients.TryGetValue(conn, out info);

            return info;
        }

        public NetworkConnection GetConnection(ClientId clientId)
        {
            ServerClientInfo info = null;
            if (m_ClientsById.TryGetValue(clientId, out info))
            {
                return info.Connection;
            }

            return null;
        }

        public ClientInfo GetInfoByPlayer(PlayerId playerId)
        {
            // Scans every client and returns the first whose player list contains the id, or null
            // if none does.
            return m_Clients.Values.FirstOrDefault(info => info.Players.Contains(playerId));
        }

        public bool TryGetConnection(ClientId client, out NetworkConnection conn)
        {
            conn = GetConnection(client);
            return conn != null;
        }

        public IEnumerable<ServerClientInfo> Clients { get { return m_Clients.Values; } }
        public IEnumerable<NetworkConnection> Connections { get { return m_Clients.Values.Select(i => i.Connection); } }
        IEnumerable<ClientInfo> IClientCollectionReadOnly.Clients { get { return Clients; } }

        /// <summary>
        /// Reconnects an existing client only when its secret matches the one issued by
        /// AddConnection; otherwise it logs and returns false without changing anything.
        /// </summary>
        public bool TryReplaceConnection(ClientId clientId, NetworkConnection conn, int secret)
        {
            ServerClientInfo info = m_Clients.Values.FirstOrDefault(i => i.Id == clientId);

            if (info == null)
            {
                Debug.LogErrorFormat("There is no client with id = {0}", clientId);
                return false;
            }

            if (info.Secret != secret)
            {
                Debug.LogFormat("Client {0} sent an invalid secret", info.Id);
                return false;
            }

            // Only the connection-keyed map is rekeyed, because the id map holds the same info
            // object and sees the new Connection. Add throws if conn is already a key.
            m_Clients.Remove(info.Connection);

            info.Connection = conn;

            m_Clients.Add(conn, info);
            return true;
        }
    }
}
