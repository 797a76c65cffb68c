/*
 * Matches live in the static list, so every NetworkMatch in the process finds what another one
 * created. Each component's own dictionary remembers its node in each match, which lets
 * DropConnection fall back to that node. Unity's NetworkMatch returns a Coroutine from these calls
 * and answers once the service replies. These return nothing and have already called back by then.
 * The elo score arguments are never read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Types;

// Stand-in for Unity's matchmaking client (NetworkMatch). Unity's matchmaking service is gone: the
// matches created in this process are kept here, shared by every NetworkMatch, and each call answers
// through its callback before it returns.
namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);

        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        private class KeptMatch
        {
            public NetworkID Id;
            public string Name;
            public uint Size;
            public bool Advertise;
            public string Password;
            public int Domain;
            public NodeID HostNode;
            public ushort LastNode;
            public readonly List<MatchInfoSnapshot.MatchInfoDirectConnectSnapshot> Members = new List<MatchInfoSnapshot.MatchInfoDirectConnectSnapshot>();

            public NodeID AddMember(string publicAddress, string privateAddress)
            {
                var node = (NodeID)(++LastNode);
                Members.Add(new MatchInfoSnapshot.MatchInfoDirectConnectSnapshot { nodeId = node, publicAddress = publicAddress, privateAddress = privateAddress });
                return node;
            }

            public MatchInfo InfoFor(NodeID node)
            {
                return new MatchInfo(Members[0].publicAddress, 0, Domain, Id, node);
            }
        }

        private static readonly List<KeptMatch> s_Matches = new List<KeptMatch>();
        private static ulong s_LastNetworkId;

        /// <summary>The node this component holds in each match it created or joined.</summary>
        private readonly Dictionary<NetworkID, NodeID> m_Nodes = new Dictionary<NetworkID, NodeID>();

        /// <summary>The creator becomes the match's first member, its host.</summary>
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var match = new KeptMatch
            {
                Id = (NetworkID)(++s_LastNetworkId),
                Name = matchName,
                Size = matchSize,
                Advertise = matchAdvertise,
                Password = matchPassword ?? string.Empty,
                Domain = requestDomain,
            };
            match.HostNode = match.AddMember(publicClientAddress, privateClientAddress);
            s_Matches.Add(match);
            m_Nodes[match.Id] = match.HostNode;
            callback(true, string.Empty, match.InfoFor(match.HostNode));
        }

        /// <summary>The advertised matches of the domain whose name holds the filter, one page of them.</summary>
        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            var page = s_Matches
                .Where(m => m.Advertise && m.Domain == requestDomain && m.Name.Contains(matchNameFilter ?? string.Empty))
                .Where(m => !filterOutPrivateMatchesFromResults || m.Password.Length == 0)
                .Skip(startPageNumber * resultPageSize)
                .Take(resultPageSize)
                .Select(m => new MatchInfoSnapshot
                {
                    networkId = m.Id,
                    hostNodeId = m.HostNode,
                    name = m.Name,
                    maxSize = (int)m.Size,
                    currentSize = m.Members.Count,
                    isPrivate = m.Password.Length > 0,
                    directConnectInfos = m.Members.Select(x => new MatchInfoSnapshot.MatchInfoDirectConnectSnapshot { nodeId = x.nodeId, publicAddress = x.publicAddress, privateAddress = x.privateAddress }).ToList(),
                })
                .ToList();
            callback(true, string.Empty, page);
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            var match = Find(netId, requestDomain);
            if (match == null)
            {
                callback(false, "Match not found", null);
                return;
            }
            if (match.Password != (matchPassword ?? string.Empty))
            {
                callback(false, "Wrong password", null);
                return;
            }
            if (match.Members.Count >= match.Size)
            {
                callback(false, "Match is full", null);
                return;
            }
            var node = match.AddMember(publicClientAddress, privateClientAddress);
            m_Nodes[netId] = node;
            callback(true, string.Empty, match.InfoFor(node));
        }

        /// <summary>
        /// Takes the node out of the match; NodeID.Invalid means this component's own node. The host
        /// leaving ends the match.
        /// </summary>
        public void DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
        {
            var match = Find(netId, requestDomain);
            if (dropNodeId == NodeID.Invalid)
                m_Nodes.TryGetValue(netId, out dropNodeId);
            if (match == null || match.Members.RemoveAll(m => m.nodeId == dropNodeId) == 0)
            {
                callback(false, "Node not found in match");
                return;
            }
            if (m_Nodes.TryGetValue(netId, out var own) && own == dropNodeId)
                m_Nodes.Remove(netId);
            if (dropNodeId == match.HostNode)
                s_Matches.Remove(match);
            callback(true, string.Empty);
        }

        private static KeptMatch Find(NetworkID netId, int domain)
        {
            return s_Matches.FirstOrDefault(m => m.Id == netId && m.Domain == domain);
        }
    }
}
