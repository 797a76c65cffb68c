/*
 * Client side of a networked game session. It mirrors server-held objects in a KVStoreSlave store,
 * keeps the roster of connected clients, and pushes local edits of objects it has authority over
 * back to the server. The constructor registers a handler for each client-bound message on one
 * NetworkMessageHandlers table and only then creates the network client from it. Start creates the
 * store. NetUpdate pumps incoming messages and drives a periodic tick that sends dirty objects,
 * either as a checksummed compressed diff or as full data. Nested handler classes split commands,
 * RPCs, object creation and rollback commands, and each reaches back into the owning Client for
 * its store and connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;
using NewNetMsg;

namespace Transport
{
    /// <summary>
    /// Most message handlers here read Store directly, so Start must have created it before the
    /// server sends object traffic.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Set from the handshake response in AssignClientIdHandler and holds its default value
        /// until then. PlayerCreatedHandler, HostWishToDisconnectHandler and the ownership requests
        /// compare against it or send it.
        /// </summary>
        public ClientId MyId { get; private set; }
        /// <summary>
        /// Received together with MyId in the handshake response and sent back with it in
        /// ReplaceConnectionMsg when a secondary connection replaces the current one.
        /// </summary>
        private int m_MySecret;
        /// <summary>
        /// Searches the roster linearly for MyId. If this client's own entry has not arrived yet,
        /// FirstOrDefault yields a default pair, so the result is the default value of ClientInfo.
        /// </summary>
        public ClientInfo MyInfo { get { return m_AllClients.FirstOrDefault(kvp => kvp.Key == MyId).Value; } }

        /// <summary>
        /// Roster keyed by client id. ClientInfoUpdatedHandler inserts or overwrites entries and
        /// ClientInfoRemovedHandler drops them.
        /// </summary>
        private readonly Dictionary<ClientId, ClientInfo> m_AllClients = new Dictionary<ClientId, ClientInfo>();

        public IEnumerable<ClientInfo> Clients { get { return m_AllClients.Values; } }
        /// <summary>
        /// UpdSelectedCharsHandler replaces the whole dictionary reference, so code that holds the
        /// old instance does not see later updates.
        /// </summary>
        public Dictionary<PlayerId, PlayerCharacter> SelectedCharacters = new Dictionary<PlayerId, PlayerCharacter>();

        private readonly INetworkClient m_Client;
        private readonly PregameServiceLocator m_Locator;
        private readonly CmdHandler m_CmdHandler;
        private readonly RpcHandler m_RpcHandler;
        private readonly ClientObjectCreateHandler m_ObjectCreateHandler;
        private readonly RollbackHandler m_RollbackHandler;

        private readonly ClientConnectDirections m_Directions;

        /// <summary>
        /// Delete requests still waiting for a server answer, keyed by object UID. A key present
        /// here also makes both launder paths skip that object.
        /// </summary>
        private ResponseHandlerCollection<ObjectDeleteResult, KeyValueStorage.UID> m_DeleteResponseHandlers = new ResponseHandlerCollection<ObjectDeleteResult, KeyValueStorage.UID>();
        /// <summary>
        /// A single callback slot. RequestSaveLoadData overwrites it, and
        /// ResponseSaveLoadDataHandler resets it to a no-op after one use, so a second request made
        /// before the first answer replaces the first callback.
        /// </summary>
        private Action<KeyValueStorage.KVSSaveLoadData> m_SaveLoadDataCallback = saveLoad => { };

        /// <summary>
        /// Each event starts with a no-op subscriber, so the handlers below can raise events
        /// without a null check.
        /// </summary>
        public event Action<DisconnectReason> Disconnected = a => { };
        public event Action<ClientId, KeyValueStorage.KVSGameInfo> HandshakeResponse = (a, b) => { };
        public readonly string Username;
        public readonly string SecondaryUsername;

        public event Action<ClientInfo> InfoAssigned = info => { };
        public event Action<KeyValueStorage.UID, CSteamID> PlayerRemoved = (info, s) => { };

        public event Action<KeyValueStorage.UID> PlayerConnected = (uid) => { };
        public event Action<KeyValueStorage.UID> PlayerCreated = uid => { };

        public event Action<Dictionary<PlayerId, PlayerCharacter>> SelectedCharactersUpdated = chars => { };

        public event Action<bool> Paused = _ => { };

        /// <summary>
        /// Calls StoreUpdate on the schedule it was built with (period 0.1 initially). NetUpdate
        /// drives it, and UpdateStep reads and writes its Period.
        /// </summary>
        private readonly PeriodicUpdater m_StoreUpdated;

        /// <summary>
        /// Open transactions keyed by a random nonzero key from TryTransaction. An entry is removed
        /// on rejection or in FinishTransaction, and stays while granted.
        /// </summary>
        private Dictionary<ushort, Transaction> m_TransactionHandlers = new Dictionary<ushort, Transaction>();
        /// <summary>
        /// One-shot callbacks for RequestObjects, keyed by the ActionID echoed back in
        /// ResponseObjectsMsg.
        /// </summary>
        private Dictionary<ushort, Action<IEnumerable<ResponseObjectsMsg.ResponseObject>>> m_RequestObjectsHandlers = new Dictionary<ushort, Action<IEnumerable<ResponseObjectsMsg.ResponseObject>>>();

        /// <summary>
        /// Holds 60 delta-compression stat entries. Logging always writes to index 0, and
        /// StoreUpdate pushes a fresh entry on each tick while stats collection is on.
        /// </summary>
        public readonly CircularBuffer<ClientObjectDataStat> ObjectDataStats;

        #region Initialization

        /// <summary>
        /// The order matters here. The sub-handlers are created first because RegisterHandlers asks
        /// each of them to add its messages, and the network client is created last from the
        /// completed handler table.
        /// </summary>
        public Client(string username, string secondaryUsername, ClientConnectDirections directions, PregameServiceLocator locator)
        {
            m_Locator = locator;
            m_Directions = directions;
            m_CmdHandler = new CmdHandler(this);
            m_RpcHandler = new RpcHandler(this);
            m_ObjectCreateHandler = new ClientObjectCreateHandler(this);
            m_RollbackHandler = new RollbackHandler(this);

            var handlers = new NetworkMessageHandlers();




            m_StoreUpdated = new PeriodicUpdater(StoreUpdate, 0.1f);
            Username = username;
            SecondaryUsername = secondaryUsername;

            ObjectDataStats = new CircularBuffer<ClientObjectDataStat>(60);
            // Pushes an initial entry so ObjectDataStats[0] exists before the first StoreUpdate
            // tick or the first received object.
            ObjectDataStats.Push(new ClientObjectDataStat());

            RegisterHandlers(handlers);
            // Only logs the missing message types; construction continues either way.
            CheckRegisteredHandlers(handlers);
            m_Client = directions.CreateClient(handlers, locator);
            // The lambda reads this class's Disconnected event each time it fires, so subscribers
            // added after construction still receive transport disconnects.
            m_Client.Disconnected += r =>
            {
                Disconnected(r);
            };
        }

        /// <summary>
        /// Covers the session-level messages: handshake, roster, object change, delete, hide and
        /// authority updates, transactions, save and load, and pings. The four nested handlers then
        /// add their own message types to the same table.
        /// </summary>
        private void RegisterHandlers(NetworkMessageHandlers handlers)
        {
            handlers.RegisterHandler(MsgType.Connect, ConnectHandler);
            handlers.RegisterHandlerSafe(MsgType.Fragment, NetworkConnection.OnFragment);
            handlers.RegisterHandler((short)CustomMsgType.CompressedMessage, NetworkConnection.OnCompressedMessage);
            handlers.RegisterHandler((short)CustomMsgType.ConnectSecondary, ConnectSecondaryHandler);
            // The handshake reply arrives under HandshakeResponseMsg and goes to
            // AssignClientIdHandler, which records MyId and the secret.
            handlers.RegisterHandler((short)CustomMsgType.HandshakeResponseMsg, AssignClientIdHandler);
            handlers.RegisterHandler((short)CustomMsgType.ClientInfoUpdated, ClientInfoUpdatedHandler);
            handlers.RegisterHandler((short)CustomMsgType.ClientInfoRemoved, ClientInfoRemovedHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectDeleteResponse, ObjectDeleteResponseHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectDeleteUpdate, ObjectDeleteUpdateHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectHideUpdate, ObjectHideUpdateHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectChangeUpdate, ObjectChangeUpdateHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectChangeUpdateCompressed, ObjectChangedUpdateCompressedHandler);

            handlers.RegisterHandler((short)CustomMsgType.ObjectAuthorityUpdate, ObjectAuthorityUpdateHandler);
            handlers.RegisterHandler((short)CustomMsgType.ResponseSaveLoadData, ResponseSaveLoadDataHandler);

            handlers.RegisterHandler((short)CustomMsgType.ObjectResendRequest, ObjectResendRequestHandler);

            handlers.RegisterHandler((short)CustomMsgType.UpdSelectedChars, UpdSelectedCharsHandler);

            handlers.RegisterHandler((short)CustomMsgType.PlayerCreated, PlayerCreatedHandler);
            handlers.RegisterHandler((short)CustomMsgType.Ping, PingHandler);
            handlers.RegisterHandler((short)CustomMsgType.ObjectPutToSleep, ObjectPutToSleepHandler);
            handlers.RegisterHandler((short)CustomMsgType.UpdateGameInfo, UpdateGameInfoHandler);
            handlers.RegisterHandler((short)CustomMsgType.ResponseObjectsMsg, ResponseObjectsHandler);
            handlers.RegisterHandler((short)CustomMsgType.TransactionStartResponse, TransactionStartResponseHandler);

            handlers.RegisterHandler((short)CustomMsgType.HostWishToDisconnect, HostWishToDisconnectHandler);
            handlers.RegisterHandler((short)CustomMsgType.PlayerRemovedMsg, PlayerRemovedMsgHandler);
            handlers.RegisterHandler((short)CustomMsgType.KickPlayerMsg, KickPlayerHandler);
            handlers.RegisterHandler((short)CustomMsgType.SendSaveGameMsg, SaveGameHandler);

            m_CmdHandler.RegisterHandlers(handlers);
            m_RpcHandler.RegisterHandlers(handlers);
            m_ObjectCreateHandler.RegisterHandlers(handlers);
            m_RollbackHandler.RegisterHandlers(handlers);
        }

        /// <summary>
        /// Public pass-through that other code can use to add a handler to a table being built.
        /// </summary>
        public void RegisterHandler(NetworkMessageHandlers handlers, short msgType, NetworkMessageDelegate handler)
        {
            handlers.RegisterHandler(msgType, handler);
        }

        /// <summary>
        /// Builds one "type : description" line for each CustomMsgType entry that is marked as
        /// client-side and has no handler. The query is lazy and is evaluated by both Any and
        /// ToArray.
        /// </summary>
        private void CheckRegisteredHandlers(NetworkMessageHandlers handlers)
        {
            var messagesNotRegistered = CustomMsgType.AllTypes
                .Where(m => m.Client)
                .Where(m => !handlers.HasHandler(m.Type))
                .Select(m => m.Type + " : " + m.Description);
            if (messagesNotRegistered.Any())
            {
                Debug.LogError("Haven't registered messages on the client!\n"+ string.Join("\n", messagesNotRegistered.ToArray()));
            }
        }

        #endregion

        #region Control
        public bool Connected { get { return m_Client.IsConnected; } }

        /// <summary>
        /// Only the NetworkClientSteam transport has a lobby. Any other transport yields
        /// CSteamID(0).
        /// </summary>
        public CSteamID LobbyID
        {
            get
            {
                var iP2PClient = m_Client as NetworkClientSteam;

                return iP2PClient != null ? iP2PClient.LobbyID : new CSteamID(0);
            }
        }

        /// <summary>
        /// A fresh store is created each time the client starts while disconnected, wired to this
        /// client's command and RPC handlers, so no objects from a previous session carry over.
        /// </summary>
        public void Start()
        {
            if (!m_Client.IsConnected)
            {
                Debug.Log("Client starting...");
                Store = new KeyValueStorage.KVStoreSlave(ClientCmdHandler, ClientRpcHandler, m_Locator.DebugSettings);
                m_Directions.StartClient(m_Client);
            }
            else
            {
                Debug.LogWarning("Client already started");
            }
        }

        /// <summary>
        /// Does nothing when not connected. After a stop, Store is null and StoreUpdate skips
        /// sending.
        /// </summary>
        public void Stop(DisconnectReason reason)
        {
            if (m_Client.IsConnected)
            {
                m_Client.Disconnect(reason);
                Store = null;
            }
        }

        /// <summary>
        /// Incoming messages are processed first, then the periodic store tick runs in the same
        /// call.
        /// </summary>
        public void NetUpdate()
        {
            m_Client.Update();

            m_StoreUpdated.Update();
        }

        public Dictionary<short, MessageStat> MessageStats { get { return m_Client.MessageStats; } }
        #endregion

        #region Store update

        /// <summary>
        /// The nested handlers are exposed only through their interfaces. The store receives the
        /// first two in Start.
        /// </summary>
        public IClientCmdHandler ClientCmdHandler => m_CmdHandler;
        public IClientRpcHandler ClientRpcHandler => m_RpcHandler;
        public IClientObjectCreateHandler ObjectCreateHandler => m_ObjectCreateHandler;

        public KeyValueStorage.KVStoreSlave Store { get; private set; }
        public int ReservedUIDCount { get { return m_ObjectCreateHandler.ReservedUIDCount; } }

        public float UpdateStep { get { return m_StoreUpdated.Period; } set { m_StoreUpdated.Period = value; } }

        /// <summary>
        /// The set of dirty objects is cleared after the loop even for objects that were skipped
        /// (no authority, or a delete pending); such an object is only sent again once it lands in
        /// DirtyObjects again.
        /// </summary>
        private void StoreUpdate()
        {
            if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
            {
                ObjectDataStats.Push(new ClientObjectDataStat());
            }
            if (Store != null)
            {
                foreach (var obj in Store.DirtyObjects)
                {
                    StoreUpdateLaunder(obj);
                }
                Store.DirtyObjects.Clear();
            }
        }

        public string ConnectionInfo { get { return m_Client.GetConnectionInfo(); } }

        /// <summary>
        /// Each UID is resolved through Store.GetDataReadOnly. An unknown UID gives a null object,
        /// which LaunderObject ignores.
        /// </summary>
        public void LaunderObjects(IEnumerable<KeyValueStorage.UID> uids, bool force)
        {
            LaunderObjects(uids.Select(Store.GetDataReadOnly), force);
        }

        private void LaunderObjects(IEnumerable<KeyValueStorage.IKVObjectSlave> objects, bool force)
        {
            foreach (var obj in objects)
            {
                LaunderObject(obj, force);
            }
        }

        /// <summary>
        /// Used by the command handler and by SendRPC and SendRawRpc to push one receiver's pending
        /// state immediately.
        /// </summary>
        private void LaunderObject(KeyValueStorage.UID uid, bool force = false)
        {
            LaunderObject(Store.GetDataReadOnly(uid), force);
        }

        /// <summary>
        /// Sends one object to the server right away if it is dirty, not pending deletion, and
        /// under this client's authority. A non-authoritative dirty object is left as it is.
        /// </summary>
        private void LaunderObject(KeyValueStorage.IKVObjectSlave obj, bool force)
        {
            if (obj == null){
                return;
            }
            // ForceUpChange runs before the Dirty test, so a forced call reaches the remaining
            // checks based on the object's state after that call.
            if (force)
            {
                obj.ForceUpChange();
            }
            if (!obj.Dirty)
            {
                return;
            }
            //Если тайл удаляется, нет смысла заливать на него изменения
            if (m_DeleteResponseHandlers.ContainsKey(obj.UID))
            {
                return;
            }
            if (obj.Authority)
            {
                byte[] diff;
                // TryCompress builds a diff from OldData to Data. The checksum is taken over
                // OldData so the receiver can confirm its own copy matches the base before
                // applying the diff, as ObjectChangedUpdateCompressedHandler does.
                if (Server.Compressor.TryCompress(obj.OldData, obj.Data, out diff))
                {
                    var checksum = Checksum.Compute(obj.OldData);
                    m_Client.Send((short)CustomMsgType.ObjectChangeRequestCompressed, new ObjectChangeRequestCompressedMsg
                    {
                        UID = (uint)obj.UID, TileCode = obj.TileCode, Diff = diff, FormatVersion = obj.FormatVersion, Checksum = checksum
                    });
                    if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
                    {
                        // Logs the full data size next to the bytes actually sent, here the diff
                        // length.
                        ObjectDataStats[0].LogSend(obj.UID, obj.PrefabId, obj.Data.Length, diff.Length);
                    }
                }
                else
                {
                    // When no diff is produced, the full data goes out without a checksum, and
                    // both logged sizes are equal.
                    m_Client.Send((short)CustomMsgType.ObjectChangeRequest, new ObjectChangeRequestMsg { UID = (uint)obj.UID, TileCode = obj.TileCode, Data = obj.Data, FormatVersion = obj.FormatVersion});
                    if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
                    {
                        ObjectDataStats[0].LogSend(obj.UID, obj.PrefabId, obj.Data.Length, obj.Data.Length);
                    }
                }

                // The immediate path marks the object sent through the store, while the tick path
                // in StoreUpdateLaunder calls obj.Launder() directly.
                Store.LaunderObject(obj);
            }
        }

        /// <summary>
        /// Same rules as LaunderObject without the force option, used for each entry of
        /// Store.DirtyObjects on the periodic tick.
        /// </summary>
        private void StoreUpdateLaunder(KeyValueStorage.IKVObjectSlave obj)
        {
            if (obj == null){
                return;
            }
            if (!obj.Dirty)
            {
                return;
            }
            //Если тайл удаляется, нет смысла заливать на него изменения
            if (m_DeleteResponseHandlers.ContainsKey(obj.UID))
            {
                return;
            }
            if (obj.Authority)
            {
                byte[] diff;
                if (Server.Compressor.TryCompress(obj.OldData, obj.Data, out diff))
                {
                    var checksum = Checksum.Compute(obj.OldData);
                    m_Client.Send((short)CustomMsgType.ObjectChangeRequestCompressed, new ObjectChangeRequestCompressedMsg
                    {
                        UID = (uint)obj.UID,
                        TileCode = obj.TileCode,
                        Diff = diff,
                        FormatVersion = obj.FormatVersion,
                        Checksum = checksum
                    });
                    if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
                    {
                        ObjectDataStats[0].LogSend(obj.UID, obj.PrefabId, obj.Data.Length, diff.Length);
                    }
                }
                else
                {
                    m_Client.Send((short)CustomMsgType.ObjectChangeRequest, new ObjectChangeRequestMsg
                    {
                        UID = (uint)obj.UID,
                        TileCode = obj.TileCode,
                        Data = obj.Data,
                        FormatVersion = obj.FormatVersion
                    });
                    if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
                    {
                        ObjectDataStats[0].LogSend(obj.UID, obj.PrefabId, obj.Data.Length, obj.Data.Length);
                    }
                }

                obj.Launder();
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Runs when the transport reports a connection. It sends both usernames and the build
        /// version, and the server's HandshakeResponseMsg answers it.
        /// </summary>
        private void ConnectHandler(NetworkMessage netMsg)
        {
            Debug.Log("[CLIENT] Sending handshake...");
            var handshake = new ClientHandshakeMsg
            {
                PlayerId = Username,
                SecondaryPlayerId = SecondaryUsername,
                Version = TransportUtility.GetVersion(),
            };
            m_Client.Send((short)CustomMsgType.ClientHandshake, handshake);
        }

        /// <summary>
        /// Proves identity for a replacement connection with the id and secret from the earlier
        /// handshake. If this arrives before that handshake response, both values are still their
        /// defaults.
        /// </summary>
        private void ConnectSecondaryHandler(NetworkMessage netMsg)
        {
            Debug.Log("[CLIENT] Sending replace connection message...");
            var handshake = new ReplaceConnectionMsg
            {
                Id = MyId,
                Secret = m_MySecret
            };
            m_Client.Send((short)CustomMsgType.ReplaceConnection, handshake);
        }

        /// <summary>
        /// The id and secret are stored before AllowConnectionReplacement, so a ConnectSecondary
        /// request after this point can use them. HandshakeResponse is raised last with the game
        /// info.
        /// </summary>
        private void AssignClientIdHandler(NetworkMessage netMsg)
        {
            var handshakeResponse = netMsg.ReadMessage<HandshakeResponseMsg>();
            MyId = handshakeResponse.Id;
            m_MySecret = handshakeResponse.Secret;
            KeyValueStorage.KVSGameInfo gameInfo = handshakeResponse.GameInfo;
            m_Client.AllowConnectionReplacement();

            HandshakeResponse(MyId, gameInfo);
        }

        /// <summary>
        /// Adds the entry or overwrites it. InfoAssigned fires only when this client's own entry is
        /// first inserted, not on later updates, and not if the entry was inserted before MyId was
        /// assigned.
        /// </summary>
        private void ClientInfoUpdatedHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ClientInfoUpdatedMsg>();
            if (m_AllClients.ContainsKey(msg.Info.Id))
            {
                m_AllClients[msg.Info.Id] = msg.Info;
            }
            else
            {
                m_AllClients.Add(msg.Info.Id, msg.Info);
                if(msg.Info.Id == MyId)
                {
                    InfoAssigned(msg.Info);
                }
            }
        }

        /// <summary>
        /// Removing an id that is not in the roster leaves it unchanged.
        /// </summary>
        private void ClientInfoRemovedHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ClientInfoRemovedMsg>();
            m_AllClients.Remove(msg.Id);
        }

        private void ObjectDeleteUpdateHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectDeleteUpdateMsg>();
            Store.Delete((KeyValueStorage.UID)msg.UID);
        }

        /// <summary>
        /// This handler only ever sets visibility to false.
        /// </summary>
        private void ObjectHideUpdateHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectHideUpdateMsg>();
            Store.ChangeVisibility((KeyValueStorage.UID)msg.UID, false);
        }

        /// <summary>
        /// Full replacement of an object's data. Stats log the same length as both full and
        /// transferred size because nothing was compressed.
        /// </summary>
        private void ObjectChangeUpdateHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectChangeUpdateMsg>();
            Store.DownChange((KeyValueStorage.UID)msg.UID, msg.Data, msg.TileCode, msg.FormatVersion);
            if (m_Locator.DebugSettings.CollectDeltaCompressionStats)
            {
                ObjectDataStats[0].LogReceive((KeyValueStorage.UID)msg.UID, Store.GetDataReadOnly((KeyValueStorage.UID)msg.UID).PrefabId, msg.Data.Length, msg.Data.Length);
            }
        }

        /// <summary>
        /// Applies a diff sent by the server. The diff is only used if the checksum of the local
        /// data equals the sender's checksum of its base. On a mismatch, or any exception,
        /// including a null local object when its Data is read, a resend request asks for full
        /// data.
        /// </summary>
        private void ObjectChangedUpdateCompressedHandler(NetworkMessage netMsg)
        {
            using (new ProfilerSample("ObjectChangedUpdateCompressedHandler"))
            {
                bool needResend = false;

                ObjectChangedUpdateCompressedMsg msg = netMsg.ReadMessage<ObjectChangedUpdateCompressedMsg>();
                var localObject = Store.GetDataReadOnly((KeyValueStorage.UID)msg.UID);
                try
                {
                    // The checksum is computed from the local data before decompression, because
                    // the sender's checksum covers the data the diff was built against.
                    var localChecksum = Checksum.Compute(localObject.Data);
                    var data = Server.Compressor.Decompress(localObject.Data, msg.Diff);
                    if (Checksum.Equals(localChecksum, msg.Checksum))
                    {
                        Store.DownChange((KeyValueStorage.UID)msg.UID, data, msg.TileCode, msg.FormatVersion);
                    }
                    else
                        needResend = true;

                    if(m_Locator.DebugSettings.CollectDeltaCompressionStats)
                    {
                        ObjectDataStats[0].LogReceive((KeyValueStorage.UID)msg.UID, Store.GetDataReadOnly((KeyValueStorage.UID)msg.UID).PrefabId, data.Length, msg.Diff.Length);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    needResend = true;
                }
                if(needResend)
                {
                    // The peer replies to ObjectResendRequest with a full ObjectChangeRequest, as
                    // ObjectResendRequestHandler does on this side.
                    m_Client.Send((short)CustomMsgType.ObjectResendRequest, new ObjectResendRequest { UID = msg.UID});
                }
            }
        }

        /// <summary>
        /// Answers a resend request with the full local data of the object, or with nothing if this
        /// store does not know the UID.
        /// </summary>
        private void ObjectResendRequestHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectResendRequest>();
            var localObject = Store.GetDataReadOnly((KeyValueStorage.UID)msg.UID);
            if(localObject != null)
            {
                m_Client.Send((short)CustomMsgType.ObjectChangeRequest, new ObjectChangeRequestMsg
                {
                    UID = (uint)localObject.UID,
                    Data = localObject.Data,
                    FormatVersion = localObject.FormatVersion,
                    TileCode = localObject.TileCode
                });
            }
        }

        /// <summary>
        /// Authority decides whether the launder paths send this object's local changes.
        /// </summary>
        private void ObjectAuthorityUpdateHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectAuthorityUpdateMsg>();
            Store.ChangeAuthority((KeyValueStorage.UID)msg.UID, msg.Authority);
        }

        private void ResponseSaveLoadDataHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ResponseSaveLoadDataMsg>();
            // The callback runs first and is then reset, so a callback that calls
            // RequestSaveLoadData again has its new callback replaced by the no-op.
            m_SaveLoadDataCallback(msg.SaveLoadData);
            m_SaveLoadDataCallback = saveLoad => { };
        }

        private void ObjectDeleteResponseHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ObjectDeleteResponseMsg>();
            // Passes the result to the handlers that RequestDelete stored for this UID.
            m_DeleteResponseHandlers.InvokeHandler((KeyValueStorage.UID)msg.UID, msg.Result);
        }

        /// <summary>
        /// An unknown key is only logged. A grant leaves the transaction open until
        /// FinishTransaction, while a rejection resolves it and removes it here.
        /// </summary>
        private void TransactionStartResponseHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<TransactionStartResponseMsg>();
            if (!m_TransactionHandlers.ContainsKey(msg.Key))
            {
                Debug.LogError("Unknown transaction key: " + msg.Key);
                return;
            }

            if (msg.Success)
            {
                m_TransactionHandlers[msg.Key].Grant();
            }
            else
            {
                m_TransactionHandlers[msg.Key].Reject();
                m_TransactionHandlers.Remove(msg.Key);
            }
        }

        private void UpdSelectedCharsHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<UpdSelectedCharsMsg>();
            SelectedCharacters = msg.SelectedCharacters;
            // Subscribers get the new dictionary, which is the same instance now held in
            // SelectedCharacters.
            SelectedCharactersUpdated(SelectedCharacters);
        }

        /// <summary>
        /// PlayerCreated fires only when the new player belongs to this client, while
        /// PlayerConnected fires for every player, this client's included.
        /// </summary>
        private void PlayerCreatedHandler(NetworkMessage netMsg)
        {
            PlayerCreatedMsg msg = netMsg.ReadMessage<PlayerCreatedMsg>();

            if (MyId.Value == msg.ClientID)
            {
                PlayerCreated((KeyValueStorage.UID)msg.UID);
            }
            PlayerConnected((KeyValueStorage.UID)msg.UID);
        }

        /// <summary>
        /// Echoes the ping's SendTime back on the unreliable channel.
        /// </summary>
        private void PingHandler(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<PingMsg>();

            var pongMsg = new PongMsg();
            pongMsg.SendTime = message.SendTime;
            m_Client.SendByChannel((short)pongMsg.MsgType, pongMsg, Channel.Unreliable);
        }

        private void ObjectPutToSleepHandler(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<ObjectPutToSleepMsg>();
            // Removes the object with this UID from the map controller reached through the
            // locator.
            m_Locator.ObjectCreator.MapController.UnregisterMapObeject((KeyValueStorage.UID)message.UID);
        }

        private void UpdateGameInfoHandler(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<UpdateGameInfoMsg>();
            // Replaces the game info held by the object creator's locator with the server's copy.
            m_Locator.ObjectCreator.Locator.GameInfo = message.GameInfo;
        }

        private void PlayerRemovedMsgHandler(NetworkMessage netMsg)
        {
            PlayerRemovedMsg msg = netMsg.ReadMessage<PlayerRemovedMsg>();

            // Forwards the removed player's UID and Steam id to subscribers.
            PlayerRemoved(msg.PlayerUID, msg.PlayerSteamID);
        }

        private void ResponseObjectsHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ResponseObjectsMsg>();
            // An ActionID with no stored callback throws KeyNotFoundException. The entry is
            // removed only after the callback returns.
            m_RequestObjectsHandlers[msg.ActionID](msg.Objects);
            m_RequestObjectsHandlers.Remove(msg.ActionID);
        }

        /// <summary>
        /// The host itself does nothing here. Other clients look up the days-survived value stored
        /// under their own id before requesting save data.
        /// </summary>
        private void HostWishToDisconnectHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<HostWishToDisconnectMsg>();

            if (msg.HostClientID != MyId)
            {
                int daysSurvived = -1;
                msg.DaysSurvived.TryGetValue(MyId, out daysSurvived);

                // Once the save data arrives and SaveStore finishes, Disconnected is raised with
                // ServerDisconnected. The client is not stopped here.
                if(daysSurvived >= 0)
                    RequestSaveLoadData(saveLoad => new KeyValueStorage.KVSSaveLoad().SaveStore(saveLoad, () => Disconnected(DisconnectReason.ServerDisconnected)), daysSurvived, msg.Progress);
            }
        }

        /// <summary>
        /// Saves this client's data with the kick message's days and progress, then raises
        /// Disconnected with KickedByHost after SaveStore completes.
        /// </summary>
        private void KickPlayerHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<KickPlayerMsg>();

            RequestSaveLoadData(saveLoad => new KeyValueStorage.KVSSaveLoad().SaveStore(saveLoad, () => Disconnected(DisconnectReason.KickedByHost)), msg.DaysSurvived, msg.Progress);
        }

        private void SaveGameHandler(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<SaveGameMsg>();

            // The same save flow with no completion action, so the session continues.
            RequestSaveLoadData(saveLoad => new KeyValueStorage.KVSSaveLoad().SaveStore(saveLoad, null), msg.DaysSurvived, msg.Progress);
        }

        #endregion

        #region Gameplay

        /// <summary>
        /// Asks the server to make this client the permanent owner. Authority changes only when an
        /// ObjectAuthorityUpdate arrives.
        /// </summary>
        public void BecomeOwner(KeyValueStorage.UID obj)
        {
            m_Client.Send((short)CustomMsgType.ObjectAssignOwnerRequest, new ObjectAssignOwnerRequest { Object = obj, Owner = MyId });
        }

        public void SetTemporaryOwner(ClientId clientId, KeyValueStorage.UID obj)
        {
            m_Client.Send((short)CustomMsgType.ObjectAssignOwnerRequest, new ObjectAssignOwnerRequest { Object = obj, Owner = clientId, Temporary = true });
        }

        public void ReleaseTemporaryOwner(KeyValueStorage.UID obj)
        {
            // Releasing a temporary owner is a temporary assignment to ClientId.Invalid.
            SetTemporaryOwner(ClientId.Invalid, obj);
        }

        /// <summary>
        /// Only the first request for a UID sends a message. Later calls while it is pending only
        /// store another handler. Laundering of the object stops from this point.
        /// </summary>
        public void RequestDelete(KeyValueStorage.UID uid, Action<ObjectDeleteResult> responseHandler = null, bool force = false)
        {
            if (!m_DeleteResponseHandlers.ContainsKey(uid))
            {
                m_Client.Send((short)CustomMsgType.ObjectDeleteRequest, new ObjectDeleteRequestMsg { UID = (uint)uid, ForceDelete = force });
            }
            m_DeleteResponseHandlers.StoreHandler(uid, responseHandler);
        }

        public void LoadGameRequest()
        {
            m_Client.Send((short)CustomMsgType.LoadGameRequestMsg, new LoadGameRequest());
        }

        public void SendSaveGameForAllRequest(List<PlayerInfo> infos)
        {
            m_Client.Send((short)CustomMsgType.SaveGameForAllRequestMsg, new SaveGameForAllRequest { Infos = infos });
        }

        /// <summary>
        /// The message is sent before the callback is stored. Overlapping requests share the single
        /// slot, so only the latest callback runs.
        /// </summary>
        public void RequestSaveLoadData(Action<KeyValueStorage.KVSSaveLoadData> onResponse, int days, float progress)
        {
            m_Client.Send((short)CustomMsgType.RequestSaveLoadData, new RequestSaveLoadDataMsg() { DaysSurvived = days, Progress = progress});
            m_SaveLoadDataCallback = onResponse;
        }

        public void SendPlayerVisibilityUpdate()
        {
            m_Client.Send((short)CustomMsgType.PlayerVisibilityUpdate, new PlayerVisibilityUpdateMsg());
        }

        /// <summary>
        /// Runs at once when every object is known here and under this client's authority (an empty
        /// list passes this test), then force-launders them. Otherwise it asks the server, runs the
        /// action on a grant, and calls OnFailure on a rejection.
        /// </summary>
        public void TryTransactionSimple(IEnumerable<KeyValueStorage.UID> objects, Action transaction, Action OnFailure = null)
        {
            if (objects.All(uid => { var o = Store.GetDataReadOnly(uid); return o != null && o.Authority; }))
            {
                transaction();
                LaunderObjects(objects, true);
            }
            else
            {
                TryTransaction(objects, (key, success) =>
                {
                    if (success)
                    {
                        // The action is wrapped so that an exception in it still reaches
                        // FinishTransaction, which releases the server-side transaction.
                        try
                        {
                            transaction();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        FinishTransaction(key);
                    }
                    else
                    {
                        if (OnFailure != null)
                        {
                            OnFailure();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Registers the transaction before sending the request so that the server's response
        /// always finds it.
        /// </summary>
        public void TryTransaction(IEnumerable<KeyValueStorage.UID> objects, Action<ushort, bool> responseHandler)
        {
            ushort key;
            do {
                // The int overload of Random.Range excludes its upper bound, so keys run from 1 to
                // 65534. Key 0 never names a live transaction and is what Reject passes to the
                // handler.
                key = (ushort)UnityEngine.Random.Range(1, ushort.MaxValue);
            }
            while(m_TransactionHandlers.ContainsKey(key));

            m_TransactionHandlers.Add(key, new Transaction(key, responseHandler, objects, m_Locator));
            var msgObjects = new List<uint>();
            foreach (var obj in objects)
            {
                msgObjects.Add((uint)obj);
            }
            m_Client.Send((short)CustomMsgType.TransactionStartRequest, new TransactionStartRequestMsg{ Key = key, UIDs = msgObjects.ToArray()});
        }

        /// <summary>
        /// Force-launders the transaction's objects so their changes are sent before the finish
        /// request, then forgets the key. A key of 0 comes from a rejected transaction's callback,
        /// hence the separate error text.
        /// </summary>
        public void FinishTransaction(ushort key)
        {
            if (!m_TransactionHandlers.ContainsKey(key))
            {
                if(key == 0)
                {
                    Debug.LogError("Trying to finish a transaction that server didn't grant. Please call FinishTransaction only on granted transactions!");
                }
                else
                {
                    Debug.LogError("Trying to finish an absent transaction: " + key);
                }
                return;
            }
            LaunderObjects(m_TransactionHandlers[key].Objects, true);
            m_TransactionHandlers.Remove(key);
            m_Client.Send((short)CustomMsgType.TransactionFinishRequest, new TransactionFinishRequestMsg{ Key = key });
        }

        /// <summary>
        /// Keys run from 0 to 65534 and are redrawn until unused. The callback is stored before
        /// sending so that a fast reply finds it.
        /// </summary>
        public void RequestObjects(List<KeyValueStorage.UID> UIDs, Action<IEnumerable<ResponseObjectsMsg.ResponseObject>> resultAction)
        {
            ushort key = (ushort)UnityEngine.Random.Range(0, ushort.MaxValue);
            while (m_RequestObjectsHandlers.ContainsKey(key))
                key = (ushort)UnityEngine.Random.Range(0, ushort.MaxValue);
            m_RequestObjectsHandlers[key] = resultAction;
            this.SendMessage(new RequestObjectsMsg()
            {
                ObjectsUIDs = UIDs,
                ActionID = key
            });
        }

        /// <summary>
        /// Uses the message's own MsgType as the wire id, so callers need not pass it.
        /// </summary>
        public void SendMessage<T>(T msg) where T : CustomMsgBase
        {
            m_Client.Send((short)msg.MsgType, msg);
        }

        public void SendRollbackCommand<T>(T msg) where T : RollbackCommand
        {
            m_RollbackHandler.SendRollbackCommand(msg);
        }

        public void Pause(bool pause)
        {
            // Only raises the Paused event. Nothing here changes networking.
            Paused(pause);
        }

        /// <summary>
        /// Each transaction resolves once, from Attempted to Granted or to Rejected. A second grant
        /// or reject is logged and ignored. A grant passes the real key to the handler, while a
        /// rejection passes 0.
        /// </summary>
        private class Transaction
        {
            public enum State
            {
                Attempted,
                Granted,
                Rejected
            }

            public State CurrentState { get; private set; }
            /// <summary>
            /// Kept as the enumerable the caller passed in. FinishTransaction enumerates it again,
            /// so its contents at that moment are the ones laundered.
            /// </summary>
            public readonly IEnumerable<KeyValueStorage.UID> Objects;
            private readonly ushort m_Key;
            private readonly Action<ushort, bool> m_Handler;
            private readonly PregameServiceLocator m_Locator;

            public Transaction(ushort key, Action<ushort, bool> handler, IEnumerable<KeyValueStorage.UID> objects, PregameServiceLocator locator)
            {
                m_Key = key;
                m_Locator = locator;
                m_Handler = handler;
                Objects = objects;
                CurrentState = State.Attempted;
            }

            public void Grant()
            {
                if (CurrentState != State.Attempted)
                {
                    Debug.LogErrorFormat("Tried to grant resolved transaction, key {0}, state {1}", m_Key, CurrentState);
                    return;
                }

                CurrentState = State.Granted;
                m_Handler.Invoke(m_Key, true);
            }

            public void Reject()
            {
                if (CurrentState != State.Attempted)
                {
                    Debug.LogErrorFormat("Tried to reject resolved transaction, key {0}, state {1}", m_Key, CurrentState);
                    return;
                }

                CurrentState = State.Rejected;
                m_Handler.Invoke(0, false);
            }
        }


        public delegate void HashUpdateHandler(Dictionary<ushort, int> tileHashes, Dictionary<ushort, int> tileSizes, List<ushort> requiredTiles);

        #endregion

        #region Handler classes

        /// <summary>
        /// Base for the nested handlers: it holds the owning Client, and WrapHandler turns a typed
        /// callback into a delegate that deserializes TMsg from the raw message first.
        /// </summary>
        private abstract class ClientHandler
        {
            protected readonly Client Client;

            public abstract void RegisterHandlers(NetworkMessageHandlers handlers);

            public ClientHandler(Client client)
            {
                Client = client;
            }

            protected NetworkMessageDelegate WrapHandler<TMsg>(Action<TMsg> handler) where TMsg : MessageBase, new()
            {
                return netMsg =>
                {
                    TMsg msg = netMsg.ReadMessage<TMsg>();
                    handler.Invoke(msg);
                };
            }
        }

        /// <summary>
        /// Server-sent commands are tried on the local store and always answered with a CmdResponse
        /// keyed by CmdServerKey. Outgoing commands are applied locally when possible, otherwise
        /// sent.
        /// </summary>
        private class CmdHandler : ClientHandler, IClientCmdHandler
        {
            public CmdHandler(Client client) : base(client) {}

            public override void RegisterHandlers(NetworkMessageHandlers handlers)
            {
                RegisterCommand<ObjModelGetHitCmd>(handlers);
                RegisterCommand<ItemModelThrowCmd>(handlers);
                RegisterCommand<SpoilageControllerAllowToSpoilingCmd>(handlers);
                RegisterCommand<BagAddDropCmd>(handlers);
                RegisterCommand<BagDropLootCmd>(handlers);
                RegisterCommand<ActorAddEffectCmd>(handlers);
                RegisterCommand<InvEatResourceCmd>(handlers);
                RegisterCommand<InvAddScrapCmd>(handlers);
                RegisterCommand<SetCreatureOwnerUidCmd>(handlers);
                RegisterCommand<TameCmd>(handlers);
                RegisterCommand<BroadcasterRegisterCmd>(handlers);
                RegisterCommand<SetFollowerTargetCmd>(handlers);
                RegisterCommand<SetDataSatietyCmd>(handlers);
                RegisterCommand<ObjModelDieCmd>(handlers);
                RegisterCommand<BroadcasterRegisterCmd>(handlers);
                RegisterCommand<TerminalSetStateCmd>(handlers);
                RegisterCommand<NewTerminalSetStateCmd>(handlers);
                RegisterCommand<UsablePerformCmd>(handlers);
                RegisterCommand<UsablePerformWithItemCmd>(handlers);
                RegisterCommand<TerminalDisablePopupCmd>(handlers);
                RegisterCommand<ActivatableTerminalActivateCmd>(handlers);
                RegisterCommand<LockableTerminalSetLockCmd>(handlers);
                RegisterCommand<HubMusicButtonCmd>(handlers);
                RegisterCommand<S2GeneratorSetEntitiesCmd>(handlers);
                RegisterCommand<BigGatesTerminalOpenedCmd>(handlers);
                RegisterCommand<LauraSayCmd>(handlers);
                RegisterCommand<LauraSayTriggerCmd>(handlers);
                RegisterCommand<LauraEmergencyCmd>(handlers);
                RegisterCommand<LauraActivateTurretsCmd>(handlers);
                RegisterCommand<LauraEnergyBlockCmd>(handlers);
                RegisterCommand<LauraDeactivateCmd>(handlers);
                RegisterCommand<LauraEntryTriggerCmd>(handlers);
                RegisterCommand<LauraTurretEmptyCmd>(handlers);
                RegisterCommand<LauraTurretTriggerCmd>(handlers);
                RegisterCommand<GeneratorLightOnCmd>(handlers);
                RegisterCommand<EnemySpawnerAddEnemyCmd>(handlers);
                RegisterCommand<DarkMatterAlertCmd>(handlers);
                RegisterCommand<AchievCounterUpdatedCmd>(handlers);
                RegisterCommand<ObjModelHitCmd>(handlers);
                RegisterCommand<ObjModelThrowHitCmd>(handlers);
                RegisterCommand<AddAuraCmd>(handlers);
                RegisterCommand<RemoveAuraCmd>(handlers);
                RegisterCommand<ClearAurasCmd>(handlers);
                RegisterCommand<ActorActivateEffectCmd>(handlers);
                RegisterCommand<ActorRemoveEffectCmd>(handlers);
                RegisterCommand<SoundPlayCmd>(handlers);
                RegisterCommand<SoundStopCmd>(handlers);
                RegisterCommand<HubTurnOnCmd>(handlers);
                RegisterCommand<HubSetVisitedCmd>(handlers);
                RegisterCommand<VisualEffectPlayCmd>(handlers);
                RegisterCommand<OpenOrCloseBuildingCmd>(handlers);
                RegisterCommand<AddOrRemoveUserCmd>(handlers);
                RegisterCommand<ChangeCustomNameCmd>(handlers);
                RegisterCommand<LockBuildingCmd>(handlers);
                RegisterCommand<UpgradeBuildingCmd>(handlers);
                RegisterCommand<NotifyEventCmd>(handlers);
                RegisterCommand<OpenTileCmd>(handlers);
                RegisterCommand<RegisterOrUpdateMapObjectCmd>(handlers);
                RegisterCommand<UnregisterMapObjectCmd>(handlers);
                RegisterCommand<TrackMapObjectCmd>(handlers);
                RegisterCommand<ShowDeathPlaceIconCmd>(handlers);
                RegisterCommand<RegisterOrUpdateCustomMarkCmd>(handlers);
                RegisterCommand<BurnerSnuffOutCmd>(handlers);
                RegisterCommand<QuestItemUpdateCmd>(handlers);
                RegisterCommand<ForceChangeQuestStateCmd>(handlers);
                RegisterCommand<MedicalBedStateCmd>(handlers);
                RegisterCommand<NormalStateCmd>(handlers);
                RegisterCommand<SleepingStateCmd>(handlers);
                RegisterCommand<WakeUpCmd>(handlers);
                RegisterCommand<TinkeringStateCmd>(handlers);
                RegisterCommand<ScrapSourceBackMappingsCmd>(handlers);
                RegisterCommand<ScrapSourceInterruptSearchingCmd>(handlers);
                RegisterCommand<ItemRoastedCmd>(handlers);
                RegisterCommand<OpenWindowCmd>(handlers);
                RegisterCommand<CloseWindowCmd>(handlers);
                RegisterCommand<ResurrectCmd>(handlers);
                RegisterCommand<ShowSubtitlesCmd>(handlers);
                RegisterCommand<ThinkCmdMsg>(handlers);
                RegisterCommand<SendChatMessageCmd>(handlers);
                RegisterCommand<SetFollowerToCreatureCmd>(handlers);
                RegisterCommand<SetCreatureFriendlyFireCmd>(handlers);
                RegisterCommand<SetTransformCmd>(handlers);
                RegisterCommand<UpdateStationDataCmd>(handlers);
                RegisterCommand<TutorialCompleteStepCmd>(handlers);
                RegisterCommand<ShowFetchQuestBubblesCmd>(handlers);
                RegisterCommand<ActivateScottyCmd>(handlers);
                RegisterCommand<SendLastScottyActivateDate>(handlers);
                RegisterCommand<InvAddOrThrowCmd>(handlers);
                RegisterCommand<InvRemoveItemCmd>(handlers);
                RegisterCommand<FetchQuestTakeItemCmd>(handlers);
                RegisterCommand<ForceCompleteQuestCmd>(handlers);
                RegisterCommand<SetSurvivedDaysCmd>(handlers);
                RegisterCommand<ReturnToStartTileCmd>(handlers);
                RegisterCommand<RequestTinkeringStateCmd>(handlers);
                RegisterCommand<PerformAfterTinkeringCmd>(handlers);
                RegisterCommand<ItemPickupedNotifyCmd>(handlers);
                RegisterCommand<ActorAddOrRemoveHitEffectCmd>(handlers);
                RegisterCommand<VaultReleaseCmd>(handlers);
                RegisterCommand<InBuildingStateCmd>(handlers);
                RegisterCommand<Q14CarTerminalAddPassengerCmd>(handlers);
                RegisterCommand<Q14CarTerminalRemovePassengerCmd>(handlers);
                RegisterCommand<ChangeBuildingStateEnterPositionCmd>(handlers);
                RegisterCommand<Q17UpdatePeriscopeRotationCmd>(handlers);
                RegisterCommand<PeriscopeStateCmd>(handlers);
                RegisterCommand<ObjectExplodeCmd>(handlers);
                RegisterCommand<ObjectCookCmd>(handlers);
                RegisterCommand<NotifyTutorialCmd>(handlers);
                RegisterCommand<CreatureSetDestinationPointCmd>(handlers);
                RegisterCommand<LeverLoweredCmd>(handlers);
                RegisterCommand<TurretStateCmd>(handlers);
                RegisterCommand<TurretAttackCmd>(handlers);
                RegisterCommand<TurretSetSenderCmd>(handlers);
                RegisterCommand<SetTeleportPartActiveCmd>(handlers);
                RegisterCommand<PlayTeleporterFXCmd>(handlers);
                RegisterCommand<ChangePlayerEnviromentCmd>(handlers);
                RegisterCommand<SoundPlaySelectivelyCmd>(handlers);
                RegisterCommand<RemoteCommandCmd>(handlers);
                RegisterCommand<TrackQuestCmd>(handlers);
                RegisterCommand<CustomTextNotifyCmd>(handlers);
                RegisterCommand<PickupItemRequestCmd>(handlers);
                RegisterCommand<PickupItemResponseCmd>(handlers);
                RegisterCommand<El_Kostil_Ending_two_Rpc_Garbage_Rewёrk>(handlers);

            }

            /// <summary>
            /// A throwaway instance is built only to read the wire id that type reports.
            /// </summary>
            private void RegisterCommand<T>(NetworkMessageHandlers handlers) where T : CmdMsgBase, new() 
            {
                RegisterCommand<T>((short)(new T()).MsgType, handlers);
            }

            private void RegisterCommand<T>(short msgType, NetworkMessageHandlers handlers) where T : CmdMsgBase, new()
            {
                // The reply goes out whatever the result, so the server learns the outcome of
                // every command, and a successful command asking for ForceLaunder pushes the
                // receiver's data first.
                handlers.RegisterHandler(msgType, WrapHandler<T>(msg =>
                {
                    var result = Client.Store.TryReceiveCmd(msg);
                    if (result && msg.ForceLaunder)
                    {
                        Client.LaunderObject((KeyValueStorage.UID)msg.Receiver, true);
                    }
                    Client.m_Client.Send((short)CustomMsgType.CmdResponse, new CmdResponse() { CmdKey = msg.CmdServerKey, Result = result ? CmdResult.OK : CmdResult.Fail });
                }));
            }

            /// <summary>
            /// Raw commands carry bytes instead of a typed message. The msgType is captured in the
            /// closure so the store can interpret them, and any success force-launders the
            /// receiver.
            /// </summary>
            private void RegisterRawCommand(short msgType, NetworkMessageHandlers handlers)
            {
                handlers.RegisterHandler(msgType, WrapHandler<RawCmdMsg>(msg =>
                {
                    var result = Client.Store.TryReceiveRawCmd(msgType, msg.Cmd, msg.Receiver);
                    if (result)
                    {
                        Client.LaunderObject((KeyValueStorage.UID)msg.Receiver, true);
                    }
                    Client.m_Client.Send((short)CustomMsgType.CmdResponse, new CmdResponse() { CmdKey = msg.CmdServerKey, Result = result ? CmdResult.OK : CmdResult.Fail });
                }));
            }

            /// <summary>
            /// Short-circuit order: TryReceiveCmd is attempted only when the receiver exists here
            /// and this client has authority. If the receiver is missing, not held, or the store
            /// refuses the command, it goes to the server.
            /// </summary>
            public void SendCommand<T>(T cmd) where T : CmdMsgBase
            {
                var objectNeedLocal = Client.Store.GetDataReadOnly((KeyValueStorage.UID)cmd.Receiver);
                if (objectNeedLocal == null || !objectNeedLocal.Authority || !Client.Store.TryReceiveCmd(cmd))
                {
                    Client.m_Client.Send((short)cmd.MsgType, cmd);
                }
            }

            /// <summary>
            /// Raw commands are always sent and never tried locally.
            /// </summary>
            public void SendRawCommand(short msgType, byte[] cmd, uint receiver)
            {
                Client.m_Client.Send(msgType, new RawCmdMsg() { Receiver = receiver, Cmd = cmd });
            }
        }

        /// <summary>
        /// Creates objects either locally, using UIDs the server has reserved for this client, or
        /// through a server request whose answer carries the new UID.
        /// </summary>
        private class ClientObjectCreateHandler : ClientHandler, IClientObjectCreateHandler
        {
            private ResponseHandlerCollection<KeyValueStorage.UID> m_CreateResponseHandlers = new ResponseHandlerCollection<KeyValueStorage.UID>();
            private Queue<KeyValueStorage.UID> m_ReservedUIDs = new Queue<KeyValueStorage.UID>();
            public int ReservedUIDCount { get { return m_ReservedUIDs.Count; } }

            public ClientObjectCreateHandler(Client client) : base(client) { }

            public override void RegisterHandlers(NetworkMessageHandlers handlers)
            {
                handlers.RegisterHandler((short)CustomMsgType.ObjectCreateResponse, WrapHandler<ObjectCreateResponseMsg>(ObjectCreateResponseHandler));
                handlers.RegisterHandler((short)CustomMsgType.ObjectCreateUpdate, WrapHandler<ObjectCreateUpdateMsg>(ObjectCreateUpdateHandler));
                handlers.RegisterHandler((short)CustomMsgType.UIDReserve, WrapHandler<UIDReserveMsg>(UIDReserveHandler));
            }

            private void ObjectCreateResponseHandler(ObjectCreateResponseMsg msg)
            {
                // The RequestKey from StoreHandlerRandomKey routes the new UID to the caller's
                // handler.
                m_CreateResponseHandlers.InvokeHandler(msg.RequestKey, (KeyValueStorage.UID)msg.UID);
            }

            private void ObjectCreateUpdateHandler(ObjectCreateUpdateMsg msg)
            {
                // Authority, visibility, prefab and format all come from the server for each
                // create or resync.
                Client.Store.CreateOrResync((KeyValueStorage.UID)msg.UID, msg.TileCode, msg.Data, msg.Authority, msg.Visible, msg.PrefabId, msg.FormatVersion);
                
                if (Client.m_Locator.DebugSettings.CollectDeltaCompressionStats)
                {
                    Client.ObjectDataStats[0].LogReceive((KeyValueStorage.UID)msg.UID, msg.PrefabId, msg.Data.Length, msg.Data.Length);
                }
            }

            private void UIDReserveHandler(UIDReserveMsg msg)
            {
                // Appends the reserved range in order, and TryCreateWithDataLocal takes UIDs from
                // the front.
                foreach (var obj in msg.Range)
                {
                    m_ReservedUIDs.Enqueue(obj);
                }
            }

            public void RequestCreateWithPosition(string prefabId, Vector3 position, Quaternion rotation, bool local)
            {
                RequestCreateWithPosition(prefabId, position, rotation, null, local);
            }

            /// <summary>
            /// Serializes the position and rotation as a single NetTransformData entry and derives
            /// the tile code from the position.
            /// </summary>
            public void RequestCreateWithPosition(string prefabId, Vector3 position, Quaternion rotation, Action<KeyValueStorage.UID> responseHandler, bool local)
            {
                string prefabId1 = prefabId;
                byte[] numArray = NetObjects.NetData.SerializeObject(new List<NetObjects.NetData>()
                {
                    new NetObjects.NetTransformData() { Position = position, Rotation = rotation }
                });
                ushort code = TileTemplate.GetIndex(position).ToCode();
                RequestCreateWithData(prefabId1, numArray, code, responseHandler, local);
            }

            public void RequestCreateWithData(string prefabId, byte[] data, ushort tileCode, Action<KeyValueStorage.UID> responseHandler, bool local)
            {
                try
                {
                    NetObjects.NetData.TestDeserialize(data, KeyValueStorage.FormatVersion.v0_13_0);
                }
                catch { }
                KeyValueStorage.IKVObjectSlave obj;
                // The local path is used only when asked for and a reserved UID is available, and
                // then the handler runs synchronously. Otherwise the server path stores the
                // handler, even a null one, under a random key.
                if (local && TryCreateWithDataLocal(prefabId, tileCode, data, out obj))
                {
                    if (responseHandler != null)
                    {
                        responseHandler(obj.UID);
                    }
                }
                else
                {
                    var request = new ServerObjectCreateRequest
                    {
                        PrefabId = prefabId,
                        Data = data,
                        TileCode = tileCode,
                        RequestKey = m_CreateResponseHandlers.StoreHandlerRandomKey(responseHandler)
                    };

                    Client.SendMessage(request);
                }
            }

            /// <summary>
            /// Consumes one reserved UID, tells the server about the creation, and creates the
            /// object in the store right away with authority and visibility on. It returns false
            /// with a null object when no UID is reserved.
            /// </summary>
            public bool TryCreateWithDataLocal(string prefabId, ushort tileCode, byte[] data, out KeyValueStorage.IKVObjectSlave obj)
            {
                if (m_ReservedUIDs.Count > 0)
                {
                    var uid = m_ReservedUIDs.Dequeue();
                    var request = new ClientObjectCreateRequest(uid)
                    {
                        PrefabId = prefabId,
                        Data = data,
                        TileCode = tileCode
                    };

                    Client.SendMessage(request);
                    Client.Store.CreateOrResync(uid, request.TileCode, request.Data, authority: true, visible: true, prefabId: request.PrefabId, format: KeyValueStorage.FormatVersion.v0_12_10);
                    obj = Client.Store.GetDataReadOnly(uid);
                    return true;
                }
                obj = null;
                return false;
            }

            /// <summary>
            /// Returns null when no reserved UID is available.
            /// </summary>
            public KeyValueStorage.IKVObjectSlave CreateWithDataLocal(string prefabId, ushort tileCode, byte[] data)
            {
                KeyValueStorage.IKVObjectSlave result;
                TryCreateWithDataLocal(prefabId, tileCode, data, out result);
                return result;
            }

        }

        /// <summary>
        /// The sender applies a command locally first and remembers it until a reply arrives. The
        /// peer that receives the command checks it, replies with the outcome, and applies it. A
        /// failed reply makes the sender revert.
        /// </summary>
        public class RollbackHandler
        {
            private readonly Client m_Client;
            private Dictionary<uint, RollbackCommand> m_RollbackCommands = new Dictionary<uint, RollbackCommand>();

            public RollbackHandler(Client client)
            {
                m_Client = client;
            }

            public void SendRollbackCommand<T>(T msg) where T : RollbackCommand
            {
                do
                {
                    // Redrawn until the ID is not held by another outstanding command.
                    msg.ID = (uint)UnityEngine.Random.Range(0,uint.MaxValue);
                }
                while (m_RollbackCommands.ContainsKey(msg.ID));
                msg.Sender = m_Client.MyId;
                msg.Locator = m_Client.m_Locator.ObjectCreator.Locator;

                // A command that fails to apply locally is neither tracked nor sent.
                var success = msg.LocalApply();
                if (success)
                {
                    m_RollbackCommands.Add(msg.ID, msg);
                    m_Client.SendMessage(msg);
                }
            }

            private void RegisterRollback<T>(NetworkMessageHandlers handlers) where T : RollbackCommand, new()
            {
                // The reply goes to the original sender before RemoteApply runs, and RemoteApply
                // receives the same success value.
                handlers.RegisterHandler((short)(new T()).MsgType, netMsg =>
                {
                    var msg = netMsg.ReadMessage<T>();
                    msg.Locator = m_Client.m_Locator.ObjectCreator.Locator;
                    var success = msg.Check();
                    m_Client.SendMessage(new RollbackCommandReply { Success = success, Target = msg.Sender, ID = msg.ID, UID = msg.Receiver });
                    msg.RemoteApply(success);
                });
            }

            public void RegisterHandlers(NetworkMessageHandlers handlers)
            {
                handlers.RegisterHandler((short)CustomMsgType.RollbackReply, ReceiveRollbackReply);
                RegisterRollback<Player.PickupRollbackCmd>(handlers);
                RegisterRollback<PlayerBuildings.OpenBuildingRollbackCmd>(handlers);
            }

            public void ReceiveRollbackReply(NetworkMessage netMsg)
            {
                var msg = netMsg.ReadMessage<RollbackCommandReply>();
                // Only a failure for a command still tracked triggers Revert. The entry is removed
                // for every reply, and an unknown ID leaves the table as it is.
                if (!msg.Success && m_RollbackCommands.ContainsKey(msg.ID))
                {
                    m_RollbackCommands[msg.ID].Revert();
                }
                m_RollbackCommands.Remove(msg.ID);
            }
        }


        /// <summary>
        /// Incoming RPCs are handed to the store. An outgoing RPC can first push its receiver's
        /// pending state and run locally, then goes out on the requested channel.
        /// </summary>
        private class RpcHandler : ClientHandler, IClientRpcHandler
        {
            public RpcHandler(Client client) : base(client) { }

            public override void RegisterHandlers(NetworkMessageHandlers handlers)
            {
                RegisterRpc<ObjModelGetHitRpc>(handlers);
                RegisterRpc<ObjModelDeadChange>(handlers);
                RegisterRpc<CreatureSkillRpc>(handlers);
                RegisterRpc<SpeechRpcMsg>(handlers);
                RegisterRpc<SpeechRpcMsg>(handlers);
                RegisterRpc<DarkMatterSpecialOpenRpc>(handlers);
                RegisterRpc<DarkMatterSpecialErrorRpc>(handlers);
                RegisterRpc<GardenerPerformRpc>(handlers);
                RegisterRpc<UsablePerformRpc>(handlers);
                RegisterRpc<UsablePerformWithItemRpc>(handlers);
                RegisterRpc<TerminalPerformRpc>(handlers);
                RegisterRpc<LockableTerminalSetLockRpc>(handlers);
                RegisterRpc<NewTerminalVisualEnterRpc>(handlers);
                RegisterRpc<EmptyUsablePerformRpc>(handlers);
                RegisterRpc<NewTerminalVisualPerformRpc>(handlers);
                RegisterRpc<NewTerminalVisualPerformWithItemRpc>(handlers);
                RegisterRpc<NewTerminalVisualExitRpc>(handlers);
                RegisterRpc<NewTerminalShowPopupRpc>(handlers);
                RegisterRpc<LauraEmergencyRpc>(handlers);
                RegisterRpc<LauraDeactivateRpc>(handlers);
                RegisterRpc<LauraTurretShotRpc>(handlers);
                RegisterRpc<YetiSkillRpc>(handlers);
                RegisterRpc<YetiRoarRpc>(handlers);
                RegisterRpc<YetiCreateBlockRpc>(handlers);
                RegisterRpc<SoundPlayRpc>(handlers);
                RegisterRpc<SoundStopRpc>(handlers);
                RegisterRpc<VisualEffectPlayRpc>(handlers);
                RegisterRpc<GardenChangedRpc>(handlers);
                RegisterRpc<QuestItemUpdateRpc>(handlers);
                RegisterRpc<QuestStepCompleteRpc>(handlers);
                RegisterRpc<QuestStateChangeRpc>(handlers);
                RegisterRpc<GarbageRpc>(handlers);
                RegisterRpc<ItemRoastedRpc>(handlers);
                RegisterRpc<ActorAddEffectRpc>(handlers);
                RegisterRpc<ActorShowNotificationRpc>(handlers);
                RegisterRpc<ActorRemoveEffectRpc>(handlers);
                RegisterRpc<OpenWindowRpc>(handlers);
                RegisterRpc<CloseWindowRpc>(handlers);
                RegisterRpc<BuildingUpgradedRpc>(handlers);
                RegisterRpc<SetCanBeDomisticatedRpc>(handlers);
                RegisterRpc<ShowFetchQuestBubblesRpc>(handlers);
                RegisterRpc<CollisionEnterRpc>(handlers);
                RegisterRpc<WendigoTeleportingRpc>(handlers);
                RegisterRpc<WendigoAppearingEffectRpc>(handlers);
                RegisterRpc<ShowProjectileThrowingRpc>(handlers);
                RegisterRpc<SentinelVisualEffectRpc>(handlers);
                RegisterRpc<PlayTeleporterFXRpc>(handlers);
                RegisterRpc<ExplosiveMutantEffectRpc>(handlers);
                RegisterRpc<SoundPlaySelectivelyRpc>(handlers);
                RegisterRpc<SuitRpc>(handlers);
                RegisterRpc<PeopleCountedRpc>(handlers);

                // These updates arrive as raw byte RPCs. Each registration captures its msgType so
                // the store can tell them apart.
                RegisterRawRpc((short)CustomMsgType.NetTransformUpdate, handlers);
                RegisterRawRpc((short)CustomMsgType.AnimationStateUpdate, handlers);
                RegisterRawRpc((short)CustomMsgType.AnimationParametersUpdate, handlers);
                RegisterRawRpc((short)CustomMsgType.AnimationTriggerUpdate, handlers);
                RegisterRawRpc((short)CustomMsgType.AnimationResetTriggerUpdate, handlers);
                RegisterRawRpc((short)CustomMsgType.MapDeltaUpdateRpc, handlers);
            }

            private void RegisterRpc<T>(NetworkMessageHandlers handlers) where T : RpcMsgBase, new() 
            {
                RegisterRpc<T>((short)(new T()).MsgType, handlers);
            }

            private void RegisterRpc<T>(short msgType, NetworkMessageHandlers handlers) where T : RpcMsgBase, new()
            {
                handlers.RegisterHandler(msgType, WrapHandler<T>(rpc => Client.Store.ReceiveRpc(rpc)));
            }

            private void RegisterRawRpc(short msgType, NetworkMessageHandlers handlers)
            {
                handlers.RegisterHandler(msgType, WrapHandler<RawRpcMsg>(msg => Client.Store.ReceiveRawRpc(msgType, msg.Rpc, msg.Receiver)));
            }


            /// <summary>
            /// With forceLaunder on by default, the receiver's pending changes are sent before the
            /// RPC. With invokeLocally set, the store runs the RPC here before it is sent.
            /// </summary>
            public void SendRPC<T>(T rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) where T : RpcMsgBase
            {
                if (forceLaunder)
                {
                    Client.LaunderObject((KeyValueStorage.UID)rpc.Receiver, true);
                }
                if (invokeLocally)
                {
                    Client.Store.ReceiveRpc(rpc);
                }
                Client.m_Client.SendByChannel((short)rpc.MsgType, rpc, channel);
            }

            /// <summary>
            /// Same order as SendRPC, with the raw payload wrapped in a RawRpcMsg for sending.
            /// </summary>
            public void SendRawRpc(short msgType, byte[] rpc, uint receiver, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true)
            {
                if (forceLaunder)
                {
                    Client.LaunderObject((KeyValueStorage.UID)receiver, true);
                }
                if (invokeLocally)
                {
                    Client.Store.ReceiveRawRpc(msgType, rpc, receiver);
                }
                Client.m_Client.SendByChannel(msgType, new RawRpcMsg { Receiver = receiver, Rpc = rpc }, channel);
            }

        }



        #endregion
    }
}
