using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The car quest (S14Car) as a player meets it: walking in blows the wreck up; a can picked up before the car is found
    // fills the first fuel step with its thought; the car, found empty, asks for fuel; the generator opens the garage; the
    // other two cans fill the fuel steps; the car, fuelled, opens its passengers' window, whose start button takes the
    // player on the ride to the far end of the tile, which ends the quest.
    public class CarQuestTests
    {
        [Fact]
        public void FuelTheCarAndRideIt()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                Q14AnimateBrokenJeep wreck = Reach<Q14AnimateBrokenJeep>(player, "SideQuest-14");
                player.transform.position = wreck.transform.position - Vector3.up;
                Program.Frames(30);
                Assert.Equal("AfterBoom", wreck.State.Id);

                Reach<Q14FuelTankTerminal>(player, "SideQuest-14");
                Do("key Space");
                Program.Frames(10);
                Assert.Contains("Fuel. A car would run on this", Screen());
                Assert.True(quests.IsTaskCompleted("S14Car", "S14Task2-1"));

                Q14CarTerminal car = Reach<Q14CarTerminal>(player, "SideQuest-14");
                Do("key Space");
                Assert.Contains("The tank is empty", Screen());
                Assert.True(quests.IsTaskCompleted("S14Car", "S14Task1"));

                Reach<Q14GeneatorTerminal>(player, "SideQuest-14");
                Do("key Space");
                Assert.Equal(TerminalState.Error, Object.FindObjectOfType<Q14SkladTerminal>().State);
                for (int i = 2; i <= 3; i++)
                {
                    Reach<Q14FuelTankTerminal>(player, "SideQuest-14");
                    Do("key Space");
                    Program.Frames(10);
                    Assert.True(quests.IsTaskCompleted("S14Car", "S14Task2-" + i));
                }

                Reach<Q14CarTerminal>(player, "SideQuest-14");
                Do("key Space");
                Do("key Space");
                Program.Frames(40);
                Assert.Contains("[StartButton] Start the car", Screen());
                Do("dclick StartButton");
                Program.Frames(60 * 57);
                Assert.Equal("ArrivedCar", car.State.Id);
                Assert.True((player.transform.position - car.transform.position).z > 14f);
                Assert.True(quests.IsQuestCompleted("S14Car"));

                Do("key N");
                Assert.Contains("[QuestLine(Clone)] The car", Screen());
            }
        }
    }
}
