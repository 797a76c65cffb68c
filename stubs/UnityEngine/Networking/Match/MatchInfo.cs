using UnityEngine.Networking.Types;

// Stand-in for Unity's matchmaking MatchInfo: what a created or joined match tells its member.
namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        internal MatchInfo(string address, int port, int domain, NetworkID networkId, NodeID nodeId)
        {
            this.address = address;
            this.port = port;
            this.domain = domain;
            this.networkId = networkId;
            this.nodeId = nodeId;
        }

        /// <summary>The address the host gave when it created the match.</summary>
        public string address { get; private set; }

        /// <summary>0: the service never learns the host's port.</summary>
        public int port { get; private set; }

        public int domain { get; private set; }

        public NetworkID networkId { get; private set; }

        /// <summary>This member's node in the match.</summary>
        public NodeID nodeId { get; private set; }
    }
}
