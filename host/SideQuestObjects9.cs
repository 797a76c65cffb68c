// The mass grave's part of the world (S2MassGrave): its tile ("SideQuest-2"), a flooded shelter whose security has
// locked it: the generator pumps the water out and wakes the security computer, which unlocks the entrance terminal
// and the door terminal; the entrance terminal opens the way out. Its art is missing.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterMassGrave(PrefabStorage storage) => WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest2());

        static NetIdentity SideQuest2()
        {
            TileTemplate tile = Tile("SideQuest-2");
            var entrance = Terminal<S2EntranceTerminal>(tile, "S2EntranceTerminal", new Vector3(6f, 0f, 4f), TerminalState.Error);
            Set(entrance, "m_Doors", new[] { Terminal<Door>(tile, "EntranceDoor", new Vector3(6f, 0f, 8f), TerminalState.NonActive) });
            // The door terminal: locked until the security computer wakes; a note that tells of the shelter's doors.
            var note = Terminal<TerminalMessage>(tile, "S2DoorTerminal", new Vector3(-6f, 0f, 4f), TerminalState.NonActive);
            Set(note, "m_Type", TerminalMessage.MessageType.Bubble);
            Set(note, "behaviours", new UsableBehaviour[0]);
            Set(note, "dmz", new[] { "Dialog:S2MassGrave:DoorTerminal" });
            var security = Terminal<S2SecurityComputer>(tile, "S2SecurityComputer", new Vector3(3f, 0f, 4f), TerminalState.Error);
            Set(security, "m_Doors", new[] { Terminal<Door>(tile, "SecurityDoor", new Vector3(3f, 0f, 8f), TerminalState.NonActive) });
            Set(security, "entranceTerminal", entrance);
            Set(security, "DoorTerminal", note);

            // Behind the security door: the vault's doors with their lock and unlock consoles (one usable at a time), the
            // administrator's terminal that opens his office, and the administrator's note.
            var vault = new[] { Terminal<Door>(tile, "VaultDoor", new Vector3(0f, 0f, 14f), TerminalState.NonActive) };
            var unlock = Terminal<S2DoorTerminalOpen>(tile, "S2DoorTerminalOpen", new Vector3(-1.5f, 0f, 12f), TerminalState.Active);
            var lockConsole = Terminal<S2DoorTerminalClose>(tile, "S2DoorTerminalClose", new Vector3(1.5f, 0f, 12f), TerminalState.NonActive);
            Set(unlock, "m_Doors", vault);
            Set(unlock, "secondTerminal", lockConsole);
            Set(lockConsole, "m_Doors", vault);
            Set(lockConsole, "secondTerminal", unlock);
            var admin = Terminal<S2AdministratorTerminal>(tile, "S2AdministratorTerminal", new Vector3(-6f, 0f, 12f), TerminalState.Active);
            Set(admin, "m_Doors", new[] { Terminal<Door>(tile, "OfficeDoor", new Vector3(-6f, 0f, 16f), TerminalState.NonActive) });
            var letter = Terminal<TerminalMessage>(tile, "S2AdministratorNote", new Vector3(-6f, 0f, 18f), TerminalState.Active);
            Set(letter, "m_Type", TerminalMessage.MessageType.Window);
            Set(letter, "behaviours", new UsableBehaviour[0]);
            Set(letter, "m_Popup", "Note:S2AdministratorNote_title");
            Set(letter, "dmz", new[] { "Note:S2AdministratorNote" });

            // The generator, in the flood: its water drains, and the floor under it turns to concrete.
            var generator = Place(tile, WorldObjects.AddTerminal<S2GeneratorScript>(tile, "S2Generator", new Vector3(0f, 0f, 4f)));
            generator.gameObject.AddComponent<MaterialColorChanger>();
            Set(generator, "securityPC", security);
            GameObject water = Obj("Water", tile.transform);
            water.AddComponent<Animation>();
            Set(generator, "water", water);
            var floor = Obj("StepToggler", tile.transform);
            var box = floor.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(30f, 4f, 30f);
            var toggler = floor.AddComponent<StepToggler>();
            toggler.type = StepType.Water;
            toggler.TriggerList = new System.Collections.Generic.List<Collider>();
            Set(generator, "stepToggler", toggler);
            DarkEntities(tile, generator);
            return Finish(tile);
        }
    }
}
