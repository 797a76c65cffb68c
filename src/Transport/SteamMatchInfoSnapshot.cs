using Steamworks;

namespace Transport
{
    /// <summary>
    /// The listing of a Steam lobby as read from its lobby data, with the ping measured to its
    /// host.
    /// </summary>
    public class SteamMatchInfoSnapshot : IMatchInfoSnapshot
    {
        public CSteamID LobbyID { get; }
        public string Name { get; }
        public string Password { get; }
        public string HostName { get; }
        public int PlayersCount { get; }
        public bool FriendlyFire { get; }
        public GameMode GameMode { get; }
        public RegionMM Region { get; }
        public int Ping { get; }

        public SteamMatchInfoSnapshot(CSteamID lobbyID, string name, string password, string hostName, int playersCount,
            bool friendlyFire, GameMode gameMode, RegionMM region, int ping)
        {
            LobbyID = lobbyID;
            Name = name;
            Password = password;
            HostName = hostName;
            PlayersCount = playersCount;
            FriendlyFire = friendlyFire;
            GameMode = gameMode;
            Region = region;
            Ping = ping;
        }
    }
}
