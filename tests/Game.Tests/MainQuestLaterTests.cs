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
    // The main quest's later places as a player meets them: the military town's parking (M2MilitaryTown after the radio);
    // the laboratory's office, its teleporter room with the exit to Vapor-10, and the turret's seat; the Twilight zone's
    // vapor gates and sentinel.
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
                foreach (QuestEvent done in new QuestEvent[] { new QuestEvent.Custom("RadioStationIsActivated"), new QuestEvent.Custom("PickUpGeneratorMainQuest"), new QuestEvent.Use("UseMainQuestGenerator"),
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

        // At the laboratory the closed door is tried; beside it the office's generator takes the generator lying there and
        // opens the office, whose computer, power panel and potted plant (the lift's key card) are used; the lift goes
        // down to the teleporter. The teleporter room's terminal opens it to the mutants; 20 s later its door opens onto
        // the exit, which carries the player to Vapor-10. The turret's seat opens its window.
        [Fact]
        public void TheLaboratorysOfficeLiftAndTeleporterRoomLeadOutToVaporTen()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;
                Vector3 lab = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("Laboratory"));
                player.transform.position = lab;
                Until(() => Object.FindObjectOfType<OfficePowerSupply>() != null);
                Program.Frames(30);
                foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                    creature.LocalClient.RequestDelete(creature.UID, null, true);

                // The lab's door, without its key card, stays shut.
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<TwilightZone.DoorLabTerminal>());
                Assert.True(quests.IsTaskCompleted("M4Laboratory", "M4TryToEnter"));

                // The office's generator wants a generator; the one lying before it starts it: the office opens.
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<OfficePowerSupply>());
                Assert.Contains("generator", Screen().ToLower());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "GeneratorMainQuest"), 1f);
                Program.Frames(120);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<OfficePowerSupply>());
                Program.Frames(10);
                Assert.True(quests.IsTaskCompleted("M4Laboratory", "M4RestartTheGenerator"));
                Assert.True(Object.FindObjectsOfType<NewDoor>().Single(d => d.name == "OfficeDoor").IsOpened);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<NotifyQuestEvent>());
                Assert.True(quests.IsQuestCompleted("M4Laboratory"));
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<PowerControlPanel>());
                Assert.Contains("The office's lights are on.", Screen());

                // The lift, powered, is locked; of the potted plants, searched, the second holds its key card, which
                // unlocks it.
                var lift = Object.FindObjectOfType<LiftTerminal>();
                SideQuestTests2.UseAt(player, lift);
                Assert.Contains("The lift is locked: it needs a key card.", Screen());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<NetObjects.PottedPlant>());
                Until(() => Screen().Contains("Nothing but earth in this pot."));
                Assert.Contains("Nothing but earth in this pot.", Screen());
                Do("key Escape");
                Program.Frames(120);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<PottedPlantTerminal>());
                Until(() => quests.CheckQuestItem("OfficeKeyCard"));
                Assert.True(quests.CheckQuestItem("OfficeKeyCard"));
                Until(() => Screen().Contains("A key card in the pot!"));
                Assert.Contains("A key card in the pot!", Screen());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, lift);
                Assert.Contains("The lift is unlocked.", Screen());
                Program.Frames(120);
                SideQuestTests2.UseAt(player, lift);
                Program.Frames(120);
                var teleporter = Object.FindObjectOfType<M4Lab.TeleportTerminal>();
                Assert.True((player.transform.position - teleporter.transform.position).magnitude < 6f, player.transform.position.ToString());

                // The teleporter room: its terminal opens its gates, the countdown shows, the mutants come.
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<M4Lab.ChamberRoomTerminal>());
                Assert.True(quests.IsTaskCompleted("M5TeleporterRoom", "M5ActivateTheRoom"));
                Program.Frames(60);
                Assert.Contains("seconds before the door was opened.", Screen());
                // The mutants bite while the player holds out.
                for (int second = 0; second < 21; second++)
                {
                    player.Health.value = player.HealthMax.value;
                    Program.Frames(60);
                }
                Assert.True(quests.IsTaskCompleted("M5TeleporterRoom", "M5HoldOut"));
                // Each spawner's record (what a save or a new authority reads) keeps its count: the wave is not sent again.
                foreach (var spawner in Object.FindObjectsOfType<M4Lab.MutantSpawner>())
                {
                    var stored = new M4Lab.MutantSpawnerData();
                    NetData.DeserializeObject(new System.Collections.Generic.List<NetData> { stored }, spawner.Identity.Object.Data, spawner.Identity.Object.FormatVersion, false);
                    Assert.Equal(2, stored.MutantsSpawnedCount);
                }
                var door = Object.FindObjectsOfType<NewDoor>().Single(d => d.name == "ChamberDoor");
                Assert.True(door.IsOpened);

                // Beyond the door the exit carries the player out to Vapor-10.
                player.transform.position = door.transform.position + new Vector3(0f, -1f, 3f);
                Program.Frames(10);
                player.transform.position = door.transform.position + new Vector3(0f, -1f, 5f);
                Program.Frames(180);
                Assert.True(quests.IsTaskCompleted("M5TeleporterRoom", "M5LeaveTheLaboratory"));
                Assert.Equal("Vapor-10", player.Locator.World.GetTileId(Index.FromCode(player.Identity.TileCode)));

                // The turret's seat opens its window; Back leaves it.
                player.transform.position = lab;
                Until(() => Object.FindObjectOfType<TurretFinal>() != null);
                Program.Frames(30);
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<TurretFinal>());
                Program.Frames(10);
                Assert.Contains("Turret", Screen());
                Do("key Escape");
                Assert.DoesNotContain("Turret", Screen());
            }
        }

        // The sentinel comes at the player by the transformers' lever: discharged, they shock it in their field and
        // break; hit until it dies, it leaves the ghoul. Once the third power station runs, the vapor gates' terminal
        // opens its two gates.
        [Fact]
        public void TheTransformersShockTheSentinelWhichDiesIntoTheGhoul()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;
                // The zone's steps up to the third power station, told (TwilightZoneTests plays them).
                foreach (string done in new[] { "M3TryTeleport", "M3TryRepair", "M3Repaired", "M3Repair", "M3FindPowerstation1", "M3FindPowerstation2", "M3FindPowerstation3" })
                    quests.NotifyEvent(new QuestEvent.Custom(done));
                Assert.True(quests.IsTaskCompleted("TwilightZone", "M3Purpose6"));

                // The zone, its gates and its sentinel, played to the gates' opening, log no exception.
                string errors = Errors(() =>
                {
                    // The lever discharges the transformers; the sentinel, lured into their field, is shocked and they break.
                    var lever = Reach<VaporTransformatorControl>(player, "TwilightZone-1");
                    var sentinel = Object.FindObjectOfType<SentinelCreature>();
                    foreach (Creature creature in Object.FindObjectsOfType<Creature>().Where(c => !(c is SentinelCreature)))
                        creature.LocalClient.RequestDelete(creature.UID, null, true);
                    // By the lever the player is in its sight: it hunts the player.
                    Until(() => sentinel.Target == (IObjectModel)player);
                    Assert.Same(player, sentinel.Target);
                    SideQuestTests2.UseAt(player, lever);
                    var transformator = Object.FindObjectOfType<VaporTransformator>();
                    Until(() => transformator.State.Id != "Inactive");
                    // Seen from 8 m, it hunts the player, who goes back behind the field.
                    for (int lure = 0; lure < 3 && transformator.State.Id != "Broken"; lure++)
                    {
                        player.transform.position = new Vector3(sentinel.transform.position.x, 0f, sentinel.transform.position.z - 8f);
                        Program.Frames(60);
                        player.transform.position = new Vector3(lever.transform.position.x, 0f, lever.transform.position.z - 1.5f);
                        Until(() => transformator.State.Id == "Broken");
                    }
                    Assert.Equal("Broken", transformator.State.Id);
                    Until(() => sentinel.DataHolder.HittedByElectricity);
                    Assert.True(sentinel.DataHolder.HittedByElectricity);
                    Assert.True(sentinel.HasEffect("SentinelElectricShock"));

                    // Shocked and hit, it dies and leaves the ghoul where it stood.
                    for (int hit = 0; hit < 60 && !sentinel.Dead; hit++)
                    {
                        player.Health.value = player.HealthMax.value;
                        // It throws its blobs from afar: the player closes in.
                        if ((sentinel.transform.position - player.transform.position).magnitude > 1.8f)
                            EndingTests.StandBy(player, sentinel);
                        FightTests.AimAt(sentinel);
                        Do("key Mouse0");
                        Program.Frames(40);
                    }
                    Assert.True(sentinel.Dead);
                    string seen = "";
                    Until(() => (seen = Look()).Contains("GhoulTerminal(Clone)"));
                    Assert.Contains("GhoulTerminal(Clone)", seen);
                    // Its blobs burst and go.
                    Until(() => Object.FindObjectsOfType<SentinelBlobScript>().Length == 0);

                    // The vapor gates' terminal, the third power station running, opens its two gates.
                    var gate = Reach<TwilightZone.VaporGateTerminal>(player, "TwilightZone-1");
                    Until(() => gate.State == TerminalState.Active);
                    SideQuestTests2.UseAt(player, gate);
                    Program.Frames(10);
                    Assert.Equal(TerminalState.NonActive, gate.State);
                    Assert.Equal(2, Object.FindObjectsOfType<Door>().Count(d => d.name.StartsWith("VaporGate") && d.State == TerminalState.Error && d.IsOpened));
                });
                Assert.DoesNotContain("Exception", errors);
            }
        }
    }
}
