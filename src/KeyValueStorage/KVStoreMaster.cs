/*
 * Keeps the authoritative set of networked objects. It hands out UIDs from one rising counter,
 * either directly for server-created objects or as per-client reserved blocks that clients later
 * spend, and it indexes each object by tile code. Its methods change owners, observers and sleep
 * state, and raise the matching events after each change. Commands for objects are queued per
 * receiver and handed out once the receiver has a valid owner. GetSaveData captures the objects,
 * the counter and the queues, and the load constructor restores them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;

namespace KeyValueStorage
{
	public class KVStoreMaster : KVStoreBase<KVObjectMaster, IKVObjectMaster>
	{
		/// <summary>
		/// Raised after an observer is added, including when ChangeOwner adds the new owner as an
		/// observer.
		/// </summary>
		public event Action<IKVObjectMaster, ClientId> ObjectObserverAdded = (a, b) => { };
		public event Action<IKVObjectMaster, ClientId> ObjectObserverRemoved = (a, b) => { };

		/// <summary>
		/// Raised by Sleep after the owner is cleared and every observer is removed.
		/// </summary>
		public event Action<IKVObjectMaster> ObjectPutToSleep = a => { };

		public event Action<KVSGameInfo> GameInfoUpdated = a => { };

		private KVSGameInfo m_GameInfo;
		public KVSGameInfo GameInfo
		{
			get { return m_GameInfo; }
			// Replaces the info without raising GameInfoUpdated; use UpdateGameInfo when listeners
			// must hear of the change.
			set
			{
				m_GameInfo = value;
			}
		}

		/// <summary>
		/// Builds a new array on each read, so the result is a snapshot that later Sleep or WakeUp
		/// calls don't alter.
		/// </summary>
		public IEnumerable<IKVObjectMaster> SleepingObjects { get { return m_InternalStore.Values.Where(o => o.Sleeping).ToArray(); } }

		public delegate void ObjectTileChangedHandler(IKVObjectMaster obj, ushort oldTileCode, ushort newTileCode);
		public event ObjectTileChangedHandler ObjectTileIndexChanged = (a, b, c) => {};

		public delegate void ObjectOwnerChangedHandler(IKVObjectMaster obj, ClientId oldOwner, ClientId newOwner);
		public event ObjectOwnerChangedHandler ObjectOwnerChanged = (a, b, c) => {};

		/// <summary>
		/// Highest UID handed out so far, whether it went to an object or into a reservation; zero
		/// means none yet, since UID zero is invalid.
		/// </summary>
		private UID m_LastUsedUID = 0;
		/// <summary>
		/// UIDs given to each client by ReserveUIDs and not yet spent by ClientCreateWithData.
		/// </summary>
		private Dictionary<ClientId, HashSet<UID>> m_ReservedUIDs = new Dictionary<ClientId, HashSet<UID>>();

		/// <summary>
		/// Maps a tile code to the UIDs of objects on that tile, kept in step by creation,
		/// ChangeTileIndex and Delete; a list that becomes empty stays in the map.
		/// </summary>
		private Dictionary<ushort, List<UID>> m_ObjectsByTile = new Dictionary<ushort, List<UID>>();

		public KVStoreMaster(DebugSettings settings, KVSGameInfo gameInfo)
			: base(settings)
		{
			m_GameInfo = gameInfo;
		}

		public KVStoreMaster(DebugSettings settings, KVSGameInfo gameInfo, IEnumerable<KVObjectMaster> objects)
			: this(settings, gameInfo)
		{
			foreach (var obj in objects)
			{
				// Raises the counter to the highest loaded UID so GenerateNextUID can't repeat one
				// in use; e.g. objects 3, 9 and 5 leave it at 9.
				if (m_LastUsedUID < obj.UID)
					m_LastUsedUID = obj.UID;

				Log(obj.UID, "created existing");
				CreateInternal(obj);
				AddToTileCode(obj.UID, obj.TileCode);
			}
		}

		public KVStoreMaster(DebugSettings settings, KVSSaveLoadData loadData)
			: this(settings, loadData.SaveInfo, loadData.MainStore.Select(obj => obj.CreateMasterObject()))
		{
			// Replaces the value derived from the objects with the saved counter, so UIDs handed
			// out before the save, including those of deleted objects or reservations, are not
			// handed out again.
			m_LastUsedUID = loadData.LastUsedUID;
			// Takes over the loaded dictionary itself rather than a copy.
			m_CmdQueue = loadData.CmdQueue;
		}

		public KVSSaveLoadData GetSaveData(string playerId, int days, float progress)
		{
			// Drops queues of deleted objects and empty queues first, so they are not written into
			// the save.
			CleanCommandQueues();

			var gameId = m_GameInfo.GameID;
			// Adds the prefix only once: "abc" becomes "w8_abc", while "w8_abc" stays as it is.
			if (!gameId.StartsWith("w8_"))
			{
				gameId = "w8_" + gameId;
			}

			return new KVSSaveLoadData(new KVSSaveInfo(
					new KVSGameInfo(
						gameId,
						m_GameInfo.ServerName,
						m_GameInfo.ServerPassword,
						m_GameInfo.Region,
						m_GameInfo.ServerVisibility,
						m_GameInfo.GameMode,
						m_GameInfo.FriendlyFire,
						m_GameInfo.Seed,
						// A copy: the save drops the picks that have no player object yet, which the players still
						// at the picker keep in the game.
						new Dictionary<Transport.PlayerId, CharacterSelectedInfo>(m_GameInfo.SelectedCharacters),
						FormatVersion.v0_13
					),
					playerId,
					days,
					progress
				),
				m_InternalStore.Values.ToList(),
				LastUsedUID,
				m_CmdQueue
			);
		}

		/// <summary>
		/// Feeds the base hash only the objects whose observer set includes this client;
		/// GetUIDHashForObserver below does the same over their UIDs alone.
		/// </summary>
		public int GetHashForObserver(ClientId observer)
		{
			return GetHashForObjects(
				m_InternalStore.Values
					.Where(obj => obj.Observers.Contains(observer))
					.Cast<IKVObjectMaster>()
			);
		}

		public int GetUIDHashForObserver(ClientId observer)
		{
			return GetHashForUIDs(
				m_InternalStore.Values
					.Where(obj => obj.Observers.Contains(observer))
					.Select(obj => obj.UID)
			);
		}

		public UID LastUsedUID
		{
			get
			{
				return m_LastUsedUID;
			}
		}

		protected UID GenerateNextUID()
		{
			// The counter is never lowered, so UIDs of deleted objects are not reused.
			m_LastUsedUID = m_LastUsedUID + 1;
			return m_LastUsedUID;
		}

		/// <summary>
		/// Takes count consecutive UIDs from the shared counter, so no later call can be given
		/// them. E.g. with LastUsedUID 10 and count 3, it records 11, 12 and 13 for the client and
		/// returns the range 11 to 13. A count below 1 throws, which also keeps the range from
		/// being empty.
		/// </summary>
		public UIDRange ReserveUIDs(ClientId client, int count)
		{
			if (count < 1)
				throw new ArgumentOutOfRangeException("count");

			HashSet<UID> reservedUids;
			if (!m_ReservedUIDs.TryGetValue(client, out reservedUids))
			{
				reservedUids = m_ReservedUIDs[client] = new HashSet<UID>();
			}

			UID min = m_LastUsedUID + 1;
			for (int i = 0; i < count; i++)
			{
				var uid = GenerateNextUID();
				reservedUids.Add(uid);
			}
			UID max = m_LastUsedUID;

			return new UIDRange(min, max);
		}

		/// <summary>
		/// Scans every client's reserved set, so the cost grows with the total number of
		/// reservations.
		/// </summary>
		public bool IsReserved(UID uid)
		{
			foreach (var reservedUids in m_ReservedUIDs.Values)
				if (reservedUids.Contains(uid))
					return true;
			return false;
		}

		/// <summary>
		/// Yields every UID from 1 to LastUsedUID that no client holds in reserve, in ascending
		/// order, which ToRanges requires. UIDs of live objects are excluded as well.
		/// </summary>
		public IEnumerable<UID> GetDeletedUIDs()
		{
			// E.g. with LastUsedUID 5, live objects 1 and 2 and UID 4 reserved, this yields 3 and
			// 5, which GetDeletedUIDRanges turns into the ranges 3..3 and 5..5.
			for (UID uid = 1; uid <= m_LastUsedUID; uid++)
			{
				if (IsReserved(uid) || Contains(uid))
					continue;
				yield return uid;
			}
		}

		public IEnumerable<UIDRange> GetDeletedUIDRanges()
		{
			return UIDRange.ToRanges(GetDeletedUIDs());
		}

		/// <summary>
		/// Forgets the client's open reservations without lowering the counter, so those UIDs are
		/// never handed out again and from then on appear among the deleted UIDs.
		/// </summary>
		public void DumpReservedUIDs(ClientId client)
		{
			HashSet<UID> reservedUids;
			if (m_ReservedUIDs.TryGetValue(client, out reservedUids))
				reservedUids.Clear();
		}

		public int ReservedUIDsCount(ClientId client)
		{
			HashSet<UID> reservedUids;
			if (!m_ReservedUIDs.TryGetValue(client, out reservedUids))
				return 0;
			return reservedUids.Count;
		}

		public KVObject ServerCreateGlobal(ClientId ownerId, string prefabId)
		{
			var data = NetData.SerializeEmptyObject();
			// Global objects carry empty data and sit at the global tile code, with an owner
			// marked permanent.
			return ServerCreateWithData(data, ServerDirector.GlobalIndexCode, ownerId, prefabId, permanentOwner: true);
		}

		public KVObject ServerCreatePlayer(Vector3 position, Quaternion rotation, ClientId ownerId, string prefabId)
		{
			var transformData = new NetObjects.NetTransformData
			{
				Position = position,
				Rotation = rotation,
			};

			var data = NetData.SerializeObject(
				NetData.PlayerPrefabData(
					transformData,
					PlayerBuildingsData.CreateDefaultData(),
					new NetSubIdentityManagerData(),
					new PlayerData(),
					new PlayerCreaturesData()
				)
			);

			// The tile code comes from the spawn position, so the player starts indexed at the
			// tile that contains it.
			return ServerCreateWithData(data, TileTemplate.GetIndex(position).ToCode(), ownerId, prefabId, permanentOwner: true);
		}

		public KVObject ServerCreateWithData(byte[] data, ushort tileCode, ClientId ownerId, string prefabId, bool permanentOwner = false)
		{
			// The counter advances before the check, so a throw still uses up this UID.
			UID uid = GenerateNextUID();

			if (Contains(uid))
				throw new Exception(string.Format("Data with id {0} already exists", uid));

			return CreateCheckedWithData(uid, data, tileCode, ownerId, prefabId, permanentOwner);
		}

		public KVObject ClientCreateWithData(UID uid, byte[] data, ushort tileCode, ClientId clientId, string prefabId, bool permanentOwner = false)
		{
			if (!uid.IsValid)
				throw new ArgumentException("Can't create with invalid UID");

			if (Contains(uid))
				throw new Exception(string.Format("Data with uid {0} already exists", uid));

			HashSet<UID> reservedUids;
			if (!m_ReservedUIDs.TryGetValue(clientId, out reservedUids))
				throw new InvalidOperationException("Don't have any reserved UIDs for client " + clientId);

			if (!reservedUids.Contains(uid))
				throw new InvalidOperationException(string.Format("UID {0} is not reserved for client {1}", uid, clientId));

			// The reservation is removed only after all checks pass: valid UID, not yet stored,
			// and reserved for this very client.
			reservedUids.Remove(uid);
			return CreateCheckedWithData(uid, data, tileCode, clientId, prefabId, permanentOwner);
		}

		private KVObject CreateCheckedWithData(UID uid, byte[] data, ushort tileCode, ClientId clientID, string prefabId, bool permanentOwner = false)
		{
			// New objects start awake with format v0_12_10, and they enter the tile index right
			// after they are stored.
			var obj = new KVObjectMaster(uid, tileCode, data, clientID, prefabId, sleeping: false, format: FormatVersion.v0_12_10, permanentOwner: permanentOwner);
			CreateInternal(obj);
			AddToTileCode(uid, tileCode);
			return obj;
		}

		public void Change(UID uid, byte[] bytes, FormatVersion format)
		{
			ChangeInternal(uid, bytes, format);
		}

		[Obsolete("use GetDataReadOnly instead")]
		public IKVObjectMaster GetRuntimeDataReadOnly(UID uid)
		{
			return GetInternal(uid);
		}

		/// <summary>
		/// Does nothing for a sleeping object or an unchanged owner. A valid new owner that is not
		/// yet observing is added as an observer first. So by the time ObjectOwnerChanged fires, a
		/// valid owner is always among the observers, and ObjectObserverAdded has already fired.
		/// </summary>
		public void ChangeOwner(UID UID, ClientId newOwner)
		{
			var obj = GetInternal(UID);
			var oldOwner = obj.OwnerId;

			if (obj.Sleeping || oldOwner == newOwner)
				return;

			bool observerChanged = false;
			if (newOwner.IsValid() && !obj.Observers.Contains(newOwner))
			{
				obj.AddObserver(newOwner);
				observerChanged = true;
			}

			obj.OwnerId = newOwner;

			if (observerChanged)
			{
				ObjectObserverAdded(obj, newOwner);
			}

			ObjectOwnerChanged(obj, oldOwner, newOwner);

			if (m_Settings.StoreLog)
				Log(UID, "changed owner from " + oldOwner + " to " + newOwner);
		}

		/// <summary>
		/// Throws for an unknown UID and ignores sleeping objects; for an awake object the event
		/// fires on every call, without checking whether the observer was already present.
		/// </summary>
		public void AddObserver(UID UID, ClientId observer)
		{
			var obj = GetInternal(UID);
			if (obj == null)
				throw new InvalidOperationException("Can't add observer for absect object " + UID);

			if (obj.Sleeping)
				return;

			obj.AddObserver(observer);
			ObjectObserverAdded(obj, observer);

			if (m_Settings.StoreLog)
				Log(UID, "added observer " + observer);
		}

		public void RemoveObserver(UID UID, ClientId observer)
		{
			var obj = GetInternal(UID);
			if (obj == null)
				throw new InvalidOperationException("Can't remove observer from absect object " + UID);

			if (obj.Sleeping)
				return;

			obj.RemoveObserver(observer);
			ObjectObserverRemoved(obj, observer);

			Log(UID, "removed observer " + observer);
		}

		public void Sleep(UID uid)
		{
			var obj = GetInternal(uid);
			if (obj == null)
			{
				Debug.LogErrorFormat("Object with uid {0} doesn't exists", uid);
				return;
			}

			Log(uid, "putting to sleep");

			// Order matters: ChangeOwner and RemoveObserver both return early for a sleeping
			// object, so the owner is cleared and the observers removed before Sleeping is set.
			// The observers are copied to a list first because RemoveObserver changes the set
			// being looped over.
			ChangeOwner(uid, ClientId.Invalid);
			foreach (var observerId in GetInternal(uid).Observers.ToList())
			{
				RemoveObserver(uid, observerId);
			}

			obj.Sleeping = true;

			ObjectPutToSleep(obj);
		}

		public void WakeUp(ClientId owner, UID uid)
		{
			var obj = GetInternal(uid);
			if (obj == null)
			{
				Debug.LogErrorFormat("Object with uid {0} doesn't exists", uid);
				return;
			}
			// Cleared before ChangeOwner, which would otherwise skip the object as still sleeping.
			obj.Sleeping = false;

			Log(uid, "wake up");

			ChangeOwner(uid, owner);
		}

		private void RemoveFromTileCode(UID uid, ushort index)
		{
			List<UID> objectsAtTile;
			if (m_ObjectsByTile.TryGetValue(index, out objectsAtTile) && objectsAtTile.Contains(uid))
			{
				objectsAtTile.Remove(uid);
			}
		}

		private void AddToTileCode(UID uid, ushort index)
		{
			List<UID> objectsAtTile;
			if (!m_ObjectsByTile.TryGetValue(index, out objectsAtTile))
			{
				objectsAtTile = new List<UID>();
				m_ObjectsByTile[index] = objectsAtTile;
			}

			objectsAtTile.Add(uid);
		}

		/// <summary>
		/// Moves the UID between the per-tile lists and raises ObjectTileIndexChanged with both
		/// codes; an unchanged code means no move, event or log.
		/// </summary>
		public void ChangeTileIndex(UID uid, ushort newTileCode)
		{
			var obj = GetInternal(uid);

			var oldTileCode = obj.TileCode;
			if (oldTileCode == newTileCode)
				return;

			obj.ChangeTileIndex(newTileCode);

			RemoveFromTileCode(uid, oldTileCode);
			AddToTileCode(uid, newTileCode);

			ObjectTileIndexChanged(obj, oldTileCode, newTileCode);

			Log(uid, "changed tile code from " + oldTileCode + " to " + newTileCode);
		}

		public override void Delete(UID uid)
		{
			// Read before the base deletion, while the object is still stored, so its entry can be
			// taken out of the tile list afterwards.
			var index = GetInternal(uid).TileCode;

			base.Delete(uid);

			RemoveFromTileCode(uid, index);
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so moving or deleting objects on that tile
		/// while the result is being enumerated breaks the enumeration.
		/// </summary>
		public IEnumerable<UID> GetAtTile(ushort tileCode)
		{
			List<UID> objectsAtTile = null;
			if (!m_ObjectsByTile.TryGetValue(tileCode, out objectsAtTile))
				return Enumerable.Empty<UID>();

			return objectsAtTile;
		}

		/// <summary>
		/// Commands waiting for each receiver UID, filled by StoreCmd and drained by
		/// DeliverableCmds; the dictionary is saved and loaded along with the store.
		/// </summary>
		private Dictionary<UID, List<KVSerializedCmd>> m_CmdQueue = new Dictionary<UID, List<KVSerializedCmd>>();
		public Dictionary<UID, List<KVSerializedCmd>> CmdQueue { get { return m_CmdQueue; } }

		private void CleanCommandQueues()
		{
			var queuesToDelete = m_CmdQueue.Keys.Where(k => !m_InternalStore.ContainsKey(k)).ToList();
			var emptyQueues = m_CmdQueue.Where(kvp => kvp.Value.Count == 0).Select(kvp => kvp.Key).ToList();
			foreach (var key in queuesToDelete.Concat(emptyQueues))
			{
				m_CmdQueue.Remove(key);
			}
		}

		/// <summary>
		/// Queues without checking that the receiver exists; queues of missing receivers are later
		/// dropped by CleanCommandQueues.
		/// </summary>
		public void StoreCmd(UID receiver, KVSerializedCmd cmdSerialized)
		{
			List<KVSerializedCmd> cmdQueue;
			if (!m_CmdQueue.TryGetValue(receiver, out cmdQueue))
			{
				m_CmdQueue[receiver] = cmdQueue = new List<KVSerializedCmd>();
			}

			cmdQueue.Add(cmdSerialized);
		}

		/// <summary>
		/// Yields lazily, one command per step. Each step picks the first queue whose receiver is
		/// stored, has a valid owner and holds a command with CanTryResend set, then removes that
		/// command and yields it. Commands for sleeping objects, whose owner was cleared, wait
		/// until WakeUp gives them an owner. Cleanup runs only if the caller enumerates to the end.
		/// </summary>
		public IEnumerable<KVSerializedCmd> DeliverableCmds()
		{
			while (m_CmdQueue.Count > 0)
			{
				var list = m_CmdQueue
					.Where(kvp =>
					{
						var obj = GetInternal(kvp.Key);
						if (obj != null && obj.OwnerId.IsValid())
							return kvp.Value.Count > 0;

						return false;
					})
					.Where(kvp => kvp.Value.Any(cmd => cmd.CanTryResend))
					.Select(kvp => kvp.Value)
					.FirstOrDefault();
				if (list == null)
					break;

				var cmd = list.First(c => c.CanTryResend);
				list.Remove(cmd);
				yield return cmd;
			}

			CleanCommandQueues();
		}

		/// <summary>
		/// Returns the current info's dictionary itself, so changes made through it reach the live
		/// game info.
		/// </summary>
		public Dictionary<Transport.PlayerId, CharacterSelectedInfo> SelectedCharacters
		{
			get
			{
				return m_GameInfo.SelectedCharacters;
			}
		}

		public void UpdateGameInfo(KVSGameInfo info)
		{
			m_GameInfo = info;

			GameInfoUpdated(info);
		}
	}
}
