/*
 * Maps transport channels to Steam P2P send types and sends the buffered bytes of a NetworkWriter
 * to a single Steam peer.
 */
using System;
using Steamworks;

namespace Transport
{
    public static class SteamNetworkingUtils
    {
        public static EP2PSend ChannelToSendType(Channel ch)
        {
            // Unreliable maps to unreliable-no-delay and both sequenced reliable channels map to
            // reliable; any other channel throws ArgumentException.
            switch (ch)
            {
                case Channel.Unreliable:
                    return EP2PSend.k_EP2PSendUnreliableNoDelay;
                case Channel.ReliableSequenced:
                case Channel.ReliableFragmentedSequenced:
                    return EP2PSend.k_EP2PSendReliable;
                default:
                    throw new ArgumentException(string.Format("Invalid channel ({0})!", ch));
            }
        }

        public static bool SendP2PPacket(CSteamID receiver, NetworkWriter writer, EP2PSend sendType, int channel = 0)
        {
            // Sends only the first Count bytes of the writer's backing array, not the whole array.
            return SteamNetworking.SendP2PPacket(receiver, writer.AsArraySegment().Array, (uint)writer.AsArraySegment().Count, sendType, channel);
        }

        public static bool SendP2PPacket(CSteamID receiver, NetworkWriter writer, Channel ch, int channel = 0)
        {
            return SendP2PPacket(receiver, writer, ChannelToSendType(ch), channel);
        }
    }
}
