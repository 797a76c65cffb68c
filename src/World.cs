/*
 * Builds the tile map of a networked world and keeps it current. On first creation,
 * CreateInitialData runs a seeded Generation: custom tiles first, then region tiles spread over a
 * coarse grid, then simple tiles in every cell still empty. CreateTiles sends them in one
 * transaction and sets Generated once every create callback has returned. When an authority
 * initialises a world whose data already holds tiles, PlaceNewRegions fits any missing side-quest
 * regions onto simple tiles, deletes the non-player objects there, creates the region tiles and
 * sends each player back to the start tile. The remaining members answer lookups that forward to
 * Data, compute player spawn positions and pick creature spawn points that no player is near.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

public class World : NetBehaviour<WorldStateData>
{
    /// <summary>
    /// When set, Generation takes only WorldData's test tile list and skips the custom, region and
    /// simple passes.
    /// </summary>
    [SerializeField] private bool m_TestWorld;
    [SerializeField] private WorldData m_Data;

    [System.ObsoleteAttribute] public static int startIndex;
    [System.ObsoleteAttribute] [HideInInspector] public int Width;
    [System.ObsoleteAttribute] [HideInInspector] public int Height;

    /// <summary>
    /// Set by OnInit to the World initialised last. The static seed and random read through it, so
    /// they need an OnInit first; otherwise current is null and reading it throws.
    /// </summary>
    [System.ObsoleteAttribute] public static World current;
    public WorldData WorldData
    {
        get { return m_Data; }
    }
    
	/// <summary>
	/// Created once by the random getter from the seed at first use and cached, so a later Generate
	/// call does not reseed it.
	/// </summary>
	private static System.Random s_Random;

    [System.ObsoleteAttribute] public static int seed { get { return current.m_Seed; } }

    public bool Generated { get; private set; }

    private int m_Seed;
    /// <summary>
    /// Distance in world units; IsPointBehindTheScenes compares its square against squared
    /// distances.
    /// </summary>
    private const float BEHIND_THE_SCENES_DISTANCE = 18f;

    /// <summary>
    /// Runs the callback at once and synchronously, whatever Generated is.
    /// </summary>
    public void OnWorldReady(Action a)
    {
        a();
    }

    /// <summary>
    /// Reads only the types header of each object's serialized data at the tile's code. It returns
    /// true at the first object carrying PlayerBuildings or Building data, and false for a tile
    /// with no objects.
    /// </summary>
    private bool HasBuildingsOnTile(KVStoreMaster store, Index index)
    {
        IEnumerable<IKVObjectMaster> atTile = store.GetAtTile(index.ToCode()).Select(store.GetDataReadOnly);
        foreach (IKVObjectMaster o in atTile)
        {
            List<NetDataType> netObjectTypes = NetData.DeserializeTypesHeader(new NetworkReader(o.Data));
            if (netObjectTypes.Contains(NetDataType.PlayerBuildings) || netObjectTypes.Contains(NetDataType.Building))
            {
                return true;
            }
        }

        return false;
    }

    private void PlaceNewRegions()
    {
        var sidequests = TileStorage.GetAll(TileType.SideQuest);
        // A region counts as missing when its side-quest template has isRegion set and no tile in
        // Data uses its id as prefab.
        List<string> notCreatedSidequests = sidequests.Keys
            .Except(Data.AllPrefabIDs.Select(x => x.Value).Distinct()).Where(x => sidequests[x].isRegion).ToList();

        if (notCreatedSidequests.Any())
        {
            Debug.LogFormat("[WORLDGEN] Missing regions: {0}", string.Join(", ", notCreatedSidequests.ToArray()));
            KVStoreMaster store = FindObjectOfType<NetManager>().MasterStore;
            List<TileCreateData> desiredTiles = new List<TileCreateData>();
            // Only tiles whose prefab id starts with "Simple" can be replaced. Sorting by x then y
            // fixes the list order before the random pick.
            List<Index> allBaseTiles = Data.AllPrefabIDs.Where(x => x.Value.StartsWith("Simple")).Select(x => x.Key)
                .OrderBy(i => i.x).ThenBy(i => i.y).ToList();
            HashSet<Index> allBaseTilesHash = new HashSet<Index>(allBaseTiles);
            List<Index> fitPlaces = new List<Index>();
            List<Index> bestPlaces = new List<Index>();
            List<Index> availableIndices = new List<Index>();
            foreach (string missingId in notCreatedSidequests) {
                fitPlaces.Clear();
                bestPlaces.Clear();
                availableIndices.Clear();

                TileTemplate template = sidequests[missingId];

                // The direction is resolved once per region, so the fit check and the placement
                // use the same rotated shape.
                Direction dir = template.Direction.GenerateIfRandom();

                // The footprint is relative to (0,0): the region's own cell plus each non-null
                // sibling's offset, turned by dir through Index.Offset.
                availableIndices.Add(new Index(0, 0));
                availableIndices.AddRange(Enumerable.Range(0, template.siblings.Count)
                    .Where(x => template.siblings[x] != null).Select(x => new Index(0, 0).Offset(template.offsets[x], dir)));

                // An anchor fits only if every footprint cell is a remaining simple tile. The flag
                // stays true only while no footprint cell holds buildings; a break on a missing
                // cell leaves it set, but such anchors are dropped because both lists need isFit.
                foreach (Index tileIndex in allBaseTiles)
                {
                    bool isFit = true;
                    bool havePlayersInside = true;

                    foreach (Index sibling in availableIndices) {
                        Index target = sibling + tileIndex;
                        if (!allBaseTilesHash.Contains(target)) {
                            isFit = false;
                            break;
                        }

                        if (HasBuildingsOnTile(store, target)) {
                            havePlayersInside = false;
                        }
                    }

                    if (isFit)
                    {
                        fitPlaces.Add(tileIndex);
                    }

                    if (isFit && havePlayersInside)
                    {
                        bestPlaces.Add(tileIndex);
                    }
                }

                // Anchors whose footprint has no buildings are preferred. Otherwise any fitting
                // anchor is used, so a region can replace built-on tiles; if neither list has
                // entries, the region is skipped with an error.
                var santaFe = bestPlaces.Any() ? bestPlaces : fitPlaces;

                if (santaFe.Any())
                {
                    Index index = santaFe[UnityEngine.Random.Range(0, santaFe.Count)];

                    // Sibling tiles come at their rotated offsets and the region's own tile is
                    // appended last at the anchor.
                    TileCreateData[] tileCreateDatas = Enumerable.Range(0, template.siblings.Count)
                        .Where(x => template.siblings[x] != null).Select(x => new TileCreateData()
                        {
                            PrefabId = template.siblings[x].Id,
                            Index = index.Offset(template.offsets[x], dir)
                        }).Concat(new[] {new TileCreateData() {PrefabId = missingId, Index = index}}).ToArray();
                    
                    foreach (var tile in tileCreateDatas)
                    {
                        // Removing the used cells from both collections keeps later regions in
                        // this pass from overlapping this one. Each cell's zone comes from
                        // WorldData.
                        allBaseTiles.Remove(tile.Index);
                        allBaseTilesHash.Remove(tile.Index);
                        tile.TileData = new TileTemplateData()
                            {Direction = dir, Zone = WorldData.GetZone(tile.Index)};
                    }

                    desiredTiles.AddRange(tileCreateDatas);

                }
                else
                {
                    Debug.LogErrorFormat("[WORLDGEN] Nowhere to emplace region '{0}'", missingId);
                }
            }
            
            if (desiredTiles.Any()) {
                foreach (var tile in desiredTiles) {
                    Debug.LogFormat("[WORLDGEN] Replacing tile {0} with {1} on index {2}", 
                        Data.GetTileId(tile.Index), tile.PrefabId, tile.Index);
                }
                
                // ToArray takes the object list before any delete request changes the store.
                IEnumerable<UID> uids = desiredTiles.SelectMany(x => store.GetAtTile(x.Index.ToCode())).ToArray();
                foreach (UID tileUid in uids) {
                    List<NetDataType> types = NetData.DeserializeTypesHeader(new NetworkReader(store.GetDataReadOnly(tileUid).Data));
                    // Players are kept; every other object on a replaced tile is deleted and
                    // unregistered from the map controller.
                    if (!types.Contains(NetDataType.Player)) {
                        Locator.Client.RequestDelete(tileUid, null, true);
                        Locator.ObjectCreator.MapController.UnregisterMapObeject(tileUid);
                    }
                }

                // The new tiles are created only after the deletes are requested. Then every
                // player is sent back to the start tile, since their surroundings may have
                // changed.
                CreateTiles(desiredTiles);

                foreach (PlayerInfo info in Locator.ObjectCreator.DirectorReplica.PlayerInfos) {
                    SendCommand(new ReturnToStartTileCmd {Receiver = (uint) info.PlayerUID});
                }
            }
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        current = this;
        // Data that already holds tiles means a loaded or earlier-created world, so it counts as
        // generated at once. Only the authority adds missing regions; with empty data, Generated
        // waits for CreateTiles to finish.
        if (Data.AllUids.Any())
        {
            Generated = true;
            if (hasAuthority)
            {
                PlaceNewRegions();
            }
        }
    }

    // A client that got the world before another client had created its tiles counts it as generated once they
    // come in its data, as OnInit does.
    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        if (Data.AllUids.Any())
        {
            Generated = true;
        }
    }

	/// <summary>
	/// Seeded from the world seed on first access; needs current to be set.
	/// </summary>
	public static System.Random random {
		get {
			if (s_Random == null)
			{
				s_Random = new System.Random(seed);
			}
			return s_Random;
		}
	}

    public Vector3 GetPlayerStartPosition(Player player)
    {
        // When player is null, this world's LocalClient is read instead.
        if (!Initialized || player == null) {
            return DefaultSpawnPosition(player != null ? player.LocalClient.MyId.Value : LocalClient.MyId.Value);
        }

        bool hubAlive = Locator.DayNightControl.HubCounter.Alive && Locator.DayNightControl.HubCounter.Active;
        bool playerInHub = Locator.DayNightControl.HubCounter.IsHubVisitedBy(player.UID);

        if (!hubAlive  || !playerInHub) {
            return DefaultSpawnPosition(player.LocalClient.MyId.Value);
        }

        // The hub position is the world position of "Hub-1"'s centre tile offset from
        // firstWorldCenter, plus hubStartPlayerPosition.
        TileData tileData = WorldData.GetCenterTileData("Hub-1");
        return TileTemplate.GetPosition(WorldData.firstWorldCenter + tileData.offset) + WorldData.hubStartPlayerPosition;
    }

    /// <summary>
    /// The client id picks a start direction and a start offset by modulo over each array, so ids
    /// wrap and both arrays must be non-empty. With 3 directions and 4 positions, client 5 gets
    /// direction 2 and position 1. The offset is rotated by that direction and added to the centre
    /// tile's position.
    /// </summary>
    public Vector3 DefaultSpawnPosition(int clientId)
    {
        Quaternion startRotation = WorldData.startTilesDirections[clientId % WorldData.startTilesDirections.Length].ToWorldRotation();
        return TileTemplate.GetPosition(WorldData.firstWorldCenter) + startRotation * WorldData.startPlayerPositions[clientId % WorldData.startPlayerPositions.Length];
    }

    public override string DebugInfo
    {
        get
        {
            // Appends one "key value" line for each entry of AllIndeces.
            return base.DebugInfo + "\n" +
                   string.Join("\n", Data.AllIndeces.Select(kvp => kvp.Key + " " + kvp.Value).ToArray());
        }
    }

    /// <summary>
    /// Runs inside a transaction on this World's UID. Each tile's create callback counts down, and
    /// the last one finishes the transaction and sets Generated. With an empty list no callback
    /// runs, so neither happens here.
    /// </summary>
    private void CreateTiles(List<TileCreateData> tiles)
    {
        Locator.ObjectCreator.TryTransactionWithInit(new[] {UID}, (identites, key) =>
        {
            Debug.Log("Creating world tiles...");
            int tilesRemaining = tiles.Count;

            Action checkFinish = () =>
            {
                if (--tilesRemaining == 0)
                {
                    LocalClient.FinishTransaction(key);
                    Generated = true;
                    Debug.Log("All tiles created, finishing transaction");
                }
            };

            foreach (var createData in tiles)
            {
                GameObject prefab = PrefabStorage.Get(createData.PrefabId);

                // Child MapObjects, minus the root's own, first get empty local objects at the
                // tile's code. That way their UIDs can go into the sub-identity map inside the
                // tile's create data.
                var subObjects = prefab.GetComponentsInChildren<MapObject>().ToList();
                subObjects.Remove(prefab.GetComponent<MapObject>());

                IKVObjectSlave[] subKvObjects =
                    subObjects.Select(x => LocalClient.ObjectCreateHandler.CreateWithDataLocal("", createData.Index.ToCode(), NetData.SerializeEmptyObject()))
                        .ToArray();
                Dictionary<ushort, UID> subUIDs = new Dictionary<ushort, UID>();

                // subObjects[i] and subKvObjects[i] pair up because Select keeps the order.
                for (int i = 0; i < subObjects.Count; i++)
                {
                    NetSubIdentityId id = subObjects[i].GetComponent<NetSubIdentityId>();
                    if (id != null) {
                        subUIDs[id.SubId] = subKvObjects[i].UID;
                    }  else {
                        Debug.LogErrorFormat("No SubIdentityId on MapObject:{0}, on tile: {1}", subObjects[i].name,
                            createData.PrefabId);
                    }
                }

                // The counts differ when a child has no NetSubIdentityId or when two children
                // share a SubId, since the later one overwrites the earlier.
                if (subKvObjects.Length != subUIDs.Count) {
                    Debug.LogErrorFormat("ЕБАТЬ ВАСИЛИЯ! ЕБАТЬ! tile:{0}", prefab.name);
                }

                // The payload holds the tile's transform, rotated by its direction, the sub-UID
                // map, empty sound data and the tile template data carrying direction and zone.
                byte[] createBytes = NetData.SerializeObject(new List<NetData>
                {
                    new NetTransformData()
                    {
                        Position = TileTemplate.GetPosition(createData.Index),
                        Rotation = createData.TileData.Direction.ToWorldRotation()
                    },
                    new NetSubIdentityManagerData
                    {
                        SubUIDs = subUIDs
                    },
                    new SoundData(),
                    createData.TileData
                });

                LocalClient.ObjectCreateHandler.RequestCreateWithData(createData.PrefabId, createBytes, createData.Index.ToCode(), uid =>
                {
                    // The callback records the tile in Data under the UID it returns and marks the
                    // state dirty before counting down.
                    Data.CreateTile(createData.Index, createData.TileData.Direction, createData.PrefabId, uid);
                    SetDirty("CreateTile");
                    checkFinish();
                }, false);
            }
        }, null);
    }

    public Index HomeTutorialTilePosition {
        get { return Data.HomeTutorialTilePosition; }
    }

    public Index GetIndexByUID(UID uid)
    {
        return Data.GetIndexByUID(uid);
    }

    public UID GetTileUID(Index index)
    {
        return Data.GetTileUID(index);
    }

    public Quaternion GetTileRotation(Index index)
    {
        return Data.GetTileRotation(index);
    }

    public string GetTileId(Index index)
    {
        return Data.GetTileId(index);
    }

    public Direction GetDiretion(Index index)
    {
        return Data.GetDirection(index);
    }

    public Index GetIndexByTileId(string id)
    {
        return Data.GetIdexByTileId(id);
    }

    public int Seed
    {
        get { return m_Seed; }
    }

    /// <summary>
    /// Only stores the seed. It must come before CreateInitialData for generation to use it.
    /// </summary>
    public void Generate(int seed)
    {
        m_Seed = seed;
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        // Generation does all its passes in its constructor, so TilesToCreate is complete here.
        Generation generation = new Generation(this, WorldData, m_Seed, m_TestWorld);
        CreateTiles(generation.TilesToCreate);
    }

    /// <summary>
    /// One pending tile. Its TileData goes into the create payload, and its Direction sets the
    /// tile's rotation.
    /// </summary>
    private class TileCreateData
    {
        public Index Index;
        public string PrefabId;
        public TileTemplateData TileData;
    }

    /// <summary>
    /// Lays out a whole map in memory from a seed. TilesToCreate is both the output and the
    /// occupancy table, and m_Available marks cells that region spacing keeps closed.
    /// </summary>
    private class Generation
    {
        public const int zonesCount = 8;

        private readonly World m_World;
        private readonly WorldData m_WorldData;
        private readonly int m_StartTileIndex;
        private readonly System.Random m_Random;

        public readonly List<TileCreateData> TilesToCreate = new List<TileCreateData>();
        
        /// <summary>
        /// False marks a cell blocked, either by a simple tile on it or by lying within regionRange
        /// of a non-simple tile. Only CanPut reads it; GenerateSimple checks occupancy alone.
        /// </summary>
        private bool[,] m_Available;
        private int Width { get { return m_WorldData.width; } }
        private int Height { get { return m_WorldData.height; } }
        
        public Generation(World world, WorldData worldData, int seed, bool test)
        {
            m_World = world;
            m_WorldData = worldData;
            // Every random choice draws from this generator, so the same seed and the same stored
            // templates give the same layout.
            m_Random = new System.Random(seed);
            m_Available = new bool[Width, Height];
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    m_Available[i, j] = true;
                }
            }

            if (test)
            {
                GenerateTest();
            }
            else
            {
                // The order matters. AddToQueue ignores cells already queued, so custom tiles win
                // over regions and regions over simple tiles.
                GenerateCustom();
                GenerateRegions();
                GenerateSimple();
            }
        }

        private void GenerateTest()
        {
            foreach (TileGenerationData data in m_WorldData.GetnarateTestTiles(m_Random))
            {
                TileTemplate template = PrefabStorage.Get<TileTemplate>(data.tileId);
                if (template == null)
                {
                    Debug.LogErrorFormat("Invalid tile id {0}", data.tileId);
                    continue;
                }
                AddToQueue(template, data.index, data.dir);
            }
        }

        private void GenerateCustom()
        {
            // Simple templates are merged in under keys not already taken, so a custom template
            // wins on a shared id.
            Dictionary<string, TileTemplate> customTemplates = TileStorage.GetAll(TileType.Custom);
            foreach (var pair in TileStorage.GetAll(TileType.Simple))
            {
                if (!customTemplates.ContainsKey(pair.Key))
                {
                    customTemplates[pair.Key] = pair.Value;
                }
            }

            foreach (var data in m_WorldData.GenerateCustomTiles(m_StartTileIndex, m_Random)) {
                // Each entry is wrapped so that an exception on one logs and the rest are still
                // placed.
                try {
                    TileTemplate template; 
                    if (customTemplates.TryGetValue(data.tileId, out template)) {
                        AddToQueue(customTemplates[data.tileId], data.index, data.dir);
                    } else {
                        Debug.LogError("Unknown template: " + data.tileId + " at " + data.index);
                    }

                    
                } catch (Exception e) {
                    Debug.LogError("Exception while creating " + data.tileId + " " + data.index);
                    Debug.LogException(e);
                }
            }
        }

        private void GenerateRegions()
        {
            // Each region type gets its own grid of candidate slots. Custom and simple types are
            // handled by the other passes.
            foreach (TileType type in TileTypeExtensions.GetAllTiles(m_WorldData.secondWorldEnabled))
            {
                switch (type)
                {
                    case TileType.Custom:
                    case TileType.Simple: continue;
                }
                
                Dictionary<string, TileTemplate> templates = TileStorage.GetAll(type);
                int count = 0;
                foreach (TileTemplate template in templates.Values)
                {
                    count += template.count;
                }

                if (count == 0)
                {
                    continue;
                }

                // squareSide ends up as floor(sqrt(count)) + 1, so the grid always has more slots
                // than copies. For count 4: floor(2) = 2, 4 <= 4, so 3, giving 9 slots.
                int squareSide = Mathf.FloorToInt(Mathf.Sqrt(count));
                if (squareSide * squareSide <= count)
                {
                    ++squareSide;
                }

                // Integer division. For a world size of 30 and squareSide 3, step is 10 and the
                // slots start at 0, 10 and 20 on each axis.
                int step = (type.SecondWorldTile() ? m_WorldData.secondWorldSize : m_WorldData.firstWorldSize) / squareSide;
                List<Index> availableIndices = new List<Index>();
                for (int i = 0; i < squareSide; i++)
                {
                    for (int j = 0; j < squareSide; j++)
                    {
                        Index index = new Index(i * step, j * step);
                        
                        // Other types are jittered on each axis into [regionRange, step -
                        // regionRange). With regionRange 2 and step 10 that gives 2 to 7; when
                        // that range is empty, regionRange is used. Radiostations sit on the grid
                        // corners exactly.
                        if (type != TileType.Radiostation) 
                        {
                            int minRange = m_WorldData.regionRange;
                            int maxRange = step - m_WorldData.regionRange;
                            int offsetX = minRange < maxRange ? m_Random.Next(minRange, maxRange) : minRange;
                            int offsetY = minRange < maxRange ? m_Random.Next(minRange, maxRange) : minRange;
                            index.x += Index.BoundConvert(offsetX);
                            index.y += Index.BoundConvert(offsetY);
                        }

                        if (type.SecondWorldTile())
                        {
                            index.x += m_WorldData.secondWorldOffset.x;
                            index.y += m_WorldData.secondWorldOffset.y;
                        }

                        availableIndices.Add(index);
                    }
                }

                foreach (KeyValuePair<string, TileTemplate> pair in templates)
                {
                    TileTemplate template = pair.Value;
                    for (int i = 0; i < template.count; i++)
                    {
                        Direction dir = (Direction)m_Random.Next(4);
                        // A copy that finds no place is dropped without a log.
                        if (TryGetRandomIndex(template, availableIndices, dir, step, out Index index))
                        {
                            AddToQueue(template, index, dir);
                        }
                    }
                }
            }
        }

        private void GenerateSimple()
        {
            Dictionary<string, TileTemplate> simpleTemplates = TileStorage.GetAll(TileType.Simple);
            Dictionary<int, List<string>> idsPerZone = new Dictionary<int, List<string>>();
            // Lists exist for zones 0 through zonesCount inclusive. Template zone bounds and
            // GetZone results must stay in that range, or the lookup throws.
            for (int z = 0; z <= zonesCount; z++)
            {
                idsPerZone[z] = new List<string>();
            }

            foreach (string id in simpleTemplates.Keys)
            {
                TileTemplate template = simpleTemplates[id];
                int minZone = template.minZone;
                int maxZone = template.maxZone;
                for (int z = minZone; z <= maxZone; z++)
                {
                    idsPerZone[z].Add(id);
                }
            }
            
            // Each cell not already queued gets a random simple id allowed in its zone that is not
            // used within regionRange; cells with no such id stay empty.
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    if (GetTileReadOnly(new Index(i, j)) != null)
                    {
                        continue;
                    }

                    Index index = new Index(i, j);
                    int zone = m_WorldData.GetZone(index);
                    string id = GetRandomId(idsPerZone[zone], index, m_WorldData.regionRange);
                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }

                    AddToQueue(simpleTemplates[id], index, Direction.Random);
                }
            }
        }

        private void AddToQueue(TileTemplate template, Index index, Direction direction)
        {
            // An occupied anchor skips the whole template, siblings included.
            if (GetTileReadOnly(index) != null)
            {
                return;
            }

            int zone = m_WorldData.GetZone(index);

            // A random direction is resolved from the seeded generator, which keeps the layout
            // reproducible.
            direction = direction.GenerateIfRandom(m_Random);

            TilesToCreate.Add(new TileCreateData()
            {
                Index = index,
                PrefabId = template.id,
                TileData = new TileTemplateData() {Direction = direction, Zone = zone},
            });
            if (template.type == TileType.Simple)
            {
                m_Available[index.x, index.y] = false;
            }
            else
            {
                // The square is clamped to the map. With regionRange 2 at (0,5), it blocks x 0 to
                // 2 and y 3 to 7.
                int minX = Mathf.Max(0, index.x - m_WorldData.regionRange);
                int maxX = Mathf.Min(Width - 1, index.x + m_WorldData.regionRange);
                int minY = Mathf.Max(0, index.y - m_WorldData.regionRange);
                int maxY = Mathf.Min(Height - 1, index.y + m_WorldData.regionRange);
                for (int x = minX; x <= maxX; x++)
                {
                    for (int y = minY; y <= maxY; y++)
                    {
                        m_Available[x, y] = false;
                    }
                }
            }
            
            for (int i = 0; i < template.siblings.Count; i++)
            {
                if (template.siblings[i] == null)
                {
                    continue;
                }
                // Siblings take the direction stored on the tile just queued and recurse. A
                // sibling whose cell is already taken is skipped by the check at the top.
                Index sibling = index.Offset(template.offsets[i], GetTileReadOnly(index).Direction);
                AddToQueue(template.siblings[i], sibling, GetTileReadOnly(index).Direction);
            }
        }

        /// <summary>
        /// Takes a random slot out of the list. If the template fits there, the slot stays
        /// consumed. Otherwise the remaining slots are tried recursively and this one is put back
        /// when another wins. If none fits, the square of half-width step / 2 around this slot is
        /// scanned. The slot is restored only when everything fails, so the deepest slot's
        /// neighbourhood is scanned first.
        /// </summary>
        private bool TryGetRandomIndex(TileTemplate template, IList<Index> indices, Direction direction, int step, out Index index)
        {
            index = new Index();
        
            if (indices.Count == 0)
            {
                return false;
            }

            index = indices[m_Random.Next(indices.Count)];
            indices.Remove(index);
            
            if (CanPut(template, index, direction))
            {
                return true;
            }

            if (TryGetRandomIndex(template, indices, direction, step, out Index randomIndex))
            {
                indices.Add(index);
                index = randomIndex;
                return true;
            }

            // For slot (10,10) and step 10, the scan covers x and y 5 to 15, clamped to the map,
            // and returns the first fitting cell in x-then-y order.
            sbyte minX = Index.BoundConvert(Mathf.Max(0, index.x - step / 2));
            sbyte maxX = Index.BoundConvert(Mathf.Min(Width - 1, index.x + step / 2));
            sbyte minY = Index.BoundConvert(Mathf.Max(0, index.y - step / 2));
            sbyte maxY = Index.BoundConvert(Mathf.Min(Height - 1, index.y + step / 2));
            for (sbyte x = minX; x <= maxX; x++)
            {
                for (sbyte y = minY; y <= maxY; y++)
                {
                    Index localIndex = new Index(x, y);
                    if (CanPut(template, localIndex, direction))
                    {
                        index.x = x;
                        index.y = y;
                        return true;
                    }
                }
            }
            


            indices.Add(index);
            return false;
        }
        
        /// <summary>
        /// Needs the anchor inside the map, the anchor and each in-map sibling cell neither queued
        /// nor blocked, and the anchor's zone within the template's minZone to maxZone. Sibling
        /// zones are not checked.
        /// </summary>
        private bool CanPut(TileTemplate template, Index index, Direction direction)
        {
            if (!Contains(index))
            {
                return false;
            }   
            
            IEnumerable<Index> indices = GetTileAndSiblingIndices(template, index, direction);
            
            if (indices.Any(i => GetTileReadOnly(i) != null || !m_Available[i.x, i.y]))
            {
                return false;
            }
            
            int zone = m_WorldData.GetZone(index);
            if (zone < template.minZone || zone > template.maxZone)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Sibling cells that fall outside the map are left out, so CanPut does not reject on them.
        /// </summary>
        private IEnumerable<Index> GetTileAndSiblingIndices(TileTemplate template, Index index, Direction direction)
        {
            yield return index;
            for (int i = 0; i < template.siblings.Count; i++)
            {
                Index offseted = index.Offset(template.offsets[i], direction);
                if (Contains(offseted))
                {
                    yield return offseted;
                }
            }
        }
        
        public bool Contains(Index index)
        {
            return  index.x >= 0 && index.x < Width && 
                    index.y >= 0 && index.y < Height;
        }

        /// <summary>
        /// A linear search over this generation's queue only, so each occupancy check costs time
        /// proportional to the tiles queued so far.
        /// </summary>
        private TileTemplateData GetTileReadOnly(Index index)
        {
            TileCreateData data = TilesToCreate.FirstOrDefault(t => t.Index == index);
            if (data != null)
            {
                return data.TileData;
            }

            return null;
        }

        private string GetTileId(Index index)
        {
            return m_World.Data.GetTileId(index);
        }

        /// <summary>
        /// The picked id is removed while the others are tried, so the recursion cannot pick it
        /// again. It is appended back before returning, which keeps the list's contents and changes
        /// only its order. The result is null when every candidate is in range.
        /// </summary>
        private string GetRandomId(List<string> ids, Index index, int range)
        {
            if (ids.Count == 0)
            {
                return null;
            }
            
            string id = ids[m_Random.Next(ids.Count)];
            ids.Remove(id);
            
            
            if (HasIdInRange(id, index, range))
            {
                string otherId = GetRandomId(ids, index, range);
                ids.Add(id);
                return otherId;
            }
            
            ids.Add(id);
            return id;
        }

        private bool HasIdInRange(string id, Index index, int range)
        {
            // The upper bounds are exclusive. With range 2 at (5,5), the cells checked are x 3 to
            // 6 and y 3 to 6.
            for (int i = Mathf.Max(0, index.x - range); i < Mathf.Min(Width, index.x + range); i++)
            {
                for (int j = Mathf.Max(0, index.y - range); j < Mathf.Min(Height, index.y + range); j++)
                {
                    // This reads the world's data and the tiles queued during this generation.
                    Index cell = new Index(i, j);
                    if (GetTileId(cell) == id || TilesToCreate.Any(t => t.Index == cell && t.PrefabId == id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public IEnumerable<Player> AllPlayers()
    {
        return Locator.ObjectCreator.GetObjectsOfType<Player>();
    }

    /// <summary>
    /// Gathers creature positions from every tile object that resolves to a TileTemplate and orders
    /// them by squared distance to the target. It returns the nearest one that no player is near,
    /// or the zero vector if there is none.
    /// </summary>
    public Vector3 ClosestBehindTheScenesSpawn(Vector3 target)
    {

            var spawns =
                from pos in Data.AllUids
                    .Select(uid => Locator.ObjectCreator.Get<TileTemplate>(uid)).Where(t => t != null)
                    .SelectMany(t => t.GetCreaturePositions())
                orderby (pos - target).sqrMagnitude
                where IsPointBehindTheScenes(pos) 
                select pos;

        return spawns.FirstOrDefault();
    }

    public bool IsPointBehindTheScenes(Vector3 spawnPoint) {
        foreach (var player in AllPlayers().Where(p => p != null)) {
            // The comparison is strict, so a player exactly 18 units away still leaves the point
            // hidden, and with no players every point counts as hidden.
            if ((player.Position - spawnPoint).sqrMagnitude < Math.Pow(BEHIND_THE_SCENES_DISTANCE, 2)) {
                return false;
            }
        }
        return true;        
    }
}
