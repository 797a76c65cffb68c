// The hub's key door (S12HomeSweetHome's tile "Hub-1"): its terminal opens the door with a hub key that lies on the
// hub; and the anomaly (a region of its own tile type, which world generation places): a trigger whose entry by a
// collider tagged "Default" sets it going, with the bridge's animator. Their art is missing.
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterKeyDoorAndAnomaly(PrefabStorage storage)
        {
            TileTemplate hub = WorldPrefabs.TileOf(storage, "Hub-1");
            var terminal = Terminal<TerminalDoorKey>(hub, "TerminalDoorKey", new Vector3(-14f, 0f, 4f), TerminalState.Active);
            var door = Terminal<Door>(hub, "HubKeyDoor", new Vector3(-14f, 0f, 8f), TerminalState.NonActive);
            Set(terminal, "m_Doors", new[] { door });
            Set(terminal, "m_ItemKeyID", "HUBKey1");
            Set(terminal, "m_Opened", new[] { "Dialog:Terminal:DoorOpened" });
            Set(terminal, "m_Closed", new[] { "Dialob:Terminal:DoorLocked" });
            Set(terminal, "m_NeedKey", new[] { "Dialob:Terminal:DoorLocked" });
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("HUBKey1"));
            Lying(hub, "HUBKey1", new Vector3(-18f, 0f, 4f));
            FillTree(terminal.gameObject);
            FillTree(door.gameObject);

            TileTemplate anomaly = WorldPrefabs.Tile("Anomaly-1", TileType.Anomaly).GetComponent<TileTemplate>();
            var trigger = WorldObjects.AddTerminal<Anomaly.ABridgeTrigger>(anomaly, "ABridgeTrigger", Vector3.zero);
            Set(trigger, "m_State", TerminalState.NonActive);
            trigger.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6f, 6f, 2f);
            GameObject bridge = Obj("Bridge", anomaly.transform);
            bridge.transform.localPosition = new Vector3(0f, 0f, 10f);
            trigger.bridgeAnim = bridge.AddComponent<Animator>();
            WorldPrefabs.AddToGroup(storage, "Tiles", Finish(anomaly));
        }
    }
}
