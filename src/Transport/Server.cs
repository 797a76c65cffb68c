/*
 * Routes network messages between connected clients and a shared key-value object store, acting as
 * the server side of a Unity networking transport. The constructor builds nested handler objects,
 * and each one registers its callbacks into one NetworkMessageHandlers table. That table is
 * checked against the server-side entries of CustomMsgType.AllTypes and then given to the
 * connection directions to create the transport server. Store events (observer added or removed,
 * change, delete, owner change, sleep, game info) are turned into messages for the clients
 * concerned. Incoming messages are tied to a known client through CheckMessage before any handler
 * runs. NetUpdate must be called repeatedly to replay stored commands, pump the transport, send
 * pings and drain queued create requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using Steamworks;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Networking;
using NewNetMsg;

namespace Transport {
    /// <summary>
    /// Transport-level server class.
    /// </summary>
    public class Server : IDisposable {
        /// <summary>
        /// Only a NetworkServerSteam transport has a lobby; any other transport yields a CSteamID
        /// built from 0.
        /// </summary>
        public CSteamID LobbyID { get {
                var s = m_Server as NetworkServerSteam;
                return s != null ? s.LobbyID : new CSteamID(0);
            }
        }

        private const int c_ObjectsPerUpdate = 10;
        /// <summary>
        /// Upper bound on how many of the store's deliverable commands CmdHandler.Update replays in
        /// one call; with 50 waiting, one call handles the first 20.
        /// </summary>
        private const int c_CmdQueuePerUpdate = 20;

        /// <summary>
        /// Assigned last in the constructor, after every handler has been registered, because the
        /// finished handler table is an input to CreateServer.
        /// </summary>
        private readonly INetworkServer m_Server;
        private readonly KVStoreMaster m_Store;
        private readonly ServerConnectionDirections m_Directions;
        private readonly PlayerSelector m_PlayerSelector;
        private readonly PregameServiceLocator m_Locator;
        private readonly ServerDirector m_ServerDirector;

        private readonly ObjectCreateHandler m_ObjectCreateHandler;
        private readonly ObjectChangeHandler m_ObjectChangeHandler;
        private readonly DatabaseDumpHandler m_DatabaseDumpHandler;
        private readonly CmdHandler m_CmdHandler;
        private readonly RpcHandler m_RpcHandler;
        private readonly TransactionHandler m_TransactionHandler;
        private readonly ConnectionHandler m_ConnectionHandler;
        private readonly RollbackHandler m_RollbackHandler;

        private readonly PeriodicUpdater m_PingUpdater;

        /// <summary>
        /// These three properties expose one collection owned by ConnectionHandler, through
        /// different read-only views.
        /// </summary>
        public IServerClientCollectionReadOnly ServerClientCollection { get { return m_ConnectionHandler.Clients; } }
        public IClientCollectionReadOnly ClientCollection { get { return m_ConnectionHandler.Clients; } }
        public IEnumerable<ServerClientInfo> Clients { get { return m_ConnectionHandler.Clients.Clients; } }
        public bool Listening { get; private set; }

        /// <summary>
        /// Filled only while DebugSettings.CollectObjectChangeRequests is on; see
        /// ObjectChangeHandler.HandleChange.
        /// </summary>
        public ObjectChangeRequestStats ObjectChangeRequstStats { get {return m_ObjectChangeHandler.RequestStats;} }

        /// <summary>
        /// Each event starts with an empty lambda, so raising it never needs a null check, even
        /// when nothing has subscribed.
        /// </summary>
        public event Action<ClientId, float> ClientPingChanged = (a, b) => {};
        public event Action<PlayerId> PlayerVisibilityUpdate = a => {};
        public event Action<DisconnectReason> Disconnected = a => {};

        /// <summary>
        /// Per message type count and serialized byte total, written only by SendMessage while
        /// DebugSettings.CollectServerNetStats is on. Each entry is read, updated and stored back
        /// under the same key.
        /// </summary>
        public readonly Dictionary<short, MessageStat> MessageStats = new Dictionary<short, MessageStat>();

        /// <summary>
        /// Cached for fast message size computation
        /// </summary>
        private readonly NetworkWriter m_CachedWriter = new NetworkWriter();

        /// <summary>
        /// Collaborators are stored first, then the handlers are built, store events are hooked,
        /// handlers are registered and checked, and the transport is created last. Each of those
        /// steps needs the ones before it.
        /// </summary>
        public Server(
            KVStoreMaster store,
            PlayerSelector playerSelector,
            ServerDirector director,
            ServerConnectionDirections directions,
            PregameServiceLocator locator) {
            
            // Every handler writes into this table; it must be complete before CreateServer
            // receives it.
            var handlersMustBeRegistered = new NetworkMessageHandlers();
            m_Directions = directions;
            m_Locator = locator;
            m_Store = store;
            m_PlayerSelector = playerSelector;

            // SendPing runs only through this updater, which DoUpdate advances on each NetUpdate.
            m_PingUpdater  = new PeriodicUpdater(SendPing, 5);
            m_ServerDirector = director;

            // Built before ObjectCreateHandler, whose constructor subscribes to
            // ServerClientCollection; that property reads m_ConnectionHandler.Clients and would
            // throw NullReferenceException if this field were still null.
            m_ConnectionHandler = new ConnectionHandler(this);
            m_ObjectCreateHandler = new ObjectCreateHandler(this);
            m_ObjectChangeHandler = new ObjectChangeHandler(this);
            m_DatabaseDumpHandler = new DatabaseDumpHandler(this);
            m_CmdHandler = new CmdHandler(this);
            m_RpcHandler = new RpcHandler(this);
            m_TransactionHandler = new TransactionHandler(this);
            m_RollbackHandler = new RollbackHandler(this);

            // Each subscription here has a matching removal in Dispose; add new store events in
            // both places.
            m_Store.ObjectDeleted += OnObjectDeleted;
            m_Store.ObjectChanged += OnObjectChanged;
            m_Store.ObjectTileIndexChanged += OnObjectTileIndexChanged;
            m_Store.ObjectObserverAdded += OnObjectObserverAdded;
            m_Store.ObjectObserverRemoved += OnObjectObserverRemoved;
            m_Store.ObjectOwnerChanged += OnObjectOwnerChanged;
            m_Store.ObjectPutToSleep += OnObjectPutToSleep;
            m_Store.GameInfoUpdated += OnGameInfoUpdated;

            // Registration comes before the check so the check sees every handler, including the
            // ones the nested handlers add.
            RegisterHandlers(handlersMustBeRegistered);
            // Only logs an error for server-side message types that have no handler; construction
            // carries on either way.
            CheckRegisteredHandlers(handlersMustBeRegistered);

            // The Disconnected lambda forwards the transport's reason to this class's own
            // Disconnected event.
            m_Server = directions.CreateServer(handlersMustBeRegistered, locator);
            m_Server.Disconnected += r => { Disconnected(r); };
        }

        /// <summary>
        /// Fills the shared table: transport-level fragment and compression handlers first, then
        /// each nested handler's set, then the handlers implemented directly on Server.
        /// </summary>
        private void RegisterHandlers(NetworkMessageHandlers handlers)
        {
            // every transport server must handle fragment and compressed messages
            handlers.RegisterHandlerSafe(UnityEngine.Networking.MsgType.Fragment, NetworkConnection.OnFragment);
            // Compressed messages are registered the same way as every other custom type, cast
            // from CustomMsgType to short.
            handlers.RegisterHandler((short)CustomMsgType.CompressedMessage, NetworkConnection.OnCompressedMessage);

            m_ObjectCreateHandler.RegisterHandlers(handlers);
            m_ObjectChangeHandler.RegisterHandlers(handlers);
            m_DatabaseDumpHandler.RegisterHandlers(handlers);
            m_CmdHandler.RegisterHandlers(handlers);
            m_RpcHandler.RegisterHandlers(handlers);
            m_TransactionHandler.RegisterHandlers(handlers);
            m_ConnectionHandler.RegisterHandlers(handlers);
            m_RollbackHandler.RegisterHandlers(handlers);

            // Pong carries back the SendTime from a PingMsg; see PongHandler.
            handlers.RegisterHandler((short)CustomMsgType.Pong, PongHandler);

            // Handlers from here on are methods of Server and go through CheckMessage themselves.
            handlers.RegisterHandler((short)CustomMsgType.CharacterSelected, CharacterSelectedHandler);
            handlers.RegisterHandler((short)CustomMsgType.CharacterCreateRequest, CharacterCreateHandler);
            handlers.RegisterHandler((short)CustomMsgType.PlayerVisibilityUpdate, PlayerVisibilityUpdateHandler);
            handlers.RegisterHandler((short)CustomMsgType.RequestObjectsMsg, RequestObjectsHandler);
            handlers.RegisterHandler((short)CustomMsgType.SaveGameForAllRequestMsg, SaveGameForAllRequestHandler);
            handlers.RegisterHandler((short)CustomMsgType.LoadGameRequestMsg, LoadGameRequestHandler);
        }

        /// <summary>
        /// Collects each server-side type from CustomMsgType.AllTypes that has no handler in the
        /// table and formats it as "type : description".
        /// </summary>
        private void CheckRegisteredHandlers(NetworkMessageHandlers handlers)
        {
            // The query is deferred, so Any and ToArray each enumerate it again; the result is
            // only built when an error is logged.
            var missingHandlerMessages = CustomMsgType.AllTypes
                .Where(m => m.Server)
                .Where(m => !handlers.HasHandler(m.Type))
                .Select(m => m.Type.ToString() + " : " + m.Description);

            if (missingHandlerMessages.Any())
            {
                Debug.LogError("[SERVER] Haven't registered messages on the server!\n" + string.Join("\n", missingHandlerMessages.ToArray()));
            }
        }

        /// <summary>
        /// Stop does nothing if the server is not listening, so Dispose after Stop is fine; the
        /// store unsubscription runs in both cases.
        /// </summary>
        public void Dispose() {
            Stop(DisconnectReason.UserInput);

            m_Store.ObjectDeleted -= OnObjectDeleted;
            m_Store.ObjectChanged -= OnObjectChanged;
            m_Store.ObjectTileIndexChanged -= OnObjectTileIndexChanged;
            m_Store.ObjectObserverAdded -= OnObjectObserverAdded;
            m_Store.ObjectObserverRemoved -= OnObjectObserverRemoved;
            m_Store.ObjectOwnerChanged -= OnObjectOwnerChanged;
            m_Store.ObjectPutToSleep -= OnObjectPutToSleep;
            m_Store.GameInfoUpdated -= OnGameInfoUpdated;
        }

        /// <summary>
        /// Sends the full object to a client that has just started observing it. Authority is true
        /// only when that client owns the object. Nothing is sent if the observer has no
        /// connection, because SendToClient returns false in that case.
        /// </summary>
        private void OnObjectObserverAdded(IKVObjectMaster obj, ClientId observer) {
            SendToClient(
                observer,
                new ObjectCreateUpdateMsg {
                    UID = (uint)obj.UID,
                    TileCode = obj.TileCode,
                    Data = obj.Data,
                    Authority = (obj.OwnerId == observer),
                    Visible = true,
                    PrefabId = obj.PrefabId,
                    FormatVersion = obj.FormatVersion
                },
                Channel.ReliableSequenced);
        }

        /// <summary>
        /// Stopping observation sends a hide message, not a delete; the object stays in the store.
        /// </summary>
        private void OnObjectObserverRemoved(IKVObjectMaster obj, ClientId observer) {
            SendToClient(
                observer,
                new ObjectHideUpdateMsg { UID = (uint)obj.UID },
                Channel.ReliableSequenced);
        }

        /// <summary>
        /// Deletes reach every observer, owner included, and only while listening.
        /// </summary>
        private void OnObjectDeleted(IKVObjectMaster obj) {
            if (Listening) {
                SendToObservers(
                    obj,
                    new ObjectDeleteUpdateMsg { UID = (uint)obj.UID },
                    Channel.ReliableSequenced);
            }
        }

        /// <summary>
        /// A tile move is handled as a data change; the old and new tile codes are not passed on,
        /// and the message carries the object's current TileCode.
        /// </summary>
        private void OnObjectTileIndexChanged(IKVObjectMaster obj, ushort oldTileCode, ushort newTileCode)
        {
            OnObjectChanged(obj);
        }

        /// <summary>
        /// Sends a change to every observer except the owner, who made it. A compressed diff
        /// between OldData and Data is sent when Compressor.TryCompress succeeds; otherwise the
        /// full data is sent.
        /// </summary>
        private void OnObjectChanged(IKVObjectMaster changed) {
            if (Listening) {
                byte[] diff;

                // A diff alone is not enough to rebuild the object, so a checksum of the base
                // (OldData) goes with it. The receiver can then tell whether its copy matches the
                // base before applying the diff, just as ObjectChangeRequestCompressedHandler does
                // on the server side.
                if (Compressor.TryCompress(changed.OldData, changed.Data, out diff))
                {
                    var checksum = Checksum.Compute(changed.OldData);
                    SendToObserversExceptOwner(
                        changed,
                        new ObjectChangedUpdateCompressedMsg
                        {
                            UID = (uint)changed.UID,
                            TileCode = changed.TileCode,
                            FormatVersion = changed.FormatVersion,
                            Diff = diff,
                            Checksum = checksum,
                        },
                        Channel.ReliableSequenced);
                }
                else
                {
                    SendToObserversExceptOwner(
                        changed,
                        new ObjectChangeUpdateMsg {
                            UID = (uint)changed.UID,
                            TileCode = changed.TileCode,
                            FormatVersion = changed.FormatVersion,
                            Data = changed.Data,
                        },
                        Channel.ReliableSequenced);
                }

                // Runs after either message kind has been sent, and only while listening.
                changed.Launder(changed.Observers);
            }
        }

        /// <summary>
        /// Tells both owners about a change of authority. Here conn.Send is called directly, so
        /// SendMessage's stats and exception handling are not used on this path.
        /// </summary>
        private void OnObjectOwnerChanged(IKVObjectMaster obj, ClientId oldOwner, ClientId newOwner) {
            // Equal owners produce no messages at all.
            if (oldOwner == newOwner) {
                Debug.Log("Owner doesn't change. Shouldnt send update auth msg");
                return;
            }

            // A missing connection, for example ClientId.Invalid or a client that has left, skips
            // that side only; the other owner is still told.
            var oldOwnerConnection = ServerClientCollection.GetConnection(oldOwner);
            if (oldOwnerConnection != null) {
                oldOwnerConnection.Send(
                    (short)CustomMsgType.ObjectAuthorityUpdate,
                    new ObjectAuthorityUpdateMsg
                    {
                        Authority = false,
                        UID = (uint)obj.UID
                    }
                );

                // The old owner also receives the server's full data so its copy matches the
                // authoritative state from now on.
                oldOwnerConnection.Send(
                    (short)CustomMsgType.ObjectChangeUpdate,
                    new ObjectChangeUpdateMsg {
                        UID = (uint)obj.UID,
                        TileCode = obj.TileCode,
                        FormatVersion = obj.FormatVersion,
                        Data = obj.Data,
                    }
                );
            }

            // The new owner gets only the authority flag; it is expected to hold the data already.
            var newOwnerConnection = ServerClientCollection.GetConnection(newOwner);
            if (newOwnerConnection != null) {
                newOwnerConnection.Send(
                    (short)CustomMsgType.ObjectAuthorityUpdate,
                    new ObjectAuthorityUpdateMsg
                    {
                        Authority = true,
                        UID = (uint)obj.UID
                    }
                );
            }
        }

        /// <summary>
        /// Goes to every connection, not only observers of the object.
        /// </summary>
        private void OnObjectPutToSleep(IKVObjectMaster obj)
        {
            Broadcast(new ObjectPutToSleepMsg() { UID = (uint)obj.UID });
        }

        private void OnGameInfoUpdated(KVSGameInfo info)
        {
            Broadcast(new UpdateGameInfoMsg { GameInfo = info });
        }

        /// <summary>
        /// Idempotent: the Listening check keeps a second Start from starting the transport again.
        /// </summary>
        public void Start() {
            if (!Listening) {
                Listening = true;
                m_Directions.StartServer(m_Server);
            }
        }

        /// <summary>
        /// Listening is cleared before Disconnect, so store events raised during shutdown no longer
        /// send deletes or changes.
        /// </summary>
        public void Stop(DisconnectReason reason) {
            if (Listening) {
                Listening = false;
                m_Server.Disconnect(reason);
            }
        }

        /// <summary>
        /// Order per call: replay stored commands, pump the transport, maybe ping, then process
        /// queued server create requests.
        /// </summary>
        public void NetUpdate() {
            DoUpdate();
            m_ObjectCreateHandler.Update();
        }

        private void DoUpdate() {
            m_CmdHandler.Update();
            m_Server.Update();
            m_PingUpdater.Update();
        }

        /// <summary>
        /// Pings every client on the unreliable channel; a lost ping just means no ping value is
        /// updated for that round.
        /// </summary>
        private void SendPing() {
            foreach(var x in m_ConnectionHandler.Clients.Clients) {
                // The timestamp is unscaled, so pausing or slowing game time does not change
                // measured latency.
                ClientId clientId = x.Id;

                SendToClient(
                    clientId,
                    new PingMsg { SendTime = Time.unscaledTime },
                    Channel.Unreliable);
            }
        }

        /// <summary>
        /// Broadcast to every connection, on the default reliable sequenced channel.
        /// </summary>
        public void SendPlayerRemoved(UID playerUID, CSteamID steamPlayerID)
        {
            Broadcast(
                new PlayerRemovedMsg {
                    PlayerUID = playerUID,
                    PlayerSteamID = steamPlayerID
                });
        }

        /// <summary>
        /// Tells every client which client now has the newly created player.
        /// </summary>
        public void SendClientPlayerCreated(ClientId client, UID playerUID)
        {
            Broadcast(
                new PlayerCreatedMsg {
                    UID = (uint)playerUID,
                    ClientID = client.Value
                }
            );
        }

        /// <summary>
        /// The dictionary goes out whole, with one survived-day count per client, plus one shared
        /// progress value.
        /// </summary>
        public void SendHostWishToDisconnect(ClientId hostClientID, Dictionary<ClientId, int> daysSurvived, float progress)
        {
            Broadcast(
                new HostWishToDisconnectMsg
                {
                    HostClientID = hostClientID,
                    DaysSurvived = daysSurvived,
                    Progress = progress
                }
            );
        }

        /// <summary>
        /// Sent only to the kicked client; false from SendToClient, when it has no connection, is
        /// ignored.
        /// </summary>
        public void KickPlayer(ClientId clientId, int daysSurvived, float progress)
        {
            SendToClient(
                clientId,
                new KickPlayerMsg() { DaysSurvived = daysSurvived, Progress = progress },
                Channel.ReliableSequenced);
        }
        public void SendSaveGame(ClientId clientId, int daysSurvived, float progress)
        {
            SendToClient(
                clientId,
                new SaveGameMsg() { DaysSurvived = daysSurvived, Progress = progress },
                Channel.ReliableSequenced);
        }

        /// <summary>
        /// Handler shape for messages whose payload is not read, such as disconnects.
        /// </summary>
        public delegate void EmptyMessageHandler(ServerClientInfo clientInfo);

        /// <summary>
        /// Handler shape for typed messages; TMsg needs a parameterless constructor so ReadMessage
        /// can build it.
        /// </summary>
        public delegate void MessageHandler<TMsg>(TMsg msg, ServerClientInfo clientInfo) where TMsg : MessageBase, new();
        /// <summary>
        /// Resolves the sending client from the connection and calls the handler only for known
        /// connections. Unknown ones are logged and dropped.
        /// </summary>
        public void CheckEmptyMessage(NetworkMessage netMsg, EmptyMessageHandler handler)
        {
            var clientInfo = ServerClientCollection.GetInfoByConnection(netMsg.conn);            
            if (clientInfo == null) {
                Debug.LogFormat(
                    "[SERVER] Unknown connection id: {0} (msgType = {1})",
                    netMsg.conn,
                    netMsg.msgType >= MsgType.Highest ? ((CustomMsgType)netMsg.msgType).ToString() : MsgType.MsgTypeToString(netMsg.msgType));
                return;
            }
            handler(clientInfo);
        }
        /// <summary>
        /// Same lookup as CheckEmptyMessage, but the payload is read only after the sender is
        /// known, so messages from unknown connections are never deserialized.
        /// </summary>
        private void CheckMessage<TMsg>(NetworkMessage netMsg, MessageHandler<TMsg> handler)
            where TMsg : MessageBase, new()
        {
            var clientInfo = ServerClientCollection.GetInfoByConnection(netMsg.conn);            
            if (clientInfo == null) {
                Debug.LogFormat(
                    "[SERVER] Unknown connection id: {0} (msgType = {1})",
                    netMsg.conn,
                    netMsg.msgType >= MsgType.Highest ? ((CustomMsgType)netMsg.msgType).ToString() : MsgType.MsgTypeToString(netMsg.msgType));
                return;
            }
            var msg = netMsg.ReadMessage<TMsg>();
            handler(msg, clientInfo);
        }

        /// <summary>
        /// Turns an echoed ping into a latency value for the ClientPingChanged event.
        /// </summary>
        private void PongHandler(NetworkMessage netMsg)
        {
            CheckMessage<PongMsg>(netMsg, (msg, info) =>
                {
                    // The current frame's delta is subtracted to discount time spent waiting for
                    // this frame. Example: sent at 10.00, handled at 10.25 with delta 0.05, gives
                    // 0.20; handled at 10.03 with the same delta gives -0.02, which is reported as
                    // 0.
                    var delta = Time.unscaledTime - msg.SendTime - Time.unscaledDeltaTime;
                    ClientPingChanged(info.Id, delta<0 ? 0 : delta);
                });
        }

        /// <summary>
        /// Selection is decided by PlayerSelector with the player id taken from the message. On
        /// success, every client receives the full current selection map, not only the change.
        /// </summary>
        private void CharacterSelectedHandler(NetworkMessage netMsg)
        {
            CheckMessage<CharacterSelectedMsg>(netMsg, (msg, info) =>
                {
                    var character = msg.Character;
                    var playerId = msg.PlayerId;
                    
                    if (m_PlayerSelector.TrySelectCharacter(playerId, character))
                    {
                        var selectedCharacters = new Dictionary<PlayerId, PlayerCharacter>();
                        foreach (var c in m_Store.SelectedCharacters)
                        {
                            selectedCharacters.Add(c.Key, c.Value.Character);
                        }

                        var updMsg = new UpdSelectedCharsMsg {
                                SelectedCharacters = selectedCharacters
                            };
                        Broadcast(updMsg);
                    }

                    // Logged whether or not the selection was accepted.
                    Debug.Log(string.Format("[SERVER] Client({0}) selected {1}", playerId, character));
                });
        }

        /// <summary>
        /// The request's Info is passed to PlayerSelector.CreatePlayer; nothing is sent back from
        /// here.
        /// </summary>
        private void CharacterCreateHandler(NetworkMessage netMsg)
        {
            CheckMessage<CharacterCreateRequestMsg>(netMsg, (msg, info) =>
                {
                    m_PlayerSelector.CreatePlayer(msg.Info);
                });
        }

        /// <summary>
        /// The message content is not consulted; the event fires once for each player of the
        /// sending connection.
        /// </summary>
        private void PlayerVisibilityUpdateHandler(NetworkMessage netMsg)
        {
            CheckMessage<PlayerVisibilityUpdateMsg>(netMsg, (msg, info) =>
                {
                    foreach (var playerID in info.Players)
                        PlayerVisibilityUpdate(playerID);
                });
        }

        /// <summary>
        /// Answers with the current data for the requested UIDs. UIDs the store lacks are skipped,
        /// so the reply can be shorter than the request or empty, and ActionID is echoed so the
        /// client can match reply to request.
        /// </summary>
        private void RequestObjectsHandler(NetworkMessage netMsg)
        {
            CheckMessage<RequestObjectsMsg>(netMsg, (msg, info) =>
                {
                    var objs = new List<ResponseObjectsMsg.ResponseObject>();
                    foreach (var requestUID in msg.ObjectsUIDs)
                    {
                        var obj = m_Store.GetDataReadOnly(requestUID);
                        if (obj == null)
                            continue;
                        objs.Add(
                            new ResponseObjectsMsg.ResponseObject
                            {
                                UID = (uint)obj.UID,
                                Data = obj.Data,
                                TileCode = obj.TileCode,
                                PrefabId = obj.PrefabId
                            });
                    }

                    SendToClient(info.Id,
                        new ResponseObjectsMsg
                        {
                            Objects = objs,
                            ActionID = msg.ActionID
                        },
                        Channel.ReliableSequenced);
                });
        }


        /// <summary>
        /// Restores data from the newest save with the current GameID: saves are ordered by
        /// LastWriteTime descending and the first is taken. If there is none, nothing happens.
        /// </summary>
        private void LoadGameRequestHandler(NetworkMessage netMsg)
        {
            CheckMessage<LoadGameRequest>(netMsg, (msg, info) =>
                {
                    KVSSaveLoad saveLoad = new KVSSaveLoad();
                    var gameData = saveLoad.GetSavedGames().Where(g => g.GameID == m_Store.GameInfo.GameID).OrderByDescending(g => g.LastWriteTime).FirstOrDefault();
                    if (gameData == null)
                        return;
                    // Only live objects whose UID appears in the save get their Data replaced;
                    // objects present in only one of the two sets are left as they are.
                    var objects = saveLoad.LoadStore(gameData);
                    foreach (var o in m_Store)
                    {
                        var liveObject = o as KVObject;
                        // If the loaded store is not an IEnumerable<KVObject>, the cast gives
                        // null, saved becomes null and that object is left unchanged.
                        var saved = (objects as IEnumerable<KVObject>)?.FirstOrDefault(savedObject => savedObject.UID == liveObject.UID);
                        if (saved != null)
                            liveObject.Data = saved.Data;
                    }
                });
        }

        /// <summary>
        /// Sends a SaveGameMsg to each listed client, with that player's survived days from
        /// DayNightControl and the one Progress value from the request.
        /// </summary>
        private void SaveGameForAllRequestHandler(NetworkMessage netMsg)
        {
            CheckMessage<SaveGameForAllRequest>(netMsg, (msg, info) =>
                {
                    foreach (var infoSave in msg.Infos)
                    {
                        SendSaveGame(infoSave.ClientId, m_Locator.ObjectCreator.DayNightControl.GetSurvivedDays(infoSave.PlayerUID), msg.Progress);
                    }
                });
        }



        /// <summary>
        /// Every outgoing message except the direct conn.Send calls passes through here. With stats
        /// on, the message is serialized once more into the cached writer only to measure its size;
        /// Position after writing from zero is the byte count.
        /// </summary>
        private bool SendMessage(NetworkConnection conn, short msgType, MessageBase msg, Channel channel = Channel.ReliableSequenced) {
            try {
                if (m_Locator.DebugSettings.CollectServerNetStats) {
                    MessageStat stat;
                    if (!MessageStats.TryGetValue(msgType, out stat))
                        stat = new MessageStat();
                    ++stat.Count;
                    m_CachedWriter.SeekZero();
                    msg.Serialize(m_CachedWriter);
                    stat.TotalSize += m_CachedWriter.Position;
                    MessageStats[msgType] = stat;
                }
                // The channel enum value is used directly as the transport's channel index.
                return conn.SendByChannel(msgType, msg, (int)channel);
            } catch(Exception e) {
                // Any exception, from stats or sending, takes down the whole transport with
                // InternalUnityError, not only this connection, and returns false.
                Debug.LogException(e);
                m_Server.Disconnect(DisconnectReason.InternalUnityError);
                return false;
            }
        }

        /// <summary>
        /// Always uses the default reliable sequenced channel; per-connection send results are
        /// ignored.
        /// </summary>
        private void Broadcast(CustomMsgBase msg) {
            foreach(var conn in ServerClientCollection.Connections) {
                SendMessage(conn, (short)msg.MsgType, msg);
            }
        }

        /// <summary>
        /// Used for changes, where the owner produced the data and needs no echo.
        /// </summary>
        private void SendToObserversExceptOwner(
            IKVObjectMaster obj,
            CustomMsgBase msg,
            Channel channel = Channel.ReliableSequenced) {
            foreach(var target in obj.Observers)
            {
                if (target != obj.OwnerId) SendToClient(target, msg, channel);
            }
        }

        private void SendToObservers(
            IKVObjectMaster obj,
            CustomMsgBase msg,
            Channel channel = Channel.ReliableSequenced) {
            foreach (var target in obj.Observers) {
                SendToClient(target, msg, channel);
            }
        }

        /// <summary>
        /// Takes the message type from the message itself.
        /// </summary>
        private bool SendToClient(
            ClientId client,
            CustomMsgBase msg,
            Channel channel = Channel.ReliableSequenced) {
            return SendToClient(client, (short)msg.MsgType, msg, channel);
        }

        /// <summary>
        /// Returns false without sending when the client has no connection, for example
        /// ClientId.Invalid or a client that has left.
        /// </summary>
        private bool SendToClient(
            ClientId client,
            short msgType,
            MessageBase msg,
            Channel channel = Channel.ReliableSequenced) {
            NetworkConnection conn;
            if (!ServerClientCollection.TryGetConnection(client, out conn)) {
                return false;
            }
            return SendMessage(conn, msgType, msg, channel);
        }


        /// <summary>
        /// Static and shared by every Server; it makes outgoing diffs in OnObjectChanged and undoes
        /// incoming ones in ObjectChangeRequestCompressedHandler.
        /// </summary>
        public static readonly Compressor Compressor = new SyntaxPrefixCompressor();

        /// <summary>
        /// Base for the nested handlers: each holds its Server and adds its message handlers to the
        /// shared table in RegisterHandlers.
        /// </summary>
        private abstract class ServerHandler {
            protected readonly Server Server;

            public delegate void MessageHandlerRegister(
                CustomMsgType msgType,
                NetworkMessageDelegate handler);

            public abstract void RegisterHandlers(
                NetworkMessageHandlers handlers);

            public ServerHandler(Server server) {
                Server = server;
            }

            /// <summary>
            /// Adapts a typed handler to the transport's delegate through CheckMessage, so wrapped
            /// handlers only ever see known clients and deserialized payloads.
            /// </summary>
            protected NetworkMessageDelegate WrapHandler<TMsg>(MessageHandler<TMsg> handler)
                where TMsg : MessageBase, new() {
                return netMsg => Server.CheckMessage(netMsg, handler);
            }
        }

        /// <summary>
        /// Relays commands from any client to the owner of the receiving object. It tracks each
        /// send with a random key until the owner answers, stores commands that fail, and replays
        /// stored commands a few per update.
        /// </summary>
        private class CmdHandler : ServerHandler {
            // there might be some obsolete commands we cannot deserialize as particular type; since we
            // store such commands in inventories and intend to deliver them with updates, we need some
            // clear way to deserialize any command and deliver it to a receiver (as if a player new of
            // them)
            // msgType -> deserializer
            private Dictionary<CustomMsgType, Action<byte[]>> m_SerializedCmdHandlers = new Dictionary<CustomMsgType, Action<byte[]>>();

            // hey we need to be sure that our server-sent commmand is delivered, and need something to
            // keep track of cmd ids of course. tho since ids are not expected to have any particular
            // meaning, we can just remember a few keys until player confirms them
            private ResponseHandlerCollection<CmdResult> m_CmdResultHandlers = new ResponseHandlerCollection<CmdResult>();

            public CmdHandler(Server server) : base(server) {
            }

            /// <summary>
            /// Each RegisterCommand call adds both a live network handler and a replay entry keyed
            /// by the type's message type; a type registered twice keeps the last replay entry.
            /// </summary>
            public override void RegisterHandlers(
                NetworkMessageHandlers handlers) {
                // register commands that client can distribute to others
                // object commands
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
                RegisterCommand<CloseWindowCmd>(handlers);
                RegisterCommand<OpenWindowCmd>(handlers);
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

                // server doesn't send missing response commands, but it's
                // waiting for response from client of acceptance of sent commands
                handlers.RegisterHandler((short)CustomMsgType.CmdResponse, WrapHandler<CmdResponse>(CmdResponseHandler));
            }

            /// <summary>
            /// Replays up to c_CmdQueuePerUpdate stored commands through the same path as live
            /// ones. The dictionary indexer throws KeyNotFoundException for a stored message type
            /// that was never registered.
            /// </summary>
            public void Update() {
                foreach(var serializedCmd in Server.m_Store.DeliverableCmds().Take(c_CmdQueuePerUpdate)) {
                    m_SerializedCmdHandlers[serializedCmd.MsgType](serializedCmd.Cmd);
                }
            }

            /// <summary>
            /// Runs the callback stored under the client's echoed key; for commands this calls
            /// cmdFailHandler on any result other than OK.
            /// </summary>
            private void CmdResponseHandler(CmdResponse msg, ServerClientInfo info) {
                m_CmdResultHandlers.InvokeHandler(msg.CmdKey, msg.Result);
            }

            /// <summary>
            /// Builds one cmdHandler that the live path and the replay path share. It finds the
            /// receiver object, attaches a result key, sends the command to the receiver's owner,
            /// and stores the command for later if the send or the owner's reply fails.
            /// </summary>
            private void RegisterCommand<T>(NetworkMessageHandlers handlers, CustomMsgType msgType)
                where T : MessageBase, ICmd, new() {
                Action<T> cmdHandler = cmd => {
                    var receiver = Server.m_Store.GetDataReadOnly(cmd.Receiver);

                    // Commands for unknown objects are logged and dropped; they are neither stored
                    // nor answered.
                    if (receiver == null) {
                        Debug.LogError("[SERVER] Received command " + msgType + " for an object I don't have: " + cmd.Receiver);
                        return;
                    }

                    // Stores the command under the receiver's UID, so it can come back later
                    // through DeliverableCmds and Update.
                    Action cmdFailHandler = () => {
                        var serializedCmdWriter = new NetworkWriter();
                        cmd.Serialize(serializedCmdWriter);
                        Server.m_Store.StoreCmd(
                            receiver.UID,
                            KVSerializedCmd.Create(msgType, cmd));
                    };

                    // The random key travels in CmdServerKey; the owner echoes it in CmdResponse,
                    // which leads to the stored callback.
                    cmd.CmdServerKey = m_CmdResultHandlers.StoreHandlerRandomKey(result => {
                            if (result != CmdResult.OK) {
                                cmdFailHandler();
                            }
                        });

                    // sending command does not actually guarantees it's eventual success, so we have to store
                    // command and publish now
                    if (!Server.SendToClient(receiver.OwnerId, (short)msgType, cmd)) {
                        // A failed send, such as when the owner has no connection, stores the
                        // command at once instead of waiting for a reply that cannot come.
                        cmdFailHandler();
                    }
                };

                handlers.RegisterHandler(
                    (short)msgType,
                    WrapHandler<T>((msg, info) => {
                        // a chat message is said by the player of the connection it came from, whatever
                        // sender the client wrote in it
                        var chat = msg as SendChatMessageCmd;
                        if (chat != null) {
                            // The first PlayerInfos entry with this connection's ClientId decides
                            // the sender; a connection with no player info has its chat message
                            // dropped.
                            var player = Server.m_ServerDirector.PlayerInfos.FirstOrDefault(i => i.ClientId == info.Id);
                            if (player == null) return;
                            chat.MessageData.Sender = player.PlayerUID;
                        }
                        cmdHandler(msg);
                    }));

                // deliverable commands and resend requests use universal form
                m_SerializedCmdHandlers[msgType] = serializedCmd => {
                    // Replay builds a fresh T and fills it from the stored bytes before it passes
                    // through cmdHandler like a live command.
                    var cmdToDeliver = new T();

                    var deserializeReader = new NetworkReader(serializedCmd);
                    cmdToDeliver.Deserialize(deserializeReader);

                    cmdHandler(cmdToDeliver);
                };
            }

            /// <summary>
            /// Registers a message type whose payload is carried as RawCmdMsg rather than a
            /// dedicated class.
            /// </summary>
            private void RegisterRawCommand(NetworkMessageHandlers handlers, CustomMsgType msgType) {
                RegisterCommand<RawCmdMsg>(handlers, msgType);
            }

            /// <summary>
            /// The message type is read from a throwaway instance of T.
            /// </summary>
            private void RegisterCommand<T>(NetworkMessageHandlers handlers)
                where T : CmdMsgBase, new() {
                RegisterCommand<T>(handlers, new T().MsgType);
            }
        }

        /// <summary>
        /// Owns the client collection and its lifecycle. A raw connect does nothing, a handshake
        /// adds the client, a replace request moves a client to a new connection, and a disconnect
        /// removes it and tells everyone.
        /// </summary>
        private class ConnectionHandler : ServerHandler {
            private readonly ServerClientCollection m_AllClients =
                new ServerClientCollection();
            public IServerClientCollectionReadOnly Clients
            { get { return m_AllClients; } }

            public ConnectionHandler(Server server) : base(server) {
            }

            public override void RegisterHandlers(NetworkMessageHandlers handlers) {
                handlers.RegisterHandler(UnityEngine.Networking.MsgType.Connect, ConnectHandler);
                handlers.RegisterHandler(UnityEngine.Networking.MsgType.Disconnect, DisconnectHandler);
                handlers.RegisterHandler((short)CustomMsgType.ReplaceConnection, ReplaceConnectionHandler);
                handlers.RegisterHandler((short)CustomMsgType.ClientHandshake, ClientHandshakeHandler);
            }

            private void ConnectHandler(NetworkMessage netMsg) {
                // do nothing: wait for explicit handshake
            }

            /// <summary>
            /// Only connections already known through a handshake are removed and announced.
            /// </summary>
            private void DisconnectHandler(NetworkMessage netMsg) {
                Server.CheckEmptyMessage(netMsg, info => {
                    Debug.LogFormat("[SERVER] Client disconnected: {0}", netMsg.conn.ToString());

                    m_AllClients.RemoveConnection(netMsg.conn);
                    // Broadcast after removal, so the leaving connection is not among the targets.
                    Server.Broadcast(new ClientInfoRemovedMsg { Id = info.Id });
                });
            }

            /// <summary>
            /// Not wrapped in CheckMessage, because the new connection is not yet known to the
            /// collection. The client proves its identity with the Secret it got in its handshake
            /// response.
            /// </summary>
            private void ReplaceConnectionHandler(NetworkMessage netMsg) {
                var msg = netMsg.ReadMessage<ReplaceConnectionMsg>();

                var oldConn = m_AllClients.GetConnection(msg.Id);

                // A client id with no current connection, or a rejected secret, drops the new
                // connection and keeps the old one.
                if (oldConn == null ||
                    !m_AllClients.TryReplaceConnection(msg.Id, netMsg.conn, msg.Secret)) {
                    Debug.LogError("[SERVER] Failed to replace connection for client " + msg.Id);
                    Server.m_Server.DropConnection(netMsg.conn);
                    return;
                }

                // The old connection is dropped only after the collection already points at the
                // new one.
                Server.m_Server.DropConnection(oldConn);
                Debug.LogFormat("[SERVER] Connection replaced for client {0} (connIds: {1} -> {2})", msg.Id, oldConn.connectionId, netMsg.conn.connectionId);
            }

            /// <summary>
            /// Admits a connection: exact version match, then a unique player id, then
            /// registration, reply and announcements.
            /// </summary>
            private void ClientHandshakeHandler(NetworkMessage netMsg) {
                var msg = netMsg.ReadMessage<ClientHandshakeMsg>();

                var version = TransportUtility.GetVersion();
                // Any version difference, older or newer, drops the connection.
                if (version != msg.Version) {
                    Debug.LogWarning("[SERVER] Got handshake with client who has version " + msg.Version +
                                     " while my version is " + version);
                    Server.m_Server.DropConnection(netMsg.conn);
                    return;
                }

                var playerId = new PlayerId(msg.PlayerId);
                // A player id already held by another connection is refused; the first connection
                // keeps it.
                if (m_AllClients.GetInfoByPlayer(playerId)!=null) {
                    Debug.Log("[SERVER] Got handshake with duplicate player id: "+(string)playerId);
                    Server.m_Server.DropConnection(netMsg.conn);
                    return;
                }

                var clientInfo = m_AllClients.AddConnection(netMsg.conn, new[] { playerId });


                Debug.Log("[SERVER] Got handshake; "+netMsg.conn.ToString());
                // Id and Secret are what the client needs later for ReplaceConnection; GameInfo is
                // the store's current value.
                netMsg.conn.Send(
                    (short)CustomMsgType.HandshakeResponseMsg,
                    new HandshakeResponseMsg {
                        Id = clientInfo.Id,
                        Secret = clientInfo.Secret,
                        GameInfo = this.Server.m_Store.GameInfo
                    });

                // Every connection receives the new client's info, the newcomer included.
                Server.Broadcast(new ClientInfoUpdatedMsg {
                        Info = clientInfo
                    });


                // If either the primary or the secondary player id already has a character, the
                // player is assigned straight away.
                if (Server.m_Store.SelectedCharacters.ContainsKey(playerId) ||
                    Server.m_Store.SelectedCharacters.ContainsKey((PlayerId)msg.SecondaryPlayerId))
                {
                    Server.m_PlayerSelector.AssignPlayer(playerId, (PlayerId)msg.SecondaryPlayerId);
                }
                else
                {
                    // Otherwise every client receives the current selection map so that choices
                    // can be made.
                    var selectedCharacters = new Dictionary<PlayerId, PlayerCharacter>();
                    foreach (var c in Server.m_Store.SelectedCharacters)
                    {
                        selectedCharacters.Add(c.Key, c.Value.Character);
                    }

                    var msgOut = new UpdSelectedCharsMsg {
                            SelectedCharacters = selectedCharacters
                        };
                    Server.Broadcast(msgOut);
                }

            }
        }

        /// <summary>
        /// Answers a client's request for save data.
        /// </summary>
        private class DatabaseDumpHandler : ServerHandler {
            /// <summary>
            /// Forwards every IEnumerator call to the wrapped task and keeps the id of the client
            /// it belongs to.
            /// </summary>
            private sealed class DatabaseResponseTask : System.Collections.IEnumerator {
                public readonly ClientId ClientId;
                private readonly System.Collections.IEnumerator m_Task;

                public DatabaseResponseTask(
                    ClientId clientId,
                    System.Collections.IEnumerator task) {
                    ClientId = clientId;
                    m_Task = task;
                }

                public object Current { get { return m_Task.Current; } }
                public bool MoveNext() { return m_Task.MoveNext(); }
                public void Reset() { m_Task.Reset(); }
            }

            public DatabaseDumpHandler(Server server) : base(server) {
            }

            public override void RegisterHandlers(
                NetworkMessageHandlers handlers) {
                handlers.RegisterHandler((short)CustomMsgType.RequestSaveLoadData, RequestSaveLoadDataHandler);
            }

            /// <summary>
            /// Builds save data for the first player of the requesting connection, so Players must
            /// not be empty. It is sent on the fragmented channel, which lets a payload larger than
            /// one packet through.
            /// </summary>
            private void RequestSaveLoadDataHandler(NetworkMessage netMsg) {
                Server.CheckMessage<RequestSaveLoadDataMsg>(netMsg, (msg, info) => {
                        Server.SendToClient(
                            info.Id,
                            (short)CustomMsgType.ResponseSaveLoadData,
                            new ResponseSaveLoadDataMsg {
                                SaveLoadData = Server.m_Store.GetSaveData((string)info.Players[0], msg.DaysSurvived, msg.Progress)
                            },
                            Channel.ReliableFragmentedSequenced
                            );
                    });
            }
        }

        /// <summary>
        /// Handles client requests that change, delete, re-own or resend existing objects.
        /// </summary>
        private class ObjectChangeHandler : ServerHandler {
            public readonly ObjectChangeRequestStats RequestStats;

            public ObjectChangeHandler(Server server) : base(server) {
                // Built in the constructor because the stats need the store, which Server assigns
                // before creating this handler.
                RequestStats = new ObjectChangeRequestStats(Server.m_Store);
            }

            public override void RegisterHandlers(
                NetworkMessageHandlers handlers) {
                handlers.RegisterHandler(
                    (short)CustomMsgType.ObjectAssignOwnerRequest,
                    WrapHandler<ObjectAssignOwnerRequest>(ObjectAssignOwnerRequestHandler)
                );
                handlers.RegisterHandler(
                    (short)CustomMsgType.ObjectDeleteRequest,
                    WrapHandler<ObjectDeleteRequestMsg>(ObjectDeleteRequestHandler));
                handlers.RegisterHandler(
                    (short)CustomMsgType.ObjectChangeRequest,
                    WrapHandler<ObjectChangeRequestMsg>(ObjectChangeRequestHandler));
                handlers.RegisterHandler((short)CustomMsgType.ObjectChangeRequestCompressed, WrapHandler<ObjectChangeRequestCompressedMsg>(ObjectChangeRequestCompressedHandler));
                handlers.RegisterHandler((short)CustomMsgType.ObjectResendRequest, WrapHandler<ObjectResendRequest>(ObjectResendRequestHandler));
            }

            /// <summary>
            /// Passes object, owner and the temporary flag as they are to
            /// ServerDirector.AssignManualOwner; no reply is sent from here.
            /// </summary>
            private void ObjectAssignOwnerRequestHandler(ObjectAssignOwnerRequest msg, ServerClientInfo info) {
                Server.m_ServerDirector.AssignManualOwner(msg.Object, msg.Owner, msg.Temporary);
            }

            /// <summary>
            /// Three outcomes: NoObject when the UID is unknown, OK when the sender owns the object
            /// or ForceDelete is set, and NoAuthority otherwise. The result always goes back to the
            /// sender.
            /// </summary>
            private void ObjectDeleteRequestHandler(ObjectDeleteRequestMsg msg, ServerClientInfo info) {
                var client = info.Id;
                ObjectDeleteResult result;

                if (!Server.m_Store.Contains(msg.UID)) {
                    result = ObjectDeleteResult.NoObject;
                } else if (Server.m_Store.GetDataReadOnly(msg.UID).OwnerId == client || msg.ForceDelete) {
	                Server.m_Store.Delete(msg.UID);
                    result = ObjectDeleteResult.OK;
                } else {
                    result = ObjectDeleteResult.NoAuthority;
                }

                info.Connection.Send(
                    (short)CustomMsgType.ObjectDeleteResponse,
                    new ObjectDeleteResponseMsg {
                        UID = msg.UID,
                        Result = result
                    });
            }

            /// <summary>
            /// Applies a diff from the object's owner. The diff is decompressed against the
            /// server's copy, and the checksum of that copy must equal the client's checksum of its
            /// own base. Otherwise the two copies differ and the client is asked to resend.
            /// </summary>
            private void ObjectChangeRequestCompressedHandler(ObjectChangeRequestCompressedMsg msg, ServerClientInfo info)
            {
                using (new ProfilerSample("ObjectChangeRequestCompressedHandler"))
                {
                    var client = info.Id;

                    bool resend = false;

                    var source = Server.m_Store.GetDataReadOnly(msg.UID);
                    if (source != null)
                    {
                        try
                        {
                            // Requests from non-owners are ignored without a reply; the return
                            // leaves the using block, so the profiler sample still ends.
                            if (source.OwnerId != client) return;

                            var data = source.Data;
                            var result = Server.Compressor.Decompress(data, msg.Diff);

                            // Matching checksums mean both sides applied the diff to the same
                            // bytes, so the decompressed result is the client's intended data.
                            if (Checksum.Equals(Checksum.Compute(data), msg.Checksum))
                            {
                                HandleChange(client, msg.UID, result, msg.TileCode, msg.FormatVersion);
                            }
                            else
                            {
                                resend = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            // A decompression or apply error is handled like a checksum mismatch:
                            // the client is asked to resend.
                            resend = true;
                        }

                        if (resend)
                        {
                            // Objects unknown to the store get no reply at all, only this resend
                            // request for known ones.
                            Server.SendToClient(client, new ObjectResendRequest { UID = msg.UID });
                        }
                    }
                }
            }

            /// <summary>
            /// Sends the server's full state of one object back to the asking client, with
            /// authority and visibility worked out for that client.
            /// </summary>
            private void ObjectResendRequestHandler(ObjectResendRequest msg, ServerClientInfo info)
            {
                var client = info.Id;
                var obj = Server.m_Store.GetDataReadOnly(msg.UID);

                if (obj != null)
                {
                    Server.SendToClient(
                        client,
                        new ObjectCreateUpdateMsg()
                        {
                            Authority = obj.OwnerId == client,
                            Visible = obj.Observers.Contains(client),
                            Data = obj.Data,
                            FormatVersion = obj.FormatVersion,
                            PrefabId = obj.PrefabId,
                            TileCode = obj.TileCode,
                            UID = (uint)obj.UID
                        });
                }
            }

            /// <summary>
            /// The uncompressed path needs no checksum and goes straight to HandleChange.
            /// </summary>
            private void ObjectChangeRequestHandler(ObjectChangeRequestMsg msg, ServerClientInfo info) {
                var client = info.Id;

                HandleChange(client, msg.UID, msg.Data, msg.TileCode, msg.FormatVersion);
            }

            /// <summary>
            /// Applies data and tile code to the store only when the sender is the object's owner;
            /// other senders are ignored. With the debug flag on, every request is counted,
            /// accepted or not.
            /// </summary>
            private void HandleChange(ClientId senderId, UID uid, byte[] data, ushort tileCode, FormatVersion format) {
                if (Server.m_Locator.DebugSettings.CollectObjectChangeRequests)
                    RequestStats.AddStat(senderId, uid);

                try
                {
                    // This local holds the stored object, not a client, despite its name.
                    var client = Server.m_Store.GetDataReadOnly(uid);

                    if (client == null)
                    {
                        Debug.LogErrorFormat("HandleChange: there is no data with uid {0}!", uid);
                        return;
                    }

                    var owner = client.OwnerId;

                    if (senderId == owner)
                    {
                        // Data is changed before the tile index; each is a separate store call.
                        Server.m_Store.Change(uid, data, format);
                        Server.m_Store.ChangeTileIndex(uid, tileCode);
                    }
                }
                catch (KeyNotFoundException)
                {
                    // After a KeyNotFoundException from the store, the sender gets the server's
                    // full object so its copy can resynchronize.
                    var obj = Server.m_Store.GetDataReadOnly(uid);
                    Server.SendToClient(
                        senderId,
                        new ObjectCreateUpdateMsg
                        {
                            UID = (uint)obj.UID,
                            TileCode = obj.TileCode,
                            Data = obj.Data,
                            FormatVersion = obj.FormatVersion,
                            Authority = obj.OwnerId == senderId,
                            Visible = obj.Observers.Contains(senderId)
                        },
                        Channel.ReliableSequenced);
                }
            }
        }

        /// <summary>
        /// Creates objects for two kinds of request. Client requests use UIDs from the client's
        /// reserved range and run at once. Server requests are queued and taken a few per frame;
        /// the store assigns their UID and they start with no owner.
        /// </summary>
        private class ObjectCreateHandler : ServerHandler, IServerObjectCreateHandler {
            // c# doesn't have trait-based polymorphism, so we have to flatten stuff into one message type,
            // otherwise we'll have tons of code dealing with object type erasure and re-establishing
            private struct CachedCreateRequest {
                public ObjectCreateRequest Msg;
                public ClientId SenderId;
            }

            /// <summary>
            /// The per-frame limit is read from DebugSettings.ServerCreatePerFrame through a
            /// lambda, so changing that setting takes effect without rebuilding the queue.
            /// </summary>
            private FrameLimitQueue<CachedCreateRequest> m_RequestQueue;

            /// <summary>
            /// Top-up rule: below RESERVED_MIN reserved UIDs, the client is brought back to
            /// RESERVED_PREFERRED. Example: 150 left reserves 850 more, a new client with 0 gets
            /// 1000, and 200 or more reserves nothing.
            /// </summary>
            public const int RESERVED_MIN = 200;
            private const int RESERVED_PREFERRED = 1000; //not more that 1000;

            public override void RegisterHandlers(NetworkMessageHandlers handlers) {
                handlers.RegisterHandler((short)CustomMsgType.ClientObjectCreateRequest,
                    WrapHandler<ClientObjectCreateRequest>(HandleRequest));
                handlers.RegisterHandler((short)CustomMsgType.ServerObjectCreateRequest,
                    WrapHandler<ServerObjectCreateRequest>(CacheRequest));
            }

            public ObjectCreateHandler(Server server) : base(server)
            {
                m_RequestQueue = new FrameLimitQueue<CachedCreateRequest>(
                    HandleCachedRequest,
                    () => Server.m_Locator.DebugSettings.ServerCreatePerFrame);
                // These subscriptions need ConnectionHandler to exist already, which the Server
                // constructor ensures by building it first.
                Server.ServerClientCollection.ClientAdded += OnClientAdded;
                Server.ServerClientCollection.ClientRemoved += OnClientRemoved;

            }

            /// <summary>
            /// A departing client's unused reserved UIDs are handed back to the store.
            /// </summary>
            private void OnClientRemoved(ClientInfo obj)
            {
                Server.m_Store.DumpReservedUIDs(obj.Id);
            }

            /// <summary>
            /// Each new client is offered a reserved UID range so it can create objects itself.
            /// </summary>
            private void OnClientAdded(ClientInfo obj)
            {
                CheckReservedUIDs(obj.Id);
            }

            private void CheckReservedUIDs(ClientId client)
            {
                var clientUIDs = Server.m_Store.ReservedUIDsCount(client);
                if (clientUIDs >= RESERVED_MIN)
                {
                    return;
                }

                var reservedCount = RESERVED_PREFERRED - clientUIDs;
                var range = Server.m_Store.ReserveUIDs(client, reservedCount);
                // The reserved range goes only to that client, on the reliable sequenced channel.
                Server.SendToClient(client, (short) CustomMsgType.UIDReserve, new UIDReserveMsg {Range = range}, Channel.ReliableSequenced);
            }


            public void Update() {
                m_RequestQueue.Update();
            }

            /// <summary>
            /// Server create requests are queued with their sender and run later in Update, which
            /// FrameLimitQueue limits per frame.
            /// </summary>
            private void CacheRequest(ObjectCreateRequest msg, ServerClientInfo info) {
                var client = info.Id;

                m_RequestQueue.Add(new CachedCreateRequest {
                    Msg = msg,
                    SenderId = client
                });
            }

            

            /// <summary>
            /// Visit picks HandleClientRequest or HandleServerRequest from the request's concrete
            /// type.
            /// </summary>
            private void HandleRequest(ObjectCreateRequest msg, ServerClientInfo info) {
                msg.Visit(this, info.Id);
            }

            private void HandleCachedRequest(CachedCreateRequest request) {
                request.Msg.Visit(this, request.SenderId);
            }

            /// <summary>
            /// Creates with the client's chosen UID and records the client in the store call. The
            /// reservation is checked after each create so the pool is refilled once it falls below
            /// RESERVED_MIN.
            /// </summary>
            public void HandleClientRequest(ClientObjectCreateRequest request, ClientId client) {
                Server.m_Store.ClientCreateWithData(request.UID, request.Data, request.TileCode, client, request.PrefabId, false);
                CheckReservedUIDs(client);
            }

            /// <summary>
            /// Server-side objects start with ClientId.Invalid as owner.
            /// </summary>
            public void HandleServerRequest(ServerObjectCreateRequest request, ClientId client) {
                var createdObject =
                    Server.m_Store.ServerCreateWithData(request.Data, request.TileCode, ClientId.Invalid, request.PrefabId, false);

                // A RequestKey of zero means the requester wants no reply; any other key is echoed
                // together with the new UID.
                if (request.RequestKey != 0) {
                    Server.SendToClient(
                        client,
                        (short)CustomMsgType.ObjectCreateResponse,
                        new ObjectCreateResponseMsg {
                            UID = (uint)createdObject.UID,
                            RequestKey = request.RequestKey
                        });
                }
            }
        }

        /// <summary>
        /// Relays rollback commands to the owner of the receiving object and passes replies on to
        /// their Target. It does not use CheckMessage, so payloads are read whatever the
        /// connection, and Sender and Target come from the message itself.
        /// </summary>
        public class RollbackHandler
        {
            private Server m_Server;

            public RollbackHandler(Server server)
            {
                m_Server = server;
            }

            public void RegisterHandlers(NetworkMessageHandlers handlers)
            {
                handlers.RegisterHandler((short)CustomMsgType.RollbackReply, RollbackReplyHandler);

                RegisterRollback<Player.PickupRollbackCmd>(handlers);
                RegisterRollback<PlayerBuildings.OpenBuildingRollbackCmd>(handlers);
            }

            private void RollbackReplyHandler(NetworkMessage netMsg)
            {
                var msg = netMsg.ReadMessage<RollbackCommandReply>();
                // The reply is sent to the message's Target as it stands, with no lookup of the
                // object.
                m_Server.SendToClient(msg.Target, msg);
            }

            /// <summary>
            /// The message type is read from a throwaway instance of T.
            /// </summary>
            private void RegisterRollback<T>(NetworkMessageHandlers handlers) where T: RollbackCommand, new()
            {
                handlers.RegisterHandler((short)new T().MsgType, netMsg =>
                {
                    var msg = netMsg.ReadMessage<T>();

                    var receiver = m_Server.m_Store.GetDataReadOnly(msg.Receiver);

                    if (receiver == null)
                    {
                        Debug.LogErrorFormat("Can't receive rollback command because there is no object with UID {0}", msg.Receiver);
                        // With no receiver object, the sender gets a failed reply carrying the
                        // same UID and ID, so it can match the reply to its pending command.
                        m_Server.SendToClient(msg.Sender, new RollbackCommandReply { UID = msg.Receiver, ID = msg.ID, Success = false, Target = msg.Sender });
                        return;
                    }
                    
                    m_Server.SendToClient(receiver.OwnerId, msg);
                });
            }
        }

        /// <summary>
        /// Relays RPCs from an object's owner to the object's other observers; the server does not
        /// act on them itself.
        /// </summary>
        private class RpcHandler : ServerHandler {
            public RpcHandler(Server server) : base(server) {
            }

            public override void RegisterHandlers(
                NetworkMessageHandlers handlers) {
                // Obj RPCs
                RegisterRpc<ObjModelGetHitRpc>(handlers);
                RegisterRpc<ObjModelDeadChange>(handlers);
                RegisterRpc<ObjModelGetHitRpc>(handlers);
                RegisterRpc<SpeechRpcMsg>(handlers);

                // Dark matter RPC
                RegisterRpc<DarkMatterSpecialOpenRpc>(handlers);
                RegisterRpc<DarkMatterSpecialErrorRpc>(handlers);

                // Gardener RPC
                RegisterRpc<GardenerPerformRpc>(handlers);

                // Terminal RPCs
                RegisterRpc<UsablePerformRpc>(handlers);
                RegisterRpc<UsablePerformWithItemRpc>(handlers);
                RegisterRpc<TerminalPerformRpc>(handlers);
                RegisterRpc<LockableTerminalSetLockRpc>(handlers);

                // New Terminal RPCs
                RegisterRpc<NewTerminalVisualEnterRpc>(handlers);
                RegisterRpc<EmptyUsablePerformRpc>(handlers);
                RegisterRpc<NewTerminalVisualPerformRpc>(handlers);
                RegisterRpc<NewTerminalVisualPerformWithItemRpc>(handlers);
                RegisterRpc<NewTerminalVisualExitRpc>(handlers);
                RegisterRpc<NewTerminalShowPopupRpc>(handlers);

                // Laura RPCs
                RegisterRpc<LauraEmergencyRpc>(handlers);
                RegisterRpc<LauraDeactivateRpc>(handlers);
                RegisterRpc<LauraTurretShotRpc>(handlers);

                // CreatureController RPCs
                RegisterRpc<CreatureSkillRpc>(handlers);

                // YetiCore RPCs
                RegisterRpc<YetiSkillRpc>(handlers);
                RegisterRpc<YetiRoarRpc>(handlers);
                RegisterRpc<YetiCreateBlockRpc>(handlers);

                RegisterRpc<SoundPlayRpc>(handlers);
                RegisterRpc<SoundStopRpc>(handlers);

                RegisterRpc<VisualEffectPlayRpc>(handlers);

                // GardenController RPCs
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

                // Raw RPCs are forwarded as RawRpcMsg under the given message type, without a
                // dedicated message class.
                RegisterRawRpc(handlers, CustomMsgType.NetTransformUpdate);
                RegisterRawRpc(handlers, CustomMsgType.AnimationStateUpdate);
                RegisterRawRpc(handlers, CustomMsgType.AnimationParametersUpdate);
                RegisterRawRpc(handlers, CustomMsgType.AnimationTriggerUpdate);
                RegisterRawRpc(handlers, CustomMsgType.AnimationResetTriggerUpdate);

                RegisterRawRpc(handlers, CustomMsgType.MapDeltaUpdateRpc);
            }

            /// <summary>
            /// RPCs for unknown objects are logged and dropped. Only the owner may send, and other
            /// senders are ignored without a log. The RPC is forwarded to every observer except the
            /// sender, on the default reliable sequenced channel.
            /// </summary>
            private void RegisterRpc<T>(NetworkMessageHandlers handlers, CustomMsgType msgType)
                where T : MessageBase, IAddressedMsg, new() {
                handlers.RegisterHandler((short)msgType,
                    WrapHandler<T>((rpc, info) => {
                        var receiver = Server.m_Store.GetDataReadOnly(rpc.Receiver);

                        if (receiver == null) {
                            Debug.LogError("[SERVER] Received RPC " + msgType + " for an object I don't have: " + rpc.Receiver);
                            return;
                        }

                        var sender = info.Id;

                        if (sender != receiver.OwnerId)
                            return;

                        foreach (var client in receiver.Observers) {
                            if (client != sender)
                                Server.SendToClient(client, (short)msgType, rpc);
                        }
                    }));
            }

            /// <summary>
            /// Lets one RawRpcMsg type serve several message ids.
            /// </summary>
            private void RegisterRawRpc(NetworkMessageHandlers handlers, CustomMsgType msgType) {
                RegisterRpc<RawRpcMsg>(handlers, msgType);
            }

            /// <summary>
            /// The message type is read from a throwaway instance of T.
            /// </summary>
            private void RegisterRpc<T>(NetworkMessageHandlers handlers)
                where T : RpcMsgBase, new() {
                RegisterRpc<T>(handlers, new T().MsgType);
            }
        }

        /// <summary>
        /// Starts and finishes transactions, identified by a client-chosen key, through
        /// ServerDirector.
        /// </summary>
        private class TransactionHandler : ServerHandler {
            public TransactionHandler(Server server) : base(server) {
            }

            public override void RegisterHandlers(
                NetworkMessageHandlers handlers) {
                handlers.RegisterHandler(
                    (short)CustomMsgType.TransactionStartRequest,
                    WrapHandler<TransactionStartRequestMsg>(TransactionStartRequestHandler));
                handlers.RegisterHandler(
                    (short)CustomMsgType.TransactionFinishRequest,
                    WrapHandler<TransactionFinishRequestMsg>(TransactionFinishRequestHandler));
            }

            /// <summary>
            /// Converts the uint UIDs to UID, asks the director to start the transaction for this
            /// client, and returns the key with the success flag.
            /// </summary>
            private void TransactionStartRequestHandler(TransactionStartRequestMsg msg, ServerClientInfo info) {
                var client = info.Id;
                var uids = new List<UID>();

                foreach (uint uid in msg.UIDs) {
                    uids.Add((UID)uid);
                }

                var success = Server.m_ServerDirector.TryStartTransaction(msg.Key, client, uids);

                Server.SendToClient(
                    client,
                    (short)CustomMsgType.TransactionStartResponse,
                    new TransactionStartResponseMsg {
                        Key = msg.Key,
                        Success = success
                    },
                    Channel.ReliableSequenced);
            }

            /// <summary>
            /// Finishing sends no reply; the director alone handles an unknown key.
            /// </summary>
            private void TransactionFinishRequestHandler(TransactionFinishRequestMsg msg, ServerClientInfo info) {
                Server.m_ServerDirector.FinishTransaction(msg.Key);
            }
        }
    }
}
