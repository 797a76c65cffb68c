/// <summary>
///     Class to handle overall debug settings, also allows to persist data between scene changes. This is not a
///     singleton object unfortunately because the net change system needs to rely on these settings
/// </summary>
public class DebugSettings {
    public bool DisplayBehaviours = true;
    public bool DisplayTransactions = true;

    // request per frame limits
    public int ObjectCreatePerFrame = 20;
    public int ObjectDeletePerFrame = 200;

    // active/inactive radius
    public float ActiveRadius = 1.3f;
    public float InactiveRadius = 1.3f;

    // how often we update stats
    public uint LastUpdateStats = 60;

    // how often visibility gets updated
    public float ServerVisibilityUpdate = 1.0f;

    public int ServerCreatePerFrame = 50;
    public int ClientCreatePerFrame = 50;

    public int ServerChangeOwnerRate = 50;

    public bool StoreLog; // stores a logfile

    // misc
    public bool AlwaysSelected;
    public bool DrawServerTiles;

    // display
    public bool DisplayMasterStore;
    public bool DisplaySlaveStore;
    public bool DisplayLoadingProcess;
    public bool DisplayDirtyReasons;

    // stats collection
    public bool CollectStoreNetStats;
    public bool DisplayStoreNetStats;
    public bool CollectCompressionStats;
    public bool DisplayCompressionStats;
    public bool CollectDeltaCompressionStats;
    public bool DisplayDeltaCompressionStats;
    public bool CollectClientNetStats;
    public bool DisplayClientNetStats;
    public bool CollectServerNetStats;
    public bool DisplayServerNetStats;
    public bool DisplayMappings;
    public bool DisplayErrors;
    public bool CollectObjectChangeRequests;
    public bool DisplayObjectChangeRequests;

    public bool DrawTransformCompression;
    public bool TestDeserialize;
    public bool LogSubIdentityManager;
}
