/*
 * Represents a Steam peer as a NetworkConnection. It builds its own channel buffers and sends each
 * packet through Steam P2P, adding the byte count to the shared SteamNetStats. The server and the
 * client send on different Steam P2P channel numbers, chosen by the server flag.
 */
using System;
using System.Linq;
using Steamworks;
using UnityEngine.Networking;

namespace Transport
{
    public class SteamNetworkConnection : NetworkConnection
    {
        public readonly CSteamID ID;
        readonly bool m_Server;
        readonly SteamNetStats m_NetStats;

        public override bool isConnected { get { return true; } }

        public SteamNetworkConnection(CSteamID id, NetworkMessageHandlers handlers, bool server, SteamNetStats netStats)
        {
            ID = id;
            m_Server = server;
            m_NetStats = netStats;
            SetHandlers(handlers);

            // Allocates one buffer for each Channel value of zero or above; negative enum values
            // get no buffer.
            m_Channels = new ChannelBuffer[Enum.GetValues(typeof(Channel)).Cast<Channel>().Where(x => (int)x >= 0).Count()];
            for (Channel channel = Channel.ReliableSequenced; channel < (Channel)m_Channels.Length; channel++)
            {
                // Fragmented channels buffer up to 64000 bytes and the others 1200; reliable
                // channels get a maxDelay of 0.1 and unreliable ones 0.
                var size = ChannelUtils.IsFragmented(channel) ? 64000 : 1200;
                m_Channels[(int)channel] = new ChannelBuffer(this, size, (byte)channel, ChannelUtils.IsReliable(channel), ChannelUtils.IsSequenced(channel))
                {
                    maxDelay = (ChannelUtils.IsReliable(channel) ? 0.1f : 0f)
                };
            }
        }

        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            // Bytes are counted before the send, whether or not it succeeds.
            m_NetStats.AddBytes(numBytes);
            // The server side sends on P2P channel 1 and a client on channel 0.
            bool handled = SteamNetworking.SendP2PPacket(ID, bytes, (uint)numBytes, SteamNetworkingUtils.ChannelToSendType((Channel)channelId), m_Server ? 1 : 0);
            error = (byte)(handled ? 0 : 1);
            return handled;
        }

        public override void Disconnect()
        {
            // Disconnecting only sends a bodyless message of type 33 on channel 0; it closes
            // nothing locally.
            m_Writer.StartMessage(33);
            m_Writer.FinishMessage();
            byte dummyError;
            TransportSend(m_Writer.AsArraySegment().Array, m_Writer.AsArraySegment().Count, 0, out dummyError);
        }

        public override string ToString()
        {
            // Falls back to the raw Steam id when the persona name is null or empty.
            string friendName = SteamFriends.GetFriendPersonaName(ID);
            if (!string.IsNullOrEmpty(friendName))
            {
                return friendName;
            }
            
            return ID.ToString();
        }
    }
}
