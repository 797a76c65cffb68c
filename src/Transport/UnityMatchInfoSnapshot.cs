using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace Transport
{
    /// <summary>
    /// The listing of a Unity matchmaking match. Its name is "name|guid" (see TransportUtility)
    /// and its first direct-connect entry holds the host's external and internal addresses. The
    /// service keeps no password, host name, mode, region or ping: those read as empty or
    /// default, and the password is checked by the service on joining.
    /// </summary>
    public class UnityMatchInfoSnapshot : IMatchInfoSnapshot
    {
        public NetworkID NetworkID { get; }
        public ulong GUID { get; }
        public string ExternalIP { get; }
        public string InternalIP { get; }

        public string Name { get; }
        public string Password => "";
        public string HostName => "";
        public int PlayersCount { get; }
        public int Ping => 0;
        public bool FriendlyFire => false;
        public GameMode GameMode => default(GameMode);
        public RegionMM Region => default(RegionMM);

        public UnityMatchInfoSnapshot(MatchInfoSnapshot match)
        {
            string name;
            ulong guid;
            TransportUtility.StripGuidFromMatchName(match.name, out name, out guid);
            Name = name;
            GUID = guid;
            NetworkID = match.networkId;
            PlayersCount = match.currentSize;

            var direct = match.directConnectInfos != null && match.directConnectInfos.Count > 0 ? match.directConnectInfos[0] : null;
            ExternalIP = direct != null ? direct.publicAddress : "";
            InternalIP = direct != null ? direct.privateAddress : "";
        }
    }
}
