using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Food, healing, found things, the fireplace and the effects that the code handles by id, played as Anna: what is
    // eaten feeds or heals by its effect, the workshop crafts her own bandage, the world's bush, residues, broken vehicle,
    // tripwire and cave diamond give what they hold, a lit fireplace warms, a poisoned weapon poisons, the torch's hit
    // gives TorchHit.
    public class FoodAndFindsTests
    {
        // The number that the HUD shows after the named icon (a stat bar's value follows its icon).
        static int Hud(string icon)
        {
            string[] lines = Screen().Split('\n');
            return int.Parse(lines[Array.IndexOf(lines, "(" + icon + ")") + 1]);
        }

        // Chooses the hot bar's slot of the item with its number key and uses it (F).
        static void UseFromHotBar(Player player, string id)
        {
            Do("key Alpha" + (Enumerable.Range(0, 9).First(i => player.Inventory.GetItem(i)?.id == id) + 1));
            Do("key F");
        }

        [Fact]
        public void RoastedMeatAndTheCarrotFeedAnnasBandageFromTheWorkshopHealsAndTheCocktailTints()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Meat", 1), ("Carrot", 1), ("Berries", 1), ("Wood", 4), ("Stone", 1));
            // Hungry and hurt, as after a day outside.
            player.satiety.value = 40f;
            player.Health.value = 50f;
            foreach (var (food, adds) in new[] { ("Meat", 30), ("Carrot", 10) })
            {
                int before = Hud("Satiety");
                UseFromHotBar(player, food);
                Until(() => Hud("Satiety") >= before + adds - 1);
                Assert.InRange(Hud("Satiety"), before + adds - 1, before + adds);
            }

            // The workshop's recipes hold the bandage; crafted by Anna it is her own, which heals by 25.
            Building workshop = CraftTests.BuildFromMenu<Building>(player, "Workshop", 1.5f);
            Until(() => workshop.GetComponent<BuildingUsable>().IsEnabled);
            SideQuestTests2.UseAt(player, workshop);
            Until(() => Shown("WorkshopWindow(Clone)"));
            CraftTests.Craft("Bandage");
            Until(() => player.Inventory.GetTotalItemCount("BandageAnna") == 1);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("Berries"));
            Do("key Escape");
            player.Buildings.AuthCloseCurrentBuilding();
            int health = Hud("Health");
            UseFromHotBar(player, "BandageAnna");
            Until(() => Hud("Health") >= health + 24);
            Assert.Equal(0, player.Inventory.GetTotalItemCount("BandageAnna"));

            // Kennicott's cocktail, from the dark matter lab, drunk, tints the camera while its effect lasts.
            SideQuestTests2.UseAt(player, Lying(player, "SideQuest-8", "DanielCocktail"));
            Until(() => player.Inventory.GetTotalItemCount("DanielCocktail") == 1);
            UseFromHotBar(player, "DanielCocktail");
            Colorful.FastVignette vignette = Object.FindObjectsOfType<Colorful.FastVignette>().Single(v => v.Color == new Color(0.49f, 0f, 0.86f));
            Until(() => vignette.enabled);
            Assert.True(player.HasEffect("DanielCocktail") && vignette.enabled);
        }

        // The item of that id lying on the tile, once the player has come to the tile and it is there.
        static ItemModel Lying(Player player, string tileId, string id)
        {
            player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId(tileId));
            Until(() => Object.FindObjectsOfType<ItemModel>().Any(m => m.id == id));
            return Object.FindObjectsOfType<ItemModel>().First(m => m.id == id);
        }

        [Fact]
        public void TheBushResiduesBrokenVehicleTripwireAndCaveDiamondGiveWhatTheyHold()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna();
            // The bush's berries are picked as berries; the shelter's residues, opened, spill all they hold.
            SideQuestTests2.UseAt(player, Lying(player, "Start-2", "BerriesFake"));
            Until(() => player.Inventory.GetTotalItemCount("Berries") == 1);
            BagTerminal residues = Object.FindObjectsOfType<BagTerminal>().Single(b => b.name.StartsWith("Residues"));
            SideQuestTests2.UseAt(player, residues);
            Func<string, bool> spilled = id => Object.FindObjectsOfType<ItemModel>().Any(m => m.id == id && (m.transform.position - residues.transform.position).magnitude < 4f);
            Until(() => spilled("Wood") && spilled("Stone") && spilled("Bandage"));
            Assert.True(spilled("Wood") && spilled("Stone") && spilled("Bandage"));

            // On the car quest's tile: the broken vehicle, searched, gives scrap, and the tripwire, disarmed, more.
            BrokenVenhicleTerminal vehicle = SideQuestTests.Reach<BrokenVenhicleTerminal>(player, "SideQuest-14");
            // The tile's creatures go (hunting the player, they would walk into the wire).
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            SideQuestTests2.UseAt(player, vehicle);
            Until(() => player.Inventory.GetTotalItemCount("Scrap") == 2);
            Assert.Equal(TerminalState.Error, vehicle.State);
            SideQuestTests2.UseAt(player, Object.FindObjectOfType<NetObjects.TripwireTrap>());
            Until(() => player.Inventory.GetTotalItemCount("Scrap") == 5);
            Assert.Equal(5, player.Inventory.GetTotalItemCount("Scrap"));

            // The cave diamond behind the submarine's blockade, picked up into the hand, lights the way.
            SideQuestTests2.UseAt(player, Lying(player, "SideQuest-17", "CaveDiamond"));
            Until(() => player.transform.Find("CaveDiamondLight") != null);
            Assert.Equal("CaveDiamond", player.equipment.EquippedWeapon.id);
            Assert.NotNull(player.transform.Find("CaveDiamondLight"));
        }

        [Fact]
        public void ALitFireplaceFromTheBuildMenuWarms()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Wood", 10));
            Burner fireplace = CraftTests.BuildFromMenu<Burner>(player, "Fireplace", 1.5f);
            Assert.True(fireplace.IsFireplace);
            CraftTests.Light(player, fireplace);
            // Cold, the player beside it warms up.
            player.warm.value = 30f;
            Until(() => player.warm.value > 40f);
            Assert.True(player.warm.value > 40f, "warm " + player.warm.value);
        }

        [Fact]
        public void APoisonedWeaponPoisonsTheCreatureItHitsAndThePoisonPassesAsPoisoning()
        {
            using var home = new TempHome();
            Player player = EnterWorld(skipTutorial: true);
            // Kept alive by the biting creature.
            player.ToggleGodeMode();
            // The poisons work through a weapon in the hand (the bare hand's hits carry no effects).
            player.Inventory.AuthAdd(new Item("Knife", 1));
            UseFromHotBar(player, "Knife");
            player.Inventory.AuthAdd(new Item("PoisonedWeapon", 1));
            player.Inventory.AuthAdd(new Item("Poison", 1));
            Creature creature = Object.FindObjectsOfType<Creature>().OrderBy(c => (c.transform.position - player.transform.position).sqrMagnitude).First();
            foreach (var (use, target) in new[] { ("PoisonedWeapon", "PoisonedWeapon"), ("Poison", "Poisoning") })
            {
                UseFromHotBar(player, use);
                Until(() => player.HasEffect("Poison") || player.GetHitEffects(HitEffectActivation.OnHit, HitEffectTarget.Target).Any());
                for (int i = 0; i < 300 && !creature.HasEffect(target); i++)
                {
                    if ((creature.transform.position - player.transform.position).magnitude > 1.5f)
                    {
                        FightTests.StepTowards(player.transform.position, creature.transform.position, 3);
                        continue;
                    }
                    FightTests.AimAt(creature);
                    Do("key Mouse0");
                    Program.Frames(20);
                }
                Assert.True(creature.HasEffect(target), target);
            }
            // The poison went from the player to the creature; the weapon's poison was one hit's.
            Until(() => !player.HasEffect("Poison"));
            Assert.False(player.HasEffect("Poison"));
            Assert.Empty(player.GetHitEffects(HitEffectActivation.OnHit, HitEffectTarget.Target));
        }

        [Fact]
        public void TheSmokeGuysTouchShowsThePhantomsEffectOnThePlayer()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna();
            player.ToggleGodeMode();
            // The mass grave's walk-in zone raises the smoke guys; the player stands by one of them.
            player.transform.position = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("SideQuest-2"));
            Until(() => Object.FindObjectOfType<S2DarkEntitySpawner>() != null);
            Vector3 zone = Object.FindObjectOfType<S2DarkEntitySpawner>().transform.position;
            player.transform.position = new Vector3(zone.x, 0f, zone.z);
            Until(() => Object.FindObjectsOfType<SmokeguyCreature>().Length == 2);
            Vector3 smokeguy = Object.FindObjectOfType<SmokeguyCreature>().transform.position;
            player.transform.position = new Vector3(smokeguy.x, 0f, smokeguy.z - 1f);
            Until(() => player.HasEffect("Smokeguy"));
            Assert.Contains("(Smokeguy)", Screen());
            Until(() => player.GetComponentsInChildren<VisualEffect>().Any(v => v.id == "PhantomEffect"));
            Assert.Contains(player.GetComponentsInChildren<VisualEffect>(), v => v.id == "PhantomEffect");
        }

        [Fact]
        public void TheGardensKitchenCooksASaladThatKeepsHungerAtBayAndARoastedPotato()
        {
            using var home = new TempHome();
            Player player = CraftTests.NewGameAsAnna(("Carrot", 2), ("Mushrooms", 1), ("Potato", 1));
            player.satiety.value = 40f;
            // The kitchen by the garden, used, lists the garden's recipes; a double click on one cooks it. While its
            // window is open, its scroll (the mouse wheel's) raises nothing.
            SideQuestTests2.UseAt(player, Object.FindObjectsOfType<Terminal>().Single(t => t.name == "Kitchen"));
            Until(() => Shown("KitchenWindow(Clone)"));
            string[] recipes = Screen().Split('\n').Where(l => l.StartsWith("[KitchenReciept(Clone)] (")).ToArray();
            Assert.Equal(new[] { "(Meat)", "(Salad)", "(RoastedPotato)" }, recipes.Select(l => l.Split(' ')[1]));
            Assert.DoesNotContain("Exception", Errors(() =>
            {
                foreach (string dish in new[] { "Salad", "RoastedPotato" })
                {
                    Do("dclick KitchenReciept(Clone)#" + (Array.FindIndex(recipes, l => l.EndsWith("(" + dish + ")")) + 1));
                    Until(() => player.Inventory.GetTotalItemCount(dish) == 1);
                }
            }));
            Assert.Equal(0, player.Inventory.GetTotalItemCount("Carrot") + player.Inventory.GetTotalItemCount("Mushrooms") + player.Inventory.GetTotalItemCount("Potato"));
            Do("key Escape");

            // Eaten, the salad feeds and its tasty food halves hunger while it lasts.
            int satiety = Hud("Satiety");
            UseFromHotBar(player, "Salad");
            Until(() => Hud("Satiety") >= satiety + 24);
            Assert.Contains("(TastyFood)", Screen());
            float fed = player.satiety.value, hunger = ((StatEffect)player.Effects.Single(e => e.Id == "Starvation").Behaviours[0]).CurrentDelta;
            Program.Frames(600);
            Assert.InRange(fed - player.satiety.value, 0.3f * -hunger * 10f, 0.7f * -hunger * 10f);
        }
    }
}
