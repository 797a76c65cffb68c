using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
    /// <summary>
    /// A networked component of an object with a NetIdentity. Its NetData part goes into the
    /// object's record in the key-value store: NetIdentity serializes the dirty parts of an object
    /// it has authority over and deserializes the parts that arrive from the store.
    /// </summary>
    /// <remarks>
    /// Lifecycle: the identity calls CreateInitialData (authority, part absent from the stored
    /// data), Deserialize, OnInit and OnAuthority. Each net update then runs OnUpdate while the
    /// component is enabled; OnEnabledAndInitialized runs at the first update after OnInit and at
    /// every later enable; OnUninit runs when an initialized component is destroyed.
    /// </remarks>
    public abstract class NetBehaviour : MonoBehaviour, INetBahaviour
    {
        [NonSerialized]
        private NetIdentity m_Identity;
        [NonSerialized]
        private bool m_EnabledAndInitializedDue;
        [NonSerialized]
        private readonly List<string> m_DirtyReasons = new List<string>();
        [NonSerialized]
        private float m_LastLimitedRpcTime = float.MinValue;

        public NetIdentity Identity
        {
            get { return m_Identity != null ? m_Identity : (m_Identity = GetComponent<NetIdentity>()); }
        }

        public GameServiceLocator Locator { get { return Identity.Locator; } }

        public Transport.Client LocalClient { get { return Identity.LocalClient; } }

        public UID UID { get { return Identity.UID; } }

        public bool HasAuthority { get { return Identity != null && Identity.Authority; } }

        public bool Initialized { get; private set; }

        /// <summary>
        /// Set by SetDirty, cleared when the object's data has been serialized.
        /// </summary>
        public bool Dirty { get; private set; }

        /// <summary>
        /// The reasons given to SetDirty since the data was last serialized; kept only while
        /// DebugSettings.DisplayDirtyReasons is on.
        /// </summary>
        public IEnumerable<string> DirtyReasons { get { return m_DirtyReasons; } }

        /// <summary>
        /// None for a behaviour without data; it then takes no part in serialization.
        /// </summary>
        public abstract NetDataType DataType { get; }

        /// <summary>
        /// The same order as NetData.SerializeOrder, so data written by either side reads back
        /// into the behaviours.
        /// </summary>
        public uint SerializeOrder { get { return DataType.Type; } }

        /// <summary>
        /// True keeps NetIdentity from logging a size mismatch after this part is read.
        /// </summary>
        public virtual bool DontReportDeserializationErrors { get { return false; } }

        /// <summary>
        /// The NetData that this behaviour serializes; null for a behaviour without data.
        /// </summary>
        internal abstract NetData SerializedData { get; }

        protected virtual void Awake()
        {
            m_Identity = GetComponent<NetIdentity>();
        }

        protected virtual void OnEnable()
        {
            if (Initialized)
            {
                m_EnabledAndInitializedDue = false;
                OnEnabledAndInitialized(HasAuthority);
            }
        }

        private void OnDestroy()
        {
            if (Initialized)
            {
                Initialized = false;
                OnUninit();
            }
        }

        /// <summary>
        /// Called by NetIdentity once per net update of a ready object.
        /// </summary>
        internal void PreloadUpdate()
        {
            if (!Initialized || !isActiveAndEnabled)
                return;

            if (m_EnabledAndInitializedDue)
            {
                m_EnabledAndInitializedDue = false;
                OnEnabledAndInitialized(HasAuthority);
            }

            OnUpdate();
        }

        /// <summary>
        /// Called by the identity for a part that the stored data lacks, on the authority only,
        /// before OnInit. Data already holds a new instance here.
        /// </summary>
        public virtual void CreateInitialData()
        {
        }

        public virtual void OnInit(bool hasAuthority)
        {
            Initialized = true;
            m_EnabledAndInitializedDue = true;
        }

        public virtual void OnAuthority(bool hasAuthority)
        {
        }

        protected virtual void OnEnabledAndInitialized(bool hasAuthority)
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnUninit()
        {
        }

        protected virtual void PreSerialize()
        {
        }

        protected virtual void PostSerialize()
        {
        }

        protected virtual void PreDeserialize()
        {
        }

        protected virtual void PostDeserialize()
        {
        }

        public virtual string DebugInfo
        {
            get
            {
                var info = "Dirty: " + Dirty;
                if (m_DirtyReasons.Count > 0 && Locator != null && Locator.DebugSettings.DisplayDirtyReasons)
                    info += " (" + string.Join(", ", m_DirtyReasons.ToArray()) + ")";
                return info;
            }
        }

        /// <summary>
        /// Marks the data as changed; the identity sends it with its next serialization if it has
        /// authority.
        /// </summary>
        public void SetDirty(string reason = null)
        {
            Dirty = true;
            if (reason != null && Locator != null && Locator.DebugSettings.DisplayDirtyReasons)
                m_DirtyReasons.Add(reason);
        }

        public void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            PreDeserialize();
            SerializedData.Deserialize(reader, formatVersion);
            PostDeserialize();
        }

        #region messages

        public void SendCommand<T>(T cmd) where T : CmdMsgBase
        {
            Identity.SendCommand(cmd);
        }

        /// <summary>
        /// everybodyElse sends the rpc to the other clients only, without invoking it here; reliable
        /// false sends it on the unreliable channel; limitRpcPerSecond drops the send when a limited
        /// rpc of this behaviour went out less than a second ago. useHistory and writeAuthorityOwner
        /// have no effect: neither client nor server keeps a history of rpcs (clients that see the
        /// object later get its state from its data), and an rpc carries no owner.
        /// </summary>
        public void SendRpc<T>(T rpc, bool invokeLocally = true, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true,
            bool everybodyElse = false, bool reliable = true, bool limitRpcPerSecond = false, bool useHistory = false, bool writeAuthorityOwner = false) where T : RpcMsgBase
        {
            if (limitRpcPerSecond)
            {
                if (Time.unscaledTime - m_LastLimitedRpcTime < 1f)
                    return;
                m_LastLimitedRpcTime = Time.unscaledTime;
            }
            Identity.SendRpc(rpc, invokeLocally && !everybodyElse, reliable ? channel : Channel.Unreliable, forceLaunder);
        }

        public void SendRollbackCommand<T>(T cmd) where T : NewNetMsg.RollbackCommand
        {
            Identity.SendRollbackCommand(cmd);
        }

        public void SendRawRpc(short msgType, byte[] rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true)
        {
            Identity.SendRawRpc(msgType, rpc, invokeLocally, channel, forceLaunder);
        }

        /// <summary>
        /// Sends the command to the Broadcaster, which passes it on to every object subscribed to
        /// its message type.
        /// </summary>
        public void Broadcast<T>(T cmd) where T : CmdMsgBase
        {
            cmd.Receiver = (uint)Locator.ObjectCreator.Broadcaster.UID;
            SendCommand(cmd);
        }

        /// <summary>
        /// Subscribes this object to the commands of the given type sent through Broadcast.
        /// </summary>
        public void Subscribe(CustomMsgType msgType)
        {
            Locator.ObjectCreator.Broadcaster.Subscribe(UID, msgType);
        }

        #endregion

        /// <summary>
        /// Asks the server to delete the object.
        /// </summary>
        public void Remove()
        {
            Identity.Remove();
        }

        /// <summary>
        /// Runs onSuccess while holding both this object and the other one: at once when this
        /// client has authority over both, otherwise after the server grants the transaction.
        /// </summary>
        public void TryTransactionWithSimple(UID other, Action onSuccess, Action onFailure = null)
        {
            LocalClient.TryTransactionSimple(new[] { UID, other }, onSuccess, onFailure);
        }

        public void TryTransactionWithSimple(NetBehaviour other, Action onSuccess, Action onFailure = null)
        {
            TryTransactionWithSimple(other.UID, onSuccess, onFailure);
        }

        /// <summary>
        /// Runs onSuccess while holding this object alone: at once with authority, otherwise after
        /// the server grants the transaction (see NetIdentity.TryTransactionWithSelfSimple).
        /// </summary>
        public void TryTransactionWithSelfSimple(Action onSuccess, Action onFailure = null)
        {
            Identity.TryTransactionWithSelfSimple(onSuccess, onFailure);
        }

        #region timeouts

        /// <summary>
        /// The start of a timeout: the world time of the day-night cycle, which is kept in the
        /// saved and shared data, so a stored timeout outlives saves and changes of authority.
        /// </summary>
        public float StartTimeout()
        {
            return Locator.DayNightControl.Time;
        }

        /// <summary>
        /// True once, on the authority, when the timeout started by StartTimeout has lasted the
        /// duration; the timeout is then stopped (set to -1). A timeout of zero or less is not
        /// running.
        /// </summary>
        public bool AuthCheckTimeout(ref float timeout, float duration)
        {
            if (!HasAuthority || !LocalCheckTimeout(ref timeout, duration))
                return false;

            SetDirty("Timeout");
            return true;
        }

        /// <summary>
        /// As AuthCheckTimeout, but on every client and without marking the data dirty: each client
        /// stops its own copy of the timeout.
        /// </summary>
        public bool LocalCheckTimeout(ref float timeout, float duration)
        {
            if (timeout <= 0f || StartTimeout() - timeout < duration)
                return false;

            timeout = -1f;
            return true;
        }

        #endregion

        #region serialization

        /// <summary>
        /// Serializes the data of the behaviours into one package of the key-value store, in the
        /// form of NetData.SerializeObject. Clears their Dirty flags.
        /// </summary>
        public static byte[] SerializeObject(List<NetBehaviour> behaviours)
        {
            foreach (var behaviour in behaviours)
                behaviour.PreSerialize();

            var bytes = NetData.SerializeObject(behaviours.Select(b => b.SerializedData).ToList());

            foreach (var behaviour in behaviours)
            {
                behaviour.Dirty = false;
                behaviour.m_DirtyReasons.Clear();
                behaviour.PostSerialize();
            }
            return bytes;
        }

        public static bool HasOrderDuplicates(List<NetBehaviour> behaviours)
        {
            var orders = new HashSet<uint>();
            foreach (var behaviour in behaviours)
            {
                if (!orders.Add(behaviour.SerializeOrder))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the first behaviour of each order and removes the later ones. Returns a line
        /// naming each removed one.
        /// </summary>
        public static string RemoveOrderDuplicates(List<NetBehaviour> behaviours)
        {
            var sb = new StringBuilder();
            var orders = new HashSet<uint>();
            foreach (var behaviour in behaviours.ToList())
            {
                if (!orders.Add(behaviour.SerializeOrder))
                {
                    behaviours.Remove(behaviour);
                    sb.AppendLine("Duplicate type: " + behaviour.DataType.Name + " (" + behaviour.GetType().Name + ")");
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
