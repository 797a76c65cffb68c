using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The Twilight zone as a player meets it: the military town's ropeway is broken, its generator takes the three spare
    // parts that lie beside it; repaired, the ropeway carries the player to the Twilight zone, whose three power stations
    // move the TwilightZone quest's steps in order; at the complex's entrance its dying guard talks to the player.
    public class TwilightZoneTests
    {
        [Fact]
        public void RopewayRepairedCarriesToThePowerStations()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                Reach<NetObjects.KennicottRopeway>(player, "MilitaryTown");
                Do("key Space");
                Assert.Contains("its generator needs repair", Screen());
                Reach<NetObjects.RopewayBrokenElement>(player, "MilitaryTown");
                Do("key Space");
                Assert.Contains("The generator needs 3 spare parts.", Screen());
                Assert.True(quests.IsTaskCompleted("TwilightZone", "M3Purpose2"));

                foreach (ItemModel part in Object.FindObjectsOfType<ItemModel>().Where(i => i.id == "RopewayDetail").ToList())
                {
                    player.transform.position = part.transform.position + new Vector3(0f, 0f, -1f);
                    Program.Frames(10);
                    Do("key Space");
                }
                Reach<NetObjects.RopewayBrokenElement>(player, "MilitaryTown");
                Do("key Space");
                Program.Frames(10);
                Assert.True(quests.IsTaskCompleted("TwilightZone", "M3Purpose3"));

                // The ropeway, now running, carries the player to the Twilight zone's town.
                Reach<NetObjects.KennicottRopeway>(player, "MilitaryTown");
                Do("key Space");
                Program.Frames(10);
                Vector3 zone = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("TwilightZone-1"));
                Assert.True((player.transform.position - zone).magnitude < 15f, player.transform.position.ToString());

                Until(() => Object.FindObjectsOfType<TwilightZone.PowerStationTerminal>().Length == 3);
                Program.Frames(30);
                foreach (var station in Object.FindObjectsOfType<TwilightZone.PowerStationTerminal>().ToList())
                {
                    player.transform.position = new Vector3(station.transform.position.x, 0f, station.transform.position.z - 1.5f);
                    Program.Frames(10);
                    Do("key Space");
                }
                Assert.True(quests.IsTaskCompleted("TwilightZone", "M3Purpose6"));
                Until(() => Object.FindObjectOfType<NetObjects.NewDoor>().IsOpened);
                Assert.True(Object.FindObjectOfType<NetObjects.NewDoor>().IsOpened);
                Do("key N");
                Do("click QuestLine(Clone)#1");
                Assert.Contains("(Done)\nFind the third power station\n(ToDo)\nGet ready to go", Screen());
                Do("key Escape");

                // Let into the laboratory (by its door, with its key card), the player is ready to go: the quest is done.
                player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("Laboratory"));
                Until(() => Object.FindObjectOfType<M4Lab.LaboratoryUITrigger>() != null);
                player.transform.position = Object.FindObjectOfType<M4Lab.LaboratoryUITrigger>().transform.position;
                Program.Frames(10);
                Assert.True(quests.IsQuestCompleted("TwilightZone"));
            }
        }

        // At the complex's entrance the dying ghoul talks to the player near him, under his name, and dies.
        [Fact]
        public void TheComplexGuardTalksToThePlayerNearHimAndDies()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                Reach<NetObjects.GhoulmannTerminal>(player, "TwilightZone-1");
                Until(() => Screen().Contains("Gabriel:"));
                Assert.Contains("Gabriel:", Screen());
                Until(() => Screen().Contains("Gabriel is dead."));
                Assert.Contains("Gabriel is dead.", Screen());
            }
        }
    }
}
