using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Side places and devices as a player meets them: the sign of the build menu, S16's hologram, S11's teleport terminal
    // and the door's progress panel, S8's vent.
    public class SidePlacesTests
    {
        // A sign from the build menu: its window writes its text, which shows over it when the mouse rests on it, while its
        // title stays "Sign" (not its custom name, as other buildings show).
        [Fact]
        public void BuildsASignAndWritesItsText()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Wood", 1));
            Building sign = CraftTests.BuildFromMenu<Building>(player, "Sign", -1f);
            Until(() => sign.GetComponent<BuildingUsable>().IsEnabled);
            // The player stands north of it, out of the way of the camera's view of it.
            SideQuestTests2.UseAt(player, sign, -1.5f);
            Until(() => Shown("SignWindow(Clone)"));
            Do("dclick InputFieldSelectable");
            Do("type Go east");
            Do("key Return");
            Do("dclick OkButton");
            Until(() => sign.CustomName == "Go east");
            CraftTests.CameraFollows();
            Do(System.FormattableString.Invariant($"aim {sign.transform.position.x} {sign.transform.position.z}"));
            string screen = Screen();
            Assert.Contains("Go east", screen);
            Assert.Contains("SIGN", screen);
        }
    
        // The hologram bunker: Gabriel's hologram talks to the player who comes in and throws the key card out of his
        // safe; the hologram room's threshold starts the island's simulation, whose animal dance its selector turns, and
        // the pina colada ends it (a step of S16Hawaii); the course selector turns the confirm panel to the third course,
        // which starts the course (the other step): its holograms spawn, the werewolves come as the player walks on, the
        // true one breaks the wall, and with all of them gone the exit opens.
        [Fact]
        public void PlaysTheHologramBunker()
        {
            using var home = new TempHome();
            Player player = QuestTests.NewGame();
            Do("dclick SkipButton");
            QuestSystem quests = player.Locator.QuestSystem;

            var gabriel = SideQuestTests.Reach<GabrielManTerminal>(player, "SideQuest-16");
            player.transform.position = gabriel.transform.position - Vector3.up;
            Until(() => Screen().Contains("Welcome to the bunker"));
            Until(() => Object.FindObjectsOfType<ItemModel>().Any(i => i.id == "KeyCardDM"));
            Assert.True(Object.FindObjectsOfType<NewDoor>().Single(d => d.name == "GabrielSafe").IsOpened);
            SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "KeyCardDM"), 1f);
            Until(() => quests.CheckQuestItem("KeyCardDM") && gabriel.State.Id == "Inactive");
            Assert.Equal("Inactive", gabriel.State.Id);

            var controller = Object.FindObjectOfType<HologrammController>();
            player.transform.position = controller.transform.position - Vector3.up;
            Until(() => controller.State.Id == "InSimulation");
            Program.Frames(200);
            Assert.True(controller.transform.parent.Find("Hawaii").gameObject.activeSelf);
            Assert.Equal(PlayerEnv.Hawaii, player.Environment);
            SideQuestTests2.UseAt(player, Object.FindObjectOfType<HologramAnimalDanceSelector>());
            Until(() => Object.FindObjectOfType<HologramAnimalDance>().State.Id == "Boar");
            SideQuestTests2.UseAt(player, Object.FindObjectOfType<PinaColada>());
            Until(() => quests.IsTaskCompleted("S16Hawaii", "S16EndTheSimulation"));
            Assert.Equal("Deactivated", controller.State.Id);

            var panel = Object.FindObjectOfType<HologramCourseConfirmPanel>();
            var course = Object.FindObjectOfType<HologramObstacleCourse>();
            SideQuestTests2.UseAt(player, panel);
            Assert.Equal("Inactive", course.State.Id);
            var selector = Object.FindObjectOfType<HologramCourseSelector>();
            SideQuestTests2.UseAt(player, selector);
            SideQuestTests2.UseAt(player, selector);
            Until(() => panel.State.Id == "Course3");
            // The switch sound is a one-shot: no loop is left playing.
            Assert.False(selector.GetComponent<Sound>().IsPlayingLooped);
            SideQuestTests2.UseAt(player, panel);
            Until(() => quests.IsTaskCompleted("S16Hawaii", "S16StartTheObstacleCourse"));
            // The course's creatures hunt the player: the two mutant holograms, then the werewolves.
            Creature[] Spawned() => Object.FindObjectsOfType<Creature>().Where(c => c.id.Contains("Hologram") || c.id == "Werewolf").ToArray();
            int Hunting() => Spawned().Count(c => ReferenceEquals(c.Target, player));
            Until(() => Hunting() == 2);
            Assert.Equal(2, Hunting());
            foreach (string trigger in new[] { "HoloWerewolfTrigger", "TrueWerewolfTrigger" })
            {
                player.transform.position = Object.FindObjectsOfType<PlayerTrigger>().Single(t => t.name == trigger).transform.position;
                Program.Frames(10);
            }
            Until(() => Hunting() == 4);
            Assert.Equal(4, Hunting());
            Assert.Equal("Broken", Object.FindObjectOfType<HologramBrokenWall>().State.Id);
            foreach (Creature creature in Spawned())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            Until(() => course.State.Id == "Completed");
            Assert.True(quests.IsQuestCompleted("S16Hawaii"));
        }
    
        // The door's activator: its panel counts the servers' keys still missing, and its unlock button, once all six are
        // found, opens the gate before the door.
        [Fact]
        public void TheDoorsPanelUnlocksTheDoorOnceTheSixKeysAreFound()
        {
            using var home = new TempHome();
            Player player = QuestTests.NewGame();
            Do("dclick SkipButton");
            player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-11-1"));
            Until(() => Object.FindObjectsOfType<SideQuest11.GatesTerminal>().Any(g => g.name == "TheDoorActivator"));
            var activator = Object.FindObjectsOfType<SideQuest11.GatesTerminal>().Single(g => g.name == "TheDoorActivator");
            Door gate = Object.FindObjectsOfType<Door>().Single(d => d.name == "TheDoorGate");

            SideQuestTests2.UseAt(player, activator);
            Until(() => Shown("TheDoorQuestPanelWindow(Clone)"));
            Assert.Contains("SERVERS LEFT TO COLLECT: 6", Screen());
            Do("dclick UnlockDoorButton");
            Assert.Equal(TerminalState.NonActive, gate.State);
            Do("key Escape");

            // The town's gate, then the six servers, each of which hands its key to the quest.
            SideQuestTests2.UseAt(player, Object.FindObjectsOfType<SideQuest11.GatesTerminal>().Single(g => g.name == "GatesTerminal"));
            foreach (var server in Object.FindObjectsOfType<SideQuest11.ServerTerminal>())
                SideQuestTests2.UseAt(player, server);
            SideQuestTests2.UseAt(player, activator);
            Until(() => Shown("TheDoorQuestPanelWindow(Clone)"));
            Assert.DoesNotContain("SERVERS LEFT", Screen());
            Do("dclick UnlockDoorButton");
            Until(() => gate.State == TerminalState.Error);
            Assert.Equal(TerminalState.Error, gate.State);
        }
    
        // The dark matter lab's vent: without the key card it asks for it; with the card (Gabriel's, given here) it resets
        // the running experiment (the main door opens, the timer starts over), which ends its step of S8DarkMatter.
        [Fact]
        public void TheLabsVentTakesTheKeyCardAndResetsTheLab()
        {
            using var home = new TempHome();
            Player player = QuestTests.NewGame();
            Do("dclick SkipButton");
            QuestSystem quests = player.Locator.QuestSystem;
            var vent = SideQuestTests.Reach<Q8VentTerminal>(player, "SideQuest-8");
            SideQuestTests2.UseAt(player, vent);
            Until(() => Screen().Contains("Requires: key card"));
            Assert.Equal("Virgin", vent.State.Id);

            // The lab opened and its timer started with the floppy disk, as the quest's first steps go.
            SideQuestTests.Reach<Q8MainDoorTerminal>(player, "SideQuest-8");
            Do("key Space");
            ItemModel disk = Object.FindObjectsOfType<ItemModel>().Where(i => i.id == "Floppydisk")
                .OrderBy(i => (i.transform.position - player.transform.position).sqrMagnitude).First();
            SideQuestTests2.UseAt(player, disk, 1f);
            SideQuestTests.Reach<Q8CentralTerminal>(player, "SideQuest-8");
            Do("key Space");
            Until(() => quests.IsTaskCompleted("S8DarkMatter", "S8StartTheTimer"));
            // While the timer runs, the journal's tasks list both ends of the experiment: the timer and the vent.
            var tasks = quests.GetQuestById("S8DarkMatter").GetProgress().Select(s => s.ID).ToArray();
            Assert.Contains("S8WaitForTheTimer", tasks);
            Assert.Contains("S8ActivateTheVent", tasks);

            quests.AddQuestItem(new Item("KeyCardDM", 1));
            SideQuestTests2.UseAt(player, vent);
            Until(() => quests.IsQuestCompleted("S8DarkMatter"));
            Assert.True(quests.IsTaskCompleted("S8DarkMatter", "S8ActivateTheVent"));
            Assert.False(quests.IsTaskCompleted("S8DarkMatter", "S8WaitForTheTimer"));
            var door = Object.FindObjectOfType<Q8MainDoorTerminal>();
            Until(() => door.State.Id == "Open");
            Assert.Equal("Open", door.State.Id);
        }
    }
}
