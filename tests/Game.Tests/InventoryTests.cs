using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The items that lie on the start tile, played through the start's input: picking up, dropping, equipping, the
    // spoilage of food, and death and respawn.
    public class InventoryTests
    {
        // What `look` prints.
        static string Look()
        {
            TextWriter old = Console.Out;
            var seen = new StringWriter();
            Console.SetOut(seen);
            try
            {
                Program.Command("look");
            }
            finally
            {
                Console.SetOut(old);
            }
            return seen.ToString();
        }

        // Walks with a key held until the condition holds.
        static void Walk(string key, Func<bool> until)
        {
            Program.Command("hold " + key);
            NewGameTests.Until(until);
            Program.Command("release " + key);
            Program.Frames(10);
        }

        [Fact]
        public void BerriesPickedUpWithSpaceFillASlotAndDroppedWithTRestOnTheGround()
        {
            using var home = new TempHome();
            Player player = PlayerTests.NewGameSkippingTheTutorial();
            Transform berries = UnityEngine.Object.FindObjectsOfType<ItemModel>().Single(m => m.id == "Berries").transform;
            Walk("W", () => player.transform.position.z >= berries.position.z - 0.5f);
            Walk("A", () => player.transform.position.x <= berries.position.x + 0.5f);

            Do("key Space");
            Assert.Contains("[InventorySlot(Clone)] (Berries)", Screen());
            Assert.DoesNotContain("Berries(Clone)", Look());

            int slot = Enumerable.Range(0, 8).First(i => player.Inventory.GetItem(i)?.id == "Berries") + 1;
            Do("key Alpha" + slot);
            Do("key T");
            Program.Frames(60);
            Assert.DoesNotContain("[InventorySlot(Clone)] (Berries)", Screen());
            // Dropped from the hand, the berries fall and rest on the ground (their box is 0.2 high).
            Assert.Matches(@"Berries\(Clone\) at \([0-9.]+, 0\.1, [0-9.]+\)", Look());
        }

        [Fact]
        public void TheKnifePickedUpIsEquippedInTheHandAndShownInTheEquipmentWindow()
        {
            using var home = new TempHome();
            Player player = PlayerTests.NewGameSkippingTheTutorial();
            Transform knife = UnityEngine.Object.FindObjectsOfType<ItemModel>().Single(m => m.id == "Knife").transform;
            Walk("W", () => player.transform.position.z >= knife.position.z - 0.5f);

            Do("key Space");
            Assert.Contains("in the hand: Knife (KnifeFake(Clone) under PalmRight)", Look());
            Assert.Equal("Knife", player.equipment.EquippedWeapon.id);

            Do("key V");
            Assert.Contains("[FirstWeaponSlotMain] (Knife)", Screen());
        }
    }
}
