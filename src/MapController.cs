/*
 * Keeps the shared map state: which tiles are opened (for everyone or for one player), the map
 * icons, each player's death place and each character's custom mark. Callers and the quest system
 * send commands, and the authority copy applies them to Data and raises the change events.
 * OnUpdate sends the accumulated changes to other copies about every serialization interval as one
 * raw RPC. On a non-authority copy, ReceiveDelta reads that RPC in the same field order, applies
 * it to Data and raises the same events. Quest events switch or replace the default quest icons,
 * which AuthAddAllQuestIcons creates once per world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NetObjects;
using Transport;
using UnityEngine;
using UID = KeyValueStorage.UID;

/// <summary>
/// Unity allows only one of this component on a GameObject.
/// </summary>
[DisallowMultipleComponent]
public class MapController : NetBehaviour<MapControllerData>
{
    /// <summary>
    /// Each event starts with an empty handler, so the code can raise it without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event Action<UID> ObjectUpdated = _ => { };
    public event Action<UID> ObjectDeleted = _ => { };
    public event Action<UID> DeathPlacesUpdated = _ => { };
    public event Action<PlayerCharacter> MarkUpdated = _ => { };
    public event Action<PlayerCharacter> MarkDeleted = _ => { };

    /// <summary>
    /// Raised after OnTrackedQuest has changed the ViewType of the default quest icons in place.
    /// </summary>
    public event Action MapObjectsChangedType = () => { };
    /// <summary>
    /// The UID is Invalid when the tiles were opened for everyone (see OnDataChanged); otherwise it
    /// is the player who opened them.
    /// </summary>
    public event Action<UID, IEnumerable<Index>> TilesOpened = (_, __) => { };

    /// <summary>
    /// Set only by the TrackMapObjectCmd handler registered in OnInit.
    /// </summary>
    public MapObjectData TrackedObject{ get; private set; }

    /// <summary>
    /// Scratch set reused by IsAlreadyOpened. After that call it holds the requested indexes that
    /// are not yet opened. HandleOpenTileCmd reads it right afterwards, so no other open check may
    /// run between the two.
    /// </summary>
    private HashSet<Index> m_ExceptCache = new HashSet<Index>(Index.Comparer);
    /// <summary>
    /// Reused each garbage-collection pass to hold the characters whose marks must be dropped.
    /// </summary>
    private List<PlayerCharacter> m_PlayerCharacterToRemoveCache = new List<PlayerCharacter>();

    /// <summary>
    /// Reused for every delta. SendDelta rewinds it with SeekZero before writing.
    /// </summary>
    private NetworkWriter m_Writer = new NetworkWriter();
    private StringBuilder m_Str = new StringBuilder();

    /// <summary>
    /// Both timers hold Time.time values in seconds, at or after which the next pass in OnUpdate
    /// may run.
    /// </summary>
    private float m_NextGarbageCollectionTime = 0f;
    private float m_NextSerializationTime = 0f;

    public override bool DontReportDeserializationErrors
    {
        get
        {
            // We consider it fine to ignore pre-release formats
            return this.Data.Deserialized;
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // All state changes arrive as commands. The handlers below only mutate Data and raise
        // events; SendDelta passes the results to other copies.
        Identity.RegisterCommandHandler<OpenTileCmd>(HandleOpenTileCmd);
        Identity.RegisterCommandHandler<RegisterOrUpdateMapObjectCmd>(HandleRegisterOrUpdateMapObjectCmd);
        Identity.RegisterCommandHandler<UnregisterMapObjectCmd>(HandleUnregisterMapObjectCmd);
        // Tracking only stores the object locally. It is not part of Data, so it is never sent in
        // a delta.
        Identity.RegisterCommandHandler<TrackMapObjectCmd>(cmd => TrackedObject = cmd.MapObjectData);
        Identity.RegisterCommandHandler<ShowDeathPlaceIconCmd>(HandleShowDeathPlaceIconCmd);
        Identity.RegisterCommandHandler<RegisterOrUpdateCustomMarkCmd>(HandleRegisterOrUpdateCustomMarkIconCmd);
        // Non-authority copies get state changes only through this raw RPC, which SendDelta
        // writes.
        Identity.RegisterRawRPCHanlder((short)CustomMsgType.MapDeltaUpdateRpc, ReceiveDelta);

        Data.DataChanged += OnDataChanged;
        // Data reports batches as lists; these lines raise this component's events once for each
        // element.
        Data.DeathPlacesUpdated += (list) => list.ForEach(i => this.DeathPlacesUpdated(i));
        Data.MarkUpdated += (list) => list.ForEach(i => this.MarkUpdated(i));
        Data.MarkDeleted += (list) => list.ForEach(i => this.MarkDeleted(i));

        // These three subscriptions are removed in OnDestroy.
        Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;

        Locator.QuestSystem.OnQuestStateChange += OnQuestStateChange;

        Locator.QuestSystem.OnTrackQuest += OnTrackedQuest;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Only the authority sends deltas and cleans up marks; other copies just receive.
        if (!HasAuthority)
            return;

        // Rate limit: with an interval of 0.1, a delta goes out at most once every 0.1 s, and only
        // when something changed.
        if (Time.time > m_NextSerializationTime)
        {
            m_NextSerializationTime = Time.time + Identity.SerializationInterval;
            SendDelta();
        }

        // Every 0.5 s, a mark is kept only if some player info with a valid ClientId still uses
        // its character. Otherwise it is queued for removal.
        if (Time.time > m_NextGarbageCollectionTime)
        {
            m_NextGarbageCollectionTime = Time.time + 0.5f;

            // Removal happens after the scan, not inside it, so the mark dictionary is not changed
            // while it is being enumerated.
            m_PlayerCharacterToRemoveCache.Clear();
            foreach (var pair in Data.PlayerCustomMarks.m_InternalDictionary)
            {
                bool find = false;
                foreach (var info in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
                {
                    if (info.ClientId.IsValid() && info.PlayerCharacter == pair.Key)
                    {
                        find = true;
                        break;
                    }
                }
                if(find == false)
                {
                    m_PlayerCharacterToRemoveCache.Add(pair.Key);
                }
            }

            foreach (var playerCharacter in m_PlayerCharacterToRemoveCache)
            {
                // Goes through the normal command path, so the handler removes the mark and raises
                // MarkDeleted.
                UnregisterCustomMapMark(playerCharacter);
            }

        }
    }

    /// <summary>
    /// Writes, in this fixed order: the local opened tiles (count, then for each UID the UID, a
    /// count and the indexes), the common added tiles, the changed map objects, the removed object
    /// UIDs, the changed marks (character byte plus data), the removed mark characters, and the
    /// changed death places (UID plus data). ReceiveDelta reads in exactly this order, so the two
    /// must change together.
    /// </summary>
    private void SendDelta()
    {
        // Serialize Delta

        if (Data.MapObjects.m_ChangedItems.Count +
            Data.MapObjects.m_RemovedItems.Count +
            Data.CommonOpenedTiles.m_AddedItems.Count +
            Data.CommonOpenedTiles.m_RemovedItems.Count +
            Data.PlayerDeathPlaces.m_ChangedItems.Count +
            Data.PlayerDeathPlaces.m_RemovedItems.Count +
            Data.PlayerCustomMarks.m_ChangedItems.Count +
            Data.PlayerCustomMarks.m_RemovedItems.Count +
            Data.LocalOpenedTiles.Sum(x => x.Value.m_AddedItems.Count) <= 0)
            return; // We don't actually send nothing

        // Rewinds the shared writer so the previous delta's bytes are overwritten.
        this.m_Writer.SeekZero();

        // Every player entry is written, even one with no added tiles; such an entry carries a
        // count of 0.
        this.m_Writer.WritePackedUInt32((UInt32)Data.LocalOpenedTiles.Count);
        foreach (var pair in Data.LocalOpenedTiles)
        {
            var openTileUid = pair.Key;
            var openTileHashSet = pair.Value;
            this.m_Writer.WritePackedUInt32((UInt32)openTileUid);
            this.m_Writer.WritePackedUInt32((UInt32)openTileHashSet.m_AddedItems.Count);
            foreach (var tileIndex in openTileHashSet.m_AddedItems)
            {
                tileIndex.Serialize(this.m_Writer);
            }
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.CommonOpenedTiles.m_AddedItems.Count);
        foreach (var tileIndex in Data.CommonOpenedTiles.m_AddedItems)
        {
            tileIndex.Serialize(this.m_Writer);
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.MapObjects.m_ChangedItems.Count);
        foreach (var mapObject in Data.MapObjects.m_ChangedItems.Values)
        {
            mapObject.Serialize(this.m_Writer);
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.MapObjects.m_RemovedItems.Count);
        foreach (var uid in Data.MapObjects.m_RemovedItems)
        {
            this.m_Writer.WritePackedUInt32((UInt32)uid);
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.PlayerCustomMarks.m_ChangedItems.Count);
        foreach (var keyValue in Data.PlayerCustomMarks.m_ChangedItems)
        {
            // The character goes on the wire as a single byte, so its value must fit in 0 to 255.
            this.m_Writer.Write((byte)keyValue.Key);
            keyValue.Value.Serialize(this.m_Writer);
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.PlayerCustomMarks.m_RemovedItems.Count);
        foreach (var playerCharacter in Data.PlayerCustomMarks.m_RemovedItems)
        {
            this.m_Writer.Write((byte)playerCharacter);
        }

        this.m_Writer.WritePackedUInt32((UInt32)Data.PlayerDeathPlaces.m_ChangedItems.Count);
        foreach (var pair in Data.PlayerDeathPlaces.m_ChangedItems)
        {
            this.m_Writer.WritePackedUInt32((UInt32)pair.Key);
            pair.Value.Serialize(this.m_Writer);
        }

        var b = m_Writer.AsArray();
        // Sent on the reliable, sequenced, fragmented channel. Each delta builds on the previous
        // one, and large tile lists may exceed one packet. Data.ClearDelta then resets the change
        // tracking, so the next delta holds only newer changes.
        SendRawRpc((short)CustomMsgType.MapDeltaUpdateRpc, b, false, Channel.ReliableFragmentedSequenced, false);

        // Erasing delta

        Data.ClearDelta();
    }

    /// <summary>
    /// Parses the whole packet into the reused cache first, and only then applies it to Data.
    /// Listeners therefore never see half-applied collections.
    /// </summary>
    private void ReceiveDelta(byte[] data)
    {
        var reader = new NetworkReader(data);

        // recycle cache
        var cache = Data.m_Cache;
        // Data.m_Cache is shared between calls, so it is emptied before each packet.
        cache.Clear();

        var localOpenTilesCount = reader.ReadPackedUInt32();
        for (int i = 0; i < localOpenTilesCount; ++i)
        {
            var uid = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            // Fills cache.IndexList with this player's indexes. The loop below copies them,
            // because the next read reuses that list.
            Data.ReadIndexListIntoCache(reader);
            HashSet<Index> hashSetForTile;
            if (!cache.ChangedLocalTiles.TryGetValue(uid, out hashSetForTile))
            {
                cache.ChangedLocalTiles[uid] = hashSetForTile = new HashSet<Index>();
            }

            // If a UID appears twice in one packet, only its last list is kept in the cache.
            hashSetForTile.Clear();

            foreach (var cachedIndexes in cache.IndexList)
            {
                hashSetForTile.Add(cachedIndexes);
            }
        }

        // The common tile list is the second block, matching SendDelta.
        Data.ReadIndexListIntoCache(reader);
        foreach (var cachedIndexes in cache.IndexList)
        {
            cache.ChangedCommonTiles.Add(cachedIndexes);
        }

        Data.ReadMapObjectListIntoCache(reader);
        cache.ChangedObjects.AddRange(cache.MapObjectList);

        Data.ReadUIDListIntoCache(reader);
        cache.DeletedObjects.AddRange(cache.UIDList);

        var changedPlayerMarksCount = reader.ReadPackedUInt32();
        for (int i = 0; i < changedPlayerMarksCount; ++i)
        {
            // Mirrors the single byte written by SendDelta for each character.
            var playerCharacter = (PlayerCharacter)reader.ReadByte();
            var mapObjectData = MapObjectData.Deserialize(reader);

            cache.ChangedPlayerMarks.Add(playerCharacter, mapObjectData);
        }

        Data.ReadCharacterListIntoCache(reader);
        cache.DeletedPlayerMarks.AddRange(cache.CharacterList);

        var changedDeathPlacesCount = reader.ReadPackedUInt32();
        for (int i = 0; i < changedDeathPlacesCount; ++i)
        {
            var changedDeathPlaceUid = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            var changedMapObjectData = MapObjectData.Deserialize(reader);
            // The indexer overwrites, so a repeated UID keeps the last death place read.
            cache.ChangedDeathIcons[changedDeathPlaceUid] = changedMapObjectData;
        }

        // We finished reading the delta now

        // OnDataChanged Optimized

        // Now we want to assign changes from the cache atomically so the view doesn't receive the HashSets
        // constantly changing

        // Use local opened tiles update
        foreach (var pair in cache.ChangedLocalTiles)
        {
            DeltaHashSet<Index> hashSetForTile;
            if (!Data.LocalOpenedTiles.TryGetValue(pair.Key, out hashSetForTile))
            {
                Data.LocalOpenedTiles[pair.Key] = hashSetForTile = new DeltaHashSet<Index>();
            }
            // Tiles are only added here: the delta carries no local tile removals.
            hashSetForTile.UnionWith(pair.Value);
        }

        // Use common opened tiles update
        Data.CommonOpenedTiles.UnionWith(cache.ChangedCommonTiles);

        // Use deleted objects update
        foreach (var x in cache.DeletedObjects)
        {
            // Deletions are applied before changes, so a UID present in both lists ends up in the
            // dictionary.
            Data.MapObjects.Remove(x);
        }

        // Use changed objects update
        foreach (var x in cache.ChangedObjects)
        {
            Data.MapObjects[x.UID] = x;
        }

        // Use deleted marks update
        foreach (var x in cache.DeletedPlayerMarks)
        {
            Data.PlayerCustomMarks.Remove(x);
        }

        // Use changed marks update
        foreach (var x in cache.ChangedPlayerMarks)
        {
            Data.PlayerCustomMarks[x.Key] = x.Value;
        }

        // Use changed death places update
        foreach (var x in cache.ChangedDeathIcons)
        {
            Data.PlayerDeathPlaces[x.Key] = x.Value;
        }

        // Events are raised only after every collection has been updated, so handlers see the
        // final state.
        OnDataChanged(cache.ChangedLocalTiles, cache.ChangedCommonTiles, cache.ChangedObjects, cache.DeletedObjects);

        foreach (var x in cache.ChangedPlayerMarks)
        {
            MarkUpdated(x.Key);
        }

        foreach (var x in cache.DeletedPlayerMarks)
        {
            MarkDeleted(x);
        }

        foreach (var x in cache.ChangedDeathIcons)
        {
            DeathPlacesUpdated(x.Key);
        }

        // The assignments above may have filled the change tracking. Clearing it keeps this copy
        // from holding the received changes as pending ones.
        Data.ClearDelta();
    }

    /// <summary>
    /// Runs on every copy when the tracked quest changes, and creates the quest icons first if
    /// needed. An empty ID masks all default icons. An unknown quest changes nothing. Otherwise the
    /// tracked quest's default icons become IconClampedWithDistance and the rest become IconMasked.
    /// The objects are edited in place, and then SetDirty and MapObjectsChangedType are called.
    /// </summary>
    public void OnTrackedQuest(string questID)
    {
        if (Data.AllQuestIconCreated == false)
            AuthAddAllQuestIcons();

        if (string.IsNullOrEmpty(questID))
        {
            foreach (MapObjectData mapObject in Data.MapObjects.m_InternalDictionary.Values)
            {
                if (mapObject.DefaultIcon)
                {
                    mapObject.ViewType = MapObjectViewType.IconMasked;
                }
            }
            this.SetDirty("OnTrackedQuest");
            MapObjectsChangedType();
            return;
        }

        if(Locator.QuestSystem.GetQuestById(questID) == null)
        {
            return;
        }

        foreach (MapObjectData mapObject in Data.MapObjects.m_InternalDictionary.Values)
        {
            if (mapObject.DefaultIcon)
            {
                if (mapObject.QuestID == questID)
                {
                    mapObject.ViewType = MapObjectViewType.IconClampedWithDistance;
                }
                else
                {
                    mapObject.ViewType = MapObjectViewType.IconMasked;
                }
            }
        }

        this.SetDirty("OnTrackedQuest");
        MapObjectsChangedType();
    }

    /// <summary>
    /// Builds one default icon for each Reach event in each quest, but only once, only on the
    /// authority, and only after the world is generated.
    /// </summary>
    public void AuthAddAllQuestIcons()
    {
        if (Locator.World.Generated && HasAuthority && Data.AllQuestIconCreated == false)
        {
            foreach (var quest  in Locator.ObjectCreator.QuestStorage.Quests)
            {
                // reaches and steps are filled together, so reaches[i] came from steps[i].
                List<QuestEvent.Reach> reaches = new List<QuestEvent.Reach>();
                List<QuestStep> steps = new List<QuestStep>();
                foreach (var step in quest.Steps)
                {
                    if(step is QuestStep.Trigger)
                    {
                        QuestStep.Trigger trigger = (step as QuestStep.Trigger);
                        if (trigger.Event is QuestEvent.Reach)
                        {
                            reaches.Add(trigger.Event as QuestEvent.Reach);
                            steps.Add(step);
                        }
                    }
                }

                // Only the count of reach targets whose TileID matches the pattern is used, and
                // only to choose the QuestStepID below. The loop still goes over every reach.
                var reachs = reaches.Where(e => Regex.IsMatch(e.TileID, "^(MainQuest|SideQuest)([0-9-])*$")).ToArray();
                for (int i = 0; i < reaches.Count; i++)
                {
                    var tileId = reaches[i].TileID;

                    if (!string.IsNullOrEmpty(tileId))
                    {
                        // Reaches with an empty tile ID, or whose tile or tile UID is invalid, get
                        // no icon.
                        var index = Locator.World.GetIndexByTileId(tileId);
                        if (index.IsValid)
                        {
                            var tileUid = Locator.World.GetTileUID(index);
                            if (tileUid.IsValid)
                            {
                                var tilePos = TileTemplate.GetPosition(index);
                                // The 2D IconOffset is read as x and z and turned by the tile's
                                // rotation. The icon's height comes from the tile. For example,
                                // offset (4, 0) on a tile rotated 90° about Y moves the icon 4
                                // units along the rotated axis.
                                var offset = Locator.World.GetTileRotation(index) * new Vector3(reaches[i].IconOffset.x, 0.0f, reaches[i].IconOffset.y);
                                var mapObjectPos = new Vector3(tilePos.x + offset.x, tilePos.y, tilePos.z + offset.z);

                                // The icon is keyed by the tile UID, so several reaches on one
                                // tile leave only the last icon.
                                var mapObjectData = new MapObjectData
                                {
                                    UID = tileUid,
                                    Position = mapObjectPos,
                                    Type = quest.IsSideQuest ? MapObjectType.SideQuest : MapObjectType.MainQuest,
                                    ViewType = MapObjectViewType.IconMasked,
                                    TileDependency = MapObjectTileDependencyType.ShowIfPlayerOutsideBundle,
                                    QuestID = quest.ID,
                                    QuestStepID = reachs.Length > 1 ? steps[i].ID : string.Empty,
                                    ZoneRadius = 32,
                                    DefaultIcon = true,
                                    TileCode = index.ToCode()
                                };

                                Data.MapObjects[mapObjectData.UID] = mapObjectData;
                                ObjectUpdated(mapObjectData.UID);
                            }
                        }
                    }
                }
            }

            // The flag is set even if no icon was created, so the scan never runs again for this
            // world.
            Data.AllQuestIconCreated = true;
            this.SetDirty("AddAllQuestIcons");
        }
    }

    private void OnDestroy()
    {
        // Locator and the quest system may already be gone during teardown, hence the checks
        // before unsubscribing.
        if (Locator != null)
        {
            var questSystem = Locator.QuestSystem;
            if (questSystem != null)
            {
                questSystem.OnQuestStepComplete -= OnQuestStepComplete;
                questSystem.OnQuestStateChange -= OnQuestStateChange;
                questSystem.OnTrackQuest -= OnTrackedQuest;
            }
        }
    }

    /// <summary>
    /// On quest completion, the quest's default icons are kept but become CompletedQuest icons
    /// shown always. The array copy lets the loop run over a snapshot of the dictionary's values.
    /// </summary>
    private void OnQuestStateChange(string questID, CompletionState state, UID uid)
    {
		if (!this.HasAuthority)
		{
			return;
		}
        if (state == CompletionState.Completed)
        {
            var mapObjectsDebugCopy = Data.MapObjects.m_InternalDictionary.Values.ToArray();
            foreach (MapObjectData mapObject in mapObjectsDebugCopy)
            {
                if (!mapObject.DefaultIcon) continue;
                if (mapObject.QuestID == questID)
                {
                    mapObject.Type = MapObjectType.CompletedQuest;
                    mapObject.ViewType = MapObjectViewType.IconMasked;
                    mapObject.TileDependency = MapObjectTileDependencyType.ShowAlways;
                    // The object was changed in place, so it is put into the change set by hand
                    // for the next SendDelta, and taken out of the removed set so it is not
                    // deleted on other copies.
                    Data.MapObjects.m_RemovedItems.Remove(mapObject.UID);
                    Data.MapObjects.m_ChangedItems[mapObject.UID] = mapObject;
                    this.ObjectUpdated(mapObject.UID);
                }
            }
        }
    }

    /// <summary>
    /// Removes the default icons tied to this exact quest and step, through the same unregister
    /// command that other callers use. Icons created with an empty QuestStepID match only an empty
    /// stepID.
    /// </summary>
    private void OnQuestStepComplete(string questID, string stepID)
    {
		if (!this.HasAuthority)
		{
			return;
		}

        var mapObjectsDebugCopy = Data.MapObjects.m_InternalDictionary.Values.ToArray();
        foreach (MapObjectData mapObject in mapObjectsDebugCopy)
        {
            if (!mapObject.DefaultIcon) continue;
            if (mapObject.QuestID == questID && mapObject.QuestStepID == stepID)
            {
                UnregisterMapObeject(mapObject.UID);
            }
        }
    }

    /// <summary>
    /// Returns the live common set when the player has no local tiles. Otherwise it returns a lazy
    /// concatenation, which lists a tile twice if it is in both sets.
    /// </summary>
    public IEnumerable<Index> TilesForPlayer(UID player)
    {
        DeltaHashSet<Index> localOpenedTiles;
        if (!Data.LocalOpenedTiles.TryGetValue(player, out localOpenedTiles))
        {
            return Data.CommonOpenedTiles.m_InternalHashSet;
        }
        else
        {
            return localOpenedTiles.m_InternalHashSet.Concat(Data.CommonOpenedTiles.m_InternalHashSet);
        }
    }

    public MapObjectData GetByUID(UID uid)
    {
        MapObjectData mapObjectData;
        // Returns null when the UID is not registered.
        return Data.MapObjects.TryGetValue(uid, out mapObjectData) ? mapObjectData : (null);
    }

    public Dictionary<UID, MapObjectData>.ValueCollection Objects()
    {
        // A live view of the dictionary: it reflects later changes and must not be enumerated
        // while the map is being modified.
        return Data.MapObjects.m_InternalDictionary.Values;
    }

    public MapObjectData GetPlayerDeathPlace(UID player)
    {
        if (Data.PlayerDeathPlaces.ContainsKey(player))
        {
            return Data.PlayerDeathPlaces[player];
        }
        return null;
    }

    public MapObjectData GetMark(PlayerCharacter player)
    {
        return Data.PlayerCustomMarks[player];
    }

    public IEnumerable<KeyValuePair<PlayerCharacter, MapObjectData>> GetCustomMarks()
    {
        return Data.PlayerCustomMarks.m_InternalDictionary;
    }

    public bool MapObjectExists(UID uid)
    {
        return Data.MapObjects.ContainsKey(uid);
    }

    public bool MarkExists(PlayerCharacter c)
    {
        return Data.PlayerCustomMarks.ContainsKey(c);
    }

    public bool IsTileOpenedForPlayer(UID player, Index index)
    {
        // Common tiles count for everyone. After that, only this player's own local set is
        // checked.
        if (Data.CommonOpenedTiles.Contains(index)) return true;

        DeltaHashSet<Index> localOpenedTiles;
        if (Data.LocalOpenedTiles.TryGetValue(player, out localOpenedTiles)) return localOpenedTiles.Contains(index);

        return false;
    }

    /// <summary>
    /// Leaves in m_ExceptCache the requested indexes that are not opened yet, and returns true when
    /// none are left. A valid UID is compared only against that player's local set; an Invalid UID
    /// is compared against the common set. For example, request {A, B} with A already opened
    /// locally leaves {B} and returns false. An empty request returns true.
    /// </summary>
    private bool IsAlreadyOpened(Index[] indexes, UID openerUID)
    {
        bool isLocalOpen = openerUID.IsValid;

        m_ExceptCache.Clear();

        m_ExceptCache.UnionWith(indexes);

        if (isLocalOpen)
        {
            if (Data.LocalOpenedTiles.ContainsKey(openerUID))
            {
                m_ExceptCache.ExceptWith(Data.LocalOpenedTiles[openerUID].m_InternalHashSet);
            }
        }
        else
        {
            m_ExceptCache.ExceptWith(Data.CommonOpenedTiles.m_InternalHashSet);
        }

        return m_ExceptCache.Count == 0;
    }

    private void HandleOpenTileCmd(OpenTileCmd cmd)
    {
        bool isLocalOpen = cmd.OpenerUID.IsValid;

        // The authority checks again because the state may have changed since the sender's own
        // check in OpenTile. This call also fills m_ExceptCache with the indexes that are really
        // new.
        if (IsAlreadyOpened(cmd.Indexes, cmd.OpenerUID)) return;

        if (isLocalOpen)
        {
            if (Data.LocalOpenedTiles.ContainsKey(cmd.OpenerUID))
            {
                Data.LocalOpenedTiles[cmd.OpenerUID].UnionWith(m_ExceptCache);
            }
            else
            {
                Data.LocalOpenedTiles[cmd.OpenerUID] = new DeltaHashSet<Index>(m_ExceptCache, Index.Comparer);
            }
        }
        else
        {
            Data.CommonOpenedTiles.UnionWith(m_ExceptCache);
        }

        // Tile objects are requested for every index in the command, not only for the newly opened
        // ones.
        List<UID> mapObjectsToRequest = cmd.Indexes.Select(i => Locator.World.GetTileUID(i)).ToList();

        // The callback may run later. It adds the tile's icons and calls SetDirty for each tile it
        // handles.
        LocalClient.RequestObjects(mapObjectsToRequest, (tiles) =>
        {
            foreach (var tile in tiles)
            {
                GameObject tileGameObject = PrefabStorage.Get(tile.PrefabId);
                MapObject[] mapObjects = tileGameObject.GetComponentsInChildren<MapObject>();
                NetSubIdentityManagerData netSubIdentityLogicData = new NetSubIdentityManagerData();

                // Reads only the sub-identity table from the tile's stored data, to map each
                // child's SubId to its network UID.
                NetData.DeserializeObject(new List<NetData>() { netSubIdentityLogicData }, tile.Data, KeyValueStorage.FormatVersion.v0_12_10, warnAboutUnusedTypes: false);

                foreach (MapObject mapObject in mapObjects)
                {
                    NetSubIdentityId netSubIdentityId = mapObject.GetComponent<NetSubIdentityId>();
                    if (netSubIdentityId == null) continue;

                    // Children without a sub identity, or whose SubId is not in the tile data, get
                    // no icon.
                    if (!netSubIdentityLogicData.SubUIDs.ContainsKey(netSubIdentityId.SubId)) continue;

                    // The child's offset from the prefab root is turned by the tile's rotation and
                    // added to the tile's world position, which places the icon where the child
                    // sits in the world.
                    Vector3 newitemPos = mapObject.transform.position - tileGameObject.transform.position;
                    newitemPos = Locator.World.GetTileRotation(Locator.World.GetIndexByUID((UID)tile.UID)) * newitemPos;
                    var itemPos = TileTemplate.GetPosition(Locator.World.GetIndexByUID((UID)tile.UID)) + newitemPos;

                    MapObjectData mapObjectData = new MapObjectData
                    {
                        UID = netSubIdentityLogicData.SubUIDs[netSubIdentityId.SubId],
                        Type = mapObject.MapObjectType,
                        ViewType = mapObject.MapObjectViewType,
                        TileDependency = mapObject.MapObjectTileDependency,
                        Position = itemPos,
                        QuestID = mapObject.QuestID,
                        QuestStepID = mapObject.QuestStepID,
                        ZoneRadius = (uint)mapObject.ZoneRadius,
                        TileCode = tile.TileCode,
                    };

                    Data.MapObjects[mapObjectData.UID] = mapObjectData;
                    ObjectUpdated(mapObjectData.UID);
                }

                // A MapObject on the prefab root becomes an icon keyed by the tile's own UID, at
                // the tile position.
                MapObject map = tileGameObject.GetComponent<MapObject>();
                if (map != null)
                {
                    MapObjectData mapObjectData = new MapObjectData
                    {
                        UID = (UID)tile.UID,
                        Type = map.MapObjectType,
                        ViewType = map.MapObjectViewType,
                        TileDependency = map.MapObjectTileDependency,
                        Position = TileTemplate.GetPosition(Locator.World.GetIndexByUID((UID)tile.UID)),
                        QuestID = map.QuestID,
                        QuestStepID = map.QuestStepID,
                        ZoneRadius = (uint)map.ZoneRadius,
                        TileCode = tile.TileCode,
                    };

                    Data.MapObjects[mapObjectData.UID] = mapObjectData;
                    ObjectUpdated((UID)tile.UID);
                }

                this.SetDirty("MapObjectsAdded");
            }
        });

        this.SetDirty("HandleOpenTileCmd");

        // Reports only the newly opened subset. It passes the shared scratch set, so listeners see
        // its contents only until the next open check.
        TilesOpened(cmd.OpenerUID, m_ExceptCache);
    }

    private void HandleRegisterOrUpdateMapObjectCmd(RegisterOrUpdateMapObjectCmd cmd)
    {
        // Adds a new entry or replaces the existing one, then reports it as updated.
        if (Data.MapObjects.ContainsKey(cmd.MapObjectData.UID))
        {
            Data.MapObjects[cmd.MapObjectData.UID] = cmd.MapObjectData;
        }
        else
        {
            Data.MapObjects.Add(cmd.MapObjectData.UID, cmd.MapObjectData);
        }
        this.SetDirty("HandleRegisterOrUpdateMapObjectCmd");

        ObjectUpdated(cmd.MapObjectData.UID);
    }

    private void HandleUnregisterMapObjectCmd(UnregisterMapObjectCmd cmd)
    {
        // Unregistering an unknown UID does nothing and raises no event.
        if (!Data.MapObjects.ContainsKey(cmd.UID)) return;

        Data.MapObjects.Remove(cmd.UID);
        this.SetDirty("HandleUnregisterMapObjectCmd");

        ObjectDeleted(cmd.UID);
    }

    /// <summary>
    /// An existing death place is just moved. A new one first needs a spawned PlayerDeathPlace
    /// object, and its entry and event appear only in the creation callback. SetDirty runs in both
    /// cases, before that callback.
    /// </summary>
    private void HandleShowDeathPlaceIconCmd(ShowDeathPlaceIconCmd cmd)
    {
        if (Data.PlayerDeathPlaces.ContainsKey(cmd.PlayerUID))
        {
            MapObjectData deathPlace = Data.PlayerDeathPlaces[cmd.PlayerUID];
            deathPlace.Position = cmd.Position;
            Data.PlayerDeathPlaces[cmd.PlayerUID] = deathPlace;

            DeathPlacesUpdated(cmd.PlayerUID);
        }
        else
        {
            Locator.ObjectCreator.RequestCreateWithPosition("PlayerDeathPlace", cmd.Position, Quaternion.identity, (deathPlace) =>
            {
                Data.PlayerDeathPlaces[cmd.PlayerUID] = new MapObjectData
                {
                    UID = deathPlace.UID,
                    Type = MapObjectType.DeathPlace,
                    ViewType = MapObjectViewType.IconMasked,
                    TileDependency = MapObjectTileDependencyType.ShowAlways,
                    Position = cmd.Position,
                    QuestID = String.Empty,
                    QuestStepID = String.Empty,
                    ZoneRadius = 0,
                    TileCode = deathPlace.TileCode,
                };
                DeathPlacesUpdated(cmd.PlayerUID);
            }, true);
        }
        this.SetDirty("ShowDeathPlaceIconHandler");
    }

    private void HandleRegisterOrUpdateCustomMarkIconCmd(RegisterOrUpdateCustomMarkCmd cmd)
    {
		// Registering overwrites any mark for the character. Unregistering an absent mark changes
		// nothing, but SetDirty still runs.
		if (cmd.IsRegister)
		{
            Data.PlayerCustomMarks[cmd.Character] = cmd.MapObjectData;
            MarkUpdated(cmd.Character);
		}
		else if (Data.PlayerCustomMarks.ContainsKey(cmd.Character))
		{
            Data.PlayerCustomMarks.Remove(cmd.Character);
            MarkDeleted(cmd.Character);
		}
        this.SetDirty("HandleRegisterOrUpdateCustomMarkCmd");
    }

    /// <summary>
    /// Replays a received delta as events. TilesOpened fires once with Invalid for the common
    /// tiles, even when that set is empty, then once for each player with local tiles.
    /// </summary>
    private void OnDataChanged(Dictionary<UID, HashSet<Index>> newLocalTiles, HashSet<Index> newCommonTiles, IEnumerable<MapObjectData> changedObjects, IEnumerable<UID> deletedObjects)
    {
        TilesOpened(KeyValueStorage.UID.Invalid, newCommonTiles);

        foreach (var localTile in newLocalTiles)
        {
            TilesOpened(localTile.Key, localTile.Value);
        }

        foreach (var mapObjectData in changedObjects)
        {
            ObjectUpdated(mapObjectData.UID);
        }

        foreach (var uid in deletedObjects)
        {
            ObjectDeleted(uid);
        }
    }

    public bool IsAnyObjectOfTypeOpened(MapObjectType type)
    {
        // Scans every registered object, so the cost grows with the number of icons.
        return Data.MapObjects.m_InternalDictionary.Any(o => o.Value.Type == type);
    }

    public bool IsTileOpened(Index index)
    {
        // Checks only tiles opened for everyone; a player's local tiles are not included.
        return Data.CommonOpenedTiles.Contains(index);
    }

    public void OpenTilesByRadius(UID openerUID, Index index, int radius)
    {
        OpenPosition(openerUID, TileTemplate.GetPosition(index), radius);
    }

    /// <summary>
    /// Sends one command per tile not yet opened: a 10×10 world gives up to 100 commands.
    /// </summary>
    public void OpenAllTiles(UID openerUID)
    {
        WorldData worldData = Locator.WorldData;

        for (int i = 0; i < worldData.width; i++)
        {
            for (int j = 0; j < worldData.height; j++)
            {
                OpenTile(openerUID, new Index(i, j));
            }
        }
    }

    public void OpenPosition(UID openerUID, Vector3 position, int radius)
    {
        // Positions outside the world open nothing.
        Index index = TileTemplate.GetIndex(position);

        if (!index.IsValid)
            return;

        // The capacity 2πr² is only a size hint; for radius 2 it is ceil(25.13) = 26.
        var indexList = new List<Index>(Mathf.CeilToInt(2 * radius * radius * Mathf.PI));
        // With radius 0 or less, only the tile that contains the position is opened. Otherwise a
        // square reaching radius + 1 tiles each way is scanned: radius 2 gives 7×7 = 49
        // candidates. A candidate is kept when its center lies within radius × tile size plus 20
        // of the position.
        if (radius > 0)
        {
            float radiusWindow = radius * TileTemplate.size + 20;
            int margin = radius + 1;
            for (int i = index.x - margin; i <= index.x + margin; i++)
                for (int j = index.y - margin; j <= index.y + margin; j++)
                {
                    Index currentIndex = new Index(i, j);
                    if (!currentIndex.IsValid)
                        continue;
                    if (Vector3.Distance(TileTemplate.GetPosition(currentIndex), position) > radiusWindow)
                        continue;
                    indexList.Add(currentIndex);
                }
        }
        else
        {
            indexList.Add(index);
        }

        OpenTile(openerUID, indexList.ToArray());
    }

    public void OpenTile(UID openerUID, params Index[] indexes)
    {
        // This local check only skips pointless commands; the handler checks again against the
        // authority's state.
        if (IsAlreadyOpened(indexes, openerUID)) return;

        SendCommand(new OpenTileCmd
        {
            OpenerUID = openerUID,
            Indexes = indexes,
        });
    }

    public void UpdateOrRegisterMapObeject(MapObjectData data)
    {
        SendCommand(new RegisterOrUpdateMapObjectCmd
        {
            MapObjectData = data,
        });
    }

    public void RegisterOrUpdateCustomMapMark(MapObjectData data, PlayerCharacter character)
    {
        SendCommand(new RegisterOrUpdateCustomMarkCmd
        {
            IsRegister = true,
            Character = character,
            MapObjectData = data,
        });
    }

    public void UnregisterCustomMapMark(PlayerCharacter character)
    {
        // The payload is an empty MapObjectData because the handler ignores it when IsRegister is
        // false.
        SendCommand(new RegisterOrUpdateCustomMarkCmd
        {
            IsRegister = false,
            Character = character,
            MapObjectData = new MapObjectData(),
        });
    }

    public void UnregisterMapObeject(MapObject o)
    {
        UnregisterMapObeject(o.UID);
    }

    public void UnregisterMapObeject(UID uid)
    {
        // Checks this copy's state before sending; the handler checks again and does nothing if
        // the UID is already gone.
        if (!Data.MapObjects.ContainsKey(uid)) return;

        SendCommand(new UnregisterMapObjectCmd
        {
            UID = uid,
        });
    }
}
