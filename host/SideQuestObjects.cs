// The side quests' part of the world: their tiles ("SideQuest-n" and the other regions that generation places) with
// the terminals, gates, radios and cameras that their quests' steps wait for. Their art is missing.
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // The side quests' tiles by their ids in the world settings.
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest4(), SideQuest7(), SideQuest10(), SideQuest11(), MilitaryTown());
            RegisterMore(storage);
            WorldPrefabs.AddToGroup(storage, "Items", WorldPrefabs.Item("PhotoMemory", ItemType.Quest));
            RegisterStoryTiles(storage);
            RegisterRopeway(storage);
            RegisterParking(storage);
            RegisterLaboratoryParts(storage);
            RegisterCarQuest(storage);
            RegisterSubmarine(storage);
            RegisterHub(storage);
            RegisterHubTriggers(storage);
            RegisterMassGrave(storage);
            RegisterTheDoor(storage);
            RegisterComplexGuard(storage);
            RegisterKeyDoorAndAnomaly(storage);
            RegisterHologram(storage);
            RegisterTheDoorPanel(storage);
            RegisterVent(storage);
            RegisterSentinel(storage);
            RegisterKennicott(storage);
            RegisterDevices(storage);
        }

        // The quest of each tile that holds side quests' terminals, which their places on the map show.
        static readonly Dictionary<string, string> s_Quests = new Dictionary<string, string>
        {
            { "SideQuest-1", "S1Prisoners" }, { "SideQuest-3", "S3LostFuture" }, { "SideQuest-4", "S4Laura" },
            { "SideQuest-5", "S5OOPOOT" }, { "SideQuest-6", "S6Madness" }, { "SideQuest-7", "S7Shadows" },
            { "SideQuest-8", "S8DarkMatter" }, { "SideQuest-9", "S910YOW" }, { "SideQuest-10", "S10Treasures" },
            { "SideQuest-11-1", "S11TheDoor" }, { "SideQuest-11-2", "S11TheDoor" }, { "Hub-1", "S12HomeSweetHome" }, { "MilitaryTown", "M2MilitaryTown" },
            { "TwilightZone-1", "TwilightZone" }, { "MainQuest-8", "IRIS816Flight" }, { "SideQuest-14", "S14Car" },
            { "SideQuest-2", "S2MassGrave" }, { "SideQuest-17", "S17Submarine" },
            { "SideQuest-16", "S16Hawaii" },
        };

        static TileTemplate Tile(string id) => WorldPrefabs.Tile(id, TileType.Custom).GetComponent<TileTemplate>();

        // A terminal on the tile: on the usable layer, its ray looking for usables.
        static T Terminal<T>(TileTemplate tile, string name, Vector3 at, TerminalState state) where T : Component
        {
            T terminal = Place(tile, WorldObjects.AddTerminal<T>(tile, name, at));
            // Its animator (a door's wings).
            terminal.gameObject.AddComponent<Animator>();
            Set(terminal, "m_State", state);
            Set(terminal, "TerminalNameKey", "Terminal:" + name);
            Buildables.SeesUsables(terminal);
            return terminal;
        }

        // A usable on the usable layer, on the map as a side quest's place (a map object of the default type would be a
        // player's icon), titled by its tile's quest.
        static T Place<T>(TileTemplate tile, T usable) where T : Component
        {
            usable.gameObject.layer = LayerMask.NameToLayer("Usable");
            usable.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            var place = usable.gameObject.AddComponent<MapObject>();
            Set(place, "m_MapObjectType", MapObjectType.SideQuest);
            Set(place, "m_QuestID", s_Quests[tile.name]);
            return usable;
        }

        // A quest item lying on the tile, for a player to pick up (Space).
        static void Lying(TileTemplate tile, string id, Vector3 at) =>
            (tile.objects ??= new List<ObjectTemplate>()).Add(new ObjectTemplate { id = id, localPosition = at, localEulerAngles = Vector3.zero });

        static NetIdentity Finish(TileTemplate tile)
        {
            FillTree(tile.gameObject);
            return tile.GetComponent<NetIdentity>();
        }

        // Laura's bunker (S4Laura): its core's terminal, used, shuts Laura down after her last words.
        static NetIdentity SideQuest4()
        {
            TileTemplate tile = Tile("SideQuest-4");
            Terminal<SideQuest4.LauraCoreTerminal>(tile, "LauraCoreTerminal", new Vector3(0f, 0f, 4f), TerminalState.Active);
            // Beside the core, the disk with Laura's mind, which runs the lab teleporter's electronics.
            Lying(tile, "LauraDiskIntellect", new Vector3(3f, 0f, 4f));
            LauraBunker(tile);
            LauraVoice(tile);
            return Finish(tile);
        }

        // The shadows' town (S7Shadows): the gates' terminals open their gates by night; the generator restarts the town's
        // lights and shuts both gates of the yard.
        static NetIdentity SideQuest7()
        {
            TileTemplate tile = Tile("SideQuest-7");
            var generator = Terminal<SideQuest7.GeneratorTerminal>(tile, "GeneratorTerminal", new Vector3(0f, 0f, 4f), TerminalState.Active);
            var outer = Terminal<SideQuest7.GateTerminal>(tile, "OuterGate", new Vector3(-10f, 0f, -10f), TerminalState.Active);
            var inner = Terminal<SideQuest7.GateTerminal>(tile, "InnerGate", new Vector3(10f, 0f, -10f), TerminalState.Active);
            // Each terminal's gate, 4 m south of it (beyond the reach of a use at the terminal): shut (Broken) until a night
            // opens it (Error).
            Set(outer, "gate", Terminal<Door>(tile, "OuterGateDoor", new Vector3(-10f, 0f, -14f), TerminalState.Broken));
            Set(inner, "gate", Terminal<Door>(tile, "InnerGateDoor", new Vector3(10f, 0f, -14f), TerminalState.Broken));
            Set(generator, "outerTerminal", outer);
            Set(generator, "innerTerminal", inner);
            // Beside the generator, the floppy disk that calibrates the lab teleporter's generators.
            Lying(tile, "Floppydisk", new Vector3(3f, 0f, 4f));
            return Finish(tile);
        }

        // The door's town (S11TheDoor): the old camera on its tripod, whose window takes the one photo it allows.
        static NetIdentity SideQuest11()
        {
            TileTemplate tile = Tile("SideQuest-11-1");
            var camera = Terminal<SideQuest11.Lowralralia>(tile, "Lowralralia", new Vector3(0f, 0f, 4f), TerminalState.Active);
            Obj("PolyCamera", camera.transform).AddComponent<Camera>();
            var capture = Obj("ScreenCapture", camera.transform).AddComponent<ScreenCapture>();
            capture.screenShotCamera = Obj("ScreenShotCamera", capture.transform).AddComponent<Camera>();
            capture.ramkaImage = Obj("Frame", capture.transform).AddComponent<UnityEngine.UI.Image>();
            capture.psText = Obj("PS", capture.transform).AddComponent<UnityEngine.UI.Text>();
            Set(camera, "screenCapture", capture);
            // Beside the camera, a sample of the door's crystal, for the lab teleporter's core.
            Lying(tile, "PortalCrystalSample", new Vector3(3f, 0f, 4f));
            TheDoorTown(tile);
            return Finish(tile);
        }

        // The camera's window: the view, the take-photo button, the photo taken.
        public static MovementableSimpleWindow CameraWindow()
        {
            var window = Windows.Window<ObjectWindow>("LowralraliaWindow");
            var view = window.gameObject.AddComponent<LowralraliaWindow>();
            window.gameObject.AddComponent<CustomSelectableRoot>();
            Set(view, "m_TakePhotoButton", MenuScenes.Button(window.transform, "TakePhotoButton", "BrandNewUI.OutlineSelectable", "Interface:TakePhoto"));
            Set(view, "m_TakePhotoText", MenuScenes.Label(window.transform, "TakePhotoText", "Interface:TakePhoto"));
            GameObject saved = Obj("SavedPhotoText", window.transform);
            MenuScenes.Label(saved.transform, "Text", "Interface:PhotoSaved");
            saved.SetActive(false);
            Set(view, "m_SavedPhotoText", saved);
            return Windows.Finish(window);
        }

        // The military town (M2MilitaryTown): walking in at its gate turns on Gabriel's radio, whose speech shows as
        // popups and as subtitles to the players within 10 m of it.
        static NetIdentity MilitaryTown()
        {
            TileTemplate tile = Tile("MilitaryTown");
            var radio = WorldObjects.AddTerminal<GabrielRadio>(tile, "GabrielRadio", new Vector3(0f, 1.5f, 4f));
            var area = Obj("RadioArea", radio.transform).AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(20f, 6f, 20f);
            Set(radio, "m_Collider", area);
            var gate = WorldObjects.AddTerminal<GabrielActivateTrigger>(tile, "GabrielActivateTrigger", new Vector3(0f, 0f, -6f));
            // On the default layer, which the players enter (they pass through the usable layer).
            gate.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = gate.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6f, 6f, 2f);
            Set(gate, "m_GabrielRadio", radio);
            return Finish(tile);
        }

        // The treasures' yard (S10Treasures): the gates' lock, broken, opens its two gates.
        static NetIdentity SideQuest10()
        {
            TileTemplate tile = Tile("SideQuest-10");
            // Behind the gates lies the key card of the laboratory.
            tile.objects = new List<ObjectTemplate> { new ObjectTemplate { id = "LaboratoryKeyCard", localPosition = new Vector3(0f, 0f, 12f), localEulerAngles = Vector3.zero } };
            var gateLock = Terminal<SideQuest10.GateLock>(tile, "GateLock", new Vector3(0f, 0f, 4f), TerminalState.Active);
            Set(gateLock, "doors", new[]
            {
                Terminal<Door>(tile, "LeftGate", new Vector3(-3f, 0f, 8f), TerminalState.NonActive),
                Terminal<Door>(tile, "RightGate", new Vector3(3f, 0f, 8f), TerminalState.NonActive),
            });
            TreasuresSupplies(tile);
            return Finish(tile);
        }
    }
}
