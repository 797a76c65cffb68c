using System.Globalization;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The range, the notes, the generator's door and the madness house as a player meets them: each tile's first
    // terminal, used (Space), moves its quest in GlobalQuests.xml, and the journal (N) lists the quests.
    public class SideQuestTests2
    {
        [Fact]
        public void TheRangeTheNotesTheDoorAndTheHouseMoveTheirQuests()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                // The first note opens in its window.
                SideQuestTests.Use<SideQuest3.Notes>(player, "SideQuest-3", TerminalState.Active);
                Assert.Contains("WE WAIT FOR THE RESCUE", Screen().ToUpper());
                Do("key Escape");
                Assert.True(quests.IsTaskCompleted("S3LostFuture", "S3ReadTheFirstNote"));

                // The door's generator wants a generator: the one lying on the tile, picked up, opens the door.
                SideQuestTests.Use<SideQuest5.DoorGenerator>(player, "SideQuest-5", TerminalState.Active);
                UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "GeneratorMainQuest"), 1f);
                Assert.True(quests.CheckQuestItem("Generator"));
                // A terminal takes no use for 2 s after the last.
                Program.Frames(120);
                SideQuestTests.Use<SideQuest5.DoorGenerator>(player, "SideQuest-5");
                Assert.Equal(TerminalState.Error, Object.FindObjectsOfType<Door>().Single(d => d.name == "GeneratorDoor").State);
                UseAt(player, Object.FindObjectsOfType<TerminalCustomQuestEvent>().Single(t => t.name == "Artefact"));
                Assert.True(quests.IsQuestCompleted("S5OOPOOT"));

                // The lever brings the power back.
                Vector3 house = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-6"));
                player.transform.position = house;
                Until(() => Object.FindObjectOfType<SideQuest6.Lever>() != null);
                UseAt(player, Object.FindObjectOfType<SideQuest6.Lever>());
                Assert.True(quests.IsTaskCompleted("S6Madness", "S6RestoreThePower"));
                // The torch lying there, picked up into the hand, sets the junk pile on fire; it blows the way open.
                UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "Torch"), 1f);
                Assert.Equal("Torch", player.equipment.EquippedWeapon?.id);
                UseAt(player, Object.FindObjectOfType<SideQuest6.MadnessExplosiveJunkpile>());
                Program.Frames(60 * 4);
                Assert.True(quests.IsQuestCompleted("S6Madness"));
                // The barrel in the hallway, used, tips over (no more use) and sets the entrance's trap to Active.
                var barrel = Object.FindObjectOfType<SideQuest6.Barrel>();
                UseAt(player, barrel);
                Assert.Equal(TerminalState.Active, Object.FindObjectOfType<SideQuest6.Trap>().State);
                Assert.False(barrel.GetComponent<BoxCollider>().enabled);

                // The range: its generator powers the turret's terminals; with missiles chosen the raised turret
                // breaks the collapse, whose fall cuts the generator; the prisoners' cell is free.
                SideQuestTests.Use<SideQuest1.TerminalController>(player, "SideQuest-1");
                UseAt(player, Object.FindObjectOfType<SideQuest1.TurretWeaponChangerTerminal>());
                UseAt(player, Object.FindObjectOfType<SideQuest1.TurretControllerTerminal>());
                Until(() => Object.FindObjectOfType<SideQuest1.Collapse>() == null);
                Assert.Equal(TerminalState.Error, Object.FindObjectOfType<SideQuest1.TerminalController>().State);
                player.transform.position = Object.FindObjectsOfType<QuestEventTriggerNotify>().Single(t => t.name == "PrisonersCell").transform.position;
                Program.Frames(10);
                Assert.True(quests.IsQuestCompleted("S1Prisoners"));

                Do("key N");
                string journal = Screen();
                foreach (string quest in new[] { "Prisoners", "Lost future", "Out of place, out of time", "Madness" })
                    Assert.Contains("[QuestLine(Clone)] " + quest, journal);
            }
        }

        // The player stands south of the thing (1.5 m by default) and uses it.
        internal static void UseAt(Player player, Component usable, float away = 1.5f)
        {
            Vector3 at = usable.transform.position;
            player.transform.position = new Vector3(at.x, 0f, at.z - away);
            // The player faces the mouse, and the selector prefers what the player faces.
            Program.Command(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", at.x, at.z));
            Program.Frames(10);
            Do("key Space");
        }
    }
}
