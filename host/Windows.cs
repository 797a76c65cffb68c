// The windows that the game opens (BrandNewUI.WindowsRoot, a child of the player's UI root): its m_WindowData lists
// each WindowType with the prefab of its window, which WindowsRoot instantiates on first use. Each job adds its
// windows to the table below, a builder of the window's prefab each. The console window is not listed: the console
// stays behind its signature check.
using System;
using System.Collections.Generic;
using System.Reflection;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class Windows
    {
        // WindowType -> the builder of its window prefab (a MovementableSimpleWindow at its root).
        static readonly List<(WindowType Type, Func<MovementableSimpleWindow> Prefab)> s_Windows = new List<(WindowType, Func<MovementableSimpleWindow>)>
        {
            (WindowType.SkipTutorial, SkipTutorial),
            (WindowType.Workshop, Workshop),
            (WindowType.Chest, CraftWindows.Chest),
            (WindowType.Shelter, CraftWindows.Shelter),
            (WindowType.Vault, CraftWindows.Vault),
            (WindowType.AutoKitchen, CraftWindows.Kitchen),
            (WindowType.Workbench, CraftWindows.Workbench),
            (WindowType.TrainingTerminal, CraftPlaces.TrainingWindow),
            (WindowType.Map, WorldWindows.MapWindow),
            (WindowType.TransitSystem, WorldWindows.TransitWindow),
            (WindowType.BunkerActivator, WorldWindows.BunkerActivatorWindow),
            (WindowType.BlackScreen, WorldWindows.BlackScreenWindow),
            (WindowType.Journal, QuestObjects.Journal),
            (WindowType.Equipment, InventoryWindows.Equipment),
            (WindowType.NearDeathWindow, InventoryWindows.NearDeath),
            (WindowType.DeathWindow, InventoryWindows.Death),
            (WindowType.LaboratoryTeleporterWindow, EndingObjects.TeleporterWindow),
            (WindowType.BlackScreen, EndingObjects.BlackScreen),
            (WindowType.FinalTeleportWindow, EndingObjects.FinalTeleport),
            (WindowType.Lowralralia, SideQuestObjects.CameraWindow),
            (WindowType.RenameCreature, TamingObjects.TamingWindow),
            (WindowType.Note, SideQuestObjects.NoteWindow),
            (WindowType.FetchQuestItemTaker, FetchQuestObjects.Window),
            (WindowType.ComputerNote, SideQuestObjects.NoteWindow),
            (WindowType.EndOfPartOne, SideQuestObjects.EndOfPartOneWindow),
            (WindowType.Q14CarTerminalWindow, SideQuestObjects.CarWindow),
            (WindowType.Periscope, SideQuestObjects.PeriscopeWindow),
            (WindowType.Q17CaptainNote, SideQuestObjects.CaptainNoteWindow),
            (WindowType.MuseumMap, WorldObjects2.MuseumMapWindow),
            (WindowType.BlackScreen_ClientDirector, HudParts.ClientDirectorBlackScreen),
            (WindowType.Turret, SideQuestObjects.TurretWindow),
            (WindowType.Sign, SignObjects.Window),
            (WindowType.TheDoorActivator, SideQuestObjects.TheDoorPanelWindow),
            (WindowType.FrameTerminal, SideQuestObjects.FrameWindow),
        };

        // The windows root under the player's UI root, with a prefab for each window of the table.
        public static WindowsRoot Build(Transform uiRoot)
        {
            GameObject go = Obj("WindowsRoot", uiRoot);
            var root = go.AddComponent<WindowsRoot>();
            FieldInfo field = typeof(WindowsRoot).GetField("m_WindowData", BindingFlags.Instance | BindingFlags.NonPublic);
            Type dataType = field.FieldType.GetElementType();
            Array data = Array.CreateInstance(dataType, s_Windows.Count);
            for (int i = 0; i < s_Windows.Count; i++)
            {
                object entry = System.Activator.CreateInstance(dataType, true);
                dataType.GetField("WindowType").SetValue(entry, s_Windows[i].Type);
                dataType.GetField("Prefab").SetValue(entry, s_Windows[i].Prefab());
                data.SetValue(entry, i);
            }
            field.SetValue(root, data);
            return root;
        }

        // A window prefab of that name: its root object with the window component of type T (a SimpleWindow blocks the
        // player's moving while it is open).
        public static T Window<T>(string name) where T : MovementableSimpleWindow
        {
            return PlayerHud.Prefab(name).AddComponent<T>();
        }

        // Ends a window prefab: what its fields still lack is filled.
        public static MovementableSimpleWindow Finish(MovementableSimpleWindow window)
        {
            FillTree(window.gameObject);
            TutorialObjects.Highlighters(window);
            return window;
        }

        // The first choice of a new game: skip the tutorial or play it.
        static MovementableSimpleWindow SkipTutorial()
        {
            SimpleWindow window = Window<SimpleWindow>("SkipTutorialWindow");
            var choice = window.gameObject.AddComponent<SkipTutorialWindow>();
            MenuScenes.Label(window.transform, "Title", "Interface:SkipTutorial");
            Set(choice, "m_Skip", MenuScenes.Button(window.transform, "SkipButton", "BrandNewUI.OutlineSelectable", "Simple:Skip"));
            Set(choice, "m_Play", MenuScenes.Button(window.transform, "PlayButton", "BrandNewUI.OutlineSelectable", "Simple:Play"));
            return Finish(window);
        }

        // The workshop's window: its recipes, the recipe's ingredients, its buttons and the workshop's storage.
        static MovementableSimpleWindow Workshop()
        {
            var window = Window<ObjectWindow>("WorkshopWindow");
            var workshop = window.gameObject.AddComponent<WorkshopTabController>();
            Set(workshop, "m_SlotsRoot", Obj("Slots", window.transform).transform);
            Set(workshop, "m_SlotPrefab", CraftWindows.Slot());
            return Finish(window);
        }
    }
}
