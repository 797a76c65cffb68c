/*
 * Runs the host side of a networked game session. It keeps a key-value master store of serialized
 * objects, serves them through a transport server, and decides for every stored object which
 * clients observe it and which client owns it. Each player's position is turned into sets of
 * active and inactive tile codes. A TileInfo for each tile tracks the clients that see it and
 * picks an owner among the active ones, and that owner is pushed to the tile's objects, except
 * objects with a manual owner or objects held by an open transaction. Transactions hand a set of
 * objects to one client for a while, and FinishTransaction puts back tile-based observers and
 * owners. Director state (player infos, pings) is written back into the store by Save after each
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Transport;
using KeyValueStorage;
using NetObjects;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class ServerDirector : IDisposable {
	/// <summary>
	/// Code of the invalid index, used as the key of the global tile. ActiveTilesAround adds it for
	/// every player, so all players with a position count as active there.
	/// </summary>
	public static ushort GlobalIndexCode = Index.Invalid.ToCode();
	/// <summary>
	/// Store object that holds the serialized director data. The constructor gives it an assigned
	/// owner of Invalid, which makes it an owner exception that tile owner changes skip.
	/// </summary>
	public static readonly UID DirectorUID = new UID(1);
	
	private readonly PregameServiceLocator m_Locator;
	/// <summary>
	/// Player infos and pings, serialized through m_DataList by Save and read back in
	/// CreateExistingGameDirector.
	/// </summary>
	private readonly ServerDirectorData m_Data = new ServerDirectorData();
	private readonly List<NetData> m_DataList;
	private readonly List<NetData> m_NetDataCache;
	private readonly World m_World;

	public readonly Transport.Server Server;
	public readonly KVStoreMaster MasterStore;
	/// <summary>
	/// The null checks come before any field use, so a failed argument leaves no half-built
	/// director subscribed to store events.
	/// </summary>
	private ServerDirector(KVStoreMaster masterStore, ServerConnectionDirections directions, PregameServiceLocator locator, PlayerSelector selector, World world) {
		if(masterStore == null) throw new ArgumentNullException("masterStore");
		MasterStore = masterStore;
		if(directions == null) throw new ArgumentNullException("directions");
		if(locator == null) throw new ArgumentNullException("locator");
		m_Locator = locator;
		if(selector == null) throw new ArgumentNullException("selector");
		if(world == null) throw new ArgumentNullException("world");
		m_World = world;

		// NetData serialization works on lists, so m_Data is wrapped once here and reused by every
		// Save.
		m_DataList = new List<NetData> {m_Data};

		// special cases
		m_AssignedOwner[DirectorUID] = ClientId.Invalid;

		// init tiles data
		foreach (IKVObjectMaster obj in MasterStore) {
			// Objects already in the store get observers and owners here. The events are
			// subscribed only afterwards, so each existing object is processed once, by this loop.
			OnObjectCreated(obj);
		}
		
		// From here on, moved and newly created objects go through the same observer and owner
		// logic.
		MasterStore.ObjectTileIndexChanged += OnObjectTileIndexChanged;
		MasterStore.ObjectCreated += OnObjectCreated;
		
		Server = new Transport.Server(MasterStore, selector, this, directions, locator);
		Server.ClientCollection.PlayerAdded += OnPlayerAdded;
		Server.ClientCollection.PlayerRemoved += OnPlayerRemoved;
		Server.ClientCollection.ClientRemoved += OnClientRemoved;
		Server.PlayerVisibilityUpdate += UpdatePlayerVisibility;
		// The lambda reads the Disconnected event when it fires, so handlers added after
		// construction still run.
		Server.Disconnected += (r) => {
			Disconnected(r);
		};
		Server.ClientPingChanged += OnClientPingChanged;

		m_GlobalTileInfo = new TileInfo(GlobalIndexCode, this);
		// This overwrites any entry the loop above created for the global code, so m_Tiles and
		// m_GlobalTileInfo share one instance.
		m_Tiles[GlobalIndexCode] = m_GlobalTileInfo;

		m_PlayerCache = new PlayerCache(MasterStore);
		m_TileCache = new TileCache(this);
	}

	public static ServerDirector CreateNewGameDirector(ServerConnectionDirections directions, PregameServiceLocator locator, PlayerSelector selector, KVSGameInfo gameInfo, World world) {
		// A fresh store holds only the director object, placed on the global tile with empty data
		// and no owner. Save then writes the empty director data into it.
		KVStoreMaster store = new KVStoreMaster(locator.DebugSettings, gameInfo, new List<KVObjectMaster> {
			new KVObjectMaster(DirectorUID, GlobalIndexCode, NetData.SerializeEmptyObject(), ClientId.Invalid, "Director", false, FormatVersion.v0_12_10, false)
		});
		ServerDirector result = new ServerDirector(store, directions, locator, selector, world);
		result.Save();
		MainAnalytic.NewGame(null, store.GameInfo.ServerVisibility, store.GameInfo.GameMode);
		return result;
	}

	/// <summary>
	/// Loading runs in this order: the constructor processes all stored objects, then director data
	/// is read. Each player's objects are put to sleep, client ids are cleared, map entries for
	/// sleeping or deleted objects are pruned, and the result is saved.
	/// </summary>
	public static ServerDirector CreateExistingGameDirector(KVStoreMaster masterStore, ServerConnectionDirections directions, PregameServiceLocator locator, PlayerSelector selector, World world) {
		ServerDirector serverDirector = new ServerDirector(masterStore, directions, locator, selector, world);
		IKVObjectMaster directorMaster = serverDirector.MasterStore.GetDataReadOnly(DirectorUID);
		NetData.DeserializeObject(serverDirector.m_DataList, directorMaster.Data, directorMaster.FormatVersion, true);
		// ToArray lets entries be removed from PlayerInfos while looping.
		foreach (PlayerInfo playerInfo in serverDirector.m_Data.PlayerInfos.ToArray()) {
			KVObjectMaster playerObjMaster = masterStore.GetDataReadOnly(playerInfo.PlayerUID) as KVObjectMaster;
			// A player info whose object is missing, or is not a KVObjectMaster, is dropped from
			// the director data.
			if(playerObjMaster == null) {
				serverDirector.m_Data.PlayerInfos.Remove(playerInfo);
				continue;
			}

			#region remove unused sections from player buildings
			// Player data is a types header followed by one section per type, each prefixed with a
			// ushort size. Only the PlayerBuildings section is decoded with the old format and
			// re-encoded. The other sections are copied byte for byte.
			if (playerObjMaster.FormatVersion < FormatVersion.playerBuildingFreeZone) {
				try {
					NetworkWriter newData = new NetworkWriter();
					NetworkReader playerRead = new NetworkReader(playerObjMaster.Data);
					List<NetDataType> dataTypes = NetData.DeserializeTypesHeader(playerRead);
					NetData.SerializeList(newData, dataTypes, (writer, type) => {
						writer.WritePackedUInt32((uint)type);
					});
					foreach (NetDataType dataType in dataTypes) {
						if (dataType == NetDataType.PlayerBuildings) {
							NetworkWriter oldDataWriter = new NetworkWriter();
							PlayerBuildingsData playerBuildings = new PlayerBuildingsData();
							// The size prefix is skipped because Deserialize reads the section
							// straight from the stream.
							playerRead.ReadUInt16();
							playerBuildings.Deserialize(playerRead, playerObjMaster.FormatVersion);
							playerBuildings.Serialize(oldDataWriter);
							byte[] oldData = oldDataWriter.ToArray();
							// The re-encoded section gets a new ushort size prefix, matching the
							// layout of the other sections.
							newData.Write((ushort)oldData.Length);
							newData.Write(oldData, oldData.Length);
						} else {
							ushort size = playerRead.ReadUInt16();
							newData.Write(size);
							byte[] data = playerRead.ReadBytes(size);
							newData.Write(data, data.Length);
						}
					}
					// Data is replaced only after the whole rewrite succeeds. On an exception the
					// catch logs it and the old bytes stay.
					playerObjMaster.Data = newData.ToArray();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			#endregion
			
			// unload players and creatures
			PlayerBuildingsData playerData = new PlayerBuildingsData();
			PlayerCreaturesData playerCreaturesData = new PlayerCreaturesData();
			// The format version comes from the player object, so the player data is read in the
			// format it was written in.
			NetData.DeserializeObject(new List<NetData> { playerData, playerCreaturesData }, playerObjMaster.Data, playerObjMaster.FormatVersion, false);
			// Buildings with an invalid UID have no stored object, so only valid ones are put to
			// sleep.
			foreach (PlayerBuildingData buildingData in playerData.UniqueBuildings.Values) {
				if(buildingData.UID.IsValid)
					masterStore.Sleep(buildingData.UID);
			}

			masterStore.Sleep(playerInfo.PlayerUID);

			if(playerCreaturesData.CreatureUID.IsValid)
				serverDirector.MasterStore.Sleep(playerCreaturesData.CreatureUID);
		}

		// reset client ids
		foreach (PlayerInfo playerInfo in serverDirector.m_Data.PlayerInfos) {
			// No client is connected right after loading. OnPlayerAdded sets the id again when the
			// player joins.
			playerInfo.ClientId = ClientId.Invalid;
		}

		// clear dead objects
		KVObjectMaster mapMaster = masterStore.First(o => o.PrefabId == "MapController") as KVObjectMaster;
		if (mapMaster != null) {
			MapControllerData mapData = new MapControllerData();
			NetData.DeserializeObject(new List<NetData> { mapData }, mapMaster.Data, mapMaster.FormatVersion, false);
			foreach (IKVObjectMaster obj in masterStore.SleepingObjects) {
				// Removes entries for objects in the store's sleeping set from the map
				// controller's object list.
				if (mapData.MapObjects.ContainsKey(obj.UID)) {
					mapData.MapObjects.Remove(obj.UID);
				}
			}
			// Keys are copied with ToArray so entries can be removed while looping. Any UID no
			// longer in the store is dropped.
			foreach (UID key in mapData.MapObjects.m_InternalDictionary.Keys.ToArray()) {
				if (!masterStore.Contains(key)) {
					mapData.MapObjects.Remove(key);
				}
			}
			mapMaster.Data = NetData.SerializeObject(new List<NetData> { mapData });
		}

		serverDirector.Save();
		MainAnalytic.LoadGame(null, masterStore.GameInfo.ServerVisibility, masterStore.GameInfo.GameMode);
		
		return serverDirector;
	}

	private void Save() {
		// Serializes the whole director data and always stamps it with format v0_12_10.
		MasterStore.Change(DirectorUID, NetData.SerializeObject(m_DataList), FormatVersion.v0_12_10);
	}

	public void NetUpdate() {
		Server.NetUpdate();
	}

	public void Stop(DisconnectReason reason) {
		Server.Stop(reason);
	}

	public void Dispose() {
		Server.Dispose();
	}

	/// <summary>
	/// Starts with an empty handler so invoking it never needs a null check.
	/// </summary>
	public event Action<DisconnectReason> Disconnected = reason => { };

	#region Clients
	private void OnClientRemoved(ClientInfo obj) {
		// ToArray is needed because FinishTransaction removes each transaction from
		// m_ActiveTransactions. Every transaction owned by the leaving client is closed.
		foreach (TransactionInfo transaction in m_ActiveTransactions.Where(t => t.Owner == obj.Id).ToArray()) {
			FinishTransaction(transaction.Key);
		}
	}

	public void SetServerId(ClientId serverClientId) {
		// The Owner setter throws for a valid client that is not an active client of the global
		// tile. The server's client must therefore already have an active player there.
		m_GlobalTileInfo.Owner = serverClientId;
	}

	private void OnClientPingChanged(ClientId client, float ping) {
		// Each ping change rewrites the director object in the store.
		m_Data.Pings[client] = ping;
		Save();
	}
	public void SendHostWishToDisconnect(ClientId hostClientID, DayNightControl dayNightControl, float progress) {
		Dictionary<ClientId, int> daysSurvived = new Dictionary<ClientId, int>();
		foreach (PlayerInfo playerInfo in m_Data.PlayerInfos) {
			// Players without a client share ClientId.Invalid, so later ones overwrite earlier
			// entries for that key.
			daysSurvived[playerInfo.ClientId] = dayNightControl.GetSurvivedDays(playerInfo.PlayerUID);
		}
		Server.SendHostWishToDisconnect(hostClientID, daysSurvived, progress);
	}

	public void KickPlayer(ClientId client, DayNightControl dayNightControl, float progress) {
		// Only the first player of the client is used. If the client has no player, nothing is
		// sent.
		foreach (PlayerInfo playerInfo in m_Data.PlayerInfos) {
			if (playerInfo.ClientId != client) continue;
			Server.KickPlayer(client, dayNightControl.GetSurvivedDays(playerInfo.PlayerUID), progress);
			return;
		}
	}
	#endregion

	#region Players

	public IEnumerable<PlayerInfo> PlayerInfos { get { return m_Data.PlayerInfos; } }

	public void CreatedPlayerObject(PlayerId playerId, UID objUID, PlayerCharacter character) {
		// A new info replaces any info already pointing at objUID. If the player already has an
		// info, it is kept unchanged even when objUID differs.
		if (!PlayerObjectExists(playerId)) {
			m_Data.PlayerInfos.RemoveAll(x => x.PlayerUID == objUID);
			m_Data.PlayerInfos.Add(new PlayerInfo(playerId, objUID, character));
			Save();
		}

		// only send to client if he exists
		if (HasAssociatedClient(playerId)) {
			// OnPlayerAdded sets the client id and wakes the player's objects before the client is
			// told its object exists.
			OnPlayerAdded(playerId);
			Server.SendClientPlayerCreated(GetPlayerClientId(playerId), objUID);
		}
	}

	public bool PlayerObjectExists(PlayerId playerId) {
		return m_Data.PlayerInfos.Any(i => i.PlayerId == playerId);
	}

	/// <summary>
	/// Reached from the server's PlayerAdded event and from CreatedPlayerObject. GetPlayerClientId
	/// expects the player to have a client entry.
	/// </summary>
	private void OnPlayerAdded(PlayerId playerId) {
		PlayerInfo playerInfo = m_Data.PlayerInfos.FirstOrDefault(i => i.PlayerId == playerId);
		if (playerInfo == null) return; // player hasn't created object yet

		ClientId clientId = GetPlayerClientId(playerId);
		playerInfo.ClientId = clientId;
		Save();

		// With no player object, only the client id is recorded. Nothing is woken or made visible.
		if (!playerInfo.PlayerUID.IsValid) return;
		MasterStore.Log(playerInfo.PlayerUID, "assigning player object owner " + clientId);
		MasterStore.WakeUp(clientId, playerInfo.PlayerUID);
		// The shared cache now holds this player's buildings and creature. The code below reads
		// them before anything else reloads the cache.
		m_PlayerCache.UpdatePlayerCache(playerInfo.PlayerUID);
		// Recording the client as assigned owner keeps the player object out of tile owner
		// changes.
		m_AssignedOwner[playerInfo.PlayerUID] = clientId;

		UID creatureUid = m_PlayerCache.PlayerCreaturesDataCahce.CreatureUID;
		if (creatureUid.IsValid) {
			MasterStore.WakeUp(clientId, m_PlayerCache.PlayerCreaturesDataCahce.CreatureUID);
			IKVObjectMaster creatureMaster = MasterStore.GetDataReadOnly(creatureUid);
			if(creatureMaster != null)
				RebuildObservers(creatureMaster);
			else
				Debug.LogErrorFormat("Can't find player building with UID {0}", creatureUid);
		}
		foreach (PlayerBuildingData buildingData in m_PlayerCache.PlayerBuildingsDataCache.UniqueBuildings.Values) {
			// Packed buildings are neither woken nor given observers.
			if(buildingData.IsPacked)
				continue;
			MasterStore.WakeUp(clientId, buildingData.UID);
			if (!buildingData.UID.IsValid)
				continue;
			IKVObjectMaster buildingMaster = MasterStore.GetDataReadOnly(buildingData.UID);
			if (buildingMaster != null)
				RebuildObservers(buildingMaster);
			else
				Debug.LogErrorFormat("Can't find player building with UID {0}", buildingData.UID);
		}

		// The player's tiles are computed after its objects are awake, so their observers follow
		// the new tile memberships.
		UpdatePlayerVisibility(playerId, playerInfo.PlayerUID);

		// add to view
		m_GlobalTileInfo.AddPlayerActive(playerId);
	}

	private Vector3 GetPlayerPosition(UID uid) {
		// Reloads the whole shared cache. Buildings or creature data read earlier from it are
		// replaced.
		m_PlayerCache.UpdatePlayerCache(uid);
		return m_PlayerCache.TransformDataCache.Position;
	}

	private void OnPlayerRemoved(PlayerId playerId, ClientInfo clientInfo) {
		PlayerInfo playerInfo = m_Data.PlayerInfos.FirstOrDefault(i => i.PlayerId == playerId);
		if (playerInfo == null) return; // player hasn't created object yet

		// Cleared and saved first, so the stored director data no longer ties the player to the
		// leaving client.
		playerInfo.ClientId = ClientId.Invalid;

		Save();

		// Fills the cache with this player's buildings and creature so they can be put to sleep
		// with the player object.
		m_PlayerCache.UpdatePlayerCache(playerInfo.PlayerUID);
		MasterStore.Sleep(playerInfo.PlayerUID);
		
		foreach (PlayerBuildingData buildingData in m_PlayerCache.PlayerBuildingsDataCache.UniqueBuildings.Values) {
			if(buildingData.IsPacked)
				continue;
			MasterStore.Sleep(buildingData.UID);
		}
		if(m_PlayerCache.PlayerCreaturesDataCahce.CreatureUID.IsValid)
			MasterStore.Sleep(m_PlayerCache.PlayerCreaturesDataCahce.CreatureUID);
		
		ushort playerTileCode = MasterStore.GetDataReadOnly(playerInfo.PlayerUID).TileCode;

		// Every tile is visited, not just the last computed ones. The ClientInfo from the event is
		// handed to CheckClient instead of being looked up again by player.
		foreach (TileInfo tileInfo in m_Tiles.Values) {
			tileInfo.RemovePlayer(playerId, clientInfo);
		}
		
		Server.SendPlayerRemoved(
			playerInfo.PlayerUID,
			playerInfo.GetSteamID(Server.LobbyID)
		);
	}

	private ClientId GetPlayerClientId(PlayerId playerId) {
		// GetInfoByPlayer returning null would fail here. Callers check HasAssociatedClient or
		// rely on the event's client first.
		return Server.ClientCollection.GetInfoByPlayer(playerId).Id;
	}

	private bool HasAssociatedClient(PlayerId playerId) {
		return Server.ClientCollection.GetInfoByPlayer(playerId) != null;
	}
	#endregion

	#region Tiles
	private readonly TileInfo m_GlobalTileInfo;
	/// <summary>
	/// Tile code to TileInfo. Entries are created on demand by GetOrAddTileInfo and are not removed
	/// here.
	/// </summary>
	private readonly Dictionary<ushort, TileInfo> m_Tiles = new Dictionary<ushort, TileInfo>();
	
	/// <summary>
	/// Reused buffers. The tile methods return copies, so callers and m_LastActiveTiles never see
	/// them cleared later.
	/// </summary>
	private readonly List<ushort> m_CachedActiveTiles = new List<ushort>();
	private readonly List<ushort> m_CachedInactiveTiles = new List<ushort>();
	
	private Dictionary<Transport.ClientId, bool> m_ClientReady = new Dictionary<Transport.ClientId, bool>();

	private Dictionary<ushort, ushort[]> m_ConnectedTiles;

	public partial class TileInfo {
    	public readonly ushort TileCode;
    	private readonly ServerDirector m_Director;
    
    	public Index TileIndex { get { return Index.FromCode(TileCode); } }
    
    	private ClientId m_Owner = ClientId.Invalid;
    
    	private List<PlayerId> m_InactivePlayers = new List<PlayerId>();
    	private List<PlayerId> m_ActivePlayers = new List<PlayerId>();
    
    	private List<ClientId> m_InactiveClients = new List<ClientId>();
    	private List<ClientId> m_ActiveClients = new List<ClientId>();
    
    	public TileInfo(ushort tileCode, ServerDirector director) {
    		m_Director = director;
    		TileCode = tileCode;
    	}
    
    	/// <summary>
    	/// Owner is Invalid or an active client. On change, every object at the tile gets the new
    	/// owner, except owner exceptions that are not temporary. Temporarily owned objects follow
    	/// the tile owner, while manually owned and transaction-held ones keep theirs.
    	/// </summary>
    	public ClientId Owner {
    		get { return m_Owner; }
    		set {
    			if (m_Owner == value)
    				return;
    			if (!m_ActiveClients.Contains(value) && value.IsValid())
    				throw new InvalidOperationException("Can't assign owner who isn't observer of the tile!");
    			m_Owner = value;
    			foreach (UID obj in m_Director.MasterStore.GetAtTile(TileCode).Except(m_Director.GetOwnerExceptions().Where(x => !m_Director.m_TemporaryOwnership.Contains(x)))) {
    				m_Director.MasterStore.ChangeOwner(obj, value);
    			}
    		}
    	}
    
    	public IEnumerable<PlayerId> InactivePlayers { get { return m_InactivePlayers; } }
    	public IEnumerable<PlayerId> ActivePlayers { get { return m_ActivePlayers; } }
    
    	public List<ClientId> InactiveClients { get { return m_InactiveClients; } }
    	public List<ClientId> ActiveClients { get { return m_ActiveClients; } }
    
    	public void AddPlayerInactive(PlayerId playerId) {
    		// Moving a player between the lists first keeps the two player lists disjoint.
    		if (m_ActivePlayers.Contains(playerId)) m_ActivePlayers.Remove(playerId);
    		
    		if(!m_InactivePlayers.Contains(playerId)) m_InactivePlayers.Add(playerId);

    		CheckClient(playerId);
    	}
    
    	public void AddPlayerActive(PlayerId playerId) {
    		if (m_InactivePlayers.Contains(playerId)) m_InactivePlayers.Remove(playerId);
    		
    		if(!m_ActivePlayers.Contains(playerId)) m_ActivePlayers.Add(playerId);
    		
    		CheckClient(playerId);
    	}
    
    	public void RemovePlayer(PlayerId playerId, ClientInfo clientInfo) {
    		// CheckClient runs only when the player was on this tile. Otherwise the client's state
    		// here cannot have changed.
    		bool changed = false;
    		if (m_ActivePlayers.Remove(playerId)) changed = true;
    		if (m_InactivePlayers.Remove(playerId)) changed = true;
    		if(changed)
    			CheckClient(clientInfo);
    	}

    	private void CheckClient(PlayerId player) {
    		ClientInfo clientInfo = m_Director.Server.ClientCollection.GetInfoByPlayer(player);
    		CheckClient(clientInfo);
    	}

    	/// <summary>
    	/// The client is active here while any of its players is active, inactive while any is
    	/// inactive. A client that starts observing the tile observes its objects, an owner that is
    	/// no longer active hands the tile to the first active client, and a client that stops
    	/// observing leaves the objects it does not own, after the owner change. Objects that an
    	/// open transaction holds get the tile's observers when FinishTransaction releases them.
    	/// </summary>
    	private void CheckClient(ClientInfo clientInfo) {
    		if (clientInfo == null) return; // the client has already left
    		ClientId client = clientInfo.Id;
    		// Read before the lists are rebuilt, so the code can tell whether the client just
    		// started or stopped observing.
    		bool wasObserver = m_ActiveClients.Contains(client) || m_InactiveClients.Contains(client);
    		bool active = clientInfo.Players.Any(m_ActivePlayers.Contains);
    		bool inactive = clientInfo.Players.Any(m_InactivePlayers.Contains);
    		m_ActiveClients.Remove(client);
    		if (active) m_ActiveClients.Add(client);
    		m_InactiveClients.Remove(client);
    		if (inactive) m_InactiveClients.Add(client);

    		KVStoreMaster store = m_Director.MasterStore;
    		// Objects held by open transactions are left out of observer changes here.
    		List<UID> objects = store.GetAtTile(TileCode).Except(m_Director.m_ActiveTransactions.SelectMany(t => t.Objects)).ToList();
    		if (!wasObserver && (active || inactive)) {
    			foreach (UID obj in objects) store.AddObserver(obj, client);
    		}
    		if (m_Owner == client && !active) {
    			// The client was removed from m_ActiveClients above, so it never gets the tile
    			// back. For example, with active clients [B, C], B becomes owner, and with none,
    			// the tile has no owner.
    			Owner = m_ActiveClients.Count > 0 ? m_ActiveClients[0] : ClientId.Invalid;
    		} else if (!m_Owner.IsValid() && active) {
    			// The client was just added to m_ActiveClients, so the setter accepts it.
    			Owner = client;
    		}
    		if (wasObserver && !active && !inactive) {
    			foreach (UID obj in objects) {
    				// Objects the client still owns are ones the Owner setter skipped, such as
    				// manually owned ones.
    				if (store.GetDataReadOnly(obj).OwnerId != client) store.RemoveObserver(obj, client);
    			}
    		}
    	}
    
	    /// <summary>
	    /// Lazy: yields active then inactive clients as they are at enumeration time. A client in
	    /// both lists is yielded twice.
	    /// </summary>
	    public IEnumerable<ClientId> Observers {
		    get { 
			    for (int i = 0; i < m_ActiveClients.Count; i++) {
				    yield return m_ActiveClients[i];
			    }
			    for (int i = 0; i < m_InactiveClients.Count; i++) {
				    yield return m_InactiveClients[i];
			    }
		    }
	    }

    	public void AddDebugInfo(StringBuilder output) {
    		output.AppendLine(string.Format("TileCode: {0} Tile: {1} Owner: {2}", TileCode, Index.FromCode(TileCode), Owner));
    
    		if (m_ActiveClients.Any()) {
    			output.AppendLine("Active clients:");
    			foreach (var player in m_ActiveClients) {
    				output.AppendLine(player.ToString());
    			}
    		}
    
    		if (m_InactiveClients.Any()) {
    			output.AppendLine("Inactive clients: ");
    			foreach (var player in m_InactiveClients) {
    				output.AppendLine(player.ToString());
    			}
    		}
    	}
    }
    
    /// <summary>
    /// The index sequences are built from copied tile lists. tiles is the live collection of all
    /// TileInfos.
    /// </summary>
    public class DebugInfo {
    	public IEnumerable<Index> active;
    	public IEnumerable<Index> inactive;
    	public Vector3 playerPosition;
    	public IEnumerable<TileInfo> tiles;
    }
    
    /// <summary>
    /// Objects is kept as passed. It is enumerated again on every read, including by the overlap
    /// check, CheckClient, GetOwnerExceptions and FinishTransaction.
    /// </summary>
    public class TransactionInfo {
		public readonly ushort Key;
		public readonly ClientId Owner;
		public readonly IEnumerable<UID> Objects;

		public TransactionInfo(ushort key, ClientId owner, IEnumerable<UID> objects) {
			this.Key = key;
			this.Owner = owner;
			this.Objects = objects;
		}
	}

	public IEnumerable<TransactionInfo> ActiveTransactions { get { return m_ActiveTransactions; } }

	private readonly List<TransactionInfo> m_ActiveTransactions = new List<TransactionInfo>();

	/// <summary>
	/// Fails on a duplicate key, on any object shared with an open transaction, or on any object
	/// missing from the store. For example, if transaction 5 holds {A, B}, a request with {B, C}
	/// fails at B. On success all objects move to the new owner.
	/// </summary>
	public bool TryStartTransaction(ushort key, ClientId owner, IEnumerable<UID> objects) {
		string debug = String.Format("client: {0} key: {1} objects: {2}",
				owner, key,
				String.Join("\n", objects.Select((uid) => uid.ToString()).ToArray())
			);
		if (m_ActiveTransactions.Any(t => t.Key == key)) {
			UnityEngine.Debug.LogWarning("(Server) Duplicate transaction " + debug);
			return false;
		}
		foreach (TransactionInfo trans in m_ActiveTransactions) {
			foreach (UID uid0 in trans.Objects) {
				foreach (UID uid1 in objects) {
					if (uid0 != uid1)
						continue;
					UnityEngine.Debug.LogWarning("(Server) Couldn't start transaction! Object " + uid1 + " already occupied by " + trans.Key + " transaction info: " + debug);
					return false;
				}
			}
		}

		// All objects are checked before any ownership changes, so no object is moved to the new
		// owner when false is returned.
		foreach (UID uid in objects) {
			if (!MasterStore.Contains(uid)) {
				UnityEngine.Debug.Log("(Server) Can't start transaction, deleted object " + uid + " transaction: " + debug);
				return false;
			}
		}
		foreach (UID uid in objects) {
			MasterStore.Log(uid, "starting transaction " + key);
			MasterStore.ChangeOwner(uid, owner);
		}
		Debug.Log("(Server) Starting transaction " + debug);
		m_ActiveTransactions.Add(new TransactionInfo(key, owner, objects));
		return true;
	}

	public void FinishTransaction(ushort key) {
		// Removing the transaction first ends its hold. GetOwnerExceptions and CheckClient then
		// treat the objects normally again.
		TransactionInfo transaction = m_ActiveTransactions.FirstOrDefault(t => t.Key == key);
		if (transaction == null) {
			Debug.LogWarning("(Server) Tried to finish absent transaction: " + key);
			return;
		}
		m_ActiveTransactions.Remove(transaction);

		Debug.Log("(Server) Finishing transaction " + key + " with objects:\n" + String.Join("\n", transaction.Objects.Select((uid) => uid.ToString()).ToArray()));
		foreach (UID uid in transaction.Objects) {
			var obj = MasterStore.GetRuntimeDataReadOnly(uid);
			if(obj == null) continue;
			TileInfo tileInfo = GetOrAddTileInfo(obj.TileCode);
			bool manualOwner = true;
			ClientId newOwner;
			// A manual owner wins over the tile owner.
			if(!m_AssignedOwner.TryGetValue(uid, out newOwner)) {
				manualOwner = false;
				newOwner = tileInfo.Owner;
			}

			var oldObservers = obj.Observers;
			var newObservers = tileInfo.Observers;
			if (manualOwner) {
				// A manual owner must also observe the object, even when it does not observe the
				// tile.
				newObservers = newObservers.Union(new[] { newOwner });
			}

			// Both sets are materialized before the store changes. For example, old observers
			// {1,2}, tile observers {2,3} and manual owner 4 add 3 and 4, make 4 the owner, and
			// then remove 1.
			List<ClientId> toRemove = oldObservers.Except(newObservers).ToList();
			foreach (ClientId client in newObservers.Except(oldObservers).ToList()) {
				MasterStore.AddObserver(uid, client);
			}
			MasterStore.Log(uid,
				"finishing transaction " + key +
				"\ntile code: " + obj.TileCode +
				"\nold owner: " + obj.OwnerId +
				"\nnew owner: " + newOwner + (manualOwner ? " (manual)" : " (tile)") +
				"\nold observers: " + String.Join(", ", oldObservers.Select(o => o.ToString()).ToArray()) +
				"\nnew observers: " + String.Join(", ", newObservers.Select(o => o.ToString()).ToArray()) +
				"\n"
				);
			// Missing observers are added before the owner changes, and stale ones are removed
			// after it, so the new owner already observes the object when it gets it.
			MasterStore.ChangeOwner(uid, newOwner);
			for (int i = 0; i < toRemove.Count; i += 1) {
				ClientId client = toRemove[i];
				
				MasterStore.RemoveObserver(uid, client);
			}
		}
	}

	/// <summary>
	/// Handler for the server's visibility event. It maps the player to its object UID.
	/// </summary>
	private void UpdatePlayerVisibility(PlayerId playerId) {
		PlayerInfo playerInfo = m_Data.PlayerInfos.FirstOrDefault(p => p.PlayerId == playerId);
		if(playerInfo == null) {
			Debug.LogError("Got player visibility update for player I don't have yet " + playerId);
			return;
		}
		UpdatePlayerVisibility(playerId, playerInfo.PlayerUID);
	}

	/// <summary>
	/// Adds the player to its current active and inactive tiles, then removes it from tiles it was
	/// on last time but is not on now. For example, last active {1,2} and now active {2,3} removes
	/// it from tile 1 only.
	/// </summary>
	private void UpdatePlayerVisibility(PlayerId playerId, UID playerUID) {
		Vector3 playerPosition = GetPlayerPosition(playerUID);

		// go through our active and inactive tiles
		var activeTilesAround = ActiveTilesAround(playerPosition);
		foreach (var activeTile in activeTilesAround) {
			TileInfo tile = GetOrAddTileInfo(activeTile);
			tile.AddPlayerActive(playerId);
		}

		var inactiveTilesAround = InactiveTileAround(playerPosition);
		foreach (var inactiveTile in inactiveTilesAround) {
			TileInfo tile = GetOrAddTileInfo(inactiveTile);
			tile.AddPlayerInactive(playerId);
		}

		// remove players from invalidated tiles
		m_RemoveTiles.Clear();
		if (m_LastActiveTiles.ContainsKey(playerUID))
			m_RemoveTiles.AddRange(m_LastActiveTiles[playerUID]);
		if(m_LastInactiveTiles.ContainsKey(playerUID))
			m_RemoveTiles.AddRange(m_LastInactiveTiles[playerUID]);
		foreach (ushort tile in activeTilesAround) {
			m_RemoveTiles.Remove(tile);
		}
		foreach (ushort tile in inactiveTilesAround) {
			m_RemoveTiles.Remove(tile);
		}
		// May be null after the client left. RemovePlayer still drops the player, and CheckClient
		// then returns early.
		ClientInfo clientInfo = Server.ClientCollection.GetInfoByPlayer(playerId);
		foreach (ushort tile in m_RemoveTiles) {
			GetOrAddTileInfo(tile).RemovePlayer(playerId, clientInfo);
		}

		// Stored per player object, so the next update knows which tiles to leave.
		m_LastActiveTiles[playerUID] = activeTilesAround;
		m_LastInactiveTiles[playerUID] = inactiveTilesAround;
		if (m_Locator.DebugSettings.StoreLog)
			MasterStore.Log(playerUID,
				"updating player visibility, position " + playerPosition +
				"\nactive tile codes " + string.Join(",", activeTilesAround.Select(c => Index.FromCode(c).ToString()).ToArray()) +
				"\ninactive tile codes " + string.Join(",", inactiveTilesAround.Select(c => Index.FromCode(c).ToString()).ToArray()) + "\n"
				);
	}

	private Dictionary<UID, List<ushort>> m_LastActiveTiles = new Dictionary<UID, List<ushort>>();
	private Dictionary<UID, List<ushort>> m_LastInactiveTiles = new Dictionary<UID, List<ushort>>();
	private List<ushort> m_RemoveTiles = new List<ushort>();

	/// <summary>
	/// UIDs whose manual owner is temporary. Every entry is also a key of m_AssignedOwner.
	/// </summary>
	private readonly HashSet<UID> m_TemporaryOwnership = new HashSet<UID>();

	private void OnObjectTileIndexChanged(IKVObjectMaster obj, ushort oldTileCode, ushort newTileCode) {
		TileInfo info = GetOrAddTileInfo(oldTileCode);
		TileInfo newInfo = GetOrAddTileInfo(newTileCode);

		PlayerInfo playerInfo = m_Data.PlayerInfos.FirstOrDefault(i => i.PlayerUID == obj.UID);
		if (m_Locator.DebugSettings.StoreLog)
			MasterStore.Log(obj.UID, "object moved from " + Index.FromCode(oldTileCode) + " to " + Index.FromCode(newTileCode));
		bool isPlayer = playerInfo != null;
		if (isPlayer) {
			// Done first, so a moving player's tile memberships are current before the observer
			// sets below are read.
			UpdatePlayerVisibility(playerInfo.PlayerId, obj.UID);
		}
		
		IEnumerable<ClientId> oldClients = info.Observers;
		IEnumerable<ClientId> newClients = newInfo.Observers;

		// Lazy: old-tile clients that do not see the new tile, evaluated when read below.
		IEnumerable<ClientId> oldClientsNew = oldClients.Except(newClients);

		foreach (ClientId client in newClients.Except(oldClients)) {
			MasterStore.AddObserver(obj.UID, client);
		}

		// A temporary owner that no longer sees the object loses it. The object is then no longer
		// an exception and takes the new tile's owner below.
		if (m_TemporaryOwnership.Contains(obj.UID) && oldClientsNew.Contains(obj.OwnerId)) {
			m_AssignedOwner.Remove(obj.UID);
			m_TemporaryOwnership.Remove(obj.UID);
			DebugRecorder.Record("manual-owner", obj.UID, "release temporary owner");
		}
		// Player objects and owner exceptions keep their owner when they move.
		if (!isPlayer && !GetOwnerExceptions().Contains(obj.UID))
			MasterStore.ChangeOwner(obj.UID, newInfo.Owner);

		// Stale observers are removed last, after the object has its new owner.
		foreach (ClientId client in oldClientsNew) {
			MasterStore.RemoveObserver(obj.UID, client);
		}
	}

	/// <summary>
	/// New objects get their tile's observers. A permanent owner is recorded as a manual owner, so
	/// Dictionary.Add throws if the UID already has one. An object with no owner takes the tile
	/// owner.
	/// </summary>
	private void OnObjectCreated(IKVObjectMaster obj) {
		if (m_Locator.DebugSettings.StoreLog)
			MasterStore.Log(obj.UID, "adding observers on object creation, tile " + Index.FromCode(obj.TileCode));
		RebuildObservers(obj);
		if (obj.OwnerId.IsValid()) {
			if (obj.HasPermanentOwner)
				m_AssignedOwner.Add(obj.UID, obj.OwnerId);
			else
				MasterStore.ChangeOwner(obj.UID, obj.OwnerId);
		} else {
			TileInfo tileInfo = GetOrAddTileInfo(obj.TileCode);
			MasterStore.ChangeOwner(obj.UID, tileInfo.Owner);
		}
		if(m_Locator.DebugSettings.StoreLog)
			MasterStore.Log(obj.UID, "Object created with owner " + obj.OwnerId);
	}

	/// <summary>
	/// Only adds the tile's current observers. Observers from elsewhere are left in place.
	/// </summary>
	public void RebuildObservers(IKVObjectMaster obj) {
		if (obj == null) {
			UnityEngine.Debug.LogError("Can't rebuild observers for null");
			return;
		}
		TileInfo tileInfo = GetOrAddTileInfo(obj.TileCode);
		for (int i = 0; i < tileInfo.ActiveClients.Count; i++) {
			Transport.ClientId observer = tileInfo.ActiveClients[i];
			MasterStore.AddObserver(obj.UID, observer);
		}
		for (int i = 0; i < tileInfo.InactiveClients.Count; i++) {
			ClientId observer = tileInfo.InactiveClients[i];
			MasterStore.AddObserver(obj.UID, observer);
		}
	}

	/// <summary>
	/// Clears any manual owner, temporary or not. The object then goes to its tile's owner. If the
	/// object is gone, only the maps are cleared.
	/// </summary>
	public void ReleaseTemporaryOwnership(UID obj) {
		m_AssignedOwner.Remove(obj);
		m_TemporaryOwnership.Remove(obj);
		IKVObjectMaster masterObj = MasterStore.GetDataReadOnly(obj);
		if (masterObj == null)
			return;
		ushort tileCode = masterObj.TileCode;
		TileInfo tileInfo = GetOrAddTileInfo(tileCode);
		DebugRecorder.Record("manual-owner", obj, "release temporary owner; new owner is {0}", tileInfo.Owner);
		MasterStore.ChangeOwner(obj, tileInfo.Owner);
	}

	/// <summary>
	/// An Invalid temporary owner means release. Otherwise the temporary flag is reset to match
	/// this call.
	/// </summary>
	public void AssignManualOwner(UID obj, ClientId owner, bool temporary) {
		if (owner == ClientId.Invalid & temporary) {
			ReleaseTemporaryOwnership(obj);
			return;
		}
		DebugRecorder.Record("manual-owner", obj, "assign owner to {0}, temporary: {1}", owner, temporary);
		m_TemporaryOwnership.Remove(obj);
		m_AssignedOwner[obj] = owner;
		if (temporary)
			m_TemporaryOwnership.Add(obj);

		// For an object held by a transaction, the owner takes effect when FinishTransaction reads
		// m_AssignedOwner.
		if (!m_ActiveTransactions.Any(t => t.Objects.Any(o => o == obj))) {
			MasterStore.ChangeOwner(obj, owner);
		} 
	}

	/// <summary>
	/// Manual owners by object. Its keys are owner exceptions.
	/// </summary>
	private readonly Dictionary<UID, ClientId> m_AssignedOwner = new Dictionary<UID, ClientId>();

	private IEnumerable<UID> GetOwnerExceptions() {
	    // Lazy and may contain duplicates. It reflects the maps at enumeration time.
	    return m_AssignedOwner.Keys.Concat(m_ActiveTransactions.SelectMany(t => t.Objects));
	}

	public ClientId GetTileOwner(ushort tileCode) {
		// GetOrAddTileInfo never returns null, so an unknown code gets a new tile with an Invalid
		// owner.
		var tile = GetOrAddTileInfo(tileCode);
		if (tile != null) {
			return tile.Owner;
		}
		return ClientId.Invalid;
	}

	private TileInfo GetOrAddTileInfo(ushort tileCode) {
		TileInfo info;
		if (!m_Tiles.TryGetValue(tileCode, out info)) {
			info = new TileInfo(tileCode, this);
			m_Tiles[tileCode] = info;
		}
		return info;
	}

	public DebugInfo GetDebugTileInfo(ClientId localClientId) {
		// Returns null when the local client has no player or the player has no object.
		PlayerInfo playerInfo = m_Data.PlayerInfos.FirstOrDefault(p => p.ClientId == localClientId);
		if(playerInfo == null || !playerInfo.PlayerUID.IsValid)
			return null;
		Vector3 playerPosition = GetPlayerPosition(playerInfo.PlayerUID);
		return new DebugInfo {
			playerPosition = playerPosition,
			active = ActiveTilesAround(playerPosition).Select(t => Index.FromCode(t)),
			inactive = InactiveTileAround(playerPosition).Select(t => Index.FromCode(t)),
			tiles = m_Tiles.Values
		};
	}

	public string GetDebugInfo() {
		StringBuilder output = new StringBuilder();

		foreach (PlayerInfo player in m_Data.PlayerInfos) {
			output.AppendLine("Player " + player.PlayerId + " object " + player.PlayerUID);

			if (player.PlayerUID.IsValid) {

				var plysActive = m_Tiles.Values.Where(info => info.ActivePlayers.Contains(player.PlayerId)).Select(info => info.TileIndex);
				var plysInactive = m_Tiles.Values.Where(info => info.InactivePlayers.Contains(player.PlayerId)).Select(info => info.TileIndex);
				// Draws a grid around the origin with the player's own tile marked.
				IndexCube(output, new Index(-5, -5), new Index(5, 5), plysActive, plysInactive, MasterStore.GetRuntimeDataReadOnly(player.PlayerUID).TileIndex);
			}
		}
		return output.ToString();
	}

	/// <summary>
	/// Half-open range. From (-5,-5) to (5,5) this gives a 10 by 10 grid, rows y -5 to 4. Marks are
	/// P for the player tile (taking precedence), a for active, o for inactive and _ for neither.
	/// </summary>
	private void IndexCube(StringBuilder output, Index min, Index max, IEnumerable<Index> active, IEnumerable<Index> inactive, Index player) {
		sbyte y;
		for (y = min.y; y < max.y; y += 1) {
			sbyte x;
			for (x = min.x; x < max.x; x += 1) {
				Index pos = new Index(x, y);
				if (pos == player) {
					output.Append('P');
				} else {
					if(active.Contains(pos)) { // collection will be small, linq is alright here
						output.Append('a');
					} else {
						if(inactive.Contains(pos)) {
							output.Append('o');
						} else {
							output.Append('_');
						}
					}
				}
			}
			output.AppendLine();
		}
	}

	/// <summary>
	/// Tiles within ActiveRadius tiles of the position, plus other tiles of their bundles, the
	/// global code and the player's own tile. For example, a range of {a, b} with bundle {b, c, d}
	/// gives {a, b, c, d, global}.
	/// </summary>
	private List<ushort> ActiveTilesAround(Vector3 playerPos) {
		m_CachedActiveTiles.Clear();
		foreach (Index index in Index.InRange(playerPos, TileTemplate.size * m_Locator.DebugSettings.ActiveRadius)) {
			m_CachedActiveTiles.Add(index.ToCode());
		}
		// add connected active tiles
		if (ConnectedTiles != null) {
			// count is fixed at the start, so bundle tiles added here are not expanded again.
			for (int i = 0, count = m_CachedActiveTiles.Count; i < count; i++) {
				ushort[] connectedTiles;
				if (ConnectedTiles.TryGetValue(m_CachedActiveTiles[i], out connectedTiles)) {
					for (int j = 0; j < connectedTiles.Length; j++) {
						if (!m_CachedActiveTiles.Contains(connectedTiles[j])) {
							m_CachedActiveTiles.Add(connectedTiles[j]);
						}
					}
				}
			}
		}
		
		m_CachedActiveTiles.Add(GlobalIndexCode);
		ushort playerTile = TileTemplate.GetIndex(playerPos).ToCode();
		if (!m_CachedActiveTiles.Contains(playerTile)) {
			m_CachedActiveTiles.Add(playerTile);
		}
		return m_CachedActiveTiles.ToList();
	}

	/// <summary>
	/// Tiles within InactiveRadius minus the active tiles, so the two lists are disjoint. It calls
	/// ActiveTilesAround again, which clears the shared active buffer.
	/// </summary>
	private List<ushort> InactiveTileAround(Vector3 playerPos) {
		m_CachedInactiveTiles.Clear();
		foreach (Index index in Index.InRange(playerPos, TileTemplate.size * m_Locator.DebugSettings.InactiveRadius)) {
			m_CachedInactiveTiles.Add(index.ToCode());
		}
		foreach (ushort position in ActiveTilesAround(playerPos)) {
			m_CachedInactiveTiles.Remove(position);
		}
		return m_CachedInactiveTiles.ToList();
	}
	
	#endregion
    
    private readonly PlayerCache m_PlayerCache;
    
    /// <summary>
    /// One set of decoders shared by all players. Each UpdatePlayerCache call replaces the previous
    /// player's transform, buildings and creature data.
    /// </summary>
    private class PlayerCache {
    	public readonly List<NetData> NetDataCache;
    	public readonly NetTransformData TransformDataCache;
    	public readonly PlayerBuildingsData PlayerBuildingsDataCache;
    	public readonly PlayerCreaturesData PlayerCreaturesDataCahce;
    	private readonly KVStoreMaster m_Store;
    
    	public PlayerCache(KVStoreMaster store) {
    		if(store == null) throw new ArgumentNullException("store");
    		m_Store = store;
    		TransformDataCache = new NetTransformData();
    		PlayerBuildingsDataCache = new PlayerBuildingsData();
    		PlayerCreaturesDataCahce = new PlayerCreaturesData();
    		NetDataCache = new List<NetData> { TransformDataCache, PlayerBuildingsDataCache, PlayerCreaturesDataCahce };
    	}

    	public void UpdatePlayerCache(UID playerUID) {
    		IKVObjectMaster playerMaster = m_Store.GetDataReadOnly(playerUID);
    		NetData.DeserializeObject(NetDataCache, playerMaster.Data, playerMaster.FormatVersion, false);
    	}
    }

	private readonly TileCache m_TileCache;

	/// <summary>
	/// Decodes one tile object's transform and template data into reused buffers.
	/// </summary>
	private class TileCache {
		private readonly ServerDirector m_Director;
		private readonly List<NetData> m_NetDataCache;
		private readonly NetTransformData m_TransformData;
		private readonly TileTemplateData m_TileData;

		public TileCache(ServerDirector director) {
			m_Director = director;
			m_TransformData = new NetTransformData();
			m_TileData = new TileTemplateData();
			m_NetDataCache = NetData.TilePrefabData(m_TransformData, m_TileData);
		}

		/// <summary>
		/// Returns false when the world has no object UID for the index or the store lacks it.
		/// Generated then still reflects the last successful load.
		/// </summary>
		public bool UpdateTileCache(Index tileIndex) {
			UID tileUid = m_Director.m_Locator.ObjectCreator.World.GetTileUID(tileIndex);
			if (tileUid == UID.Invalid)
				return false;
			IKVObjectMaster tileMaster = m_Director.MasterStore.GetDataReadOnly(tileUid);
			if (tileMaster == null) {
				UnityEngine.Debug.LogErrorFormat("Couldn't load tile with UID:{0}", tileUid);
				return false;
			}
			NetData.DeserializeObject(m_NetDataCache, tileMaster.Data, tileMaster.FormatVersion, false);
			
			return true;
		}

		public bool Generated { get { return m_TileData.Generated; } }
	}
    
    /// <summary>
    /// Lazily maps each tile code to the codes of every tile in its bundle, using the stored World
    /// object's state. Without world data, null is returned and nothing is cached, so the store is
    /// scanned again on the next call.
    /// </summary>
    private Dictionary<ushort, ushort[]> ConnectedTiles {
    	get {
    		if (m_ConnectedTiles == null) {
    			WorldStateData data = new WorldStateData();
    			foreach (IKVObjectMaster master in MasterStore) {
    				// Every World object is decoded into the same data. With several of them, the
    				// last one read wins.
    				if (master.PrefabId == "World") {
    					List<NetData> dataList = new List<NetData> { data };
    					NetData.DeserializeObject(dataList, master.Data, master.FormatVersion, false);
    					data = dataList[0] as WorldStateData;
    				}
    			}
    			if (data == null || data.AllIndeces.Count() == 0) {
    				return null;
    			}

    			m_ConnectedTiles = new Dictionary<ushort, ushort[]>();
    			foreach (string[] bundle in m_Locator.WorldData.bundles.Select(x => x.tiles)) {
    				ushort[] bundleTiles =
    					Array.ConvertAll(bundle, (i) => data.GetIdexByTileId(i))
    					.Select(i => i.ToCode()).Where(c => c != ServerDirector.GlobalIndexCode)
    					.ToArray();
    				foreach (var code in bundleTiles) {
    					m_ConnectedTiles[code] = bundleTiles;
    				}
    			}
    		}
    		return m_ConnectedTiles;
    	}
    }
}
