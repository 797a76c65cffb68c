using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// Batches the framed messages of one channel of a connection into packets of at most
    /// bufferSize bytes. A packet goes out when the next message does not fit, when maxDelay
    /// has passed (CheckInternalBuffer), or at once when maxDelay is 0. A message larger than a
    /// packet is cut into MsgType.Fragment messages on a reliable sequenced channel and refused
    /// on any other. A reliable channel keeps the packets the transport refused and sends them
    /// first next time, up to MaxPendingPackets.
    /// </summary>
    public class ChannelBuffer
    {
        const int MaxPendingPackets = 16;

        /// <summary>
        /// Framing of a fragment: message size and type, state byte and piece length.
        /// </summary>
        const int FragmentHeaderSize = 9;

        static readonly NetworkWriter s_FragmentWriter = new NetworkWriter();

        readonly NetworkConnection m_Connection;
        readonly byte m_ChannelId;
        readonly int m_MaxPacketSize;
        readonly bool m_IsReliable;
        readonly bool m_AllowFragmentation;

        ChannelPacket m_CurrentPacket;
        readonly Queue<ChannelPacket> m_PendingPackets = new Queue<ChannelPacket>();
        float m_LastFlushTime;
        bool m_Overflowed;

        readonly NetworkWriter m_FragmentBuffer = new NetworkWriter();
        bool m_ReadingFragment;

        /// <summary>
        /// Seconds a message may wait in the current packet before CheckInternalBuffer sends it.
        /// </summary>
        public float maxDelay = 0.01f;

        public ChannelBuffer(NetworkConnection conn, int bufferSize, byte cid, bool isReliable, bool isSequenced)
        {
            m_Connection = conn;
            m_MaxPacketSize = bufferSize;
            m_ChannelId = cid;
            m_IsReliable = isReliable;
            m_AllowFragmentation = isReliable && isSequenced;
            m_CurrentPacket = new ChannelPacket(bufferSize);
        }

        public bool SendBytes(byte[] bytes, int bytesToSend)
        {
            if (bytesToSend > m_MaxPacketSize)
            {
                if (m_AllowFragmentation)
                    return SendFragmentBytes(bytes, bytesToSend);
                Debug.LogError("Message of " + bytesToSend + " bytes is larger than the packet size " + m_MaxPacketSize + " of channel " + m_ChannelId);
                return false;
            }

            if (!m_CurrentPacket.TryWrite(bytes, bytesToSend))
            {
                // Whether the full packet went out or was lost, the current packet is empty
                // afterwards, so the message fits.
                SendInternalBuffer();
                m_CurrentPacket.TryWrite(bytes, bytesToSend);
            }

            if (maxDelay == 0f)
                return SendInternalBuffer();
            return true;
        }

        bool SendFragmentBytes(byte[] bytes, int bytesToSend)
        {
            var pieceSize = m_MaxPacketSize - FragmentHeaderSize;
            for (int offset = 0; offset < bytesToSend; offset += pieceSize)
            {
                var piece = new byte[Math.Min(pieceSize, bytesToSend - offset)];
                Buffer.BlockCopy(bytes, offset, piece, 0, piece.Length);
                s_FragmentWriter.StartMessage(MsgType.Fragment);
                s_FragmentWriter.Write((byte)0);
                s_FragmentWriter.WriteBytesFull(piece);
                s_FragmentWriter.FinishMessage();
                if (!SendFragmentMessage())
                    return false;
            }
            s_FragmentWriter.StartMessage(MsgType.Fragment);
            s_FragmentWriter.Write((byte)1);
            s_FragmentWriter.FinishMessage();
            return SendFragmentMessage();
        }

        bool SendFragmentMessage()
        {
            var message = s_FragmentWriter.AsArraySegment();
            return SendBytes(message.Array, message.Count);
        }

        /// <summary>
        /// Takes the body of a Fragment message. Returns the whole message once its last piece
        /// has come, null before.
        /// </summary>
        public byte[] HandleFragment(NetworkReader reader)
        {
            if (reader.ReadByte() == 0)
            {
                if (!m_ReadingFragment)
                {
                    m_FragmentBuffer.SeekZero();
                    m_ReadingFragment = true;
                }
                var piece = reader.ReadBytesAndSize();
                m_FragmentBuffer.Write(piece, piece.Length);
                return null;
            }
            m_ReadingFragment = false;
            return m_FragmentBuffer.ToArray();
        }

        public void CheckInternalBuffer()
        {
            if (Time.realtimeSinceStartup - m_LastFlushTime > maxDelay && (!m_CurrentPacket.IsEmpty() || m_PendingPackets.Count > 0))
                SendInternalBuffer();
        }

        /// <summary>
        /// Sends the pending packets, then the current one. False when the current packet is
        /// lost: refused on an unreliable channel, or refused with the pending queue full.
        /// </summary>
        public bool SendInternalBuffer()
        {
            m_LastFlushTime = Time.realtimeSinceStartup;

            while (m_PendingPackets.Count > 0 && m_PendingPackets.Peek().SendToTransport(m_Connection, m_ChannelId))
                m_PendingPackets.Dequeue();

            if (m_CurrentPacket.IsEmpty())
                return true;

            if (m_PendingPackets.Count == 0 && m_CurrentPacket.SendToTransport(m_Connection, m_ChannelId))
            {
                m_CurrentPacket.Reset();
                return true;
            }

            if (!m_IsReliable)
            {
                m_CurrentPacket.Reset();
                return false;
            }

            if (m_PendingPackets.Count >= MaxPendingPackets)
            {
                if (!m_Overflowed)
                    Debug.LogError("ChannelBuffer of channel " + m_ChannelId + " reached its limit of " + MaxPendingPackets + " pending packets; packets are lost");
                m_Overflowed = true;
                m_CurrentPacket.Reset();
                return false;
            }

            m_PendingPackets.Enqueue(m_CurrentPacket);
            m_CurrentPacket = new ChannelPacket(m_MaxPacketSize);
            return true;
        }
    }

    /// <summary>
    /// The bytes of one packet. When a Compression is present and shrinks the packet, it is
    /// sent as a single CompressedMessage instead.
    /// </summary>
    class ChannelPacket : IChannelPacket
    {
        readonly byte[] m_Buffer;
        int m_Position;

        public ChannelPacket(int size)
        {
            m_Buffer = new byte[size];
        }

        public void Reset()
        {
            m_Position = 0;
        }

        public bool IsEmpty()
        {
            return m_Position == 0;
        }

        public bool TryWrite(byte[] bytes, int numBytes)
        {
            if (m_Position + numBytes > m_Buffer.Length)
                return false;
            Buffer.BlockCopy(bytes, 0, m_Buffer, m_Position, numBytes);
            m_Position += numBytes;
            return true;
        }

        public bool SendToTransport(NetworkConnection conn, int channelId)
        {
            var bytes = m_Buffer;
            var count = m_Position;
            var compression = Compression.Instance;
            if (compression != null && compression.Enabled)
            {
                var compressed = compression.Compress(m_Buffer, m_Position);
                if (compressed.Length + 4 < m_Position)
                {
                    var writer = new NetworkWriter();
                    writer.StartMessage(CustomMsgType.CompressedMessage);
                    writer.Write(compressed, compressed.Length);
                    writer.FinishMessage();
                    bytes = writer.AsArray();
                    count = (int)writer.Position;
                }
            }
            byte error;
            return conn.TransportSend(bytes, count, channelId, out error);
        }
    }
}
