using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The side quests' tiles as a player meets them: at each tile the first terminal, used (Space), sends the event
    // that its quest in GlobalQuests.xml waits for, and the journal (N) lists the quest; a quest item picked up goes
    // into the journal's quest items.
    public class SideQuestTests
    {
        [Fact]
        public void EachSideQuestsTerminalMovesItsQuestInTheJournal()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");

                // Laura's core takes a use only once 15 s have passed since the last, and shuts down 15 s after it. The
                // player waits at her bunker, away from the start's creature that hunts it.
                player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-4"));
                Program.Frames(60 * 15);
                Use<SideQuest4.LauraCoreTerminal>(player, "SideQuest-4", TerminalState.Error);
                Program.Frames(60 * 15 + 30);
                // Her shutdown, relayed by the Broadcaster, turns the bunker's light to its sad colour.
                Assert.Equal(TerminalState.Error, Object.FindObjectOfType<SideQuest4.LauraLight>().State);
                // By night a gates' terminal, used, opens its gate; the night over, the gate shuts, and no error stops the
                // net update (the tiles go on streaming).
                var gate = Reach<SideQuest7.GateTerminal>(player, "SideQuest-7");
                Door door = Object.FindObjectsOfType<Door>().Single(d => d.name == gate.name + "Door");
                DayNightControl clock = Object.FindObjectOfType<DayNightControl>();
                clock.AuthSetTime(5f);
                string errors = Errors(() =>
                {
                    SideQuestTests2.UseAt(player, gate);
                    Assert.Equal(TerminalState.Error, door.State);
                    clock.AuthSetTime(16f);
                    Program.Frames(30);
                });
                Assert.Equal(TerminalState.Broken, door.State);
                Assert.DoesNotContain("Exception", errors);
                Use<SideQuest7.GeneratorTerminal>(player, "SideQuest-7");
                Use<SideQuest10.GateLock>(player, "SideQuest-10");
                Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S4Laura", "S4DeactivateLaura"));
                Assert.True(player.Locator.QuestSystem.IsQuestCompleted("S7Shadows"));
                Assert.True(player.Locator.QuestSystem.IsQuestCompleted("S10Treasures"));

                // Behind the gates lies the lab's key card: picked up, it goes into the quest items.
                ItemModel card = Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "LaboratoryKeyCard");
                player.transform.position = card.transform.position + new Vector3(0f, 0f, -1f);
                Program.Frames(10);
                Do("key Space");
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("LaboratoryKeyCard"));
                // Walked into, the yard's deadfall trap breaks and its bone is gone; the wooden box beyond it, used, opens
                // and drops its berries, picked up into the inventory.
                var trap = Object.FindObjectOfType<Special.TrapAnimationTrigger>();
                player.transform.position = trap.transform.position - Vector3.up;
                Program.Frames(30);
                Assert.False(trap.transform.Find("Bone").gameObject.activeSelf);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<Special.WoodBox>());
                Program.Frames(30);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "Berries" && (i.transform.position - player.transform.position).magnitude < 3f), 1f);
                Assert.Equal(1, player.Inventory.CountTotal("Berries"));

                // The old camera's window takes one photo: saved on the desktop, and kept among the quest items.
                Use<SideQuest11.Lowralralia>(player, "SideQuest-11-1", TerminalState.Active);
                Do("dclick TakePhotoButton");
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("PhotoMemory"));
                Assert.NotEmpty(System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(ScreenCapture.ScreenShotName), "*.png"));
                Do("key Escape");

                // Walking in at the military town's gate turns on Gabriel's radio: its speech shows as subtitles.
                Vector3 town = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("MilitaryTown"));
                player.transform.position = town + new Vector3(0f, 0f, -20f);
                Until(() => Object.FindObjectOfType<GabrielActivateTrigger>() != null);
                Program.Frames(30);
                player.transform.position = town + new Vector3(0f, 0f, -6f);
                Program.Frames(30);
                string radio = Screen();
                Assert.Contains("Gabriel", radio);
                Assert.Contains("IS ANYONE THERE", radio.ToUpper());

                Do("key N");
                string journal = Screen();
                Assert.Contains("[QuestLine(Clone)] Shadows", journal);
                Assert.Contains("[QuestLine(Clone)] Treasures", journal);
                Do("dclick QuestItemsButton");
                Assert.Contains("LABORATORY KEY CARD", Screen().ToUpper());
            }
        }

        // The player goes to the tile and uses its terminal (1.5 m south of it, aimed at), which turns to the state after
        // its use.
        internal static void Use<T>(Player player, string tileId, TerminalState after = TerminalState.NonActive) where T : Component
        {
            SideQuestTests2.UseAt(player, Reach<T>(player, tileId));
            Assert.Equal(after, typeof(T).GetProperty("State").GetValue(Object.FindObjectOfType<T>()));
        }

        // The player goes to the tile and stands 1.5 m south of its terminal.
        internal static T Reach<T>(Player player, string tileId) where T : Component
        {
            Vector3 centre = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId(tileId));
            player.transform.position = centre;
            Until(() => Object.FindObjectOfType<T>() != null);
            Program.Frames(30);
            T terminal = Object.FindObjectOfType<T>();
            player.transform.position = new Vector3(terminal.transform.position.x, 0f, terminal.transform.position.z - 1.5f);
            Program.Frames(10);
            return terminal;
        }
    }
}
