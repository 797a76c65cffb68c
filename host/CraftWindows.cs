// The windows of the buildings, the kitchen and the vaults, prefabs of WindowsRoot's table (host/Windows.cs): the
// chest's storage with its lock, upgrade and name field, the vault's loot, the
// kitchen's recipes and the hub workbench's recipes. Their parts that the code only reads are filled by
// SceneBuilder.Fill.
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class CraftWindows
    {
        public static MovementableSimpleWindow Chest() => Storage<ChestWindow>("ChestWindow", "Building:Chest");

        public static MovementableSimpleWindow Vault() => Storage<VaultWindow>("VaultWindow", "Interface:Vault");

        public static MovementableSimpleWindow Kitchen() => Plain<AutoKitchenWindow>("KitchenWindow", "Interface:Kitchen");

        public static MovementableSimpleWindow Workbench() => Plain<WorkbenchWindow>("WorkbenchWindow", "Interface:Workbench");

        // A window over a storage: its title and the slots of the storage's items. An ObjectWindow passes the object
        // that it opens for (the building, the vault) to the window's parts.
        static MovementableSimpleWindow Storage<T>(string name, string title) where T : InventoryUIController
        {
            ObjectWindow window = Windows.Window<ObjectWindow>(name);
            var storage = window.gameObject.AddComponent<T>();
            MenuScenes.Label(window.transform, "Title", title);
            Set(storage, "m_SlotsRoot", Obj("Slots", window.transform).transform);
            Set(storage, "m_SlotPrefab", Slot());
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
            return slot;
        }

        static MovementableSimpleWindow Plain<T>(string name, string title) where T : Component
        {
            ObjectWindow window = Windows.Window<ObjectWindow>(name);
            window.gameObject.AddComponent<T>();
            MenuScenes.Label(window.transform, "Title", title);
            return Windows.Finish(window);
        }
    }
}
