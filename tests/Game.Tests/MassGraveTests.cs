using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The mass grave (S2MassGrave) as a player meets it: the security computer locked by the emergency, the generator
    // that drains the shelter and wakes it, the security computer that unlocks the entrance terminal, and the entrance
    // terminal that opens the way out; the journal shows each step done.
    public class MassGraveTests
    {
        [Fact]
        public void TheGeneratorLetsThePlayerOut()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                Use<S2SecurityComputer>(player, "SideQuest-2", TerminalState.Error);
                Assert.Contains("EMERGENCY", Screen());
                Use<S2EntranceTerminal>(player, "SideQuest-2", TerminalState.Error);

                S2GeneratorScript generator = Reach<S2GeneratorScript>(player, "SideQuest-2");
                Do("key Space");
                Program.Frames(10);
                Assert.Equal("Active", generator.State.Id);
                Assert.Contains("The pumps are draining the water", Screen());

                Use<S2SecurityComputer>(player, "SideQuest-2");
                Assert.Equal(TerminalState.Active, Named<TerminalMessage>("S2DoorTerminal").State);
                Use<S2EntranceTerminal>(player, "SideQuest-2");
                Program.Frames(10);
                Assert.True(quests.IsQuestCompleted("S2MassGrave"));

                // Behind the security door: the vault's unlock console hands over to the lock console; the administrator's
                // terminal opens his office, where his note lies.
                SideQuestTests2.UseAt(player, Named<S2DoorTerminalOpen>("S2DoorTerminalOpen"));
                Assert.Equal(TerminalState.Error, Named<Door>("VaultDoor").State);
                Assert.Equal(TerminalState.Active, Named<S2DoorTerminalClose>("S2DoorTerminalClose").State);
                SideQuestTests2.UseAt(player, Named<S2AdministratorTerminal>("S2AdministratorTerminal"));
                Assert.Equal(TerminalState.Error, Named<Door>("OfficeDoor").State);
                SideQuestTests2.UseAt(player, Named<TerminalMessage>("S2AdministratorNote"));
                Assert.Contains("MAY GOD FORGIVE US", Screen().ToUpper());
                Do("key Escape");

                Do("key N");
                Do("click QuestLine(Clone)#2");
                string journal = Screen();
                Assert.Contains("Find the way out", journal);
                Assert.DoesNotContain("(ToDo)", journal);
            }
        }

        static T Named<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(t => t.name == name);
    }
}
