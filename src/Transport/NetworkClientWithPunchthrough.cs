/*
 * Client-side UNET transport that connects to a game host, either directly or after joining a
 * matchmaking match, and then feeds received data to message handlers. Each connection type has
 * its own slot holding a transport host id, a NetworkConnection, the coroutine trying to connect,
 * and a ready flag. A connect call starts a coroutine on JobMaker that may first switch to the
 * host's LAN address, then adds a host, connects, and polls for a ConnectEvent until a timeout.
 * The first connection to succeed becomes primary and sets the Connected state. A later one waits
 * for AllowConnectionReplacement and takes over only if no higher-ranked ready connection exists.
 * Once connected, Update must be called each frame to drain events and flush channels, and
 * Disconnect tears down every slot and the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Debug = UnityEngine.Debug;

namespace Transport
{
    /// <summary>
    /// Builds on NetworkHost for ReceiveFromHost and the base Disconnect, which runs only after
    /// every slot here has been torn down.
    /// </summary>
    public class NetworkClientWithPunchthrough : NetworkHost, INetworkClient
    {
        private const bool UseDirect = true;

        /// <summary>
        /// Declaration order is a ranking: OnConnectionSuccess compares values with '&gt;', so
        /// Direct (2) beats Punchthrough (1), which beats Relay (0).
        /// </summary>
        public enum ConnectionType
        {
            Relay,
            Punchthrough,
            Direct
        }

        /// <summary>
        /// Failure is set when joining the match fails or when every connection attempt has ended
        /// without a connection.
        /// </summary>
        public enum ConnectionState
        {
            Disconnected,
            Connecting,
            Connected,
            Failure
        }

        /// <summary>
        /// Bundles the shared handler table, the topology used for every added host and connection,
        /// and the locator that supplies the matchmaker and debug settings.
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
        /// Filled by SendMessage only while the CollectClientNetStats debug setting is on.
        /// </summary>
        public Dictionary<short, MessageStat> MessageStats { get; private set; }
        private NetworkMessageHandlers MessageHandlers { get { return m_Config.MessageHandlers; } }
        private NetworkMatch MatchMaker { get { return m_Config.Locator.MatchMaker; } }

        public Dictionary<short, NetworkMessageDelegate> Handlers { get { return MessageHandlers.GetHandlers(); } }

        /// <summary>
        /// Per-connection-type slot. HostId uses -1 for no host, Process is the running connect
        /// coroutine or null, and Ready becomes true once a NetworkConnection has been built for
        /// this slot.
        /// </summary>
        private class ConnectionInfo
        {
            public int HostId = -1;
            public NetworkConnection Connection = null;
            public Coroutine Process = null;
            public bool Ready = false;

            /// <summary>
            /// Stores the new transport host id so that RemoveHost can later release it.
            /// </summary>
            public int AddHost(HostTopology topology, int port = 0)
            {
                HostId = NetworkTransport.AddHost(topology, port);
                return HostId;
            }

            /// <summary>
            /// Can be called repeatedly: it skips the transport call when no host exists, logs any
            /// exception instead of throwing, and always resets HostId to -1.
            /// </summary>
            public void RemoveHost()
            {
                try
                {
                    if (HostId != -1)
                    {
                        NetworkTransport.RemoveHost(HostId);
                        Debug.LogFormat("[CLIENT] Remove host {0}", HostId);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                HostId = -1;
            }
        }

        /// <summary>
        /// One slot per connection type. Keys are never added or removed, so indexing by any
        /// ConnectionType value is valid.
        /// </summary>
        private readonly Dictionary<ConnectionType, ConnectionInfo> m_ConnectionInfos = new Dictionary<ConnectionType, ConnectionInfo>()
        {
            {ConnectionType.Direct,        new ConnectionInfo()},
            {ConnectionType.Punchthrough,  new ConnectionInfo()},
            {ConnectionType.Relay,         new ConnectionInfo()}
        };

        /// <summary>
        /// Chooses which slot's connection is primary and is reported by ConnType and
        /// GetConnectionInfo.
        /// </summary>
        private ConnectionType m_ConnectionType;
        private ConnectionState m_ConnectionState;

        private MatchInfo m_Match;
        /// <summary>
        /// Reused for every receive, both in Update and in ReceiveConnectEvent.
        /// </summary>
        private readonly byte[] m_PreallocatedBuffer = new byte[65535];      // maximum network packet size
        private NetworkConnection PrimaryConnection { get { return m_ConnectionInfos[m_ConnectionType].Connection; } }
        /// <summary>
        /// Gate that keeps a newly established connection from replacing the primary one. It is set
        /// only through AllowConnectionReplacement and is cleared on construction and on
        /// Disconnect.
        /// </summary>
        private bool m_AllowConnectionReplacement;

        public bool IsConnected { get { return m_ConnectionState == ConnectionState.Connected; } }
        public ConnectionState State { get { return m_ConnectionState; } }
        public ConnectionType ConnType { get { return m_ConnectionType; } }

        private readonly HostTopology m_Topology;
        private readonly Config m_Config;
        private readonly IPFinder m_IPFinder = new IPFinder();

        // for writing messages to measure size for network diagnostic screen
        private NetworkWriter m_CachedWriter = new NetworkWriter();

        public NetworkClientWithPunchthrough(Config config)
        {
            LogFilter.currentLogLevel = 1; // enable this to see UNET logspam around connections
            m_Config = config;
            m_Topology = config.Topology;
            MessageStats = new Dictionary<short, MessageStat>();
            m_AllowConnectionReplacement = false;
        }

        public string GetConnectionInfo()
        {
            return string.Format("Unity ({0})", m_ConnectionType);
        }

        // Connect to internal/external IP (if they are specified)
        public void ConnectDirect(string address, int port)
        {
            // Initialises the transport on first use, so a connect can be the first networking
            // call made.
            if (!NetworkTransport.IsStarted)
                NetworkTransport.Init();
            // An empty local IP makes DirectConnect skip LAN detection and connect to the given
            // address.
            StartDirectConnection(address, "", port);
        }

        public void ConnectMatchMaking(IMatchInfoSnapshot iMatchInfo, string password = "")
        {
            if (!NetworkTransport.IsStarted)
                NetworkTransport.Init();

            // iMatchInfo must be a UnityMatchInfoSnapshot, because its fields are read straight
            // from the result of the as-cast.
            var matchInfo = iMatchInfo as UnityMatchInfoSnapshot;

            var localIP = matchInfo.InternalIP;
            var externalIP = matchInfo.ExternalIP;
            var guid = matchInfo.GUID;

            // The connection attempt starts only in the callback built by OnMatchJoin, after the
            // join request succeeds.
            MatchMaker.JoinMatch(
                matchInfo.NetworkID,
                password,
                "",
                "",
                0, 1,
                OnMatchJoin(guid, externalIP, localIP)
            );
        }

        /// <summary>
        /// With an empty external IP no connection attempt is started. Otherwise the host's LAN
        /// address is passed along so that DirectConnect can switch to it.
        /// </summary>
        private void ConnectMatchInternal(MatchInfo match, ulong guid, string externalIP, string localIP)
        {
            // This is the address that we want to connect to
            // if we are in the same LAN, the router will kick us out
            // so then we want to connect using the local IP
            if (externalIP != "")
                StartDirectConnection(externalIP, localIP, TransportUtility.Port);
        }

        /// <summary>
        /// Returns a closure that captures the host's GUID and addresses, so the join response can
        /// go on to a connection without extra state.
        /// </summary>
        private NetworkMatch.DataResponseDelegate<MatchInfo> OnMatchJoin(ulong guid, string externalIP, string localIP)
        {
            return delegate (bool success, string extendedInfo, MatchInfo matchInfo)
            {
                if (success == false)
                {
                    Debug.LogErrorFormat("[CLIENT] Unable to join match: {0}", extendedInfo);
                    // Setting Failure first means Disconnect's cleanup branch runs even if nothing
                    // was connected yet.
                    m_ConnectionState = ConnectionState.Failure;
                    Disconnect(DisconnectReason.MatchmakingError);
                    return;
                }

                // Kept so that Disconnect and OnConnectionFailure can drop the match connection
                // later.
                m_Match = matchInfo;
                ConnectMatchInternal(matchInfo, guid, externalIP, localIP);
            };
        }

        public override void Disconnect(DisconnectReason reason)
        {
            // The guard skips slot cleanup when already disconnected, but the match drop and the
            // base Disconnect still run.
            if (m_ConnectionState != ConnectionState.Disconnected)
            {
                foreach (var kvp in m_ConnectionInfos)
                {
                    var info = kvp.Value;

                    var conn = info.Connection;
                    if (conn != null)
                    {
                        // Make sure to fire this event before setting the primary connection to null
                        if (conn == PrimaryConnection)
                            conn.InvokeHandlerNoData(MsgType.Disconnect);

                        Debug.LogFormat("[CLIENT] Disconnect connId={0} on hostId={1}", conn.connectionId, conn.hostId);
                        conn.Disconnect();
                        conn.Dispose();
                        info.Connection = null;
                        info.Ready = false;
                    }

                    // Stops any connect coroutine that is still running, so it cannot revive a
                    // slot after teardown.
                    if (info.Process != null)
                        JobMaker.jobMaker.StopCoroutine(info.Process);
                    info.Process = null;

                    info.RemoveHost();
                }
            }

            if (m_Match != null)
            {
                // The matchmaker response is ignored, and m_Match is cleared right away, so the
                // drop is requested at most once per match.
                MatchMaker.DropConnection(m_Match.networkId, NodeID.Invalid, m_Match.domain, (success, info) => { });
                m_Match = null;
            }

            m_ConnectionState = ConnectionState.Disconnected;
            // Resetting the gate means that after a reconnect, later connections wait for a new
            // AllowConnectionReplacement call.
            m_AllowConnectionReplacement = false;
            base.Disconnect(reason);
        }

        /// <summary>
        /// Any exception while sending tears down the whole client with InternalUnityError, and the
        /// method returns false.
        /// </summary>
        private bool SendMessage(NetworkConnection conn, short msgType, MessageBase msg, int channel = 0)
        {
            try
            {
                // Stats serialize every message a second time into a shared writer only to measure
                // its size.
                if (m_Config.Locator.DebugSettings.CollectClientNetStats)
                    MessageStat.Add(MessageStats, m_CachedWriter, msgType, msg);

                return conn.SendByChannel(msgType, msg, channel);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Disconnect(DisconnectReason.InternalUnityError);
                return false;
            }
        }

        /// <summary>
        /// Sends on channel 0 of the primary connection; it returns false and logs when not
        /// connected.
        /// </summary>
        public bool Send(short msgType, MessageBase msg)
        {
            if (!IsConnected)
            {
                Debug.LogFormat("[CLIENT] Trying to send message id={0} but client is not connected", msgType);
                return false;
            }
            return SendMessage(PrimaryConnection, msgType, msg);
        }

        /// <summary>
        /// Same as Send, but the Channel value is cast to its integer channel index.
        /// </summary>
        public bool SendByChannel(short msgType, MessageBase msg, Channel channel)
        {
            if (!IsConnected)
            {
                Debug.LogFormat("[CLIENT] Trying to send message id={0} but client is not connected", msgType);
                return false;
            }
            return SendMessage(PrimaryConnection, msgType, msg, (int)channel);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            MessageHandlers.RegisterHandler(msgType, handler);
        }

        public void UnregisterHandler(short msgType)
        {
            MessageHandlers.UnregisterHandler(msgType);
        }

        /// <summary>
        /// Does nothing until the first connection succeeds; until then, ReceiveConnectEvent does
        /// the polling for its own host.
        /// </summary>
        public void Update()
        {
            if (!IsConnected)
                return;

            // When we're connected, poll everything
            foreach (var kvp in m_ConnectionInfos)
            {
                var type = kvp.Key;
                var info = kvp.Value;
                var conn = info.Connection;
                if (conn != null)
                {
                    // Drains data events for this host. Any other event, including Nothing, ends
                    // the loop for this frame.
                    while (true)
                    {
                        int _, numRecvBytes;
                        byte error;
                        var evt = ReceiveFromHost(conn.hostId, out _, out _, m_PreallocatedBuffer, m_PreallocatedBuffer.Length, out numRecvBytes, out error);
                        if (evt == NetworkEventType.DataEvent)
                        {
                            if (error != 0)
                                Debug.LogFormat("[CLIENT] ({0}) {1} error while receiving {2}", type, (NetworkError)error, evt);
                            else
                                conn.TransportReceive(m_PreallocatedBuffer, numRecvBytes, 0);
                            continue;
                        }
                        if (evt == NetworkEventType.DisconnectEvent)
                        {
                            // Losing the primary connection ends the session: an error-free event
                            // counts as a server disconnect, and an event with an error counts as
                            // a lost connection. Losing a secondary connection only frees its
                            // slot.
                            if (conn == PrimaryConnection)
                            {
                                if (error == 0)
                                {
                                    Debug.LogFormat("[CLIENT] Primary ({0}) disconnected from server", type);
                                    Disconnect(DisconnectReason.ServerDisconnected);
                                }
                                else
                                {
                                    Debug.LogFormat("[CLIENT] Primary ({0}) connection lost", type);
                                    Disconnect(DisconnectReason.ConnectionLost);
                                }
                            }
                            else
                            {
                                Debug.LogFormat("[CLIENT] Secondary ({0}) connection dropped", type);
                                conn.Disconnect();
                                conn.Dispose();
                                info.Connection = null;
                            }
                        }
                        break;
                    }

                    // Any exception from flushing pending channel data is treated like a send
                    // failure and disconnects the whole client.
                    try
                    {
                        conn.FlushChannels();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Disconnect(DisconnectReason.InternalUnityError);
                    }
                }
            }
        }

        /// <summary>
        /// Called from ReceiveConnectEvent once a ConnectEvent arrives. It builds the
        /// NetworkConnection for the slot, then makes it primary or decides whether it replaces the
        /// current primary.
        /// </summary>
        private IEnumerator OnConnectionSuccess(int hostId, int connectionId, ConnectionType connectionType)
        {
            var info = m_ConnectionInfos[connectionType];

            string address;
            int port;
            NetworkID networkID;
            NodeID nodeID;
            byte error;
            // The remote address is read back from the transport. If that fails, the attempt
            // counts as a failed connection for this type.
            NetworkTransport.GetConnectionInfo(hostId, connectionId, out address, out port, out networkID, out nodeID, out error);
            if (error != 0)
            {
                Debug.LogFormat("[CLIENT] NetworkTransport.GetConnectionInfo failed with {0}", (NetworkError)error);
                OnConnectionFailure(connectionType);
                yield break;
            }

            info.Connection = new NetworkConnection();
            info.Connection.Initialize(address, hostId, connectionId, m_Topology);
            info.Connection.SetHandlers(MessageHandlers);
            // Marked ready before the ranking check below. The check uses a strict '>', so this
            // slot never counts against itself.
            info.Ready = true;

            // The branch depends on whether some other connection already became primary.
            if (IsConnected)
            {
                if (m_AllowConnectionReplacement == false)
                    Debug.LogFormat("[CLIENT] Ready to replace {0} connection with {1}; waiting for server response", m_ConnectionType, connectionType);

                // Polls every 0.1 s of real time until AllowConnectionReplacement is called, so
                // the replacement happens only after the server has answered.
                while (m_AllowConnectionReplacement == false)
                    yield return new WaitForSecondsRealtime(0.1f);

                // Make sure that both clients replace at the same time
                bool anyBetterConnections = m_ConnectionInfos.Any(x => {
                    // Example: the primary is Direct (2, ready) and a Punchthrough (1) connection
                    // arrives. 2 > 1, so the new connection is dropped. If the primary is Relay
                    // (0) and Direct (2) arrives, no ready type ranks above 2, so Direct replaces
                    // it.
                    return x.Value.Ready && x.Key > connectionType;
                });

                if (anyBetterConnections)
                {
                    Debug.LogFormat("[CLIENT] {0} connection to {1}:{2} was established but superior ({3}) connection already exists; disconnecting",
                        connectionType, address, port, m_ConnectionType);

                    // This keeps the host count limited to 3 connections per client max
                    info.Connection.Disconnect();
                    info.Connection.Dispose();
                    info.Connection = null;
                    info.Ready = false;
                    info.RemoveHost();

                    if (error != 0)
                        Debug.LogFormat("[CLIENT] {0} error while disconnecting {1} connection", (NetworkError)error, connectionType);
                }
                else
                {
                    Debug.LogFormat("[CLIENT] Replacing {0} connection with {1} connection", m_ConnectionType, connectionType);
                    // The previous primary stays in its slot and is now polled by Update as a
                    // secondary connection.
                    m_ConnectionType = connectionType;
                    info.Connection.InvokeHandlerNoData((short)CustomMsgType.ConnectSecondary);
                }
            }
            else
            {
                Debug.LogFormat("[CLIENT] {0} primary connection to {1}:{2} was established", connectionType, address, port);
                // The first successful connection of any type becomes primary without waiting for
                // the replacement gate.
                m_ConnectionType = connectionType;
                m_ConnectionState = ConnectionState.Connected;
                info.Connection.InvokeHandlerNoData(MsgType.Connect);
            }
            // Clearing Process marks this attempt as finished, which OnConnectionFailure relies on
            // when deciding whether all attempts are done.
            info.Process = null;
        }

        /// <summary>
        /// Polls the new host every 0.1 s of real time. The counter adds 0.1 until it reaches 5, so
        /// there are roughly 50 rounds before the attempt is disconnected and reported as failed.
        /// </summary>
        private IEnumerator ReceiveConnectEvent(int hostId, int connectionId, ConnectionType connectionType)
        {
            Debug.LogFormat("[CLIENT] Starting connection timeout for {0} (hostId {1} connId {2})", connectionType, hostId, connectionId);

            float timeout = 0f;
            float frequency = 0.1f;
            while (timeout < 5f)
            {
                // Drains every queued event in each round. Only Nothing ends the round, so
                // unexpected events and errors are logged and reading goes on.
                while (true)
                {
                    byte error;
                    int _;
                    int __;
                    int ___;
                    var networkEvent = ReceiveFromHost(hostId, out _, out __, m_PreallocatedBuffer, m_PreallocatedBuffer.Length, out ___, out error);

                    if (networkEvent != NetworkEventType.ConnectEvent || error != 0)
                        Debug.LogFormat("[CLIENT] Connection for {0} (hostId {1} connId {2}) event {3} error {4}",
                            connectionType, hostId, connectionId, networkEvent, (NetworkError)error);

                    if (error == 0)
                    {
                        if (networkEvent == NetworkEventType.ConnectEvent)
                        {
                            Debug.LogFormat("[CLIENT] Connection success for {0} (hostId {1} connId {2})", connectionType, hostId, connectionId);
                            // Runs OnConnectionSuccess as a nested coroutine and ends polling, so
                            // the timeout no longer applies, even while that coroutine waits for
                            // the replacement gate.
                            yield return OnConnectionSuccess(hostId, connectionId, connectionType);
                            yield break;
                        }
                        if (networkEvent != NetworkEventType.Nothing)
                            Debug.LogFormat("[CLIENT] Expecting ConnectEvent but got {0}", networkEvent);
                    }
                    else
                    {
                        Debug.LogFormat("[CLIENT] {0} error while receiving {1}", (NetworkError)error, networkEvent);
                    }

                    if (networkEvent == NetworkEventType.Nothing)
                        break;
                }

                // effectively 'yield return null' but including error state above
                yield return new WaitForSecondsRealtime(frequency);
                timeout += frequency;
            }

            Debug.LogFormat("[CLIENT] Timeout finish for {0} (connection failure)", connectionType);
            byte disconnectError;
            // The disconnect error is not checked; failure handling follows either way.
            NetworkTransport.Disconnect(hostId, connectionId, out disconnectError);
            OnConnectionFailure(connectionType);
        }

        /// <summary>
        /// Frees this type's host and marks its attempt as finished. The whole client fails only
        /// when nothing is connected and no slot still has a running attempt.
        /// </summary>
        private void OnConnectionFailure(ConnectionType connType)
        {
            Debug.LogFormat("[CLIENT] Connection failure for {0}", connType);
            m_ConnectionInfos[connType].RemoveHost();
            m_ConnectionInfos[connType].Process = null;
            if (!IsConnected &&
                m_ConnectionInfos.All(x =>
                {
                    return x.Value.Process == null;
                })
            )
            {
                Debug.Log("[CLIENT] Connection failed (for all connection types)");
                if (m_Match != null)
                {
                    MatchMaker.DropConnection(m_Match.networkId, NodeID.Invalid, m_Match.domain, (success, info) => { });
                    m_Match = null;
                }
                m_ConnectionState = ConnectionState.Failure;
                Disconnect(DisconnectReason.ConnectionFailure);
                // Disconnect has already cleared this flag, so it stays false afterwards.
                m_AllowConnectionReplacement = false;
            }
        }

        /// <summary>
        /// Only the Direct slot gets a coroutine here. The state becomes Connecting before the
        /// coroutine starts, so IsConnected stays false until a ConnectEvent arrives.
        /// </summary>
        private void StartDirectConnection(string externalIP, string localIP, int port)
        {
            m_ConnectionState = ConnectionState.Connecting;
            m_ConnectionInfos[ConnectionType.Direct].Process = JobMaker.jobMaker.StartCoroutine(DirectConnect(externalIP, localIP, port));
        }

        /// <summary>
        /// Picks the address to dial, adds a transport host for the Direct slot, requests the
        /// connection, and hands over to ReceiveConnectEvent to wait for the result.
        /// </summary>
        private IEnumerator DirectConnect(string externalIP, string localIP, int port)
        {
            string connectIP = externalIP;

            // Try to connect to the LAN directly by checking if it has the same IP
            // as the external. This is literally how the Unity docs recommend doing it...
            // https://docs.unity3d.com/Manual/UNetMatchmaking.html
            if (localIP != "")
            {
                Debug.Log("[CLIENT] LAN detection. Waiting for IP finder to get local IP...");

                // We have to wait until the external ip is set for the same reason we
                // need it for the matchmaking.
                yield return m_IPFinder.GetExternalAddressAsync();
                if (m_IPFinder.GotExternalIP)
                    Debug.LogFormat("[CLIENT] Got local IP: {0}", m_IPFinder.ExternalIP);
                else
                    Debug.LogWarningFormat("[CLIENT] Couldn't get external IP from IP finder");

                // Matching public addresses means both ends sit behind the same router, so the
                // host's LAN address is dialed instead. If the lookup fails, the external address
                // is kept.
                if (m_IPFinder.GotExternalIP && m_IPFinder.ExternalIP == externalIP)
                {
                    Debug.Log("[CLIENT] Same external IP, switching to LAN connection");
                    connectIP = localIP;
                }
                else
                {
                    Debug.Log("[CLIENT] Different external IP, not a LAN connection");
                }
            }
            else
            {
                Debug.Log("[CLIENT] No local IP provided, skipping LAN detection");
            }

            var info = m_ConnectionInfos[ConnectionType.Direct];

            // Checked again here because this coroutine may resume after Disconnect or other code
            // has run.
            if (!NetworkTransport.IsStarted)
                NetworkTransport.Init();

            byte error;
            var hostId = info.AddHost(m_Topology, 0);
            var connId = NetworkTransport.Connect(hostId, connectIP, port, 0, out error);
            Debug.LogFormat("[CLIENT] Trying direct connection to {0}:{1}, hostId = {2}, connId = {3}", connectIP, port, hostId, connId);
            // An immediate Connect error fails the Direct attempt without waiting for the timeout.
            // The host added just above is removed by OnConnectionFailure.
            if (error != 0)
            {
                Debug.LogErrorFormat("[CLIENT] NetworkTransport.Connect failed with {0} (Direct)", (NetworkError)error);
                OnConnectionFailure(ConnectionType.Direct);
                yield break;
            }
            yield return ReceiveConnectEvent(hostId, connId, ConnectionType.Direct);
        }

        /// <summary>
        /// Lets a connection that is waiting in OnConnectionSuccess replace the current primary.
        /// The flag stays set until the next Disconnect.
        /// </summary>
        public void AllowConnectionReplacement()
        {
            m_AllowConnectionReplacement = true;
        }
    }
}
