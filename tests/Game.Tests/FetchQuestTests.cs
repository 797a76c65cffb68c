using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.EndingTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The daily fetch quest (S14DailySurvivor): the hub's terminal, usable once the hub is powered, unlocks the fetch
    // shop; the shop asks for an item of a category, which the player picks up in the world, moves from the equipment
    // into the bag and from the bag into the shop's window; sent, the item is taken and a reward lies by the shop.
    public class FetchQuestTests
    {
        static readonly string[] Asked = { "Knife", "Bow", "Jacket", "Boots", "Dynamite" };

        [Fact]
        public void CarryTheAskedItemToTheFetchShopAndGetTheReward()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                // The player is kept alive (god mode, as the developer console gives it): the start tile's creatures hunt.
                player.ToggleGodeMode();

                // The hub: the power supply starts the main generator, whose window powers the hub.
                Travel(player, "Hub-1");
                Until(() => Object.FindObjectOfType<FetchQuestItemTaker>() != null);
                StandBy(player, Object.FindObjectOfType<Hub.HubPowerSuplyTerminal>());
                Do("key Space");
                StandBy(player, Object.FindObjectOfType<Hub.HubMainGeneratorTerminal>());
                Do("key Space");
                Do("dclick ActivateButton");
                Until(() => Object.FindObjectOfType<HubDayCounter>().Active);
                Do("key Escape");
                var shop = Object.FindObjectOfType<FetchQuestItemTaker>();
                Assert.False(shop.IsActive);
                StandBy(player, Object.FindObjectOfType<TerminalCustomQuestEvent>());
                Do("key Space");
                Until(() => shop.IsActive);
                Assert.True(shop.IsActive);

                // The asked item lies on the start tile: picked up, it is equipped.
                string asked = Asked.Single(id => shop.CanPutItem(new Item(id, 1)));
                Travel(player, "Start-2");
                Until(() => Object.FindObjectsOfType<ItemModel>().Any(i => i.id == asked));
                ItemModel lying = Object.FindObjectsOfType<ItemModel>().First(i => i.id == asked);
                player.transform.position = lying.transform.position + new Vector3(0f, 0f, -1f);
                Program.Frames(10);
                // Facing it (the bow's arrows lie 1 m behind the player).
                CraftTests.CameraFollows();
                FightTests.AimAt(lying);
                Program.Frames(Program.SettleFrames);
                Do("key Space");
                Until(() => player.equipment.GetAllItems().Any(i => i.id == asked));

                // In the equipment window (V) the item, dragged onto the bag's first slot, goes into the bag.
                Do("key V");
                Do("drag " + Slot("(" + asked + ")") + " InventorySlot(Clone)");
                Do("key V");
                Until(() => player.Inventory.GetTotalItemCount(asked) == 1);
                Assert.Equal(1, player.Inventory.GetTotalItemCount(asked));

                // At the shop: its window asks for the category; the item, dragged from the bag onto the shop's slot,
                // is handed in with the send button.
                Travel(player, "Hub-1");
                Until(() => Object.FindObjectOfType<FetchQuestItemTaker>() != null);
                shop = Object.FindObjectOfType<FetchQuestItemTaker>();
                // A building becomes usable 4 s after it appears.
                Until(() => shop.GetComponent<ScottyBuildingUsable>().enabled);
                StandBy(player, shop);
                Do("key Space");
                Assert.Contains("bring me: " + shop.RequiredCategory, Screen());
                Do("drag " + Slot("(" + asked + ")") + " StorageSlot(Clone)");
                Do("dclick SendButton");
                Program.Frames(60);
                Assert.Equal(0, player.Inventory.GetTotalItemCount(asked));
                Assert.Contains(Object.FindObjectsOfType<ItemModel>(), i => new[] { "Berries", "RawMeat", "EnergyBar" }.Contains(i.id)
                    && (i.transform.position - shop.transform.position).magnitude < 3f);
                Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S14DailySurvivor", "S14Bring"));
            }
        }

        // The name (name#n among the objects of its name) of the object whose line on the screen shows the item's icon:
        // an object's icon follows its text, if it has one (a slot's key).
        internal static string Slot(string icon)
        {
            string[] lines = Screen().Split('\n').Select(l => l.Trim()).ToArray();
            int at = System.Array.FindIndex(lines, l => l.EndsWith("] " + icon));
            string name = lines[at].Split(']')[0].TrimStart('[');
            int before = lines.Take(at).Count(l => l.StartsWith("[" + name + "] ") && !l.EndsWith(")"));
            bool hasText = at > 0 && lines[at - 1].StartsWith("[" + name + "] ") && !lines[at - 1].EndsWith(")");
            return name + "#" + (hasText ? before : before + 1);
        }

        // The player goes to the tile's centre in steps of 20 m (its things, its inventory among them, follow it from
        // tile to tile).
        internal static void Travel(Player player, string tileId)
        {
            Vector3 from = player.transform.position, to = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId(tileId));
            int steps = Mathf.CeilToInt((to - from).magnitude / 20f);
            for (int i = 1; i <= steps; i++)
            {
                player.transform.position = Vector3.Lerp(from, to, (float)i / steps);
                Program.Frames(30);
            }
        }
    }
}
