using System;
using System.Globalization;
using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The traps and the gear that the code handles by id: a trap crafted at the workshop, placed from the hot bar, catches
    // the creature that walks in with its effect; the hologram draws the creature's bites; the revolver picked up with
    // the world's box of ammunition (a full stack) shoots the creature; the flare gun fires a flare into the sky; the rad
    // can, used, gives its effect; the lighter lights a fire, the pouch adds a slot to the bag; a flashlight that runs out in
    // the other slot leaves that slot, not the hand.
    public class GearTests
    {
        static Creature Nearest(Player player) =>
            Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();

        // The hot bar's number key of the item's slot (0 when it is not there).
        static int SlotOf(Player player, string id) => Enumerable.Range(0, 8).FirstOrDefault(i => player.Inventory.GetItem(i)?.id == id, -1) + 1;

        static void Aim(Vector3 at) => Do(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", at.x, at.z));

        // The item chosen on the hot bar and used (F) shows its building's ghost at the aimed point (as near as it reaches
        // from the player); Mouse0 places it where it fits.
        static T PlaceFromHotBar<T>(Player player, string item, Vector3 towards) where T : Component
        {
            Do("key Alpha" + SlotOf(player, item));
            Do("key F");
            // The mouse turns from that way until the ghost shows that it fits (the workshop or the creature may stand
            // there).
            var ghost = Object.FindObjectsOfType<BrandNewUI.FakeBuildable>().First(g => g.gameObject.activeInHierarchy);
            for (int i = 0; i == 0 || i < 12 && !ghost.IsCorrect; i++)
                Aim(player.transform.position + Quaternion.Euler(0f, 30f * i, 0f) * towards);
            Do("key Mouse0");
            Until(() => Object.FindObjectsOfType<T>().Any(b => b.name == item + "Active(Clone)"));
            return Object.FindObjectsOfType<T>().First(b => b.name == item + "Active(Clone)");
        }

        [Fact]
        public void ATrapOfTheWorkshopCatchesTheCreatureWithItsEffectTheHologramDrawsItsBitesAndTheFlashlightRunsOut()
        {
            using var home = new TempHome();
            Player player = EnterWorld(skipTutorial: true);
            // The player is kept alive through the creature's bites; the wood, stone and iron are what it gathered, the hologram
            // what it found.
            player.ToggleGodeMode();
            Until(() => player.Skills.Learned("Build"));
            player.Inventory.AuthAdd(new Item("Wood", 6));
            player.Inventory.AuthAdd(new Item("Stone", 4));
            player.Inventory.AuthAdd(new Item("Iron", 1));
            player.Inventory.AuthAdd(new Item(GearObjects.Hologram, 1));

            // The workshop's window lists the traps among its recipes; a double click crafts the advanced trap.
            Building workshop = CraftTests.BuildFromMenu<Building>(player, "Workshop", 1.5f);
            Until(() => workshop.GetComponent<BuildingUsable>().IsEnabled);
            SideQuestTests2.UseAt(player, workshop);
            Until(() => Shown("WorkshopWindow(Clone)"));
            CraftTests.Craft("AdvancedTrap");
            Until(() => player.Inventory.GetTotalItemCount("AdvancedTrap") == 1);
            // The flashlight is crafted there too.
            CraftTests.Craft("FlashlightOn");
            Until(() => player.Inventory.GetTotalItemCount("FlashlightOn") == 1);
            player.Buildings.AuthCloseCurrentBuilding();

            // Away from the workshop (a creature that walks over it stands on it, out of its bite's reach), once the creature
            // has come to bite, the player places the hologram beside it and runs out of its sight, within the tiles around
            // (a jump into a tile not yet loaded stops every object until it is, the creature's bite and the hologram's
            // building with them): the creature bites the hologram until it goes.
            player.transform.position += (player.transform.position - workshop.transform.position).WithY(0f).normalized * 5f;
            Until(() => (Nearest(player).transform.position - player.transform.position).magnitude < 2.5f);
            Creature creature = Nearest(player);
            Vector3 way = (creature.transform.position - player.transform.position).WithY(0f).normalized;
            HologramTrap hologram = PlaceFromHotBar<HologramTrap>(player, GearObjects.Hologram, way * 1.5f);
            player.transform.position -= way * 20f;
            Until(() => hologram == null || hologram.Health.value < 30f);
            Until(() => hologram == null);
            Assert.True(hologram == null);

            // The player comes back and the creature bites again: the trap is placed on the far side of the player; armed
            // (3 s after it stands), the player goes on past it and the creature that follows walks in (or another that
            // the fight drew, first), caught with the trap's effect.
            player.transform.position = creature.transform.position - way * 3f;
            Until(() => (creature.transform.position - player.transform.position).magnitude < 2.5f);
            way = (player.transform.position - creature.transform.position).WithY(0f).normalized;
            Trap trap = PlaceFromHotBar<Trap>(player, "AdvancedTrap", way * 2f);
            // Built, it has taken the item.
            Until(() => player.Inventory.GetTotalItemCount("AdvancedTrap") == 0);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("AdvancedTrap"));
            Program.Frames(4 * 60);
            player.transform.position = trap.transform.position + way * 4f;
            Func<Creature> caught = () => Object.FindObjectsOfType<Creature>().FirstOrDefault(c => c.Effects.Any(e => e.Id == "AdvancedTrapActive"));
            Until(() => caught() != null);
            creature = caught();
            // It loses 20 of its health to the effect, or all that it has left if the fight had hurt it more.
            float below = Math.Max(creature.Health.value - 20f, 1f);
            Until(() => creature.Health.value < below);
            Assert.True(creature.Health.value < below);

            // The flashlight taken into the hand runs out of charge: the hand holds an empty one.
            Do("key Alpha" + SlotOf(player, "FlashlightOn"));
            Do("key F");
            Assert.Equal("FlashlightOn", player.equipment.EquippedWeapon.id);
            Until(() => player.equipment.EquippedWeapon.id == "FlashlightOff");
            Assert.Equal("FlashlightOff", player.equipment.EquippedWeapon.id);
        }

        [Fact]
        public void TheLighterPickedUpLightsAFireAndThePouchAddsASlotToTheBag()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Wood", 10));
            // Picked up, the lighter and the pouch go among the tools; the lighter is thought of, and lights a fire.
            InventoryTests.PickUp(player, "Lighter");
            Until(() => Screen().Contains("A lighter. Now I can make a fire anywhere."));
            Assert.Contains(player.equipment.Tools, t => t?.id == "Lighter");
            CraftTests.Light(player, CraftTests.BuildFromMenu<Burner>(player, "CampfireActive", 1.5f));
            Assert.DoesNotContain("[InventorySlot(Clone)] Alpha9", Screen());
            InventoryTests.PickUp(player, "Pouch");
            Until(() => Screen().Contains("[InventorySlot(Clone)] Alpha9"));
            Assert.Contains("[InventorySlot(Clone)] Alpha9", Screen());
        }

        [Fact]
        public void TheRevolverWithTheWorldsAmmoShootsTheCreatureTheFlareGunFiresAFlareAndTheRadCanGivesItsEffect()
        {
            using var home = new TempHome();
            Player player = EnterWorld(skipTutorial: true);

            // The revolver goes into the hand; the box of its ammunition becomes a full stack of cartridges.
            InventoryTests.PickUp(player, "Revolver");
            InventoryTests.PickUp(player, "RevolverAmmoEnvironment");
            Assert.Equal("Revolver", player.equipment.EquippedWeapon.id);
            Assert.Equal(12, (int)player.equipment.GetItem(ItemType.Arrow).Count);

            // The flare gun, used from the hot bar, fires its flare up into the open sky; the rad can gives its effect.
            Do("key Alpha" + InventoryTests.PickUp(player, "FlareGun"));
            Do("key F");
            Until(() => Look().Contains("FlareGunBullet(Clone)"));
            float height = FightTests.At(Look().Split('\n').First(l => l.Contains("FlareGunBullet(Clone)"))).y;
            Program.Frames(30);
            Assert.True(FightTests.At(Look().Split('\n').First(l => l.Contains("FlareGunBullet(Clone)"))).y > height);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("FlareGun"));
            Do("key Alpha" + InventoryTests.PickUp(player, "RadCan"));
            Do("key F");
            Assert.Contains("(RadCanHit)", Screen());

            // Held right button aims at the creature that came to bite; a left click shoots a cartridge that hurts it.
            Until(() => player.Health.value < 100f);
            Creature creature = Nearest(player);
            float health = creature.Health.value;
            FightTests.Shoot(player, creature);
            Assert.True(creature.Health.value < health, "health " + creature.Health.value);
            Assert.Equal(11, (int)player.equipment.GetItem(ItemType.Arrow).Count);
        }

        [Fact]
        public void TheFlashlightThatRunsOutInTheOtherSlotLeavesItAndTheKnifeStaysInTheHand()
        {
            using var home = new TempHome();
            Player player = EnterWorld(skipTutorial: true);
            // The knife picked up goes into the hand, the flashlight found after it into the other slot.
            InventoryTests.PickUp(player, "Knife");
            player.AuthPickup(new Item("FlashlightOn", 1));
            Assert.Equal("FlashlightOn", player.equipment.SecondWeapon.id);

            // Its charge run out, the flashlight leaves its own slot for a spent one, and the knife stays in the hand.
            Until(() => player.equipment.SecondWeapon?.id != "FlashlightOn", 30);
            Assert.Equal("Knife", player.equipment.EquippedWeapon?.id);
            Assert.Equal("FlashlightOff", player.equipment.SecondWeapon?.id);
        }
    }
}