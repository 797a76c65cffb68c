/*
 * Represents a networked map tile and the world-wide registry of placed tiles. When a tile gains
 * authority, it generates its contents once. It spawns creatures picked by weighted chance from
 * its zone's table at preset local positions and requests each templated object, then sets
 * Generated and marks that field dirty. TileTemplateData holds the tile's synced fields behind
 * named wrappers. WorldStateData maps a packed grid-index code to a small record (uid, prefab id,
 * direction, index), serializes that map and answers lookups, returning Invalid, null, identity or
 * Random when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(NetTransformBehaviour), typeof(NetSubIdentityManager))]
public class TileTemplate : PoolObject<TileTemplateData> {
    /// <summary>
    /// Edge length of one grid cell in world units, shared by GetPosition and GetIndex; changing it
    /// remaps every index to a different world position.
    /// </summary>
    public static float size = 50;

	[Header("Configurable")]
    public string trueId;
    public TileType type;
    public int count = 1;
    public int minZone = 0;
    public int maxZone = 8;
    public List<TileTemplate> siblings;

    [Obsolete("Map icon stored in MapTileIconStorage scriptable object")]
    [Header("Used form convertation, Map icon stored in MapTileIconStorage scriptable object")]
	public Sprite mapIcon;

	[Header("Used form convertation, Map icon stored in MapTileIconStorage scriptable object")]
	[Header("Autofill")]
    [Obsolete("Map icon stored in MapTileIconStorage scriptable object")]
	public Sprite map;

    public List<Index> offsets;
	public List<ObjectTemplate> objects;
	public List<Vector3> creaturesPositions;
	public List<Terminal> terminals;

    public Index Index => Identity.Index;
    public Direction Direction => Data.Direction;
    public int Zone => Data.Zone;

    public bool isRegion = true;

    private void OnValidate() {
        if (GetComponent<NetIdentity>() == null)
            Debug.LogError($"Tile {this.gameObject.name} should have a NetIdentity component!", this.gameObject);

        if (GetComponent<NetTransformBehaviour>() == null)
            Debug.LogError($"Tile {this.gameObject.name} should have a NetTransformBehaviour component!", this.gameObject);
    }

    public Vector3 position => transform.position;
    public Quaternion rotation => transform.rotation;

    public override string DebugInfo =>
        base.DebugInfo
        + $"\nIndex: {Index}"
        + $"\nGenerated: {Data.Generated}";

    /// <summary>
    /// Generation runs only on the side holding authority, and only while Data.Generated is false;
    /// AuthGenerate checks the flag again, so a repeated authority change does not spawn twice.
    /// </summary>
    public override void OnAuthority(bool hasAuthority) {
        base.OnAuthority(hasAuthority);

        if (HasAuthority && !Data.Generated)
            AuthGenerate();
    }

    void AuthGenerate() {
        if (Data.Generated)
            return;
        ZoneData[] zones = Locator.WorldData.zones;
        // An out-of-range zone falls back to the nearest end of the table: with 9 zones, zone 12
        // uses entry 8 and zone -1 uses entry 0.
        int clampZone = Mathf.Clamp(Data.Zone, 0, zones.Length - 1);
        ZoneData zone = zones[clampZone];
        // The integer Random.Range excludes its upper bound, so the +1 makes zone.max reachable:
        // min 2 and max 4 yield 2, 3 or 4 creatures.
        AddCreatures(zone.creatures, Random.Range(zone.min, zone.max + 1));
        foreach (ObjectTemplate temp in objects) {
            // TransformPoint applies the tile's position, rotation and scale, and the object's
            // rotation is the tile rotation followed by the template's local Euler rotation.
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition(temp.id,
                                                                      transform.TransformPoint(temp.localPosition),
                                                                      transform.rotation * Quaternion.Euler(temp.localEulerAngles));
        }
        // The flag is set only after all create requests have been issued, and SetDirty uses the
        // same name that the Generated wrapper is registered under.
        Data.Generated = true;
        SetDirty(nameof(TileTemplateData.Generated));
    }

    /// <summary>
    /// Creatures take a contiguous run of preset positions beginning at a random slot, with the
    /// count capped at the number of positions.
    /// </summary>
    public void AddCreatures(CreatureData[] creatures, int creaturesCount) {
        if (creaturesPositions.Count < creaturesCount) {
            creaturesCount = creaturesPositions.Count;
        }

        // The upper bound is exclusive, so with 5 positions and 3 creatures the start is 0 or 1;
        // when the count equals the position count, Range(0, 0) returns 0.
        int startIndex = Random.Range(0, creaturesPositions.Count - creaturesCount);

        for (int i = 0; i < creaturesCount; i++) {
            // Weighted pick: the roll in 0..99 is reduced by each entry's chance until it fits,
            // and the last entry takes any remainder. With chances 50, 30, 20 and a roll of 65, 65
            // > 50 leaves 15, then 15 <= 30 selects entry 1.
            int chance = Random.Range(0, 100);
            int index = 0;
            while (index + 1 < creatures.Length && chance > creatures[index].chance) {
                chance -= creatures[index++].chance;
            }

            // Unlike the object placement above, this rotates the local offset but does not scale
            // it.
            Vector3 relPos = transform.position + transform.rotation * creaturesPositions[startIndex + i];
            // The tile's respawner brings the creature back after it dies.
            Respawner respawner = GetComponent<Respawner>();
            // Each creature gets a random yaw, and the callback hands the newly created uid to the
            // tile's respawner when one is attached.
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition(creatures[index].id,
                                                                      relPos,
                                                                      Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up),
                                                                      uid => { if (respawner != null) respawner.AuthRegisterCreature(uid); }, false);
        }
    }

    /// <summary>
    /// Yields lazily, using the same local-to-world mapping as AddCreatures, so the results reflect
    /// the transform at the time of enumeration.
    /// </summary>
    public IEnumerable<Vector3> GetCreaturePositions() {
        foreach (Vector3 pos in creaturesPositions) {
            yield return transform.position + transform.rotation * pos;
        }
    }

    Vector3 ObjectPosition(ObjectTemplate temp) {
        return transform.position + transform.rotation * temp.localPosition;
    }

    Vector3 ObjectEulerAngles(ObjectTemplate temp) {
        return transform.rotation.eulerAngles + temp.localEulerAngles;
    }

    /// <summary>
    /// Returns the centre of a cell: index (2, 3) with size 50 gives (125, 0, 175).
    /// </summary>
    public static Vector3 GetPosition(Index index) {
        return new Vector3((index.x + 0.5f) * size, 0, (index.y + 0.5f) * size);
    }

    /// <summary>
    /// Flooring maps negative coordinates to negative indices: x = -1 gives -1, while x = 125 gives
    /// 2, so GetIndex(GetPosition(i)) returns i.
    /// </summary>
    public static Index GetIndex(Vector3 position) {
        return new Index(Mathf.FloorToInt(position.x / size), Mathf.FloorToInt(position.z / size));
    }
    #region Bounds

    /// <summary>
    /// Local bounds are computed once and then mapped to world space each time. A rotation can make
    /// TransformVector components negative, so their absolute values are used as the box size.
    /// </summary>
    public Bounds TotalBounds {
        get {
            if (!totalLocalBounds.HasValue)
                CalculateTotalBounds();

            var localB = totalLocalBounds.Value;

            // Rotate the extents accordingly
            var worldSize = transform.TransformVector(localB.size);
            var extents = new Vector3(Mathf.Abs(worldSize.x),
                                      Mathf.Abs(worldSize.y),
                                      Mathf.Abs(worldSize.z));

            return new Bounds(transform.TransformPoint(localB.center), extents);
        }
    }

    /// <summary>
    /// Filled on first use of TotalBounds and never cleared here, so the result reflects the
    /// colliders present at that moment.
    /// </summary>
    Bounds? totalLocalBounds = null;

    // Calculates bounds in this object's _local space_ to avoid issues with transforming axis'
    void CalculateTotalBounds() {
        // The aggregate is seeded with a one-unit box at the tile position, so the result contains
        // the tile origin even when there are no colliders. The later padding raises the centre by
        // 2.5 and the height by 5, which keeps the bottom in place and lifts the top by 5.
        var worldBounds = ComponentHelper.FindComponentsInGameObject<Collider>(gameObject, ComponentHelper.SeekPriority.ChildrenFirst)
            .Aggregate(new Bounds(transform.position, Vector3.one), (acc, collider) => {
                acc.Encapsulate(collider.bounds);
                return acc;
            });

        // Encapsulating with extra up vector fakes y-offset.
        // This might help with colliders only working on the full y-size. (unexpected collisions)
        var up = Vector3.up * 2.5f;

        // Don't inline local space! CALCULATE THE OFFSET before hand, we need the values AFTER the up-factor.
        totalLocalBounds = new Bounds(transform.InverseTransformPoint(worldBounds.center + up),
                                      transform.InverseTransformVector(worldBounds.size + up * 2));
    }

    /// <summary>
    /// Editor-only preview of TotalBounds; calling it also fills the cache.
    /// </summary>
    void OnDrawGizmosSelected() {
        var bounds = TotalBounds;

        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
    #endregion Bounds
}

/// <summary>
/// Synced state of one tile; each field is read and written through the wrapper list rather than
/// directly.
/// </summary>
public sealed class TileTemplateData : NetDataAuto {
    List<IWrapper> m_Wrappers;

    public bool Generated;
    public Direction Direction = Direction.Down;
    public int Zone;

    public override NetDataType DataType => NetDataType.TileTemplate;

    protected override List<IWrapper> GetWrappers() {
        return m_Wrappers;
    }

    /// <summary>
    /// Wrapper names are the keys used for dirty marking, so they must match the field names;
    /// Direction is sent as its int value.
    /// </summary>
    public TileTemplateData() {
        m_Wrappers = new List<IWrapper> {
            new BoolWrapper(b => Generated = b, () => Generated, "Generated"),
            new IntWrapper(i => Direction = (Direction)i, () => (int)Direction, "Direction"),
            new IntWrapper(i => Zone = i, () => Zone, "Zone"),
        };
    }
}

public class WorldStateData : NetData
{
    /// <summary>
    /// Compact per-tile record stored in the world registry; its key outside the record is the
    /// index code.
    /// </summary>
    private class TileShortcut
    {
        public readonly UID UID;
        public readonly string Id;
        public readonly Direction Direction;
        public readonly Index Index;

        public TileShortcut(UID uid, Direction direction, string id, Index index)
        {
            UID = uid;
            Id = id;
            Direction = direction;
            Index = index;
        }

        /// <summary>
        /// The field order here must mirror Deserialize exactly, although the constructor takes
        /// direction before id.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write((uint)UID);
            writer.Write(Id);
            writer.Write((byte)Direction);
            Index.Serialize(writer);
        }

        public static TileShortcut Deserialize(NetworkReader reader)
        {
            UID uid = (UID)reader.ReadUInt32();
            string id = reader.ReadString();
            Direction direction = (Direction)reader.ReadByte();
            Index index = Index.Deserialize(reader);
            return new TileShortcut(uid, direction, id, index);
        }
    }

    public override NetDataType DataType => NetDataType.WorldState;

    /// <summary>
    /// Keyed by Index.ToCode(), so two indices with the same code share one entry; Index.FromCode
    /// reverses the key.
    /// </summary>
    Dictionary<ushort, TileShortcut> m_Tiles = new Dictionary<ushort, TileShortcut>();

    /// <summary>
    /// Includes entries whose uid is invalid, whereas AllUids filters them out.
    /// </summary>
    public IEnumerable<KeyValuePair<Index, KeyValueStorage.UID>> AllIndeces => m_Tiles
        .Select(kvp => new KeyValuePair<Index, KeyValueStorage.UID>(Index.FromCode(kvp.Key), kvp.Value.UID));

    public IEnumerable<UID> AllUids => m_Tiles.Values
        .Select(s => s.UID).Where(uid => uid.IsValid);

    public IEnumerable<KeyValuePair<Index, string>> AllPrefabIDs => m_Tiles
        .Select(x => new KeyValuePair<Index, string>(Index.FromCode(x.Key), x.Value.Id));

    public override void Serialize(NetworkWriter writer) {
        SerializeDictionary(writer, m_Tiles,
            (NetworkWriter w, ushort c) => { w.Write(c); },
            (NetworkWriter w, TileShortcut t) => { t.Serialize(w); });
    }

    /// <summary>
    /// Replaces the entire dictionary instead of merging into it; formatVersion is not consulted
    /// for this layout.
    /// </summary>
    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion) {
        m_Tiles = DeserializeDictionary(reader,
            (NetworkReader r) => { return r.ReadUInt16(); },
            (NetworkReader r) => { return TileShortcut.Deserialize(r); });
    }

    /// <summary>
    /// Decodes the stored record into a new, detached TileTemplateData together with a transform
    /// record; it returns null when the index has no valid uid or the store has no data.
    /// </summary>
    public TileTemplateData GetTileReadOnly(Index index, KVStoreMaster store) {
        KeyValueStorage.UID uid = GetTileUID(index);

        if (!uid.IsValid)
            return null;

        var kvo = store.GetRuntimeDataReadOnly(uid);

        if (kvo == null)
            return null;

        TileTemplateData tileData = new TileTemplateData();
        DeserializeObject(TilePrefabData(new NetTransformData(), tileData), kvo.Data, kvo.FormatVersion, true);
        return tileData;
    }

    public KeyValueStorage.UID GetTileUID(Index index) {
        if (m_Tiles.TryGetValue(index.ToCode(), out var shortcut))
            return shortcut.UID;
        return UID.Invalid;
    }

    public Quaternion GetTileRotation(Index index) {
        if (m_Tiles.TryGetValue(index.ToCode(), out var shortcut))
            return shortcut.Direction.ToWorldRotation();
        return Quaternion.identity;
    }

    public string GetTileId(Index index) {
        if (m_Tiles.TryGetValue(index.ToCode(), out var shortcut))
            return shortcut.Id;
        return null;
    }

    /// <summary>
    /// A linear scan that returns the first entry with the given id in dictionary enumeration
    /// order, or Index.Invalid if none matches.
    /// </summary>
    public Index GetIdexByTileId(string id) {
        var res = m_Tiles.Values.FirstOrDefault(s => s.Id == id);
        return res != null ? res.Index : Index.Invalid;
    }

    public Direction GetDirection(Index index) {
        if (m_Tiles.TryGetValue(index.ToCode(), out var shortcut))
            return shortcut.Direction;
        // Direction.Random is returned as the value for an index with no tile.
        return Direction.Random;
    }

    public Index HomeTutorialTilePosition {
        get {
            foreach (var pair in m_Tiles) {
                if (pair.Value.Id == "HomeTutorial")
                {
                    return Index.FromCode(pair.Key);
                }
            }
            return Index.Invalid;
        }
    }

    /// <summary>
    /// Uids are compared as raw uint values.
    /// </summary>
    public Index GetIndexByUID(UID uid) {
        foreach (var kvp in m_Tiles)
            if ((uint)kvp.Value.UID == (uint)uid)
                return Index.FromCode(kvp.Key);
        return Index.Invalid;
    }

    /// <summary>
    /// Overwrites any tile already registered at the same index code.
    /// </summary>
    public void CreateTile(Index index, Direction direction, string prefabId, UID uid) {
        m_Tiles[index.ToCode()] = new TileShortcut(uid, direction, prefabId, index);
    }
}
