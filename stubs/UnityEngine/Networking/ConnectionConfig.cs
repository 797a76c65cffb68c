using System.Collections.Generic;

// Stand-in for Unity's networking ConnectionConfig: the channels and sizes and timeouts of a
// transport connection, with Unity's defaults.
namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        private readonly List<QosType> m_Channels = new List<QosType>();

        /// <summary>Largest message of an unreliable channel, and largest piece of a reliable message, in bytes.</summary>
        public ushort PacketSize { get; set; } = 1440;
        /// <summary>Size of a fragment of a message on a fragmented channel, in bytes.</summary>
        public ushort FragmentSize { get; set; } = 500;
        /// <summary>Milliseconds between two connect requests.</summary>
        public uint ConnectTimeout { get; set; } = 2000;
        /// <summary>Connect requests sent before the attempt fails.</summary>
        public byte MaxConnectionAttempt { get; set; } = 10;
        /// <summary>Milliseconds without a datagram from the peer before it counts as gone.</summary>
        public uint DisconnectTimeout { get; set; } = 2000;
        /// <summary>Milliseconds of silence after which a keep-alive datagram is sent.</summary>
        public uint PingTimeout { get; set; } = 500;
        /// <summary>Milliseconds without an acknowledgement before reliable datagrams are sent again.</summary>
        public uint ResendTimeout { get; set; } = 1200;

        public int ChannelCount { get { return m_Channels.Count; } }

        /// <summary>Returns the new channel's id.</summary>
        public byte AddChannel(QosType value)
        {
            m_Channels.Add(value);
            return (byte)(m_Channels.Count - 1);
        }

        public QosType GetChannel(byte idx)
        {
            return m_Channels[idx];
        }
    }
}
