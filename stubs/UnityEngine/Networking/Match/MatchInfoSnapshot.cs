using System.Collections.Generic;
using UnityEngine.Networking.Types;

// Stand-in for Unity's matchmaking MatchInfoSnapshot: one match of a listing, as it stood then.
namespace UnityEngine.Networking.Match
{
    public class MatchInfoSnapshot
    {
        public class MatchInfoDirectConnectSnapshot
        {
            public NodeID nodeId { get; internal set; }

            public string publicAddress { get; internal set; }

            public string privateAddress { get; internal set; }
        }

        public NetworkID networkId { get; internal set; }

        public NodeID hostNodeId { get; internal set; }

        public string name { get; internal set; }

        public int maxSize { get; internal set; }

        public int currentSize { get; internal set; }

        /// <summary>True when the match has a password.</summary>
        public bool isPrivate { get; internal set; }

        /// <summary>The members and the addresses they gave, the host first.</summary>
        public List<MatchInfoDirectConnectSnapshot> directConnectInfos { get; internal set; }
    }
}
