/*
 * Starts a networked game session and drives it every frame. A StartConfig object picks one of
 * three start paths: a new hosted game, a hosted game loaded from a save, or joining as a client.
 * The host paths build a ServerDirector and PlayerSelector, start the server, and then connect a
 * local Client to it. The client's handshake creates the ClientDirector and the object locator.
 * PlayerCreated starts a coroutine that waits until the local player is ready and then wires the
 * UI, lighting and day-count autosave. Disconnects raised by the client or the server director all
 * go through Disconnect, and the nested DebugUI reads this class's private state to draw network
 * statistics.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Transport;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

/// <summary>
/// Client, m_ServerDirector and m_ClientDirector stay null until their start path or the handshake
/// creates them, so the per-frame code in NetUpdate checks each one before use.
/// </summary>
public class NetManager : MonoBehaviour
{
    /// <summary>
    /// Created once by InitStats from the first INetStats passed in, and ticked at the end of each
    /// NetUpdate.
    /// </summary>
    private BytesSendCounter m_BytesSendCounter;

    /// <summary>
    /// Created only inside the client's HandshakeResponse handler, so it is null until the server
    /// has answered.
    /// </summary>
    private ClientDirector m_ClientDirector;
    /// <summary>
    /// Exists only after a host start and is set back to null by StopServer, which also makes
    /// Server and ServerActive report no server.
    /// </summary>
    private ServerDirector m_ServerDirector;

    /// <summary>
    /// Rebuilt on each host start and initialised only after the ServerDirector exists, because
    /// Init receives that director.
    /// </summary>
    private PlayerSelector m_PlayerSelector;

    /// <summary>
    /// Created in Awake; it is used both to read a save for StartHostLoad and for every save this
    /// class writes.
    /// </summary>
    private KVSSaveLoad m_SaveLoadManager;

    [SerializeField] private NetObjectCreator m_NetObjectCreator;
    [SerializeField] private World m_WorldInstance;
    [SerializeField] private BrandNewUI.PlayerUIRoot m_PlayerUIRoot;
    [SerializeField] private AthmosphereController m_LightingController;
    [SerializeField] private BrandNewUI.MappingController m_MappingController;
    [SerializeField] private PlayerSelectionController m_PlayerSelectionController;

    [SerializeField] private ChannelBufferOverflowTester m_ChannelBufferOverflowTester;

    /// <summary>
    /// Initialised in Awake with the pregame locator's debug settings; DebugUI draws its stats when
    /// DisplayCompressionStats is set.
    /// </summary>
    [SerializeField] private Compression m_Compression;

    [Header("Use this to able to play with this scene")]
    [SerializeField] private AutoInitMode m_AutoInit;

    private enum AutoInitMode
    {
        None,
        Host,
        Client,
    }

    /// <summary>
    /// Debug overlay on its own GameObject, with at most one live instance tracked by s_Instance.
    /// Each OnGUI pass draws only the sections whose flags are set in NetManager.GizmoSettings.
    /// </summary>
    public class DebugUI : MonoBehaviour
    {
        /// <summary>
        /// Console command whose Perform ignores its parameters and simply flips the overlay on or
        /// off.
        /// </summary>
        public class Command : ConsoleCommand
        {
            public Command(IConsole c) : base(c)
            {}

            public override string Description
            {
                get { return "debugui -- toggle debug ui"; }
            }

            public override void Perform(string[] param)
            {
                Toggle();
            }
        }

        /// <summary>
        /// Non-null while an overlay exists; Toggle uses it to choose between creating and
        /// destroying.
        /// </summary>
        private static DebugUI s_Instance;
        
        private NetManager m_NetManager;
        
        private GUIStyle m_Style;

        private PeriodicUpdater m_ServerDebugInfoUpdater;
        private ServerDirector.DebugInfo m_ServerDebugInfo;

        /// <summary>
        /// The first call creates the overlay and the next call destroys it. Unity's overloaded
        /// equality makes a destroyed component compare equal to null, so a third call creates a
        /// fresh overlay.
        /// </summary>
        public static void Toggle()
        {
            if (s_Instance == null)
            {
                s_Instance = new GameObject().AddComponent<DebugUI>();
            }
            else
            {
                Destroy(s_Instance.gameObject);
            }
        }

        /// <summary>
        /// The updater is built with period 0.33 and is ticked from OnDrawGizmos. The NetManager is
        /// looked up once here, so it must already exist when the overlay is created.
        /// </summary>
        private void Awake()
        {
            m_ServerDebugInfoUpdater = new PeriodicUpdater(UpdateServerDebugInfo, 0.33f);
            m_NetManager = FindObjectOfType<NetManager>();
            m_Style = new GUIStyle
            {
                fontSize = 12,
                normal =
                {
                    textColor = Color.red
                }
            };
        }

        private void OnGUI()
        {
            GUILayout.BeginVertical();

            DrawDebugGUI(m_Style);

            GUILayout.EndVertical();
        }

        /// <summary>
        /// The byte counter is always drawn. When GizmoSettings is null, meaning the creator or its
        /// locator is missing, the method returns early, so the flag sections and the reserved-UID
        /// line are skipped. Sections appear on screen in the order of the checks below.
        /// </summary>
        private void DrawDebugGUI(GUIStyle monoStyle)
        {
            DrawNetBytesCount();

            if (m_NetManager.GizmoSettings == null)
                return;

            if (m_NetManager.GizmoSettings.DisplayTransactions)
                DrawActiveTransactions(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayObjectChangeRequests)
                DrawObjectChangeRequests(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayLoadingProcess)
                DrawLoadingGUI(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayMasterStore)
                DrawMasterStore(monoStyle);

            if (m_NetManager.GizmoSettings.DisplaySlaveStore)
                DrawSlaveStore(monoStyle);
            
            if (m_NetManager.GizmoSettings.DisplayStoreNetStats)
                DrawStoreNetStats(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayCompressionStats)
                m_NetManager.m_Compression.DrawStats(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayDeltaCompressionStats)
                DrawCompressionStats(monoStyle);

            if (m_NetManager.GizmoSettings.DisplayClientNetStats)
                DrawNetStats(m_NetManager.Client.MessageStats, "CLIENT", monoStyle);

            if (m_NetManager.GizmoSettings.DisplayServerNetStats)
                DrawNetStats(m_NetManager.Server.MessageStats, "SERVER", monoStyle);

            if (m_NetManager.GizmoSettings.DisplayMappings)
                DrawMappings(monoStyle);

            GUILayout.Label(string.Format("Reserved UIDs: {0}", m_NetManager.Client.ReservedUIDCount));
        }

        private void DrawMappings(GUIStyle monoStyle)
        {
            // LocalPlayerServiceLocator is set only at the end of
            // InitLocalPlayerDependenciesCoroutine, so this section depends on the local player
            // having finished initialising.
            GUILayout.Label(m_NetManager.LocalPlayerServiceLocator.MappingController.DebugInfo, monoStyle);
        }

        private void DrawNetBytesCount()
        {
            // Total is divided by 1024 so the last figure reads in KB, while the three other
            // figures are shown as the counter reports them.
            GUILayout.Label(
                string.Format(
                    "BytesSend: during last second - {0}, average - {1}, RMS - {2}, total - {3}KB",
                    m_NetManager.m_BytesSendCounter.DuringLastWindow,
                    m_NetManager.m_BytesSendCounter.Average,
                    m_NetManager.m_BytesSendCounter.RMS,
                    m_NetManager.m_BytesSendCounter.Total / 1024));
        }

        /// <summary>
        /// Checks the same conditions that InitLocalPlayerDependenciesCoroutine waits on, in the
        /// same order, so the overlay shows which one is still holding up the local player setup.
        /// </summary>
        private string GetLocalPlayerDependenciesDebugString()
        {
            var builder = new StringBuilder();

            var playerBehaviour = m_NetManager.GetObject(m_NetManager.m_LocalPlayerUID) as Player;

            builder.AppendLine("Local player dependencies: ");
            builder.AppendLine("    Player created: " + (playerBehaviour != null));
            if (playerBehaviour != null)
            {
                builder.AppendLine("    Player enabled: " + playerBehaviour.isActiveAndEnabled);
                builder.AppendLine("    Player standing: " + playerBehaviour.Control.Standing);
                builder.AppendLine("    Player inventory UID valid: " + playerBehaviour.Inventory.UID.IsValid);
                builder.AppendLine("    Player inventory created: " + (m_NetManager.GetObject(playerBehaviour.Inventory.UID) != null));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only a process that is running the server has these request stats, so nothing is drawn
        /// on a pure client.
        /// </summary>
        private void DrawObjectChangeRequests(GUIStyle monoStyle)
        {
            if (m_NetManager.ServerActive)
                GUILayout.Label(m_NetManager.m_ServerDirector.Server.ObjectChangeRequstStats.ToString(), monoStyle);

            return;
        }

        /// <summary>
        /// Writes "none" after the header when there are no transactions; otherwise it writes the
        /// key, owner and object list for each transaction, indented under the header.
        /// </summary>
        private void DrawActiveTransactions(GUIStyle monoStyle)
        {
            if (m_NetManager.ServerActive)
            {
                var builder = new StringBuilder();
                builder.AppendLine("Active Transactions: " + (m_NetManager.m_ServerDirector.ActiveTransactions.Any() ? "" : "none"));

                foreach (var transactionInfo in m_NetManager.m_ServerDirector.ActiveTransactions)
                {
                    builder.AppendLine("    Key: " + transactionInfo.Key);
                    builder.AppendLine("    Owner: " + transactionInfo.Owner);
                    builder.AppendLine("    Objects: [" + string.Join(", ", transactionInfo.Objects.Select(x => x.ToString()).ToArray()) + "]");
                }

                GUILayout.Label(builder.ToString(), monoStyle);
            }
        }

        /// <summary>
        /// When global systems are not ready, lists the keys of those whose Identity is not Ready,
        /// one per line. The label then adds the creator's queue sizes, the client director's debug
        /// string and the local player dependency checklist.
        /// </summary>
        private void DrawLoadingGUI(GUIStyle monoStyle)
        {
            GUILayout.Label(
                (m_NetManager.m_NetObjectCreator.GlobalSystemsReady ? "Global systems ready" : "Global systems waiting: " + m_NetManager.m_NetObjectCreator.GlobalSystemsWaiting + "\n" + string.Join("\n", m_NetManager.m_NetObjectCreator.GlobalSystems.Where(kvp => !kvp.Value.Identity.Ready).Select(kvp => kvp.Key).ToArray())) +
                "\nObject queue size: " + m_NetManager.m_NetObjectCreator.ObjectQueueSize +
                "\nDestroy queue size:" + m_NetManager.m_NetObjectCreator.ObjectDestroyQueueSize +
                "\nObject count: " + m_NetManager.m_NetObjectCreator.ObjectCount +
                "\n" + m_NetManager.m_ClientDirector.DebugString +
                "\n" + GetLocalPlayerDependenciesDebugString(), monoStyle);
        }

        private void DrawServerDirector()
        {
            GUILayout.TextArea(m_NetManager.m_ServerDirector.GetDebugInfo());
        }

        /// <summary>
        /// One row per master store object, including its observer count and owner, which the
        /// client-side slave rows do not show.
        /// </summary>
        private void DrawMasterStore(GUIStyle monoStyle)
        {
            GUILayout.BeginVertical();
            GUILayout.Label("Master store: size: " + m_NetManager.m_ServerDirector.MasterStore.Count(), monoStyle);
            foreach (var kvObject in m_NetManager.m_ServerDirector.MasterStore)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(" Object: " + kvObject.PrefabId +
                                " UID: " + kvObject.UID +
                                " Observers: " + kvObject.Observers.Count() +
                                " Owner: " + kvObject.OwnerId +
                                " Tile code: " + kvObject.TileCode +
                                " Tile index: " + kvObject.TileIndex, monoStyle);
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws one row per object in the client's store. The method checks the DisplaySlaveStore
        /// flag itself as well as relying on the caller's check.
        /// </summary>
        private void DrawSlaveStore(GUIStyle monoStyle)
        {
            if (m_NetManager.GizmoSettings != null && m_NetManager.GizmoSettings.DisplaySlaveStore)
            {
                GUILayout.BeginVertical();
                GUILayout.Label("Slave store: size: " + m_NetManager.Client.Store.Count(), monoStyle);
                foreach (var kvObject in m_NetManager.Client.Store)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(" Object: " + kvObject.PrefabId +
                                    " UID: " + kvObject.UID +
                                    " Tile code: " + kvObject.TileCode +
                                    " Tile index: " + kvObject.TileIndex, monoStyle);
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Averages are the summed sizes divided by the number of objects, and ratios are raw over
        /// compressed. Example: raw 1200 and compressed 400 over 4 objects gives 300, 100 and a
        /// ratio of 3. The divisions are done in float, so zero counts produce Infinity or NaN
        /// instead of throwing.
        /// </summary>
        private void DrawCompressionStats(GUIStyle monoStyle)
        {
            var objCount = m_NetManager.Client.ObjectDataStats.Size;
            var stats = ClientObjectDataStat.Sum(m_NetManager.Client.ObjectDataStats);

            // Column 0 is a 40-wide label, then two groups of right-aligned size and ratio
            // columns. Two header rows are written before the single TOTAL row.
            var format = "{0, 40} | {1, 12} {2, 12} {3, 8} | {4, 12} {5, 12} {6, 8} |\n";
            var builder = new StringBuilder();
            builder.AppendFormat(
                format,
                "",
                "",
                "SENT",
                "",
                "",
                "RECEIVED",
                "");
            builder.AppendFormat(
                format,
                "",
                "Raw",
                "Compressed",
                "Ratio",
                "Raw",
                "Compressed",
                "Ratio");

            builder.AppendFormat(
                format,
                "TOTAL",
                stats.RawSizeSend / (float)objCount,
                stats.CompSizeSend / (float)objCount,
                stats.RawSizeSend / (float)stats.CompSizeSend,
                stats.RawSizeReceive / (float)objCount,
                stats.CompSizeReceive / (float)objCount,
                stats.RawSizeReceive / (float)stats.CompSizeReceive);

            GUILayout.TextArea(builder.ToString(), monoStyle);
        }

        /// <summary>
        /// Keeps the 10 message types with the largest TotalSize, largest first, and prints each
        /// key cast to CustomMsgType as its name. The average is TotalSize / Count; for example,
        /// 5000 bytes over 20 messages shows 250.
        /// </summary>
        private void DrawNetStats(Dictionary<short, MessageStat> stats, string label, GUIStyle monoStyle)
        {
            var top10 = stats.OrderByDescending(m => m.Value.TotalSize).Take(10);

            var format = "{0, 40} | {1, 12} | {2, 12} | {3, 12}\n";
            var builder = new StringBuilder();
            builder.AppendFormat(
                format,
                "",
                label,
                "",
                "");
            builder.AppendFormat(
                format,
                "MESSAGE NAME",
                "COUNT",
                "TOTAL SIZE",
                "AVG SIZE");

            foreach (var pair in top10)
                builder.AppendFormat(
                    format,
                    ((CustomMsgType)pair.Key).ToString(),
                    pair.Value.Count,
                    pair.Value.TotalSize,
                    pair.Value.TotalSize / pair.Value.Count);

            GUILayout.TextArea(builder.ToString(), monoStyle);
        }

        /// <summary>
        /// Each client store object's last N updates are gathered, with N taken from
        /// GizmoSettings.LastUpdateStats. These are summed across all objects and then passed to
        /// Divide with N. The per-prefab section applies the same sum and Divide to each prefab
        /// group.
        /// </summary>
        private void DrawStoreNetStats(GUIStyle monoStyle)
        {
            var format = "{0, 40} {1, 12} {2, 12}\n";

            var builder = new StringBuilder();

            // Select is deferred, so this query runs again, and LastUpdates is called again, each
            // time it is enumerated: once for the overall sum and once for the prefab grouping.
            var statsByObject = m_NetManager.Client.Store.Select(obj => new KeyValuePair<IKVObjectSlave, IEnumerable<KVObjectSlaveStat>>(obj, obj.LastUpdates(m_NetManager.GizmoSettings.LastUpdateStats)));
            var avgStats = KVObjectSlaveStat.Sum(statsByObject.SelectMany(kvp => kvp.Value));
            avgStats.Divide(m_NetManager.GizmoSettings.LastUpdateStats);

            builder.AppendFormat(format, string.Empty, "Receive", "Send");

            builder.AppendFormat(format, "ALL OBJECTS", string.Empty, string.Empty);
            builder.AppendFormat(format, "Average Data", avgStats.DownChange, avgStats.UpChange);
            builder.AppendFormat(format, "Average Total", avgStats.TotalReceive, avgStats.TotalSend);

            builder.AppendFormat(format, "BY MESSAGE TYPE (top 10)", string.Empty, string.Empty);

            // Each pair's Key holds the downChange value and its Value holds the upChange value
            // returned by GetMsgStats. The top-10 ordering below sorts by the Key.
            var msgTypeStats = new Dictionary<CustomMsgType, KeyValuePair<uint, uint>>();
            foreach (var msgType in avgStats.MsgTypes)
            {
                uint downChange, upChange;
                avgStats.GetMsgStats(msgType, out downChange, out upChange);
                msgTypeStats.Add((CustomMsgType)msgType, new KeyValuePair<uint, uint>(downChange, upChange));
            }

            foreach (var statsByMsgType in msgTypeStats.OrderByDescending(m => m.Value.Key).Take(10))
            {
                builder.AppendFormat(format, statsByMsgType.Key.ToString(), statsByMsgType.Value.Value, statsByMsgType.Value.Key);
            }

            // Groups the per-object update lists by PrefabId, sums and divides each group as
            // above, and keeps the 10 groups with the highest TotalSend.
            var statsByPrefabID = statsByObject.GroupBy(kvp => kvp.Key.PrefabId).ToDictionary(g => g.Key, g =>
            {
                var sum = KVObjectSlaveStat.Sum(g.SelectMany(kvp => kvp.Value));
                sum.Divide(m_NetManager.GizmoSettings.LastUpdateStats);
                return sum;
            });

            builder.AppendFormat(format, "BY PREFAB ID (top 10)", string.Empty, string.Empty);
            foreach (var statsByMsgType in statsByPrefabID.OrderByDescending(g => g.Value.TotalSend).Take(10))
            {
                builder.AppendFormat(format, statsByMsgType.Key, statsByMsgType.Value.TotalReceive, statsByMsgType.Value.TotalSend);
            }

            GUILayout.Label(builder.ToString(), monoStyle);
        }

        /// <summary>
        /// Called by the periodic updater. It returns quietly until a NetManager with a server
        /// director exists, then asks for tile info around the local client's id.
        /// </summary>
        private void UpdateServerDebugInfo()
        {
            if (m_NetManager == null || m_NetManager.m_ServerDirector == null)
                return;

            m_ServerDebugInfo = m_NetManager.m_ServerDirector.GetDebugTileInfo(m_NetManager.Client.MyId);
        }

        /// <summary>
        /// Only a host draws these gizmos. Because the updater is ticked here, the tile info is
        /// refreshed only while Unity is calling OnDrawGizmos.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (!m_NetManager.HostActive)
                return;

            m_ServerDebugInfoUpdater.Update();

            if (m_NetManager.GizmoSettings != null && m_NetManager.GizmoSettings.DrawServerTiles && m_ServerDebugInfo != null)
                DrawServerTileGizmos(m_ServerDebugInfo);
        }

        /// <summary>
        /// Walks every tile index within TileTemplate.size * 10 of the player position. Tiles are
        /// coloured green if active, red if inactive, or grey if neither, at 0.25 alpha. Each is
        /// drawn as a flat cube with zero height and a black wire outline.
        /// </summary>
        private void DrawServerTileGizmos(ServerDirector.DebugInfo info)
        {
            foreach (var index in Index.InRange(info.playerPosition, TileTemplate.size * 10))
            {
                Color color;
                if (info.active != null && info.active.Contains(index))
                    color = Color.green;
                else if (info.inactive != null && info.inactive.Contains(index))
                    color = Color.red;
                else
                    color = Color.grey;
                color.a = 0.25f;

                var position = TileTemplate.GetPosition(index);
                var size = new Vector3(1.0f, 0.0f, 1.0f) * TileTemplate.size;

                Gizmos.color = color;
                Gizmos.DrawCube(position, size);
                Gizmos.color = Color.black;
                Gizmos.DrawWireCube(position, size);
            }
        }
    }


    public bool Connected
    {
        get { return ClientActive || ServerActive; }
    }

    public bool ClientActive
    {
        // Null-safe, so this is false both before StartClient runs and while the client is not
        // connected.
        get { return Client != null && Client.Connected; }
    }

    public bool ServerActive
    {
        get { return Server != null && Server.Listening; }
    }

    public bool HostActive
    {
        // Needs both a listening server and a connected local client. It gates kicking players and
        // the host save branches.
        get { return ServerActive && ClientActive; }
    }

    public Server Server
    {
        // Returns null whenever no server director exists, which is how ServerActive reports false
        // after StopServer.
        get { return m_ServerDirector == null ? null : m_ServerDirector.Server; }
    }

    public Client Client { get; private set; }

    public KVStoreMaster MasterStore
    {
        // Reads through m_ServerDirector, which exists only after a host start.
        get { return m_ServerDirector.MasterStore; }
    }

    public KVStoreSlave SlaveStore
    {
        get { return Client.Store; }
    }

    private NetworkMatch m_MatchMakerInternal;
    
    /// <summary>
    /// Adds a NetworkMatch component on first access, which happens in Awake, and returns the
    /// cached one after that.
    /// </summary>
    private NetworkMatch MatchMaker
    {
        get
        {
            return m_MatchMakerInternal = m_MatchMakerInternal ?? gameObject.AddComponent<NetworkMatch>();
        }
    }

    public ChannelBufferOverflowTester ChannelBufferOverflowTester
    {
        get
        {
            return m_ChannelBufferOverflowTester;
        }
    }

    /// <summary>
    /// Returns null until the NetObjectCreator has a Locator. DebugUI treats null as a signal to
    /// draw only the byte counter.
    /// </summary>
    public DebugSettings GizmoSettings
    {
        get
        {
            if (m_NetObjectCreator == null || m_NetObjectCreator.Locator == null)
                return null;

            return m_NetObjectCreator.Locator.DebugSettings;
        }
    }

    public LocalPlayerServiceLocator LocalPlayerServiceLocator { get; private set; }

    /// <summary>
    /// Starts with an empty handler so Disconnect can call Invoke without checking for null.
    /// </summary>
    public event Action<DisconnectReason> OnDisconnect = a => {};

    private PregameServiceLocator m_ServiceLocator;

    private Transport.INetStats m_NetStats;

    /// <summary>
    /// Set when Client.PlayerCreated fires; DebugUI uses it to look up the local player.
    /// </summary>
    private UID m_LocalPlayerUID;

    /// <summary>
    /// Exit action handed to SaveStore when a client's save data arrives in SaveClientStore.
    /// SaveStoreAndExit sets the real action, and OnDayCounted resets it to a no-op so an autosave
    /// does not exit the game; whichever ran last decides what SaveClientStore uses.
    /// </summary>
    private Action m_ClientExitCallback;

    /// <summary>
    /// Handle to the running host save coroutine, so a repeated SaveStoreAndExit stops the old one
    /// before starting a new one.
    /// </summary>
    private IEnumerator m_HostSaveAndExitCoroutine;

    /// <summary>
    /// Sets the invariant culture on the main thread so number formatting does not depend on the
    /// machine's locale. The pregame locator is built before m_Compression.Init because Init reads
    /// that locator's DebugSettings.
    /// </summary>
    void Awake()
    {
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        NetworkTransport.Init();

        m_SaveLoadManager = new KVSSaveLoad();

        m_ServiceLocator = new PregameServiceLocator(m_WorldInstance.WorldData, m_NetObjectCreator, MatchMaker, new DebugSettings());
        m_Compression.Init(m_ServiceLocator.DebugSettings);
    }

    void Start()
    {
    }

    /// <summary>
    /// Only the first call takes effect. On host paths the server's stats are kept, and the later
    /// call from StartClient with the local client's stats is ignored.
    /// </summary>
    private void InitStats(INetStats netStats)
    {
        if (m_NetStats != null)
            return;

        m_NetStats = netStats;

        m_BytesSendCounter = new BytesSendCounter(netStats, 1.0f, 32);
    }

    public void SendPickPlayerMessage(PlayerCharacter character)
    {
        // Always picks the first entry of Client.MyInfo.Players, so Client must already exist with
        // its info assigned.
        var message = new CharacterSelectedMsg { Character = character, PlayerId = Client.MyInfo.Players[0] };
        Client.SendMessage(message);
    }

    public void SendCreatePlayerMessage()
    {
        var message = new CharacterCreateRequestMsg { Info = Client.MyInfo };
        Client.SendMessage(message);
    }

    public void KickPlayer(ClientId clientId)
    {
        if (HostActive)
            m_ServerDirector.KickPlayer(clientId, m_NetObjectCreator.DayNightControl, m_NetObjectCreator.QuestSystem.QuestProgress);
    }

    /// <summary>
    /// Copies the client list before looping so kicking never changes the collection being
    /// enumerated. The host's own client is skipped.
    /// </summary>
    public void KickAllPlayers()
    {
        if (HostActive)
            foreach (var client in Server.Clients.ToArray())
            {
                if (client.Id != Client.MyId)
                    m_ServerDirector.KickPlayer(client.Id, m_NetObjectCreator.DayNightControl, m_NetObjectCreator.QuestSystem.QuestProgress);
            }
    }

    /// <summary>
    /// Each subclass's Visit calls the matching private start method on NetManager, so Init can
    /// dispatch without knowing which kind of start it was given.
    /// </summary>
    public abstract class StartConfig
    {
        public readonly string Username;

        public abstract void Visit(NetManager netMan);

        protected StartConfig(string username)
        {
            Username = username;
        }
    }

    public abstract class HostConfig : StartConfig
    {
        protected readonly ServerConnectionDirections m_Directions;

        protected HostConfig(ServerConnectionDirections directions, string username) : base(username)
        {
            m_Directions = directions;
        }
    }

    public class HostNewConfig : HostConfig
    {
        public readonly KVSGameInfo GameInfo;

        public HostNewConfig(ServerConnectionDirections directions, string username, KVSGameInfo gameInfo) : base(directions, username)
        {
            GameInfo = gameInfo;
        }

        public override void Visit(NetManager netMan)
        {
            netMan.StartHostNew(m_Directions, Username, GameInfo);
        }
    }

    /// <summary>
    /// Passes the save info to the base class as its GameInfo, and overrides Visit to take the load
    /// path instead of the new-game path.
    /// </summary>
    public class HostLoadConfig : HostNewConfig
    {
        private readonly KVSSaveInfo m_SaveInfo;

        public HostLoadConfig(KVSSaveInfo saveInfo, ServerConnectionDirections directions, string username) :
            base(directions, username, saveInfo)
        {
            m_SaveInfo = saveInfo;
        }

        public override void Visit(NetManager netMan)
        {
            netMan.StartHostLoad(m_Directions, Username, m_SaveInfo);
        }
    }

    public class ClientConfig : StartConfig
    {
        private readonly ClientConnectDirections m_Directions;
        private readonly string m_SecondaryUsername;

        public ClientConfig(ClientConnectDirections directions, string username, string secondaryUsername) : base(username)
        {
            m_Directions = directions;
            m_SecondaryUsername = secondaryUsername;
        }

        public override void Visit(NetManager netMan)
        {
            netMan.StartClient(m_Directions, Username, m_SecondaryUsername);
        }
    }

    /// <summary>
    /// Initialises the transport before dispatching to the start method chosen by the config.
    /// </summary>
    public void Init(StartConfig config)
    {
        NetworkTransport.Init();

        config.Visit(this);
    }

    /// <summary>
    /// The order matters. The director takes the selector and the selector's Init takes the
    /// director, so the selector is created first and initialised after. The server starts before
    /// the global objects are created in the master store and the world is generated from the seed.
    /// The local client connects last, with an empty secondary username.
    /// </summary>
    private void StartHostNew(ServerConnectionDirections directions, string username, KVSGameInfo gameInfo)
    {
        InitStats(directions.NetStats);

        m_PlayerSelector = new PlayerSelector();

        m_ServerDirector = ServerDirector.CreateNewGameDirector(directions, m_ServiceLocator, m_PlayerSelector, gameInfo, m_WorldInstance);
        m_ServerDirector.Disconnected += r => Disconnect(r);

        m_PlayerSelector.Init(m_ServerDirector, m_WorldInstance);

        Server.Start();
        CreateGlobalSystems();

        m_WorldInstance.Generate(gameInfo.Seed);

        StartClient(directions.LocalClientDirections(), username, "");
    }

    /// <summary>
    /// Builds the master store from the loaded save data and uses the existing-game director. This
    /// path does not call CreateGlobalSystems or World.Generate. The secondary username comes from
    /// the save's PlayerID, or from the Steam persona name when that is empty and Steam is
    /// initialised.
    /// </summary>
    private void StartHostLoad(ServerConnectionDirections directions, string username, KVSSaveInfo save)
    {
        InitStats(directions.NetStats);

        var loadData = m_SaveLoadManager.LoadStore(save);
        var master = new KVStoreMaster(m_ServiceLocator.DebugSettings, loadData);

        m_PlayerSelector = new PlayerSelector();

        m_ServerDirector = ServerDirector.CreateExistingGameDirector(master, directions, m_ServiceLocator, m_PlayerSelector, m_WorldInstance);
        m_ServerDirector.Disconnected += r => Disconnect(r);

        m_PlayerSelector.Init(m_ServerDirector, m_WorldInstance);

        Server.Start();

        var secondaryUsername = save.PlayerID;
        if (string.IsNullOrEmpty(secondaryUsername) && SteamManager.Initialized)
        {
            secondaryUsername = Steamworks.SteamFriends.GetPersonaName();
        }
        StartClient(directions.LocalClientDirections(), username, secondaryUsername);
    }

    /// <summary>
    /// Stops the server and then the director, and nulls both fields. Calling it again only passes
    /// through the null checks.
    /// </summary>
    public void StopServer(DisconnectReason reason)
    {
        if (Server != null)
            Server.Stop(reason);

        if (m_ServerDirector != null)
            m_ServerDirector.Stop(reason);

        m_ServerDirector = null;
        m_PlayerSelector = null;
    }

    /// <summary>
    /// Handlers for PlayerCreated, Paused, the handshake and the info and character events are
    /// attached after Client.Start. Disconnected is attached before Start.
    /// </summary>
    private void StartClient(ClientConnectDirections directions, string username, string secondaryUsername)
    {
        InitStats(directions.NetStats);
        Debug.LogFormat("Connecting to server, username: {0} connection directions: {1}", username, directions.ToString());

        Client = new Client(username, secondaryUsername, directions, m_ServiceLocator);
        Client.Disconnected += r => Disconnect(r);

        Client.Start();

        Client.PlayerCreated += InitLocalPlayerDependencies;
        Client.Paused += Pause;

        // Runs once the server answers. It builds the ClientDirector, lets the object creator
        // build a locator from it, and injects that locator back into the director. Analytics are
        // sent only on a pure client, not on a host.
        Client.HandshakeResponse += (id, gameInfo) =>
        {
            Debug.LogFormat("Got client id: {0}", id.ToString());
            m_ClientDirector = new ClientDirector(username, directions, Client);

            var locator = m_NetObjectCreator.Initialize(m_ClientDirector, m_ServiceLocator, gameInfo);
            m_ClientDirector.InjectLocator(locator);
            
            m_LightingController.Init(m_NetObjectCreator.Locator);

            if (!ServerActive)
            {
                MainAnalytic.ClientJoined(null, gameInfo.ServerVisibility != ServerVisibility.Private, gameInfo.GameMode);
            }

        };

        Client.InfoAssigned += info => Debug.LogFormat("Got client info: {0}", info.ToString());

        Client.SelectedCharactersUpdated += _ => Debug.Log("Selected characters updated");
        // Re-initialises the player selection UI every time the selected characters change, not
        // just the first time.
        Client.SelectedCharactersUpdated += _ =>
        {
            m_PlayerSelectionController.Init(this, m_MappingController);
        };
    }

    /// <summary>
    /// Autosaves on each counted day. The exit callback is reset to a no-op first so the save does
    /// not leave the game. A host saves its master store directly; a client asks the server for
    /// save data, which arrives in SaveClientStore.
    /// </summary>
    private void OnDayCounted(int day)
    {
        m_ClientExitCallback = () => { };
        if (HostActive)
            m_SaveLoadManager.SaveStore(m_ServerDirector.MasterStore.GetSaveData(Client.MyInfo.Players[0], m_NetObjectCreator.DayNightControl.DayCount, m_NetObjectCreator.QuestSystem.QuestProgress), () => { });
        else
            Client.RequestSaveLoadData(SaveClientStore, m_NetObjectCreator.DayNightControl.DayCount, m_NetObjectCreator.QuestSystem.QuestProgress);
    }

    private void StopClient(DisconnectReason reason)
    {
        if (Client != null)
            Client.Stop(reason);
    }

    /// <summary>
    /// Forces one NetUpdate so the object creator runs with forceUpdate before the snapshot is
    /// taken. A host in a private game saves at once. A host in any other game first waits for the
    /// other clients to leave. A client requests the data, and its exit callback runs through
    /// m_ClientExitCallback.
    /// </summary>
    public void SaveStoreAndExit(Action exitCallback)
    {
        NetUpdate(forceUpdate: true);
        m_ClientExitCallback = exitCallback;

        float progress = m_NetObjectCreator.QuestSystem.QuestProgress;
        if (HostActive)
        {
            if(MasterStore.GameInfo.ServerVisibility == ServerVisibility.Private)
                m_SaveLoadManager.SaveStore(m_ServerDirector.MasterStore.GetSaveData(Client.MyInfo.Players[0], m_NetObjectCreator.DayNightControl.DayCount, progress), exitCallback);
            else
            {
                if (m_HostSaveAndExitCoroutine != null)
                {
                    StopCoroutine(m_HostSaveAndExitCoroutine);
                }
                m_HostSaveAndExitCoroutine = HostSaveAndExitCoroutine(exitCallback, progress);
                StartCoroutine(m_HostSaveAndExitCoroutine);
            }
        }
        else
            Client.RequestSaveLoadData(SaveClientStore, m_NetObjectCreator.DayNightControl.DayCount, progress);
    }

    private void SaveClientStore(KVSSaveLoadData saveLoad)
    {
        m_SaveLoadManager.SaveStore(saveLoad, m_ClientExitCallback);
    }

    /// <summary>
    /// Tells the clients the host wants to disconnect, then polls once per frame until only one
    /// client, the host's own, remains. It then saves the master store with the exit callback and
    /// clears the handle. It keeps waiting as long as any other client stays connected.
    /// </summary>
    private IEnumerator HostSaveAndExitCoroutine(Action exitCallback, float progress)
    {
        m_ServerDirector.SendHostWishToDisconnect(Client.MyId, m_NetObjectCreator.DayNightControl, progress);
        while (Server.Clients.Count() > 1)
            yield return null;
        m_SaveLoadManager.SaveStore(m_ServerDirector.MasterStore.GetSaveData(Client.MyInfo.Players[0], m_NetObjectCreator.DayNightControl.DayCount, progress), exitCallback);
        m_HostSaveAndExitCoroutine = null;
    }

    private void InitLocalPlayerDependencies(UID playerUID)
    {
        Debug.LogFormat("Local player (UID: {0}) dependencies initialization started", playerUID);
        m_LocalPlayerUID = playerUID;
        StartCoroutine(InitLocalPlayerDependenciesCoroutine(playerUID));
    }

    /// <summary>
    /// Polls once per frame: first until the UID resolves to a Player, then until the player is
    /// active, standing, has a valid inventory UID and that inventory object exists. Only then are
    /// the service locator, UI, lighting and day-count autosave set up.
    /// </summary>
    private IEnumerator InitLocalPlayerDependenciesCoroutine(UID playerUID)
    {
        while (GetObject(playerUID) as Player == null)
            yield return null;

        var player = GetObject(playerUID) as Player;

        while (!player.isActiveAndEnabled || !player.Control.Standing || !player.Inventory.UID.IsValid || GetObject(player.Inventory.UID) == null)
            yield return null;

        LocalPlayerServiceLocator = new LocalPlayerServiceLocator(m_NetObjectCreator.Locator, player, m_MappingController);
        m_PlayerUIRoot.Init(LocalPlayerServiceLocator);
        m_LightingController.SetPlayer(player);
        m_NetObjectCreator.DayNightControl.DayCounted += OnDayCounted;
        Debug.LogFormat("Local player (UID: {0}) dependencies initialized", playerUID);
    }


    /// <summary>
    /// Acts only where a server director and master store exist, so a pure client's pause requests
    /// change nothing. Time scale is reset to 1, and it is frozen at 0 only in private games.
    /// </summary>
    private void Pause(bool pause)
    {
        if (m_ServerDirector != null && MasterStore != null)
        {
            Time.timeScale = 1f;
            if (MasterStore.GameInfo.ServerVisibility == ServerVisibility.Private)
                Time.timeScale = (pause) ? 0 : 1;
        }

        return;
    }

    /// <summary>
    /// Unpauses first so the time scale is restored to 1 where Pause applies, then stops the client
    /// before the server, and finally notifies listeners with the same reason.
    /// </summary>
    public void Disconnect(DisconnectReason reason)
    {
        Pause(false);
        StopClient(reason);
        StopServer(reason);

        OnDisconnect.Invoke(reason);
    }

    /// <summary>
    /// Creates 13 named global objects in the master store with ClientId.Invalid as the owner. Only
    /// StartHostNew calls this.
    /// </summary>
    private void CreateGlobalSystems()
    {
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "World");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "DayNightControl");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "MapController");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "TransitSystem");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "Broadcaster");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "VisualEffectCenter");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "QuestSystem");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "ChannelBufferOverflowTester");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "WeatherController");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "ChatController");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "GlobalQuestStorage");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "QuestItemStorage");
        m_ServerDirector.MasterStore.ServerCreateGlobal(ClientId.Invalid, "FinalLaboratorySystem");
    }

    void Update()
    {
        NetUpdate();
    }

    /// <summary>
    /// Updates run in a fixed order each frame: server director, object creator, client, client
    /// director, then the byte counter. Each is null-checked, so this runs harmlessly before any
    /// session starts.
    /// </summary>
    private void NetUpdate(bool forceUpdate = false)
    {
        if (m_ServerDirector != null)
            m_ServerDirector.NetUpdate();

        if (m_NetObjectCreator != null)
            m_NetObjectCreator.NetUpdate(forceUpdate);

        if (Client != null)
            Client.NetUpdate();

        if (m_ClientDirector != null)
            m_ClientDirector.NetUpdate();

        if (m_BytesSendCounter != null)
            m_BytesSendCounter.Update();
    }

    void OnApplicationQuit()
    {
        Shutdown();
    }

    void OnDestroy()
    {
        Shutdown();
    }

    /// <summary>
    /// Reached from both OnApplicationQuit and OnDestroy. The IsStarted check means only a call
    /// made while the transport is running shuts it down.
    /// </summary>
    private void Shutdown()
    {
        if(NetworkTransport.IsStarted)
            NetworkTransport.Shutdown();
    }

    /// <summary>
    /// Returns the object as a NetBehaviour; callers such as the player coroutine cast it with "as"
    /// and treat null as not yet created.
    /// </summary>
    public NetBehaviour GetObject(UID uid)
    {
        return m_NetObjectCreator.Get<NetBehaviour>(uid);
    }
}
