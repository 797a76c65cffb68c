// The door's activator in the door's town (S11TheDoor, SideQuest-11-1): a gates' terminal whose use opens its panel
// (WindowType.TheDoorActivator): the six servers' keys (S11Find1..6), shown as they are found, and the button that,
// once all six are, opens the gate before the door. Its art is missing.
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterTheDoorPanel(PrefabStorage storage)
        {
            TileTemplate tile = WorldPrefabs.TileOf(storage, "SideQuest-11-1");
            var activator = Terminal<SideQuest11.GatesTerminal>(tile, "TheDoorActivator", new Vector3(12f, 0f, 8f), TerminalState.NonActive);
            Set(activator.gameObject.AddComponent<OpenWindowBehaviour>(), "m_WindowType", WindowType.TheDoorActivator);
            var gate = Terminal<Door>(tile, "TheDoorGate", new Vector3(8f, 0f, 14f), TerminalState.NonActive);
            Set(activator, "gate", gate);
            FillTree(activator.gameObject);
            FillTree(gate.gameObject);
        }

        // The activator's panel: its title, a box per server's key, the count of keys still missing and the unlock button.
        public static MovementableSimpleWindow TheDoorPanelWindow()
        {
            var window = Windows.Window<ObjectWindow>("TheDoorQuestPanelWindow");
            var panel = window.gameObject.AddComponent<TheDoorQuestPanelWindow>();
            MenuScenes.Label(window.transform, "Title", "Interface:TheDoor");
            var boxes = new TheDoorQuestBox[6];
            for (int i = 0; i < boxes.Length; i++)
            {
                GameObject box = Obj("Key" + (i + 1), window.transform);
                boxes[i] = box.AddComponent<TheDoorQuestBox>();
                Set(boxes[i], "m_Background", box.AddComponent<UnityEngine.UI.Image>());
                Set(boxes[i], "m_KeyText", MenuScenes.Label(box.transform, "KeyText", "", true));
                Set(boxes[i], "m_NoKeyText", MenuScenes.Label(box.transform, "NoKeyText", "", true));
            }
            Set(panel, "m_Boxes", boxes);
            Set(panel, "m_NeededKeysCountText", MenuScenes.Label(window.transform, "NeededKeysCount", "", true));
            Set(panel, "m_UnlockDoorButton", MenuScenes.Button(window.transform, "UnlockDoorButton", "BrandNewUI.OutlineSelectable", "Interface:UnlockDoor"));
            return Windows.Finish(window);
        }
    }
}
