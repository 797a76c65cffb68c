/*
 * Nothing moves unless Poll is called. Reading the socket, retrying connect requests, dropping
 * peers that fall silent, acknowledging, resending and keep-alives all happen inside it. Receive
 * only hands out, one at a time, the events queued during Poll. Unity's transport does this work
 * on its own worker threads. Every connection takes its channels and timeouts from the topology's
 * default config, and the timeouts are compared with a millisecond tick count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

// Part of the stand-in for Unity's low-level transport (NetworkTransport): one host, a UDP socket
// on this machine, with its connections and the small protocol that hosts speak to each other.
// Every datagram starts with its kind and the token the connecting side drew for the connection.
// Reliable channels number their datagrams; the receiver takes only the next number, so repeats are
// dropped and order is kept, and acknowledges what it took; the sender keeps a window of datagrams
// in flight and sends them again while they go unacknowledged. A message larger than a datagram is
// split over several datagrams and joined again on the other side.
namespace UnityEngine.Networking
{
    internal class TransportHost
    {
        private const byte ConnectRequest = 1;
        private const byte ConnectAccept = 2;
        private const byte DisconnectNotice = 3;
        private const byte KeepAlive = 4;
        private const byte ReliableData = 5;
        private const byte UnreliableData = 6;
        private const byte Ack = 7;

        /// <summary>Kind and token.</summary>
        private const int HeaderSize = 5;
        /// <summary>Header, channel, sequence number and a flag marking the last piece of a message.</summary>
        private const int ReliableHeaderSize = HeaderSize + 6;
        /// <summary>Header and channel.</summary>
        private const int UnreliableHeaderSize = HeaderSize + 1;
        /// <summary>Reliable datagrams in flight per channel, so a burst does not overflow the peer's socket.</summary>
        private const int Window = 64;

        private enum State
        {
            Connecting,
            Connected,
            /// <summary>Disconnected by this side, still sending its unacknowledged data; gives no more events.</summary>
            Closing
        }

        private struct TransportEvent
        {
            public NetworkEventType Type;
            public int ConnectionId;
            public int ChannelId;
            public byte[] Data;
            public NetworkError Error;
        }

        private class Channel
        {
            public bool Reliable;
            public uint NextSequence;
            public readonly Queue<byte[]> Waiting = new Queue<byte[]>();
            public readonly List<byte[]> InFlight = new List<byte[]>();
            public long LastProgress;
            public uint Expected;
            public readonly MemoryStream Partial = new MemoryStream();
            public bool AckDue;
        }

        private class Connection
        {
            public int Id;
            public IPEndPoint Remote;
            public uint Token;
            public State State;
            public Channel[] Channels;
            public long LastHeard;
            public long LastSent;
            public long NextConnectRequest;
            public int ConnectRequests;

            public bool HasUnacknowledged { get { return Channels.Any(c => c.InFlight.Count > 0 || c.Waiting.Count > 0); } }
        }

        private static readonly System.Random s_Random = new System.Random();

        private readonly HostTopology m_Topology;
        private readonly Dictionary<int, Connection> m_Connections = new Dictionary<int, Connection>();
        private readonly Queue<TransportEvent> m_Events = new Queue<TransportEvent>();
        private readonly byte[] m_ReceiveBuffer = new byte[ushort.MaxValue];
        private int m_LastConnectionId;

        public TransportHost(Socket socket, HostTopology topology)
        {
            Socket = socket;
            m_Topology = topology;
        }

        public Socket Socket { get; private set; }

        private ConnectionConfig Config { get { return m_Topology.DefaultConfig; } }

        private static long Now { get { return Environment.TickCount64; } }

        private bool Full { get { return m_Connections.Values.Count(c => c.State != State.Closing) >= m_Topology.MaxDefaultConnections; } }

        public int Connect(IPEndPoint remote, out NetworkError error)
        {
            if (Full)
            {
                error = NetworkError.NoResources;
                return 0;
            }
            var conn = AddConnection(remote, (uint)s_Random.Next(1, int.MaxValue), State.Connecting);
            conn.ConnectRequests = 1;
            conn.NextConnectRequest = Now + Config.ConnectTimeout;
            SendControl(conn, ConnectRequest);
            error = NetworkError.Ok;
            return conn.Id;
        }

        public bool Disconnect(int connectionId, out NetworkError error)
        {
            if (!m_Connections.TryGetValue(connectionId, out var conn) || conn.State == State.Closing)
            {
                error = NetworkError.WrongConnection;
                return false;
            }
            if (conn.State == State.Connected && conn.HasUnacknowledged)
            {
                conn.State = State.Closing;
            }
            else
            {
                SendControl(conn, DisconnectNotice);
                m_Connections.Remove(connectionId);
            }
            error = NetworkError.Ok;
            return true;
        }

        public bool Send(int connectionId, int channelId, byte[] buffer, int size, out NetworkError error)
        {
            if (!m_Connections.TryGetValue(connectionId, out var conn) || conn.State != State.Connected)
            {
                error = NetworkError.WrongConnection;
                return false;
            }
            if (channelId < 0 || channelId >= conn.Channels.Length)
            {
                error = NetworkError.WrongChannel;
                return false;
            }
            var channel = conn.Channels[channelId];
            if (!channel.Reliable)
            {
                if (size > Config.PacketSize)
                {
                    error = NetworkError.MessageToLong;
                    return false;
                }
                var datagram = NewDatagram(UnreliableData, conn.Token, UnreliableHeaderSize + size);
                datagram[HeaderSize] = (byte)channelId;
                Buffer.BlockCopy(buffer, 0, datagram, UnreliableHeaderSize, size);
                SendRaw(conn, datagram);
                error = NetworkError.Ok;
                return true;
            }
            var pieceSize = Config.PacketSize;
            var offset = 0;
            do
            {
                var length = Math.Min(pieceSize, size - offset);
                var datagram = NewDatagram(ReliableData, conn.Token, ReliableHeaderSize + length);
                datagram[HeaderSize] = (byte)channelId;
                BitConverter.TryWriteBytes(datagram.AsSpan(HeaderSize + 1), channel.NextSequence++);
                datagram[HeaderSize + 5] = (byte)(offset + length == size ? 1 : 0);
                Buffer.BlockCopy(buffer, offset, datagram, ReliableHeaderSize, length);
                channel.Waiting.Enqueue(datagram);
                offset += length;
            } while (offset < size);
            Pump(conn, channel);
            error = NetworkError.Ok;
            return true;
        }

        /// <summary>
        /// A message larger than the buffer stays queued and is reported with MessageToLong and its
        /// size, so the caller can ask again with a larger buffer.
        /// </summary>
        public NetworkEventType Receive(out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out NetworkError error)
        {
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = NetworkError.Ok;
            if (m_Events.Count == 0)
                return NetworkEventType.Nothing;

            var e = m_Events.Peek();
            connectionId = e.ConnectionId;
            channelId = e.ChannelId;
            error = e.Error;
            if (e.Type == NetworkEventType.DataEvent)
            {
                receivedSize = e.Data.Length;
                if (receivedSize > Math.Min(bufferSize, buffer.Length))
                {
                    error = NetworkError.MessageToLong;
                    return e.Type;
                }
                Buffer.BlockCopy(e.Data, 0, buffer, 0, receivedSize);
            }
            m_Events.Dequeue();
            return e.Type;
        }

        public bool TryGetRemote(int connectionId, out IPEndPoint remote)
        {
            remote = null;
            if (!m_Connections.TryGetValue(connectionId, out var conn) || conn.State == State.Closing)
                return false;
            remote = conn.Remote;
            return true;
        }

        /// <summary>Tells every peer and closes the socket.</summary>
        public void Close()
        {
            foreach (var conn in m_Connections.Values)
                SendControl(conn, DisconnectNotice);
            m_Connections.Clear();
            Socket.Close();
        }

        /// <summary>Takes in what arrived, then runs the timers: connect requests, timeouts, acknowledgements, resends and keep-alives.</summary>
        public void Poll()
        {
            while (Socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = Socket.ReceiveFrom(m_ReceiveBuffer, ref from);
                }
                catch (SocketException)
                {
                    break;
                }
                HandleDatagram((IPEndPoint)from, m_ReceiveBuffer, length);
            }

            var now = Now;
            foreach (var conn in m_Connections.Values.ToList())
            {
                if (conn.State == State.Connecting)
                {
                    if (now < conn.NextConnectRequest)
                        continue;
                    if (conn.ConnectRequests >= Config.MaxConnectionAttempt)
                    {
                        Drop(conn, NetworkError.Timeout);
                        continue;
                    }
                    conn.ConnectRequests++;
                    conn.NextConnectRequest = now + Config.ConnectTimeout;
                    SendControl(conn, ConnectRequest);
                    continue;
                }

                if (now - conn.LastHeard > Config.DisconnectTimeout)
                {
                    Drop(conn, NetworkError.Timeout);
                    continue;
                }
                for (var i = 0; i < conn.Channels.Length; i++)
                {
                    var channel = conn.Channels[i];
                    if (channel.AckDue)
                    {
                        var ack = NewDatagram(Ack, conn.Token, HeaderSize + 5);
                        ack[HeaderSize] = (byte)i;
                        BitConverter.TryWriteBytes(ack.AsSpan(HeaderSize + 1), channel.Expected);
                        SendRaw(conn, ack);
                        channel.AckDue = false;
                    }
                    if (channel.InFlight.Count > 0 && now - channel.LastProgress > Config.ResendTimeout)
                    {
                        foreach (var datagram in channel.InFlight)
                            SendRaw(conn, datagram);
                        channel.LastProgress = now;
                    }
                }
                if (conn.State == State.Closing && !conn.HasUnacknowledged)
                {
                    SendControl(conn, DisconnectNotice);
                    m_Connections.Remove(conn.Id);
                    continue;
                }
                if (now - conn.LastSent > Config.PingTimeout)
                    SendControl(conn, KeepAlive);
            }
        }

        private void HandleDatagram(IPEndPoint from, byte[] datagram, int length)
        {
            if (length < HeaderSize)
                return;
            var kind = datagram[0];
            var token = BitConverter.ToUInt32(datagram, 1);
            var conn = m_Connections.Values.FirstOrDefault(c => c.Remote.Equals(from));
            if (kind == ConnectRequest)
            {
                HandleConnectRequest(conn, from, token);
                return;
            }
            if (conn == null || conn.Token != token)
            {
                // A peer still talking on a connection this side no longer has learns that it is gone.
                if (kind != DisconnectNotice)
                    SendRaw(from, NewDatagram(DisconnectNotice, token, HeaderSize));
                return;
            }

            conn.LastHeard = Now;
            switch (kind)
            {
                case ConnectAccept:
                    if (conn.State == State.Connecting)
                    {
                        conn.State = State.Connected;
                        Enqueue(NetworkEventType.ConnectEvent, conn.Id);
                    }
                    break;
                case DisconnectNotice:
                    Drop(conn, NetworkError.Ok);
                    break;
                case ReliableData:
                    if (conn.State == State.Connected && length >= ReliableHeaderSize && IsChannel(conn, datagram[HeaderSize], true))
                        TakeReliable(conn, datagram, length);
                    break;
                case UnreliableData:
                    if (conn.State == State.Connected && length >= UnreliableHeaderSize && IsChannel(conn, datagram[HeaderSize], false))
                        Enqueue(NetworkEventType.DataEvent, conn.Id, datagram[HeaderSize], datagram.AsSpan(UnreliableHeaderSize, length - UnreliableHeaderSize).ToArray());
                    break;
                case Ack:
                    if (conn.State != State.Connecting && length >= HeaderSize + 5 && IsChannel(conn, datagram[HeaderSize], true))
                        TakeAck(conn, conn.Channels[datagram[HeaderSize]], BitConverter.ToUInt32(datagram, HeaderSize + 1));
                    break;
            }
        }

        private void HandleConnectRequest(Connection conn, IPEndPoint from, uint token)
        {
            if (conn != null && conn.Token == token)
            {
                // The accept was lost: answer again.
                if (conn.State == State.Connected)
                    SendControl(conn, ConnectAccept);
                return;
            }
            // The peer started over: its old connection is gone.
            if (conn != null)
                Drop(conn, NetworkError.Ok);
            if (Full)
            {
                SendRaw(from, NewDatagram(DisconnectNotice, token, HeaderSize));
                return;
            }
            conn = AddConnection(from, token, State.Connected);
            Enqueue(NetworkEventType.ConnectEvent, conn.Id);
            SendControl(conn, ConnectAccept);
        }

        private void TakeReliable(Connection conn, byte[] datagram, int length)
        {
            var channelId = datagram[HeaderSize];
            var channel = conn.Channels[channelId];
            channel.AckDue = true;
            if (BitConverter.ToUInt32(datagram, HeaderSize + 1) != channel.Expected)
                return;
            channel.Expected++;
            channel.Partial.Write(datagram, ReliableHeaderSize, length - ReliableHeaderSize);
            if (datagram[HeaderSize + 5] == 0)
                return;
            Enqueue(NetworkEventType.DataEvent, conn.Id, channelId, channel.Partial.ToArray());
            channel.Partial.SetLength(0);
        }

        /// <summary>The acknowledgement carries the next sequence number the peer expects.</summary>
        private void TakeAck(Connection conn, Channel channel, uint expected)
        {
            var removed = channel.InFlight.RemoveAll(d => BitConverter.ToUInt32(d, HeaderSize + 1) < expected);
            if (removed == 0)
                return;
            channel.LastProgress = Now;
            Pump(conn, channel);
        }

        private void Pump(Connection conn, Channel channel)
        {
            while (channel.InFlight.Count < Window && channel.Waiting.Count > 0)
            {
                var datagram = channel.Waiting.Dequeue();
                if (channel.InFlight.Count == 0)
                    channel.LastProgress = Now;
                channel.InFlight.Add(datagram);
                SendRaw(conn, datagram);
            }
        }

        private Connection AddConnection(IPEndPoint remote, uint token, State state)
        {
            var conn = new Connection
            {
                Id = ++m_LastConnectionId,
                Remote = remote,
                Token = token,
                State = state,
                Channels = Enumerable.Range(0, Config.ChannelCount).Select(i => new Channel { Reliable = Config.GetChannel((byte)i) != QosType.Unreliable }).ToArray(),
                LastHeard = Now,
            };
            m_Connections.Add(conn.Id, conn);
            return conn;
        }

        /// <summary>Removes the connection; the user hears of it unless this side was already closing it.</summary>
        private void Drop(Connection conn, NetworkError error)
        {
            m_Connections.Remove(conn.Id);
            if (conn.State != State.Closing)
                Enqueue(NetworkEventType.DisconnectEvent, conn.Id, 0, null, error);
        }

        private bool IsChannel(Connection conn, int channelId, bool reliable)
        {
            return channelId < conn.Channels.Length && conn.Channels[channelId].Reliable == reliable;
        }

        private void Enqueue(NetworkEventType type, int connectionId, int channelId = 0, byte[] data = null, NetworkError error = NetworkError.Ok)
        {
            m_Events.Enqueue(new TransportEvent { Type = type, ConnectionId = connectionId, ChannelId = channelId, Data = data, Error = error });
        }

        private static byte[] NewDatagram(byte kind, uint token, int size)
        {
            var datagram = new byte[size];
            datagram[0] = kind;
            BitConverter.TryWriteBytes(datagram.AsSpan(1), token);
            return datagram;
        }

        private void SendControl(Connection conn, byte kind)
        {
            SendRaw(conn, NewDatagram(kind, conn.Token, HeaderSize));
        }

        private void SendRaw(Connection conn, byte[] datagram)
        {
            SendRaw(conn.Remote, datagram);
            conn.LastSent = Now;
        }

        /// <summary>A datagram the socket refuses is lost, as on the wire; reliable channels send it again.</summary>
        private void SendRaw(IPEndPoint remote, byte[] datagram)
        {
            try
            {
                Socket.SendTo(datagram, remote);
            }
            catch (SocketException)
            {
            }
        }
    }
}
