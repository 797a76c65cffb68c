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
    // The tutorial played from Play to the map: walking and turning the camera, eating, the tent from the chest, the
    // shelter and its sprint skill, the workshop and its axe, packing up, the house on the home tile, its cellar's hatch
    // (without a torch in the hand: the thought of a torch), the campfire and the stick that it roasts into the torch,
    // the hatch again with the torch in the hand, down to the cellar where the map lies.
    public class TutorialTests
    {
        // A tip's text as the hint window shows it: a word between bars is in the highlight colour.
        static void Tip(string text)
        {
            string[] parts = text.Split('|');
            text = parts.Length == 3 ? parts[0] + "<B><COLOR=#FF9900FF>" + parts[1] + "</COLOR></B>" + parts[2] : text;
            Until(() => Screen().Contains(text));
            Assert.Contains(text, Screen());
        }

        // The hot bar's slot that holds the item (the n-th "InventorySlot(Clone)").
        static int SlotOf(string id) => Object.FindObjectsOfType<Transform>().Where(t => t.name == "InventorySlot(Clone)").ToList()
            .FindIndex(t => t.GetComponent<BrandNewUI.InventorySlotUI>().ItemId == id) + 1;

        // Space at a building once it can be used (a few seconds after it stands) opens it.
        static void Enter(Player player, Building building)
        {
            Until(() => building.GetComponent<BuildingUsable>().IsEnabled);
            SideQuestTests2.UseAt(player, building);
            Until(() => player.Buildings.InBuilding);
        }

        [Fact]
        public void PlaysTheTutorialFromPlayToTheMap()
        {
            using var home = new TempHome();
            Player player = QuestTests.NewGame();
            Do("dclick PlayButton");
            // Kept alive (god mode, as the developer console gives it): the creatures of the tiles around hunt.
            player.ToggleGodeMode();
            // The start tile's creature would come to bite and stand where the buildings go.
            foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                creature.LocalClient.RequestDelete(creature.UID, null, true);
            Tip("WALK WITH");
            Do("hold W");
            Program.Frames(10);
            Do("release W");
            Tip("TURN THE CAMERA WITH");
            Do("key Q");
            Tip("EAT THE ENERGY BAR");
            Do("key Alpha3");
            Do("key F");
            Tip("TAKE A TENT FROM THE |CHEST|");

            SideQuestTests2.UseAt(player, Object.FindObjectsOfType<CompleteTutorialStep>().Single(s => s.name == "ChestWithTents"));
            Tip("OPEN THE BUILDINGS MENU");
            // What she gathered, and the Mobility point that felling trees gives.
            player.Inventory.AuthAdd(new Item("Wood", 30));
            player.Inventory.AuthAdd(new Item("Stone", 15));
            Experience mobility = player.Experience.Get(ExperienceType.Mobility);
            mobility.Value = mobility.Next;
            // The toolbar's Buildings button, the shelter's recipe, the ground: each shows the next tip.
            Do("dclick Buildings");
            Tip("CHOOSE THE |SHELTER|");
            Do("dclick Shelter");
            Tip("CLICK ON THE GROUND TO BUILD");
            Building shelter = CraftTests.Place<Building>(player, "Shelter", 1.5f);
            Tip("ENTER THE |SHELTER|");
            Enter(player, shelter);
            Tip("LEARN THE |SPRINT| SKILL");
            // The sprint is the third skill of its branch, which a shelter of level 3 teaches.
            Do("dclick UpgradeButton");
            Until(() => shelter.Level == 2);
            Do("dclick UpgradeButton");
            Until(() => shelter.Level == 3);
            Do("dclick Skill(Clone)#3");
            Until(() => player.Skills.Learned("Sprint"));
            Do("key Escape");

            player.Inventory.AuthAdd(new Item("Wood", 20));
            player.Inventory.AuthAdd(new Item("Stone", 10));
            Tip("OPEN THE BUILDINGS MENU");
            Building workshop = CraftTests.BuildFromMenu<Building>(player, "Workshop", -1.5f);
            Tip("ENTER THE |WORKSHOP|");
            Enter(player, workshop);
            Tip("CRAFT A |STONE AXE|");
            CraftTests.Craft("StoneAxe");
            // The recipe's submit completes the hint system's craft step too.
            Until(() => player.Tutorial.ClickCraftAxeStep.IsComplete);
            Assert.True(player.Tutorial.ClickCraftAxeStep.IsComplete);
            Tip("PACK UP THE |SHELTER| AND THE");
            Do("dclick PackupButton");
            Until(() => player.Buildings.GetById("Workshop").IsPacked);
            Enter(player, shelter);
            Do("dclick PackupButton");
            Tip("FOLLOW THE MARKER ON THE MAP");
            Assert.Contains("There is a house marked on the map.", Screen());

            // The house on the home tile, come to.
            Vector3 house = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("HomeTutorial"));
            player.transform.position = house + new Vector3(0f, 0f, -8f);
            Until(() => Object.FindObjectOfType<ClickTeleporter>() != null);
            player.transform.position = house + new Vector3(0f, 0f, -2f);
            Tip("GO DOWN INTO THE |CELLAR|");
            var hatch = Object.FindObjectOfType<ClickTeleporter>();
            SideQuestTests2.UseAt(player, hatch);
            Tip("LIGHT THE |CAMPFIRE|");
            Assert.Contains("A torch would light the way in the dark.", Screen());

            player.Inventory.AuthAdd(new Item("Wood", 20));
            player.Inventory.AuthAdd(new Item("Stone", 10));
            // Outside the house, where the buildings fit.
            player.transform.position = house + new Vector3(8f, 0f, -8f);
            Program.Frames(10);
            Burner fire = CraftTests.BuildFromMenu<Burner>(player, "CampfireActive", 1.5f);
            CraftTests.Light(player, fire);
            Tip("MAKE A |STICK|");
            // The workshop, packed, stands again where the player places it.
            workshop = CraftTests.BuildFromMenu<Building>(player, "Workshop", -1.5f);
            Enter(player, workshop);
            CraftTests.Craft("Stick");
            Until(() => player.Inventory.GetTotalItemCount("Stick") == 1);
            Do("key Escape");
            Tip("ROAST THE STICK ON THE CAMPFIRE TO MAKE A |TORCH|");
            EndingTests.StandBy(player, fire);
            CraftTests.CameraFollows();
            // The stick's slot of the hot bar, dragged onto the fire.
            Do("drag InventorySlot(Clone)#" + SlotOf("Stick") + " CampfireActive(Clone)");
            Until(() => Object.FindObjectsOfType<ItemModel>().Any(m => m.id == "Torch"));
            Tip("EQUIP THE |TORCH|");
            // The torch lies on the fire's top: the mouse put on it (on the ground point behind it that the screen shows
            // under it) and Mouse0 take it into the hand.
            Rigidbody thrown = Object.FindObjectsOfType<ItemModel>().First(m => m.id == "Torch").GetComponent<Rigidbody>();
            Until(() => thrown.IsSleeping());
            Vector3 torch = thrown.transform.position;
            Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(torch));
            Vector3 under = ray.origin + ray.direction * (player.transform.position.y - ray.origin.y) / ray.direction.y;
            Do(FormattableString.Invariant($"aim {under.x} {under.z}"));
            Do("key Mouse0");
            Until(() => player.equipment.GetAllItems().Any(i => i != null && i.id == "Torch"));

            // With the torch in the hand the hatch takes the player down into the cellar, where the map lies.
            Tip("GO DOWN INTO THE |CELLAR|");
            SideQuestTests2.UseAt(player, hatch);
            Tip("TAKE THE |MAP|");
            // The black screen of the way down lifts first.
            Program.Frames(120);
            SideQuestTests2.UseAt(player, Object.FindObjectsOfType<CompleteTutorialStep>().Single(s => s.name == "alaskamap"));
            Until(() => player.QuestSystem.GetQuestById("Tutorial").QuestState == CompletionState.Completed);
            Assert.Equal(CompletionState.Completed, player.QuestSystem.GetQuestById("Tutorial").QuestState);
        }
    }
}
