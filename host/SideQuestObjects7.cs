// The door (S11TheDoor). In its town, beside the camera: the gates' terminal that opens the town's gate, the six servers
// whose data the quest collects, the lever that shuts off the radiation and the door that leads into the past. In the
// past (its own tile): the alarm's door, the terminal that gives the time teleporter, the zone that brings the
// players back and the street's cars. Their art is missing.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterTheDoor(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", ThePast());
            WorldPrefabs.AddToGroup(storage, "Items", WorldPrefabs.Item("MultiRevTeleporter", ItemType.Quest));
        }

        // On the camera's tile (the servers tell the quest that tile is reached): the gates' terminal and the gate behind
        // it, the six servers in a row south of the camera, the radiation's lever and the door's pad.
        static void TheDoorTown(TileTemplate tile)
        {
            var gates = Terminal<SideQuest11.GatesTerminal>(tile, "GatesTerminal", new Vector3(-6f, 0f, 4f), TerminalState.Active);
            Set(gates, "gate", Terminal<Door>(tile, "TownGate", new Vector3(-6f, 0f, 8f), TerminalState.NonActive));
            for (int i = 1; i <= 6; i++)
                Terminal<SideQuest11.ServerTerminal>(tile, "ServerTerminal" + i, new Vector3(-15f + 4f * i, 0f, -8f), TerminalState.NonActive);

            // The door's pad: who stands on it when the door is used goes into the past.
            var door = WorldObjects.AddTerminal<DoorTeleportTerminal>(tile, "DoorTeleportTerminal", new Vector3(8f, 0f, 10f));
            Set(door, "m_TeleportParticles", Obj("TeleportParticles", door.transform).AddComponent<ParticleSystem>());
            Set(door, "m_BoomParticles", Obj("BoomParticles", door.transform).AddComponent<ParticleSystem>());
            Set(door, "m_LightAnimator", Obj("Light", door.transform).AddComponent<Animator>());
            Set(door, "m_AudioSource", Obj("AudioSource", door.transform));
            var pad = Obj("Pad", door.transform).AddComponent<CapsuleCollider>();
            pad.transform.localPosition = new Vector3(0f, 0f, -2f);
            pad.isTrigger = true;
            pad.radius = 2f;
            pad.height = 4f;
            Set(door, "m_TeleportCollider", pad);

            var radoff = Terminal<SideQuest11.RadoffTerminal>(tile, "RadoffTerminal", new Vector3(8f, 0f, 4f), TerminalState.Active);
            Set(radoff, "soundSource", Obj("SoundSource", radoff.transform));
            Set(radoff, "lever", Obj("Lever", radoff.transform).AddComponent<Animator>());
            Set(radoff, "effect", Obj("Radiation", radoff.transform));
            Set(radoff, "rad", Obj("RadParticles", radoff.transform).AddComponent<ParticleSystem>());
            Set(radoff, "steam", Obj("Steam", radoff.transform).AddComponent<ParticleSystem>());
            Set(radoff, "teleportTerminal", door);
        }

        // The past, where the door's pad lands its players (10 m west and 40 m north of the tile's centre): the alarm's
        // door, and the terminal that gives the time teleporter inside the zone that brings its players back.
        static NetIdentity ThePast()
        {
            TileTemplate tile = Tile("SideQuest-11-2");
            var alarm = Terminal<SideQuest11.AlarmDoorTerminal>(tile, "AlarmDoorTerminal", new Vector3(-4f, 0f, 36f), TerminalState.Active);
            Set(alarm, "door", Terminal<Door>(tile, "AlarmDoor", new Vector3(-4f, 0f, 40f), TerminalState.NonActive));
            Set(alarm, "lights", new[] { Obj("AlarmLight", alarm.transform).AddComponent<Light>() });
            Set(alarm, "scientists", Obj("Scientists", alarm.transform).AddComponent<Animator>());
            Set(alarm, "signalingSource", Obj("Signaling", alarm.transform));

            var zone = WorldObjects.AddTerminal<SideQuest11.TeleportTrigger>(tile, "TeleportTrigger", new Vector3(-10f, 0f, 44f));
            // On the default layer, which the players enter (they pass through the usable layer).
            zone.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = zone.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(10f, 6f, 10f);
            Set(zone, "m_State", TerminalState.Active);
            GameObject part = Obj("TeleportPart", zone.transform);
            part.AddComponent<Animator>();
            part.SetActive(false);
            Set(zone, "partPrefab", part);

            var giver = Terminal<SideQuest11.TeleportatorTerminal>(tile, "TeleportatorTerminal", new Vector3(-10f, 0f, 46f), TerminalState.Active);
            foreach (string guard in new[] { "guard1", "guard2", "guard3", "guard4" })
                Set(giver, guard, Obj(guard, tile.transform).AddComponent<Animator>());
            Set(giver, "door1", Obj("Door1", tile.transform).AddComponent<Animator>());
            Set(giver, "door2", Obj("Door2", tile.transform).AddComponent<Animator>());
            Set(giver, "teleportTrigger", zone);

            // The street's cars, one driving by every 5 to 10 s; not a thing to use.
            var cars = WorldObjects.AddTerminal<SideQuest11.AnimatedCars>(tile, "AnimatedCars", new Vector3(10f, 0f, 30f));
            cars.gameObject.layer = LayerMask.NameToLayer("Default");
            cars.GetComponent<BoxCollider>().isTrigger = true;
            Set(cars, "m_State", TerminalState.Active);
            Set(cars, "cars", new[] { Obj("Car1", cars.transform).AddComponent<Animator>(), Obj("Car2", cars.transform).AddComponent<Animator>() });
            return Finish(tile);
        }
    }
}
