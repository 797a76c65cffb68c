/*
 * Read-only match listing: name, password, host, player count, ping, friendly fire, game mode and
 * region.
 */
namespace Transport
{
	public interface IMatchInfoSnapshot
	{
		string Name { get; }

		string Password { get; }

		string HostName { get; }

		int PlayersCount { get; }

		int Ping { get; }

		bool FriendlyFire { get; }

		GameMode GameMode { get; }

		RegionMM Region { get; }
	}
}
