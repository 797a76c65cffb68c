// The tutorial after the shelter (the "Tutorial" quest's later steps) on the home tile "HomeTutorial": the house that
// the step TFindHome waits to be reached (LocalQuestReachTrigger, "HomeTutorial") and its cellar's hatch
// (ClickTeleporter): used without a torch in the hand it tells the quest so (FirstCellar) and thinks of a torch; with
// one it takes the player down, beside the map (SecondCellar). The stick that the workshop crafts and a campfire roasts
// into the torch. The HUD's tutorial highlights (HighlightController). Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class TutorialObjects
    {
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", Items.Item("Stick", ItemType.Resource, 10, new ItemTag[0]));
            TileTemplate home = WorldPrefabs.TileOf(storage, "HomeTutorial");

            // The house in the tile's middle: reaching it is the step TFindHome.
            var house = new GameObject("HomeTutorialReach", typeof(BoxCollider), typeof(LocalQuestReachTrigger));
            house.transform.SetParent(home.transform, false);
            house.transform.localPosition = Vector3.up;
            EndingObjects.AsTrigger(house.GetComponent<BoxCollider>(), new Vector3(8f, 4f, 8f));
            Set(house.GetComponent<LocalQuestReachTrigger>(), "ReachStepId", "HomeTutorial");

            // The hatch in the house, down to the cellar, where the map lies (4 m west, 10 m south of the centre).
            var hatch = WorldObjects.AddTerminal<ClickTeleporter>(home, "Hatch", new Vector3(0f, 0f, 2f));
            Set(hatch, "usableDistance", 3f);
            hatch.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
            hatch.gameObject.AddComponent<Shining>();
            Set(hatch, "_requiredEquipedItemID", new List<string> { "Torch" });
            GameObject cellar = Obj("Cellar", home.transform);
            cellar.transform.localPosition = new Vector3(-4f, 0f, -8.5f);
            Set(hatch, "_DestinationPoint", cellar.transform);
            FillTree(hatch.gameObject);
        }

        // A window's buttons that the tutorial highlights (a building's upgrade and pack-up) carry their highlighter.
        public static void Highlighters(MovementableSimpleWindow window)
        {
            foreach (Transform t in window.GetComponentsInChildren<Transform>(true))
                if (t.name == "PackupButton" || t.name == "UpgradeButton")
                    Fill(t.gameObject.AddComponent<Highlighter>());
        }

        // The tutorial's highlights of the HUD and of the world's objects.
        public static PlayerUIBehaviour Highlights(Transform uiRoot) => Obj("HighlightController", uiRoot).AddComponent<HighlightController>();
    }
}
