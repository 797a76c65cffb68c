/*
 * Runs game code against the stubbed engine: world data read from the test Resources folder,
 * object pools, the cylinder mesh builder, a prefab holder and character picks in a new game.
 * LoadWorldData points Resources at the output folder on every call, so each test that needs world
 * data gets the same asset whatever order the tests run in. NewGameSelector wires a PlayerSelector
 * to a new-game ServerDirector whose connection directions build a server that does nothing, so
 * picks and player creation run with no transport at all. Each test builds its own objects; only
 * Pool's static Enabled flag is shared, and its test restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Networking.Match;
using Xunit;

namespace Game.Tests
{
    public class GameplayTests
    {
        private static WorldData LoadWorldData()
        {
            Resources.Root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            return Resources.Load<WorldData>("Data/WorldData");
        }

        [Fact]
        public void WorldDataZonesGrowFromTheFirstWorldCenterUpToTheLastZone()
        {
            WorldData data = LoadWorldData();

            // The center itself is zone 0, an offset of minus one zoneWidth (and 2 in the second
            // coordinate) reaches zone 1, and a point far out at (100, 0) gives the last index,
            // zones.Length - 1, rather than running past it.
            Assert.Equal(0, data.GetZone(data.firstWorldCenter));
            Assert.Equal(1, data.GetZone(data.firstWorldCenter + new Index(-data.zoneWidth, 2)));
            Assert.Equal(data.zones.Length - 1, data.GetZone(new Index(0, 0) + new Index(100, 0)));
        }

        [Fact]
        public void WorldDataPlacesTheChosenStartTileAndCustomTilesAroundTheCenter()
        {
            WorldData data = LoadWorldData();

            // Seed 0 makes the random choices the same on every run, so the asserts can name fixed
            // tiles: the chosen start tile is startTiles[0] and it comes first, placed on the
            // center.
            TileGenerationData[] tiles = data.GenerateCustomTiles(0, new System.Random(0)).ToArray();

            Assert.Equal(data.startTiles[0].id, tiles[0].tileId);
            Assert.Equal(data.firstWorldCenter, tiles[0].index);
            // Single also requires that Hub-1 is placed exactly once; its index must be the center
            // plus the offset in its own center-tile data.
            TileGenerationData hub = tiles.Single(t => t.tileId == "Hub-1");
            Assert.Equal(data.firstWorldCenter + data.GetCenterTileData("Hub-1").offset, hub.index);
        }

        [Fact]
        public void PoolOfAPrefabReusesPushedCopies()
        {
            Transform prefab = new GameObject("Icon").transform;
            Transform parent = new GameObject("Grid").transform;
            var pool = new Pool<Transform>(4, prefab);

            Transform first = pool.Pop(parent);
            // Pushing hides the copy instead of destroying it, so it can be handed out again.
            pool.Push(first);
            Assert.False(first.gameObject.activeSelf);

            Transform again = pool.Pop(parent);
            // Pop returns the pushed copy, active again and under the given parent; with the pool
            // now empty, the next Pop has to make a new copy.
            Assert.Same(first, again);
            Assert.True(again.gameObject.activeSelf);
            Assert.Same(parent, again.parent);
            Assert.NotSame(first, pool.Pop(parent));
        }

        /// <summary>
        /// A minimal IPoolObject whose Id is the key the static pool stores it under; its push and
        /// remove hooks do nothing.
        /// </summary>
        private class PooledEffect : MonoBehaviour, IPoolObject
        {
            public KeyValueStorage.UID UID => KeyValueStorage.UID.Invalid;
            public string Id => "PooledEffect";
            public void OnPush() { }
            public void Remove() { }
        }

        [Fact]
        public void PoolReturnsAPushedObjectForItsIdAndDestroysWhenDisabled()
        {
            PooledEffect effect = new GameObject("Effect").AddComponent<PooledEffect>();

            Pool.Push(effect);
            // Popping by the same Id returns the very component pushed before.
            Assert.Same(effect, Pool.Pop<PooledEffect>("PooledEffect"));

            // With pooling off, Push destroys the object instead; Assert.False uses
            // UnityEngine.Object's bool conversion, which is false once the object is destroyed,
            // and the test runs a frame first so the destroy takes effect.
            Pool.Enabled = false;
            try
            {
                Pool.Push(effect);
                EngineLoop.RunFrame();
                Assert.False(effect);
            }
            finally
            {
                // Enabled is static, so it is restored even when an assert fails, or later tests
                // would run with pooling off.
                Pool.Enabled = true;
            }
        }

        [Fact]
        public void CurveCylinderSpansItsRadiusAndLength()
        {
            var builder = new MeshBuilder();

            // Radius 0.5 gives a width of 1 across x, and the length 4 runs along z. With 8 around
            // and 2 along, there are 2 + 1 = 3 rings of 8 + 1 = 9 vertices, 27 in all, and 2 × 8
            // quads of two triangles with three indices each, 96 indices.
            Mesh mesh = builder.CurveCylinder(builder, 0.5f, 4f, 0, 8, 2);

            Assert.Equal(3 * 9, builder.Vertices.Count);
            Assert.Equal(2 * 8 * 6, builder.Triangles.Count);
            Assert.Equal(4f, mesh.bounds.size.z, 3);
            Assert.Equal(1f, mesh.bounds.size.x, 3);
        }

        private class Panel : MonoBehaviour
        {
        }

        private class PanelHolder : PrefabHolder<Panel>
        {
        }

        [Fact]
        public void PrefabHolderTurnsIntoOneInstanceOfItsPrefabUnderItself()
        {
            Panel prefab = new GameObject("Panel").AddComponent<Panel>();
            var holderObject = new GameObject("Holder");
            holderObject.SetActive(false);
            PanelHolder holder = holderObject.AddComponent<PanelHolder>();
            // m_Prefab is private, so it is set through reflection; renaming that field breaks
            // this test at run time, not at compile time.
            typeof(PrefabHolder<Panel>).GetField("m_Prefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(holder, prefab);

            // The implicit conversion from holder to Panel creates the instance; converting again
            // returns that same instance rather than a second copy.
            Panel instance = holder;

            Assert.NotSame(prefab, instance);
            Assert.Same(holder.transform, instance.transform.parent);
            Assert.Same(instance, (Panel)holder);
        }

        /// <summary>
        /// A server with no connections whose methods do nothing, so the director runs without
        /// sockets.
        /// </summary>
        private class NoNetworkServer : INetworkServer
        {
            public IEnumerable<NetworkConnection> Connections => Enumerable.Empty<NetworkConnection>();
            public event Action<DisconnectReason> Disconnected = r => { };
            public void DropConnection(NetworkConnection conn) { }
            public void Update() { }
            public void Disconnect(DisconnectReason reason) { }
        }

        /// <summary>
        /// Directions that build the empty server, start nothing and give no local client
        /// directions (null).
        /// </summary>
        private class NoNetworkDirections : ServerConnectionDirections
        {
            public NoNetworkDirections() : base(null) { }
            public override INetworkServer CreateServer(NetworkMessageHandlers handlers, PregameServiceLocator locator) => new NoNetworkServer();
            public override void StartServer(INetworkServer server) { }
            public override ClientConnectDirections LocalClientDirections() => null;
        }

        private static (PlayerSelector, ServerDirector, World) NewGameSelector()
        {
            WorldData data = LoadWorldData();
            World world = new GameObject("World").AddComponent<World>();
            // m_Data is private, so World gets the loaded data through reflection, the same way
            // the prefab holder test sets its field.
            typeof(World).GetField("m_Data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(world, data);
            var locator = new PregameServiceLocator(data, new GameObject("Creator").AddComponent<NetObjectCreator>(),
                new GameObject("Match").AddComponent<NetworkMatch>(), new DebugSettings());
            var selector = new PlayerSelector();
            // The game info starts with an empty PlayerId to CharacterSelectedInfo map, so no
            // character is held when the test begins.
            ServerDirector director = ServerDirector.CreateNewGameDirector(new NoNetworkDirections(), locator, selector,
                new KVSGameInfo("n", "", RegionMM.NA, ServerVisibility.Private, GameMode.EZ, true, 0, new Dictionary<PlayerId, CharacterSelectedInfo>()), world);
            // The director is created with the selector and the selector is then given the
            // director, so Init can only come after CreateNewGameDirector.
            selector.Init(director, world);
            return (selector, director, world);
        }

        [Fact]
        public void ACharacterGoesToOnePlayerOnly()
        {
            var (selector, director, _) = NewGameSelector();
            var first = new PlayerId("first");
            var second = new PlayerId("second");

            // Anna goes to first, so second can take neither her nor None, but can take Cole; once
            // first moves to Vivian, Anna is free again and second gets her, while the store keeps
            // Vivian as first's pick.
            Assert.True(selector.TrySelectCharacter(first, PlayerCharacter.Anna));
            Assert.False(selector.TrySelectCharacter(second, PlayerCharacter.Anna));
            Assert.False(selector.TrySelectCharacter(second, PlayerCharacter.None));
            Assert.True(selector.TrySelectCharacter(second, PlayerCharacter.Cole));
            Assert.True(selector.TrySelectCharacter(first, PlayerCharacter.Vivian));
            Assert.True(selector.TrySelectCharacter(second, PlayerCharacter.Anna));
            Assert.Equal(PlayerCharacter.Vivian, director.MasterStore.SelectedCharacters[first].Character);
        }

        [Fact]
        public void CreatePlayerMakesTheCharactersObjectAtTheStartAndFixesThePick()
        {
            var (selector, director, world) = NewGameSelector();
            var player = new PlayerId("player");
            selector.TrySelectCharacter(player, PlayerCharacter.Robin);

            // Client id 2 sets the spawn point: the created object's tile code must be the tile of
            // DefaultSpawnPosition(2), and its prefab id is the picked character's name.
            selector.CreatePlayer(new ClientInfo { Id = new ClientId((byte)2), Players = new[] { player } });

            UID uid = director.MasterStore.SelectedCharacters[player].UID;
            IKVObjectMaster created = director.MasterStore.GetDataReadOnly(uid);
            Assert.Equal("Robin", created.PrefabId);
            Assert.Equal(TileTemplate.GetIndex(world.DefaultSpawnPosition(2)).ToCode(), created.TileCode);
            Assert.True(director.PlayerObjectExists(player));
            // Once the player object exists the pick is fixed, so switching to Oliver fails.
            Assert.False(selector.TrySelectCharacter(player, PlayerCharacter.Oliver));
        }
    }
}
