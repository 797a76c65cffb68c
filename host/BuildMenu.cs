// The build menu and the building placement of the player's UI: the toolbar's Build button (B submits it) opens the
// BuildingToolUIMenu with a BuildingUIButton for each building of the menu; the chosen building's ghost (a FakeBuildable
// whose name holds the building's id) follows the aimed point until Mouse0 places it. The hints over the world's
// objects (OtherUIRoot) are here too: the placement's label and the garden's and the fires' hints hang under it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class BuildMenu
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The buildings of the menu, in its order, with the number of levels that their ghosts show.
        public static readonly (string Id, int Levels)[] Buildings =
        {
            ("Shelter", 3), ("Workshop", 3), ("Chest", 2), ("CampfireActive", 1), ("Furnace", 1), ("SimpleTrap", 1),
            ("Fireplace", 1), ("Sign", 1),
        };

        public static void Build(PlayerUIRoot uiRoot)
        {
            var childs = (List<PlayerUIBehaviour>)typeof(PlayerUIRoot).GetField("m_Childs", Fields).GetValue(uiRoot);
            OtherUIRoot hints = childs.OfType<OtherUIRoot>().FirstOrDefault();
            if (hints == null)
                childs.Add(hints = Obj("OtherUIRoot", uiRoot.transform).AddComponent<OtherUIRoot>());
            // A fire's panel: its fuel as a bar, its roasting item and its notes.
            var burner = Obj("BurnerUI", hints.transform).AddComponent<BurnerUI>();
            Set(burner, "m_BarPrefab", PlayerHud.StatBar());
            Set(hints, "m_BurnerUI", burner);

            PlayerBuildingUIController placement = childs.OfType<PlayerBuildingUIController>().FirstOrDefault();
            if (placement == null)
                childs.Add(placement = Obj("PlayerBuildingUI", uiRoot.transform).AddComponent<PlayerBuildingUIController>());
            Set(placement, "m_FakeBuildablePrefabs", Buildings.Select(b => Ghost(b.Id, b.Levels)).ToList());

            ToolbarController toolbar = childs.OfType<ToolbarController>().First();
            var root = (AbstractToolUIMenu)typeof(ToolbarController).GetField("m_RootMenu", Fields).GetValue(toolbar);

            // The Build button of the toolbar, named as the tutorial waits for it ("Toolbar:Buildings"): it opens the
            // menu of buildings (it names no window).
            var button = QuestObjects.ToolbarButton(toolbar, "Buildings", WindowType.None, InputAction.Build, "Interface:Build");

            // The menu of buildings, closed until the Build button opens it.
            GameObject menuObject = Obj("BuildingMenu", root.transform);
            var menu = menuObject.AddComponent<BuildingToolUIMenu>();
            GameObject description = Obj("Description", menuObject.transform);
            Set(menu, "m_DescriptionRoot", description);
            Set(menu, "m_NameText", MenuScenes.Label(description.transform, "Name", "", true));
            Set(menu, "m_DescriptionText", MenuScenes.Label(description.transform, "Text", "", true));
            Set(menu, "m_RequiredTitle", MenuScenes.Label(description.transform, "Required", "Interface:Required"));
            Set(menu, "m_IngredientsRoot", Obj("Ingredients", description.transform).GetComponent<RectTransform>());
            var entries = new List<ChildMenu>();
            foreach (var (id, _) in Buildings)
            {
                GameObject entry = Obj(id, menuObject.transform);
                entry.AddComponent<Image>();
                var building = entry.AddComponent<BuildingUIButton>();
                Set(building, "m_BuildingID", id);
                MenuScenes.Label(entry.transform, "Title", "Building:" + id);
                entries.Add(new ChildMenu { Button = building.Selectable });
            }
            Set(menu, "m_ChildMenus", entries.ToArray());
            FillTree(menuObject);
            menuObject.SetActive(false);

            foreach (ChildMenu entry in (ChildMenu[])typeof(AbstractToolUIMenu).GetField("m_ChildMenus", Fields).GetValue(root))
                if (entry.Button == button.Selectable)
                    entry.Menu = menu;
        }

        // A building's ghost: its footprint, its model at each level and the icon that tells whether it fits.
        internal static FakeBuildable Ghost(string id, int levels)
        {
            GameObject go = EngineLoop.NewPrefab(id + "Fake");
            // The ghost is on no layer of the placement's ground and overlap checks.
            go.layer = LayerMask.NameToLayer("Ignore Raycast");
            go.AddComponent<CapsuleCollider>().radius = 0.5f;
            var ghost = go.AddComponent<FakeBuildable>();
            var views = new List<GameObject>();
            for (int i = 0; i < levels; i++)
            {
                var level = new GameObject("Level" + (i + 1));
                level.transform.SetParent(go.transform, false);
                views.Add(level);
            }
            Set(ghost, "m_Levels", views);
            var icon = new GameObject("CorrectIcon", typeof(SpriteRenderer));
            icon.transform.SetParent(go.transform, false);
            Set(ghost, "m_CorrectIcon", icon.GetComponent<SpriteRenderer>());
            FillTree(go);
            return ghost;
        }
    }
}
