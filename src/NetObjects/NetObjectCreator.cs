/*
 * Turns records from the client's key-value store into live scene objects and keeps a
 * UID-to-NetIdentity registry of them. Store create and visible events go through ShowStoreObject.
 * Records whose PrefabId names a global system bind to a serialized scene component; all other
 * records wait in a paced create queue, and CreateObject instantiates them as inactive prefabs.
 * Both paths end in an initialization queue that Update drains only once every global system has
 * been seen. InitializeObject then registers the identity and fires any waiting create callbacks
 * and ObjectInitialized. Deletes are applied locally first and recorded in m_ExpectDelete, so the
 * store's matching delete event is skipped once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;

namespace NetObjects
{
    /// <summary>
    /// Nothing in Update runs until Initialize has been called. Awake sets GlobalSystemsWaiting to
    /// -1, so GlobalSystemsReady stays false until Initialize resets the counter and every
    /// global-system record has arrived.
    /// </summary>
    public class NetObjectCreator : MonoBehaviour, IEnumerable<NetIdentity>
    {
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check. It is raised
        /// after each InitializeObject, even when TryInitialize threw.
        /// </summary>
        public event Action<NetIdentity> ObjectInitialized = a => { };

        /// <summary>
        /// A pending destroy; the destroy queue's action hands Delay to NetIdentity.Destroy and
        /// skips entries whose identity is already gone.
        /// </summary>
        private struct ObjDestroyData
        {
            public NetIdentity Identity;
            public float Delay;
        }

        /// <summary>
        /// Pairs an identity with the store record it is to be initialized from.
        /// </summary>
        private struct ObjInitData
        {
            public NetIdentity Identity;
            public KeyValueStorage.IKVObjectSlave Object;
        }

        /// <summary>
        /// PrefabId values that Initialize maps to the serialized components below. A store record
        /// with one of these ids is bound to that scene component instead of being instantiated
        /// from a prefab.
        /// </summary>
        public const string DirectorId = "Director";
        public const string DayNightControlId = "DayNightControl";
        public const string WorldId = "World";
        public const string MapControllerId = "MapController";
        public const string TransitSystemId = "TransitSystem";
        public const string BroadcasterId = "Broadcaster";
        public const string VisualEffectCenterId = "VisualEffectCenter";
        public const string QuestSystemId = "QuestSystem";
        public const string ChannelBufferOverflowTesterId = "ChannelBufferOverflowTester";
        public const string WeatherControllerId = "WeatherController";
        public const string ChatControllerId = "ChatController";
        public const string GlobalQuestStorageId = "GlobalQuestStorage";
        public const string QuestItemStorageId = "QuestItemStorage";
        public const string FinalLaboratorySystemId = "FinalLaboratorySystem";

        /// <summary>
        /// Entries are added by InitializeObject (and by the no-authority restore in RequestDelete)
        /// and removed by Delete. It therefore holds identities that have gone through
        /// initialization, not ones still sitting in a queue.
        /// </summary>
        private Dictionary<KeyValueStorage.UID, NetIdentity> m_NetworkObjects;
        [SerializeField] private ServerDirectorReplica m_ServerDirectorReplica;
        [SerializeField] private DayNightControl m_DayNightControl;
        [SerializeField] private World m_World;
        [SerializeField] private MapController m_MapController;
        [SerializeField] private TransitSystem m_TransitSystem;
        [SerializeField] private Broadcaster m_Broadcaster;
        [SerializeField] private VisualEffectCenter m_VisualEffectCenter;
        [SerializeField] private QuestSystem m_QuestSystem;
        [SerializeField] private ChannelBufferOverflowTester m_ChannelBufferOverflowTester;
        [SerializeField] private WeatherController m_WeatherController;
        [SerializeField] private ChatController m_ChatController;
        [SerializeField] private GlobalQuestStorage m_GlobalQuestStorage;
        [SerializeField] private QuestItemStorage m_QuestItemStorage;
        [SerializeField] private FinalLaboratorySystem m_FinalLaboratorySystem;
        /// <summary>
        /// Keyed by the *Id constants and null until Initialize, so ShowStoreObject must not run
        /// before Initialize.
        /// </summary>
        private Dictionary<string, NetBehaviour> m_GlobalSystems;
        /// <summary>
        /// Drained completely on every ready Update, unlike the create queue, which is paced by a
        /// per-frame setting.
        /// </summary>
        private Queue<ObjInitData> m_ObjInitQueue = new Queue<ObjInitData>();
        private int m_ObjQueueMaxSizeLately = 0;
        /// <summary>
        /// Store records waiting for CreateObject, paced by the ObjectCreatePerFrame debug setting
        /// given in Awake.
        /// </summary>
        private FrameLimitQueue<KeyValueStorage.IKVObjectSlave> m_ObjCreateQueue;
        private FrameLimitQueue<ObjDestroyData> m_ObjDestroyQueue;
        [SerializeField] private Transform m_ObjectRoot;
        private HashSet<KeyValueStorage.UID> m_ExpectCreate = new HashSet<KeyValueStorage.UID>();
        /// <summary>
        /// Create callbacks waiting for a UID to be registered; InitializeObject invokes the one
        /// stored under the new identity's UID.
        /// </summary>
        private Transport.ResponseHandlerCollection<NetIdentity, KeyValueStorage.UID> m_IdentityCreateResponseHandlers = new Transport.ResponseHandlerCollection<NetIdentity, KeyValueStorage.UID>();

        public Transport.Client Client { get; private set; }
        public GameServiceLocator Locator { get; private set; }
        public int ObjectCount { get { return m_NetworkObjects.Count; } }
        public NetBehaviour Get(KeyValueStorage.UID uid)
        {
            return Get<NetBehaviour>(uid);
        }

        /// <summary>
        /// Returns null both when the UID is not registered and when the registered object has no T
        /// component.
        /// </summary>
        public T Get<T>(KeyValueStorage.UID uid) where T : class
        {
            NetIdentity obj;
            if (!m_NetworkObjects.TryGetValue(uid, out obj))
            {
                return null;
            }
            return obj.GetComponent<T>();
        }

        /// <summary>
        /// Scans every registered object. With several matches, the one returned depends on
        /// dictionary enumeration order, which .NET does not define.
        /// </summary>
        public T FirstObjectOfType<T>() where T : class
        {
            return m_NetworkObjects.Values.Select(o => o.GetComponent<T>()).FirstOrDefault(o => o != null);
        }

        public IEnumerable<T> GetObjectsOfType<T>() where T : class
        {
            return m_NetworkObjects.Values.Select(o => o.GetComponent<T>()).Where(o => o != null);
        }

        /// <summary>
        /// The limit delegates read Locator, which only Initialize assigns. The queues are safe to
        /// update only because Update waits for GlobalSystemsReady, which also needs Initialize.
        /// </summary>
        void Awake()
        {
            m_NetworkObjects = new Dictionary<KeyValueStorage.UID, NetIdentity>();
            // Negative, so GlobalSystemsReady is false before Initialize. Starting at 0 would let
            // Update run the queues with no Locator.
            GlobalSystemsWaiting = -1;
            m_ObjCreateQueue = new FrameLimitQueue<KeyValueStorage.IKVObjectSlave>(CreateObject, () => Locator.DebugSettings.ObjectCreatePerFrame, null);
            m_ObjDestroyQueue = new FrameLimitQueue<ObjDestroyData>((data) =>
            {
                if (data.Identity != null)
                {
                    data.Identity.Destroy(data.Delay);
                }
            }, () => Locator.DebugSettings.ObjectDeletePerFrame, () => m_ObjDestroyQueue.Count - 1);
        }

        /// <summary>
        /// An empty string flushes both queues. Otherwise "destroy" is checked before "create", so
        /// "create destroy" flushes only the destroy queue, and text containing neither word does
        /// nothing. Matching ignores case because of ToLower.
        /// </summary>
        public void FlushQueues(string param)
        {
            param = param.ToLower();
            if (string.IsNullOrEmpty(param))
            {
                UnityEngine.Debug.Log("Both queues was flushed");
                m_ObjDestroyQueue.Flush(null);
                m_ObjCreateQueue.Flush(null);
                return;
            }

            if (param.Contains("destroy"))
            {
                m_ObjDestroyQueue.Flush(null);
                UnityEngine.Debug.Log("Destroy queue was flushed");
                return;
            }

            if (param.Contains("create"))
            {
                m_ObjCreateQueue.Flush(null);
                UnityEngine.Debug.Log("Create queue was flushed");
                return;
            }
        }

        /// <summary>
        /// Should call only once per lifetime. If you don't understand do not touch.
        /// </summary>
        public GameServiceLocator Initialize(ClientDirector clientDirector, PregameServiceLocator locator, KeyValueStorage.KVSGameInfo gameInfo)
        {
            if (clientDirector == null)
            {
                throw new ArgumentNullException(nameof(clientDirector));
            }
            if (clientDirector.Client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (locator == null)
            {
                throw new ArgumentNullException(nameof(locator));
            }

            // Client and Locator are set before the store handlers are attached, because
            // InitializeObject passes Locator to TryInitialize.
            Client = clientDirector.Client;
            Locator = new GameServiceLocator(
                locator,
                Client,
                m_DayNightControl,
                m_TransitSystem,
                m_World,
                m_QuestSystem,
                m_WeatherController,
                m_ChatController,
                new EffectStorage(true, gameInfo.GameMode),
                new SpoilageInfoStorage(),
                m_FinalLaboratorySystem,
                gameInfo,
                clientDirector);

            // Each key is a store PrefabId. Readiness needs one show event per entry before any
            // queue is processed.
            var systems = new Dictionary<string, NetBehaviour>()
            {
                { DirectorId, m_ServerDirectorReplica },
                { DayNightControlId, m_DayNightControl },
                { WorldId, m_World },
                { TransitSystemId, m_TransitSystem },
                { BroadcasterId, m_Broadcaster },
                { VisualEffectCenterId, m_VisualEffectCenter },
                { QuestSystemId, m_QuestSystem },
                { MapControllerId, m_MapController },
                { ChannelBufferOverflowTesterId, m_ChannelBufferOverflowTester},
                { WeatherControllerId, m_WeatherController },
                { ChatControllerId, m_ChatController },
                { GlobalQuestStorageId, m_GlobalQuestStorage },
                { QuestItemStorageId, m_QuestItemStorage },
                { FinalLaboratorySystemId,  m_FinalLaboratorySystem}
            };

            m_GlobalSystems = systems;
            // With the 14 entries above, Update stays idle until ShowStoreObject has handled 14
            // global-system records.
            GlobalSystemsWaiting = systems.Count;

            // Visible is treated like created and invisible like deleted. An object that leaves
            // visibility is destroyed locally and instantiated again through the create queue when
            // it returns. Each further call to Initialize would attach these handlers a second
            // time.
            Client.Store.ObjectCreated += ShowStoreObject;
            Client.Store.ObjectVisible += ShowStoreObject;
            Client.Store.ObjectDeleted += HideStoreObject;
            Client.Store.ObjectInvisible += HideStoreObject;

            // Replays records already in the store. They arrived before the handlers were attached
            // and would otherwise never be shown.
            foreach (var obj in Client.Store)
            {
                ShowStoreObject(obj);
            }

            return Locator;
        }

        /// <summary>
        /// Forwards to every registered identity. A NetUdpate that adds or removes registry entries
        /// would make this dictionary enumeration throw.
        /// </summary>
        public void NetUpdate(bool forceUpdate = false)
        {
            if (m_NetworkObjects != null)
            {
                foreach (var obj in m_NetworkObjects)
                {
                    obj.Value.NetUdpate(forceUpdate);
                }
            }
        }

        /// <summary>
        /// The init queue is drained before the create queue runs. Objects that CreateObject
        /// instantiates in this frame are therefore initialized on the next Update and stay
        /// inactive in between.
        /// </summary>
        void Update()
        {
            if (GlobalSystemsReady)
            {

                using (new ProfilerSample("InitObjects"))
                {
                    while (m_ObjInitQueue.Count > 0)
                    {
                        var data = m_ObjInitQueue.Dequeue();
                        InitializeObject(data.Identity, data.Object);
                    }
                }

                using (new ProfilerSample("CreateObjects"))
                {
                    m_ObjCreateQueue.Update();
                }

                using (new ProfilerSample("DestroyObjects"))
                {
                    m_ObjDestroyQueue.Update();
                }
            }
        }

        /// <summary>
        /// Only exactly zero counts as ready; -1 means Initialize has not run yet.
        /// </summary>
        public bool GlobalSystemsReady { get { return GlobalSystemsWaiting == 0; } }
        public int GlobalSystemsWaiting { get; private set; }
        public IEnumerable<KeyValuePair<string, NetBehaviour>> GlobalSystems { get { return m_GlobalSystems; } }
        public ServerDirectorReplica DirectorReplica { get { return m_ServerDirectorReplica; } }
        public DayNightControl DayNightControl { get { return m_DayNightControl; } }
        public World World { get { return m_World; } }
        public MapController MapController { get { return m_MapController; } }
        public TransitSystem TransitSystem { get { return m_TransitSystem; } }
        public Broadcaster Broadcaster { get { return m_Broadcaster; } }
        public VisualEffectCenter VisualEffectCenter { get { return m_VisualEffectCenter; } }
        public QuestSystem QuestSystem { get { return m_QuestSystem; } }
        public ChannelBufferOverflowTester ChannelBufferOverflowTester { get { return m_ChannelBufferOverflowTester; } }
        public WeatherController WeatherController { get { return m_WeatherController; } }
        public GlobalQuestStorage QuestStorage { get { return m_GlobalQuestStorage; } }
        public QuestItemStorage QuestItemStorage { get { return m_QuestItemStorage; } }
        public FinalLaboratorySystem FinalLaboratorySystem { get { return m_FinalLaboratorySystem; } }

        public int ObjectQueueSize { get { return m_ObjCreateQueue.Count; } }
        public int ObjectDestroyQueueSize { get { return m_ObjDestroyQueue.Count; } }

        public void RequestCreateWithData<T>(string prefabId, ushort tileCode, byte[] data, Action<T> resultHandler, bool local = false)
        {
            RequestCreateWithData(prefabId, tileCode, data, MakeIdentityHandler<T>(resultHandler), local);
        }

        public void RequestCreateWithPosition<T>(string PrefabId, Vector3 position, Quaternion rotation, Action<T> result, bool local)
        {
            RequestCreateWithPosition(PrefabId, position, rotation, MakeIdentityHandler<T>(result), local);
        }

        /// <summary>
        /// Maps a null identity to default(T); otherwise it uses GetComponent&lt;T&gt;, which can
        /// itself yield null when the component is missing.
        /// </summary>
        private Action<NetIdentity> MakeIdentityHandler<T>(Action<T> componentHandler)
        {
            return netId => componentHandler(netId == null ? default(T) : netId.GetComponent<T>());
        }

        /// <summary>
        /// The returned callback ignores an invalid UID, so the caller's handler is never invoked
        /// for a failed create. For a valid UID it calls the handler at once if the object is
        /// already registered. Otherwise it parks the handler until InitializeObject registers that
        /// UID.
        /// </summary>
        private Action<KeyValueStorage.UID> MakeCreateResultHandler(Action<NetIdentity> identityHandler)
        {
            return resultUID =>
            {
                if (resultUID.IsValid)
                {
                    NetIdentity result;
                    if (m_NetworkObjects.TryGetValue(resultUID, out result))
                    {
                        identityHandler(result);
                    }
                    else
                    {
                        m_IdentityCreateResponseHandlers.StoreHandler(resultUID, identityHandler);
                    }
                }
            };
        }
        public void RequestCreateWithData(string prefabId, ushort tileCode, byte[] data, Action<NetIdentity> resultHandler, bool local = false)
        {
            Client.ObjectCreateHandler.RequestCreateWithData(prefabId, data, tileCode, MakeCreateResultHandler(resultHandler), local);
        }

        public void RequestCreateWithPosition(string PrefabId, Vector3 position, Quaternion rotation, Action<NetIdentity> result, bool local = false)
        {
            Client.ObjectCreateHandler.RequestCreateWithPosition(PrefabId, position, rotation, MakeCreateResultHandler(result), local);
        }

        public void RequestCreateWithPosition(string PrefabId, Vector3 position, Quaternion rotation, bool local = false)
        {
            Client.ObjectCreateHandler.RequestCreateWithPosition(PrefabId, position, rotation, local);
        }

        /// <summary>
        /// Global-system records decrement GlobalSystemsWaiting even when the serialized component
        /// is missing. A null entry therefore logs an error but does not block readiness. Every
        /// other record is queued by reference, and CreateObject reads its PrefabId and UID when
        /// the create queue reaches it.
        /// </summary>
        private void ShowStoreObject(KeyValueStorage.IKVObjectSlave obj)
        {
            NetBehaviour global;

            if (m_GlobalSystems.TryGetValue(obj.PrefabId, out global))
            {
                if (global == null)
                {
                    UnityEngine.Debug.LogError("Global system is null: " + obj.PrefabId);
                }
                else
                {
                    QueueForInitialization(global.Identity, obj);
                }
                GlobalSystemsWaiting--;
            }
            else
            {
                DebugRecorder.Record("netobjcreator", obj.UID, "place into queue");
                m_ObjCreateQueue.Add(obj);
            }
        }

        /// <summary>
        /// Records with no PrefabId are dropped: they are never instantiated, registered or
        /// initialized.
        /// </summary>
        private void CreateObject(KeyValueStorage.IKVObjectSlave obj)
        {
            if (string.IsNullOrEmpty(obj.PrefabId))
            {
                return;
            }

            NetIdentity identity = null;
            // A UID that is still registered keeps its existing identity, which is only
            // re-initialized from the new record.
            if (m_NetworkObjects.TryGetValue(obj.UID, out identity))
            {
                QueueForInitialization(identity, obj);
            }
            else
            {
                DebugRecorder.Record("netobjcreator", obj.UID, "create object");
                // The prefab is placed at the origin under m_ObjectRoot and kept inactive until
                // InitializeObject activates it. Its root must carry a NetIdentity, because the
                // next line dereferences the component.
                identity = PrefabStorage.CreateObject(obj.PrefabId, Vector3.zero, Quaternion.identity, m_ObjectRoot).GetComponent<NetIdentity>();
                identity.gameObject.SetActive(false);
                QueueForInitialization(identity, obj);
            }
        }

        private void QueueForInitialization(NetIdentity identity, KeyValueStorage.IKVObjectSlave obj)
        {
            m_ObjInitQueue.Enqueue(new ObjInitData() { Identity = identity, Object = obj });
        }

        /// <summary>
        /// Errors from activation or TryInitialize are logged and swallowed. The identity is still
        /// registered, and callbacks still fire, for an object whose initialization threw.
        /// </summary>
        private void InitializeObject(NetIdentity identity, KeyValueStorage.IKVObjectSlave obj)
        {
            try
            {
                DebugRecorder.Record("netobjcreator", obj.UID, "initialize object");
                identity.gameObject.SetActive(true);
                identity.TryInitialize(obj, Locator);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            // If a different identity already holds this UID, its GameObject is destroyed and the
            // entry replaced. Re-initializing the same identity leaves the entry untouched.
            if (m_NetworkObjects.ContainsKey(obj.UID))
            {
                if (m_NetworkObjects[obj.UID] != identity)
                {
                    if (m_NetworkObjects[obj.UID] != null)
                    {
                        Destroy(m_NetworkObjects[obj.UID].gameObject);
                    }
                    m_NetworkObjects[obj.UID] = identity;
                }
            }
            else
            {
                m_NetworkObjects.Add(obj.UID, identity);
            }

            try
            {
                // The create callback runs before ObjectInitialized listeners, inside the same try
                // block. If the callback throws, the exception is logged and ObjectInitialized is
                // skipped for this object.
                if(m_IdentityCreateResponseHandlers.ContainsKey(identity.UID))
                {
                    m_IdentityCreateResponseHandlers.InvokeHandler(identity.UID, identity);
                }
                ObjectInitialized(identity);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// The sub-identity is activated at once, but it is initialized later by Update's drain of
        /// the init queue, and only after the global systems are ready.
        /// </summary>
        public void InitSubIdentity(NetIdentity identity, KeyValueStorage.IKVObjectSlave obj)
        {
            identity.gameObject.SetActive(true);
            QueueForInitialization(identity, obj);
        }

        /// <summary>
        /// Deletes locally before asking the server, and captures the record first so it can be
        /// shown again if the delete is refused. When something was removed locally, the UID goes
        /// into m_ExpectDelete so the store's own delete event for it is ignored once.
        /// </summary>
        public void RequestDelete(KeyValueStorage.UID uid, float delay = 0f)
        {
            var obj = Client.Store.GetDataReadOnly(uid);
            if (Delete(uid, delay))
            {
                m_ExpectDelete.Add(uid);
            }

            Client.TryTransactionSimple(new[] { uid },
                () => Client.RequestDelete(uid, result =>
                {
                    // NoAuthority undoes the local delete. An identity found in the destroy queue
                    // is re-registered and its behaviours are re-enabled. Otherwise the captured
                    // record is shown again and rebuilt through the create queue.
                    if (result == Transport.ObjectDeleteResult.NoAuthority)
                    {
                        m_ExpectDelete.Remove(uid);
                        var identity = m_ObjDestroyQueue.FindAndRemove(x => x.Identity.UID == uid).Identity;
                        if (identity != null)
                        {
                            m_NetworkObjects.Add(uid, identity);
                            identity.ToggleAllBehaviours(true);
                        }
                        else
                        {
                            ShowStoreObject(obj);
                        }
                    }
                }, false),
                () =>
                {
                    // Failure path: the record is shown again only if the UID is no longer registered
                    // and the store still holds it.
                    if (!m_NetworkObjects.ContainsKey(uid) && Client.Store.GetDataReadOnly(uid) != null)
                    {
                        m_ExpectDelete.Remove(uid);
                        ShowStoreObject(obj);
                    }
                });
        }

        /// <summary>
        /// True from a local delete in RequestDelete until the store delete event, a refusal or a
        /// transaction failure clears it.
        /// </summary>
        public bool IsExpectToDelete(KeyValueStorage.UID uid)
        {
            return m_ExpectDelete.Contains(uid);
        }

        private HashSet<KeyValueStorage.UID> m_ExpectDelete = new HashSet<KeyValueStorage.UID>();

        /// <summary>
        /// Also runs when an object only becomes invisible. For an expected UID, RequestDelete has
        /// already removed the object, so the event just clears the expectation.
        /// </summary>
        private void HideStoreObject(KeyValueStorage.IKVObjectSlave obj)
        {
            DebugRecorder.Record("netobjcreator", obj.UID, "destroy object");

            if (m_ExpectDelete.Contains(obj.UID))
            {
                m_ExpectDelete.Remove(obj.UID);
                return;
            }

            Delete(obj.UID, 0f);
        }

        /// <summary>
        /// Returns true when something was removed. That is either a record still waiting in the
        /// create queue, which was never instantiated, or a registered identity, whose Destroy
        /// receives the delay. A registry entry whose object is already destroyed is dropped with
        /// an error and returns false; an unknown UID also returns false.
        /// </summary>
        private bool Delete(KeyValueStorage.UID uid, float delay = 0f)
        {
            if (m_ObjCreateQueue.Remove(obj => obj.UID == uid))
            {
                return true;
            }

            if (m_NetworkObjects.ContainsKey(uid))
            {
                var obj = m_NetworkObjects[uid];

                if (obj == null)
                {
                    UnityEngine.Debug.LogError("Object " + uid + " is null");
                    m_NetworkObjects.Remove(uid);
                    return false;
                }

                obj.Destroy(delay);
                m_NetworkObjects.Remove(uid);
                return true;
            }
            else
            {
                UnityEngine.Debug.LogError("Don't have object to delete " + uid);
                return false;
            }
        }

        /// <summary>
        /// Unlike Get, returns the NetIdentity itself without any component lookup.
        /// </summary>
        public NetIdentity FindInstance(KeyValueStorage.UID uid)
        {
            NetIdentity result = null;
            if (!m_NetworkObjects.TryGetValue(uid, out result))
            {
                return null;
            }
            return result;
        }

        public T FindInstance<T>(KeyValueStorage.UID uid) where T : NetBehaviour
        {
            NetIdentity obj = FindInstance(uid);
            if (obj == null)
            {
                return null;
            }
            // The comparison turns Unity's fake-null result for a missing or destroyed component
            // into a real null reference.
            T beh = obj.GetComponent<T>();
            return beh == null ? null : beh;
        }

        /// <summary>
        /// Yields registered identities only; objects still waiting in the create or init queue are
        /// not included.
        /// </summary>
        public IEnumerator<NetIdentity> GetEnumerator()
        {
            return m_NetworkObjects.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_NetworkObjects.Values.GetEnumerator();
        }

        public Transform ObjectRoot { get { return m_ObjectRoot; } }

        /// <summary>
        /// Toggles the whole object root, hiding or showing every instantiated object parented
        /// under it without changing the registry.
        /// </summary>
        public void EnableObjects(bool ready)
        {
            m_ObjectRoot.gameObject.SetActive(ready);
        }

        /// <summary>
        /// The response handler runs only after every listed object is registered and Initialized,
        /// possibly straight away inside the transaction callback. A failed transaction calls
        /// onFailure, which defaults to a no-op.
        /// </summary>
        public void TryTransactionWithInit(IEnumerable<KeyValueStorage.UID> objects, Action<IEnumerable<NetIdentity>, ushort> responseHandler, Action onFailure = null)
        {
            Client.TryTransaction(objects, MakeTransactionResultHandler(objects, responseHandler, onFailure ?? (() => { })));
        }

        private Action<ushort, bool> MakeTransactionResultHandler(IEnumerable<KeyValueStorage.UID> objects, Action<IEnumerable<NetIdentity>, ushort> successHandler, Action failureHandler)
        {
            return (key, success) =>
            {
                if (!success)
                {
                    failureHandler();
                    return;
                }

                // Example: for A, B and C with only A initialized, the list is [B, C] and a
                // handler is stored for B and C. The list shrinks as each one initializes. When C
                // finishes, successHandler gets the identities of A, B and C together with the
                // key.
                var objectsNotLoaded = objects.Where(a =>
                {
                    var obj = Get<NetIdentity>(a);
                    return obj == null || !obj.Initialized;
                }).ToList();

                // A non-null identity removes just its own UID, while null rescans the list
                // against the registry.
                Action<NetIdentity> objectHandler = identity =>
                {
                    if (identity != null)
                    {
                        objectsNotLoaded.Remove(identity.UID);
                    }
                    else
                    {
                        foreach (var uid in objectsNotLoaded)
                        {
                            var obj = Get<NetIdentity>(uid);
                            if (obj != null && obj.Initialized)
                            {
                                objectsNotLoaded.Remove(uid);
                            }
                        }
                    }

                    if (objectsNotLoaded.Count <= 0)
                    {
                        UnityEngine.Debug.Log("All objects were load");
                        // The identities are looked up lazily, when the success handler enumerates
                        // the sequence.
                        successHandler(objects.Select(a => Get<NetIdentity>(a)), key);
                    }
                };
                // Called once with null so success fires immediately when nothing is pending, in
                // which case no handlers are stored.
                objectHandler(null);

                foreach (var uid in objectsNotLoaded)
                {
                    m_IdentityCreateResponseHandlers.StoreHandler(uid, objectHandler);
                }
            };
        }

        /// <summary>
        /// Passes back to the client the transaction key that the success handler received.
        /// </summary>
        public void FinishTransaction(ushort key)
        {
            Client.FinishTransaction(key);
        }
    }
}
