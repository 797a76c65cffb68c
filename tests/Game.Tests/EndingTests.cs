using System.Linq;
using Host;
using NetObjects;
using M4Lab;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The laboratory and the endings: the lab's door lets a holder of its key card in beside the teleporter; the parts
    // repaired with their quest items choose the ending (FinalLaboratorySystem.EndingID); the teleporter's window
    // sends everyone to the "Ending-n" tile, whose own code plays it out and ends in the credits, then the main menu.
    public class EndingTests
    {
        [Fact]
        public void NoPartRepairedFloatsAwayInEndingOne() => Ending(1, player => { });

        [Fact]
        public void OnePartRepairedEndsAtTheTowerOfEndingTwo() => Ending(2, player =>
        {
            StandBy(player, Object.FindObjectsOfType<Terminal>().Single(t => t.GetType().Name == "EndingTwoTerminal"));
            Do("key Space");
        });

        [Fact]
        public void TwoPartsRepairedMeetFatherAndSonInEndingThree() => Ending(3, player => { });

        [Fact]
        public void AllPartsRepairedLeaveInThePickUpOfEndingFour() => Ending(4, player => { }, player =>
        {
            // Laura's disk arms the lab's turret: it shoots its bullets at a creature within 15 m, which they hurt.
            var turret = Object.FindObjectOfType<TurretFinal>();
            player.Locator.ObjectCreator.RequestCreateWithPosition(Creatures.Crab, turret.transform.position + new Vector3(0f, 0f, -10f), Quaternion.identity, null);
            string seen = "";
            Until(() => (seen = Look()).Contains("TurretBullet(Clone)"));
            Assert.Contains("TurretBullet(Clone)", seen);
            Until(() => Object.FindObjectsOfType<Creature>().Any(c => c.Health.value < c.HealthMax.value));
            Assert.Contains(Object.FindObjectsOfType<Creature>(), c => c.Health.value < c.HealthMax.value);
        });

        // The parts' items and the side quests' tiles where they lie.
        static readonly (string Item, string Tile)[] Parts = { ("PortalCrystalSample", "SideQuest-11-1"), ("Floppydisk", "SideQuest-7"), ("LauraDiskIntellect", "SideQuest-4") };

        static void Ending(int id, System.Action<Player> atTheEnding, System.Action<Player> inTheLab = null)
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                // What the side quests give: the lab's key card (behind the treasures' gates), and the parts' items that
                // lie on their tiles, picked up (Space) into the quest items.
                player.Locator.QuestSystem.AddQuestItem(new Item("LaboratoryKeyCard", 1));
                foreach (var (part, tile) in Parts.Take(id - 1))
                {
                    player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId(tile));
                    Until(() => Object.FindObjectsOfType<ItemModel>().Any(i => i.id == part));
                    StandBy(player, Object.FindObjectsOfType<ItemModel>().First(i => i.id == part));
                    Do("key Space");
                    Assert.True(player.Locator.QuestSystem.CheckQuestItem(part));
                }
                Program.Frames(10);
                // The player goes to the lab's door and uses it.
                player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("Laboratory"));
                Until(() => Object.FindObjectOfType<TwilightZone.DoorLabTerminal>() != null);
                StandBy(player, Object.FindObjectOfType<TwilightZone.DoorLabTerminal>());
                // No ending's tile comes in with the lab: they lie in the second world, which no walk reaches.
                Assert.DoesNotContain("Ending-", Look());
                Do("key Space");
                Program.Frames(120);
                Assert.Equal("Laboratory", player.Locator.World.GetTileId(Index.FromCode(player.Identity.TileCode)));

                foreach (var part in new NetObjects.NetBehaviour[] { Object.FindObjectOfType<CrystalTerminal>(), Object.FindObjectOfType<GeneratorTerminal>(), Object.FindObjectOfType<LauraDiskHolderTerminal>() }.Take(id - 1))
                {
                    StandBy(player, part);
                    Do("key Space");
                }
                Assert.Equal(id, player.Locator.FinalLaboratorySystem.EndingID);
                inTheLab?.Invoke(player);

                StandBy(player, Object.FindObjectOfType<TeleportTerminal>());
                Do("key Space");
                Assert.Contains("[YesButton]", Screen());
                Do("dclick YesButton");
                Program.Frames(60 * 8);
                Assert.Equal("Ending-" + id, player.Locator.World.GetTileId(Index.FromCode(player.Identity.TileCode)));
                atTheEnding(player);

                // The ending plays for up to 80 s of game time.
                for (int i = 0; i < 80 && !Screen().Contains("Credits"); i++)
                    Program.Frames(60);
                Assert.Contains("Credits", Screen());
                Do("key Escape");
                Until(() => Screen().Contains("[StartButton]"));
                Assert.Contains("[StartButton]", Screen());
            }
        }

        // The player steps onto the ground 1.5 m south of the object, within its use range.
        internal static void StandBy(Player player, Component target)
        {
            Vector3 at = target.transform.position;
            player.transform.position = new Vector3(at.x, 0f, at.z - 1.5f);
            Program.Frames(10);
        }
    }
}
