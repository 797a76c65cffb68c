/*
 * Mirrors the master's objects on a client. CreateOrResync creates a local object, or, when the
 * UID is already known, updates its authority and visibility, and also its data when the client
 * has no authority. Incoming commands and RPCs go to the object named by their receiver UID, and
 * those for unknown receivers are dropped. Each object's Dirtied event feeds DirtyObjects, and
 * LaunderObject takes an object back out.
 */
using System;
using System.Collections.Generic;
using Transport;
using UnityEngine;

namespace KeyValueStorage
{
	public class KVStoreSlave : KVStoreBase<KVObjectSlave, IKVObjectSlave>
	{
		public event Action<KVObjectSlave> ObjectVisible = a => { };
		public event Action<KVObjectSlave> ObjectInvisible = a => { };

		private readonly IClientCmdHandler m_CmdHandler;
		private readonly IClientRpcHandler m_RpcHandler;

		/// <summary>
		/// Objects reported dirty and not yet laundered; order is not kept, see LaunderObject.
		/// </summary>
		public readonly List<IKVObjectSlave> DirtyObjects = new List<IKVObjectSlave>();

		public KVStoreSlave(IClientCmdHandler cmdHandler, IClientRpcHandler rpcHandler, DebugSettings settings)
			: base(settings)
		{
			m_CmdHandler = cmdHandler;
			m_RpcHandler = rpcHandler;
		}

		public void CreateOrResync(UID uid, ushort tileCode, byte[] data, bool authority, bool visible, string prefabId, FormatVersion format)
		{
			// On resync the given tile code and prefab id are ignored, and visibility events fire
			// before any new data is applied.
			if (Contains(uid)) // already exists e.g. because requested twice due to server request or client create timeout
			{
				ChangeAuthority(uid, authority);
				ChangeVisibility(uid, visible);
				if (!authority) // client created obj, server sent back newer version.
				{
					ChangeInternal(uid, data, format);
				}
			}
			else
			{
				var obj = new KVObjectSlave(uid, tileCode, data, authority, visible, m_CmdHandler, m_RpcHandler, prefabId, format, m_Settings);
				if (m_Settings.StoreLog)
					Log(obj.UID, "created, authority " + authority);

				CreateInternal(obj);
				// Subscribed once the object is stored; Delete unsubscribes so a removed object no
				// longer adds itself to DirtyObjects.
				obj.Dirtied += OnDirtyChanged;
			}
		}

		public bool TryReceiveCmd<T>(T cmd) where T : CmdMsgBase
		{
			var obj = GetInternal((UID)cmd.Receiver);
			if (obj == null)
			{
				return false;
			}
			return obj.TryReceiveCommand(cmd);
		}

		public void ReceiveRpc<T>(T rpc) where T : RpcMsgBase
		{
			var obj = GetInternal((UID)rpc.Receiver);

			if (obj != null)
				obj.ReceiveRPC(rpc);
		}

		public bool TryReceiveRawCmd(short msgType, byte[] cmd, uint receiverUid)
		{
			var obj = GetInternal((UID)receiverUid);
			if (obj == null)
				return false;

			return obj.TryReceiveRawCommand(msgType, cmd);
		}

		public void ReceiveRawRpc(short msgType, byte[] rpc, uint receiverUid)
		{
			var obj = GetInternal((UID)receiverUid);

			if (obj != null)
				obj.ReceiveRawRpc(msgType, rpc);
		}

		public void DownChange(UID uid, byte[] bytes, ushort tileCode, FormatVersion format)
		{
			ChangeInternal(uid, bytes, tileCode, format);
		}

		public void ChangeAuthority(UID uid, bool authority)
		{
			var obj = GetInternal(uid);
			if (obj == null)
			{
				Debug.LogError("Cannot change authority, don't have object with UID " + uid);
				return;
			}

			if (obj.Authority == authority)
				return;

			Log(uid, "new authority " + authority);
			obj.Authority = authority;
		}

		public void ChangeVisibility(UID uid, bool visible)
		{
			var obj = GetInternal(uid);
			if (obj == null)
			{
				Debug.LogError("Cannot change visibility, don't have object with UID " + uid);
				return;
			}

			if (obj.Visible == visible)
				return;

			Log(uid, "new visibility " + visible);
			obj.Visible = visible;

			if (visible)
				ObjectVisible(obj);
			else
				ObjectInvisible(obj);
		}

		public override void Delete(UID uid)
		{
			var obj = GetInternal(uid);
			if (obj != null)
			{ // requis pour les suppr de maniere recurrente sur le clients
				obj.Dirtied -= OnDirtyChanged;
			}

			base.Delete(uid);
		}

		/// <summary>
		/// Adds the object only while it reports itself dirty; the event firing for a clean object
		/// adds nothing.
		/// </summary>
		public void OnDirtyChanged(IKVObjectSlave obj)
		{
			if (obj.Dirty)
			{
				DirtyObjects.Add(obj);
			}
		}

		public void LaunderObject(IKVObjectSlave obj)
		{
			obj.Launder();

			var index = DirtyObjects.IndexOf(obj);
			var last = DirtyObjects.Count - 1;

			// Also covers the empty list, where last would be -1.
			if (index < 0)
				return;

			// Swap-remove: the last entry fills the gap, so removal takes constant time but
			// reorders the list; e.g. laundering A from [A, B, C] leaves [C, B].
			DirtyObjects[index] = DirtyObjects[last];
			DirtyObjects.RemoveAt(last);
		}
	}
}
