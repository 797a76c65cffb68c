using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The crystal resource of the Radiostation region, played through the start's input: hit, it gives the hitter Crystal
    // (Dark Crystal only while its terminal is dark: the resource reads the state of its own networked terminal).
    public class CrystalTests
    {
        [Fact]
        public void TheRegionsCrystalHitGivesCrystal()
        {
            using var home = new TempHome();
            Player player = NewGameTests.EnterWorld(skipTutorial: true);
            player.ToggleGodeMode();
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            // The player goes to the region, beside its crystal.
            Vector3 region = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("Radiostation-1"));
            player.transform.position = region;
            NewGameTests.Until(() => Object.FindObjectsOfType<CrystalResource>().Length > 0);
            CrystalResource crystal = Object.FindObjectsOfType<CrystalResource>().Single();
            player.transform.position = crystal.transform.position + new Vector3(0f, 0f, -1.5f);
            // The game starts at night, when a crystal may turn dark (once a night); it turns back at dawn.
            var terminal = crystal.GetComponentInChildren<CrystalResourceTerminal>();
            NewGameTests.Until(() => terminal.GetCrystalState() == CrystalResourceState.Simple);
            Assert.Contains(Look().Split('\n'), l => l.Trim().StartsWith("CrystalResource(Clone)"));

            NewGameTests.Until(() =>
            {
                FightTests.AimAt(crystal);
                Do("key Mouse0");
                Program.Frames(60);
                return player.Inventory.GetTotalItemCount("Crystal") > 0;
            });
            Assert.Equal(0, player.Inventory.GetTotalItemCount("DarkCrystal"));
            Assert.True(crystal.Health.value < 300f);
        }
    }
}
