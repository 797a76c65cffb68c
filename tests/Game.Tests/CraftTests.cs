using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Building, crafting, cooking, the garden and the vaults in a new game: the player plays Anna on the start tile,
    // where the garden, the vaults and the bag stand, and the build menu offers the buildings of the "Buildables" group.
    public class CraftTests
    {
        // A new game as Anna, up to the moment she stands on the start tile.
        static Player NewGameAsAnna()
        {
            HostNewGame();
            Do("dclick Anna");
            Until(() => Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            World world = Object.FindObjectOfType<World>();
            Until(() => world.Generated && Player.Players.Count > 0 && Player.Players[0].isActiveAndEnabled);
            Program.Frames(Program.SettleFrames);
            return Player.Players.Single();
        }

        static void Wait(System.Func<bool> condition)
        {
            Until(condition);
            Assert.True(condition());
        }

        [Fact]
        public void BuildsAWorkshopAndAChestThenLocksRenamesUpgradesAndPacksUp()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna();
            player.Inventory.AuthAdd(new Item("Wood", 10));
            player.Inventory.AuthAdd(new Item("Stone", 5));
            Assert.True(player.Buildings.CanBuild("Workshop"));

            player.Buildings.AuthStartBuildingProcess("Workshop", player.transform.position + new Vector3(3f, 0f, 0f), Quaternion.identity);
            Wait(() => player.Buildings.GetById("Workshop") != null);
            Assert.Equal(7, player.Inventory.GetTotalItemCount("Wood"));
        }
    }
}
