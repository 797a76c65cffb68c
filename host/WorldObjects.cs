// The world's objects: what the tile templates hold (trees and stones at their places, creature positions, the hub's
// terminals and the transit stations), the resources and their items, the region that generation places, and the
// creature that a blizzard leaves behind. Each is built with the components and fields that the code reads; the art
// is missing.
using System;
using System.Collections.Generic;
using Hub;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class WorldObjects
    {
        public const string Tree = "Tree-1", Rock = "Rock-1";
        const int SimpleTiles = 16;

        static RespawnData s_RespawnData;

        public static void Register(PrefabStorage storage)
        {
            s_Storage = storage;
            s_RespawnData = Resources.Load<RespawnData>("Data/RespawnData");
            RespawnData.Instance = s_RespawnData;
            WorldPrefabs.AddToGroup(storage, "Resources", TreePrefab(), RockPrefab());
            // The creature that the blizzard spawner leaves after a blizzard, built as the zones' creatures are.
            WorldPrefabs.AddToGroup(storage, "Creatures", Creatures.Creature("SmokeGuy"));
            WorldPrefabs.AddToGroup(storage, "Tiles", Region("Radiostation-1", TileType.Radiostation));

            // The start tile: a tree between the players' start places (6 to 9 m from the centre, in the start
            // direction), a tree and a stone further out.
            FillTile("Start-2", new[] { Obj(Tree, 0f, -3f), Obj(Tree, 12f, 12f), Obj(Rock, -12f, 12f) });
            FillTile("HomeTutorial", new[] { Obj(Tree, -12f, 10f), Obj(Rock, 12f, 10f) });
            // The simple tiles: generation never repeats a simple id within a 4x4 window of tiles, so sixteen of them
            // fill the world; each turns the same few trees, a stone and two creature places its own way.
            var simple = new List<NetIdentity>();
            for (int i = 2; i <= SimpleTiles; i++)
                simple.Add(WorldPrefabs.Tile("Simple-" + i, TileType.Simple));
            WorldPrefabs.AddToGroup(storage, "Tiles", simple.ToArray());
            for (int i = 1; i <= SimpleTiles; i++)
            {
                Quaternion turn = Quaternion.Euler(0f, i * 360f / SimpleTiles, 0f);
                Vector3[] trees = { new Vector3(-10f, 0f, -10f), new Vector3(10f, 0f, 5f), new Vector3(-5f, 0f, 15f) };
                var objects = new List<ObjectTemplate>();
                foreach (Vector3 tree in trees)
                    objects.Add(Obj(Tree, turn * tree));
                objects.Add(Obj(Rock, turn * new Vector3(15f, 0f, -12f)));
                FillTile("Simple-" + i, objects.ToArray(), turn * new Vector3(-15f, 0f, 0f), turn * new Vector3(15f, 0f, 15f));
            }
            FillTile("Hub-1", new[] { Obj(Tree, -18f, -18f) });

            // The hub: the power supply starts the main generator, whose activation turns the hub's day counter on and
            // powers the hub's station; the station's lever powers a station, and a powered station opens transit.
            TileTemplate hub = Template("Hub-1");
            var mainGenerator = AddTerminal<HubMainGeneratorTerminal>(hub, "MainGenerator", new Vector3(0f, 0f, 10f));
            Set(AddTerminal<HubPowerSuplyTerminal>(hub, "PowerSupply", new Vector3(-4f, 0f, 10f)), "mainTerminal", mainGenerator);
            var hubStation = Station(hub, TransitStation.Hub, new Vector3(10f, 0f, 0f));
            Set(mainGenerator, "m_hubStationGenerator", hubStation);
            // The rooms: a panel each by its door.
            foreach (string room in new[] { "m_GreenHouse", "m_Transit", "m_Fitness", "m_Recreation", "m_Cafeteria" })
            {
                var panel = AddTerminal<HubRoomTerminal>(hub, ObjectName(room), new Vector3(-10f, 0f, -10f));
                var door = AddTerminal<Door>(hub, ObjectName(room) + "Door", new Vector3(-10f, 0f, -12f));
                door.gameObject.AddComponent<Animator>();
                Set(panel, "door", door);
                Set(mainGenerator, room, panel);
            }
            Set(mainGenerator, "m_ScottyActivator", FetchQuestObjects.Activator(hub, new Vector3(-10f, 0f, -14f)));
            var navigation = AddTerminal<HubNavigationTerminal>(hub, "Navigation", new Vector3(-12f, 0f, -10f));
            Set(navigation, "m_MainGenerator", mainGenerator);
            Set(mainGenerator, "nvterm", navigation);
            var tv = AddTerminal<HubTV>(hub, "TV", new Vector3(-12f, 0f, -12f));
            tv.gameObject.AddComponent<AudioSource>();
            Set(mainGenerator, "tv", tv);
            Set(mainGenerator, "torchere", AddTerminal<HubTorchere>(hub, "Torchere", new Vector3(-12f, 0f, -14f)));
            var light = AddTerminal<HubLight>(hub, "Light", new Vector3(0f, 3f, 0f));
            light.gameObject.AddComponent<Light>();
            Set(mainGenerator, "lights", new[] { light });
            // The second station, a tile north of the start, on its side towards the hub.
            Station(Template("HomeTutorial"), TransitStation.Homing, new Vector3(20f, 0f, -20f));
            foreach (string id in new[] { "Start-2", "HomeTutorial", "Hub-1", "Radiostation-1" })
                FinishTile(Template(id));
            for (int i = 1; i <= SimpleTiles; i++)
                FinishTile(Template("Simple-" + i));
        }

        static PrefabStorage s_Storage;

        // A template of the storage's "Tiles" group by its id.
        static TileTemplate Template(string id)
        {
            foreach (NetIdentity prefab in WorldPrefabs.Group(s_Storage, "Tiles"))
                if (prefab.name == id)
                    return prefab.GetComponent<TileTemplate>();
            throw new ArgumentException("no tile template " + id);
        }

        static ObjectTemplate Obj(string id, float x, float z) => Obj(id, new Vector3(x, 0f, z));

        static ObjectTemplate Obj(string id, Vector3 at) => new ObjectTemplate { id = id, localPosition = at, localEulerAngles = Vector3.zero };

        // The tile's objects and creature positions, and its Respawner.
        static void FillTile(string id, ObjectTemplate[] objects, params Vector3[] creaturePositions)
        {
            TileTemplate tile = Template(id);
            tile.objects = new List<ObjectTemplate>(objects);
            tile.creaturesPositions = new List<Vector3>(creaturePositions);
            Set(tile.gameObject.AddComponent<Respawner>(), "m_Data", s_RespawnData);
        }

        // A region: a tile that generation places once on the grid of its type, with the Harrington station.
        static NetIdentity Region(string id, TileType type)
        {
            NetIdentity region = WorldPrefabs.Tile(id, type);
            TileTemplate tile = region.GetComponent<TileTemplate>();
            tile.count = 1;
            FillTile(tile, new[] { Obj(Tree, 10f, 10f), Obj(Rock, -10f, 10f) });
            Station(tile, TransitStation.Harrington, new Vector3(0f, 0f, -10f));
            return region;
        }

        static void FillTile(TileTemplate tile, ObjectTemplate[] objects)
        {
            tile.objects = new List<ObjectTemplate>(objects);
            tile.creaturesPositions = new List<Vector3>();
            Set(tile.gameObject.AddComponent<Respawner>(), "m_Data", s_RespawnData);
        }

        // A transit station: the generator's lever and, beside it, the station terminal with the player's arrival place.
        static HubStationGeneratorTerminal Station(TileTemplate tile, TransitStation station, Vector3 at)
        {
            var generator = AddTerminal<HubStationGeneratorTerminal>(tile, station + "Lever", at);
            Set(generator, "lever", generator.gameObject.AddComponent<Animator>());
            Set(generator, "light", generator.gameObject.AddComponent<Light>());
            Set(generator, "thisDestination", station);
            var terminal = AddTerminal<StationTerminal>(tile, station + "Station", at + new Vector3(0f, 0f, 3f));
            // The station's building: its fourth material is the name board, lit when the station is powered.
            var mesh = terminal.GetComponent<MeshRenderer>();
            mesh.sharedMaterials = new[] { mesh.sharedMaterials[0], new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
            Set(terminal, "m_VokzalMesh", mesh);
            Set(terminal, "m_Station", station);
            var arrival = new GameObject("PlayerSpawnPosition");
            arrival.transform.SetParent(terminal.transform, false);
            arrival.transform.localPosition = new Vector3(0f, 0f, 3f);
            Set(terminal, "m_PlayerSpawnPosition", arrival.transform);
            Set(generator, "stationTerminal", terminal);
            MapIcon(terminal.gameObject, MapObjectType.PointOfInterest);
            return generator;
        }

        // A terminal in the tile: a child with its own record (a sub-identity of the tile) and a collider to aim at.
        internal static T AddTerminal<T>(TileTemplate tile, string name, Vector3 at) where T : Component
        {
            var go = new GameObject(name, typeof(NetIdentity));
            go.transform.SetParent(tile.transform, false);
            // Its panel at the height of a hand, within a player's reach.
            go.transform.localPosition = at + Vector3.up;
            var subId = go.AddComponent<NetSubIdentityId>();
            var manager = tile.GetComponent<NetSubIdentityManager>();
            var subIds = (List<NetSubIdentityId>)typeof(NetSubIdentityManager)
                .GetField("m_SubIdentites", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager)
                ?? new List<NetSubIdentityId>();
            Set(subId, "m_SubId", (ushort)(subIds.Count + 1));
            subIds.Add(subId);
            Set(manager, "m_SubIdentites", subIds);
            go.layer = LayerMask.NameToLayer("Usable");
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            go.AddComponent<Sound>();
            // Its screen: the material whose colour tells the terminal's state.
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "TerminalRed" } };
            go.AddComponent<MaterialColorChanger>();
            T terminal = go.AddComponent<T>();
            if (terminal is global::Terminal usable)
                tile.terminals.Add(usable);
            return terminal;
        }

        // An icon on the maps wherever the object is, on every tile.
        static void MapIcon(GameObject go, MapObjectType type)
        {
            var icon = go.AddComponent<MapObject>();
            Set(icon, "m_MapObjectType", type);
            Set(icon, "m_MapObjectViewType", MapObjectViewType.IconClampedWithDistance);
            Set(icon, "m_MapObjectTileDependency", MapObjectTileDependencyType.ShowAlways);
        }

        // Fills the template's remaining fields once its objects are in place.
        static void FinishTile(TileTemplate tile)
        {
            FillTree(tile.gameObject);
        }

        // A tree: hit by a player it gives Wood; dead, it falls under physics and goes.
        static NetIdentity TreePrefab()
        {
            GameObject go = EngineLoop.NewPrefab(Tree);
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            var resource = go.AddComponent<WoodResource>();
            resource.id = Tree;
            Set(resource, "m_ResourceType", ResourceType.Wood);
            Set(resource, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 10f }, { StatType.HealthMax, 10f } }));
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 2f, 0f);
            capsule.radius = 0.5f;
            capsule.height = 4f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<Shaker>();
            go.AddComponent<Sound>();
            new GameObject("Trunk", typeof(MeshRenderer)).transform.SetParent(go.transform, false);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A stone: hit by a player it gives Stone and shrinks through its states (child renderers in name order).
        static NetIdentity RockPrefab()
        {
            GameObject go = EngineLoop.NewPrefab(Rock);
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            var resource = go.AddComponent<StoneResource>();
            resource.id = Rock;
            Set(resource, "m_ResourceType", ResourceType.Stone);
            Set(resource, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 500f }, { StatType.HealthMax, 500f } }));
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(2f, 1.5f, 2f);
            box.center = new Vector3(0f, 0.75f, 0f);
            go.AddComponent<Sound>();
            for (int i = 0; i < 3; i++)
                new GameObject("State" + i, typeof(MeshRenderer)).transform.SetParent(go.transform, false);
            new GameObject("Dust", typeof(ParticleSystem)).transform.SetParent(go.transform, false);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}
