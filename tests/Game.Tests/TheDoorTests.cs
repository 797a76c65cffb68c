using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.SideQuestTests2;

namespace Game.Tests
{
    // The door's town as a player meets it: the gates' terminal, used (Space), opens the gate; each of the six servers,
    // used once, hands its data to the quest; the lever powers the door into the past, whose time teleporter brings its
    // player back, and the journal (N) shows the quest's steps done.
    public class TheDoorTests
    {
        [Fact]
        public void TheGateAndTheServersMoveTheDoor()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                SideQuestTests.Use<SideQuest11.GatesTerminal>(player, "SideQuest-11-1", TerminalState.Active);
                Assert.Equal(TerminalState.Error, Object.FindObjectsOfType<Door>().Single(d => d.name == "TownGate").State);
                Assert.True(quests.IsTaskCompleted("S11TheDoor", "S11UnlockTheGate"));

                foreach (var server in Object.FindObjectsOfType<SideQuest11.ServerTerminal>().OrderBy(s => s.name))
                {
                    UseAt(player, server);
                    Assert.Equal(TerminalState.Broken, server.State);
                }
                for (int i = 1; i <= 6; i++)
                    Assert.True(quests.IsTaskCompleted("S11TheDoor", "S11Find" + i));

                // The lever shuts the radiation off and powers the door; who stands on its pad goes into the past.
                UseAt(player, Object.FindObjectOfType<SideQuest11.RadoffTerminal>());
                Assert.True(quests.IsTaskCompleted("S11TheDoor", "S11CleanTheRadiation"));
                var door = Object.FindObjectOfType<NetObjects.DoorTeleportTerminal>();
                UseAt(player, door);
                Program.Frames(60 * 4);
                Assert.True(quests.IsTaskCompleted("S11TheDoor", "S11TeleportIntoThePast"));
                Vector3 past = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-11-2"));
                Assert.True(Vector3.Distance(player.transform.position, past + new Vector3(-10f, 0f, 40f)) < 10f);

                // In the past the alarm's door opens; the time teleporter, taken, brings its player back.
                UseAt(player, Object.FindObjectOfType<SideQuest11.AlarmDoorTerminal>());
                Assert.Equal(TerminalState.Error, Object.FindObjectsOfType<Door>().Single(d => d.name == "AlarmDoor").State);
                Assert.True(player.Control.CanAttack); // out of the summer zone, the player may attack again
                UseAt(player, Object.FindObjectOfType<SideQuest11.TeleportatorTerminal>());
                Assert.Equal(1, player.Inventory.GetTotalItemCount("MultiRevTeleporter"));
                Program.Frames(60 * 13);
                Assert.True(quests.IsQuestCompleted("S11TheDoor"));
                Vector3 town = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-11-1"));
                Assert.True(Vector3.Distance(new Vector3(player.transform.position.x, 0f, player.transform.position.z), town) < 3f);

                Do("key N");
                Do("click QuestLine(Clone)#2");
                string journal = Screen();
                Assert.Contains("Come back to the future", journal);
                Assert.DoesNotContain("(ToDo)", journal);
            }
        }
    }
}
