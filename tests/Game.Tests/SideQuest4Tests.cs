using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Laura's bunker as a player meets it: Laura's screen starts her monolog, which opens the bunker's rooms; the energy
    // block opens the bunker's door, the big gates' terminal opens the gates once the player holds Laura's disk, and
    // the entry's trigger, walked into, tells Laura, whose emergency the Broadcaster relays to the bunker's light and
    // loudspeaker, and the turrets' hall's trigger has her turn the turret on.
    public class SideQuest4Tests
    {
        [Fact]
        public void LaurasMonologTheEnergyBlockTheGatesAndTheEntry()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                // The player comes in by the entrance and walks up to Laura's screen, whose use starts her monolog.
                var laura = SideQuestTests.Reach<SideQuest4.LauraTerminal>(player, "SideQuest-4");
                Vector3 entrance = Object.FindObjectOfType<NetObjects.LauraEntranceTerminal>().transform.position;
                player.transform.position = new Vector3(entrance.x, 0f, entrance.z);
                Program.Command("hold W");
                Until(() => player.transform.position.z > laura.transform.position.z - 1.5f);
                Program.Command("release W");
                UseAt(player, laura);
                Assert.Equal(TerminalState.Active, laura.State);
                float used = Time.time;

                // The energy block, used, breaks; used again, it sparks and opens the door.
                Assert.Equal(TerminalState.NonActive, Door("BunkerDoor").State);
                UseAt(player, Object.FindObjectOfType<SideQuest4.EnergyBlock>());
                Assert.Equal(TerminalState.NonActive, Door("BunkerDoor").State);
                Program.Frames(120);
                MenuTests.Do("key Space");
                Assert.Equal(TerminalState.Error, Door("BunkerDoor").State);
                Assert.Equal(TerminalState.NonActive, Object.FindObjectOfType<SideQuest4.EnergyBlock>().State);

                // Without the disk the gates' terminal stays as it was; with it, the gates open 5 s after the use.
                var gates = Object.FindObjectOfType<SideQuest4.BigGatesTerminal>();
                UseAt(player, gates);
                Assert.Equal(TerminalState.Active, gates.State);
                UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "LauraDiskIntellect"), 1f);
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("LauraDiskIntellect"));
                Program.Frames(120);
                UseAt(player, gates);
                Assert.Equal(TerminalState.NonActive, gates.State);
                Program.Frames(60 * 5 + 30);
                Assert.Equal(TerminalState.Error, Door("BigGates").State);

                // At the monolog's end (24 s after the use) the bunker's rooms are open and the quest's step is done.
                Program.Frames((int)((used + 25f - Time.time) * 60f));
                Assert.Equal(TerminalState.NonActive, Object.FindObjectOfType<SideQuest4.LauraTerminal>().State);
                Assert.Equal(TerminalState.Error, Door("HallwayDoor").State);
                Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S4Laura", "S4TalkToLaura"));

                var entry = Object.FindObjectOfType<SideQuest4.LauraTrigger>();
                player.transform.position = new Vector3(entry.transform.position.x, 0f, entry.transform.position.z);
                Program.Frames(30);
                Assert.Null(Object.FindObjectOfType<SideQuest4.LauraTrigger>());
                Assert.Equal(TerminalState.Active, Object.FindObjectOfType<SideQuest4.LauraLight>().State);
                // The emergency's rpc, sent on the host, reaches the bunker's loudspeaker, which starts its signal.
                Assert.True(Object.FindObjectOfType<SideQuest4.LauraBunkerSound>().GetComponent<AudioSource>().isPlaying);

                // In the turrets' hall Laura turns the turret on; its five dry shots spent, she knows it is empty.
                var hall = Object.FindObjectOfType<SideQuest4.TurretTrigger>();
                player.transform.position = new Vector3(hall.transform.position.x, 0f, hall.transform.position.z);
                Program.Frames(150);
                Assert.True(Object.FindObjectOfType<SideQuest4.LauraTerminal>().Data.TurretsEmpty);
            }
        }

        static void UseAt(Player player, Component usable, float away = 1.5f) => SideQuestTests2.UseAt(player, usable, away);

        static Door Door(string name) => Object.FindObjectsOfType<Door>().Single(d => d.name == name);
    }
}
