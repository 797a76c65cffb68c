/*
 * Keeps objects in memory keyed by UID. T0 is the stored type, and it is also the T1 view handed
 * to callers. Subclasses add objects through CreateInternal and update them through
 * ChangeInternal. When DebugSettings.TestDeserialize is set, both first check the bytes, so bad
 * data throws before the store changes. ObjectCreated, ObjectChanged and ObjectDeleted fire after
 * the store is updated, and one-shot per-UID creation handlers let callers wait for an object that
 * is not present yet. Hashes sorted by UID give order-independent fingerprints of stored objects
 * or of stored UIDs, and a per-UID text log records events when StoreLog is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KeyValueStorage
{
    public abstract class KVStoreBase<T0, T1> : IEnumerable<T1> where T0: KVObject, T1 where T1: IKVObject
    {
        protected readonly DebugSettings m_Settings;
        public override int GetHashCode() { return GetHashForObjects(m_InternalStore.Values.Cast<T1>()); }
        public int GetUIDHash() { return GetHashForUIDs(m_InternalStore.Keys); }

        public static int GetHashForObjects(IEnumerable<T1> objects)
        {
            // Sorting by UID makes the result independent of dictionary order. For objects hashing
            // 1 then 2: 13*7+1=92, then 92*7+2=646. Overflow wraps in the default unchecked
            // context.
            int hash = 13;
            foreach (T1 obj in objects.OrderBy(o=>o.UID))
                hash = (hash * 7) + obj.GetHashCode();
            return hash;
        }

        public static int GetHashForUIDs(IEnumerable<UID> uids)
        {
            int hash = 13;
            foreach (UID uid in uids.OrderBy(u=>u))
                hash = (hash * 7) + uid.GetHashCode();
            return hash;
        }


        /// <summary>
        /// Maps each UID to callbacks that wait for its creation. The HashSet keeps each delegate
        /// at most once.
        /// </summary>
        private Dictionary<UID, HashSet<Action<T1>>> m_CreateHandlers = new Dictionary<UID, HashSet<Action<T1>>>();
        /// <summary>
        /// The empty delegates let the store raise these events without a null check.
        /// </summary>
        public event Action<T1> ObjectCreated = delegate {};
        public event Action<T1> ObjectDeleted = delegate {};
        public event Action<T1> ObjectChanged = delegate {};

        protected Dictionary<UID, T0> m_InternalStore = new Dictionary<UID, T0>();
        private Dictionary<UID, string> m_Log = new Dictionary<UID, string>();        

        protected KVStoreBase(DebugSettings settings)
        {
            m_Settings = settings;
        }

        public int Count { get { return m_InternalStore.Count; } } 
        public bool Contains(UID uid) { return m_InternalStore.ContainsKey(uid); }
        /// <summary>
        /// Returns null when the UID is absent, because T0 is a KVObject class.
        /// </summary>
        public T1 GetDataReadOnly(UID uid) { return GetInternal(uid); }

        /// <summary>
        /// A missing UID is logged and ignored. The entry is removed before ObjectDeleted fires, so
        /// handlers already see the store without it.
        /// </summary>
        public virtual void Delete(UID uid)
        {
            T0 data = GetInternal(uid);
            if (data == null)
            {
                Log(uid, "tried to delete absent");
                return;
            }
            Log(uid, "deleted");
            m_InternalStore.Remove(uid);
            ObjectDeleted(data);
        }

        /// <summary>
        /// Handlers run only from CreateInternal, so registering for a UID that is already stored
        /// does nothing until an object with that UID is created again.
        /// </summary>
        public void AddCreationHandler(UID uid, Action<T1> handler)
        {
            HashSet<Action<T1>> handlers;
            if (!m_CreateHandlers.TryGetValue(uid, out handlers))
            {
                handlers = new HashSet<Action<T1>>();
                m_CreateHandlers.Add(uid, handlers);
            }
            if (!handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Does nothing for unknown UIDs, and it leaves empty sets in the map.
        /// </summary>
        public void RemoveCreationHandler(UID uid, Action<T1> handler)
        {
            HashSet<Action<T1>> handlers;
            if (m_CreateHandlers.TryGetValue(uid, out handlers))
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// A failed test-deserialize throws before anything changes. A duplicate UID makes Add
        /// throw after the log entry but before any event fires.
        /// </summary>
        protected void CreateInternal(T0 newObj)
        {
            TestDeserialize(newObj.Data, newObj.UID, newObj.PrefabId, newObj.FormatVersion);
            Log(newObj.UID, "created");
            m_InternalStore.Add(newObj.UID, newObj);
            ObjectCreated(newObj);

            HashSet<Action<T1>> handlers;
            if (m_CreateHandlers.TryGetValue(newObj.UID, out handlers))
            {
                foreach (Action<T1> handler in handlers)
                {
                    handler(newObj);
                }
                // Clearing the set makes each handler fire once. Handlers must not add or remove
                // creation handlers for this UID while the set is being iterated.
                handlers.Clear();
            }
        }

        /// <summary>
        /// This check is skipped unless the setting is on. Any failure is rethrown with the UID,
        /// prefab and version attached, and the original exception is kept as the inner exception.
        /// </summary>
        private void TestDeserialize(byte[] data, UID uid, string prefabId, FormatVersion formatVersion)
        {
            if (!m_Settings.TestDeserialize) return;
            try
            {
                NetObjects.NetData.TestDeserialize(data, formatVersion);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException(string.Format("Test deserialize error at {0} - {1} (version {2})", uid, prefabId, formatVersion), exception);
            }
        }

        protected T0 GetInternal(UID uid)
        {
            T0 data = default(T0);
            if (!m_InternalStore.TryGetValue(uid, out data))
                return default(T0);
            return data;
        }

        /// <summary>
        /// An absent UID is logged and then throws. Bytes are test-deserialized before DownChange,
        /// so rejected data leaves the object untouched. ObjectChanged fires only after the object
        /// has been updated.
        /// </summary>
        protected void ChangeInternal(UID uid, byte[] bytes, ushort tileCode, FormatVersion format)
        {
            T0 data = GetInternal(uid);
            if (data == null)
            {
                Log(uid, "tried to change absent");
                throw new Exception(string.Format("Data with id {0} is not founded", uid));
            }

            TestDeserialize(bytes, uid, data.PrefabId, format);

            data.DownChange(bytes, tileCode, format);
            ObjectChanged(data);
        }

        /// <summary>
        /// Keeps the object's current tile code and replaces only its bytes and format.
        /// </summary>
        protected void ChangeInternal(UID uid, byte[] bytes, FormatVersion format)
        {
            ChangeInternal(uid, bytes, GetInternal(uid).TileCode, format);
        }

        /// <summary>
        /// Enumerates the live dictionary, so changing the store during enumeration throws.
        /// </summary>
        public IEnumerator<T1> GetEnumerator()
        {
            return m_InternalStore.Values.Cast<T1>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_InternalStore.Values.Cast<T1>().GetEnumerator();
        }

        /// <summary>
        /// Expects a non-empty message, because it reads the last character. Each entry gets a
        /// trailing newline and an "HH:mm:ss:fff" timestamp, and it is appended to that UID's text.
        /// </summary>
        public void Log(UID uid, string log)
        {
            if (!m_Settings.StoreLog) return;
            DebugRecorder.Record((this is KVStoreMaster) ? "store-server" : "store-client", uid, log);
            if (log[log.Length - 1] != '\n')
                log += "\n";
            log = (DateTime.Now.ToString("HH:mm:ss:fff") + " > " + log);
            if(!m_Log.ContainsKey(uid))
                m_Log[uid] = string.Empty;
            m_Log[uid] += log;
        }

        /// <summary>
        /// An unknown UID gets an empty entry created and returned. Log entries are not removed
        /// when an object is deleted.
        /// </summary>
        public string GetLog(UID uid)
        {
            if (!m_Log.ContainsKey(uid))
                m_Log[uid] = string.Empty;
            return m_Log[uid];
        }
    }
}
