// The laboratory's other parts (M4Laboratory, M5TeleporterRoom) on the "Laboratory" tile: east of the complex's door
// the office (its generator, which takes a generator lying before it, opens the office's door and powers the lift; the
// office's computer; its power panel, which lights the office; the potted plants, whose search finds the office's key
// card in one of them; the lift, which that card unlocks and which goes down to the teleporter); east of the
// teleporter the teleporter room (its terminal opens the room's gates, two spawners raise mutants for 20 s, then the
// room's door opens onto the exit, which carries the player out to the "Vapor-10" tile). The turret's seat window.
// Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using M4Lab;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // Where the lab's door lets a player in (EndingObjects.LabArrival).
        static readonly Vector3 LabArrival = new Vector3(-24f, 0f, -17f);

        static void RegisterLaboratoryParts(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("OfficeKeyCard"));
            WorldPrefabs.AddToGroup(storage, "Objects", PottedPlant());
            TileTemplate lab = WorldPrefabs.TileOf(storage, "Laboratory");
            Office(lab);
            TeleporterRoom(lab);
            WorldPrefabs.AddToGroup(storage, "Tiles", Finish(Tile("Vapor-10")));
            FillTree(lab.gameObject);
        }

        static void Office(TileTemplate lab)
        {
            var supply = WorldObjects.AddTerminal<OfficePowerSupply>(lab, "OfficePowerSupply", new Vector3(12f, 0f, 10f));
            Set(supply, "m_RequiredGeneratorPopup", "Terminal:RequiresGenerator");
            Set(supply, "m_SuccessfulActivationPopup", "Dialog:Terminal:GeneratorRestarted");
            Set(supply, "m_AlreadyActivatedPopup", "Terminal:GeneratorWorking");
            Lying(lab, "GeneratorMainQuest", new Vector3(8f, 0f, 8f));
            var door = WorldObjects.AddTerminal<NewDoor>(lab, "OfficeDoor", new Vector3(12f, 0f, 14f));
            door.gameObject.AddComponent<Animator>();
            Set(door, "m_IsLockedInit", true);
            Set(supply, "m_DoorTerminals", new List<NewDoor> { door });
            // In the office: its computer, its power panel with the light that it turns on, the potted plant, the lift.
            var computer = WorldObjects.AddTerminal<NotifyQuestEvent>(lab, "OfficeComputer", new Vector3(8f, 0f, 18f));
            Set(computer, "m_State", TerminalState.NonActive);
            Set(computer, "TerminalNameKey", "Terminal:OfficeComputer");
            Set(computer, "_questEventID", "M4OfficeFound");
            Buildables.SeesUsables(computer);
            var light = WorldObjects.AddTerminal<WendigoBasementLight>(lab, "OfficeLight", new Vector3(12f, 2f, 22f));
            var panel = WorldObjects.AddTerminal<PowerControlPanel>(lab, "PowerControlPanel", new Vector3(10f, 0f, 22f));
            Set(panel, "m_Mode", PowerControlMode.PowerOn);
            Set(panel, "m_ManageableObjects", new List<GameObject> { light.gameObject });
            Set(panel, "m_HintText", "Terminal:PowerControlPanel");
            Set(panel, "m_UsedPopup", "Dialog:Office:PowerOn");
            Set(panel, "m_AlreadyPerfromedPopup", "Terminal:GeneratorWorking");
            var plant = WorldObjects.AddTerminal<PottedPlantTerminal>(lab, "PottedPlant", new Vector3(16f, 0f, 18f));
            Set(plant, "m_Bingo", true);
            // Another plant, a vault of its own with no card in it.
            Lying(lab, "PottedPlant", new Vector3(10f, 0f, 18f));
            var lift = WorldObjects.AddTerminal<LiftTerminal>(lab, "LiftTerminal", new Vector3(16f, 0f, 22f));
            Set(lift, "m_InitialState", LiftState.Inactive);
            Set(lift, "m_DestinationPoint", Point(lab.transform, "LiftDestination", LabArrival + new Vector3(0f, 0f, -1f)));
            Set(lift, "m_HintText", "Terminal:LiftTerminal");
            Set(lift, "m_SuccessfulLiftUsageSound", "Teleport");
            Set(lift, "m_RequiredPowerBubbleId", "Dialog:Office:LiftNoPower");
            Set(lift, "m_RequiredKeyBubbleId", "Dialog:Office:LiftLocked");
            Set(lift, "m_UnlockBubble", "Dialog:Office:LiftUnlocked");
            var lockable = lift.GetComponent<LockableBehaviour>();
            Set(lockable, "m_IsLockedInit", true);
            Set(lockable, "m_UnlockConditions", new List<LockingCondition>
            {
                new LockingCondition { ItemInteractionType = LockerItemInteractionType.QuestCheck, RequiredItemId = "OfficeKeyCard", CountNeeded = 1 },
            });
            Set(supply, "m_PoweredObjects", new List<GameObject> { lift.gameObject });
        }

        // The teleporter room, 10 m east of the arrival: its terminal, the two gates that it opens, the two mutants'
        // spawners beyond them, its lamp, and north of it the door that opens at the countdown's end, then the exit.
        static void TeleporterRoom(TileTemplate lab)
        {
            Vector3 room = LabArrival + new Vector3(10f, 0f, 0f);
            var terminal = WorldObjects.AddTerminal<ChamberRoomTerminal>(lab, "ChamberRoomTerminal", room);
            Set(terminal, "gate1", Gate(lab, "ChamberGate1", room + new Vector3(-4f, 0f, -4f)));
            Set(terminal, "gate2", Gate(lab, "ChamberGate2", room + new Vector3(4f, 0f, -4f)));
            for (int i = 1; i <= 2; i++)
            {
                var spawner = WorldObjects.AddTerminal<MutantSpawner>(lab, "MutantSpawner" + i, room + new Vector3(i == 1 ? -4f : 4f, 0f, -8f));
                Set(spawner, "mutants", new[] { Creatures.Crab });
                Set(spawner, "m_MutantsCount1_2", 2);
                Set(spawner, "m_MutantsCount3_4", 3);
                Set(spawner, "m_MutantsCount5_8", 4);
                Set(terminal, "spawner" + i, spawner);
            }
            var lamp = Obj("Lamp", terminal.transform);
            lamp.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) };
            Set(terminal, "lampRend", lamp.GetComponent<MeshRenderer>());
            Set(terminal, "lampLight", lamp.AddComponent<Light>());
            var door = WorldObjects.AddTerminal<NewDoor>(lab, "ChamberDoor", room + new Vector3(0f, 0f, 4f));
            door.gameObject.AddComponent<Animator>();
            Set(terminal, "door", door);
            Set(terminal, "megafones", new M4LabMegafon[0]);
            // Beyond the door the exit: walking in arms the teleport a step further, which carries the player out.
            var exit = EndingObjects.AsTrigger(WorldObjects.AddTerminal<ExitTeleportTrigger>(lab, "ExitTeleportTrigger", room + new Vector3(0f, -1f, 9f)), new Vector3(4f, 6f, 2f));
            exit.m_TasksId = new[] { "Vapor-10" };
            exit.m_DependecyTypes = new[] { TaskDependency.DependencyType.Reached };
            var activator = Obj("TeleportActivator", lab.transform);
            activator.transform.localPosition = room + new Vector3(0f, 0f, 7f);
            var box = activator.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4f, 6f, 2f);
            activator.AddComponent<TeleportActivator>().teleport = exit;
        }

        // A potted plant that is searched as a vault is (tinkering), its earth a slot that holds nothing.
        static NetIdentity PottedPlant()
        {
            GameObject go = Buildables.NetObject("PottedPlant");
            Buildables.UsableBox(go);
            go.AddComponent<Inventory>();
            Set(go.AddComponent<Vault>(), "m_InventorySize", 1);
            go.AddComponent<NetObjects.PottedPlant>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A gate of the room, shut until its terminal opens it.
        static Door Gate(TileTemplate lab, string name, Vector3 at)
        {
            var gate = WorldObjects.AddTerminal<Door>(lab, name, at);
            gate.gameObject.AddComponent<Animator>();
            Set(gate, "m_State", TerminalState.NonActive);
            FillTree(gate.gameObject);
            return gate;
        }

        // The turret's seat: while it is open the player turns the turret and the left button shoots; Back leaves it.
        public static MovementableSimpleWindow TurretWindow()
        {
            var window = Windows.Window<ObjectWindow>("TurretWindow");
            window.gameObject.AddComponent<BrandNewUI.TurretWindow>();
            MenuScenes.Label(window.transform, "Title", "Interface:Turret");
            return Windows.Finish(window);
        }
    }
}
