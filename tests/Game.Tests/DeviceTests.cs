using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The side places' devices: the home tile's room warms the player who walks in, and its photo frame opens its window
    // with its title and photo; the vapor area's station lever wants a carried generator, which powers the station; a
    // blast cooks the raw meat within it into meat that lies on the ground.
    public class DeviceTests
    {
        [Fact]
        public void TheWarmRoomsPhotoFrameShowsItsPhotoAndAGeneratorPowersTheVaporStation()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                var frame = SideQuestTests.Reach<TerminalFrame>(player, "HomeTutorial");
                // Standing in the frame's room, the player is warmed.
                Assert.Contains(player.Effects, e => e.Id == "Warming");
                SideQuestTests2.UseAt(player, frame);
                Until(() => MenuTests.Screen().Contains("(FamilyPhoto)"));
                Assert.Contains("Family photo", MenuTests.Screen());
                MenuTests.Do("key Escape");

                var lever = SideQuestTests.Reach<Hub.StationGeneratorTerminal>(player, "Vapor-10");
                SideQuestTests2.UseAt(player, lever);
                Until(() => MenuTests.Screen().Contains("Requires a generator"));
                Assert.True(lever.State.IsEqual(lever.PowerOffState));
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "GeneratorMainQuest"), 1f);
                Until(() => player.Locator.QuestSystem.CheckQuestItem("Generator"));
                Program.Frames(60);
                SideQuestTests2.UseAt(player, lever);
                Until(() => MenuTests.Screen().Contains("Transit activated"));
                Assert.True(lever.State.IsEqual(lever.PowerOnState));
                Assert.False(player.Locator.QuestSystem.CheckQuestItem("Generator"));
                Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S12HomeSweetHome", "S12RestoreTheSubwayPower"));
            }
        }

        [Fact]
        public void TheDynamitesBlastCooksTheRawMeatLyingInIt()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                Program.Frames(60);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "Dynamite"), 1f);
                Assert.Equal("Dynamite", player.equipment.EquippedWeapon.id);
                var meat = Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "RawMeat");
                player.transform.position = meat.transform.position + new Vector3(0f, -1f, -4f);
                Program.Command("hold Mouse1");
                Program.Frames(60);
                FightTests.AimAt(meat);
                MenuTests.Do("key Mouse0");
                Program.Command("release Mouse1");
                Program.Command("hold S");
                Program.Frames(150);
                Program.Command("release S");
                Until(() => Object.FindObjectsOfType<ItemModel>().Any(i => i.id == "Meat"));
                Assert.DoesNotContain(Object.FindObjectsOfType<ItemModel>(), i => i.id == "RawMeat");
                // The cooked meat lies on the ground, where the player picks it up.
                Program.Frames(60);
                Assert.InRange(FightTests.At(MenuTests.Look().Split('\n').Single(l => l.Trim().StartsWith("Meat(Clone)"))).y, -0.05f, 0.05f);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "Meat"), 1f);
                Assert.Equal(1, player.Inventory.GetTotalItemCount("Meat"));
            }
        }
    }
}
