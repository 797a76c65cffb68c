// Devices that the side places hold: the photo frame in the home tile's warm room, whose use opens its window
// (WindowType.FrameTerminal: its title and photo), the room's box that warms the players in it (EffectBox: the
// effect Warming as they walk in, finished as they leave), and the vapor area's transit station (Vapor3, on
// "Vapor-10"), whose lever a carried generator powers (StationGeneratorTerminal) with a generator lying beside it;
// the raw meat, which a blast cooks into its burned item (Cockable, by Data/Burning.xml). Their art is missing.
using System.Linq;
using BrandNewUI;
using Hub;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterDevices(PrefabStorage storage)
        {
            NetIdentity meat = WorldPrefabs.Group(storage, "Items").First(p => p.name == "RawMeat");
            FillTree(meat.gameObject.AddComponent<Cockable>().gameObject);

            TileTemplate home = WorldPrefabs.TileOf(storage, "HomeTutorial");
            var frame = WorldObjects.AddTerminal<TerminalFrame>(home, "TerminalFrame", new Vector3(-8f, 0f, -10f));
            Set(frame, "m_State", TerminalState.Active);
            Set(frame, "title", "Frame:FamilyPhoto");
            Set(frame, "m_Photo", SessionObjects.Mark("FamilyPhoto"));
            Buildables.SeesUsables(frame);
            FillTree(frame.gameObject);
            GameObject room = Obj("HomeRoom", home.transform);
            room.transform.localPosition = new Vector3(-8f, 0f, -10f);
            var warmth = Obj("Warmth", room.transform);
            var box = warmth.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6f, 4f, 6f);
            warmth.AddComponent<EffectBox>();

            TileTemplate vapor = WorldPrefabs.TileOf(storage, "Vapor-10");
            var lever = WorldObjects.AddTerminal<StationGeneratorTerminal>(vapor, "Vapor3Lever", new Vector3(-8f, 0f, -8f));
            Set(lever, "lever", lever.gameObject.AddComponent<Animator>());
            Set(lever, "light", lever.gameObject.AddComponent<Light>());
            Set(lever, "thisDestination", TransitStation.Vapor3);
            Set(lever, "slot", Obj("GeneratorSlot", lever.transform));
            lever.transform.Find("GeneratorSlot").gameObject.SetActive(false);
            var station = WorldObjects.AddTerminal<StationTerminal>(vapor, "Vapor3Station", new Vector3(-8f, 0f, -5f));
            // The station's building: its fourth material is the name board, lit when the station is powered.
            var mesh = station.GetComponent<MeshRenderer>();
            mesh.sharedMaterials = new[] { mesh.sharedMaterials[0], new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
            Set(station, "m_VokzalMesh", mesh);
            Set(station, "m_Station", TransitStation.Vapor3);
            var arrival = Obj("PlayerSpawnPosition", station.transform);
            arrival.transform.localPosition = new Vector3(0f, 0f, 3f);
            Set(station, "m_PlayerSpawnPosition", arrival.transform);
            Set(lever, "stationTerminal", station);
            Lying(vapor, "GeneratorMainQuest", new Vector3(-11f, 0f, -8f));
            FillTree(lever.gameObject);
            FillTree(station.gameObject);
        }

        // The photo frame's window: its title and the photo.
        public static MovementableSimpleWindow FrameWindow()
        {
            var window = Windows.Window<ObjectWindow>("FrameTerminalWindow");
            var view = window.gameObject.AddComponent<FrameTerminalWindow>();
            Set(view, "m_Title", MenuScenes.Label(window.transform, "Title", "", true));
            Set(view, "m_PhotoImage", Obj("Photo", window.transform).AddComponent<UnityEngine.UI.Image>());
            return Windows.Finish(window);
        }
    }
}
