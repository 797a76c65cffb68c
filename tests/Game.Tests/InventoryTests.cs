using System;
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
        // Walks with a key held until the condition holds.
        static void Walk(string key, Func<bool> until)
        {
            Program.Command("hold " + key);
            NewGameTests.Until(until);
            Program.Command("release " + key);
            Program.Frames(10);
        }

        // Walks to the start tile's item of that id (sideways, then up the screen) and picks it up with Space; the number
        // key of its slot in the bag (none when it went elsewhere).
        internal static int PickUp(Player player, string id)
        {
            Vector3 item = UnityEngine.Object.FindObjectsOfType<ItemModel>().Single(m => m.id == id).transform.position;
            if (item.x < player.transform.position.x)
                Walk("A", () => player.transform.position.x <= item.x + 0.5f);
            else
                Walk("D", () => player.transform.position.x >= item.x - 0.5f);
            Walk("W", () => player.transform.position.z >= item.z - 1f);
            // Facing it (the player faces the mouse, which a click on the UI left elsewhere).
            Do(FormattableString.Invariant($"aim {item.x} {item.z}"));
            Do("key Space");
            return Enumerable.Range(0, 8).FirstOrDefault(i => player.Inventory.GetItem(i)?.id == id, -1) + 1;
        }

        [Fact]
        public void BerriesPickedUpWithSpaceFillASlotAndDroppedWithTRestOnTheGround()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            int slot = PickUp(player, "Berries");
            Assert.Contains("[InventorySlot(Clone)] (Berries)", Screen());
            Assert.DoesNotContain("Berries(Clone)", Look());

            Do("key Alpha" + slot);
            Do("key T");
            Program.Frames(60);
            Assert.DoesNotContain("[InventorySlot(Clone)] (Berries)", Screen());
            // Dropped from the hand, the berries fall and rest on the ground (their box lies on it).
            Assert.Matches(@"Berries\(Clone\) at \([0-9.]+, -?0, [0-9.]+\)", Look());
        }

        [Fact]
        public void TheKnifePickedUpIsEquippedInTheHandAndShownInTheEquipmentWindow()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            PickUp(player, "Knife");
            Assert.Contains("in the hand: Knife (KnifeFake(Clone) under PalmRight)", Look());
            Assert.Equal("Knife", player.equipment.EquippedWeapon.id);

            Do("key V");
            Assert.Contains("[FirstWeaponSlotMain] (Knife)", Screen());
        }

        [Fact]
        public void StarvedToDeathThePlayerDropsHumanMeatAndRespawnsAtItsStartWithItsHealth()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            Vector3 start = player.transform.position;
            Walk("W", () => player.transform.position.z >= start.z + 3f);
            // Hunger has nearly run its course: satiety is out, and DieProcess takes the last health.
            player.satiety.value = 0.5f;
            player.Health.value = 3f;

            NewGameTests.Until(() => Shown("GiveUpButton"));
            Program.Frames(2);
            Assert.Contains("Interface:NearDeath".T(), Screen());
            NewGameTests.Until(() => Shown("RespawnButton"));
            Program.Frames(2);
            Assert.Contains("[RespawnButton] " + "Interface:Respawn".T(), Screen());
            // What the player leaves falls where it died.
            NewGameTests.Until(() => Look().Contains("HumanMeat(Clone) at"));
            Assert.Contains("HumanMeat(Clone) at", Look());
            Assert.Contains("PlayerDeathPlace(Clone) at", Look());

            Do("dclick RespawnButton");
            NewGameTests.Until(() => !player.Dead && !Shown("RespawnButton"));
            Program.Frames(120);
            Assert.StartsWith("player Anna(Clone) at (619, 0, 622)", Look());
            Assert.Equal(100f, player.Health.value);
        }

        [Fact]
        public void RawMeatCarriedForADaySpoilsAndEatenGivesTheSpoiledEffect()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            int slot = PickUp(player, "RawMeat");
            Assert.Contains("[InventorySlot(Clone)] (RawMeat)", Screen());
            Assert.Equal(SpoilageState.Normal, player.Inventory.GetItem(slot - 1).ItemSpoilageState);

            // Raw meat keeps fresh for a day (SpoilageInfo.xml: two days to rot); in the bag it is spoiled after that. The
            // player is kept alive for the day (god mode, as the developer console gives it): the start tile's creature hunts.
            player.ToggleGodeMode();
            Program.Frames(NewGameTests.FramesPerDay + 600);
            Assert.Equal(SpoilageState.Spoiled, player.Inventory.GetItem(slot - 1).ItemSpoilageState);

            Do("key Alpha" + slot);
            Do("key F");
            Assert.True(player.HasEffect("Spoiled"));
            string screen = Screen();
            Assert.DoesNotContain("[InventorySlot(Clone)] (RawMeat)", screen);
            // The HUD shows the effect's icon.
            Assert.Contains("(Spoiled)", screen);

            // Two meats about to rot in two slots turn to rot in the same update of the bag: the first one that turns
            // does not stop the update of the others.
            player.Inventory.AuthPut(new Item("RawMeat") { Freshness = 0.1f }, 0);
            player.Inventory.AuthPut(new Item("RawMeat") { Freshness = 0.1f }, 1);
            NewGameTests.Until(() => player.Inventory.GetItem(0).id == "Rot");
            Assert.Equal("Rot", player.Inventory.GetItem(1).id);
        }

        [Fact]
        public void TheBackpackSkillLearnedAtTheShelterAddsASlotToTheBag()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Wood", 24), ("Stone", 12));
            Assert.DoesNotContain("[InventorySlot(Clone)] Alpha9", Screen());
            // An Economics point, as the experience of felling trees gives it, and the wood and stone for a shelter of
            // level 3: the Backpack is the third skill of its branch, which a shelter of that level teaches.
            Experience economics = player.Experience.Get(ExperienceType.Economics);
            economics.Value = economics.Next;
            Building shelter = CraftTests.BuildFromMenu<Building>(player, "Shelter", 1.5f);
            Assert.True(shelter.GetComponent<BuildingUsable>().Use(player));
            NewGameTests.Until(() => Shown("ShelterWindow(Clone)"));
            Do("dclick UpgradeButton");
            NewGameTests.Until(() => shelter.Level == 2);
            // The shelter's storage opens 5 slots, and one more a level, of its 12: each upgrade opens a locked one.
            Assert.Equal(6, Screen().Split('\n').Count(l => l.StartsWith("[StorageSlot(Clone)] (Lock)")));
            Do("dclick UpgradeButton");
            NewGameTests.Until(() => shelter.Level == 3);
            Assert.Equal(5, Screen().Split('\n').Count(l => l.StartsWith("[StorageSlot(Clone)] (Lock)")));

            Do("dclick Skill(Clone)#6");
            NewGameTests.Until(() => player.Inventory.Size == 9);
            Assert.Equal(1, player.Skills.SkillLevel("Backpack"));
            // The hot bar shows the ninth slot, with its key.
            Program.Frames(Program.SettleFrames);
            Assert.Contains("[InventorySlot(Clone)] Alpha9", Screen());
        }
    }
}
