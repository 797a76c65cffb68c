using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// One peer of a client or server. Messages are framed (16-bit body size, 16-bit type, body),
    /// batched per channel by ChannelBuffer and handed to TransportSend; received packets go
    /// through TransportReceive, which calls the registered handler of each message in turn.
    /// </summary>
    public class NetworkConnection : IDisposable
    {
        public int hostId = -1;
        public int connectionId = -1;
        public string address;

        /// <summary>
        /// One buffer per channel id; null once disposed.
        /// </summary>
        protected ChannelBuffer[] m_Channels;

        /// <summary>
        /// Holds the message being framed by SendByChannel.
        /// </summary>
        protected NetworkWriter m_Writer = new NetworkWriter();

        NetworkMessageHandlers m_Handlers;

        public virtual bool isConnected { get { return hostId != -1; } }

        /// <summary>
        /// Sets up a connection of a NetworkTransport host: one ChannelBuffer per channel of the
        /// topology, with room for a packet, or for a reliable fragmented channel room for 128
        /// fragments.
        /// </summary>
        public void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;

            var config = hostTopology.DefaultConfig;
            m_Channels = new ChannelBuffer[config.ChannelCount];
            for (int i = 0; i < m_Channels.Length; i++)
            {
                var qos = config.GetChannel((byte)i);
                var reliable = qos != QosType.Unreliable;
                var size = qos == QosType.ReliableFragmentedSequenced ? config.FragmentSize * 128 : config.PacketSize;
                m_Channels[i] = new ChannelBuffer(this, size, (byte)i, reliable, reliable);
            }
        }

        public void SetHandlers(NetworkMessageHandlers handlers)
        {
            m_Handlers = handlers;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (!CheckChannel(channelId))
                return false;
            m_Writer.StartMessage(msgType);
            msg.Serialize(m_Writer);
            m_Writer.FinishMessage();
            var message = m_Writer.AsArraySegment();
            return m_Channels[channelId].SendBytes(message.Array, message.Count);
        }

        bool CheckChannel(int channelId)
        {
            if (m_Channels == null)
            {
                Debug.LogError("Connection " + connectionId + " has no channels (disposed or not initialized)");
                return false;
            }
            if (channelId < 0 || channelId >= m_Channels.Length)
            {
                Debug.LogError("Invalid channel " + channelId + " on connection " + connectionId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the batched packets of every channel whose delay has passed.
        /// </summary>
        public void FlushChannels()
        {
            if (m_Channels == null)
                return;
            foreach (var channel in m_Channels)
                channel.CheckInternalBuffer();
        }

        public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            return NetworkTransport.Send(hostId, connectionId, channelId, bytes, numBytes, out error);
        }

        /// <summary>
        /// Handles every message of a received packet. A message with no handler is logged and
        /// ends the packet; a size running past the packet throws IndexOutOfRangeException.
        /// </summary>
        public void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            var reader = new NetworkReader(bytes);
            while (reader.Position < numBytes)
            {
                var size = (int)reader.ReadUInt32();
                var msgType = reader.ReadInt16();
                if (reader.Position + size > numBytes)
                    throw new IndexOutOfRangeException("Message " + msgType + " of " + size + " bytes runs past the packet end " + numBytes);
                var msgReader = new NetworkReader(reader.ReadBytes(size));
                if (!InvokeHandler(msgType, msgReader, channelId))
                {
                    Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                    break;
                }
            }
        }

        /// <summary>
        /// False when the type has no handler.
        /// </summary>
        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            var handler = m_Handlers != null ? m_Handlers.GetHandler(msgType) : null;
            if (handler == null)
                return false;
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
            return true;
        }

        /// <summary>
        /// Raises a message that carries no body, such as Connect or Disconnect; its reader is
        /// null.
        /// </summary>
        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, null, 0);
        }

        /// <summary>
        /// Handler of MsgType.Fragment: collects the pieces of a message that was larger than a
        /// packet and, after the last, handles the whole message.
        /// </summary>
        public static void OnFragment(NetworkMessage netMsg)
        {
            netMsg.conn.HandleFragment(netMsg.reader, netMsg.channelId);
        }

        void HandleFragment(NetworkReader reader, int channelId)
        {
            if (!CheckChannel(channelId))
                return;
            var message = m_Channels[channelId].HandleFragment(reader);
            if (message != null)
                TransportReceive(message, message.Length, channelId);
        }

        /// <summary>
        /// Handler of CustomMsgType.CompressedMessage: its body is a whole packet compressed by
        /// ChannelBuffer, which is decompressed and handled like a received packet.
        /// </summary>
        public static void OnCompressedMessage(NetworkMessage netMsg)
        {
            if (Compression.Instance == null)
                throw new InvalidOperationException("Received a compressed message but there is no Compression to decompress it");
            var compressed = netMsg.reader.ReadBytes((int)(netMsg.reader.Length - netMsg.reader.Position));
            var packet = Compression.Instance.Decompress(compressed, compressed.Length);
            netMsg.conn.TransportReceive(packet, packet.Length, netMsg.channelId);
        }

        public virtual void Disconnect()
        {
            if (hostId == -1)
                return;
            byte error;
            NetworkTransport.Disconnect(hostId, connectionId, out error);
        }

        /// <summary>
        /// Drops the channel buffers with whatever they still hold. The handlers stay, so a
        /// Disconnect handler may still be raised on a disposed connection.
        /// </summary>
        public void Dispose()
        {
            m_Channels = null;
        }

        public override string ToString()
        {
            return string.Format("hostId: {0} connectionId: {1} address: {2}", hostId, connectionId, address);
        }
    }
}
