// The windows of the player's things and of death, listed in WindowsRoot's table (host/Windows.cs): the equipment
// window (V, its toolbar button), the near-death window with its give-up button and the death window with the days
// survived and the respawn button.
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class InventoryWindows
    {
        // The equipment's slots: field, item type, which of a double slot.
        static readonly (string Field, ItemType Type, DoubleSlotType Slot)[] s_Slots =
        {
            ("m_HelmSlot", ItemType.Helm, DoubleSlotType.None), ("m_ArmorSlot", ItemType.Armor, DoubleSlotType.None),
            ("m_BootsSlot", ItemType.Boots, DoubleSlotType.None), ("m_FirstWeaponSlotMain", ItemType.Weapon, DoubleSlotType.First),
            ("m_SecondWeaponSlotMain", ItemType.Weapon, DoubleSlotType.Second), ("m_ArrowSlot", ItemType.Arrow, DoubleSlotType.None),
            ("m_BottomFirstWeaponSlot", ItemType.Weapon, DoubleSlotType.First), ("m_BottomSecondWeaponSlot", ItemType.Weapon, DoubleSlotType.Second),
            ("m_FirstToolSlot", ItemType.Tool, DoubleSlotType.First), ("m_SecondToolSlot", ItemType.Tool, DoubleSlotType.Second),
        };

        // The toolbar's equipment button, which V submits, and the toolbar's building menu that the equipment window
        // follows (hidden: the building menu is not part of this); the camera's grey of near death.
        public static void Build(PlayerUIRoot uiRoot)
        {
            List<PlayerUIBehaviour> childs = QuestObjects.Childs(uiRoot);
            ToolbarController toolbar = childs.OfType<ToolbarController>().First();
            QuestObjects.ToolbarButton(toolbar, "Equipment", WindowType.Equipment, InputAction.Equipment, "Options:Controls:Equipment");
            if (toolbar.GetComponentInChildren<BuildingToolUIMenu>(true) == null)
                Obj("BuildingMenu", toolbar.transform).AddComponent<BuildingToolUIMenu>().gameObject.SetActive(false);
            // Near death the camera's picture turns grey.
            CameraMovement camera = childs.OfType<CameraMovement>().FirstOrDefault();
            if (camera != null && camera.GetComponent<Colorful.Grayscale>() == null)
                camera.gameObject.AddComponent<Colorful.Grayscale>();
        }

        // The equipment window: a slot for each piece (its item's icon), the player's stats and name in the main window,
        // which opens and closes; the two weapons' slots below, shown with the toolbar.
        public static MovementableSimpleWindow Equipment()
        {
            var window = Windows.Window<MovementableSimpleWindow>("EquipmentWindow");
            var equipment = window.gameObject.AddComponent<EquipmentUIController>();
            Transform main = Obj("MainWindow", window.transform).transform;
            Transform bottom = Obj("BottomWeapons", window.transform).transform;
            Set(equipment, "m_MainWindowObject", main.gameObject);
            Set(equipment, "m_BottomWeaponsRoot", bottom.gameObject);
            MenuScenes.Label(main, "Title", "Options:Controls:Equipment");
            foreach (var (field, type, slot) in s_Slots)
            {
                var ui = Obj(ObjectName(field), field.StartsWith("m_Bottom") ? bottom : main).AddComponent<EquipmentSlotUI>();
                Set(ui, "m_ItemType", type);
                Set(ui, "m_SlotType", slot);
                Set(equipment, field, ui);
            }
            foreach (string stat in new[] { "m_AttackStatText", "m_ColdStatText", "m_DeffenceStatText", "m_SpeedStatText", "m_PlayerCharacter", "m_PlayerNickname" })
                Set(equipment, stat, MenuScenes.Label(main, ObjectName(stat), "", true));
            Set(equipment, "m_SwapWeaponsHint", MenuScenes.Label(bottom, "SwapWeaponsHint", "X", true));
            return Windows.Finish(window);
        }

        // The character's overview for the equipment window: the model as its own camera and light show it.
        public static void Overview(GameObject character)
        {
            GameObject overview = Obj("PlayerOverview", character.transform);
            Obj("OverviewCamera", overview.transform).AddComponent<Camera>();
            Obj("OverviewLight", overview.transform).AddComponent<Light>().type = LightType.Directional;
            Set(character.AddComponent<PlayerOverviewController>(), "playerOverviewObject", overview);
        }

        // Near death: the time left as a bar, and the button that gives up.
        public static MovementableSimpleWindow NearDeath()
        {
            SimpleWindow window = Windows.Window<SimpleWindow>("NearDeathWindow");
            var nearDeath = window.gameObject.AddComponent<NearDeathWindow>();
            MenuScenes.Label(window.transform, "Title", "Interface:NearDeath");
            MenuScenes.Label(window.transform, "Description", "Interface:giveupdesc");
            Set(nearDeath, "m_GiveUpButton", MenuScenes.Button(window.transform, "GiveUpButton", "BrandNewUI.OutlineSelectable", "Interface:giveup"));
            return Windows.Finish(window);
        }

        // Death: the days survived and the button that respawns the player at its start point.
        public static MovementableSimpleWindow Death()
        {
            SimpleWindow window = Windows.Window<SimpleWindow>("DeathWindow");
            var death = window.gameObject.AddComponent<DeathWindow>();
            MenuScenes.Label(window.transform, "Title", "Interface:Death");
            Set(death, "m_DayCountText", MenuScenes.Label(window.transform, "DaysSurvived", "", true));
            Set(death, "m_ResurrectButton", MenuScenes.Button(window.transform, "RespawnButton", "BrandNewUI.OutlineSelectable", "Interface:Respawn"));
            return Windows.Finish(window);
        }
    }
}
