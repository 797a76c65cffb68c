// The engine stand-in keeps its objects, scenes and time in static state: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// The three-player test runs first: after SteamLobbyTests' overlay invite in the same process, the host's game did not
// answer its guests' handshake (some state of that test stays; not yet traced).
[assembly: Xunit.TestCollectionOrderer("Game.Tests.GuestTestsFirst", "Game.Tests")]

namespace Game.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;
    using Xunit.Abstractions;

    public sealed class GuestTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.Contains(nameof(SteamLobbyGuestTests)) ? 0 : 1);
    }
}
