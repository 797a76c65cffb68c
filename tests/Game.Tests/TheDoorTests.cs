using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.SideQuestTests2;

namespace Game.Tests
{
    // The door's town as a player meets it: the gates' terminal, used (Space), opens the gate; each of the six servers,
    // used once, hands its data to the quest, and the journal (N) lists the quest.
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

                Do("key N");
                Assert.Contains("[QuestLine(Clone)] The door", Screen());
            }
        }
    }
}
