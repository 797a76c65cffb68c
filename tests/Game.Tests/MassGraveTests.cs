using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The mass grave (S2MassGrave) as a player meets it: the security computer locked by the emergency, the dark entities
    // that rise in the flood, the generator that drains the shelter, sends them away and wakes the computer, which
    // unlocks the entrance terminal that opens the way out; the ghost in the hall; the journal shows each step done.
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

                // Walked into, the shelter's zone shuts its door and raises two dark entities, which the player sees; the
                // generator sends them away.
                Vector3 zone = Named<S2DarkEntitySpawner>("S2DarkEntitySpawner").transform.position;
                player.transform.position = new Vector3(zone.x, 0f, zone.z);
                NewGameTests.Until(() => Object.FindObjectsOfType<SmokeguyCreature>().Length == 2);
                Assert.Equal(TerminalState.Broken, Named<Door>("TrollDoor").State);
                Program.Frames(30);
                Assert.Contains("That smoke is moving on its own", Screen());

                S2GeneratorScript generator = Reach<S2GeneratorScript>(player, "SideQuest-2");
                Do("key Space");
                Program.Frames(10);
                Assert.Equal("Active", generator.State.Id);
                Assert.Contains("The pumps are draining the water", Screen());
                Assert.Empty(Object.FindObjectsOfType<SmokeguyCreature>());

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

                // In the hall, the ghost shows 6 m north of its zone, turned to the player who walked in.
                Vector3 hall = Named<S2GhostGenerator>("S2GhostGenerator").transform.position;
                player.transform.position = new Vector3(hall.x, 0f, hall.z);
                Program.Frames(10);
                Transform ghost = Named<Transform>("S2Ghost(Clone)");
                Assert.Equal(hall.z + 6f, ghost.position.z, 1);
                Assert.True(Vector3.Dot(ghost.forward, Vector3.back) > 0.9f);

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
