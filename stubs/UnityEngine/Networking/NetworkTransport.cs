using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking.Types;

// Stand-in for Unity's low-level transport (NetworkTransport): real UDP between hosts on this
// machine's loopback address. A background thread, started by Init, takes in the datagrams and runs
// the timers of every host (see TransportHost), as ReceiveFromHost does for its host; the calls below
// queue and take events under one lock.
// Unity's relay service is gone: a host can't reach it, and the relay calls answer so.
namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        /// <summary>Longest wait of the background thread for a datagram before it runs the timers.</summary>
        private const int TickMilliseconds = 10;

        private static readonly object s_Lock = new object();
        private static readonly Dictionary<int, TransportHost> s_Hosts = new Dictionary<int, TransportHost>();
        private static int s_NextHostId;
        private static int s_OutgoingUserBytes;
        private static Thread s_Worker;

        public static bool IsStarted
        {
            get { lock (s_Lock) return s_Worker != null; }
        }

        public static void Init()
        {
            lock (s_Lock)
            {
                if (s_Worker != null)
                    return;
                s_Worker = new Thread(Work) { IsBackground = true, Name = "NetworkTransport" };
                s_Worker.Start();
            }
        }

        /// <summary>Removes every host, telling their peers, and stops the background thread.</summary>
        public static void Shutdown()
        {
            Thread worker;
            lock (s_Lock)
            {
                worker = s_Worker;
                s_Worker = null;
                foreach (var host in s_Hosts.Values)
                    host.Close();
                s_Hosts.Clear();
            }
            worker?.Join();
        }

        /// <summary>
        /// Binds a UDP socket on ip (default the loopback address) and port (0: any free port).
        /// Returns the host id, or -1 when the transport is not started or the socket can't be bound.
        /// </summary>
        public static int AddHost(HostTopology topology, int port = 0, string ip = null)
        {
            var address = IPAddress.Loopback;
            if (ip != null && !IPAddress.TryParse(ip, out address))
                return -1;
            lock (s_Lock)
            {
                if (s_Worker == null)
                    return -1;
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(address, port));
                }
                catch (SocketException)
                {
                    socket.Dispose();
                    return -1;
                }
                socket.Blocking = false;
                var hostId = s_NextHostId++;
                s_Hosts.Add(hostId, new TransportHost(socket, topology));
                return hostId;
            }
        }

        public static bool RemoveHost(int hostId)
        {
            lock (s_Lock)
            {
                if (!s_Hosts.Remove(hostId, out var host))
                    return false;
                host.Close();
                return true;
            }
        }

        /// <summary>
        /// Starts a connection and returns its id; the ConnectEvent comes when the other side
        /// answers, a DisconnectEvent with Timeout when it never does.
        /// </summary>
        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out var host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                var remote = Resolve(address);
                if (remote == null)
                {
                    error = (byte)NetworkError.DNSFailure;
                    return 0;
                }
                var connectionId = host.Connect(new IPEndPoint(remote, port), out var result);
                error = (byte)result;
                return connectionId;
            }
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out var host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                var done = host.Disconnect(connectionId, out var result);
                error = (byte)result;
                return done;
            }
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out var host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return false;
                }
                var sent = host.Send(connectionId, channelId, buffer, size, out var result);
                error = (byte)result;
                if (sent)
                    s_OutgoingUserBytes += size;
                return sent;
            }
        }

        /// <summary>Takes the host's next event; Nothing when there is none.</summary>
        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out var host))
                {
                    connectionId = channelId = receivedSize = 0;
                    error = (byte)NetworkError.WrongHost;
                    return NetworkEventType.Nothing;
                }
                // What has come in is taken here too, not only when the background thread next runs.
                host.Poll();
                var eventType = host.Receive(out connectionId, out channelId, buffer, bufferSize, out receivedSize, out var result);
                error = (byte)result;
                return eventType;
            }
        }

        /// <summary>The peer's address and port; no relay network or node.</summary>
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            address = string.Empty;
            port = 0;
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            lock (s_Lock)
            {
                if (!s_Hosts.TryGetValue(hostId, out var host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return;
                }
                if (!host.TryGetRemote(connectionId, out var remote))
                {
                    error = (byte)NetworkError.WrongConnection;
                    return;
                }
                address = remote.Address.ToString();
                port = remote.Port;
                error = (byte)NetworkError.Ok;
            }
        }

        /// <summary>User bytes handed to Send since the process started.</summary>
        public static int GetOutgoingUserBytesCount()
        {
            lock (s_Lock)
                return s_OutgoingUserBytes;
        }

        /// <summary>The relay service can't be reached: Timeout.</summary>
        public static void ConnectAsNetworkHost(int hostId, string address, int port, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            error = (byte)(HasHost(hostId) ? NetworkError.Timeout : NetworkError.WrongHost);
        }

        /// <summary>No host is ever connected to the relay: WrongOperation.</summary>
        public static void DisconnectNetworkHost(int hostId, out byte error)
        {
            error = (byte)(HasHost(hostId) ? NetworkError.WrongOperation : NetworkError.WrongHost);
        }

        /// <summary>No host is ever connected to the relay: Nothing, with WrongOperation.</summary>
        public static NetworkEventType ReceiveRelayEventFromHost(int hostId, out byte error)
        {
            error = (byte)(HasHost(hostId) ? NetworkError.WrongOperation : NetworkError.WrongHost);
            return NetworkEventType.Nothing;
        }

        private static bool HasHost(int hostId)
        {
            lock (s_Lock)
                return s_Hosts.ContainsKey(hostId);
        }

        /// <summary>An IPv4 address, or null when the text names none.</summary>
        private static IPAddress Resolve(string address)
        {
            if (string.IsNullOrEmpty(address))
                return null;
            if (!IPAddress.TryParse(address, out var ip))
            {
                try
                {
                    ip = Dns.GetHostAddresses(address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
            if (ip != null && ip.IsIPv4MappedToIPv6)
                ip = ip.MapToIPv4();
            return ip != null && ip.AddressFamily == AddressFamily.InterNetwork ? ip : null;
        }

        private static void Work()
        {
            var me = Thread.CurrentThread;
            var sockets = new List<Socket>();
            while (true)
            {
                sockets.Clear();
                lock (s_Lock)
                {
                    if (s_Worker != me)
                        return;
                    sockets.AddRange(s_Hosts.Values.Select(h => h.Socket));
                }
                if (sockets.Count == 0)
                {
                    Thread.Sleep(TickMilliseconds);
                }
                else
                {
                    try
                    {
                        Socket.Select(sockets, null, null, TickMilliseconds * 1000);
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                    catch (SocketException)
                    {
                    }
                }
                lock (s_Lock)
                {
                    if (s_Worker != me)
                        return;
                    foreach (var host in s_Hosts.Values)
                        host.Poll();
                }
            }
        }
    }
}
