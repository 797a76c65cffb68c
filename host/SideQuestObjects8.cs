// The rest of Laura's bunker (SideQuest-4): the energy block that opens the bunker's door, the big gates' terminal
// that the key opens, the bunker's lights that follow Laura's state, and the walk-in triggers of the entry and the
// turrets' hall, whose commands the Broadcaster relays to Laura. Their art is missing.
using System.Linq;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void LauraBunker(TileTemplate tile)
        {
            // The energy block, used, sparks and opens the bunker's door.
            var block = Terminal<SideQuest4.EnergyBlock>(tile, "EnergyBlock", new Vector3(-6f, 0f, -8f), TerminalState.Active);
            var bunkerDoor = Terminal<Door>(tile, "BunkerDoor", new Vector3(-6f, 0f, -5f), TerminalState.NonActive);
            Set(block, "m_Door", bunkerDoor);
            // The door's own panel, locked without power; the block's spark leaves it showing the door open.
            var panel = Terminal<TerminalDoor>(tile, "BunkerDoorTerminal", new Vector3(-9f, 0f, -8f), TerminalState.Broken);
            Set(panel, "m_Doors", new[] { bunkerDoor });
            Set(block, "m_OtherDoorTerminal", panel);
            Set(block, "m_Parts", Obj("Sparks", block.transform).AddComponent<ParticleSystem>());
            // The big gates open five seconds after the terminal is used by a player who has Laura's disk.
            var gates = Terminal<SideQuest4.BigGatesTerminal>(tile, "BigGatesTerminal", new Vector3(6f, 0f, -8f), TerminalState.Active);
            Set(gates, "m_ItemID", "LauraDiskIntellect");
            Set(gates, "m_NeedKey", new[] { "Terminal:BigGatesNeedKey" });
            Set(gates, "m_Gates", Terminal<Door>(tile, "BigGates", new Vector3(6f, 0f, -5f), TerminalState.NonActive));
            Set(gates, "m_Lights", new[] { Obj("GateLight", gates.transform).AddComponent<Light>() });
            Set(gates, "m_Renderers", new Renderer[] { Obj("GateLamp", gates.transform).AddComponent<MeshRenderer>() });
            Set(gates, "m_OffLight", new Material((Shader)null));
            Set(gates, "m_OnLight", new Material((Shader)null));
            // The bunker's light: red in an emergency, blue once Laura is shut down.
            var light = WorldObjects.AddTerminal<SideQuest4.LauraLight>(tile, "LauraLight", new Vector3(0f, 3f, 0f));
            light.gameObject.AddComponent<Light>().intensity = 2f;
            Set(light, "m_EmeregencyColor", Color.red);
            Set(light, "m_SadColor", Color.blue);
            // Laura's screen, used, starts her first monolog: the entrance locks behind the player and the bunker's
            // rooms open one by one.
            var laura = Terminal<SideQuest4.LauraTerminal>(tile, "LauraTerminal", new Vector3(0f, 0f, 8f), TerminalState.Active);
            // Her face: the emoji material beside the terminal's own, whose texture shows her emotion.
            var face = laura.GetComponent<Renderer>();
            face.sharedMaterials = face.sharedMaterials.Append(new Material((Shader)null) { name = "emoji;)" }).ToArray();
            // Each of her lines shows for 3 s; her monolog's last step comes 24 s after the use.
            Set(laura, "m_LifeTime", 3f);
            var entrance = WorldObjects.AddTerminal<NetObjects.LauraEntranceTerminal>(tile, "LauraEntrance", new Vector3(0f, 0f, -14f));
            var door = WorldObjects.AddTerminal<NetObjects.NewDoor>(tile, "LauraEntranceDoor", new Vector3(0f, 0f, -16f));
            door.gameObject.AddComponent<Animator>();
            var control = WorldObjects.AddTerminal<NetObjects.NewDoorControlPanel>(tile, "LauraEntrancePanel", new Vector3(2f, 0f, -14f));
            Set(control, "m_Door", door);
            Set(entrance, "m_Door", door);
            Set(entrance, "m_ControlPanel", control);
            Set(laura, "m_Entrance", entrance);
            string[] rooms = { "Bedroom", "Warehouse", "Hallway", "Recreation" };
            for (int i = 0; i < rooms.Length; i++)
                Set(laura, "m_" + rooms[i], Terminal<Door>(tile, rooms[i] + "Door", new Vector3(-9f + 6f * i, 0f, 14f), TerminalState.NonActive));
            // Her lines show as subtitles to the player in the bunker.
            var area = new GameObject("SubtitlesArea", typeof(BoxCollider), typeof(SubtitlesArea));
            area.transform.SetParent(laura.transform, false);
            area.GetComponent<BoxCollider>().isTrigger = true;
            area.GetComponent<BoxCollider>().size = new Vector3(30f, 6f, 40f);
            Set(laura, "subArea", area.GetComponent<SubtitlesArea>());
            // The entry's trigger lies by the rooms that her monolog opens, past her screen: a player reaches it after the talk.
            WalkIn<SideQuest4.LauraTrigger>(tile, "LauraTrigger", new Vector3(-6f, 0f, 14f));
            WalkIn<SideQuest4.TurretTrigger>(tile, "TurretTrigger", new Vector3(0f, 0f, 12f));
            // The turrets' hall: the turret that Laura turns on aims at the player within 20 m and fires its dry shots.
            var turret = WorldObjects.AddTerminal<SideQuest4.LauraTurret>(tile, "LauraTurret", new Vector3(0f, 2f, 18f));
            Set(turret, "m_TurretBody", Obj("TurretBody", turret.transform));
            LauraBunkerSound(tile);
        }

        // A walk-in trigger: on the default layer, which the players enter (they pass through the usable layer).
        static T WalkIn<T>(TileTemplate tile, string name, Vector3 at) where T : Component
        {
            var trigger = WorldObjects.AddTerminal<T>(tile, name, at);
            trigger.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6f, 6f, 2f);
            return trigger;
        }
    }
}
