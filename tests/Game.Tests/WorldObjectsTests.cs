using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests2;

namespace Game.Tests
{
    // The world's objects by the Hydra station (MainQuest-7) as a player meets them: the museum's map, used (Space),
    // opens its window; each laser tower lights its laser and arms the next (the first for 5 scrap), the last opens the
    // central door and lights its lamp; a campfire lit beside the player in the snowdrift warms it, and the snow melts
    // away.
    public class WorldObjectsTests
    {
        [Fact]
        public void TheMuseumMapTheLaserTowersAndTheSnowdrift()
        {
            using (new TempHome())
            {
                Player player = CraftTests.NewGameAsAnna(("Wood", 10), ("Stone", 5));
                UseAt(player, SideQuestTests.Reach<MuseumMapTerminal>(player, "MainQuest-7"));
                Until(() => Shown("MuseumMapWindow(Clone)"));
                Assert.Contains("Map", Screen().Split('\n'));
                Do("key Escape");

                LaserTowerTerminal[] towers = Object.FindObjectsOfType<LaserTowerTerminal>().OrderBy(t => t.transform.position.z).ToArray();
                // Each tower is armed by the one before it. The first asks for 5 scrap: used without it, it stays dark and
                // the player thinks so; with the scrap (the car quest's wrecks give it) it takes it.
                Assert.Equal(TerminalState.Error, towers[1].State);
                UseAt(player, towers[0]);
                Until(() => Screen().Contains("I need five pieces of scrap to fix this tower."));
                Assert.Equal(TerminalState.NonActive, towers[0].State);
                player.Inventory.AuthAdd(new Item("Scrap", 5));
                // A terminal, once used, waits a moment before it can be used again.
                Until(() => towers[0].CanBeUsedBy(player));
                foreach (LaserTowerTerminal tower in towers)
                {
                    Assert.Equal(TerminalState.NonActive, tower.State);
                    UseAt(player, tower);
                    Until(() => tower.State == TerminalState.Active);
                    Assert.True(tower.GetComponentInChildren<Laser>(true).gameObject.activeSelf);
                }
                Assert.Equal(0, player.Inventory.GetTotalItemCount("Scrap"));
                Door door = Object.FindObjectsOfType<Door>().Single(d => d.name == "CentralDoor");
                Until(() => door.State == TerminalState.Error);
                Assert.Equal(TerminalState.Error, door.State);
                Assert.True(Object.FindObjectOfType<StreetLamp>().IsLighted);

                // The player stands at the snowdrift's east edge and lights a campfire just outside it (not on the snow),
                // whose warmth melts the snow.
                SnowdriftTrigger drift = Object.FindObjectOfType<SnowdriftTrigger>();
                player.transform.position = new Vector3(drift.transform.position.x + 1.5f, 0f, drift.transform.position.z);
                CraftTests.Light(player, CraftTests.BuildFromMenu<Burner>(player, "CampfireActive", 1.5f));
                Until(() => drift == null);
                Assert.True(drift == null);
            }
        }
    }
}
