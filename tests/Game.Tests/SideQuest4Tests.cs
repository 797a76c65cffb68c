using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Laura's bunker as a player meets it: the energy block opens the bunker's door, the big gates' terminal opens the
    // gates once the player holds Laura's disk, and the entry's trigger, walked into, tells Laura and goes.
    public class SideQuest4Tests
    {
        [Fact]
        public void TheEnergyBlockTheGatesAndTheEntryOfLaurasBunker()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                // The energy block, used, breaks; used again, it sparks and opens the door.
                SideQuestTests.Use<SideQuest4.EnergyBlock>(player, "SideQuest-4", TerminalState.Broken);
                Program.Frames(120);
                MenuTests.Do("key Space");
                Assert.Equal(TerminalState.Error, Door("BunkerDoor").State);

                // Without the disk the gates' terminal stays as it was; with it, the gates open 5 s after the use.
                var gates = Object.FindObjectOfType<SideQuest4.BigGatesTerminal>();
                SideQuestTests2.UseAt(player, gates);
                Assert.Equal(TerminalState.Active, gates.State);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "LauraDiskIntellect"), 1f);
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("LauraDiskIntellect"));
                Program.Frames(120);
                SideQuestTests2.UseAt(player, gates);
                Assert.Equal(TerminalState.NonActive, gates.State);
                Program.Frames(60 * 5 + 30);
                Assert.Equal(TerminalState.Error, Door("BigGates").State);

                var entry = Object.FindObjectOfType<SideQuest4.LauraTrigger>();
                player.transform.position = new Vector3(entry.transform.position.x, 0f, entry.transform.position.z);
                Program.Frames(30);
                Assert.Null(Object.FindObjectOfType<SideQuest4.LauraTrigger>());
            }
        }

        static Door Door(string name) => Object.FindObjectsOfType<Door>().Single(d => d.name == name);
    }
}
