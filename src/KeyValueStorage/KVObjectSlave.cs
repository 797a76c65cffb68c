/*
 * Local replica of a stored object. It takes data from the store through DownChange. While it
 * holds authority it can make its own changes through UpChange and UpChangeTileCode, which set
 * Dirty and raise Dirtied; Launder then takes Data as OldData and clears the flag. RPCs can only
 * be sent, and commands only received, with authority, while commands go out without a check.
 * Events are passed to an optional listener. When the debug settings ask for it, the size of all
 * traffic is counted into a ring of per-round samples that Launder advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

namespace KeyValueStorage
{
    public class KVObjectSlave : KVObject, IKVObjectSlave
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event Action<IKVObjectSlave> Dirtied = a => { };

        public bool Authority
        {
            get { return m_LocalAuthority; }
            // Setting always notifies the listener, even when the value does not change. In the
            // constructor Listener is still null, so no notification happens there.
            set
            {
                m_LocalAuthority = value;
                if (Listener != null)
                {
                    Listener.AuthorityChanged(Authority);
                }
            }
        }

        public bool Visible { get; set; }

        public IKVObjectSlaveListener Listener { get; set; }

        public bool Dirty
        {
            get { return m_Dirty; }
            // Only a change to true raises Dirtied; the clearing in Launder is silent.
            private set
            {
                m_Dirty = value;
                if (m_Dirty)
                {
                    Dirtied(this);
                }
            }
        }

        public void ForceUpChange()
        {
            if (Listener != null)
            {
                Listener.ForceUpChange();
            }
        }

        public byte[] OldData { get; private set; }

        public void Launder()
        {
            // LogLaunder runs first, so the sample holding this round's traffic is closed before
            // the next round begins.
            LogLaunder();
            OldData = Data;
            Dirty = false;
        }

        public KVObjectSlave(UID uid, ushort tileCode, byte[] data, bool authority, bool visible,
           IClientCmdHandler cmdHandler, IClientRpcHandler rpcHandler, string prefabId, FormatVersion formatVersion, DebugSettings gizmoSettings) : base(uid, tileCode, data, prefabId, formatVersion)
        {
            Authority = authority;
            Visible = visible;
            m_CmdHandler = cmdHandler;
            m_RpcHandler = rpcHandler;
            m_GizmoSettings = gizmoSettings;
            OldData = data;
            // The initial data is counted as a down-change in the first stat sample.
            LogDownChange((uint)data.Length);
        }

        public void UpChangeTileCode(ushort tileCode)
        {
            if (!Authority)
            {
                throw new InvalidOperationException("Can't change without authority!");
            }
            // Setting the code it already has returns here, without notifying the listener or
            // marking Dirty.
            if (tileCode == TileCode)
            {
                return;
            }
            // The listener's ForceUpChange runs while TileCode still holds the old code.
            ForceUpChange();
            TileCode = tileCode;
            Dirty = true;
        }

        public void UpChange(byte[] newData, FormatVersion newFormat)
        {
            if (!Authority)
            {
                throw new InvalidOperationException("Can't change without authority!");
            }
            Data = newData;
            FormatVersion = newFormat;
            Dirty = true;
            LogUpChange((uint)newData.Length);
        }

        /// <summary>
        /// This override adds no authority check: store data is applied and passed to the listener
        /// whether or not this side has authority.
        /// </summary>
        public override void DownChange(byte[] newData, ushort tileCode, FormatVersion newFormat)
        {
            base.DownChange(newData, tileCode, newFormat);
            if (Listener != null)
            {
                Listener.DownChange();
            }
            LogDownChange((uint)newData.Length);
        }

        public void SendRPC<T>(T rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) where T : RpcMsgBase
        {
            if (!Authority)
            {
                throw new InvalidOperationException("Can't send RPC without authority!");
            }
            m_RpcHandler.SendRPC(rpc, invokeLocally, channel, forceLaunder);
            LogRpcSend(rpc);
        }

        public void SendRawRpc(short msgType, byte[] rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true)
        {
            if (!Authority)
            {
                throw new InvalidOperationException("Can't send RPC without authority!");
            }
            // The raw path passes this object's UID to the handler, while the typed SendRPC does
            // not pass it.
            m_RpcHandler.SendRawRpc(msgType, rpc, (uint)UID, invokeLocally, channel, forceLaunder);
            LogRpcSend(msgType, (uint)rpc.Length);
        }

        public void ReceiveRPC<T>(T rpc) where T : RpcMsgBase
        {
            if (Listener != null)
            {
                Listener.ReceiveRpc(rpc);
            }
            LogRpcReceive(rpc);
        }

        public void ReceiveRawRpc(short msgType, byte[] rpc)
        {
            if (Listener != null)
            {
                Listener.ReceiveRawRpc(msgType, rpc);
            }
            LogRpcReceive(msgType, (uint)rpc.Length);
        }

        /// <summary>
        /// Unlike RPCs, commands are sent without checking Authority.
        /// </summary>
        public void SendCommand<T>(T cmd) where T : CmdMsgBase
        {
            m_CmdHandler.SendCommand(cmd);
            LogCmdSend(cmd);
        }

        public void SendRawCommand(short msgType, byte[] cmd)
        {
            m_CmdHandler.SendRawCommand(msgType, cmd, (uint)UID);
            LogCmdSend(msgType, (uint)cmd.Length);
        }

        public bool TryReceiveCommand<T>(T cmd) where T : CmdMsgBase
        {
            // The command is counted before the checks, so rejected commands still appear in the
            // stats. It returns false with an error log when this side lacks authority, and false
            // without a log when no listener is set.
            LogCmdReceive(cmd);
            if (!m_LocalAuthority)
            {
                Debug.LogError("Can't receive command " + cmd.MsgType + " without authority over object " + UID);
                return false;
            }
            if (Listener == null)
            {
                return false;
            }
            Listener.ReceiveCommand(cmd);
            return true;
        }

        public bool TryReceiveRawCommand(short msgType, byte[] cmd)
        {
            LogCmdReceive(msgType, (uint)cmd.Length);
            if (!m_LocalAuthority)
            {
                Debug.LogError("Can't receive raw command " + msgType + " without authority over object " + UID);
                return false;
            }
            if (Listener == null)
            {
                return false;
            }
            Listener.ReceiveRawCommand(msgType, cmd);
            return true;
        }

        private bool m_LocalAuthority;
        private bool m_Dirty;
        private readonly IClientCmdHandler m_CmdHandler;
        private readonly IClientRpcHandler m_RpcHandler;
        private readonly DebugSettings m_GizmoSettings;

        /// <summary>
        /// Capacity of the sample ring, so at most this many rounds are kept.
        /// </summary>
        public const int StatUpdates = 60;
        private CircularBuffer<KVObjectSlaveStat> m_StatUpdatesRing;

        /// <summary>
        /// Created on first use with one empty sample, so index 0 exists as soon as logging starts.
        /// </summary>
        private CircularBuffer<KVObjectSlaveStat> StatUpdatesRing
        {
            get
            {
                if (m_StatUpdatesRing == null)
                {
                    m_StatUpdatesRing = new CircularBuffer<KVObjectSlaveStat>(StatUpdates);
                    m_StatUpdatesRing.Push(new KVObjectSlaveStat());
                }
                return m_StatUpdatesRing;
            }
        }

        /// <summary>
        /// Logging always writes into index 0; LogLaunder starts a new sample with Push.
        /// </summary>
        private KVObjectSlaveStat CurrentStatUpdate => StatUpdatesRing[0];

        /// <summary>
        /// Takes up to n samples in the ring's enumeration order, including the one still being
        /// filled. Calling this creates the ring even when stats are off.
        /// </summary>
        public IEnumerable<KVObjectSlaveStat> LastUpdates(uint n)
        {
            return StatUpdatesRing.Take((int)n);
        }

        /// <summary>
        /// Each Log helper below does nothing unless CollectStoreNetStats is on.
        /// </summary>
        private void LogDownChange(uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogDownChange(size);
            }
        }

        private void LogUpChange(uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogUpChange(size);
            }
        }

        private void LogRpcSend(short msgType, uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogRpcSend(msgType, size);
            }
        }

        private void LogRpcSend<T>(T rpc) where T : RpcMsgBase
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogRpcSend(rpc);
            }
        }

        private void LogRpcReceive(short msgType, uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogRpcReceive(msgType, size);
            }
        }

        private void LogRpcReceive<T>(T rpc) where T : RpcMsgBase
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogRpcReceive(rpc);
            }
        }

        private void LogCmdSend(short msgType, uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogCmdSend(msgType, size);
            }
        }

        private void LogCmdSend<T>(T cmd) where T : CmdMsgBase
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogCmdSend(cmd);
            }
        }

        private void LogCmdReceive(short msgType, uint size)
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogCmdReceive(msgType, size);
            }
        }

        private void LogCmdReceive<T>(T cmd) where T : CmdMsgBase
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                CurrentStatUpdate.LogCmdReceive(cmd);
            }
        }

        /// <summary>
        /// Starts a new sample for the next round. With stats off nothing is pushed, and the
        /// current sample stays as it is.
        /// </summary>
        private void LogLaunder()
        {
            if (m_GizmoSettings.CollectStoreNetStats)
            {
                StatUpdatesRing.Push(new KVObjectSlaveStat());
            }
        }
    }
}
