using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The main quest's later places as a player meets them: the military town's parking (M2MilitaryTown after the radio).
    public class MainQuestLaterTests
    {
        // After the radio the dynamite lying in the town blows the parking's blockage away; the generator lying there
        // restarts the parking's generator, which opens its double door; beyond it the player leaves the base, and the
        // radio, used again, speaks its second dialog: the quest's last step.
        [Fact]
        public void TheMilitaryTownIsPlayedToItsLastStep()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;
                // The first part, told (its own tests play it).
                foreach (QuestEvent done in new QuestEvent[] { new QuestEvent.Custom("RadioStationIsActivated"), new QuestEvent.Use("UseMainQuestGenerator"),
                    new QuestEvent.Custom("HydraRadioStationIsActivated"), new QuestEvent.Custom("BridgeGatesOpened"), new QuestEvent.Custom("SentinelLeft") })
                    quests.NotifyEvent(done);

                // At the town's gate the radio calls; used, it speaks its first dialog.
                Vector3 town = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("MilitaryTown"));
                player.transform.position = town + new Vector3(0f, 0f, -20f);
                Until(() => Object.FindObjectOfType<ParkingBlockage>() != null);
                Program.Frames(30);
                // The creatures that the tiles spawned are gone: they would come to bite.
                foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                    creature.LocalClient.RequestDelete(creature.UID, null, true);
                player.transform.position = town + new Vector3(0f, 0f, -6f);
                Program.Frames(30);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<GabrielRadio>());
                Assert.True(quests.IsTaskCompleted("M2MilitaryTown", "M2Start"));
                Assert.Equal("FirstDialog", Object.FindObjectOfType<GabrielRadio>().State.Id);
                Until(() => quests.IsTaskCompleted("M2MilitaryTown", "M2ActivateTheRadio"));
                Assert.True(quests.IsTaskCompleted("M2MilitaryTown", "M2ActivateTheRadio"));

                // The dynamite, picked up and thrown at the blockage, blows it away.
                var blockage = Object.FindObjectOfType<ParkingBlockage>();
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "Dynamite"), 1f);
                Assert.Equal("Dynamite", player.equipment.EquippedWeapon.id);
                player.transform.position = blockage.transform.position + new Vector3(0f, -1f, -4f);
                Program.Command("hold Mouse1");
                Program.Frames(60);
                FightTests.AimAt(blockage);
                Do("key Mouse0");
                Program.Command("release Mouse1");
                // The player runs out of its blast.
                Program.Command("hold S");
                Program.Frames(150);
                Program.Command("release S");
                Program.Frames(60 * 7);
                Assert.True(quests.IsTaskCompleted("M2MilitaryTown", "M2DestroyTheBlockage"));
                Assert.False(blockage.transform.Find("Blockage").gameObject.activeSelf);
                Assert.True(player.Health.value > 90f, player.Health.value + Look());

                // The parking's generator asks for a generator; with the one lying there it starts and opens the door.
                var generator = Object.FindObjectOfType<ParkingGenerator>();
                SideQuestTests2.UseAt(player, generator);
                Assert.Contains("generator", Screen().ToLower());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "GeneratorMainQuest"), 1f);
                Assert.True(quests.CheckQuestItem("Generator"), player.Dead + " " + player.Health.value + Screen());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, generator);
                Program.Frames(10);
                Assert.True(quests.IsTaskCompleted("M2MilitaryTown", "M2RestartTheGenerator"));
                Assert.True(Object.FindObjectsOfType<NewDoor>().Single(d => d.name == "ParkingDoubleDoor").IsOpened);

                // The bridge, rebuilt (its own test plays it); then the player leaves the base through the parking's door.
                quests.NotifyEvent(new QuestEvent.Custom("M2BridgeRepaired"));
                player.transform.position = town + new Vector3(-16f, 0f, 14f);
                Program.Frames(30);
                Assert.True(quests.IsTaskCompleted("M2MilitaryTown", "M2LeaveTheBase"));

                // The radio, used again, speaks its second dialog, whose end ends the quest.
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<GabrielRadio>());
                Until(() => quests.IsQuestCompleted("M2MilitaryTown"));
                Assert.True(quests.IsQuestCompleted("M2MilitaryTown"));
            }
        }
    }
}
