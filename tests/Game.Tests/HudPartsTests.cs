using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The HUD's parts: an item picked up shows as "item received"; Back (Escape) cancels the search of a snow pile,
    // which then stays whole; a player put on a tile that is not there yet sees the client director's black screen
    // until it is.
    public class HudPartsTests
    {
        [Fact]
        public void ItemReceivedShowsBackCancelsASearchAndTheBlackScreenCoversLoading()
        {
            using (new TempHome())
            {
                Player player = CraftTests.NewGameAsAnna();
                ItemModel berries = Object.FindObjectsOfType<ItemModel>().First(i => i.id == "Berries");
                SideQuestTests2.UseAt(player, berries, 1f);
                Until(() => player.Inventory.GetTotalItemCount("Berries") == 1);
                Assert.Contains("berries\n+1\n(Berries)", Screen());

                var pile = Object.FindObjectOfType<SnowPileTerminal>();
                SideQuestTests2.UseAt(player, pile);
                Until(() => player.States.CurrentState == PlayerStateController.StateCode.Tinkering);
                Do("key Escape");
                Until(() => player.States.CurrentState == PlayerStateController.StateCode.Normal);
                Program.Frames(300);
                Assert.Equal(PlayerStateController.StateCode.Normal, player.States.CurrentState);
                Assert.Equal(TerminalState.NonActive, pile.State);

                var screen = Object.FindObjectOfType<BrandNewUI.WindowsRoot>()
                    .GetInitializedWindow<BrandNewUI.ClientDirectorBlackScreen>(BrandNewUI.WindowType.BlackScreen_ClientDirector).GetComponent<UnityEngine.UI.Image>();
                player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-11-2"));
                Until(() => !player.Locator.ClientDirector.Ready);
                Assert.True(screen.gameObject.activeInHierarchy);
                Until(() => !screen.gameObject.activeInHierarchy);
                Assert.True(player.Locator.ClientDirector.Ready);
                Assert.False(screen.gameObject.activeInHierarchy);
            }
        }
    }
}
