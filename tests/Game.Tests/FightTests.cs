using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // Fights, played through the start's input: the creature of the start tile sees the player, comes and bites; the
    // player aims at it and hits it (it bites back, and flees when hurt) until it dies, drops its loot and is removed;
    // after its tile's respawn interval it is back.
    public class FightTests
    {
        const string Crab = "MutantCrab(Clone)";

        // A new game with Anna, the tutorial skipped, the HUD shown.
        internal static Player NewGameSkippingTheTutorial()
        {
            NewGameTests.HostNewGame();
            Do("dclick Anna");
            NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            World world = UnityEngine.Object.FindObjectOfType<World>();
            NewGameTests.Until(() => world.Generated && Shown("SkipButton"));
            Do("dclick SkipButton");
            return Player.Players.Single();
        }

        // What `look` prints: the player's line, then a line per object ("name at (x, y, z) health h").
        internal static string[] Look()
        {
            TextWriter old = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try
            {
                Program.Command("look");
            }
            finally
            {
                Console.SetOut(old);
            }
            return text.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
        }

        // The position that a line of `look` gives.
        internal static Vector3 At(string line)
        {
            string[] xyz = line.Substring(line.IndexOf(" at (") + 5).Split(')')[0].Split(", ");
            return new Vector3(Parse(xyz[0]), Parse(xyz[1]), Parse(xyz[2]));
        }

        static float Parse(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Walks towards the point with the keys held for a moment: W/S along z, D/A along x.
        internal static void StepTowards(Vector3 from, Vector3 to)
        {
            Vector3 way = to - from;
            string[] keys = { Math.Abs(way.z) > 0.5f ? (way.z > 0 ? "W" : "S") : null, Math.Abs(way.x) > 0.5f ? (way.x > 0 ? "D" : "A") : null };
            foreach (string key in keys.Where(k => k != null))
                Program.Command("hold " + key);
            Program.Frames(10);
            foreach (string key in keys.Where(k => k != null))
                Program.Command("release " + key);
        }

        [Fact]
        public void TheCreatureBitesThePlayerWhoKillsItForItsLootAndItComesBack()
        {
            using var home = new TempHome();
            Player player = NewGameSkippingTheTutorial();

            // The start tile's creature sees the player, comes and bites.
            NewGameTests.Until(() => player.Health.value < 100f);
            Creature crab = UnityEngine.Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
            Assert.Contains(Look(), l => l.StartsWith(Crab) && (At(l) - player.transform.position).magnitude < 3f);

            // The player aims at it and hits it until it dies (closing in when it runs).
            for (int i = 0; i < 300 && !crab.Dead; i++)
            {
                Vector3 target = crab.transform.position;
                if ((target - player.transform.position).magnitude > 1.8f)
                {
                    StepTowards(player.transform.position, target);
                    continue;
                }
                Program.Command(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", target.x, target.z));
                Do("key Mouse0");
                Program.Frames(20);
            }
            Assert.True(crab.Dead);
            Vector3 died = crab.transform.position;

            // Its loot falls on the ground beside it; its body goes.
            Program.Frames(8 * 60);
            string[] seen = Look();
            Assert.Contains(seen, l => l.StartsWith("RawMeat(Clone)") && (At(l) - died).magnitude < 3f);
            Assert.True(crab == null);

            // Its tile's respawner brings it back at the end of the third day from then.
            int crabs = UnityEngine.Object.FindObjectsOfType<Creature>().Length;
            var control = UnityEngine.Object.FindObjectOfType<DayNightControl>();
            var dayCounted = (Action<int>)typeof(DayNightControl).GetField("DayCounted", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            for (int day = 2; day <= 4; day++)
                dayCounted(day);
            Program.Frames(60);
            Assert.Equal(crabs + 1, UnityEngine.Object.FindObjectsOfType<Creature>().Length);
        }
    }
}
