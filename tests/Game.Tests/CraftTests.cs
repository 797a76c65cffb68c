using System;
using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Building, crafting, cooking, the garden and the vaults in a new game: the player plays Anna on the start tile,
    // where the garden, the vaults and the bag stand, and the build menu offers the buildings of the "Buildables" group.
    public class CraftTests
    {
        // A new game as Anna who skips the tutorial and can build, with the start tile's objects in place, its creature
        // gone, and the items (id, count) given in her bag (what she gathered or found).
        internal static Player NewGameAsAnna(params (string Id, int Count)[] carried)
        {
            Player player = QuestTests.NewGame();
            Do("dclick SkipButton");
            Until(() => Object.FindObjectsOfType<Vault>().Length == 2 && player.Skills.Learned("Build"));
            // The creatures are gone (their loot with them): the start tile's one comes to bite and would stand where a
            // building or the mouse goes.
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            foreach (var (id, count) in carried)
                player.Inventory.AuthAdd(new Item(id, count));
            return player;
        }

        static void Wait(Func<bool> condition)
        {
            Until(condition);
            Assert.True(condition());
        }

        // Builds the building beside the player (as the build menu's placement does) and waits until it stands.
        // Places the building whose ghost is shown at the aimed point beside the player (Mouse0), and waits until it stands.
        internal static T Place<T>(Player player, string id, float x) where T : Component
        {
            // As a user moves the mouse beside the player, and on until the ghost shows that it fits. The ghost first
            // stands where the mouse was left (by an earlier test, or in front of the player), and may fit there.
            var ghost = Object.FindObjectOfType<BrandNewUI.FakeBuildable>();
            for (int i = 0; i == 0 || i < 8 && !ghost.IsCorrect; i++)
            {
                Vector3 at = player.transform.position + new Vector3(x, 0f, 0.2f * i);
                Do(FormattableString.Invariant($"aim {at.x} {at.z}"));
            }
            Do("key Mouse0");
            Wait(() => Object.FindObjectsOfType<T>().Any(b => b.name.StartsWith(id)) && player.States.CurrentState == PlayerStateController.StateCode.Normal
                && !player.Buildings.IsInBuildingProcess);
            return Object.FindObjectsOfType<T>().Single(b => b.name.StartsWith(id));
        }

        // Places a building from the build menu (B).
        // A double click on the recipe of that id among the workshop window's recipes crafts it.
        internal static void Craft(string id)
        {
            string[] recipes = Screen().Split('\n').Where(l => l.StartsWith("[WorkshopRecieptIcon(Clone)]")).ToArray();
            Assert.Contains("[WorkshopRecieptIcon(Clone)] (" + id + ")", recipes);
            Do("dclick WorkshopRecieptIcon(Clone)#" + (Array.IndexOf(recipes, "[WorkshopRecieptIcon(Clone)] (" + id + ")") + 1));
        }

        internal static T BuildFromMenu<T>(Player player, string id, float x) where T : Component
        {
            Do("key B");
            Do("dclick " + id);
            return Place<T>(player, id, x);
        }

        // Space beside a building opens it, once it can be used (a few seconds after it stands).
        static void Open(Player player, Building building)
        {
            Wait(() => building.GetComponent<BuildingUsable>().IsEnabled);
            SideQuestTests2.UseAt(player, building);
            Wait(() => player.Buildings.InBuilding);
        }

        [Fact]
        public void BuildsAWorkshopAndAChestThenLocksRenamesUpgradesAndPacksUp()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna(("Wood", 10), ("Stone", 5));

            Building workshop = BuildFromMenu<Building>(player, "Workshop", 1.5f);
            Assert.Equal(7, player.Inventory.GetTotalItemCount("Wood"));
            Building chest = BuildFromMenu<Building>(player, "Chest", -1f);
            Assert.Equal(5, player.Inventory.GetTotalItemCount("Wood"));

            Open(player, chest);
            // The chest's window: its lock, its name field and its upgrade button, each through its command.
            Wait(() => Shown("ChestWindow(Clone)"));
            Do("dclick LockToggle");
            Do("dclick InputFieldSelectable");
            Do("dclick InputField");
            Do("type Home");
            Do("key Return");
            Do("dclick UpgradeButton");
            Wait(() => chest.Level == 2);
            Assert.True(chest.LockedForOrherPlayers);
            Assert.Equal("Home", chest.CustomName);
            Assert.Equal(1, player.Inventory.GetTotalItemCount("Wood"));
            player.Buildings.AuthCloseCurrentBuilding();

            Open(player, workshop);
            // The workshop's window packs it up.
            Wait(() => Shown("WorkshopWindow(Clone)"));
            Do("dclick PackupButton");
            Wait(() => player.Buildings.GetById("Workshop").IsPacked);

            // The shelter's window puts the player to sleep in it.
            player.Inventory.AuthAdd(new Item("Wood", 4));
            Building shelter = BuildFromMenu<Building>(player, "Shelter", 1.5f);
            Open(player, shelter);
            Wait(() => Shown("ShelterWindow(Clone)"));
            // A skill of its tree, chosen, shows its name and description.
            Do("click Skill(Clone)");
            Assert.Contains("Shows the map of the world", Screen());
            Do("dclick SleepButton");
            Wait(() => player.States.CurrentState == PlayerStateController.StateCode.Sleeping);
        }

        // Stands the player beside an object of the world (within reach of its use).
        static T Reach<T>(Player player, Func<T, bool> which = null) where T : Component
        {
            T target = Object.FindObjectsOfType<T>().First(t => which == null || which(t));
            player.transform.position = target.transform.position + new Vector3(1f, 0f, 0f);
            return target;
        }

        // The camera, which follows the player smoothly, catches up with where the player was put.
        internal static void CameraFollows() => Object.FindObjectOfType<BrandNewUI.CameraMovement>().ResetPosition();

        // Aims the mouse at the object and clicks (Mouse0): the player uses what is under the mouse.
        static void ClickAt(Component target)
        {
            CameraFollows();
            Do(FormattableString.Invariant($"aim {target.transform.position.x} {target.transform.position.z}"));
            Do("key Mouse0");
        }

        [Fact]
        public void CraftsAStoneAxeAtTheWorkshop()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna(("Wood", 6), ("Stone", 3));
            Building workshop = BuildFromMenu<Building>(player, "Workshop", 1.5f);

            // Using the workshop opens its window with the recipes of its level; a double click on one crafts it.
            Open(player, workshop);
            Wait(() => Shown("WorkshopWindow(Clone)"));
            Craft("StoneAxe");
            Wait(() => player.Inventory.GetTotalItemCount("StoneAxe") == 1);
            Assert.Equal(1, player.Inventory.GetTotalItemCount("Wood"));
            Assert.Equal(1, player.Inventory.GetTotalItemCount("Stone"));
        }

        // The workshop upgrades level by level to its tenth, each upgrade showing its cost (the wood and stone of that
        // level, given before it); at the tenth its upgrade panel gives way to the recipes.
        [Fact]
        public void UpgradesTheWorkshopToTheTenthLevel()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna(("Wood", 3), ("Stone", 1));
            Building workshop = BuildFromMenu<Building>(player, "Workshop", 1.5f);
            Open(player, workshop);
            Wait(() => Shown("WorkshopWindow(Clone)"));
            string errors = Errors(() =>
            {
                for (int level = 2; level <= 10; level++)
                {
                    int wood = workshop.UpgradeCost.GetAmount(ResourceType.Wood, player), stone = workshop.UpgradeCost.GetAmount(ResourceType.Stone, player);
                    player.Inventory.AuthAdd(new Item("Wood", wood));
                    player.Inventory.AuthAdd(new Item("Stone", stone));
                    Do("click UpgradeButton");
                    string screen = Screen().Replace("\r", "");
                    Assert.Contains("UPGRADE THE WORKSHOP TO LEVEL " + level, screen);
                    Assert.Contains($"(Wood)\n{wood}/{wood}\n(Stone)\n{stone}/{stone}", screen);
                    Do("dclick UpgradeButton");
                    Wait(() => workshop.Level == level);
                }
                Do("click UpgradeButton");
            });
            Assert.DoesNotContain("UPGRADE THE WORKSHOP", Screen());
            Assert.Equal(10, workshop.Level);
            Assert.DoesNotContain("Exception", errors);
        }

        // Aims at the fire beside the player and clicks it (Mouse0) until it burns: each click takes a wood from the bag
        // and raises the chance.
        internal static void Light(Player player, Burner fire)
        {
            for (int i = 0; i < 6 && !fire.IsBurning; i++)
            {
                Do(FormattableString.Invariant($"aim {fire.transform.position.x} {fire.transform.position.z}"));
                Do("key Mouse0");
                Program.Frames(Program.SettleFrames);
            }
            Assert.True(fire.IsBurning);
        }

        // The hot bar's slot that holds the item, as the start names it (the n-th "InventorySlot(Clone)").
        static string SlotOf(string id) => "InventorySlot(Clone)#" + (Object.FindObjectsOfType<Transform>()
            .Where(t => t.name == "InventorySlot(Clone)").ToList().FindIndex(t => t.GetComponent<BrandNewUI.InventorySlotUI>().ItemId == id) + 1);

        [Fact]
        public void LightsACampfirePlacedFromItsItemAndRoastsMeatThenSmeltsIronInTheFurnace()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna(("Campfire", 1), ("Wood", 20), ("RawMeat", 1), ("Iron", 1));
            // The campfire kit used from the hot bar shows the campfire's ghost.
            player.Buildings.AuthBuildWithItem(player.Inventory.GetItem(player.Inventory.FindSlot(i => i != null && i.id == "Campfire")));
            Burner fire = Place<Burner>(player, "CampfireActive", 1.5f);
            Wait(() => player.Inventory.GetTotalItemCount("Campfire") == 0);
            Burner furnace = BuildFromMenu<Burner>(player, "Furnace", -1.5f);
            Light(player, fire);

            // The meat dragged from its slot onto the fire roasts there.
            Do("drag " + SlotOf("RawMeat") + " CampfireActive(Clone)");
            Wait(() => fire.IsRoasting);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("RawMeat"));
            Wait(() => Object.FindObjectsOfType<ItemModel>().Any(m => m.id == "Meat"));

            // Iron smelts only in a furnace: dragged onto the campfire it stays in the bag; the furnace, lit likewise, makes
            // it steel.
            Do("drag " + SlotOf("Iron") + " CampfireActive(Clone)");
            Assert.Equal(1, player.Inventory.GetTotalItemCount("Iron"));
            Light(player, furnace);
            Do("drag " + SlotOf("Iron") + " Furnace(Clone)");
            Wait(() => furnace.IsRoasting);
            Wait(() => Object.FindObjectsOfType<ItemModel>().Any(m => m.id == "Steel"));
        }

        [Fact]
        public void PlantsTheSeedAndHarvestsCarrotsTheNextDay()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna();
            SideQuestTests2.UseAt(player, Object.FindObjectOfType<ItemGiver>());
            Wait(() => QuestSystem.GetInstance().CheckQuestItem("SeedCarrot"));

            // Mouse0 at the seed bed plants it, the beds beside it (each reached on its own) harvest.
            ClickAt(Reach<Gardener>(player));
            Wait(() => !QuestSystem.GetInstance().CheckQuestItem("SeedCarrot"));
            Plants bed = Object.FindObjectsOfType<Plants>().Single(p => p.placeId == "Carrot0");
            Assert.Equal(VegetableStatus.Planted, bed.GardenController.GetStatus("Carrot0"));

            // A day passes; the player eats and warms up now and then, as a player does.
            for (int frames = 0; frames < FramesPerDay; frames += 600)
            {
                Program.Frames(600);
                player.satiety.value = player.satietyMax.value;
                player.warm.value = player.warmMax.value;
                player.Health.value = player.HealthMax.value;
            }
            Assert.Equal(VegetableStatus.Growed, bed.GardenController.GetStatus("Carrot0"));
            SideQuestTests2.UseAt(player, bed);
            Wait(() => player.Inventory.GetTotalItemCount("Carrot") == 3);
        }

        [Fact]
        public void SearchesTheVaultAndOpensTheLockedOneWithItsKey()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna();
            Vault vault = Object.FindObjectsOfType<Vault>().First(v => v.name.StartsWith("Vault"));
            SideQuestTests2.UseAt(player, vault);
            Wait(() => player.States.CurrentState == PlayerStateController.StateCode.Tinkering);
            // After the search, the vault's window shows what it holds; a shift-click takes an item into the bag.
            Wait(() => Shown("VaultWindow(Clone)"));
            Assert.Equal("Interface:VaultSearched", vault.HintText);
            Assert.Contains("[StorageSlot(Clone)] (VaultKey)", Screen());
            Do("hold LeftShift");
            Do("click StorageSlot(Clone)");
            Do("release LeftShift");
            Wait(() => player.Inventory.GetTotalItemCount("VaultKey") == 1);
            Assert.Equal(0, vault.Inventory.CountTotal("VaultKey"));
            Do("key Escape");

            // The key dragged from the bag onto the locked vault opens it, and it is searched.
            Vault locked = Reach<Vault>(player, v => v.name.StartsWith("LockedVault"));
            Assert.Equal("Interface:VaultLocked", locked.HintText);
            CameraFollows();
            Do("drag " + FetchQuestTests.Slot("(VaultKey)") + " LockedVault(Clone)");
            Wait(() => locked.HintText == "Interface:VaultSearched");
            Do("key Escape");

            // The bag lying by the vaults, clicked, throws out one of its items.
            int items = Object.FindObjectsOfType<ItemModel>().Count(m => m.id == "RawMeat" || m.id == "Wood");
            ClickAt(Reach<BagTerminal>(player));
            Wait(() => Object.FindObjectsOfType<ItemModel>().Count(m => m.id == "RawMeat" || m.id == "Wood") > items);

            // The snow pile east of the start, searched with Space, breaks and throws out what it held.
            SnowPileTerminal pile = Reach<SnowPileTerminal>(player);
            Func<int> loot = () => Object.FindObjectsOfType<ItemModel>().Count(m => (m.transform.position - pile.transform.position).magnitude < 3f);
            int before = loot();
            Program.Frames(Program.SettleFrames);
            Do("key Space");
            Wait(() => player.States.CurrentState == PlayerStateController.StateCode.Tinkering);
            Wait(() => pile.State == TerminalState.Error);
            Wait(() => loot() > before);
        }

        // The hub's workbench (once the player has a workshop) and training terminal (once a shelter), used with Space,
        // open the workshop's recipes and the shelter's skills there.
        [Fact]
        public void TheHubsWorkbenchAndTrainingTerminalOpenTheirWindows()
        {
            using var home = new TempHome();
            Player player = NewGameAsAnna(("Wood", 7), ("Stone", 1));
            BuildFromMenu<Building>(player, "Workshop", 1.5f);
            BuildFromMenu<Building>(player, "Shelter", -1.5f);

            // The hub, three tiles east (centred at (775, 625)): the workbench at (779, 619), the terminal at (783, 619).
            player.transform.position = new Vector3(779f, 0f, 617.8f);
            Wait(() => Object.FindObjectOfType<Hub.Workbench>() != null);
            Program.Frames(Program.SettleFrames);
            Do("key Space");
            Wait(() => Shown("WorkbenchWindow(Clone)"));
            Assert.Contains("[WorkshopRecieptIcon(Clone)] (StoneAxe)", Screen());
            Do("key Escape");
            Wait(() => !Shown("WorkbenchWindow(Clone)"));

            player.transform.position = new Vector3(783f, 0f, 617.8f);
            Program.Frames(Program.SettleFrames);
            Do("key Space");
            Wait(() => Shown("TrainingTerminalWindow(Clone)"));
        }
    }
}
