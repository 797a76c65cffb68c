using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The player in the world, played through the start's input: the skip-tutorial choice that a new game opens, the
    // HUD it shows, walking with a key held, and eating from the hot bar.
    public class PlayerTests
    {
        // The number that the screen shows after the named icon (a stat bar's value follows its icon).
        static int ValueAfter(string screen, string icon)
        {
            string[] lines = screen.Split('\n');
            return int.Parse(lines[System.Array.IndexOf(lines, "(" + icon + ")") + 1]);
        }

        [Fact]
        public void HeldKeyWalksThePlayerOnTheGround()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            Vector3 start = player.transform.position;

            Do("hold W");
            Program.Frames(60);
            Do("release W");

            Vector3 end = player.transform.position;
            // W walks forward (up the screen: +z) at the character's speed, and the tile's ground (its top at height 0)
            // holds the player up.
            Assert.True(end.z > start.z + 3f, "walked from " + start + " to " + end);
            Assert.Equal(0f, end.y, 2);
        }

        [Fact]
        public void HudShowsTheStatsAfterTheChoiceAndEatingFromTheHotBarFeeds()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            // The creatures are gone: a wolf of the tiles around may come and kill the player while it grows hungry.
            foreach (Creature creature in UnityEngine.Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            string screen = Screen();
            Assert.DoesNotContain("[SkipButton]", screen);
            int satiety = ValueAfter(screen, "Satiety");
            Assert.InRange(ValueAfter(screen, "Health"), 1, 100);
            Assert.InRange(ValueAfter(screen, "Warm"), 1, 100);
            Assert.Contains("[InventorySlot(Clone)] (EnergyBar)", screen);

            // Hunger: the Starvation effect takes satiety down as time passes.
            Program.Frames(1200);
            int hungry = ValueAfter(Screen(), "Satiety");
            Assert.True(hungry < satiety, satiety + " -> " + hungry);

            // The EnergyBar's slot chosen with its number key, then used: it is eaten.
            int slot = Enumerable.Range(0, 8).First(i => player.Inventory.GetItem(i)?.id == "EnergyBar") + 1;
            Do("key Alpha" + slot);
            Do("key F");
            screen = Screen();
            Assert.True(ValueAfter(screen, "Satiety") > hungry, hungry + " -> " + ValueAfter(screen, "Satiety"));
            Assert.DoesNotContain("[InventorySlot(Clone)] (EnergyBar)", screen);
            // Its effect's icon shows on the HUD until the effect ends.
            Assert.Contains("(EnergyBar)", screen);
            Program.Frames(120);
            Assert.DoesNotContain("(EnergyBar)", Screen());
        }
    }
}
