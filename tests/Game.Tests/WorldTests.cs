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
        // A new game up to the spawned player (Anna), with the tiles around it and their objects in place; with
        // skipTutorial, the tutorial skipped (the choice that a new game offers first).
        static Player EnterWorld(bool skipTutorial = false) =>
            NewGameTests.EnterWorld(() => Object.FindObjectsOfType<WoodResource>().Length > 0, skipTutorial);

        static WoodResource TreeAt(Vector3 position) =>
            Object.FindObjectsOfType<WoodResource>().FirstOrDefault(t => (t.transform.position - position).sqrMagnitude < 1f);

        // Mouse0 aimed at a tree hits it with the bare hands (the aim takes the mouse off the toolbar that a click left
        // it on): each hit gives Wood, the last throws the bonus, and the tree falls and goes.
        [Fact]
        public void ChoppingATreeGivesWoodUntilItFallsAndGoes()
        {
            using (new TempHome())
            {
                Player player = EnterWorld(skipTutorial: true);
                // The first tree of the start tile stands 6 m east of the start place (619, 622).
                Vector3 place = new Vector3(625f, 0f, 622f);
                WoodResource tree = TreeAt(place);
                WalkTo(player, 624f, 622f);
                Do("dclick Journal");
                Do("key Escape");
                Do("aim 625 622");
                for (int hit = 0; hit < 15 && !tree.Dead; hit++)
                    Do("key Mouse0");
                Assert.True(tree.Dead);
                Assert.InRange(player.Inventory.GetTotalItemCount("Wood"), 3, 8);
                Until(() => TreeAt(place) == null, 15);
                Assert.Null(TreeAt(place));
            }
        }

        // A tree felled while the player's capsule reaches into its trunk falls where it stands: the trunk does not
        // climb onto the player's character controller, nor the player onto the trunk.
        [Fact]
        public void AFelledTreeTouchingThePlayerStaysOnTheGround()
        {
            using (new TempHome())
            {
                Player player = EnterWorld();
                // The trunk's capsule and the player's are 0.5 m in radius, their axes 0.9 m apart.
                player.transform.position = new Vector3(624.1f, 0f, 622f);
                WoodResource tree = TreeAt(new Vector3(625f, 0f, 622f));
                // The player's hits (each takes what it extracts, 1.2 to 1.9 of its 10) fell it.
                for (int hit = 0; hit < 20 && !tree.Dead; hit++)
                {
                    tree.CmdGetHit(player.UID, tree.transform.position + Vector3.up, 10f);
                    Host.Program.Frames(10);
                }
                Host.Program.Frames(60);
                Assert.True(tree.Dead);
                Assert.Equal(0f, tree.transform.position.y, 3);
                Assert.Equal(0f, player.transform.position.y, 3);
            }
        }

        // Walks the player with the keys (D/A east and west, then W/S north and south) until it is at (x, z).
        static void WalkTo(Player player, float x, float z)
        {
            Walk(() => player.transform.position.x, x, "D", "A");
            Walk(() => player.transform.position.z, z, "W", "S");
        }

        static void Walk(System.Func<float> at, float to, string up, string down)
        {
            string key = at() < to ? up : down;
            Host.Program.Command("hold " + key);
            for (int frame = 0; frame < 6000 && (key == up ? at() < to : at() > to); frame++)
                Host.Program.Frames(1);
            Host.Program.Command("release " + key);
            Host.Program.Frames(1);
        }

        // The hub's power supply starts its main generator, whose window turns the hub on (and with it the hub's
        // station); Space at the home tile's lever powers its station, Space at that station opens the transit window,
        // and calling the transit to the hub puts the player at the hub's station.
        [Fact]
        public void TransitTakesThePlayerFromTheHomeStationToThePoweredHub()
        {
            using (new TempHome())
            {
                Player player = EnterWorld(skipTutorial: true);
                var hub = Object.FindObjectOfType<HubDayCounter>();

                // The hub (tile (15, 12), centred at (775, 625)): the power supply at (771, 635), the generator at (775, 635).
                WalkTo(player, 771f, 630f);
                WalkTo(player, 771f, 633.8f);
                Do("key Space");
                var supply = Object.FindObjectOfType<Hub.HubPowerSuplyTerminal>();
                Assert.True(supply.State.Id == "PowerOn", "at " + player.transform.position + " second " + player.SecondActiveUsable + " " + supply.State.Id);
                WalkTo(player, 771f, 630f);
                WalkTo(player, 775f, 630f);
                WalkTo(player, 775f, 633.8f);
                Do("key Space");
                Assert.True(Screen().Contains("[ActivateButton] ACTIVATE"), "at " + player.transform.position + " second " + player.SecondActiveUsable + Screen());
                Do("dclick ActivateButton");
                Until(() => hub.Active);
                Assert.True(hub.Active);
                Do("key Escape");

                // The home tile's station (its lever at (645, 655), the station at (645, 658)).
                WalkTo(player, 645f, 653.8f);
                Do("key Space");
                WalkTo(player, 647f, 659.3f);
                WalkTo(player, 645f, 659.3f);
                Do("key Space");
                string screen = Screen();
                Assert.Contains("[Homing] YOU ARE HERE", screen);
                Assert.Contains("[Harrington] OFFLINE", screen);
                Do("dclick Hub");
                Do("dclick CallTransitButton");
                Until(() => (player.transform.position - new Vector3(785f, 1f, 631f)).magnitude < 0.5f);
                Assert.Equal(new Vector3(785f, 1f, 631f), player.transform.position);
            }
        }

        // Once the tutorial is skipped (which teaches the Map skill and opens the tiles around the start), a click on the
        // toolbar's Map button (or M) opens the map with the icons of the opened tiles and its legend; a right click on
        // the map marks the player's place there, which the MapController keeps and the minimap shows.
        [Fact]
        public void MapOpensOnMAndAMarkPlacedOnItShowsOnTheMinimap()
        {
            using (new TempHome())
            {
                Player player = EnterWorld(skipTutorial: true);
                Assert.Contains("[Map] M", Screen());
                Do("dclick Map");
                string map = Screen();
                Assert.Contains("[MapLegendLine(Clone)] Point of interest", map);
                Assert.Contains("ID: PointOfInterest, POS: (645.0, 1.0, 658.0)]", map);

                Do("rclick WorldMap 700 650");
                MapController maps = Object.FindObjectOfType<MapController>();
                Until(() => maps.GetCustomMarks().Any());
                Assert.Equal(new Vector3(700f, 0f, 650f), maps.GetMark(PlayerCharacter.Anna).Position);
                Do("key Escape");
                Assert.False(Shown("WorldMap"));
                Assert.Contains("ID: CustomMark, POS: (700.0, 0.0, 650.0)]", Screen());
                Do("key M");
                Assert.True(Shown("WorldMap"));
            }
        }

        // After day 3 the weather rolls for a blizzard each 40 hours (its chance here made certain): the Blizzard effect
        // lowers warmth, and when the blizzard clears the spawner (its roll made certain too) leaves its creature.
        [Fact]
        public void BlizzardAfterDayThreeLowersWarmthAndLeavesItsCreature()
        {
            using (new TempHome())
            {
                Player player = EnterWorld(skipTutorial: true);
                WeatherController weather = Object.FindObjectOfType<WeatherController>();
                weather.Data.Chance = 1f;
                typeof(BlizzardSpawner).GetField("probRegular", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(weather.GetComponent<BlizzardSpawner>(), 1f);
                DayNightControl clock = Object.FindObjectOfType<DayNightControl>();
                clock.AuthSetTime(3 * 120f + 1f);
                for (int frame = 0; frame < 2000 && weather.CurrentWeather != WeatherState.Blizzard; frame++)
                    Host.Program.Frames(1);
                Assert.Equal(WeatherState.Blizzard, weather.CurrentWeather);
                Assert.True(clock.DayCount > 3);
                Host.Program.Frames(30);
                Assert.True(player.HasEffect("Blizzard"));
                float warm = player.GetStat(StatType.Warm).value;
                Host.Program.Frames(5 * 60);
                Assert.True(warm - player.GetStat(StatType.Warm).value > 2f);

                for (int frame = 0; frame < 7000 && weather.CurrentWeather == WeatherState.Blizzard; frame++)
                    Host.Program.Frames(1);
                Assert.Equal(WeatherState.Clear, weather.CurrentWeather);
                Until(() => Object.FindObjectsOfType<Creature>().Any(c => c.id == "SmokeGuy"));
                Assert.Contains(Object.FindObjectsOfType<Creature>(), c => c.id == "SmokeGuy");
                Assert.False(player.HasEffect("Blizzard"));
            }
        }

        // Tiles stream in and out as the player walks: the hub's tree (local (-18, -18) of the tile centred at
        // (775, 625)) is not in the world at the start, and `look` shows it once the player has walked two tiles east;
        // the start tile's trees are gone from it then.
        [Fact]
        public void WalkingEastBringsTheHubTilesObjectsAndLeavesTheStartTiles()
        {
            using (new TempHome())
            {
                Player player = EnterWorld(skipTutorial: true);
                string start = Look(settle: true);
                Assert.Contains("Tree-1(Clone) at (625, 0, 622)", start);
                Assert.DoesNotContain("Hub-1(Clone)", start);
                Assert.Null(TreeAt(new Vector3(757f, 0f, 607f)));

                WalkTo(player, 730f, 622f);
                Until(() => TreeAt(new Vector3(757f, 0f, 607f)) != null);
                string east = Look(settle: true);
                Assert.Contains("Hub-1(Clone) at (775, 0, 625)", east);
                Assert.Contains("Tree-1(Clone) at (757, 0, 607)", east);
                Assert.Null(TreeAt(new Vector3(625f, 0f, 622f)));
            }
        }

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
                    Until(() => TreeAt(place) != null, 0.5);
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
