/*
 * Runs a low-level UNET server that listens on one primary host and can also register a relay
 * match with the matchmaker. It additionally accepts clients that arrive on separate per-port
 * hosts opened after a punchthrough. ConnectDirect or ConnectMatchMaking must run before Update
 * does anything. Update is polled each frame: it drains events from the primary host and every
 * hole host, dispatches them to NetworkConnection objects, then flushes their channels. All hosts
 * share one receive buffer, so each data event is handed to its connection before the next receive
 * overwrites it, and InternalDisconnect tears everything down in one place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace Transport
{
    /// <summary>
    /// Keeps two kinds of client: those accepted on the primary host, keyed by connection id, and
    /// those accepted on a hole host, keyed by that host's id, with each hole carrying at most one
    /// connection.
    /// </summary>
    public class NetworkServerWithPunchthrough : NetworkHost, INetworkServer
    {
        /// <summary>
        /// Bundles what the server reads through its private properties; the matchmaker is fetched
        /// from the locator on every use rather than captured once.
        /// </summary>
        public class Config
        {
            public readonly HostTopology Topology;
            public readonly NetworkMessageHandlers MessageHandlers;
            public readonly PregameServiceLocator Locator;

            public Config(NetworkMessageHandlers handlers, HostTopology topology, PregameServiceLocator locator)
            {
                MessageHandlers = handlers;
                Topology = topology;
                Locator = locator;
            }
        }

        /// <summary>
        /// One host socket opened for a punched port; Connection stays null until the first connect
        /// event arrives on that socket, and that null check decides which handlers Update passes
        /// to Receive for it.
        /// </summary>
        private class Hole
        {
            public ulong Guid;
            public int Port;
            public int Socket;
            public NetworkConnection Connection;
        }

        public delegate void OnMatchCreatedDelegate(bool success, MatchInfo matchInfo);

        private readonly NetworkReader m_MsgReader;
        private readonly Config m_Config;

        private HostTopology HostTopology { get { return m_Config.Topology; } }
        private NetworkMessageHandlers MessageHandlers { get { return m_Config.MessageHandlers; } }
        private NetworkMatch MatchMaker { get { return m_Config.Locator.MatchMaker; } }

        /// <summary>
        /// -1 means no primary host is open; Update and InternalDisconnect both return early on it.
        /// </summary>
        private int m_HostId = -1;
        /// <summary>
        /// Set to 0 once the host has joined a relay match; any value other than -1 makes Update
        /// poll relay events and makes InternalDisconnect call DisconnectNetworkHost.
        /// </summary>
        private int m_RelaySlotId = -1;
        private Coroutine m_MatchCreationProcess;

        /// <summary>
        /// Shared by every Receive call; its length is the receive limit passed to ReceiveFromHost,
        /// and HandleData hands it to connections with the received size.
        /// </summary>
        private readonly byte[] m_PreallocatedBuffer = new byte[65535];
        private readonly Dictionary<int, NetworkConnection> m_DirectConnections = new Dictionary<int, NetworkConnection>();
        private readonly Dictionary<int, Hole> m_Holes = new Dictionary<int, Hole>();
        private readonly IPFinder m_IPFinder = new IPFinder();

        private MatchInfo m_MatchInfo;

        public event OnMatchCreatedDelegate OnMatchCreated = delegate { };

        /// <summary>
        /// Direct connections come first, followed by hole connections that have finished
        /// connecting; holes still waiting are skipped by the null filter. The sequence is lazy, so
        /// a caller that removes connections while iterating must copy it first.
        /// </summary>
        public IEnumerable<NetworkConnection> Connections
        {
            get { return m_DirectConnections.Values.Concat(m_Holes.Values.Select(x => x.Connection).Where(x => x != null)); }
        }
        public Dictionary<short, NetworkMessageDelegate> Handlers { get { return MessageHandlers.GetHandlers(); } }

        public NetworkServerWithPunchthrough(Config config)
        {
            // Sets UNET's global log filter for the whole process, not just for this server.
            LogFilter.currentLogLevel = (int)LogFilter.FilterLevel.Debug;
            m_Config = config;
            // The reader wraps the same buffer that Receive fills.
            m_MsgReader = new NetworkReader(m_PreallocatedBuffer);
        }

        /// <summary>
        /// Opens a new host on the punched port and indexes the hole by the returned host id. This
        /// id is how FindConnection and RemoveConnection tell hole traffic from primary traffic;
        /// Dictionary.Add throws if that id is already present.
        /// </summary>
        private void OnHolePunched(int port, ulong guid)
        {
            var hole = new Hole
            {
                Guid = guid,
                Port = port,
                Socket = NetworkTransport.AddHost(HostTopology, port),
            };
            m_Holes.Add(hole.Socket, hole);
            Debug.LogFormat("[SERVER] Hole punched on port {0}, hostId = {1} is created", port, hole.Socket);
        }

        /// <summary>
        /// Disconnects and disposes the connection, then drops its bookkeeping. A hole connection
        /// takes its whole host with it, since each hole host carries one client, while a direct
        /// connection only leaves the dictionary. Returns quietly when nothing is found, though
        /// FindConnection throws for a non-primary host id that is not in m_Holes.
        /// </summary>
        private void RemoveConnection(int hostId, int connectionId)
        {
            var connection = FindConnection(hostId, connectionId);
            if (connection == null)
                return;

            connection.Disconnect();
            connection.Dispose();
            if (hostId != m_HostId)
            {
                m_Holes.Remove(hostId);
                NetworkTransport.RemoveHost(hostId);
            }
            else
            {
                m_DirectConnections.Remove(connectionId);
            }
        }

        public void DropConnection(NetworkConnection conn)
        {
            RemoveConnection(conn.hostId, conn.connectionId);
        }

        /// <summary>
        /// Tears down any earlier session first, and initialises the transport only if it has not
        /// been started yet.
        /// </summary>
        public void ConnectDirect(int port)
        {
            InternalDisconnect();
            if (!NetworkTransport.IsStarted)
                NetworkTransport.Init();

            m_HostId = NetworkTransport.AddHost(HostTopology, port);
            Debug.LogFormat("[SERVER] Listen on hostId={0}", m_HostId);
        }

        /// <summary>
        /// ConnectDirect calls InternalDisconnect again, which returns at once because the first
        /// call left m_HostId at -1. Match creation is asynchronous, so until OnMatchCreate runs,
        /// only direct clients on the given port can connect.
        /// </summary>
        public void ConnectMatchMaking(string matchName, string matchPassword, int port)
        {
            InternalDisconnect();
            ConnectDirect(port);
            m_MatchCreationProcess = JobMaker.jobMaker.StartCoroutine(CreateMatch(matchName, matchPassword));
        }

        /// <summary>
        /// Waits for the address lookup to finish so both the external and local IP are available
        /// for CreateMatch; 8 is the match size passed to it.
        /// </summary>
        private System.Collections.IEnumerator CreateMatch(string matchName, string matchPassword)
        {
            yield return m_IPFinder.GetExternalAddressAsync();
            MatchMaker.CreateMatch(matchName, 8, true, matchPassword, m_IPFinder.ExternalIP, m_IPFinder.LocalIP, 0, 1,
                OnMatchCreate);
        }

        private void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
            {
                Debug.Log("[SERVER] Match was successfully created");
                // Listeners are notified before m_MatchInfo is stored and before the host joins
                // the relay.
                OnMatchCreated(true, matchInfo);

                m_MatchInfo = matchInfo;
                byte error;
                NetworkTransport.ConnectAsNetworkHost(m_HostId, matchInfo.address, matchInfo.port, matchInfo.networkId,
                    Utility.GetSourceID(), matchInfo.nodeId, out error);
                // Marks the host as relay-attached, which turns on relay polling in Update and
                // relay teardown in InternalDisconnect.
                m_RelaySlotId = 0;
                if (error != (byte)NetworkError.Ok)
                {
                    Debug.LogErrorFormat("[SERVER] NetworkTransport.ConnectAsNetworkHost failed with {0}",
                        (NetworkError)error);
                }
            }
            else
            {
                Debug.LogErrorFormat("[SERVER] Unable to create match: {0}", extendedInfo);
                OnMatchCreated(false, null);
            }
        }

        /// <summary>
        /// Returns at once when no primary host exists, so repeated calls are harmless. Otherwise
        /// it stops the match coroutine, removes every connection before the hosts go away, then
        /// resets the ids and drops the match.
        /// </summary>
        private void InternalDisconnect()
        {
            if (m_HostId == -1)
                return;

            if (m_MatchCreationProcess != null)
                JobMaker.jobMaker.StopCoroutine(m_MatchCreationProcess);

            // ToArray snapshots the lazy Connections sequence because RemoveConnection mutates
            // both dictionaries during the loop.
            foreach (var connection in Connections.ToArray())
            {
                RemoveConnection(connection.hostId, connection.connectionId);
            }
            // Clearing afterwards also drops holes whose connection is still null, which the loop
            // above never visits.
            m_DirectConnections.Clear();
            m_Holes.Clear();

            // Transport calls here may throw; the exception is logged so the id resets below still
            // run.
            try
            {
                // m_RelaySlotId is reset to -1 below, so this branch runs only when tearing down
                // a relay match.
                if (m_RelaySlotId != -1)
                {
                    byte error;
                    NetworkTransport.DisconnectNetworkHost(m_HostId, out error);
                    if (error != (byte)NetworkError.Ok)
                    {
                        Debug.LogFormat("[SERVER] NetworkTransport.DisconnectNetworkHost failed with error {0}",
                            (NetworkError)error);
                    }
                }
                NetworkTransport.RemoveHost(m_HostId);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            m_HostId = -1;
            m_RelaySlotId = -1;

            // Asks the matchmaker to drop the match; the result callback does nothing.
            if (m_MatchInfo != null)
            {
                MatchMaker.DropConnection(m_MatchInfo.networkId, 0, m_MatchInfo.domain, (a, b) => { });
                m_MatchInfo = null;
            }
        }

        /// <summary>
        /// Local teardown runs before the base class handles the reason.
        /// </summary>
        public override void Disconnect(DisconnectReason reason)
        {
            InternalDisconnect();
            base.Disconnect(reason);
        }

        public void Update()
        {
            if (m_HostId == -1)
                return;

            NetworkEventType networkEvent = NetworkEventType.Nothing;
            // At most one relay event is read per frame, and relay connect and disconnect events
            // are only logged. An exception here disconnects the whole server.
            if (m_RelaySlotId != -1)
            {
                try
                {
                    byte error;
                    networkEvent = NetworkTransport.ReceiveRelayEventFromHost(m_HostId, out error);
                    switch (networkEvent)
                    {
                        case NetworkEventType.ConnectEvent: Debug.Log("[SERVER] NetGroup connect"); break;
                        case NetworkEventType.DisconnectEvent: Debug.Log("[SERVER] NetGroup disconnect"); break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    Disconnect(DisconnectReason.InternalUnityError);
                }
            }

            // Primary-host clients get the full handlers, so a new connect registers a direct
            // connection.
            Receive(m_HostId, HandleConnect, HandleData, HandleDisconnect);

            // Iterates a snapshot because the handlers can remove holes. A hole that already has a
            // connection routes data normally and ignores further connects, while a waiting hole
            // ignores data until its first connect and treats a disconnect as abandoning the hole.
            foreach (var hole in m_Holes.ToArray())
            {
                var value = hole.Value;
                if (value.Connection != null)
                {
                    Receive(value.Socket, IgnoreConnect, HandleData, HandleDisconnect);
                }
                else
                {
                    Receive(value.Socket, HandleConnectHole, IgnoreData, HandleDisconnectHole);
                }
            }

            // Flushing comes after all receives, so messages queued by handlers during this frame
            // go out in the same Update; an exception disconnects the server.
            try
            {
                foreach (var connection in m_DirectConnections)
                    connection.Value.FlushChannels();
                foreach (var hole in m_Holes)
                {
                    if (hole.Value.Connection != null)
                        hole.Value.Connection.FlushChannels();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
            }
        }

        private delegate void HandleConnectDelegate(int hostId, int connectionId);
        private delegate void HandleDataDelegate(int hostId, int connectionId, int channelId, int receivedSize);
        private delegate void HandleDisconnectDelegate(int hostId, int connectionId);

        /// <summary>
        /// Drains every queued event for one host until Nothing is returned. Connect and data
        /// events that carry an error are logged and dropped. A disconnect with Ok or Timeout is
        /// treated as normal, while other errors are only logged and leave the connection
        /// registered. Every event reuses m_PreallocatedBuffer, so handleData must consume it
        /// before the loop reads again.
        /// </summary>
        private void Receive(int hostId, HandleConnectDelegate handleConnect, HandleDataDelegate handleData, HandleDisconnectDelegate handleDisconnect)
        {
            int connectionId;
            int channelId;
            int receivedSize;
            byte error;
            NetworkEventType networkEvent;

            do
            {
                networkEvent = ReceiveFromHost(hostId, out connectionId, out channelId, m_PreallocatedBuffer, m_PreallocatedBuffer.Length, out receivedSize, out error);

                switch (networkEvent)
                {
                    case NetworkEventType.ConnectEvent:
                    {
                        if (error != (byte)NetworkError.Ok)
                            Debug.LogErrorFormat("[SERVER] {0} error while receiving ConnectEvent: hostId = {1}, connId = {2}", (NetworkError)error, hostId, connectionId);
                        else
                            handleConnect(hostId, connectionId);
                        break;
                    }
                    case NetworkEventType.DataEvent:
                    {
                        if (error != (byte)NetworkError.Ok)
                            Debug.LogErrorFormat("[SERVER] {0} error while receiving DataEvent: hostId = {1}, connId = {2}", (NetworkError)error, hostId, connectionId);
                        else
                            handleData(hostId, connectionId, channelId, receivedSize);
                        break;
                    }
                    case NetworkEventType.DisconnectEvent:
                    {
                        switch (error)
                        {
                            case (byte)NetworkError.Ok:
                            case (byte)NetworkError.Timeout:
                                handleDisconnect(hostId, connectionId);
                                break;
                            default:
                                Debug.LogErrorFormat("[SERVER] {0} error while receiving DisconnectEvent: hostId = {1}, connId = {2}", (NetworkError)error, hostId, connectionId);
                                break;
                        }
                        break;
                    }
                    case NetworkEventType.Nothing:
                        break;
                    default:
                        Debug.LogErrorFormat("[SERVER] Unknown network message type received: hostId = {0}, connId = {1}, messagetype = {2}", hostId, connectionId, networkEvent);
                        break;
                }
            } while (networkEvent != NetworkEventType.Nothing);
        }

        /// <summary>
        /// For the primary host, an unknown connection id yields null. For any other host,
        /// connectionId is not used because a hole holds at most one connection: an unknown host id
        /// throws KeyNotFoundException, and a hole still waiting yields null.
        /// </summary>
        private NetworkConnection FindConnection(int hostId, int connectionId)
        {
            if (hostId == m_HostId)
            {
                NetworkConnection connection;
                m_DirectConnections.TryGetValue(connectionId, out connection);
                return connection;
            }
            return m_Holes[hostId].Connection;
        }

        /// <summary>
        /// Wraps a new primary-host client in a NetworkConnection and registers it before raising
        /// MsgType.Connect, so handlers already find it in Connections. Add throws if the
        /// connection id is already registered.
        /// </summary>
        private void HandleConnect(int hostId, int connectionId)
        {
            byte error;
            string address;
            int port;
            NetworkID networkID;
            NodeID node;

            NetworkTransport.GetConnectionInfo(hostId, connectionId, out address, out port, out networkID, out node, out error);
            Debug.LogFormat("[SERVER] Accepted client: hostId = {0}, connId = {1}, address = {2}, port = {3}, networkId = {4}, node = {5}", hostId, connectionId, address, port, networkID, node);
            var connection = new NetworkConnection();
            connection.SetHandlers(MessageHandlers);
            connection.Initialize(address, hostId, connectionId, HostTopology);
            m_DirectConnections.Add(connectionId, connection);
            connection.InvokeHandlerNoData(MsgType.Connect);
        }

        /// <summary>
        /// Same setup as HandleConnect, but the connection is attached to the hole and
        /// ConnectSecondary is raised instead of Connect, letting handlers tell punchthrough
        /// clients apart; from now on Update routes this hole to HandleData and HandleDisconnect.
        /// </summary>
        private void HandleConnectHole(int hostId, int connectionId)
        {
            byte error;
            string address;
            int port;
            NetworkID networkID;
            NodeID node;

            NetworkTransport.GetConnectionInfo(hostId, connectionId, out address, out port, out networkID, out node, out error);
            Debug.LogFormat("[SERVER] Accepted client: hostId = {0}, connId = {1}, address = {2}, port = {3}, networkId = {4}, node = {5}", hostId, connectionId, address, port, networkID, node);
            var connection = new NetworkConnection();
            connection.SetHandlers(MessageHandlers);
            connection.Initialize(address, hostId, connectionId, HostTopology);
            m_Holes[hostId].Connection = connection;
            connection.InvokeHandlerNoData((short)CustomMsgType.ConnectSecondary);
        }

        /// <summary>
        /// The Disconnect message is raised after removal, so when handlers run, the connection is
        /// already disposed and gone from Connections.
        /// </summary>
        private void HandleDisconnect(int hostId, int connectionId)
        {
            var connection = FindConnection(hostId, connectionId);
            if (connection == null)
            {
                Debug.LogErrorFormat("[SERVER] Trying to disconnect not existing connection: hostId = {0}, connId = {1}", hostId, connectionId);
                return;
            }
            RemoveConnection(hostId, connectionId);
            Debug.LogFormat("[SERVER] Client disconnected: hostId = {0}, connId = {1}", hostId, connectionId);
            connection.InvokeHandlerNoData(MsgType.Disconnect);
        }

        /// <summary>
        /// The hole never got a connection, so only the hole and its host are removed and no
        /// message is raised.
        /// </summary>
        private void HandleDisconnectHole(int hostId, int connectionId)
        {
            Debug.LogFormat("[SERVER] Punchthrough client disconnected: hostId = {0}, connId = {1}", hostId, connectionId);
            m_Holes.Remove(hostId);
            NetworkTransport.RemoveHost(hostId);
        }

        /// <summary>
        /// Passes the shared buffer straight to the connection, together with the size and channel
        /// reported by Receive. An IndexOutOfRangeException during that call shuts down the whole
        /// server, not just this client.
        /// </summary>
        private void HandleData(int hostId, int connectionId, int channelId, int receivedSize)
        {
            var conn = FindConnection(hostId, connectionId);
            if (conn == null)
            {
                Debug.LogErrorFormat("[SERVER] Unknown connection id ({0})", connectionId);
                return;
            }

            m_MsgReader.SeekZero();
            try
            {
                conn.TransportReceive(m_PreallocatedBuffer, receivedSize, channelId);
            }
            catch (IndexOutOfRangeException e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
            }
        }

        /// <summary>
        /// Used for holes that already have a connection; a repeated connect event is only logged.
        /// </summary>
        private void IgnoreConnect(int hostId, int connectionId)
        {
            Debug.LogFormat("[SERVER] Received connecton event for already connected client with hostId = {0}, connId = {1}", hostId, connectionId);
        }

        /// <summary>
        /// Used for holes still waiting to connect; their data is logged and discarded.
        /// </summary>
        private void IgnoreData(int hostId, int connectionId, int channelId, int receivedSize)
        {
            Debug.LogFormat("[SERVER] Received data before connection: hostId = {0}, connId = {1}", hostId, connectionId);
        }
    }
}
