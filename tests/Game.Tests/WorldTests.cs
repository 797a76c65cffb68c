using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The world's own systems in a new game: the tiles' objects and their respawn, the night's cold.
    public class WorldTests
    {
        // A new game up to the spawned player (Anna), with the tiles around it and their objects in place.
        static Player EnterWorld()
        {
            HostNewGame();
            Do("dclick Anna");
            Until(() => Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            World world = Object.FindObjectOfType<World>();
            Until(() => world.Generated && Player.Players.Count > 0 && Player.Players[0].isActiveAndEnabled);
            Until(() => Object.FindObjectsOfType<WoodResource>().Length > 0);
            return Player.Players.Single();
        }

        // Runs frames until the condition holds or the seconds (of real time: the server and the client talk over the
        // loopback) have passed.
        static void Wait(System.Func<bool> condition, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                Host.Program.Frames(1);
                System.Threading.Thread.Sleep(1);
            }
        }

        static WoodResource TreeAt(Vector3 position) =>
            Object.FindObjectsOfType<WoodResource>().FirstOrDefault(t => (t.transform.position - position).sqrMagnitude < 1f);

        // A tree of the start tile that is gone comes back through the tile's Respawner (RespawnObjects, which the day's
        // end starts), by its daily probability.
        [Fact]
        public void GoneTreeRespawnsAtItsPlace()
        {
            using (new TempHome())
            {
                EnterWorld();
                TileTemplate start = Object.FindObjectsOfType<TileTemplate>().Single(t => t.id == "Start-2");
                Vector3 place = start.transform.TransformPoint(start.objects[0].localPosition);
                WoodResource tree = TreeAt(place);
                Assert.NotNull(tree);
                Assert.Equal(Host.WorldObjects.Tree, start.objects[0].id);

                tree.LocalClient.RequestDelete(tree.UID, null, true);
                Until(() => TreeAt(place) == null);
                Assert.Null(TreeAt(place));

                var respawner = start.GetComponent<Respawner>();
                for (int day = 0; day < 30 && TreeAt(place) == null; day++)
                {
                    respawner.StartCoroutine("RespawnObjects");
                    Wait(() => TreeAt(place) != null, 0.5);
                }
                Assert.NotNull(TreeAt(place));
                // The trees that stood stay single.
                Assert.Equal(start.objects.Count(o => o.id == Host.WorldObjects.Tree),
                    Object.FindObjectsOfType<WoodResource>().Count(t => start.objects.Any(o =>
                        (start.transform.TransformPoint(o.localPosition) - t.transform.position).sqrMagnitude < 1f)));
            }
        }

        // At 23:00 (the first day starts at 3:00) the night's cold comes: warmth falls by about its 0.2 a second beside the
        // character's own cold (0.1).
        [Fact]
        public void NightColdLowersWarmth()
        {
            using (new TempHome())
            {
                Player player = EnterWorld();
                DayNightControl clock = Object.FindObjectOfType<DayNightControl>();
                while (!player.HasEffect("NightCold") && clock.DayCount == 1)
                {
                    Assert.True(clock.WorldTimeHour < 23 && clock.WorldTimeHour >= 3);
                    Host.Program.Frames(30);
                }
                Assert.Equal(23, clock.WorldTimeHour);
                float warm = player.GetStat(StatType.Warm).value;
                Host.Program.Frames(10 * 60);
                Assert.InRange(warm - player.GetStat(StatType.Warm).value, 2f, 3.5f);
            }
        }
    }
}
