/*
 * Builds UNet servers and clients from a shared topology, which CreateTopology makes for each
 * call. Channels are added in Channel enum order, starting at ReliableSequenced and stopping when
 * the enum value reaches the map's count of three. Each value is converted to its QosType through
 * the map. The net stats argument is ignored; CreateNetStats returns a new UnityNetStats object.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Transport
{
    public class UnityServerClientCreator : ServerClientCreator
    {
        static Dictionary<Channel, QosType> s_ChannelMap = new Dictionary<Channel, QosType>
        {
            { Channel.ReliableSequenced, QosType.ReliableSequenced },
            { Channel.ReliableFragmentedSequenced, QosType.ReliableFragmentedSequenced },
            { Channel.Unreliable, QosType.Unreliable },
        };

        HostTopology CreateTopology()
        {
            var config = new ConnectionConfig();
            for (var channel = Channel.ReliableSequenced; (int)channel < s_ChannelMap.Count; channel++)
            {
                // A Channel value between ReliableSequenced and the map's count that has no entry
                // in the map throws KeyNotFoundException.
                config.AddChannel(s_ChannelMap[channel]);
            }
            // The second argument sets the host's default maximum of 8 connections.
            return new HostTopology(config, 8);
        }

        public override INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats unused)
        {
            return new NetworkServerWithPunchthrough(new NetworkServerWithPunchthrough.Config(handlers, CreateTopology(), locator));
        }

        public override INetworkClient CreateClient(NetworkMessageHandlers handlers, PregameServiceLocator locator, INetStats unused)
        {
            return new NetworkClientWithPunchthrough(new NetworkClientWithPunchthrough.Config(handlers, CreateTopology(), locator));
        }

        public override INetStats CreateNetStats()
        {
            return new UnityNetStats();
        }
    }
}
