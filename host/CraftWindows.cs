// The windows of the buildings, the kitchen and the vaults, prefabs of WindowsRoot's table (host/Windows.cs): the
// chest's storage with its lock, upgrade and name field, the shelter's storage, sleep and skill points, the vault's
// loot, the kitchen's recipes and the hub workbench's recipes. Their parts that the code only reads are filled by
// SceneBuilder.Fill.
using System;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class CraftWindows
    {
        public static MovementableSimpleWindow Chest() => Storage<ChestWindow>("ChestWindow", "Building:Chest");

        public static MovementableSimpleWindow Shelter()
        {
            MovementableSimpleWindow window = Storage<ShelterTabController>("ShelterWindow", "Building:Shelter");
            Set(window.GetComponent<ShelterTabController>(), "m_SkillBranchPrefab", SkillBranch());
            return window;
        }

        // A branch of the shelter's skill tree: a button per skill, each with an image per level it can reach (for each
        // number of levels a skill can have, 1 to 4: its levels and the unlearned one).
        internal static SkillBranchUI SkillBranch()
        {
            GameObject go = EngineLoop.NewPrefab("SkillBranch");
            go.AddComponent<RectTransform>();
            var branch = go.AddComponent<SkillBranchUI>();
            GameObject skillObject = EngineLoop.NewPrefab("Skill");
            skillObject.AddComponent<RectTransform>();
            var skill = skillObject.AddComponent<SkillSelectable>();
            Type groupType = typeof(SkillSelectable).GetNestedType("SkillsLevels", System.Reflection.BindingFlags.NonPublic);
            Array groups = Array.CreateInstance(groupType, 4);
            for (int levels = 1; levels <= 4; levels++)
            {
                object group = System.Activator.CreateInstance(groupType);
                var images = new Image[levels + 1];
                for (int i = 0; i <= levels; i++)
                    images[i] = Obj("Level" + levels + "_" + i, skillObject.transform).AddComponent<Image>();
                groupType.GetField("Levels").SetValue(group, images);
                groups.SetValue(group, levels - 1);
            }
            Set(skill, "m_Levels", groups);
            FillTree(skillObject);
            Set(branch, "m_SkillPrefab", skill);
            FillTree(go);
            return branch;
        }

        public static MovementableSimpleWindow Vault() => Storage<VaultWindow>("VaultWindow", "Interface:Vault");

        public static MovementableSimpleWindow Kitchen()
        {
            // The recipes go into the scroll view's content, which has a vertical scrollbar.
            MovementableSimpleWindow window = Plain<AutoKitchenWindow>("KitchenWindow", "Interface:Kitchen", kitchen =>
            {
                ScrollRect scroll = MenuScenes.ScrollView(kitchen.transform, "Reciepts", "RecieptsRoot");
                Set(kitchen, "m_Scroll", scroll);
                Set(kitchen, "m_RecieptsRoot", scroll.content);
                Set(kitchen, "m_ScrollToSelection", Add(scroll.gameObject, "BrandNewUI.ScrollToSelection"));
            });
            Set(window.GetComponent<AutoKitchenWindow>(), "m_RecieptPrefab", FoodAndFinds.KitchenReciept());
            return window;
        }

        public static MovementableSimpleWindow Workbench() => Plain<WorkbenchWindow>("WorkbenchWindow", "Interface:Workbench");

        // A window over a storage: its title and the slots of the storage's items. An ObjectWindow passes the object
        // that it opens for (the building, the vault) to the window's parts.
        internal static MovementableSimpleWindow Storage<T>(string name, string title, Action<T> parts = null) where T : InventoryUIController
        {
            ObjectWindow window = Windows.Window<ObjectWindow>(name);
            var storage = window.gameObject.AddComponent<T>();
            MenuScenes.Label(window.transform, "Title", title);
            Set(storage, "m_SlotsRoot", Obj("Slots", window.transform).transform);
            Set(storage, "m_SlotPrefab", Slot());
            parts?.Invoke(storage);
            return Windows.Finish(window);
        }

        // A storage slot: the item's icon and count, and the lock of the slots that the building's level has not opened.
        internal static ShelterInventorySlot Slot()
        {
            GameObject go = EngineLoop.NewPrefab("StorageSlot");
            go.AddComponent<RectTransform>();
            var slot = go.AddComponent<ShelterInventorySlot>();
            Set(slot, "m_ItemCountText", MenuScenes.Label(go.transform, "Count", "", true));
            FillTree(go);
            // The lock shows on the slots that the building's level has not opened (hidden where no level counts).
            GameObject lockIcon = go.transform.Find("LockIcon").gameObject;
            lockIcon.GetComponent<Image>().sprite = SessionObjects.Mark("Lock");
            lockIcon.SetActive(false);
            return slot;
        }

        static MovementableSimpleWindow Plain<T>(string name, string title, Action<T> parts = null) where T : Component
        {
            ObjectWindow window = Windows.Window<ObjectWindow>(name);
            T component = window.gameObject.AddComponent<T>();
            MenuScenes.Label(window.transform, "Title", title);
            parts?.Invoke(component);
            return Windows.Finish(window);
        }
    }
}
