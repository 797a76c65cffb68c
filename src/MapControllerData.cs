/*
 * Holds a local copy of the map state synchronized from the server: tiles revealed to everyone and
 * per owner, map objects, death places and per-character custom marks. Deserialize reads these
 * sections in a fixed order into a reusable Cache and compares them with the current collections.
 * It then replaces those collections and raises events carrying only the differences. Serialize
 * writes the same sections in the same order.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;

public class MapControllerData : NetData
{
    /// <summary>
    /// Keyed by object UID and replaced wholesale on every Deserialize, with removals reported
    /// through DataChanged.
    /// </summary>
    public DeltaDictionary<KeyValueStorage.UID, MapObjectData> MapObjects = new DeltaDictionary<KeyValueStorage.UID, MapObjectData>();
    /// <summary>
    /// Only grows during Deserialize: incoming tiles are added and none are removed.
    /// </summary>
    public DeltaHashSet<Index> CommonOpenedTiles = new DeltaHashSet<Index>(Index.Comparer);
    public DeltaDictionary<KeyValueStorage.UID, MapObjectData> PlayerDeathPlaces = new DeltaDictionary<KeyValueStorage.UID, MapObjectData>();
    public DeltaDictionary<PlayerCharacter, MapObjectData> PlayerCustomMarks = new DeltaDictionary<PlayerCharacter, MapObjectData>();
    /// <summary>
    /// Plain dictionary of per-owner delta sets; owners are added on demand and are not removed
    /// here.
    /// </summary>
    public Dictionary<KeyValueStorage.UID, DeltaHashSet<Index>> LocalOpenedTiles = new Dictionary<KeyValueStorage.UID, DeltaHashSet<Index>>();
    /// <summary>
    /// Scratch collections reused by every Deserialize, so reading a snapshot does not allocate new
    /// lists each time.
    /// </summary>
    public MapControllerData.Cache m_Cache = new MapControllerData.Cache(true);
    public bool AllQuestIconCreated;
    /// <summary>
    /// Set by the first Deserialize; while it stays true, later snapshots are ignored.
    /// </summary>
    public bool Deserialized;

    public override NetDataType DataType
    {
        get
        {
            return NetDataType.MapController;
        }
    }

    /// <summary>
    /// The events start with empty handlers, so they can be raised without a null check.
    /// </summary>
    public event MapControllerData.DataChangedDelegate DataChanged = (newLocalTiles, newCommonTiles, changedObjects, deletedObjects) => {};
    public event Action<List<KeyValueStorage.UID>> DeathPlacesUpdated = (placeIDs) => {};
    public event Action<List<PlayerCharacter>> MarkUpdated = (markIds) => {};
    public event Action<List<PlayerCharacter>> MarkDeleted = (markIds) => {};

    /// <summary>
    /// Reads a packed count, then that many packed UIDs. The ordered list pairs keys with values by
    /// position, and the hash set gives fast membership tests for the deletion checks.
    /// </summary>
    public void ReadUIDListIntoCache(NetworkReader reader)
    {
        this.m_Cache.UIDList.Clear();
        this.m_Cache.UIDHashSet.Clear();
        uint num = reader.ReadPackedUInt32();
        for (int index = 0; index < num; ++index)
        {
            uint uid = reader.ReadPackedUInt32();
            this.m_Cache.UIDList.Add((KeyValueStorage.UID) uid);
            this.m_Cache.UIDHashSet.Add((KeyValueStorage.UID) uid);
        }
    }

    public void ReadIndexListIntoCache(NetworkReader reader)
    {
        this.m_Cache.IndexList.Clear();
        uint num = reader.ReadPackedUInt32();
        for (int index = 0; index < num; ++index)
            this.m_Cache.IndexList.Add(Index.Deserialize(reader));
    }

    /// <summary>
    /// Each character is read as one byte and cast to PlayerCharacter, mirroring how Serialize
    /// writes the mark keys.
    /// </summary>
    public void ReadCharacterListIntoCache(NetworkReader reader)
    {
        this.m_Cache.CharacterList.Clear();
        uint num = reader.ReadPackedUInt32();
        for (int index = 0; index < num; ++index)
            this.m_Cache.CharacterList.Add((PlayerCharacter) reader.ReadByte());
    }

    public void ReadMapObjectListIntoCache(NetworkReader reader)
    {
        this.m_Cache.MapObjectList.Clear();
        uint num = reader.ReadPackedUInt32();
        for (int index = 0; index < num; ++index)
            this.m_Cache.MapObjectList.Add(MapObjectData.Deserialize(reader));
    }

    /// <summary>
    /// Guards the pairing of key list and value list: a mismatch would make the index-based loops
    /// below run past one of the lists, so the whole snapshot is rejected instead.
    /// </summary>
    private void ThrowIfDictCountsDontMatch(int keysCount, int valsCount)
    {
        if (keysCount != valsCount)
            throw new IndexOutOfRangeException("MapController: Dictionary counts don't match!");
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        // Only the first snapshot is applied while the flag remains set; because it is set before
        // any reading, a read that throws still leaves it true.
        if (this.Deserialized)
            return;
        // Empties the scratch collections so that change sets from a previous call do not leak
        // into the events.
        this.m_Cache.Clear();
        this.Deserialized = true;

        // Reading CommonOpenedTiles
        uint commonTileCount = reader.ReadPackedUInt32();
        for (int index = 0; index < commonTileCount; ++index)
        {
            Index tile = Index.Deserialize(reader);
            // Only tiles not yet known go into the change set, so DataChanged reports just the
            // newly revealed common tiles.
            if (!this.CommonOpenedTiles.Contains(tile))
            {
                this.CommonOpenedTiles.Add(tile);
                this.m_Cache.ChangedCommonTiles.Add(tile);
            }
        }

        // Reading LocalOpenedTiles
        this.ReadUIDListIntoCache(reader);
        // Wire layout: the owner UID list, then a second count that must equal it, then one tile
        // list per owner in the same order. For example, owners [7, 9], count 2, tiles for 7,
        // tiles for 9.
        uint ownerCount = reader.ReadPackedUInt32();
        this.ThrowIfDictCountsDontMatch(this.m_Cache.UIDList.Count, (int) ownerCount);

        for (int index = 0; index < ownerCount; ++index)
        {
            UID key = this.m_Cache.UIDList[index];
            DeltaHashSet<Index> deltaHashSet;
            if (!this.LocalOpenedTiles.TryGetValue(key, out deltaHashSet))
                this.LocalOpenedTiles[key] = deltaHashSet = new DeltaHashSet<Index>(Index.Comparer);
            HashSet<Index> indexSet;
            // Per-owner change sets are reused across calls; Cache.Clear empties them but keeps
            // the keys.
            if (!this.m_Cache.ChangedLocalTiles.TryGetValue(key, out indexSet))
                this.m_Cache.ChangedLocalTiles[key] = indexSet = new HashSet<Index>(Index.Comparer);
            uint tileCount = reader.ReadPackedUInt32();
            for (int index1 = 0; index1 < tileCount; ++index1)
            {
                Index tile = Index.Deserialize(reader);
                if (!deltaHashSet.Contains(tile))
                {
                    deltaHashSet.Add(tile);
                    indexSet.Add(tile);
                }
            }
        }

        // Reading MapObjects
        this.ReadUIDListIntoCache(reader);
        this.ReadMapObjectListIntoCache(reader);
        this.ThrowIfDictCountsDontMatch(this.m_Cache.UIDList.Count, this.m_Cache.MapObjectList.Count);
        // Delete mapobjects that don't exist on server
        foreach (KeyValuePair<UID, MapObjectData> a in MapObjects.m_InternalDictionary)
        {
            if (!this.m_Cache.UIDHashSet.Contains(a.Key))
                this.m_Cache.DeletedObjects.Add(a.Key);
        }
        // Find map objects changed from server
        foreach (MapObjectData b in this.m_Cache.MapObjectList)
        {
            MapObjectData value;
            // New UIDs and objects whose fields differ from the stored copy both count as changed;
            // identical objects are left out.
            if (!this.MapObjects.TryGetValue(b.UID, out value) || !value.EqualsByValue(b))
                this.m_Cache.ChangedObjects.Add(b);
        }
        // Update map objects
        MapObjects.Clear();
        for (int i = 0; i < this.m_Cache.UIDList.Count; i++)
            this.MapObjects.Add(this.m_Cache.UIDList[i], this.m_Cache.MapObjectList[i]);

        // Reading PlayerDeathPlaces
        this.ReadUIDListIntoCache(reader);
        this.ReadMapObjectListIntoCache(reader);
        this.ThrowIfDictCountsDontMatch(this.m_Cache.UIDList.Count, this.m_Cache.MapObjectList.Count);
        // Find map objects changed from server
        for (int i = 0; i < this.m_Cache.MapObjectList.Count; i++)
        {
            MapObjectData value;
            if (!this.PlayerDeathPlaces.TryGetValue(this.m_Cache.UIDList[i], out value) || !value.EqualsByValue(this.m_Cache.MapObjectList[i]))
                this.m_Cache.ChangedDeathIcons[this.m_Cache.UIDList[i]] = this.m_Cache.MapObjectList[i];
        }
        // Update death places
        this.PlayerDeathPlaces.Clear();
        for (int i = 0; i < this.m_Cache.UIDList.Count; i++)
            this.PlayerDeathPlaces.Add(this.m_Cache.UIDList[i], this.m_Cache.MapObjectList[i]);

        // Reading PlayerCustomMarks
        this.ReadCharacterListIntoCache(reader);
        this.ReadMapObjectListIntoCache(reader);
        this.ThrowIfDictCountsDontMatch(this.m_Cache.CharacterList.Count, this.m_Cache.MapObjectList.Count);
        // Find map objects changed from server
        for (int i = 0; i < this.m_Cache.CharacterList.Count; i++)
        {
            PlayerCharacter index = this.m_Cache.CharacterList[i];
            MapObjectData value;
            // Dictionary.Add throws here if the same character appears twice in the snapshot.
            if (!this.PlayerCustomMarks.TryGetValue(index, out value) || !value.EqualsByValue(this.m_Cache.MapObjectList[i]))
                this.m_Cache.ChangedPlayerMarks.Add(index, this.m_Cache.MapObjectList[i]);
        }
        // Delete items that don't exist on server
        foreach (KeyValuePair<PlayerCharacter, MapObjectData> a in PlayerCustomMarks.m_InternalDictionary)
        {
            if (!this.m_Cache.CharacterList.Contains(a.Key))
                this.m_Cache.DeletedPlayerMarks.Add(a.Key);
        }
        // Update custom marks
        this.PlayerCustomMarks.Clear();
        for (int i = 0; i < this.m_Cache.CharacterList.Count; i++)
            this.PlayerCustomMarks.Add(this.m_Cache.CharacterList[i], this.m_Cache.MapObjectList[i]);

        // Fire the events
        this.DataChanged(this.m_Cache.ChangedLocalTiles, this.m_Cache.ChangedCommonTiles, this.m_Cache.ChangedObjects, this.m_Cache.DeletedObjects);
        this.MarkUpdated(this.m_Cache.ChangedPlayerMarks.Keys.ToList<PlayerCharacter>());
        this.MarkDeleted(this.m_Cache.DeletedPlayerMarks);
        this.DeathPlacesUpdated(this.m_Cache.ChangedDeathIcons.Keys.ToList<UID>());

        // Clear delta, because now we are compatible with the server
        this.ClearDelta();
    }

    /// <summary>
    /// Writes common tiles, per-owner local tiles, map objects, death places and custom marks, in
    /// the section order Deserialize reads them.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        // CommonOpenedTiles
        NetData.SerializeHashSet<Index>(writer, this.CommonOpenedTiles.m_InternalHashSet, (w, v) => v.Serialize(w));

        // LocalOpenedTiles
        NetData.SerializeDictionary<UID, DeltaHashSet<Index>>(writer, this.LocalOpenedTiles, (w, k) => writer.WritePackedUInt32((uint) k), (w, val) => NetData.SerializeHashSet<Index>(w, val.m_InternalHashSet, (wr, ind) => ind.Serialize(wr)));

        // MapObjects
        NetData.SerializeDictionary<UID, MapObjectData>(writer, this.MapObjects.m_InternalDictionary, (w, k) => writer.WritePackedUInt32((uint) k), (w, v) => v.Serialize(w));

        // PlayerDeathPlaces
        NetData.SerializeDictionary<UID, MapObjectData>(writer, this.PlayerDeathPlaces.m_InternalDictionary, (w, k) => writer.WritePackedUInt32((uint) k), (w, v) => v.Serialize(w));

        // PlayerCustomMarks
        NetData.SerializeDictionary<PlayerCharacter, MapObjectData>(writer, this.PlayerCustomMarks.m_InternalDictionary, (w, k) => writer.Write((byte) k), (w, v) => v.Serialize(w));
    }

    public void ClearDelta()
    {
        this.CommonOpenedTiles.ClearDelta();
        foreach (DeltaHashSet<Index> a in this.LocalOpenedTiles.Values)
            a.ClearDelta();
        this.MapObjects.ClearDelta();
        this.PlayerDeathPlaces.ClearDelta();
        this.PlayerCustomMarks.ClearDelta();
    }

    /// <summary>
    /// A struct whose fields are readonly references: copies share the same collections, and
    /// default(Cache) leaves every field null, so it must be built through the constructor.
    /// </summary>
    public struct Cache
    {
        public readonly HashSet<Index> ChangedCommonTiles;
        public readonly Dictionary<UID, HashSet<Index>> ChangedLocalTiles;
        public readonly List<UID> UIDList;
        public readonly HashSet<UID> UIDHashSet;
        public readonly List<MapObjectData> MapObjectList;
        public readonly List<PlayerCharacter> CharacterList;
        public readonly List<Index> IndexList;

        public readonly List<PlayerCharacter> DeletedPlayerMarks;
        public readonly Dictionary<PlayerCharacter, MapObjectData> ChangedPlayerMarks;
        public readonly Dictionary<UID, MapObjectData> ChangedDeathIcons;

        public readonly List<UID> DeletedObjects;
        public readonly List<MapObjectData> ChangedObjects;

        /// <summary>
        /// The bool argument is never read; it only gives the struct a constructor that allocates
        /// the collections. The capacities are starting sizes, not limits.
        /// </summary>
        public Cache(bool a)
        {
            this.ChangedCommonTiles = new HashSet<Index>(Index.Comparer);
            this.ChangedLocalTiles = new Dictionary<UID, HashSet<Index>>(8);
            this.UIDList = new List<UID>(20);
            this.UIDHashSet = new HashSet<UID>();
            this.MapObjectList = new List<MapObjectData>(20);
            this.CharacterList = new List<PlayerCharacter>(8);
            this.IndexList = new List<Index>(10);
            this.DeletedPlayerMarks = new List<PlayerCharacter>(8);
            this.ChangedPlayerMarks = new Dictionary<PlayerCharacter, MapObjectData>(8);
            this.ChangedDeathIcons = new Dictionary<UID, MapObjectData>(8);
            this.DeletedObjects = new List<UID>(20);
            this.ChangedObjects = new List<MapObjectData>(20);
        }

        /// <summary>
        /// Inner local-tile sets are emptied rather than removed, so an owner seen before still
        /// appears in ChangedLocalTiles with an empty set.
        /// </summary>
        public void Clear()
        {
            this.ChangedCommonTiles.Clear();
            foreach (HashSet<Index> v in this.ChangedLocalTiles.Values)
                v.Clear();
            this.UIDList.Clear();
            this.UIDHashSet.Clear();
            this.MapObjectList.Clear();
            this.CharacterList.Clear();
            this.IndexList.Clear();
            this.DeletedPlayerMarks.Clear();
            this.ChangedPlayerMarks.Clear();
            this.ChangedDeathIcons.Clear();
            this.DeletedObjects.Clear();
            this.ChangedObjects.Clear();
        }
    }

    /// <summary>
    /// Receives the newly revealed tiles, both per owner and shared, the added or changed objects,
    /// and the UIDs of removed objects.
    /// </summary>
    public delegate void DataChangedDelegate(Dictionary<UID, HashSet<Index>> newLocalTiles, HashSet<Index> newCommonTiles, IEnumerable<MapObjectData> changedObjects, IEnumerable<UID> deletedObjects);
}
